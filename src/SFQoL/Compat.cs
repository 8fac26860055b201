namespace SFQoL;

using System;
using System.Reflection;
using BepInEx.Bootstrap;
using InControl;
using UnityEngine;

/// Describes loaded companion mods by reflection, so this plugin has no hard reference to
/// them. A stale DLL thus skips its own lookup instead of breaking the whole game.
internal static class Compat
{
    /// <summary>
    /// Set once a lookup is final: the type was found, or the first frame has passed so a missing
    /// mod is taken as absent.
    /// </summary>
    private static bool searched;
    private static FieldInfo? roundsActive;
    private static PropertyInfo? roundsArmed;
    private static FieldInfo? cardPicking;
    private static bool cardSearched;

    /// <summary>
    /// Null when the Rounds mod is absent or has no live instance; a renamed type gives null too,
    /// as GetType is told not to throw.
    /// </summary>
    private static Type? RoundsType(string name)
    {
        if (!Chainloader.PluginInfos.TryGetValue("stickfight.stickrounds", out var info)
            || info.Instance == null)
            return null;
        return info.Instance.GetType().Assembly.GetType(name, false);
    }

    private static void Find()
    {
        if (searched) return;
        var t = RoundsType("StickRounds.RoundsMode");
        // Cache the miss too, but only once the mod *should* have loaded: an early try is
        // still worth repeating.
        searched = t != null || Time.frameCount > 1;
        if (t == null) return;
        const BindingFlags bf = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        roundsActive = t.GetField("Active", bf);
        roundsArmed = t.GetProperty("Armed", bf);
    }

    /// In a Rounds sequence: armed or active.
    public static bool Rounds
    {
        get
        {
            Find();
            try
            {
                // Either member may be missing or not a bool; the catch below turns that into
                // false.
                if (roundsArmed is { } a && (bool)a.GetValue(null, null)!) return true;
                if (roundsActive is { } f && (bool)f.GetValue(null)!) return true;
            }
            catch { }
            return false;
        }
    }

    /// The Rounds card screen itself.
    public static bool CardScreen
    {
        get
        {
            if (!cardSearched)
            {
                Type? t = RoundsType("StickRounds.CardPick");
                // Same caching rule as Find: a miss on the first frame is retried.
                cardSearched = t != null || Time.frameCount > 1;
                if (t != null)
                    cardPicking = t.GetField("Picking", BindingFlags.Static
                        | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try { return cardPicking != null && (bool)cardPicking.GetValue(null)!; }
            catch { return false; }
        }
    }

    /// Whether a Rounds match is being played right now, outside the menu.
    public static bool RoundsMatch
    {
        get
        {
            Find();
            try
            {
                // The menu check keeps menu time out even while the mode's flag stays set.
                return roundsActive is { } f && (bool)f.GetValue(null)! && !GameManager.stillInMenu;
            }
            catch { return false; }
        }
    }

    public static bool IsBotDevice(InputDevice d)
    {
        // Matched by type name, as the bot device type is only known by reflection.
        return d != null && d.GetType().Name == "BotDevice";
    }
}
