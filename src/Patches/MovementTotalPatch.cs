using HarmonyLib;
using NorthernGemcraft.Core;

namespace NorthernGemcraft.Patches;

/// <summary>
/// Adds the local player's movement speed gems to the game's equipment
/// movement modifier.
/// </summary>
[HarmonyPatch(typeof(Player), "GetEquipmentModifierPlusSE")]
internal static class MovementTotalPatch
{
    private static void Postfix(Player __instance, int index, ref float __result)
    {
        // Only index 0 is changed, and only for the local player.
        if (index != 0 || !Enhancements.IsLocalPlayer(__instance)) { return; }

        // Gem totals are whole percents, so a total of 5 adds 0.05.
        __result += Enhancements.Local[Effect.MoveSpeed] / 100f;
    }
}
