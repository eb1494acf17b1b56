/*
 * Runs whole gemcraft jobs through the game's own entry points: the crafting GUI's enhance tab,
 * inventory payment, patched stat and damage methods, tooltips, item upgrades and server sync.
 * xUnit builds one instance per test, so each test makes its own Host.Visit call. The counts
 * asserted below show that player holding an iron sword, an iron helmet, 3 Jade and 100 ancient
 * coins. Worn writes gems straight onto equipped pieces so their effects stack. With changes one
 * config entry only while its block runs.
 */
using System;
using System.Linq;
using HarmonyLib;
using NorthernGemcraft.Core;
using NorthernGemcraft.Ui;
using Xunit;

namespace NorthernGemcraft.Tests;

/// Each job through the mod as BepInEx and the game (the example's Host) join it.
public class JobTests
{
    readonly Player player = Host.Visit();
    readonly InventoryGui gui = InventoryGui.instance;

    ItemDrop.ItemData Item(string name) => player.GetInventory().GetAllItems().First(i => i.m_shared.m_name == name);
    int Count(string name) => player.GetInventory().CountItems(name);
    string[] Labels() => Host.Rows(gui).Select(Host.Label).ToArray();

    /// <summary>
    /// Skips the station and its costs; each call adds one more equipped piece, so a test stacks
    /// effects by calling it again.
    /// </summary>
    ItemDrop.ItemData Worn(string prefab, Gem gem, int grade)
    {
        var item = Host.Give(player, prefab, 1);
        item.m_equipped = true;
        Enhancements.Write(item, new Enhancement(gem, grade));
        return item;
    }

    /// <summary>
    /// Bind returns the entry already bound under Gems.key, so setting it changes what SettingsSync
    /// reads at once. The finally restores the old value even when an assertion in the block
    /// throws.
    /// </summary>
    static void With<T>(string key, T value, Action act)
    {
        var entry = Host.Start().Config.Bind("Gems", key, value, "");
        var before = entry.Value;
        entry.Value = value;
        try { act(); }
        finally { entry.Value = before; }
    }

    void Press(string label)
    {
        // First throws when no row carries that label, which also fails the test.
        gui.OnSelectedRecipe(Host.Rows(gui).First(row => Host.Label(row) == label));
        gui.UpdateRecipe(player, 0f);
        gui.OnCraftPressed();
    }

    [Fact]
    public void StartAppliesEveryPatch()
    {
        // 25 counts every method patched in the process, so adding or dropping a patch target
        // changes it.
        Assert.Equal(25, Harmony.GetAllPatchedMethods().Count());
        Assert.Contains("northern.gemcraft", Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), "GetMaxCarryWeight")).Owners);
    }

    [Fact]
    public void EnhanceTabSetsPolishesAndGivesTheVanillaTabsBack()
    {
        gui.Show();
        Host.EnhanceTab(gui).onClick.Invoke();
        Assert.Equal(new[] { "Iron sword: Set Jade", "Iron helmet: Set Jade" }, Labels());

        gui.OnSelectedRecipe(Host.Rows(gui)[0]);
        gui.UpdateRecipe(player, 0f);
        Assert.Contains("After: Jade I: -6% attack stamina", gui.m_recipeDecription.text);
        Assert.Equal("2", gui.m_minStationLevelText.text);
        // Set costs CoinsPerGrade, 10 coins, against the 100 held.
        Assert.Equal("Ancient coin 100/10", gui.m_recipeRequirementList[1].GetComponent<TMPro.TMP_Text>().text);
        Assert.True(gui.m_craftButton.interactable);

        gui.OnCraftPressed();
        Assert.Equal(new Enhancement(Gem.Jade, 1), Enhancements.Of(Item("Iron sword")));
        // Set takes one gem and 10 coins: 3 → 2 Jade, 100 → 90 coins.
        Assert.Equal((2, 90), (Count("Jade"), Count("Ancient coin")));
        Assert.Equal("Iron sword: Polish to II", Labels()[0]);

        Press("Iron sword: Polish to II");
        Assert.Equal(new Enhancement(Gem.Jade, 2), Enhancements.Of(Item("Iron sword")));
        // Polish from grade 1 takes Grade = 1 gem and 10 × (1 + 1) = 20 coins: 2 → 1 Jade, 90 → 70
        // coins.
        Assert.Equal((1, 70), (Count("Jade"), Count("Ancient coin")));

        gui.OnTabCraftPressed();
        Assert.False(EnhanceTab.Active);
        Assert.Equal(new[] { "Iron sword", "Iron helmet" }, Labels());
    }

    [Fact]
    public void TabShowsOnlyAtAReadyStationOnceAGemIsDiscovered()
    {
        // With no gem held, the tab stays hidden.
        player.GetInventory().RemoveItem("Jade", 3);
        gui.Show();
        Assert.False(Host.EnhanceTab(gui).gameObject.activeSelf);

        var iolite = Host.Give(player, "GemstoneBlue", 1);
        gui.Show();
        Assert.True(Host.EnhanceTab(gui).gameObject.activeSelf);

        // Iolite stays discovered after the stone is gone, but station level 1 is below the
        // default StationLevel of 2, so the tab hides.
        player.GetInventory().RemoveItem(iolite);
        player.m_currentStation.m_level = 1;
        gui.Show();
        Assert.False(Host.EnhanceTab(gui).gameObject.activeSelf);
        Assert.True(Discovery.IsDiscovered(player, Gem.Iolite));
        Assert.False(Discovery.IsDiscovered(player, Gem.Jade));
    }

    [Fact]
    public void CraftIsRefusedWhenThePlayerCannotPayOrHasLeft()
    {
        // This leaves 5 coins, under the 10 that Set costs, so the button is off and pressing
        // changes nothing.
        player.GetInventory().RemoveItem("Ancient coin", 95);
        gui.Show();
        Host.EnhanceTab(gui).onClick.Invoke();
        Press("Iron sword: Set Jade");
        Assert.False(gui.m_craftButton.interactable);
        Assert.True(Enhancements.Of(Item("Iron sword")).IsEmpty);

        Host.Give(player, "AncientCoin", 95);
        // The coins are back but there is no station, so crafting still does nothing and no cost
        // is taken.
        player.m_currentStation = null;
        gui.OnCraftPressed();
        Assert.True(Enhancements.Of(Item("Iron sword")).IsEmpty);
        Assert.Equal((3, 100), (Count("Jade"), Count("Ancient coin")));
    }

    [Fact]
    public void RemoveGivesTheGemBackOrDestroysItAsSet()
    {
        var sword = Item("Iron sword");
        Enhancements.Write(sword, new Enhancement(Gem.Jade, 2));
        gui.Show();
        Host.EnhanceTab(gui).onClick.Invoke();
        Press("Iron sword: Remove gem");
        Assert.True(Enhancements.Of(sword).IsEmpty);
        // Remove costs 0 gems and 10 coins, and it returns a single Jade even from grade II: 3 + 1
        // = 4, 100 − 10 = 90.
        Assert.Equal((4, 90), (Count("Jade"), Count("Ancient coin")));

        Enhancements.Write(sword, new Enhancement(Gem.Jade, 1));
        // With the return off, the gem is lost and Jade stays at 4.
        With("RemoveReturnsGem", false, () => Assert.True(Enhancer.TryPerform(player, sword, EnhanceAction.Remove, Gem.Jade)));
        Assert.Equal(4, Count("Jade"));
    }

    [Fact]
    public void BloodstoneGivesHealthRegenResistLifeStealAndDamage()
    {
        // Sword at grade II: WeaponDamage +12%, LifeSteal 4%. Helmet at grade II: MaxHealth +10%,
        // HealthRegen +20%, DamageResist -8%.
        var sword = Worn("SwordIron", Gem.Bloodstone, 2);
        Worn("HelmetIron", Gem.Bloodstone, 2);
        player.GetTotalFoodValue(out var hp, out _, out _);
        // 27.5 is a total of 25 raised by 10%.
        Assert.Equal(27.5f, hp, 3);
        var regen = 1f;
        new SEMan(player).ModifyHealthRegen(ref regen);
        Assert.Equal(1.2f, regen, 3);

        player.RPC_Damage(0L, new HitData { m_damage = { m_slash = 100f } });
        // The 100-slash hit is cut by 8% to 92, which leaves the player at 8.
        Assert.Equal(8f, player.GetHealth(), 3);

        var wolf = new UnityEngine.GameObject().AddComponent<Character>();
        wolf.m_health = 10f;
        wolf.Damage(new HitData { m_attacker = player, m_damage = { m_slash = 50f } });
        // The gain is 0.4, which is 4% of the wolf's 10 health and not of the 50 slash.
        Assert.Equal(8.4f, player.GetHealth(), 3);
        // 56 = 50 × 1.12.
        Assert.Equal(56f, sword.GetDamage(1, 0f).m_slash, 3);
    }

    [Fact]
    public void JadeGivesStaminaCarryWeightAndDurability()
    {
        var sword = Worn("SwordIron", Gem.Jade, 1);
        Worn("HelmetIron", Gem.Jade, 2);
        var regen = 1f;
        var drain = 10f;
        new SEMan(player).ModifyStaminaRegen(ref regen);
        new SEMan(player).ModifyRunStaminaDrain(1f, ref drain);
        // Helmet Jade II gives StaminaRegen +20% (1 → 1.2) and RunStaminaUse -10% (10 → 9).
        Assert.Equal((1.2f, 9f), (regen, drain));
        // The carry weight gain is 25 × 2 = 50 units, a flat amount and not a percentage.
        Assert.Equal(350f, player.GetMaxCarryWeight());
        Assert.Equal(18.8f, new Attack { m_attackStamina = 20f, m_character = player }.GetAttackStamina(), 3);
        // 120 is 100 raised by the sword's +20% durability.
        Assert.Equal(120f, sword.GetMaxDurability(), 3);
        // A player wearing nothing keeps the plain cost.
        Assert.Equal(20f, new Attack { m_attackStamina = 20f, m_character = new Player() }.GetAttackStamina());
    }

    [Fact]
    public void IoliteGivesEitrAndSpeedHeldToTheCap()
    {
        var staff = Worn("SwordIron", Gem.Iolite, 1);
        // TwoHandedWeapon still maps to Slot.Weapon, so the weapon rows apply to this piece.
        staff.m_shared = new ItemDrop.SharedData { m_itemType = ItemDrop.ItemType.TwoHandedWeapon, m_attack = { m_attackEitr = 10f } };
        Worn("HelmetIron", Gem.Iolite, 2);
        var regen = 1f;
        new SEMan(player).ModifyEitrRegen(ref regen);
        Assert.Equal(1.2f, regen, 3);
        // 10 × 0.94 = 9.4.
        Assert.Equal(9.4f, Attack.GetAttackEitr(player, staff), 3);
        Assert.Equal(0.06f, player.GetEquipmentMovementModifier(), 3);

        Worn("HelmetIron", Gem.Iolite, 3);
        // The move speed bonus of 6% + 9% = 15% is held to the cap of 10.
        Assert.Equal(0.1f, player.GetEquipmentModifierPlusSE(0), 3);
        Worn("HelmetIron", Gem.Jade, 3);
        Worn("HelmetIron", Gem.Jade, 3);
        var drain = 10f;
        new SEMan(player).ModifyRunStaminaDrain(1f, ref drain);
        // Two Jade III helmets give -15% each, -30% in all, held to the RunStaminaUse cap of 25:
        // 10 × 0.75 = 7.5.
        Assert.Equal(7.5f, drain, 3);
    }

    [Fact]
    public void TooltipShowsTheGemTheTotalsAndTheCost()
    {
        var sword = Worn("SwordIron", Gem.Jade, 2);
        Worn("HelmetIron", Gem.Iolite, 3);
        Worn("HelmetIron", Gem.Iolite, 3);
        var tooltip = ItemDrop.ItemData.GetTooltip(sword, 1, false, 0f, -1, true);
        // 17.6 = 20 × 0.88 after Jade II's -12%.
        Assert.Contains("20</color> (<color=#E8B04B>17.6</color>)", tooltip);
        Assert.Contains("Jade II</color>: -12% attack stamina, +40% durability", tooltip);
        Assert.Contains("\n  -12% attack stamina (cap 18%)", tooltip);
        // The two Iolite III helmets give 9% + 9% = 18%, shown at the cap of 10.
        Assert.Contains("\n  +10% move speed <color=yellow>(cap 10% reached)</color>", tooltip);
        // ItemDurability has no entry in Caps, so its line shows no cap note.
        Assert.DoesNotContain("% durability (cap", tooltip);

        // With only helmets enabled, the sword's gem gives nothing, so the plain cost of 20 shows
        // and the gem is marked inactive.
        With("Slots", Slot.Helmet, () => tooltip = ItemDrop.ItemData.GetTooltip(sword, 1, false, 0f, -1, true));
        Assert.Contains("\n$item_staminause: <color=orange>20</color>\n", tooltip);
        Assert.EndsWith("Jade II</color> (inactive)", tooltip);
    }

    [Fact]
    public void UpgradeKeepsTheGemAndAFullItemFull()
    {
        var sword = Item("Iron sword");
        Enhancements.Write(sword, new Enhancement(Gem.Jade, 1));
        sword.m_durability = sword.GetMaxDurability();
        gui.Show();
        gui.OnTabUpgradePressed();
        Press("Iron sword");

        var upgraded = Item("Iron sword");
        Assert.Equal((2, sword.m_gridPos), (upgraded.m_quality, upgraded.m_gridPos));
        Assert.Equal(new Enhancement(Gem.Jade, 1), Enhancements.Of(upgraded));
        // 180 is 150 raised by Jade I's +20%, so the item is full at its new maximum.
        Assert.Equal(180f, upgraded.m_durability, 3);
    }

    [Fact]
    public void ConfigSetsTheRulesAndAClientFollowsItsServer()
    {
        var sword = Item("Iron sword");
        var polish = () => { Enhancements.Write(sword, new Enhancement(Gem.Jade, 1)); return Enhancer.TryPerform(player, sword, EnhanceAction.Polish, Gem.Jade); };
        With("MaxGrade", 1, () => Assert.False(polish()));

        var server = new ZNet { m_isServer = true };
        ZNet.instance = new ZNet();
        try
        {
            ZNet.Connect(server, ZNet.instance);
            // The client follows the server's MaxGrade of 3 that was sent on connecting, not its
            // own setting of 1.
            With("MaxGrade", 1, () => Assert.True(polish()));
            With("MaxGrade", 5, () => ZNet.Connect(server, ZNet.instance));
            // With no ZNet instance the local config rules again, as the next two lines show.
            ZNet.instance = null;
            With("MaxGrade", 5, () => Assert.True(polish()));
            With("MaxGrade", 1, () => Assert.False(polish()));
        }
        finally { ZNet.instance = null; }
    }
}
