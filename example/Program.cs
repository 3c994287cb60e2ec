// The start: it does the engine's part. It builds the scenes and prefabs that Unity would load (art is a blank
// placeholder), runs frames, feeds the keyboard and mouse from typed lines and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Game puts the terrain on this layer, and the camera and selection masks are built as 1
    /// &lt;&lt; 8 = 256, so both ends must change together.
    /// </summary>
    const int TerrainLayer = 8;
    /// <summary>
    /// Every panel made by Panel, in creation order; Show walks it and Game finds the lobby in it
    /// by name.
    /// </summary>
    static List<GameObject> panels = new List<GameObject>();
    static bool quit;

    public static void Main()
    {
        // Set by the engine's quitting event, so a quit during one line stops the loop before the
        // next line is read.
        Application.quitting += () => quit = true;
        Menu();
        // Ends on the quit flag or at the end of input, when ReadLine gives null.
        for (string line; !quit && (line = Console.ReadLine()) != null;)
        {
            // A failing line prints only its innermost exception's message, so a method called by
            // reflection shows its own error, and the loop goes on.
            try { Console.Write(Do(line)); }
            catch (Exception e) { Console.WriteLine("error: " + e.GetBaseException().Message); }
        }
        if (quit) Console.WriteLine("The game quit.");
    }

    // Runs one typed line; returns what it prints.
    public static string Do(string line)
    {
        // Words are split on single spaces, so arguments must be one space apart; a blank line
        // gives the single word "" and does nothing, and a missing argument throws and is reported
        // by Main.
        string[] word = line.Trim().Split(' ');
        switch (word[0])
        {
            case "server":
                // The master server listens where MasterServer.xml points.
                UnityTransport transport = Object.FindObjectOfType<UnityTransport>();
                // Address and port come from MasterServer.xml in the Data folder and must be set
                // before StartServer.
                transport.ConnectionData.Address = XMLMasterServer.LoadAddress(Utilities.GetDataDirectory());
                transport.ConnectionData.Port = XMLMasterServer.LoadPort(Utilities.GetDataDirectory());
                NetworkManager.Singleton.StartServer();
                break;
            // call TYPE METHOD [ARG]: only the fourth word is passed, so an argument cannot
            // contain spaces.
            case "call": Call(word[1], word[2], word.Length > 3 ? word[3] : null); break;
            case "type":
                // Takes everything after the word type, inner spaces kept: "type  Bob Smith" sets
                // "Bob Smith"; then TextChanged runs as the field's change event would.
                Object.FindObjectOfType<TMP_InputField>().text = line.Trim().Substring(4).Trim();
                Call("UI_MainMenu", "TextChanged", null);
                break;
            case "game": Game(); break;
            case "mouse": Input.mousePosition = new Vector3(Number(word[1]), Number(word[2]), 0); break;
            case "down":
            // The key is a KeyCode name such as Mouse0, matched case-sensitively; down presses it
            // and up releases it.
            case "up": Input.SetKey(Enum.Parse<KeyCode>(word[1]), word[0] == "down"); break;
            case "wheel": Input.SetScroll(Number(word[1])); break;
            case "ui": EventSystem.current.pointerOverUI = word[1] == "on"; break;
            case "wait":
                // Seconds become frames at 60 a second: wait 0.5 runs Round(30) = 30 frames of
                // 1/60 s each.
                for (int i = 0; i < Math.Round(Number(word[1]) * 60); i++) Engine.Frame(1f / 60f);
                break;
            case "show": return Show();
            case "": break;
            default: return "unknown: " + line + "\n";
        }
        return "";
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    // As a button or the engine would: a public method of the first live component of that type.
    static void Call(string type, string method, string arg)
    {
        // Matches the short class name; First throws when no live component has it.
        Component target = Object.FindObjectsOfType<Component>().First(c => c.GetType().Name == type);
        // Public methods only; a name with overloads throws, and an unknown name leaves m null, so
        // Invoke fails.
        MethodInfo m = target.GetType().GetMethod(method);
        // The text is converted to the first parameter's type: call UI_ProductionTab PlaceBuilding
        // 0 passes the int 0. Without an argument, the method must take none.
        m.Invoke(target, arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) });
    }

    // What the scene's inspector would set.
    static void Set(object target, params object[] fields)
    {
        // Takes name and value pairs for public or private instance fields, [SerializeField] ones
        // included; a name with no such field fails on SetValue.
        for (int i = 0; i < fields.Length; i += 2)
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
    }

    static GameObject Panel(string name)
    {
        // The " Panel" suffix is what Game's lookup of "Lobby Panel" relies on.
        GameObject panel = new GameObject(name + " Panel");
        // Panels start hidden, and Show lists only active ones.
        panel.SetActive(false);
        panels.Add(panel);
        return panel;
    }

    /// <summary>
    /// The text sits on the given object itself, not on a child; GetComponentsInChildren in Show
    /// still finds it, as that call includes the object.
    /// </summary>
    static TextMeshProUGUI Text(GameObject on) => on.AddComponent<TextMeshProUGUI>();

    // The menu scene, with the player prefab; what was there before goes.
    public static void Menu()
    {
        // Clearing panels too keeps Show from listing panels of an earlier menu.
        Engine.Clear();
        panels.Clear();
        LayerMask terrainMask = 1 << TerrainLayer;
        GameObject ghost = new GameObject("Formation Ghost");
        ghost.SetActive(false);

        GameObject player = new GameObject("Player");
        // The player stands 50 up and is turned 90 degrees about x, so it looks straight down at
        // the terrain.
        player.transform.position = new Vector3(0, 50, 0);
        player.transform.rotation = Quaternion.Euler(90, 0, 0);
        player.AddComponent<NetworkObject>();
        Player playerScript = player.AddComponent<Player>();
        playerScript.playerColor.Value = new Color(0, 0, 1);
        PlayerCamera playerCamera = player.AddComponent<PlayerCamera>();
        playerCamera.playerCamera = player.AddComponent<Camera>();
        playerCamera.playerCamera.orthographicSize = 30;
        // A pan limit of 100 each way equals half the 200-unit sides of Game's terrain.
        Set(playerCamera, "terrainMask", terrainMask, "panLimit", new Vector2(100, 100));
        player.AddComponent<AudioListener>();
        player.AddComponent<PlayerBuildingController>();
        FormationsController formations = player.AddComponent<FormationsController>();
        Set(formations, "ghostPrefab", ghost);
        Set(player.AddComponent<PlayerSelectionController>(), "formations", formations, "terrainMask", terrainMask,
            "selectionBox", new GameObject("Selection Box").AddComponent<RectTransform>());
        player.AddComponent<PlayerInputController>();
        PlayerSoundController sound = player.AddComponent<PlayerSoundController>();
        Set(sound, "source", player.AddComponent<AudioSource>());
        foreach (string clip in new[] { "Building", "ConstructionCompleted", "Canceled", "OnHold", "Training" })
            Set(sound, "allies" + clip, new AudioClip { name = clip });
        playerScript.productionTab = player.AddComponent<UI_ProductionTab>();
        // Barracks waits in tab 0, so PlaceBuilding(0) can start a ghost at once; Game registers
        // that prefab as Other/Barracks.
        playerScript.productionTab.waitingBuildings[0] = "Barracks";
        // The scene's player also serves as the prefab that Game copies for the other player.
        Resources.Register("Player", player);

        NetworkManager manager = new GameObject("Network Manager").AddComponent<NetworkManager>();
        manager.gameObject.AddComponent<UnityTransport>();
        manager.PlayerPrefab = player;

        GameObject canvas = new GameObject("Main Menu");
        canvas.AddComponent<Canvas>();
        UI_MainMenu menu = canvas.AddComponent<UI_MainMenu>();
        GameObject connection = Panel("Connection"), register = Panel("Register");
        Set(menu, "disclaimerPanel", Panel("Disclaimer"), "connectionPanel", connection, "registerPanel", register,
            "connectionTimeoutT", Text(connection), "statusT", Text(register),
            "playerNameInput", register.AddComponent<TMP_InputField>(), "registerButton", register.AddComponent<Button>());
        menu.disconnectedPanel = Panel("Disconnected");
        menu.lobbyPanel = Panel("Lobby");
        menu.lobbyPanel.AddComponent<LobbyManager>();

        GameObject hud = new GameObject("HUD");
        Set(hud.AddComponent<UI_CarryOverHUD>(), "versionT", Text(hud), "fpsT", Text(hud), "serverFPST", Text(hud), "pingT", Text(hud), "rpcPingT", Text(hud), "versionExtra", "example");

        // The scene loads and starts; the mouse rests in the middle of the screen.
        Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        Engine.Frame(1f / 60f);
    }

    static GameObject UnitObject(string name, string ownerHwid, string abilityBuilding, float x, float z)
    {
        GameObject unit = new GameObject(name);
        unit.transform.position = new Vector3(x, 0, z);
        unit.AddComponent<NetworkObject>();
        SkinnedMeshRenderer mesh = unit.AddComponent<SkinnedMeshRenderer>();
        // Red for the owner "enemy", blue for everyone else, null included.
        mesh.material.SetColor("_Color", new Color(ownerHwid == "enemy" ? 1 : 0, 0, ownerHwid == "enemy" ? 0 : 1));
        Unit script = unit.AddComponent<Unit>();
        script.ownerHwid = ownerHwid;
        Set(script, "meshRenderer", mesh, "abilityBuilding", abilityBuilding);
        // A null owner marks a prefab, such as Units/Truck, which gets no health bar.
        if (ownerHwid == null) return unit;

        GameObject bar = new GameObject(name + " Health Bar");
        // Fill fractions map to red up to 0.3, yellow from 0.31 to 0.6 and green from 0.61 to 1.
        Set(bar.AddComponent<UI_HealthBar>(), "unit", script, "progressBar", bar.AddComponent<Image>(), "colorRanges", new[]
        {
            new ColorRange { min = 0f, max = 0.3f, color = new Color(1, 0, 0) },
            new ColorRange { min = 0.31f, max = 0.6f, color = new Color(1, 1, 0) },
            new ColorRange { min = 0.61f, max = 1f, color = new Color(0, 1, 0) },
        });
        return unit;
    }

    static GameObject BuildingObject(string name, string abilityUnit)
    {
        GameObject building = new GameObject(name);
        building.AddComponent<NetworkObject>();
        building.AddComponent<SkinnedMeshRenderer>();
        building.AddComponent<BoxCollider>().size = new Vector3(4, 4, 4);
        Set(building.AddComponent<Building>(), "abilityUnit", abilityUnit);
        return building;
    }

    // The game scene, as the lobby starts it: the menu's lobby goes, the game's objects come.
    public static void Game()
    {
        // Destroying the lobby removes LobbyManager with it; its entry in panels then compares
        // equal to null, which Show skips.
        Object.Destroy(panels.Find(p => p.name == "Lobby Panel"));
        // The terrain's layer matches the mask set in Menu, and its flat 200 by 200 box is centred
        // on the origin.
        GameObject terrain = new GameObject("Terrain") { layer = TerrainLayer };
        terrain.AddComponent<BoxCollider>().size = new Vector3(200, 0, 200);
        new GameObject("Game Start").AddComponent<GameStart>();
        new GameObject("Game Multiplayer Manager").AddComponent<GameMultiplayerManager>();
        new GameObject("Rpcs").AddComponent<Rpcs>();

        // Own units carry this id; Unit counts them as the player's only once Player.instance's
        // synced hwid equals it.
        string me = SystemInfo.deviceUniqueIdentifier;
        // Truck deploys into Depot, and Depot turns back into Truck, so the two make a round trip.
        UnitObject("Truck", me, "Depot", -10, -10);
        UnitObject("Rifleman 1", me, null, 5, 5);
        UnitObject("Rifleman 2", me, null, 8, 5);
        UnitObject("Enemy Rifleman", "enemy", null, 20, 15);
        // The paths carry the prefixes the spawners add: Other/ from SpawnOther, Buildings/ from
        // Unit's deploy, and Units/ from Building's ability.
        Resources.Register("Other/Barracks", BuildingObject("Barracks", null));
        Resources.Register("Buildings/Depot", BuildingObject("Depot", "Truck"));
        Resources.Register("Units/Truck", UnitObject("Truck", null, "Depot", 0, 0));

        // The other player's object, as the network brings it to this client.
        GameObject other = Object.Instantiate(Resources.Load("Player")) as GameObject;
        // One past the local id stands for another client: with a local id of 0, the copy is
        // spawned for client 1.
        other.GetComponent<NetworkObject>().SpawnAsPlayerObject(NetworkManager.Singleton.LocalClientId + 1);
    }

    /// <summary>
    /// Gives the heading about y in whole degrees from forward's x and z: 0 along +z, 90 along +x,
    /// -90 along -x.
    /// </summary>
    static string Yaw(Transform t)
    {
        Vector3 f = t.forward;
        return Math.Round(Math.Atan2(f.x, f.z) * 180 / Math.PI).ToString(CultureInfo.InvariantCulture);
    }

    static string OnOff(bool on) => on ? "on" : "off";

    // The screen.
    public static string Show()
    {
        StringBuilder s = new StringBuilder();
        NetworkManager manager = NetworkManager.Singleton;
        s.AppendLine($"Network: server {OnOff(manager.IsServer)}, connected {OnOff(manager.IsConnectedClient)}; main menu sorting order {Object.FindObjectOfType<Canvas>().sortingOrder}");
        foreach (GameObject panel in panels.Where(p => p != null && p.activeSelf))
            s.AppendLine(panel.name + ": " + string.Join(" | ", panel.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text)
                .Concat(panel.GetComponentsInChildren<Button>().Select(b => "register button " + OnOff(b.interactable)))));
        s.AppendLine("HUD: " + string.Join(" | ", Object.FindObjectOfType<UI_CarryOverHUD>().gameObject.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text)));
        // instance is set only for the local player, so this line appears only once that player
        // has started.
        if (Player.instance != null)
            s.AppendLine($"Player: {Player.instance.playerName.Value} ({Player.instance.playerHwid.Value}), waiting building: {Player.instance.productionTab.waitingBuildings[0] ?? "none"}");
        foreach (PlayerCamera camera in Object.FindObjectsOfType<PlayerCamera>())
            s.AppendLine($"Camera {camera.transform.position} {OnOff(camera.playerCamera.enabled)}, listener {OnOff(camera.GetComponent<AudioListener>().enabled)}, terrain point {camera.terrainHitPoint}");
        GameObject ghost = PlayerBuildingController.instance?.buildingGhost;
        if (ghost != null)
            s.AppendLine($"Ghost: {ghost.transform.position} yaw {Yaw(ghost.transform)}");
        foreach (Transform formationGhost in Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.name == "Formation Ghost"))
            s.AppendLine($"Formation ghost {formationGhost.position}");
        PlayerSelectionController selection = PlayerSelectionController.instance;
        foreach (Unit unit in Object.FindObjectsOfType<Unit>())
            s.AppendLine($"Unit {unit.gameObject.name} {unit.transform.position} health {unit.health.Value}{(unit.unitIsDead.Value ? " dead" : "")}{(selection?.selectedUnits.Contains(unit) == true ? " selected" : "")} outline {unit.GetComponent<SkinnedMeshRenderer>().material.GetFloat("_Outline")}");
        foreach (UI_HealthBar bar in Object.FindObjectsOfType<UI_HealthBar>())
            s.AppendLine($"{bar.gameObject.name}: fill {bar.GetComponent<Image>().fillAmount.ToString(CultureInfo.InvariantCulture)} colour {bar.GetComponent<Image>().color}, facing {bar.transform.forward}");
        // Only spawned buildings are listed, so the Barracks and Depot templates registered in
        // Game, which are never spawned, are left out.
        foreach (Building building in Object.FindObjectsOfType<Building>().Where(b => b.NetworkObject.IsSpawned))
            s.AppendLine($"Building {building.gameObject.name} {building.transform.position} yaw {Yaw(building.transform)}{(selection.selectedBuildings.Contains(building) ? " selected" : "")} owner {building.ownerHwid} colour {building.GetComponent<SkinnedMeshRenderer>().material.GetColor("_Color")}");
        AudioSource source = Object.FindObjectOfType<AudioSource>();
        if (source != null && source.isPlaying)
            s.AppendLine($"Sound: {source.clip.name}");
        return s.ToString();
    }
}
