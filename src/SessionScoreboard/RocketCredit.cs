using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SessionScoreboard
{
    // Credits blast and impact kills to whoever fired. The owner is read off the game's own DamagerHolder
    // or TeamHolder: recorded where a spawned object goes off and looked up by an explosion without a
    // damager of its own, or read straight off the colliding object on impact.
    internal static class RocketCredit
    {
        struct Blast { public Vector3 Pos; public Controller Owner; public float At; }
        static readonly List<Blast> blasts = new List<Blast>();

        // Set for the length of an Explode or OnCollisionEnter call and cleared by its finalizer
        public static Controller Current;

        public static void Reset()
        {
            blasts.Clear();
            Current = null;
        }

        public static Controller OwnerOf(Component c)
        {
            var dh = c.GetComponentInParent<DamagerHolder>();
            if (dh != null && dh.damager != null) return dh.damager;
            var th = c.GetComponentInParent<TeamHolder>();
            var ch = ControllerHandler.Instance;
            if (th == null || ch == null || ch.players == null) return null;
            for (int i = 0; i < ch.players.Count; i++)
            {
                var p = ch.players[i];
                // Only a human player whose ID equals the holder's team gets the credit.
                if (p != null && !p.isAI && p.playerID == th.team) return p;
            }
            return null;
        }

        // Records the owner of a spawned object where it goes off, for an explosion there shortly after
        // to look up; entries older than two seconds are dropped.
        public static void GoesOff(SpawnObject s)
        {
            var owner = OwnerOf(s);
            if (owner == null) return;
            float now = Time.time;
            for (int i = blasts.Count - 1; i >= 0; i--)
                if (now - blasts[i].At > 2f) blasts.RemoveAt(i);
            blasts.Add(new Blast { Pos = s.transform.position, Owner = owner, At = now });
        }

        public static Controller Find(Vector3 p)
        {
            const float Radius = 1.5f;
            float now = Time.time;
            // Newest first, so the most recent blast within 1.5 units and 1.5 seconds wins.
            for (int i = blasts.Count - 1; i >= 0; i--)
                if (now - blasts[i].At < 1.5f && (blasts[i].Pos - p).sqrMagnitude < Radius * Radius)
                    return blasts[i].Owner;
            return null;
        }
    }

    [HarmonyPatch(typeof(SpawnObject), "GO")]
    internal static class RocketGoesOffPatch
    {
        static void Prefix(SpawnObject __instance) { try { RocketCredit.GoesOff(__instance); } catch { } }
    }

    [HarmonyPatch(typeof(Explosion), "Explode")]
    internal static class RocketBlastPatch
    {
        static void Prefix(Explosion __instance)
        {
            // Cleared first so an owner from an earlier call never leaks into this one, even if
            // the lookup throws.
            RocketCredit.Current = null;
            // Explosions carrying their own damager are left alone; only ownerless ones are looked
            // up.
            try { if (__instance.damager == null) RocketCredit.Current = RocketCredit.Find(__instance.transform.position); } catch { }
        }

        /// <summary>
        /// Runs even when Explode throws, and passes the exception on unchanged.
        /// </summary>
        static System.Exception Finalizer(System.Exception __exception) { RocketCredit.Current = null; return __exception; }
    }

    [HarmonyPatch(typeof(CollisionDamage), "OnCollisionEnter")]
    internal static class RocketImpactPatch
    {
        static void Prefix(CollisionDamage __instance)
        {
            RocketCredit.Current = null;
            try { RocketCredit.Current = RocketCredit.OwnerOf(__instance); } catch { }
        }

        static System.Exception Finalizer(System.Exception __exception) { RocketCredit.Current = null; return __exception; }
    }
}
