/*
 * The synced name, hardware id and colour are kept here. For the local player alone, a loop sends
 * the current real time to the server once a second. The server echoes it back only to the owning
 * client, and the round trip in milliseconds lands in rpcPing.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The player's own data, and the round trip of an RPC to the server, measured every second by the local player.
/// </summary>
public class Player : NetworkBehaviour
{
    public static Player instance;

    public NetworkVariable<FixedString64Bytes> playerHwid = new NetworkVariable<FixedString64Bytes>();
    public NetworkVariable<FixedString64Bytes> playerName = new NetworkVariable<FixedString64Bytes>();
    public NetworkVariable<Color> playerColor = new NetworkVariable<Color>();

    public UI_ProductionTab productionTab;

    public float rpcPing;

    void Start()
    {
        if (IsLocalPlayer)
        {
            instance = this;
            StartCoroutine(RpcPing());
        }
    }

    IEnumerator RpcPing()
    {
        while (true)
        {
            PingServerRpc(Time.realtimeSinceStartup);
            yield return new WaitForSeconds(1f);
        }
    }

    [ServerRpc]
    private void PingServerRpc(float sendTime)
    {
        PingClientRpc(sendTime, new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new ulong[] { OwnerClientId } } });
    }

    [ClientRpc]
    private void PingClientRpc(float sendTime, ClientRpcParams clientRpcParams = default)
    {
        // Both times come from the client's own clock, so the two machines' clocks never need to
        // agree: sent at 10.00 s and back at 10.05 s gives 50 ms.
        rpcPing = (Time.realtimeSinceStartup - sendTime) * 1000f;
    }

    [ServerRpc]
    public void SetPlayerDataServerRpc(string name, string hwid)
    {
        playerName.Value = name;
        playerHwid.Value = hwid;
    }
}
