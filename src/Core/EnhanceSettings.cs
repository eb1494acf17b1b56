using System;
using System.Globalization;

namespace NorthernGemcraft.Core;

/// The limits gemcraft works to; the defaults are the config's.
internal sealed class EnhanceSettings
{
    public bool Enabled = true;
    public int MaxGrade = 3;
    public bool RemoveReturnsGem = true;
    public Slot Slots = Slot.Weapon | Slot.Helmet | Slot.Chest | Slot.Legs | Slot.Shoulder;
    /// The station level enhancing needs; 0 for none.
    public int StationLevel = 2;
    public int CoinsPerGrade = 10;
    /// Effect:cap pairs, in Effects.Goodness terms.
    public string Caps = "MaxHealth:25, HealthRegen:50, DamageResist:20, StaminaRegen:50, RunStaminaUse:25, CarryWeight:100, "
        + "EitrRegen:50, MoveSpeed:10, LifeSteal:6, AttackStamina:18, AttackEitr:18";

    public bool CanEnhance(Slot slot) => slot != Slot.None && (Slots & slot) == slot;

    public float? CapOf(Effect effect)
    {
        foreach (var pair in Caps.Split(','))
        {
            var parts = pair.Split(':');
            if (Enum.TryParse<Effect>(parts[0].Trim(), out var capped) && capped == effect)
                return float.Parse(parts[1], CultureInfo.InvariantCulture);
        }
        return null;
    }
}
