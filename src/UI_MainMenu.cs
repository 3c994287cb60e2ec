/*
 * Drives the main menu from a disclaimer, through connecting to the master server and registering
 * a player, to the lobby. Confirming the disclaimer starts a client against the address and port
 * loaded from the data directory, and a coroutine retries until the client connects. Once
 * connected, the client sends its device identifier to the server. The server looks the player up
 * in a database-backed service and answers only that client with a register prompt, lobby entry,
 * or a ban and disconnect. Edits to the name field are checked on the server in the same way, and
 * the register button is enabled only for a free, non-empty name.
 */
using Unity.Netcode;
using TMPro;
using UnityEngine;
using Unity.Netcode.Transports.UTP;
using System.Collections;
using UnityEngine.UI;

public class UI_MainMenu : NetworkBehaviour
{
    public static UI_MainMenu instance;
    [Header("References")]
    [SerializeField] private GameObject disclaimerPanel;
    [SerializeField] private GameObject connectionPanel;
    [SerializeField] private GameObject registerPanel;
    public GameObject disconnectedPanel;
    public GameObject lobbyPanel;
    [Header("Connection Panel References")]
    [SerializeField] private TextMeshProUGUI connectionTimeoutT;
    [Header("Register Panel References")]
    [SerializeField] private TextMeshProUGUI statusT;
    [SerializeField] private TMP_InputField playerNameInput;
    [SerializeField] private Button registerButton;
    /// <summary>
    /// Assigned only inside CheckPlayerServerRpc on the server, so the name-check and registration
    /// RPCs rely on that check having run first.
    /// </summary>
    private SQLDataService dataService;
    void Start()
    {
        instance = this;
        disclaimerPanel.SetActive(true);
    }
    public void DisclaimerButton()
    {
        disclaimerPanel.SetActive(false);
        InitConnection();
    }
    public void InitConnection()
    {
        disconnectedPanel.SetActive(false);
        connectionPanel.SetActive(true);
        UnityTransport transport = FindObjectOfType<UnityTransport>();
        transport.ConnectionData.Address = XMLMasterServer.LoadAddress(Utilities.GetDataDirectory());
        transport.ConnectionData.Port = XMLMasterServer.LoadPort(Utilities.GetDataDirectory());
        NetworkManager.Singleton.StartClient();
        StartCoroutine(CheckConnection());
    }
    IEnumerator CheckConnection()
    {
        bool loop = true;
        // Counts down ten one-second ticks. Because the count drops before it is displayed, the
        // first text shows 9, and the retry fires when the count reaches 0, about ten seconds in.
        int maxTime = 10;
        int current = maxTime;
        while(loop)
        {
            current--;
            connectionTimeoutT.text = string.Format("Connecting to Master Server... {0}", current);
            if(NetworkManager.Singleton.IsConnectedClient)
            {
                connectionPanel.SetActive(false);
                // Sends the device identifier to the server, which uses it to choose registration,
                // the lobby or a ban for this client.
                CheckPlayerServerRpc(NetworkManager.Singleton.LocalClientId, SystemInfo.deviceUniqueIdentifier);
                loop = false;
            }
            else if(current <= 0)
            {
                connectionTimeoutT.text = string.Format("Connecting to Master Server... failed... retrying in 1.");
                yield return new WaitForSeconds(1);
                // The old client must finish shutting down before StartClient is called again,
                // which is why the next line waits on ShutdownInProgress.
                NetworkManager.Singleton.Shutdown();
                yield return new WaitUntil(()=>!NetworkManager.Singleton.ShutdownInProgress);
                NetworkManager.Singleton.StartClient();
                current = maxTime;
            }
            yield return new WaitForSeconds(1);
        }
    }
    public void RetryConnection()
    {
        InitConnection();
    }
    public void ExitGame()
    {
        Application.Quit();
    }
    public void InitHost()
    {
        disclaimerPanel.SetActive(false);
        lobbyPanel.SetActive(true);
    }

    public void SetMainMenuVisibility(bool isVisible)
    {
        if(isVisible)
            gameObject.GetComponent<Canvas>().sortingOrder = -1;
        else
            gameObject.GetComponent<Canvas>().sortingOrder = -9999;
    }

    public void RegsiterPlayer()
    {
        RegisterPlayerServerRpc(NetworkManager.Singleton.LocalClientId, SystemInfo.deviceUniqueIdentifier, playerNameInput.text);
    }

    public void TextChanged()
    {
        TextChangedServerRpc(NetworkManager.Singleton.LocalClientId, playerNameInput.text);
    }

    [ServerRpc(RequireOwnership = false)]
    private void RegisterPlayerServerRpc(ulong clientid, string hwid, string name)
    {
        dataService.CreatePlayerData(hwid, name);
        // TargetClientIds limits the reply to the requesting client instead of sending it to every
        // connected client.
        RegisterPlayerClientRpc(name, new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new ulong[] { clientid } } });
    }
    [ClientRpc]
    private void RegisterPlayerClientRpc(string name, ClientRpcParams clientRpcParams = default)
    {
        Player.instance.SetPlayerDataServerRpc(name, SystemInfo.deviceUniqueIdentifier);
        registerPanel.SetActive(false);
        lobbyPanel.SetActive(true);
    }
    [ServerRpc(RequireOwnership = false)]
    private void TextChangedServerRpc(ulong clientid, string text)
    {
        bool flag = false;
        string txt = "";
        PlayerData playerData = dataService.GetPlayerName(text);
        // An empty name is rejected before the lookup result is considered.
        if(text == "")
        {
            txt = string.Format("<color=#FF0000>Player name can't be empty.</color>");
            flag = false;
        } else if(playerData == null)
        {
            txt = string.Format("<color=#00FF00>Player name is avaliable.</color>");
            flag = true;
        } else
        {
            txt = string.Format("<color=#FF0000>Player name is not avaliable.</color>");
            flag = false;
        }
        TextChangedClientRpc(flag, txt, new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new ulong[] { clientid } } });
    }
    [ClientRpc]
    private void TextChangedClientRpc(bool state, string statusText, ClientRpcParams clientRpcParams = default)
    {
        registerButton.interactable = state;
        statusT.text = statusText;
    }
    [ServerRpc(RequireOwnership = false)]
    private void CheckPlayerServerRpc(ulong clientid, string hwid)
    {
        // A new service over the two database files is created on every check, and it replaces the
        // one used by the name and registration RPCs.
        dataService = new SQLDataService("players.db", "gameQueue.db");
        PlayerData playerData = dataService.GetPlayer(hwid);
        ClientRpcParams clientRpcParams = new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new ulong[] { clientid } } };
        if(playerData == null)
        {
            CheckPlayerClientRpc(0, "", clientRpcParams);
        } else
        {
            // isBanned is stored as text. bool.Parse accepts only true or false, in any letter
            // case, and throws on anything else.
            if(bool.Parse(playerData.isBanned))
            {
                Debug.Log(string.Format("{0} ({1}) is banned and was disconnected.", playerData.name, playerData.hwid));
                // The ban notice is sent before DisconnectClient, so the client can still receive
                // it and shut itself down.
                PlayerBannedClientRpc(clientRpcParams);
                NetworkManager.Singleton.DisconnectClient(clientid);
            } else
            {
                CheckPlayerClientRpc(1, playerData.name, clientRpcParams);
            }
        }
    }
    [ClientRpc]
    private void CheckPlayerClientRpc(int state, string name, ClientRpcParams clientRpcParams = default)
    {
        // State 0 means there is no record for this device. State 1 means an existing, unbanned
        // player, whose stored name is sent back.
        if(state == 0)
        {
            registerPanel.SetActive(true);
        } else if(state == 1)
        {
            Player.instance.SetPlayerDataServerRpc(name, SystemInfo.deviceUniqueIdentifier);
            lobbyPanel.SetActive(true);
        }
    }
    [ClientRpc]
    private void PlayerBannedClientRpc(ClientRpcParams clientRpcParams = default)
    {
        Debug.Log("You are banned. Disconnected.");
        NetworkManager.Singleton.Shutdown();
    }
}
