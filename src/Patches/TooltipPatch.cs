using System;
using System.Text;
using HarmonyLib;
using NorthernGemcraft.Core;

namespace NorthernGemcraft.Patches;

/// <summary>
/// Puts the gem line on every item that can hold one.
/// </summary>
[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
    new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
internal static class TooltipPatch
{
    private const string GemColor = "#E8B04B";

    private static void Postfix(ItemDrop.ItemData item, ref string __result)
    {
        var enh = Enhancements.Of(item);
        var slot = Enhancements.SlotOf(item);
        // Items with no gem or no gem slot get no extra line.
        if (enh.IsEmpty || slot == Slot.None) { return; }

        var settings = SettingsSync.Current;

        if (slot == Slot.Weapon && settings.CanEnhance(slot))
        {
            var attack = item.m_shared.m_attack;

            __result = WithEnhanced(__result, "$item_staminause", attack.m_attackStamina,
                Rules.ItemOwnEffect(enh, slot, Effect.StaminaUse, settings));
            __result = WithEnhanced(__result, "$item_eitruse", attack.m_attackEitr,
                Rules.ItemOwnEffect(enh, slot, Effect.EitrUse, settings));
        }

        var line = "\n\n<color=" + GemColor + ">" + Enhancements.GemName(enh.Gem) + " " + Enhancement.Roman(enh.Grade) + "</color>";

        if (settings.CanEnhance(slot))
        {
            line += ": " + Enhancements.EffectText(enh.Gem, slot, enh.Grade);
            line += Totals(settings);
        }
        else
        {
            // The gem stays listed but gives no effect while its slot is switched off in settings.
            line += " (inactive)";
        }

        __result += line;
    }

    /// <summary>
    /// Every effect the player is wearing up right now, side by side.
    ///
    /// A cap is measured against the real sum of the player's gems.
    /// </summary>
    private static string Totals(EnhanceSettings settings)
    {
        var local = Enhancements.Local;
        var sb = new StringBuilder("\n\n<color=" + GemColor + ">All your gems together</color>");
        int shown = 0;

        foreach (var effect in Effects.All)
        {
            float value = local[effect];
            float? cap = settings.CapOf(effect);
            // Item-bound effects are skipped here, and zero totals are listed only when they have
            // a cap.
            if (Effects.OnItem(effect) || (value == 0f && cap == null)) { continue; }

            sb.Append("\n  ").Append(Effects.Format(effect, value));

            if (cap != null)
            {
                // The 0.01 allowance keeps float rounding from hiding a cap that has been reached.
                bool reached = Effects.Goodness(effect, value) >= cap.Value - 0.01f;
                sb.Append(reached
                    ? $" <color=yellow>(cap {cap.Value:0.#}% reached)</color>"
                    : $" (cap {cap.Value:0.#}%)");
            }

            shown++;
        }

        // Returns nothing when no line was added, so the heading never stands alone.
        return shown > 0 ? sb.ToString() : "";
    }

    /// <summary>
    /// Restates the number the game already printed, with the gem's share on it.
    ///
    /// The base value line is found and rewritten in place rather than reproduced.
    /// </summary>
    private static string WithEnhanced(string tooltip, string token, float baseValue, float percent)
    {
        // With no base cost or no gem share, there is no number to restate.
        if (baseValue <= 0f || percent == 0f) { return tooltip; }

        // This must match the game's own line exactly; otherwise Replace finds nothing and the
        // tooltip is left unchanged.
        string original = $"\n{token}: <color=orange>{baseValue}</color>";
        float changed = baseValue * Percent.Factor(percent);
        string replacement = $"{original} (<color={GemColor}>{changed:0.#}</color>)";

        return tooltip.Replace(original, replacement);
    }
}
