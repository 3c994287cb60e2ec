using Unity.Netcode;

/// <summary>
/// The lobby panel; while it exists, selection is off.
/// </summary>
public class LobbyManager : NetworkBehaviour
{
    public static LobbyManager instance;

    void Start()
    {
        instance = this;
    }
}
