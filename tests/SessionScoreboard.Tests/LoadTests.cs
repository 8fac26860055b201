/*
 * Checks start-up: the plugin logs its version, keeps its config section, drops keys nothing
 * binds, builds one Board and reads saved scores. Bad lines are skipped, and a file that can't be
 * read gives one warning.
 */
using System.IO;
using BepInEx.Bootstrap;
using SessionScoreboard;
using SFQoL;
using Xunit;

public class LoadTests
{
    static int Warnings => Game.Logged("[Warning");

    [Fact]
    public void LoadsWithItsConfigAndBoard()
    {
        Game.Run("show");
        Assert.Contains("[Info   :Scoreboard] Scoreboard 1.0.2 loaded.", Game.Log.ToString());
        string cfg = File.ReadAllText(Game.Cfg);
        Assert.Contains("[Scoreboard]", cfg);
        Assert.Contains("Enabled = true", cfg);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Board>());
    }

    [Fact]
    public void DropsOnlyKeysThatNothingBinds()
    {
        Assert.DoesNotContain("OldKey", File.ReadAllText(Game.Cfg));
        // With nothing orphaned the file is left alone.
        File.AppendAllText(Game.Cfg, "# mine\n");
        // Running DropOld again on a file with no orphans must not rewrite it, so the appended
        // comment survives.
        QolConfig.DropOld(Chainloader.PluginInfos[Plugin.Guid].Instance.Config);
        Assert.EndsWith("# mine\n", File.ReadAllText(Game.Cfg));
    }

    [Fact]
    public void ReadsSavedScoresSkippingWhatDoesNotParse()
    {
        // The header, the bad line and slot 4 are skipped; slot 1 keeps its last line.
        Assert.Equal("0 5 0 0|0 6 0 0|0 7 0 0", Game.LoadedScores);
        Game.Fresh("fight");
        Game.Run("kill 2 1");
        int warnings = Warnings;
        Scores.Load(Path.Combine(Game.Config, "missing.txt"));
        Assert.Equal(warnings, Warnings);
        // Holding the file open with FileShare.None makes the read fail, while a missing file
        // gives no warning.
        using (new FileStream(Game.ScoresFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Scores.Load(Game.ScoresFile);
        Assert.Equal(warnings + 1, Warnings);
        Assert.Contains("[Warning:Scoreboard] Couldn't read the scoreboard: ", Game.Log.ToString());
        // A failed load leaves the round's scores in memory as they were.
        Assert.Equal(new[] { 1, 1, 0 }, Game.Row(0));
    }
}
