namespace NorthernGemcraft.Core;

/// Where a piece of gear is worn.
[System.Flags]
internal enum Slot { None = 0, Weapon = 1, Helmet = 2, Chest = 4, Legs = 8, Shoulder = 16 }

/// What each action may do, costs and gives; no game types.
internal static class Rules
{
    /// Per grade: weapons have their own effects, every armour piece the same.
    static readonly (Gem Gem, bool Armor, Effect Effect, float PerGrade)[] Table =
    {
        (Gem.Bloodstone, false, Effect.WeaponDamage, 6f),
        (Gem.Bloodstone, false, Effect.LifeSteal, 2f),
        (Gem.Bloodstone, true, Effect.MaxHealth, 5f),
        (Gem.Bloodstone, true, Effect.HealthRegen, 10f),
        (Gem.Bloodstone, true, Effect.DamageResist, -4f),
        (Gem.Jade, false, Effect.AttackStamina, -6f),
        (Gem.Jade, false, Effect.ItemDurability, 20f),
        (Gem.Jade, true, Effect.StaminaRegen, 10f),
        (Gem.Jade, true, Effect.RunStaminaUse, -5f),
        (Gem.Jade, true, Effect.CarryWeight, 25f),
        (Gem.Iolite, false, Effect.AttackEitr, -6f),
        (Gem.Iolite, true, Effect.EitrRegen, 10f),
        (Gem.Iolite, true, Effect.MoveSpeed, 3f),
        (Gem.Iolite, true, Effect.ItemDurability, 20f),
    };

    /// From the game's ItemDrop.ItemType number.
    public static Slot SlotFor(int itemType) => itemType switch
    {
        3 or 4 or 14 or 22 => Slot.Weapon,
        6 => Slot.Helmet,
        7 => Slot.Chest,
        11 => Slot.Legs,
        17 => Slot.Shoulder,
        _ => Slot.None,
    };

    public static bool IsArmor(Slot slot) => slot != Slot.None && slot != Slot.Weapon;

    public static bool CanDo(EnhanceAction action, Enhancement current, EnhanceSettings settings) => action switch
    {
        EnhanceAction.Set => current.IsEmpty,
        EnhanceAction.Polish => !current.IsEmpty && current.Grade < settings.MaxGrade,
        _ => !current.IsEmpty,
    };

    /// Set: one gem; polish to grade n: n - 1 gems and n times the coins; remove: the coins.
    public static (int Gems, int Coins) CostOf(EnhanceAction action, Enhancement current, EnhanceSettings settings) => action switch
    {
        EnhanceAction.Set => (1, settings.CoinsPerGrade),
        EnhanceAction.Polish => (current.Grade, settings.CoinsPerGrade * (current.Grade + 1)),
        _ => (0, settings.CoinsPerGrade),
    };

    public static Enhancement Apply(EnhanceAction action, Enhancement current, Gem gem) => action switch
    {
        EnhanceAction.Set => new Enhancement(gem, 1),
        EnhanceAction.Polish => new Enhancement(current.Gem, current.Grade + 1),
        _ => default,
    };

    /// What the gem on a piece in that slot gives of one effect; nothing in a slot switched off.
    public static float ItemOwnEffect(Enhancement enhancement, Slot slot, Effect effect, EnhanceSettings settings)
    {
        if (enhancement.IsEmpty || !settings.CanEnhance(slot)) return 0f;

        var total = 0f;
        foreach (var row in Table)
            if (row.Gem == enhancement.Gem && row.Armor == IsArmor(slot) && row.Effect == effect) total += row.PerGrade * enhancement.Grade;
        return total;
    }
}
