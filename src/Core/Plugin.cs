/*
 * Starts the mod: Awake binds each setting to the config, with EnhanceSettings' own defaults,
 * hands SettingsSync a way to read them and applies every Harmony patch in the assembly. Until
 * Awake runs, SettingsSync falls back to plain defaults and Detail logs nothing.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using NorthernGemcraft.Core;

namespace NorthernGemcraft;

/// The start: BepInEx loads this class, and Awake binds the config and applies every patch.
[BepInPlugin(Guid, "Northern Gemcraft", "1.0.0")]
internal class Plugin : BaseUnityPlugin
{
    const string Guid = "northern.gemcraft";

    static Plugin instance;
    static ConfigEntry<bool> detailLog;

    void Awake()
    {
        instance = this;
        var defaults = new EnhanceSettings();
        var enabled = Config.Bind("General", "Enabled", defaults.Enabled, "Gemcraft on");
        detailLog = Config.Bind("General", "DetailLog", false, "Log what gemcraft does");
        var maxGrade = Config.Bind("Gems", "MaxGrade", defaults.MaxGrade, "Highest grade");
        var removeReturnsGem = Config.Bind("Gems", "RemoveReturnsGem", defaults.RemoveReturnsGem, "Remove gives the gem back");
        var slots = Config.Bind("Gems", "Slots", defaults.Slots, "Slots whose gems work");
        var stationLevel = Config.Bind("Gems", "StationLevel", defaults.StationLevel, "Station level needed (0: any)");
        var coinsPerGrade = Config.Bind("Gems", "CoinsPerGrade", defaults.CoinsPerGrade, "AncientCoins per grade");
        var caps = Config.Bind("Gems", "Caps", defaults.Caps, "Effect:cap pairs; costs and damage taken are capped on their decrease");

        // A factory, not a snapshot: each call reads the entries' current values, so a changed
        // config entry counts from the next read of the settings.
        SettingsSync.Local = () => new EnhanceSettings
        {
            Enabled = enabled.Value, MaxGrade = maxGrade.Value, RemoveReturnsGem = removeReturnsGem.Value, Slots = slots.Value,
            StationLevel = stationLevel.Value, CoinsPerGrade = coinsPerGrade.Value, Caps = caps.Value,
        };

        // The Harmony id is the Guid, which is the owner name that patch info reports.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
    }

    /// A log line, written only while the detail log is on.
    public static void Detail(string message)
    {
        // The null check lets Detail be called before Awake has bound the entry.
        if (detailLog != null && detailLog.Value) instance.Logger.LogInfo(message);
    }
}
