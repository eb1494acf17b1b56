/*
 * Stores an item's gem as "Gem:Grade" text in its custom data and turns gems into effect values
 * through Rules under SettingsSync.Current. Of and Write are a round trip. Local sums the local
 * player's equipped items per effect and caps each sum. EffectText lists one gem's nonzero effects
 * for a slot and grade.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorthernGemcraft.Core;

/// The gem on an item, and what the local player's gems add up to.
internal static class Enhancements
{
    /// Kept in the item's custom data, so it saves and loads with the item.
    const string Key = "NorthernGemcraft.Gem";

    public static Enhancement Of(ItemDrop.ItemData item)
    {
        // A null item or one with no entry gives default, an empty enhancement of grade 0.
        if (item == null || !item.m_customData.TryGetValue(Key, out var text)) return default;

        var parts = text.Split(':');
        // Enum.Parse and int.Parse throw on text that is not a gem name, a colon and a number.
        return new Enhancement((Gem)Enum.Parse(typeof(Gem), parts[0]), int.Parse(parts[1]));
    }

    public static void Write(ItemDrop.ItemData item, Enhancement enhancement)
    {
        // An empty enhancement removes the key, so Of reads it back as default.
        if (enhancement.IsEmpty) item.m_customData.Remove(Key);
        else item.m_customData[Key] = enhancement.Gem + ":" + enhancement.Grade;
    }

    public static Slot SlotOf(ItemDrop.ItemData item) => Rules.SlotFor((int)item.m_shared.m_itemType);

    public static bool IsLocalPlayer(Character character) => character != null && character == Player.m_localPlayer;

    /// The local player's equipped pieces summed, each effect held to its cap.
    public static Dictionary<Effect, float> Local
    {
        get
        {
            var settings = SettingsSync.Current;
            var worn = Player.m_localPlayer?.GetInventory().GetAllItems().Where(i => i.m_equipped).ToList() ?? new List<ItemDrop.ItemData>();
            return Effects.All.ToDictionary(effect => effect, effect =>
            {
                var sum = worn.Sum(item => Rules.ItemOwnEffect(Of(item), SlotOf(item), effect, settings));
                var cap = settings.CapOf(effect);
                // Caps are in Goodness terms. Example: Jade grade 3 on both helmet and chest gives
                // -15 + -15 = -30 run stamina use. Its goodness of 30 exceeds the cap of 25, so
                // -25 is returned.
                return cap != null && Effects.Goodness(effect, sum) > cap.Value ? Effects.Goodness(effect, cap.Value) : sum;
            });
        }
    }

    public static float OwnEffect(ItemDrop.ItemData item, Effect effect) =>
        Rules.ItemOwnEffect(Of(item), SlotOf(item), effect, SettingsSync.Current);

    public static string GemName(Gem gem) => gem.ToString();

    /// E.g. "+12% attack stamina, +40% durability".
    public static string EffectText(Gem gem, Slot slot, int grade)
    {
        var settings = SettingsSync.Current;
        return string.Join(", ", Effects.All
            .Select(effect => (effect, value: Rules.ItemOwnEffect(new Enhancement(gem, grade), slot, effect, settings)))
            .Where(e => e.value != 0f)
            .Select(e => Effects.Format(e.effect, e.value)));
    }
}
