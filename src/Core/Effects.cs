using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NorthernGemcraft.Core;

/// What a gem does: a percentage, except carry weight (units).
internal enum Effect
{
    MaxHealth, StaminaRegen, EitrRegen, HealthRegen, RunStaminaUse, MoveSpeed, CarryWeight, DamageResist, LifeSteal,
    AttackStamina, AttackEitr, ItemDurability, WeaponDamage,

    /// The tooltip's names for the weapon's share of what an attack costs.
    StaminaUse = AttackStamina,
    EitrUse = AttackEitr,
}

internal static class Effects
{
    public static readonly Effect[] All = ((Effect[])Enum.GetValues(typeof(Effect))).Distinct().ToArray();

    static readonly Dictionary<Effect, string> Names = new()
    {
        [Effect.MaxHealth] = "max health",
        [Effect.StaminaRegen] = "stamina regen",
        [Effect.EitrRegen] = "eitr regen",
        [Effect.HealthRegen] = "health regen",
        [Effect.RunStaminaUse] = "run stamina use",
        [Effect.MoveSpeed] = "move speed",
        [Effect.CarryWeight] = "carry weight",
        [Effect.DamageResist] = "damage taken",
        [Effect.LifeSteal] = "life steal",
        [Effect.AttackStamina] = "attack stamina",
        [Effect.AttackEitr] = "attack eitr",
        [Effect.ItemDurability] = "durability",
        [Effect.WeaponDamage] = "weapon damage",
    };

    /// Acts on the item that holds the gem, not on the player.
    public static bool OnItem(Effect effect) => effect == Effect.ItemDurability || effect == Effect.WeaponDamage;

    public static string Format(Effect effect, float value) =>
        value.ToString("+0.#;-0.#", CultureInfo.InvariantCulture) + (effect == Effect.CarryWeight ? " " : "% ") + Names[effect];

    /// A cost or the damage taken counts down: lower is better.
    public static float Goodness(Effect effect, float value) =>
        effect is Effect.RunStaminaUse or Effect.DamageResist or Effect.AttackStamina or Effect.AttackEitr ? -value : value;
}
