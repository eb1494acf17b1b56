/*
 * Harmony patches that apply gemcraft percentages from Enhancements to game values. Most player
 * patches read Enhancements.Local for one effect and touch the value only when the character is
 * the local player, multiplying it by Percent.Factor. Move speed and carry weight add their values
 * instead of multiplying. Durability and weapon damage instead read the item's own effect through
 * OwnEffect, so they follow the item rather than the player. Life steal runs before the damage
 * lands and heals the attacker.
 */
using HarmonyLib;
using NorthernGemcraft.Core;
using UnityEngine;

namespace NorthernGemcraft.Patches;

/// Every effect of the system between gear and player, in one place.

internal static class Percent
{
    /// <summary>
    /// Turns a signed percent into a multiplier that never goes below zero. For example, 20 gives
    /// 1.2, -25 gives 0.75, and -150 clamps to 0 rather than flipping the value's sign.
    /// </summary>
    public static float Factor(float percent) => Mathf.Max(0f, 1f + percent / 100f);
}

[HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
internal static class MaxHealthPatch
{
    /// <summary>
    /// hp is an out value filled by the vanilla method, so the postfix scales the finished total.
    /// </summary>
    static void Postfix(Player __instance, ref float hp)
    {
        if (Enhancements.IsLocalPlayer(__instance)) hp *= Percent.Factor(Enhancements.Local[Effect.MaxHealth]);
    }
}

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyStaminaRegen))]
internal static class StaminaRegenPatch
{
    /// <summary>
    /// The private m_character field names the character the status manager belongs to. The regen
    /// and drain patches use it so that only the local player's multipliers change.
    /// </summary>
    static readonly AccessTools.FieldRef<SEMan, Character> Owner = AccessTools.FieldRefAccess<SEMan, Character>("m_character");

    static void Postfix(SEMan __instance, ref float staminaMultiplier)
    {
        if (Enhancements.IsLocalPlayer(Owner(__instance))) staminaMultiplier *= Percent.Factor(Enhancements.Local[Effect.StaminaRegen]);
    }
}

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyEitrRegen))]
internal static class EitrRegenPatch
{
    static readonly AccessTools.FieldRef<SEMan, Character> Owner = AccessTools.FieldRefAccess<SEMan, Character>("m_character");

    static void Postfix(SEMan __instance, ref float eitrMultiplier)
    {
        if (Enhancements.IsLocalPlayer(Owner(__instance))) eitrMultiplier *= Percent.Factor(Enhancements.Local[Effect.EitrRegen]);
    }
}

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyHealthRegen))]
internal static class HealthRegenPatch
{
    static readonly AccessTools.FieldRef<SEMan, Character> Owner = AccessTools.FieldRefAccess<SEMan, Character>("m_character");

    static void Postfix(SEMan __instance, ref float regenMultiplier)
    {
        if (Enhancements.IsLocalPlayer(Owner(__instance))) regenMultiplier *= Percent.Factor(Enhancements.Local[Effect.HealthRegen]);
    }
}

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyRunStaminaDrain))]
internal static class RunStaminaPatch
{
    static readonly AccessTools.FieldRef<SEMan, Character> Owner = AccessTools.FieldRefAccess<SEMan, Character>("m_character");

    /// Running drains stamina - a discount is a drain smaller, so the drain
    /// is only touched while something is actually being spent.
    static void Postfix(SEMan __instance, ref float drain)
    {
        // A negative RunStaminaUse percent shrinks the drain. For example, -30 turns a drain of 10
        // into 7.
        if (drain > 0f && Enhancements.IsLocalPlayer(Owner(__instance))) drain *= Percent.Factor(Enhancements.Local[Effect.RunStaminaUse]);
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentMovementModifier))]
internal static class MoveSpeedPatch
{
    static void Postfix(Player __instance, ref float __result)
    {
        // The value is added as a fraction rather than multiplied, so 10 adds 0.1 to the equipment
        // modifier. The result is not clamped.
        if (Enhancements.IsLocalPlayer(__instance)) __result += Enhancements.Local[Effect.MoveSpeed] / 100f;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.GetMaxCarryWeight))]
internal static class CarryWeightPatch
{
    static void Postfix(Player __instance, ref float __result)
    {
        // CarryWeight is a flat amount, not a percent, and the total is floored at zero. For
        // example, 300 plus -400 gives 0.
        if (Enhancements.IsLocalPlayer(__instance)) __result = Mathf.Max(0f, __result + Enhancements.Local[Effect.CarryWeight]);
    }
}

[HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
internal static class DamageTakenPatch
{
    /// Only the blunt, slash and pierce damage the local player takes is
    /// scaled.
    static void Prefix(Character __instance, HitData hit)
    {
        // This runs as a prefix so the hit is scaled before the vanilla RPC applies it.
        if (hit == null || !Enhancements.IsLocalPlayer(__instance)) return;

        var percent = Enhancements.Local[Effect.DamageResist];
        // A zero percent returns early and leaves the hit untouched. A negative percent lowers the
        // damage taken, and a positive one raises it.
        if (percent == 0f) return;

        var factor = Percent.Factor(percent);
        hit.m_damage.m_blunt *= factor;
        hit.m_damage.m_slash *= factor;
        hit.m_damage.m_pierce *= factor;
    }
}

[HarmonyPatch(typeof(Character), nameof(Character.Damage))]
internal static class LifeStealPatch
{
    /// Healing is measured on what the hit actually did: a creature that was
    /// nearly dead gives little.
    static void Prefix(Character __instance, HitData hit)
    {
        var player = Player.m_localPlayer;
        if (hit == null || player == null || __instance == player) return;
        if (hit.GetAttacker() != player || player.IsDead()) return;

        // other players, tamed creatures and the dead give nothing
        if (__instance.IsPlayer() || __instance.IsTamed() || __instance.IsDead()) return;

        var percent = Enhancements.Local[Effect.LifeSteal];
        if (percent == 0f) return;

        // Damage is capped at the target's remaining health. For example, an 80-damage hit on a
        // creature with 30 health at 10 percent heals 3. Heals of 0.05 or less are skipped.
        var taken = Mathf.Min(hit.GetTotalDamage(), __instance.GetHealth());
        var healed = taken * percent / 100f;
        if (healed > 0.05f) player.Heal(healed, showText: true);
    }
}

// ----- EFFECTS ON THE ATTACK ITSELF -------------------------------------

/// The stamina and eitr an attack costs.  Both only ever touch the local
/// player, so other players keep their own costs.
[HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackStamina))]
internal static class AttackStaminaPatch
{
    /// <summary>
    /// The attacking humanoid is read from the Attack's private m_character field.
    /// </summary>
    static readonly AccessTools.FieldRef<Attack, Humanoid> Attacker = AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");

    static void Postfix(Attack __instance, ref float __result)
    {
        if (__result > 0f && Enhancements.IsLocalPlayer(Attacker(__instance))) __result *= Percent.Factor(Enhancements.Local[Effect.AttackStamina]);
    }
}

/// <summary>
/// The parameter types pick the GetAttackEitr overload that takes a character and an item. The
/// postfix receives that character argument directly.
/// </summary>
[HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackEitr), typeof(Character), typeof(ItemDrop.ItemData))]
internal static class AttackEitrPatch
{
    static void Postfix(Character character, ref float __result)
    {
        if (__result > 0f && Enhancements.IsLocalPlayer(character)) __result *= Percent.Factor(Enhancements.Local[Effect.AttackEitr]);
    }
}

// ----- EFFECTS ON THE GEAR ----------------------------------------------

/// The maximum durability of an enhanced piece.
[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetMaxDurability), typeof(int))]
internal static class DurabilityPatch
{
    static void Postfix(ItemDrop.ItemData __instance, ref float __result)
    {
        // A zero effect leaves the vanilla durability exactly as computed.
        var percent = Enhancements.OwnEffect(__instance, Effect.ItemDurability);
        if (percent != 0f) __result *= Percent.Factor(percent);
    }
}

/// The damage of an enhanced weapon.
[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage), typeof(int), typeof(float))]
internal static class WeaponDamagePatch
{
    static void Postfix(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result)
    {
        var percent = Enhancements.OwnEffect(__instance, Effect.WeaponDamage);
        // __result is taken by ref, so Modify's scaling of every damage type on the returned
        // struct is what the caller receives.
        if (percent != 0f) __result.Modify(Percent.Factor(percent));
    }
}
