using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;

/// <summary>
/// Each client tells the server that it has loaded the game; the game is ready once every connected client has.
/// </summary>
public class GameStart : NetworkBehaviour
{
    public static GameStart instance;

    public NetworkVariable<bool> gameReady = new NetworkVariable<bool>();

    HashSet<ulong> loadedClients = new HashSet<ulong>();

    void Start()
    {
        instance = this;
        ClientLoadedServerRpc(NetworkManager.Singleton.LocalClientId);
    }

    [ServerRpc(RequireOwnership = false)]
    private void ClientLoadedServerRpc(ulong clientId)
    {
        loadedClients.Add(clientId);
        gameReady.Value = NetworkManager.Singleton.ConnectedClientsIds.All(loadedClients.Contains);
    }
}
