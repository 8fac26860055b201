// The host's part, standing in for the game: lays out its scene, loads the plugin and the paint companion
// through the Chainloader as BepInEx does, then reads commands, one a line, and runs a frame after each.
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using InControl;
using PaintCan;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    /// <summary>
    /// One frame's time, 1/60 s. Wait turns seconds into this many frames, so "wait 0.5" runs 30
    /// frames before Run's own frame.
    /// </summary>
    const float Step = 1f / 60f;
    /// <summary>
    /// Start names this layer "MENU", so NameToLayer("MENU") gives 5. The pause camera's mask, 1
    /// &lt;&lt; 5 = 32, draws only this layer.
    /// </summary>
    const int MenuLayer = 5;
    static Camera pauseCamera;
    static GameObject lobby;
    /// <summary>
    /// The one pad the host drives. It joins InputManager.Devices in Start. Only "hold" presses its
    /// two stick buttons, and every Run releases them first.
    /// </summary>
    static readonly InputDevice pad = new();

    public static void Main()
    {
        Start();
        // Reads until the end of input or a line that trims to "quit". A failing command prints
        // its error and the loop goes on. LateUpdate runs through reflection, so its exceptions
        // arrive wrapped, and the inner message is the one printed.
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            try { Run(line); }
            catch (Exception x) { Console.WriteLine("! " + (x.InnerException ?? x).Message); }
        }
    }

    /// The scene as the game has it, in the lobby.
    public static void Start()
    {
        LayerMask.names[MenuLayer] = "MENU";
        var main = new GameObject("Main Camera").AddComponent<Camera>();
        main.orthographicSize = 10f;
        main.transform.position = new Vector3(0f, 0f, -10f);
        // Stays disabled until "pause". Camera.main matches only the camera named "Main Camera",
        // so it never picks this one.
        pauseCamera = new GameObject("Camera_Pause") { layer = MenuLayer }.AddComponent<Camera>();
        pauseCamera.cullingMask = 1 << MenuLayer;
        pauseCamera.enabled = false;

        var font = new TMP_FontAsset { name = "Anton SDF", material = new Material { name = "Anton SDF Material" } };
        var game = new GameObject("GameManager");
        var gm = game.AddComponent<GameManager>();
        game.AddComponent<PauseManager>().pauseAnim = new PauseAnimation();
        gm.winText = new GameObject("WinText").AddComponent<TextMeshProUGUI>();
        gm.winText.font = font;
        gm.winText.gameObject.SetActive(false);
        // One material per slot. Join picks it by n - 1, so only players 1 to 4 can join; "join 5"
        // throws, and Main prints the error.
        new GameObject("ControllerHandler").AddComponent<ControllerHandler>().colors = new[]
        {
            new Material { color = new Color(0.95f, 0.8f, 0.2f) }, new Material { color = new Color(0.25f, 0.45f, 0.95f) },
            new Material { color = new Color(0.9f, 0.25f, 0.25f) }, new Material { color = new Color(0.3f, 0.8f, 0.35f) },
        };
        InputManager.Devices.Add(pad);

        lobby = new GameObject("Lobby");
        var line = new GameObject("LobbyLine").AddComponent<TextMeshPro>();
        line.transform.SetParent(lobby.transform, false);
        line.transform.position = new Vector3(-10f, 3f, 11.8f);
        line.font = font;
        line.fontSize = 5f;
        line.color = new Color(0.3f, 0.3f, 0.3f);
        line.text = "KILL YOUR FRIENDS TO START";

        // This call must follow the scene's layout, because AddComponent runs each plugin's Awake
        // at once and the plugins see only what exists by then. The Stubs assembly brings the
        // paint companion's plugin.
        Chainloader.Load("SessionScoreboard", "Stubs");
        Engine.Frame(Step);
    }

    /// One command, then one frame. Keys and sticks held by the last command are let go first.
    public static void Run(string command)
    {
        Input.held.Clear();
        pad.LeftStickButton.IsPressed = pad.RightStickButton.IsPressed = false;
        // An empty or all-space line has no words, so FirstOrDefault is null and only a frame
        // runs. A command that throws, such as "join" with no number, leaves before Engine.Frame,
        // so it runs no frame.
        string[] w = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (w.FirstOrDefault())
        {
            case "join": Join(int.Parse(w[1]), w.Length > 2 && w[2] == "ai"); break;
            case "lobby": Round(true); break;
            case "fight": Round(false); break;
            case "online": MatchmakingHandler.IsNetworkMatch = w[1] == "on"; break;
            case "kill":
                var health = Player(w[1]).GetComponent<HealthHandler>();
                // Damage equal to the current health takes it to exactly zero, so TakeDamage
                // reaches KillPlayer. The optional third word names the killer; without it the
                // damager is null. A player already at zero is left as is.
                health.TakeDamage(health.health, w.Length > 2 ? Player(w[2]) : null, DamageType.Other, true, Vector3.zero, Vector3.zero);
                break;
            // Join puts player n at x = 5n, so players stand at least 5 apart, and the explosion's
            // radius is 1. It therefore hits only the victim. The explosion's damager is null, so
            // only the thrown object's DamagerHolder names the owner.
            case "rocket": Thrown(w[1], w[2]).AddComponent<SpawnObject>().GO(); break;
            // CollisionDamage also passes a null damager, so here too only the DamagerHolder names
            // the owner.
            case "hit": Thrown(w[1], w[2]).AddComponent<CollisionDamage>().OnCollisionEnter(new Collision { gameObject = Player(w[2]).gameObject }); break;
            // Loading only raises sceneLoaded with the mode. "load additive" picks Additive; any
            // other word, or none, picks Single.
            case "load": SceneManager.LoadScene("Level", w.Length > 1 && w[1] == "additive" ? LoadSceneMode.Additive : LoadSceneMode.Single); break;
            case "pause": case "resume":
                // isPaused, the pause camera and state1 move together: "pause" gives true, true,
                // false, and "resume" gives the reverse.
                PauseManager.isPaused = pauseCamera.enabled = w[0] == "pause";
                GameManager.Instance.GetComponent<PauseManager>().pauseAnim.state1 = !PauseManager.isPaused;
                break;
            case "hold":
                // "hold delete 2" holds Delete; any other second word presses both stick buttons.
                // The key or buttons stay held through the waited frames and Run's own frame, and
                // the next Run lets go.
                if (w[1] == "delete") Input.held.Add(KeyCode.Delete);
                else pad.LeftStickButton.IsPressed = pad.RightStickButton.IsPressed = true;
                Wait(w[2]);
                break;
            case "wait": Wait(w[1]); break;
            // Toggles the pattern: Remove is false when the player had none, and then the player
            // is added.
            case "paint": if (!PaintCanApi.Patterned.Remove(Player(w[1]))) PaintCanApi.Patterned.Add(Player(w[1])); break;
            case "show": Show(); break;
            case null: break;
            default: Console.WriteLine("! unknown command: " + command); break;
        }
        Engine.Frame(Step);
    }

    static void Join(int n, bool ai)
    {
        var go = new GameObject("Player" + n);
        go.transform.position = new Vector3(n * 5f, 0f, 0f);
        var player = go.AddComponent<Controller>();
        player.playerID = n - 1;
        player.isAI = ai;
        go.AddComponent<HealthHandler>();
        go.AddComponent<CharacterInformation>().myMaterial = ControllerHandler.Instance.colors[n - 1];
        ControllerHandler.Instance.players.Add(player);
        GameManager.Instance.playersAlive.Add(player);
    }

    /// Players 1 to 4 on the command line are slots 0 to 3.
    static Controller Player(string n) => ControllerHandler.Instance.players.First(c => c.playerID == int.Parse(n) - 1);

    /// Back in the lobby or into a new fight, everyone alive again.
    static void Round(bool inLobby)
    {
        GameManager.stillInMenu = inLobby;
        GameManager.inFight = !inLobby;
        lobby.SetActive(inLobby);
        // A copy, so KillPlayer's removals from playersAlive leave the joined list whole.
        GameManager.Instance.playersAlive = ControllerHandler.Instance.players.ToList();
        // Health goes back to 100, or TakeDamage would return early for anyone who died last
        // round.
        foreach (var player in ControllerHandler.Instance.players) player.GetComponent<HealthHandler>().health = 100f;
    }

    /// Something of the owner's that goes off where the victim stands.
    static GameObject Thrown(string owner, string victim)
    {
        var thrown = new GameObject("Rocket");
        thrown.transform.position = Player(victim).transform.position;
        thrown.AddComponent<DamagerHolder>().damager = Player(owner);
        return thrown;
    }

    static void Wait(string seconds)
    {
        // Rounds to whole frames: "0.1" gives 6, and anything under half a frame, or negative,
        // gives none. The invariant culture makes the decimal separator a dot.
        for (int i = (int)Math.Round(double.Parse(seconds, CultureInfo.InvariantCulture) / Step); i > 0; i--) Engine.Frame(Step);
    }

    /// Each visible text: its name, its canvas alpha where it has one, its rich text.
    static void Show()
    {
        foreach (var text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
        {
            var group = text.GetComponentInParent<CanvasGroup>();
            // FindObjectsOfType already leaves out texts under an inactive object. This line also
            // drops texts whose nearest CanvasGroup, searched from the text's own object upward,
            // has alpha 0 or less.
            if (group != null && group.alpha <= 0f) continue;
            // "0.##" prints 0.5 as "0.5" and 1 as "1".
            string alpha = group != null ? " (alpha " + group.alpha.ToString("0.##", CultureInfo.InvariantCulture) + ")" : "";
            Console.WriteLine(text.name + alpha + ": " + text.text);
        }
    }
}
