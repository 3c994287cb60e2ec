/*
 * Shows a debug overlay with the version, the client frame rate, the ping to the master server
 * address, the RPC ping and the server frame rate, each colour-coded with TextMeshPro rich-text
 * color tags. Start keeps the object across scene loads, writes the version line once, and
 * launches two coroutines that refresh client FPS and ping about once a second. Update refreshes
 * the RPC ping and server FPS every frame. Each refresh path stops or is skipped once this
 * instance is the host, so the host's labels keep whatever they last showed.
 */
using System.Collections;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class UI_CarryOverHUD : NetworkBehaviour
{
    [Header("References")]
    [SerializeField] private TextMeshProUGUI versionT;
    [SerializeField] private TextMeshProUGUI fpsT;
    [SerializeField] private TextMeshProUGUI serverFPST;
    [SerializeField] private TextMeshProUGUI pingT;
    [SerializeField] private TextMeshProUGUI rpcPingT;
    [SerializeField] private string versionExtra;
    void Start()
    {
        // Keeps the HUD alive across scene changes, so the coroutines started below keep running.
        DontDestroyOnLoad(this);
        StartCoroutine(FPS());
        StartCoroutine(Ping());
        versionT.text = string.Format("{0} [{1} - {2}]", Application.version, Application.unityVersion, versionExtra);
    }
    void Update()
    {
        if (IsHost) return;
        if(Player.instance != null)
        {
            float rPing = Mathf.Round(Player.instance.rpcPing);
            string rColor = "";
            // Rounded RPC ping bands: 80 ms is green, 150 is yellow and 250 is red.
            if (rPing <= 100)
            {
                rColor = "#00FF00";
            } else if(rPing > 100 && rPing <= 200)
            {
                rColor = "#FFFF00";
            } else if(rPing > 200)
            {
                rColor = "#FF0000";
            }
            rpcPingT.text = string.Format("RPC Ping: <color={0}>{1}</color>ms", rColor, rPing);
        }
        

        if(GameMultiplayerManager.instance != null)
        {
            float fps = GameMultiplayerManager.instance.serverFps.Value;
            string color = "";
            // Bands for the replicated server frame rate: 30 is red, 45 is yellow and 55 or more
            // is green.
            if (fps <= 30)
            {
                color = "#FF0000";
            }
            else if (fps > 30 && fps < 55)
            {
                color = "#FFFF00";
            }
            else if (fps >= 55)
            {
                color = "#00FF00";
            }
            serverFPST.text = string.Format("Server FPS: <color={0}>{1}</color>/60", color, fps);
        } else
        {
            serverFPST.text = string.Format("Server FPS: Not currently in a game.");
        }
        
    }
    IEnumerator FPS()
    {
        while(true)
        {
            if (IsHost) {
                break;
            }
            // This is the rate for the last frame only, truncated by the int cast. A 0.0165 s
            // frame gives 60.6, which shows as 60 and is green.
            float fps = (int)(1f / Time.unscaledDeltaTime);
            string color = "";
            if(fps <= 30)
            {
                color = "#FF0000";
            } else if(fps > 30 && fps < 60)
            {
                color = "#FFFF00";
            } else if(fps >= 60)
            {
                color = "#00FF00";
            }

            fpsT.text = string.Format("FPS: <color={0}>{1}</color>", color, fps);

            yield return new WaitForSeconds(1f);
        }
    }
    IEnumerator Ping()
    {
        // Shown until the first ping completes.
        pingT.text = string.Format("Ping: <color={0}>Error</color>", "#FF0000");
        string address = XMLMasterServer.LoadAddress(Utilities.GetDataDirectory());

        while (true)
        {
            if (IsHost)
            {
                break;
            }
            Ping pingAddress = new Ping(address);
            // Waits for this ping to finish before reading its time, and the loop then sleeps a
            // second, so pings never overlap.
            yield return new WaitUntil(() => pingAddress.isDone);

            string color = "";
            if (pingAddress.time <= 100)
            {
                color = "#00FF00";
            }
            else if (pingAddress.time > 100 && pingAddress.time <= 200)
            {
                color = "#FFFF00";
            }
            else if (pingAddress.time > 200)
            {
                color = "#FF0000";
            }

            pingT.text = string.Format("Ping: <color={0}>{1}</color>ms", color, pingAddress.time);

            yield return new WaitForSeconds(1f);
        }
    }
}
