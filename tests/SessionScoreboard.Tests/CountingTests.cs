/*
 * Checks how deaths become wins, kills and deaths per slot. Tests start from Game.Fresh, drive the
 * host with commands such as "kill victim killer", and read Scores or Game.Row, which gives the
 * wins, kills and deaths of a zero-based slot, so player 1 is slot 0. The cases cover self-kills,
 * deaths with no killer, AI and bot players, the lobby, online play, a skipped round end, and kill
 * credit carried by rockets, blasts, thrown objects and later hits.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using InControl;
using SessionScoreboard;
using UnityEngine;
using Xunit;

public class CountingTests
{
    [Fact]
    public void KillGivesDeathKillAndWinAndIsSaved()
    {
        Game.Fresh("fight");
        Game.Run("kill 2 1");
        // Player 1 kills player 2, and with only two players in, slot 0 also gets the win.
        Assert.Equal(new[] { 1, 1, 0 }, Game.Row(0));
        Assert.Equal(new[] { 0, 0, 1 }, Game.Row(1));
        // The saved file is rewritten with a header and one line for every slot from 0 to 3,
        // unplayed slots included.
        Assert.Equal("# slot wins kills deaths\n0 1 1 0\n1 0 0 1\n2 0 0 0\n3 0 0 0\n", File.ReadAllText(Game.ScoresFile));
    }

    [Fact]
    public void SuicideAndDeathWithoutKillerAreDeathsOnly()
    {
        Game.Fresh("fight");
        // Player 1 kills itself, then in a new round player 2 dies with no killer, so neither adds
        // a kill.
        Game.Run("kill 1 1", "fight", "kill 2");
        Assert.Equal(new[] { 0, 0, 0, 0 }, Scores.Kills);
        Assert.Equal(new[] { 1, 1, 0, 0 }, Scores.Deaths);
    }

    [Fact]
    public void AiAndBotDevicePlayersAreNotCounted()
    {
        Game.Fresh("fight");
        Game.Run("join 3 ai", "join 4", "fight");
        // Player 4 joined as a human, but once its device is a BotDevice it must stop counting.
        Game.Player(4).PlayerActions = new PlayerActionSet { Device = new BotDevice() };
        // Only the human side of each kill counts: slot 0 gets a kill for AI player 3 and a death
        // from bot player 4.
        Game.Run("kill 3 1", "kill 1 4");
        Assert.Equal(new[] { 1, 0, 0, 0 }, Scores.Kills);
        Assert.Equal(new[] { 1, 0, 0, 0 }, Scores.Deaths);
    }

    [Fact]
    public void NothingCountsOnlineInTheMenuOrOutsideAFight()
    {
        Game.Fresh("lobby");
        // Forcing inFight in the lobby shows that the lobby alone blocks counting. Later, the
        // online round and the fight with inFight cleared must block it too.
        GameManager.inFight = true;
        Game.Run("kill 2 1", "fight", "online on", "kill 2 1", "online off", "fight");
        GameManager.inFight = false;
        Game.Run("kill 2 1");
        Assert.Equal(0, Scores.Wins.Sum() + Scores.Kills.Sum() + Scores.Deaths.Sum());
    }

    static bool Skip() => false;

    [Fact]
    public void NoWinWhenAnEarlierPrefixSkipsTheRoundEnd()
    {
        Game.Fresh("fight");
        var harmony = new Harmony("tests.skip");
        // At high priority this prefix runs first and returns false to skip the round end, so the
        // kill counts but no win may.
        harmony.Patch(AccessTools.Method(typeof(GameManager), nameof(GameManager.AllButOnePlayersDied)),
            new HarmonyMethod(typeof(CountingTests), nameof(Skip)) { priority = Priority.High });
        try { Game.Run("kill 2 1"); }
        finally { harmony.UnpatchAll("tests.skip"); }
        Assert.Equal(new[] { 0, 1, 0 }, Game.Row(0));
    }

    [Fact]
    public void RocketAndImpactKillsCountForTheOwner()
    {
        Game.Fresh("fight");
        Game.Run("rocket 1 2", "fight", "hit 1 2");
        // The rocket and the impact each kill player 2 and end a round, so player 1 has two of
        // each.
        Assert.Equal(new[] { 2, 2, 0 }, Game.Row(0));
    }

    /// The owner's object goes off this far from player 2, beyond its own blast; then, after the wait,
    /// a blast with the given damager, or none, kills player 2.
    static int BlastCredit(float away, string wait, int owner = 1, Controller damager = null)
    {
        Game.Fresh("fight");
        Vector3 victim = Game.Player(2).transform.position;
        var rocket = new GameObject("Rocket");
        rocket.transform.position = new Vector3(victim.x + away, victim.y, victim.z);
        rocket.AddComponent<DamagerHolder>().damager = Game.Player(owner);
        rocket.AddComponent<SpawnObject>().GO();
        Game.Run("wait " + wait);
        var blast = new GameObject("Explosion").AddComponent<Explosion>();
        blast.transform.position = victim;
        blast.damager = damager;
        blast.Explode();
        // The death counts whatever happens to the credit, so only slot 0's kill shows whether
        // player 1 got it.
        Assert.Equal(1, Scores.Deaths[1]);
        return Scores.Kills[0];
    }

    [Fact]
    public void BlastCreditOnlyWithinOneAndAHalfUnitsAndSeconds()
    {
        // 1.2 units and 1.3 seconds are both inside 1.5, so credit is given. 1.6 units or 1.6
        // seconds gives none.
        Assert.Equal(1, BlastCredit(1.2f, "1.3"));
        Assert.Equal(0, BlastCredit(1.6f, "0"));
        Assert.Equal(0, BlastCredit(1.2f, "1.6"));
        // A blast with a damager of its own keeps it.
        Assert.Equal(1, BlastCredit(1.2f, "0", 2, Game.Player(1)));
    }

    [Fact]
    public void ImpactByTheTeamOfAHumanCountsForThatPlayer()
    {
        Game.Fresh("fight");
        var thrown = new GameObject("Thrown");
        // Team 0 is player 1's, so an impact from an object with no owner but that team credits
        // slot 0.
        thrown.AddComponent<TeamHolder>().team = 0;
        thrown.AddComponent<CollisionDamage>().OnCollisionEnter(new Collision { gameObject = Game.Player(2).gameObject });
        Assert.Equal(1, Scores.Kills[0]);
    }

    /// Player 2 survives player 1's rocket, then dies with no hit, as by a fall.
    static int CreditAfter(Action between)
    {
        Game.Fresh("fight");
        // At 200 health the rocket only wounds player 2, which leaves credit without a death.
        Game.Player(2).GetComponent<HealthHandler>().health = 200f;
        Game.Run("rocket 1 2");
        between();
        GameManager.Instance.KillPlayer(Game.Player(2));
        return Scores.Kills[0];
    }

    [Fact]
    public void CreditIsForgottenByAnotherHitAndBySingleLoadsAlone()
    {
        Assert.Equal(1, CreditAfter(() => { }));
        Assert.Equal(1, CreditAfter(() => Game.Run("load additive")));
        // An additive load keeps the credit, but a single load or a later hit with no damager
        // clears it.
        Assert.Equal(0, CreditAfter(() => Game.Run("load")));
        Assert.Equal(0, CreditAfter(() => Game.Player(2).GetComponent<HealthHandler>().TakeDamage(1f, null, DamageType.Other, true, Vector3.zero, Vector3.zero)));
    }
}
