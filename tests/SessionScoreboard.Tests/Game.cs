// Loads the plugin once per run through the host, in a folder of its own that already holds a .cfg and
// saved scores. Tests run one at a time, each setting the state it needs.
using System;
using System.IO;
using System.Linq;
using PaintCan;
using SessionScoreboard;
using TMPro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    public static readonly StringWriter Log = new();
    public static readonly string Config, Cfg, ScoresFile;
    /// Wins, kills and deaths by slot as read at start.
    public static readonly string LoadedScores;

    static Game()
    {
        string folder = Directory.CreateTempSubdirectory("scoreboard").FullName;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
        Environment.CurrentDirectory = folder;
        Directory.CreateDirectory(Config = BepInEx.Paths.ConfigPath);
        File.WriteAllText(Cfg = Path.Combine(Config, "stickfight.sessionscoreboard.cfg"), "[Scoreboard]\nEnabled = true\nOldKey = 1\n");
        File.WriteAllText(ScoresFile = Path.Combine(Config, "SessionScoreboard.txt"), "# slot wins kills deaths\n1 2 3 4\nnot a score\n4 1 1 1\n1 5 6 7\n");
        Console.SetOut(Log);
        Host.Start();
        LoadedScores = string.Join("|", new[] { Scores.Wins, Scores.Kills, Scores.Deaths }.Select(a => string.Join(" ", a)));
        Run("join 1", "join 2");
    }

    public static void Run(params string[] commands)
    {
        foreach (string command in commands) Host.Run(command);
    }

    /// Switched on, offline, unpaused, players 1 and 2 alone, no pattern, no credit, no score, then the round.
    public static void Fresh(string round)
    {
        Plugin.Enabled!.Value = true;
        ControllerHandler.Instance.players.RemoveAll(c => c.playerID > 1);
        PaintCanApi.Patterned.Clear();
        Scores.Reset();
        Run("online off", "resume", "load", round, "wait 0.5");
    }

    /// How many logged lines contain the text.
    public static int Logged(string text) => Log.ToString().Split('\n').Count(l => l.Contains(text));

    public static Controller Player(int n) => ControllerHandler.Instance.players.First(c => c.playerID == n - 1);

    public static TMP_Text Text(string name) => UnityEngine.Object.FindObjectsOfType<TMP_Text>().FirstOrDefault(t => t.name == name);

    /// Wins, kills, deaths of a slot.
    public static int[] Row(int slot) => new[] { Scores.Wins[slot], Scores.Kills[slot], Scores.Deaths[slot] };
}
