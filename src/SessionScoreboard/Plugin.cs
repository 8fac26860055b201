/*
 * Counts wins, kills and deaths per player slot in local matches and writes them to a text file.
 * Awake loads the saved scores, applies the Harmony patches, clears rocket credits on each
 * single-mode scene load and creates a persistent Board object. TakeDamagePatch records, per
 * victim, the rocket owner given by RocketCredit.Current. KillPlayerPatch consumes that record to
 * choose the killer, and RoundOverPatch credits a surviving player with the win. Every change
 * increments Scores.Version and rewrites the file.
 */
namespace SessionScoreboard;

using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using IO = System.IO;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "stickfight.sessionscoreboard";
    public const string Name = "Scoreboard";
    public const string Version = "1.0.2";

    internal static ManualLogSource? Log;
    internal static ConfigEntry<bool>? Enabled;

    private void Awake()
    {
        Log = Logger;
        Enabled = SFQoL.QolConfig.Enabled(Config, Name,
            "Counts wins, kills and deaths per colour. Off = nothing is counted or shown. " +
            "Saved scores are kept.");
        // Only Enabled is bound at this point, so any other leftover entry is removed and the file
        // saved; moving this above the Bind would drop the saved Enabled value.
        SFQoL.QolConfig.DropOld(Config);
        Scores.Load(IO.Path.Combine(Paths.ConfigPath, "SessionScoreboard.txt"));

        // Applies every HarmonyPatch class in this assembly, including the three below.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

        // A freshly loaded level forgets the remembered rocket credits.
        SceneManager.sceneLoaded += (_, mode) =>
        {
            // Additive loads keep the current credits.
            if (mode != LoadSceneMode.Single) return;
            TakeDamagePatch.LastRocket.Clear();
            RocketCredit.Reset();
        };

        var board = new GameObject("SessionScoreboard");
        Object.DontDestroyOnLoad(board);
        // Hidden from the hierarchy and never saved with a scene.
        board.hideFlags = HideFlags.HideAndDontSave;
        board.AddComponent<Board>();

        Logger.LogInfo(Name + " " + Version + " loaded.");
    }
}

/// Session win/kill/death counters per player slot, saved to a file. Nothing is counted in
/// online matches or while in the menu.
internal static class Scores
{
    public const int Slots = 4;

    /// Persisted straight away, so nothing is lost when the game closes mid-session.
    private static string file = "";

    /// <summary>
    /// Indexed by playerID, 0 to Slots - 1.
    /// </summary>
    public static readonly int[] Wins = new int[Slots];
    public static readonly int[] Kills = new int[Slots];
    public static readonly int[] Deaths = new int[Slots];
    /// Bumps on every load and change.
    public static int Version;

    public static bool Counting
    {
        // Relies on Awake having bound Enabled.
        get { return Plugin.Enabled!.Value && !MatchmakingHandler.IsNetworkMatch && !GameManager.stillInMenu; }
    }

    /// <summary>
    /// The id must be within 0 to Slots - 1, or the array access throws.
    /// </summary>
    public static bool Any(int id) { return Wins[id] + Kills[id] + Deaths[id] > 0; }

    public static void Load(string path)
    {
        file = path;
        try
        {
            if (!IO.File.Exists(path)) return;
            foreach (string line in IO.File.ReadAllLines(path))
            {
                // Lines are "slot wins kills deaths": "2 5 3 1" sets slot 2 to 5 wins, 3 kills and
                // 1 death. The "#" header fails to parse and is skipped, extra fields are ignored,
                // and a later line for the same slot wins.
                string[] p = line.Split(' ');
                if (p.Length >= 4
                    && int.TryParse(p[0], out int id) && id >= 0 && id < Slots
                    && int.TryParse(p[1], out int w)
                    && int.TryParse(p[2], out int k)
                    && int.TryParse(p[3], out int d))
                {
                    Wins[id] = w; Kills[id] = k; Deaths[id] = d;
                }
            }
        }
        catch (System.Exception x)
        {
            Plugin.Log!.LogWarning("Couldn't read the scoreboard: " + x.Message);
        }
        // Incremented even when the file is missing or unreadable.
        Version++;
    }

    private static void Save()
    {
        // Incremented before writing, so a failed write still marks the change.
        Version++;
        try
        {
            var s = new System.Text.StringBuilder("# slot wins kills deaths\n");
            for (int i = 0; i < Slots; i++)
                s.Append(i).Append(' ').Append(Wins[i]).Append(' ')
                 .Append(Kills[i]).Append(' ').Append(Deaths[i]).Append('\n');
            // The whole file is rewritten on each change.
            IO.File.WriteAllText(file, s.ToString());
        }
        catch (System.Exception x)
        {
            Plugin.Log!.LogWarning("Couldn't save the scoreboard: " + x.Message);
        }
    }

    private static bool Valid(Controller? c)
    {
        // Excludes AI players and players on a bot device; a player without PlayerActions counts
        // as human.
        return c != null && !c.isAI && c.playerID >= 0 && c.playerID < Slots
            && (c.PlayerActions == null || !SFQoL.Compat.IsBotDevice(c.PlayerActions.Device));
    }

    public static void Won(Controller? c)
    {
        if (!Valid(c)) return;
        Wins[c!.playerID]++;
        Save();
    }

    public static void Died(Controller? victim, Controller? killer)
    {
        bool any = false;
        if (Valid(victim)) { Deaths[victim!.playerID]++; any = true; }
        // In a self-kill the victim gets only the death.
        if (Valid(killer) && killer != victim)
        {
            Kills[killer!.playerID]++;
            any = true;
        }
        // A single save covers both counters.
        if (any) Save();
    }

    public static void Reset()
    {
        // The zeroed counters are written to the file too.
        System.Array.Clear(Wins, 0, Slots);
        System.Array.Clear(Kills, 0, Slots);
        System.Array.Clear(Deaths, 0, Slots);
        Save();
        Plugin.Log!.LogInfo("Scoreboard reset.");
    }
}

/// Remembers which player placed the rocket that is about to kill someone.
[HarmonyPatch(typeof(HealthHandler), "TakeDamage", typeof(float), typeof(Controller),
    typeof(DamageType), typeof(bool), typeof(UnityEngine.Vector3), typeof(UnityEngine.Vector3))]
internal static class TakeDamagePatch
{
    /// Last rocket thrower per victim, single-threaded and pruned by KillPlayer.
    public static readonly Dictionary<Controller, Controller?> LastRocket = new();

    private static void Prefix(HealthHandler __instance, Controller? damager)
    {
        Controller? victim = __instance.GetComponent<Controller>();
        if (victim == null) return;
        // A hit without a damager while a rocket is being credited counts for the
        // rocket's owner; any other hit forgets an earlier credit.
        if (damager == null && RocketCredit.Current != null)
        {
            // The damager-less hit is credited to the rocket's owner and replaces any earlier
            // credit.
            LastRocket[victim] = RocketCredit.Current;
            return;
        }
        LastRocket.Remove(victim);
    }
}

[HarmonyPatch(typeof(GameManager), nameof(GameManager.KillPlayer))]
internal static class KillPlayerPatch
{
    private static void Prefix(Controller? playerToKill)
    {
        if (playerToKill == null) return;
        // The entry is removed even when nothing is counted, so the map only holds victims still
        // alive.
        bool hadRocket = TakeDamagePatch.LastRocket.TryGetValue(playerToKill, out Controller? rocketKiller);
        TakeDamagePatch.LastRocket.Remove(playerToKill);

        if (!Scores.Counting || !GameManager.inFight) return;
        // A remembered rocket owner takes precedence over the victim's own damager field.
        Scores.Died(playerToKill, hadRocket ? rocketKiller : playerToKill.damager);
    }
}

/// Counts for the player who survived the round.
[HarmonyPatch(typeof(GameManager), nameof(GameManager.AllButOnePlayersDied))]
internal static class RoundOverPatch
{
    /// Runs late, so a prefix that skips the round end also skips the win.
    [HarmonyPriority(Priority.Low)]
    private static void Prefix(GameManager __instance, bool __runOriginal)
    {
        if (!Scores.Counting || !__runOriginal) return;
        // Only the first non-null alive player gets a win; if none is left, nobody does.
        foreach (Controller? c in __instance.playersAlive)
            if (c != null)
            {
                Scores.Won(c);
                break;
            }
    }
}
