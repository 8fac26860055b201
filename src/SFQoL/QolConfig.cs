namespace SFQoL;

using BepInEx.Configuration;
using HarmonyLib;

/// Shared bits for the QoL plugins. The on/off switch is an entry in the .cfg file.
internal static class QolConfig
{
    public static ConfigEntry<bool> Enabled(ConfigFile config, string section, string description)
    {
        // Defaults to on, so a fresh config counts and shows.
        return config.Bind(section, "Enabled", true, description);
    }

    private static System.Collections.Generic.Dictionary<ConfigDefinition, string>? Orphans(ConfigFile config)
    {
        // OrphanedEntries is private in BepInEx, hence Harmony's Traverse; null if it can't be
        // read.
        return Traverse.Create(config).Property("OrphanedEntries")
            .GetValue<System.Collections.Generic.Dictionary<ConfigDefinition, string>>();
    }

    public static string? Old(ConfigFile config, string section, string key)
    {
        var d = Orphans(config);
        // Null when the key was never in the file or the dictionary isn't reachable.
        return d != null && d.TryGetValue(new ConfigDefinition(section, key), out var v) ? v : null;
    }

    /// Seeds an orphaned entry, so later Binds find its old value instead of the default.
    public static void SetOld(ConfigFile config, string section, string key, string value)
    {
        var d = Orphans(config);
        if (d != null)
            d[new ConfigDefinition(section, key)] = value;
    }

    /// Drops entries nothing bound this run, e.g. old shortcuts, and saves the file.
    public static void DropOld(ConfigFile config)
    {
        System.Collections.Generic.Dictionary<ConfigDefinition, string>? orphans = Orphans(config);
        // Nothing orphaned means nothing to rewrite, so the file is left alone.
        if (orphans == null || orphans.Count == 0) return;
        orphans.Clear();
        config.Save();
    }
}
