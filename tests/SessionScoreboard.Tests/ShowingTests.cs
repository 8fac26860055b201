/*
 * Checks what players see: the pause panel table, the lobby wall board and its hint, reset by
 * holding a key or both sticks, per-player copies for painted patterns, and nothing at all when
 * switched off. Tests find text objects by name through Game.Text and read their rich text, their
 * positions and the panel's CanvasGroup alpha.
 */
using System.IO;
using System.Linq;
using PaintCan;
using SessionScoreboard;
using TMPro;
using UnityEngine;
using Xunit;

public class ShowingTests
{
    static TMP_Text Table => Game.Text("Table");
    /// <summary>
    /// The panel fades as a whole through the CanvasGroup above the table, so alpha 0 means hidden.
    /// </summary>
    static float PanelAlpha => Table.GetComponentInParent<CanvasGroup>().alpha;
    static int Resets => Game.Logged("Scoreboard reset.");

    [Fact]
    public void PausePanelFadesInWithScoresInPlayerColoursAndOutOnResume()
    {
        Game.Fresh("fight");
        Game.Run("kill 2 1", "pause", "wait 0.5");
        Assert.Equal(1f, PanelAlpha);
        // Rows follow slot order. Labels are in player colours, and the three columns sit at 24,
        // 49 and 74 percent under a smaller grey header.
        Assert.Equal("<color=#9A9A9A><size=55%><pos=24%>WINS<pos=49%>KILLS<pos=74%>DEATHS</size></color>"
            + "\n<color=#F2CC33>P1</color><pos=24%>1<pos=49%>1<pos=74%>0"
            + "\n<color=#3F72F2>P2</color><pos=24%>0<pos=49%>0<pos=74%>1", Table.text);
        Game.Run("resume", "wait 0.5");
        Assert.Equal(0f, PanelAlpha);
    }

    [Fact]
    public void PanelSaysNobodyHasJoinedWithNobodyIn()
    {
        Game.Fresh("fight");
        var players = ControllerHandler.Instance.players;
        var joined = players.ToList();
        // Players are cleared for one frame only and put back before the table updates again, so
        // it still shows the empty message.
        players.Clear();
        Game.Run("wait 0");
        players.AddRange(joined);
        Assert.EndsWith("DEATHS</size></color>\n<color=#9A9A9A><size=55%>NOBODY HAS JOINED</size></color>", Table.text);
    }

    [Fact]
    public void LobbyWallBoardHangsBesideTheLineAndThePanelTableIsLaidOverIt()
    {
        Game.Fresh("lobby");
        Game.Run("wait 1");
        var line = Game.Text("LobbyLine");
        var wall = Game.Text("SessionScoreboard");
        var hint = Game.Text("SessionScoreboardHint");
        Assert.Equal(line.color, wall.color);
        Assert.Equal(line.color, hint.color);
        Assert.Equal("HOLD BOTH STICKS TO RESET", hint.text);
        // Player colours toned 38% of the way from the line's grey.
        Assert.Equal("<size=55%><pos=24%>WINS<pos=49%>KILLS<pos=74%>DEATHS</size>"
            + "\n<color=#8B7C42>P1</color><pos=24%>0<pos=49%>0<pos=74%>0"
            + "\n<color=#475B8B>P2</color><pos=24%>0<pos=49%>0<pos=74%>0", wall.text);
        // The wall's top edge, 8.4 units wide from (-14.2, 8.7), at 54 screen pixels a unit.
        Assert.Equal(-766.8f, Table.rectTransform.anchoredPosition.x, 0.1f);
        // Worked through: -14.2 × 54 = -766.8, 8.7 × 54 = 469.8, and for the width 8.4 × 54 =
        // 453.6.
        Assert.Equal(469.8f, Table.rectTransform.anchoredPosition.y, 0.1f);
        Assert.Equal(453.6f, Table.rectTransform.sizeDelta.x, 0.1f);
        Assert.Equal(28.08f, Table.fontSize, 0.01f);
    }

    [Fact]
    public void HoldingDeleteTwoSecondsWhilePausedResetsOncePerPress()
    {
        Game.Fresh("fight");
        Game.Run("kill 2 1", "pause", "hold delete 1.5");
        // After 1.5 of the two seconds the hint shows progress and the kill is still there.
        Assert.Equal("RESETTING...", Game.Text("Hint").text);
        Assert.Equal(1, Scores.Kills[0]);
        int resets = Resets;
        // Holding on past two seconds resets once only, and another reset needs a new press.
        Game.Run("hold delete 4.5");
        Assert.Equal(resets + 1, Resets);
        Game.Run("kill 1 2", "hold delete 2.5");
        Assert.Equal(0, Scores.Kills[1]);
        Assert.Equal("SCORES RESET", Game.Text("Hint").text);
    }

    [Fact]
    public void SticksResetInTheLobbyButNotInAnUnpausedFight()
    {
        Game.Fresh("fight");
        // In an unpaused fight, held sticks do nothing. In the lobby they reset, and the wall hint
        // confirms it.
        Game.Run("kill 2 1", "hold sticks 2.5");
        Assert.Equal(1, Scores.Kills[0]);
        Game.Run("lobby", "hold sticks 2.5");
        Assert.Equal(0, Scores.Kills[0]);
        Assert.Equal("SCORES RESET", Game.Text("SessionScoreboardHint").text);
    }

    [Fact]
    public void PaintPatternGetsCopiesShowingOnlyThatPlayersLabel()
    {
        Game.Fresh("lobby");
        Game.Run("paint 1", "pause", "wait 0.5");
        var wallCopy = Game.Text("SessionScoreboardPattern0");
        Assert.Same(PaintCanApi.PatternedText(Game.Player(1), wallCopy.font.material), wallCopy.fontSharedMaterial);
        // Alpha tags hide everything but player 1's label, so the painted material shows through
        // P1 alone.
        Assert.Equal("<alpha=#00><size=55%><pos=24%>WINS<pos=49%>KILLS<pos=74%>DEATHS</size>"
            + "\n<alpha=#FF>P1<alpha=#00><pos=24%>0<pos=49%>0<pos=74%>0"
            + "\nP2<pos=24%>0<pos=49%>0<pos=74%>0", Game.Text("Pattern0").text);
        Assert.Equal(Game.Text("Pattern0").text, wallCopy.text);
        // Painting player 1 again removes both copies.
        Game.Run("paint 1");
        Assert.Null(Game.Text("Pattern0"));
        Assert.Null(Game.Text("SessionScoreboardPattern0"));
    }

    [Fact]
    public void SwitchedOffCountsAndShowsNothingAndKeepsTheScores()
    {
        Game.Fresh("fight");
        Game.Run("kill 2 1", "lobby", "wait 1");
        string saved = File.ReadAllText(Game.ScoresFile);
        Plugin.Enabled!.Value = false;
        // Switched off, a kill and a pause bring up no panel, and the lobby gets no wall board or
        // hint.
        Game.Run("fight", "kill 2 1", "pause", "wait 0.5");
        Assert.Equal(0f, PanelAlpha);
        Game.Run("resume", "lobby", "wait 1");
        Assert.Null(Game.Text("SessionScoreboard"));
        Assert.Null(Game.Text("SessionScoreboardHint"));
        // The saved file is unchanged, so play while switched off neither counts nor rewrites
        // scores.
        Assert.Equal(saved, File.ReadAllText(Game.ScoresFile));
    }
}
