// Stand-in for Unity Netcode for GameObjects (Unity.Netcode), not Netcode: RPCs are plain calls in the process that
// calls them; the master server's side is a TCP listener that hands each client its id, and a client's connection
// spawns its player object.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Netcode.Transports.UTP;

namespace Unity.Netcode;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton { get; private set; }
    public GameObject PlayerPrefab;
    public bool IsServer { get; private set; }
    public bool IsClient { get; private set; }
    /// <summary>
    /// Always false here, as no host can be started; in Netcode it is true after StartHost.
    /// </summary>
    public bool IsHost => false;
    public bool IsConnectedClient { get; private set; }
    public bool ShutdownInProgress => false;
    public ulong LocalClientId { get; private set; }
    public IReadOnlyList<ulong> ConnectedClientsIds => IsConnectedClient ? new[] { LocalClientId } : new ulong[0];
    TcpListener listener;
    byte clientCount;
    TcpClient client;
    int joinedId = -1;
    GameObject playerObject;

    public NetworkManager() => Singleton = this;

    public bool StartServer()
    {
        UnityTransport.ConnectionAddressData data = GetComponent<UnityTransport>().ConnectionData;
        listener = new TcpListener(IPAddress.Parse(data.Address), data.Port);
        listener.Start();
        IsServer = true;
        Task.Run(async () =>
        {
            while (true) (await listener.AcceptTcpClientAsync()).GetStream().WriteByte(++clientCount);
        });
        return true;
    }

    public bool StartClient()
    {
        if (IsClient) return false;
        IsClient = true;
        UnityTransport.ConnectionAddressData data = GetComponent<UnityTransport>().ConnectionData;
        client = new TcpClient();
        try
        {
            if (client.ConnectAsync(data.Address, data.Port).Wait(1000))
            {
                client.GetStream().ReadTimeout = 1000;
                joinedId = client.GetStream().ReadByte();
            }
        }
        catch (Exception e) { Debug.Log("Connection failed: " + e.GetBaseException().Message); }
        if (joinedId < 0) Shutdown();
        return true;
    }

    // The connection is seen in the frame after it was made.
    void Update()
    {
        if (joinedId < 0) return;
        LocalClientId = (ulong)joinedId;
        joinedId = -1;
        IsConnectedClient = true;
        // The client instantiates and spawns its own player object; in Netcode the server spawns
        // it, and SpawnAsPlayerObject on a client throws.
        playerObject = Instantiate(PlayerPrefab) as GameObject;
        playerObject.GetComponent<NetworkObject>().SpawnAsPlayerObject(LocalClientId);
    }

    public void DisconnectClient(ulong clientId)
    {
        if (clientId == LocalClientId) Shutdown();
    }

    public void Shutdown()
    {
        client?.Close();
        joinedId = -1;
        IsClient = IsConnectedClient = false;
        Destroy(playerObject);
    }

    internal override void Remove()
    {
        base.Remove();
        Shutdown();
        listener?.Stop();
    }
}

public class NetworkObject : MonoBehaviour
{
    public ulong OwnerClientId { get; private set; }
    public bool IsPlayerObject { get; private set; }
    public bool IsSpawned { get; private set; }
    public void Spawn(bool destroyWithScene = false) => IsSpawned = true;
    public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
    {
        OwnerClientId = clientId;
        IsPlayerObject = IsSpawned = true;
    }
    /// <summary>
    /// The destroy argument is ignored and the object is always destroyed, unlike Netcode, where
    /// false keeps the object.
    /// </summary>
    public void Despawn(bool destroy = true) => Destroy(gameObject);
}

public class NetworkBehaviour : MonoBehaviour
{
    static NetworkManager Manager => NetworkManager.Singleton;
    public NetworkObject NetworkObject => GetComponent<NetworkObject>();
    public ulong OwnerClientId => NetworkObject?.OwnerClientId ?? 0;
    public bool IsLocalPlayer => Manager != null && NetworkObject?.IsPlayerObject == true && OwnerClientId == Manager.LocalClientId;
    public bool IsServer => Manager != null && Manager.IsServer;
    public bool IsHost => Manager != null && Manager.IsHost;
}

public class NetworkVariable<T> : ICopy
{
    public T Value { get; set; }
    public NetworkVariable(T value = default) => Value = value;
    object ICopy.Copy() => new NetworkVariable<T>(Value);
}

public class ServerRpc : Attribute { public bool RequireOwnership = true; }

public class ClientRpc : Attribute { }

public struct ClientRpcParams { public ClientRpcSendParams Send; }

public struct ClientRpcSendParams { public IReadOnlyList<ulong> TargetClientIds; }

public struct FixedString64Bytes
{
    string value;
    /// <summary>
    /// Any length is kept, while the Unity.Collections type must fit in 64 bytes.
    /// </summary>
    public static implicit operator FixedString64Bytes(string value) => new FixedString64Bytes { value = value };
    public override string ToString() => value ?? "";
}
