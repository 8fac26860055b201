// Stand-in for the paint companion plugin: a plugin under its GUID, and the one call the scoreboard
// makes. The host gives players a pattern through Patterned.
namespace PaintCan
{
    using System.Collections.Generic;
    using BepInEx;
    using UnityEngine;

    [BepInPlugin("stickfight.paintcan", "PaintCan", "1.0.0")]
    public class PaintCanPlugin : BaseUnityPlugin { }

    public static class PaintCanApi
    {
        public static readonly HashSet<Controller> Patterned = new();
        static readonly Dictionary<(Controller, Material), Material> made = new();

        /// The player's patterned copy of the font material, the same each call, or null without a pattern.
        public static Material PatternedText(Controller player, Material font)
        {
            if (!Patterned.Contains(player)) return null;
            if (!made.TryGetValue((player, font), out var pattern))
                made[(player, font)] = pattern = new Material { name = "Pattern P" + (player.playerID + 1) };
            return pattern;
        }
    }
}
