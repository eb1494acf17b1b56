/*
 * Checks the rules on their own, with no game types involved: which action fits which enhancement,
 * how costs rise with the grade, and that an effect counts only in its slot. The settings are
 * pinned here, so results don't follow changes to the config defaults.
 */
using NorthernGemcraft.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorthernGemcraft.Tests;

public class RulesTests
{
    static readonly EnhanceSettings Settings = new() { MaxGrade = 3, CoinsPerGrade = 10 };
    static readonly Enhancement Jade2 = new(Gem.Jade, 2);

    [Fact]
    public void EachActionOnlyWhereItFits()
    {
        Assert.True(Rules.CanDo(EnhanceAction.Set, default, Settings));
        Assert.False(Rules.CanDo(EnhanceAction.Set, Jade2, Settings));
        Assert.False(Rules.CanDo(EnhanceAction.Polish, default, Settings));
        Assert.False(Rules.CanDo(EnhanceAction.Remove, default, Settings));
        Assert.True(Rules.CanDo(EnhanceAction.Polish, Jade2, Settings));
        // Grade 3 equals MaxGrade, so polishing is refused.
        Assert.False(Rules.CanDo(EnhanceAction.Polish, new Enhancement(Gem.Jade, 3), Settings));
        // Polish keeps the gem already set and ignores the Iolite passed in.
        Assert.Equal(new Enhancement(Gem.Jade, 3), Rules.Apply(EnhanceAction.Polish, Jade2, Gem.Iolite));
        Assert.True(Rules.Apply(EnhanceAction.Remove, Jade2, Gem.Jade).IsEmpty);
    }

    [Fact]
    public void CostsRiseWithTheGrade()
    {
        Assert.Equal((1, 10), Rules.CostOf(EnhanceAction.Set, default, Settings));
        Assert.Equal((1, 20), Rules.CostOf(EnhanceAction.Polish, new Enhancement(Gem.Jade, 1), Settings));
        // Polish from 2 to 3 costs 2 gems and 10 × 3 = 30 coins.
        Assert.Equal((2, 30), Rules.CostOf(EnhanceAction.Polish, Jade2, Settings));
        Assert.Equal((0, 10), Rules.CostOf(EnhanceAction.Remove, Jade2, Settings));
    }

    [Fact]
    public void EffectsOnlyInTheirSlot()
    {
        // RunStaminaUse is one of Jade's armour rows, so a weapon gets none.
        Assert.Equal(0f, Rules.ItemOwnEffect(Jade2, Slot.Weapon, Effect.RunStaminaUse, Settings));
        // With the weapon slot switched off, even a weapon row gives 0.
        Assert.Equal(0f, Rules.ItemOwnEffect(Jade2, Slot.Weapon, Effect.AttackStamina, new EnhanceSettings { Slots = Slot.Helmet }));
        Assert.Equal(Slot.Shoulder, Rules.SlotFor((int)ItemDrop.ItemType.Shoulder));
        Assert.Equal(Slot.None, Rules.SlotFor((int)ItemDrop.ItemType.Material));
    }
}
