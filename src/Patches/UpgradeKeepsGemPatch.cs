using HarmonyLib;
using NorthernGemcraft.Core;

namespace NorthernGemcraft.Patches;

/// <summary>
/// Keeps the gem when an item is upgraded at a forge.
///
/// The gem, grid position and name of the item being upgraded are noted before
/// crafting, and the gem is written back onto the matching item found at that
/// position afterwards.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
internal static class UpgradeKeepsGemPatch
{
    private static readonly AccessTools.FieldRef<InventoryGui, ItemDrop.ItemData> UpgradeItem =
        AccessTools.FieldRefAccess<InventoryGui, ItemDrop.ItemData>("m_craftUpgradeItem");

    private struct Carried
    {
        public Enhancement Enhancement;
        public Vector2i Position;
        public string Name;
    }

    /// <summary>
    /// A null state means the old item had no gem, and Postfix then does nothing.
    /// </summary>
    private static void Prefix(InventoryGui __instance, out Carried? __state)
    {
        var old = UpgradeItem(__instance);
        var enh = Enhancements.Of(old);

        __state = enh.IsEmpty ? null : new Carried
        {
            Enhancement = enh, Position = old.m_gridPos, Name = old.m_shared.m_name
        };
    }

    private static void Postfix(Player player, Carried? __state)
    {
        // Without a player, there is no inventory to search.
        if (__state == null || player == null) { return; }

        var carried = __state.Value;
        var item = player.GetInventory().GetItemAt(carried.Position.x, carried.Position.y);

        // The name guard skips whatever else now sits at that position.
        if (item == null || item.m_shared.m_name != carried.Name) { return; }

        // Restored only when the upgraded item holds no gem of its own.
        if (!Enhancements.Of(item).IsEmpty) { return; }

        // Read before the write, so "full" is judged against the maximum the item had before the
        // gem went on; 0.01 allows for float rounding.
        bool wasFull = item.m_durability >= item.GetMaxDurability() - 0.01f;

        Enhancements.Write(item, carried.Enhancement);

        // An item that was at full durability stays full at its new maximum.
        if (wasFull) { item.m_durability = item.GetMaxDurability(); }

        Plugin.Detail($"Kept {carried.Enhancement} on upgraded {carried.Name}");
    }
}
