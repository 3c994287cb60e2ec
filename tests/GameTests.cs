/*
 * Drives the game with scripted command lines (server, call, type, mouse, down, up, wheel, wait
 * and others) through Program.Do and checks the text screen that Program.Show returns. The shared
 * command strings extend one another, so InGame starts with Connect and MoveRiflemen with
 * BoxRiflemen, and a later Run call carries on from the scene the previous one left. The tests
 * share static state such as the scene list, Input and the NetworkManager singleton, which is why
 * parallel runs are turned off.
 */
using System.IO;
using System.Linq;
using SQLite;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays typed lines on a fresh scene and players database. World (x, z) shows at (400 + 10x, 300 + 10z).
public class GameTests
{
    const string Connect = "server\ncall UI_MainMenu DisclaimerButton\nwait 1.1\n";
    const string InGame = Connect + "type Ann\ncall UI_MainMenu RegsiterPlayer\ngame\nwait 0.2\n";
    /// <summary>
    /// The waits make a frame pass between press and release, since the down and up sets are
    /// cleared by Input.EndFrame at the end of every frame.
    /// </summary>
    const string Click = "down Mouse0\nwait 0.1\nup Mouse0\nwait 0.1\n";
    /// <summary>
    /// Drags from screen (420, 320) to (520, 380), which is world (2, 2) to (12, 8), around the
    /// riflemen at (5, 5) and (8, 5).
    /// </summary>
    const string BoxRiflemen = "mouse 420 320\nwait 0.1\ndown Mouse0\nwait 0.1\nmouse 520 380\nwait 0.1\nup Mouse0\nwait 0.1\n";
    /// <summary>
    /// Right-clicks screen (600, 400), world (20, 10), then waits 4 seconds; MovesAndFormations
    /// finds Rifleman 1 at that point.
    /// </summary>
    const string MoveRiflemen = BoxRiflemen + "mouse 600 400\ndown Mouse1\nwait 0.1\nup Mouse1\nwait 4\n";
    /// <summary>
    /// Presses at screen (300, 300), world (-10, 0), and drags to (350, 300), world (-5, 0), before
    /// releasing; the tests expect the Barracks at (-10, 0, 0) with yaw 90, facing the drag toward
    /// +x.
    /// </summary>
    const string Place = "call UI_ProductionTab PlaceBuilding 0\nmouse 300 300\nwait 0.1\ndown Mouse0\nwait 0.1\nmouse 350 300\nwait 0.1\nup Mouse0\nwait 0.1\n";
    static string me = SystemInfo.deviceUniqueIdentifier;

    public GameTests()
    {
        // File.Delete does nothing when the file is missing, so every test starts with no stored
        // players whether or not an earlier test made the file.
        File.Delete(Path.Combine(Utilities.GetDataDirectory(), "players.db"));
        Program.Menu();
    }

    /// <summary>
    /// Each line's result is joined in order and the screen is added last; a trailing newline
    /// yields an empty final line, which is also passed to Program.Do.
    /// </summary>
    static string Run(string lines) => string.Concat(lines.Split('\n').Select(Program.Do)) + Program.Show();

    static void Store(string hwid, string name, string isBanned)
    {
        new SQLDataService("players.db", "gameQueue.db");
        new SQLiteConnection(Path.Combine(Utilities.GetDataDirectory(), "players.db")).Insert(new PlayerData { hwid = hwid, name = name, isBanned = isBanned });
    }

    /// <summary>
    /// First throws if no active object with that name holds a Unit.
    /// </summary>
    static Unit Unit(string name) => Object.FindObjectsOfType<Unit>().First(u => u.gameObject.name == name);

    [Fact]
    public void ConnectsToTheMasterServer()
    {
        Assert.Contains("Connecting to Master Server... 8", Run("call UI_MainMenu DisclaimerButton\nwait 1"));
        // The retry succeeds in the same scene once a listener is running.
        Assert.Contains("connected on; main menu sorting order 0\nRegister Panel", Run("server\ncall UI_MainMenu RetryConnection\nwait 1.1"));
    }

    [Fact]
    public void CountsDownAndRetriesAfterATimeout()
    {
        // Nine seconds without a listener let the attempt fail and count its retry down to 1; the
        // server started next is found within the following 2.1 seconds.
        Assert.Contains("Connecting to Master Server... failed... retrying in 1.", Run("call UI_MainMenu DisclaimerButton\nwait 9"));
        Assert.Contains("Register Panel", Run("server\nwait 2.1"));
    }

    [Fact]
    public void ReturningPlayerGoesToTheLobby()
    {
        Store(me, "Ann", "False");
        // A stored, unbanned row for this machine skips registration and goes straight to the
        // lobby under the stored name.
        Assert.Contains("Lobby Panel: \nHUD", Run(Connect));
        Assert.Equal("Ann", Player.instance.playerName.Value.ToString());
    }

    [Fact]
    public void BannedPlayerIsDisconnected()
    {
        Store(me, "Ann", "True");
        Assert.Contains("connected off; main menu sorting order 0\nHUD", Run(Connect));
    }

    [Fact]
    public void NameIsCheckedAsItIsTyped()
    {
        Store("another", "Bob", "False");
        Assert.Contains("Player name can't be empty.</color> | register button off", Run(Connect + "type"));
        Assert.Contains("Player name is not avaliable.</color> | register button off", Run("type Bob"));
        Assert.Contains("Player name is avaliable.</color> | register button on", Run("type Ann"));
    }

    [Fact]
    public void RegistersANewPlayer()
    {
        Assert.Contains("Lobby Panel: \nHUD", Run(Connect + "type Ann\ncall UI_MainMenu RegsiterPlayer"));
        Assert.Equal("Ann", new SQLDataService("players.db", "gameQueue.db").GetPlayer(me).name);
    }

    [Fact]
    public void MainMenuButtons()
    {
        Assert.Contains("sorting order 0\nLobby Panel: \nHUD", Run("call UI_MainMenu InitHost"));
        Assert.Contains("sorting order -9999", Run("call UI_MainMenu SetMainMenuVisibility false"));
        Assert.Contains("sorting order -1", Run("call UI_MainMenu SetMainMenuVisibility true"));
        bool quit = false;
        Application.quitting += () => quit = true;
        Run("call UI_MainMenu ExitGame");
        Assert.True(quit);
    }

    [Fact]
    public void HudShowsVersionAndMeasures()
    {
        // The ICMP ping may be -1 when it fails, so the pattern allows any sign and colour there,
        // while the RPC ping must read 0 in green.
        Assert.Matches(@"HUD: 0.1.0 \[engine stand-in - example\] \| FPS: <color=#\w+>59</color> \| Server FPS: Not currently in a game. \| Ping: <color=#\w+>-?\d+</color>ms \| RPC Ping: <color=#00FF00>0</color>ms", Run(Connect));
    }

    [Theory]
    [InlineData(70, "#00FF00")]
    [InlineData(45, "#FFFF00")]
    [InlineData(30, "#FF0000")]
    public void HudColoursFollowTheRates(int rate, string colour)
    {
        Run("server\ngame");
        // rate * 2.1 frames of 1/rate seconds span about 2.1 seconds; for example, 70 gives 147
        // frames and 45 gives 95.
        for (int i = 0; i < rate * 2.1; i++) Engine.Frame(1f / rate);
        Assert.Contains($"| FPS: <color={colour}>", Program.Show());
        Assert.Contains($"Server FPS: <color={colour}>", Program.Show());
    }

    [Fact]
    public void ServerFpsAndRpcPingAreMeasured()
    {
        Run(InGame);
        // Starting from -1, the range check passes only if a new measurement replaced it.
        Player.instance.rpcPing = -1;
        Assert.Contains("Server FPS: <color=#00FF00>60</color>/60", Run("wait 1.1"));
        Assert.InRange(Player.instance.rpcPing, 0f, 100f);
    }

    [Fact]
    public void CameraWaitsForTheGameThenMoves()
    {
        Assert.Contains("Camera (0, 50, 0) on", Run(Connect + "down UpArrow\nwait 1\nup UpArrow"));
        Assert.Contains("Camera (0, 46.67, 20) on, listener on, terrain point (10, 0, 20)\nCamera (0, 50, 0) off, listener off", Run("game\nmouse 500 300\ndown UpArrow\nwait 1\nup UpArrow\nwheel -0.1\nwait 0.1"));
    }

    [Fact]
    public void CameraLimitsEdgePanToggleAndOffTerrain()
    {
        Assert.Contains("Camera (100, 100, 0) on, listener on, terrain point (0, 0, 0)", Run("game\nwheel 100\ndown RightArrow\nwait 10\nup RightArrow\nmouse 799 300\nwait 0.1"));
        // Screen y 0 is the bottom edge. The first F1 press stops edge panning, and after release
        // a second press restores it, moving the camera toward -z.
        Assert.Contains("Camera (100, 100, 0) on", Run("mouse 400 0\ndown F1\nwait 1"));
        Assert.Contains("Camera (100, 100, -20) on", Run("up F1\ndown F1\nwait 1"));
    }

    [Fact]
    public void BoxSelectsOwnUnitsAndClickSelectsABuilding()
    {
        Assert.Matches("Rifleman 1 .* selected.*\n.*Rifleman 2 .* selected.*\n.*Enemy Rifleman [^s]*\n", Run(InGame + BoxRiflemen));
        string screen = Run(Place + "mouse 300 300\n" + Click);
        Assert.Contains("Barracks (-10, 0, 0) yaw 90 selected", screen);
        // A unit line reads health 100, so this would mean a unit stayed selected after the
        // building was clicked.
        Assert.DoesNotContain("100 selected", screen);
    }

    [Fact]
    public void NoSelectionInLobbyOrWhilePlacingOrOfTheDeadOrOnTheEdge()
    {
        Run(InGame);
        GameObject lobby = new GameObject("Lobby");
        lobby.AddComponent<LobbyManager>();
        Assert.DoesNotContain("selected", Run("wait 0.1\n" + BoxRiflemen));
        Object.Destroy(lobby);
        Assert.DoesNotContain("selected", Run("call UI_ProductionTab PlaceBuilding 0\n" + BoxRiflemen));
        // The box from world (2, 2) to (5, 8) has its edge on Rifleman 1 at (5, 5), and no unit is
        // expected to be selected.
        Assert.DoesNotContain("selected", Run("mouse 420 320\nwait 0.1\ndown Mouse0\nwait 0.1\nmouse 450 380\nwait 0.1\nup Mouse0\nwait 0.1"));
        Unit("Rifleman 2").unitIsDead.Value = true;
        Assert.Contains("Rifleman 1 (5, 0, 5) health 100 selected outline 0\nUnit Rifleman 2 (8, 0, 5) health 100 dead outline", Run(BoxRiflemen));
    }

    [Fact]
    public void MovesAndFormations()
    {
        Assert.Contains("Rifleman 1 (20, 0, 10)", Run(InGame + MoveRiflemen));
        // Screen x 5000 lies far outside the 800 pixel screen, and the order leaves Rifleman 1
        // where it was.
        Assert.Contains("Rifleman 1 (20, 0, 10)", Run("down F1\nmouse 5000 300\ndown Mouse1\nwait 0.1\nup Mouse1\nup F1\nwait 1"));
        // With both buttons held at screen centre, world (0, 0), the formation ghosts show at (-1,
        // -1) and (1, -1) before release.
        Assert.Contains("Formation ghost (-1, 0, -1)\nFormation ghost (1, 0, -1)", Run("mouse 400 300\ndown Mouse0\ndown Mouse1\nwait 0.1"));
        Assert.Matches(@"Rifleman 1 \(-1, 0, -1\).*\n.*Rifleman 2 \(1, 0, -1\)", Run("up Mouse0\nup Mouse1\nwait 5"));
    }

    [Fact]
    public void AbilityDeploysAUnitAndABuildingUndeploys()
    {
        // The box covers world (-12, -12) to (-8, -8); F and a click at screen (300, 250), world
        // (-10, -5), turn the Truck into a Depot there.
        string screen = Run(InGame + "mouse 280 180\nwait 0.1\ndown Mouse0\nwait 0.1\nmouse 320 220\nwait 0.1\nup Mouse0\nwait 0.1\ndown F\nwait 0.1\nup F\nmouse 300 250\nwait 0.1\n" + Click);
        Assert.Contains($"Depot (-10, 0, -5) yaw 180 owner {me} colour (0, 0, 1)", screen);
        Assert.DoesNotContain("Unit Truck", screen);
        // Clicking the Depot selects it, and F turns it back into a Truck at the Depot's spot.
        screen = Run(Click + "down F\nwait 0.1\nup F\nwait 0.1");
        Assert.Contains("Unit Truck (-10, 0, -5) health 100", screen);
        Assert.DoesNotContain("Depot", screen);
    }

    [Fact]
    public void AttackMoveKillsAnEnemyInRange()
    {
        // Half a second after A, the enemy has lost 50 of its 100 health, and one more second
        // leaves it dead.
        Assert.Contains("Enemy Rifleman (20, 0, 15) health 50 outline", Run(InGame + MoveRiflemen + "down A\nwait 0.1\nup A\nwait 0.5"));
        Assert.Contains("Enemy Rifleman (20, 0, 15) health 0 dead", Run("wait 1"));
    }

    [Fact]
    public void PlacesABuildingFromTheProductionTab()
    {
        Assert.Contains("Ghost: (-10, 0, 0) yaw 90", Run(InGame + Place.Replace("up Mouse0", "")));
        string screen = Run("up Mouse0\nwait 0.1");
        Assert.Contains($"Barracks (-10, 0, 0) yaw 90 owner {me} colour (0, 0, 1)", screen);
        Assert.Contains("waiting building: none", screen);
        Assert.DoesNotContain("Ghost:", screen);
    }

    [Fact]
    public void PlacementIsCancelledBlockedAndUsedUpOnce()
    {
        Assert.Contains("waiting building: Barracks", Run(InGame + "call UI_ProductionTab PlaceBuilding 0\ndown Mouse1\nwait 0.1\nup Mouse1\nwait 0.1\nmouse 300 300"));
        // With the pointer over the interface, the click at (350, 300) places nothing, and the
        // ghost stays at (-10, 0, 0) instead of following to (-5, 0, 0).
        Assert.Contains("Ghost: (-10, 0, 0)", Run("call UI_ProductionTab PlaceBuilding 0\nwait 0.1\nui on\nmouse 350 300\n" + Click));
        PlayerBuildingController.instance.canPlace = false;
        // With canPlace false, the click is refused while the ghost follows the mouse.
        Assert.Contains("Ghost: (-5, 0, 0)", Run("ui off\n" + Click));
        PlayerBuildingController.instance.canPlace = true;
        // Once a building is placed, PlaceBuilding again shows no ghost.
        Assert.DoesNotContain("Ghost:", Run(Click + "call UI_ProductionTab PlaceBuilding 0\nwait 0.1"));
    }

    [Fact]
    public void VoicePromptsPlayAndReplay()
    {
        Assert.Contains("Sound: Training", Run(Connect + "call PlayerSoundController PlaySound 4\ncall PlayerSoundController PlaySound 7"));
        Assert.Contains("Sound: Canceled", Run("call PlayerSoundController PlaySound 2"));
    }

    [Fact]
    public void HealthBarShowsHealthInItsColourFacingTheCamera()
    {
        Run(InGame);
        Unit("Enemy Rifleman").health.Value = 50;
        // 50 of 100 health gives fill 0.5 in yellow; the bar faces straight down, toward the
        // camera above it.
        Assert.Contains("Enemy Rifleman Health Bar: fill 0.5 colour (1, 1, 0), facing (0, -1, 0)", Run("wait 0.1"));
        Unit("Enemy Rifleman").health.Value = 150;
        // Fill is not capped at 1, and health over 100 shows white.
        Assert.Contains("Enemy Rifleman Health Bar: fill 1.5 colour (1, 1, 1)", Run("wait 0.1"));
    }
}
