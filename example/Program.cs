/*
 * Plays the game and BepInEx around the NorthernGemcraft plugin. Host loads the plugin once,
 * builds a level 2 forge and registers six item prefabs in ObjectDB, with forge recipes for the
 * sword and helmet only. It then gives a local player equipped gear, 3 Jade and 100 coins. Main
 * opens the crafting panel, clicks the ENHANCE tab, prints its rows and selects the sword's Set
 * Jade row. It then prints the recipe panel, presses craft and prints the counts and the sword's
 * tooltip. The plugin loads before the GUI exists, and ObjectDB exists before any prefab is added.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// The host's part, as the game and BepInEx play it: load the mod, then one visit to a forge.
public static class Host
{
    /// <summary>
    /// Start's ??= caches the plugin, so repeated calls load the assembly only once. Single throws
    /// unless exactly one plugin is found.
    /// </summary>
    static BaseUnityPlugin mod;

    /// BepInEx loads the plugin once, so its Awake runs.
    public static BaseUnityPlugin Start() => mod ??= Chainloader.LoadPlugins(Assembly.Load("NorthernGemcraft")).Single();

    /// A level 2 forge, the game's items, and a local player there with a worn sword and helmet, gems and coins.
    public static Player Visit()
    {
        Start();
        var forge = new GameObject("forge").AddComponent<CraftingStation>();
        forge.m_name = "$piece_forge";
        // Level 2 meets the default EnhanceSettings.StationLevel of 2, so Eligibility.StationReady
        // holds (2 >= 2).
        forge.m_level = 2;
        new GameObject("ObjectDB").AddComponent<ObjectDB>();
        var sword = Prefab("SwordIron", "Iron sword", ItemDrop.ItemType.OneHandedWeapon, forge);
        sword.m_shared.m_attack.m_attackStamina = 20f;
        sword.m_shared.m_damages.m_slash = 50f;
        Prefab("HelmetIron", "Iron helmet", ItemDrop.ItemType.Helmet, forge);
        // With no station no recipe is added, so gems and coins never appear as rows in the
        // forge's lists.
        Prefab("GemstoneRed", "Bloodstone", ItemDrop.ItemType.Material, null);
        Prefab("GemstoneGreen", "Jade", ItemDrop.ItemType.Material, null);
        Prefab("GemstoneBlue", "Iolite", ItemDrop.ItemType.Material, null);
        Prefab("AncientCoin", "Ancient coin", ItemDrop.ItemType.Material, null);

        var player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = player;
        player.m_currentStation = forge;
        // Marked equipped directly, which is the flag Enhancements.Local filters on.
        Give(player, "SwordIron", 1).m_equipped = true;
        Give(player, "HelmetIron", 1).m_equipped = true;
        Give(player, "GemstoneGreen", 3);
        Give(player, "AncientCoin", 100);
        if (InventoryGui.instance == null) new GameObject("InventoryGui").AddComponent<InventoryGui>();
        return player;
    }

    public static ItemDrop.ItemData Give(Player player, string prefab, int stack)
    {
        var item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = stack;
        item.m_durability = item.GetMaxDurability();
        player.GetInventory().AddItem(item);
        return item;
    }

    /// The ENHANCE tab sits beside the game's tabs.
    public static Button EnhanceTab(InventoryGui gui) => gui.transform.Find("NorthernGemcraftTab")?.GetComponent<Button>();

    /// <summary>
    /// A row is the parent of a "name" label under the recipe list root, inactive ones included,
    /// which is the shape InventoryGui.AddRecipeToList builds.
    /// </summary>
    public static GameObject[] Rows(InventoryGui gui) => gui.m_recipeListRoot.gameObject.GetComponentsInChildren<TMP_Text>(true)
        .Where(label => label.gameObject.name == "name").Select(label => label.transform.parent.gameObject).ToArray();

    public static string Label(GameObject row) => row.transform.Find("name").GetComponent<TMP_Text>().text;

    static ItemDrop.ItemData Prefab(string prefabName, string name, ItemDrop.ItemType type, CraftingStation station)
    {
        var drop = new GameObject(prefabName).AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = name;
        drop.m_itemData.m_shared.m_itemType = type;
        ObjectDB.instance.m_items.Add(drop.gameObject);
        if (station != null) ObjectDB.instance.m_recipes.Add(new Recipe { m_item = drop, m_craftingStation = station });
        return drop.m_itemData;
    }
}

internal static class Program
{
    static void Main()
    {
        var player = Host.Visit();
        var gui = InventoryGui.instance;
        var sword = player.GetInventory().GetAllItems().First(i => i.m_shared.m_name == "Iron sword");

        gui.Show();
        // A missing NorthernGemcraftTab child gives null here and then a NullReferenceException.
        Host.EnhanceTab(gui).onClick.Invoke();
        Console.WriteLine("ENHANCE rows:");
        foreach (var row in Host.Rows(gui)) Console.WriteLine("  " + Host.Label(row));

        gui.OnSelectedRecipe(Host.Rows(gui).First(row => Host.Label(row) == "Iron sword: Set Jade"));
        gui.UpdateRecipe(player, 0f);
        Console.WriteLine($"\n{gui.m_recipeName.text} - {gui.m_itemCraftType.text} (station level {gui.m_minStationLevelText.text})");
        Console.WriteLine(gui.m_recipeDecription.text);
        foreach (var requirement in gui.m_recipeRequirementList.Where(r => r.activeSelf)) Console.WriteLine("  needs " + requirement.GetComponent<TMP_Text>().text);

        // Under Rules.CostOf with default settings, a Set costs one gem and 10 coins, which would
        // take Jade from 3 to 2 and coins from 100 to 90.
        gui.OnCraftPressed();
        Console.WriteLine($"\nAfter the craft button: Jade {player.GetInventory().CountItems("Jade")}, coins {player.GetInventory().CountItems("Ancient coin")}");
        // By Rules.Table, a grade 1 Jade on a weapon gives -6% attack stamina and +20% durability.
        Console.WriteLine("\nSword tooltip:\n" + ItemDrop.ItemData.GetTooltip(sword, sword.m_quality, false, 1f, -1, true));
    }
}
