using UnityEngine;

namespace NorthernGemcraft.Core;

/// Carries out an action at the station: the checks, the cost, the result.
internal static class Enhancer
{
    /// <summary>
    /// Prefab name of the coin that every action charges; items are found through it, then counted
    /// and removed by their shared name.
    /// </summary>
    internal const string Coin = "AncientCoin";

    /// Set uses the gem chosen; the others the gem already set.
    public static Gem GemFor(EnhanceAction action, Enhancement current, Gem chosen) => action == EnhanceAction.Set ? chosen : current.Gem;

    /// The game's item for a prefab name; null where the game has none.
    public static ItemDrop PrefabItem(string prefabName) => ObjectDB.instance?.GetItemPrefab(prefabName)?.GetComponent<ItemDrop>();

    /// How many of that prefab's items the player holds.
    public static int Held(Player player, string prefabName)
    {
        var item = PrefabItem(prefabName);
        return item == null ? 0 : player.GetInventory().CountItems(item.m_itemData.m_shared.m_name);
    }

    public static bool CanAfford(Player player, EnhanceAction action, Enhancement current, Gem gem)
    {
        var cost = Rules.CostOf(action, current, SettingsSync.Current);
        // The gem is counted for the gem GemFor picks, so Polish and Remove charge the gem already
        // set, whatever gem was chosen.
        return Held(player, Gems.PrefabName(GemFor(action, current, gem))) >= cost.Gems && Held(player, Coin) >= cost.Coins;
    }

    /// False, with nothing taken, when the rules or the player's purse refuse.
    public static bool TryPerform(Player player, ItemDrop.ItemData item, EnhanceAction action, Gem gem)
    {
        var settings = SettingsSync.Current;
        var current = Enhancements.Of(item);
        // Both checks run before anything leaves the inventory, so a refusal takes nothing.
        if (!Rules.CanDo(action, current, settings) || !CanAfford(player, action, current, gem)) return false;

        var cost = Rules.CostOf(action, current, settings);
        var gemItem = PrefabItem(Gems.PrefabName(GemFor(action, current, gem))).m_itemData;
        var inventory = player.GetInventory();
        // Removal goes by shared name, so any stack with that name can pay.
        inventory.RemoveItem(gemItem.m_shared.m_name, cost.Gems);
        inventory.RemoveItem(PrefabItem(Coin).m_itemData.m_shared.m_name, cost.Coins);

        var next = Rules.Apply(action, current, gem);
        Enhancements.Write(item, next);

        // The gem given back is the one removed, one piece of it. With the setting off, the gem is
        // simply lost.
        if (action == EnhanceAction.Remove && settings.RemoveReturnsGem)
        {
            var back = gemItem.Clone();
            back.m_stack = 1;
            inventory.AddItem(back);
        }

        // Shows the result after Apply, so the player sees the new state.
        player.Message(MessageHud.MessageType.Center, Localization.instance.Localize(item.m_shared.m_name) + ": " + next);
        Plugin.Detail($"{action} on {item.m_shared.m_name}: {current} -> {next}");
        return true;
    }
}
