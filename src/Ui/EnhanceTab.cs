using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using NorthernGemcraft.Core;
using UnityEngine;
using UnityEngine.UI;

namespace NorthernGemcraft.Ui;

/// An extra tab beside Craft and Upgrade, drawn only at a crafting station
/// with a level gemcraft lets you use.  It reuses the vanilla column - its
/// own list (the player's gear, with whatever effects it already has), one
/// panel with the three actions, sharing the station's level requirement and
/// the row highlight.
internal static class EnhanceTab
{
    static readonly MethodInfo AddRecipeToList = AccessTools.Method(typeof(InventoryGui), "AddRecipeToList");
    static readonly MethodInfo UpdateCraftingPanel = AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel");
    static readonly AccessTools.FieldRef<InventoryGui, IList> AvailableRecipes = AccessTools.FieldRefAccess<InventoryGui, IList>("m_availableRecipes");
    static readonly FieldInfo SelectedRecipe = AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
    static readonly AccessTools.FieldRef<InventoryGui, float> ListBaseSize = AccessTools.FieldRefAccess<InventoryGui, float>("m_recipeListBaseSize");
    static readonly MethodInfo SetRecipe = AccessTools.Method(typeof(InventoryGui), "SetRecipe");

    static PropertyInfo elementProperty;
    /// <summary>
    /// These are two reused requirement objects, one per shown slot (gem, then coin).
    /// ShowRequirement indexes them, so at most two may be shown.
    /// </summary>
    static readonly Piece.Requirement[] Requirements = { new(), new() };

    /// What each list row stands for.
    sealed class Entry
    {
        public ItemDrop.ItemData Item;
        public EnhanceAction Action;
        public Gem Gem;          // Set: the gem; otherwise the one set
        public GameObject Element;

        /// <summary>
        /// Element is left out of the comparison, so an entry from before a rebuild still matches
        /// its new row.
        /// </summary>
        public bool SameAs(Entry other) => other != null && other.Item == Item && other.Action == Action && other.Gem == Gem;
    }

    /// <summary>
    /// Entries finds a row by its GameObject. Ordered keeps list order, so Ordered[0] is the top
    /// row.
    /// </summary>
    static readonly Dictionary<GameObject, Entry> Entries = new();
    static readonly List<Entry> Ordered = new();

    static UnityEngine.UI.Button tab;
    static Entry selected;
    static CraftingStation listStation;

    public static bool Active { get; private set; }

    static GameObject ElementOf(object pair)
    {
        // The property is looked up once from the first pair's runtime type and then reused for
        // every pair.
        elementProperty ??= AccessTools.Property(pair.GetType(), "InterfaceElement");
        return elementProperty.GetValue(pair) as GameObject;
    }

    /// Switching back to a vanilla tab must give up its lock - if it stayed
    /// on, the vanilla tabs never come back.  Also used to force-close it
    /// when it stops being available.
    static void SetActive(InventoryGui gui, bool active)
    {
        Active = active;
        selected = null;
        // The open tab is marked by being non-interactable. Selection is cleared on every switch.
        if (tab != null) tab.interactable = !active;
        if (active)
        {
            // our tab is the open one, so both others must be reachable
            gui.m_tabCraft.interactable = true;
            gui.m_tabUpgrade.interactable = true;
        }
    }

    // ----- ENHANCE TAB ---------------------------------------------------

    /// A copy of the upgrade tab - same look at any resolution - placed
    /// beside it, and switching into the tab's own mode.
    static void EnsureTab(InventoryGui gui)
    {
        if (tab != null) return;

        var go = Object.Instantiate(gui.m_tabUpgrade.gameObject, gui.m_tabUpgrade.transform.parent);
        go.name = "NorthernGemcraftTab";
        var up = (RectTransform)gui.m_tabUpgrade.transform;
        var craft = (RectTransform)gui.m_tabCraft.transform;
        // The new tab sits one tab-width past Upgrade. With Craft at x=0 and Upgrade at 150 it
        // lands at 300. If the two overlap by under 1 unit, the width plus a 4 gap is used
        // instead.
        var step = up.anchoredPosition.x - craft.anchoredPosition.x;
        if (Mathf.Abs(step) < 1f) step = up.rect.width + 4f;
        ((RectTransform)go.transform).anchoredPosition = up.anchoredPosition + new Vector2(step, 0f);

        foreach (var text in go.GetComponentsInChildren<TMPro.TMP_Text>(true)) text.text = "ENHANCE";

        tab = go.GetComponent<UnityEngine.UI.Button>();
        // A fresh event drops the listeners copied from the upgrade tab, so a click does not also
        // run the upgrade tab's action.
        tab.onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
        tab.onClick.AddListener(() =>
        {
            var g = InventoryGui.instance;
            if (g == null) return;
            SetActive(g, true);
            UpdateCraftingPanel.Invoke(g, new object[] { false });
        });
        tab.interactable = true;
        // Keeps the new tab directly after Upgrade in the sibling order.
        go.transform.SetSiblingIndex(gui.m_tabUpgrade.transform.GetSiblingIndex() + 1);
    }

    // ----- DISPLAY -------------------------------------------------------

    static Entry SelectedEntry(InventoryGui gui) =>
        selected != null && selected.Element != null && Entries.ContainsKey(selected.Element) ? selected : null;

    /// Highlight a row and hand the vanilla panel its recipe, so the recipe
    /// text, gems and level requirement show as usual.
    static void Select(InventoryGui gui, Entry entry)
    {
        var available = AvailableRecipes(gui);
        for (var i = 0; i < available.Count; i++)
        {
            // If no row matches the entry's element, nothing is selected and the state is left as
            // it was.
            if (ElementOf(available[i]) == entry.Element)
            {
                SetRecipe.Invoke(gui, new object[] { i, false });
                SelectedRecipe.SetValue(gui, available[i]);
                selected = entry;
                return;
            }
        }
    }

    /// The station is re-checked at the moment of use - the player may have
    /// walked away since the list was shown - and it must be the station the
    /// list was built for, so one cannot be passed off as another of level.
    static bool AtListStation(Player player)
    {
        var station = player != null ? player.GetCurrentCraftingStation() : null;
        // Fails when there is no current station or the list was never built, even if both are
        // null.
        return station != null && station == listStation;
    }

    static string ActionText(Entry entry, Enhancement current)
    {
        switch (entry.Action)
        {
            case EnhanceAction.Set: return "Set " + Enhancements.GemName(entry.Gem);
            // Polish names the grade it leads to, one above the current one.
            case EnhanceAction.Polish: return "Polish to " + Enhancement.Roman(current.Grade + 1);
            default: return "Remove gem";
        }
    }

    // ----- PATCHES -------------------------------------------------------

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    static class ShowPatch
    {
        static void Prefix(InventoryGui __instance)
        {
            // never open with the lock somehow left on
            if (Active)
            {
                // Craft is shown as the open tab, the same way this tab marks itself.
                SetActive(__instance, false);
                __instance.m_tabCraft.interactable = false;
            }
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabCraftPressed))]
    static class CraftTabPatch
    {
        static void Prefix(InventoryGui __instance) => SetActive(__instance, false);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabUpgradePressed))]
    static class UpgradeTabPatch
    {
        static void Prefix(InventoryGui __instance) => SetActive(__instance, false);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedRecipe))]
    static class SelectRowPatch
    {
        static void Postfix(InventoryGui __instance, GameObject button)
        {
            // Only rows that this tab created are handled.
            if (Active && button != null && Entries.TryGetValue(button, out var entry))
                Select(__instance, entry);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateCraftingPanel))]
    static class PanelPatch
    {
        static bool Available(Player player)
        {
            var station = player != null ? player.GetCurrentCraftingStation() : null;
            return SettingsSync.Current.Enabled && station != null
                && station.m_hasCraftTab && Eligibility.StationReady(station)
                && Discovery.AnyDiscovered(player);
        }

        /// While our tab is open the vanilla tabs stay reachable; once it is
        /// no longer available it is closed.
        static void Prefix(InventoryGui __instance)
        {
            if (!Active) return;
            // The tab closes once it stops being available, and Craft becomes the open tab.
            if (!Available(Player.m_localPlayer))
            {
                SetActive(__instance, false);
                __instance.m_tabCraft.interactable = false;
                return;
            }
            __instance.m_tabCraft.interactable = true;
            __instance.m_tabUpgrade.interactable = true;
        }

        static void Postfix(InventoryGui __instance)
        {
            var player = Player.m_localPlayer;
            // Discovery is checked on every panel refresh, before availability is decided.
            Discovery.Check(player);
            EnsureTab(__instance);
            // The tab is shown only while it is available and both vanilla tabs are visible.
            tab.gameObject.SetActive(Available(player)
                && __instance.m_tabCraft.gameObject.activeSelf
                && __instance.m_tabUpgrade.gameObject.activeSelf);

            if (!Active) return;

            var entry = SelectedEntry(__instance);
            // With nothing valid selected, the top row is chosen so the details panel is never
            // empty.
            if (entry == null && Ordered.Count > 0) entry = Ordered[0];
            if (entry != null) Select(__instance, entry);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
    static class ListPatch
    {
        /// Our own list: one row per useful thing on each piece of gear the
        /// player could enhance.  A set gem gets polish or remove; an empty
        /// slot gets a row per discovered gem.
        static bool Prefix(InventoryGui __instance, List<Recipe> recipes)
        {
            // Returning true lets vanilla build its own list. False replaces it with ours.
            if (!Active) return true;

            var available = AvailableRecipes(__instance);
            // The old row objects are destroyed before the lists are cleared. Otherwise they would
            // stay in the hierarchy with nothing pointing at them.
            foreach (var pair in available)
            {
                var element = ElementOf(pair);
                if (element != null) Object.Destroy(element);
            }
            available.Clear();
            Entries.Clear();
            Ordered.Clear();

            // The previous entry is kept only so it can be matched against the rebuilt rows.
            var previous = selected;
            selected = null;

            var player = Player.m_localPlayer;
            // The station is captured here. AtListStation later refuses any other station.
            listStation = player.GetCurrentCraftingStation();
            var settings = SettingsSync.Current;
            foreach (var item in player.GetInventory().GetAllItems())
            {
                var recipe = ObjectDB.instance.GetRecipe(item);
                if (Eligibility.RecipeQualifies(recipe, listStation))
                    AddEntries(__instance, player, recipe, item, settings);
                else if (Rules.SlotFor((int)item.m_shared.m_itemType) != Slot.None)
                {
                    // gear gemcraft does not know - it is always worth being able to
                    // see why a piece of your kit never shows up here
                    Plugin.Detail($"  skipped {item.m_shared.m_name} ({item.m_shared.m_itemType}): "
                        + (recipe == null ? "no recipe" : $"made at {recipe.m_craftingStation?.m_name ?? "no station"} level {recipe.m_minStationLevel}"));
                }
            }

            Plugin.Detail($"Enhance list at {listStation?.m_name}: {Ordered.Count} rows");

            // Restores the selection after a rebuild. It first looks for the same item, action and
            // gem. Failing that, it takes the first row for the same item, e.g. after Set, when
            // the Set rows give way to Polish and Remove. If neither exists, nothing is selected.
            selected = Ordered.Find(e => e.SameAs(previous)) ?? (previous != null ? Ordered.Find(e => e.Item == previous.Item) : null);

            // The list is at least its base height. With 12 rows and a spacing of 32 it becomes
            // 384.
            var size = Mathf.Max(ListBaseSize(__instance), available.Count * __instance.m_recipeListSpace);
            __instance.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
            return false;
        }

        static void AddEntries(InventoryGui gui, Player player, Recipe recipe, ItemDrop.ItemData item, EnhanceSettings settings)
        {
            var enhancement = Enhancements.Of(item);
            // Empty gear gets one Set row per discovered gem. With none discovered, the piece has
            // no rows.
            if (enhancement.IsEmpty)
            {
                foreach (var gem in Gems.All)
                    if (Discovery.IsDiscovered(player, gem))
                        Add(gui, player, recipe, new Entry { Item = item, Action = EnhanceAction.Set, Gem = gem });
                return;
            }

            // Remove is always offered for a set gem. Polish is offered only while the rules allow
            // it.
            if (Rules.CanDo(EnhanceAction.Polish, enhancement, settings))
                Add(gui, player, recipe, new Entry { Item = item, Action = EnhanceAction.Polish, Gem = enhancement.Gem });
            Add(gui, player, recipe, new Entry { Item = item, Action = EnhanceAction.Remove, Gem = enhancement.Gem });
        }

        static void Add(InventoryGui gui, Player player, Recipe recipe, Entry entry)
        {
            var enhancement = Enhancements.Of(entry.Item);
            var hasItems = Enhancer.CanAfford(player, entry.Action, enhancement, entry.Gem);
            // The vanilla method adds the row. The code below depends on it appending exactly one
            // pair to the end of the available list.
            AddRecipeToList.Invoke(gui, new object[] { player, recipe, entry.Item, hasItems });

            var available = AvailableRecipes(gui);
            // This must be read straight after the call, since the new row is taken to be the last
            // pair.
            var element = ElementOf(available[available.Count - 1]);
            entry.Element = element;
            Entries[element] = entry;
            Ordered.Add(entry);

            // The vanilla row names its recipe's result; gemcraft's rows are
            // about an existing permanent item, so say what is happening to it.
            var label = element.transform.Find("name");
            if (label != null)
                label.GetComponent<TMPro.TMP_Text>().text = Localization.instance.Localize(entry.Item.m_shared.m_name) + ": " + ActionText(entry, enhancement);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
    static class DetailsPatch
    {
        static readonly AccessTools.FieldRef<InventoryGui, Color> StationLevelColor = AccessTools.FieldRefAccess<InventoryGui, Color>("m_minStationLevelBasecolor");

        static void Postfix(InventoryGui __instance, Player player)
        {
            if (!Active) return;

            var entry = SelectedEntry(__instance);
            if (entry == null) return;

            var settings = SettingsSync.Current;
            var enhancement = Enhancements.Of(entry.Item);
            var slot = Enhancements.SlotOf(entry.Item);
            var cost = Rules.CostOf(entry.Action, enhancement, settings);
            var gem = Enhancer.GemFor(entry.Action, enhancement, entry.Gem);
            var next = Rules.Apply(entry.Action, enhancement, entry.Gem);

            __instance.m_recipeName.text = Localization.instance.Localize(entry.Item.m_shared.m_name);
            __instance.m_recipeDecription.text = Describe(enhancement, next, slot, entry.Action, settings);

            // show the craft type line with the action, hide the variant button
            __instance.m_itemCraftType.gameObject.SetActive(true);
            __instance.m_itemCraftType.text = ActionText(entry, enhancement);
            __instance.m_variantButton.gameObject.SetActive(false);
            ShowRequiredStationLevel(__instance, player);

            // Requirement slots are filled in order. A requirement that is not shown returns 0, so
            // the next one takes its index.
            var shown = 0;
            shown += ShowRequirement(__instance, player, shown, Gems.PrefabName(gem), cost.Gems);
            shown += ShowRequirement(__instance, player, shown, Enhancer.Coin, cost.Coins);
            // Any slots left over from the vanilla recipe are hidden.
            for (var i = shown; i < __instance.m_recipeRequirementList.Length; i++)
                InventoryGui.HideRequirement(__instance.m_recipeRequirementList[i].transform);

            var affordable = Enhancer.CanAfford(player, entry.Action, enhancement, entry.Gem);
            // The button needs the cost in hand, the rules allowing the action, and still being at
            // the station the list was built for.
            __instance.m_craftButton.interactable = affordable && Rules.CanDo(entry.Action, enhancement, settings) && AtListStation(player);
            __instance.m_craftButton.GetComponentInChildren<TMPro.TMP_Text>().text =
                entry.Action == EnhanceAction.Set ? "Set" : entry.Action == EnhanceAction.Polish ? "Polish" : "Remove";
            __instance.m_craftButton.GetComponent<UITooltip>().m_text =
                affordable ? "" : Localization.instance.Localize("$msg_missingrequirement");
        }

        /// The station level required for enhancing - hidden when there is
        /// none.
        static void ShowRequiredStationLevel(InventoryGui gui, Player player)
        {
            var station = player.GetCurrentCraftingStation();
            var level = Eligibility.RequiredLevel(station);
            gui.m_minStationLevelIcon.gameObject.SetActive(level.HasValue);
            if (!level.HasValue) return;

            gui.m_minStationLevelText.text = level.Value.ToString();
            var ready = station.GetLevel() >= level.Value;
            // A missing station level blinks red: sin(time·10) is positive half the time, a cycle
            // of about 0.63 s.
            gui.m_minStationLevelText.color = !ready && Mathf.Sin(Time.time * 10f) > 0f
                ? Color.red : StationLevelColor(gui);
        }

        static int ShowRequirement(InventoryGui gui, Player player, int index, string prefabName, int amount)
        {
            var item = Enhancer.PrefabItem(prefabName);
            // A zero amount or an unknown prefab shows nothing and takes no slot.
            if (amount <= 0 || item == null || index >= gui.m_recipeRequirementList.Length) return 0;

            var requirement = Requirements[index];
            requirement.m_resItem = item;
            requirement.m_amount = amount;
            // No per-level amount, so quality 1 shows exactly the amount given.
            requirement.m_amountPerLevel = 0;
            // The slot counts only when SetupRequirement reports it was set up.
            return InventoryGui.SetupRequirement(gui.m_recipeRequirementList[index].transform, requirement, player, true, 1) ? 1 : 0;
        }

        static string Describe(Enhancement current, Enhancement next, Slot slot, EnhanceAction action, EnhanceSettings settings)
        {
            var text = current.IsEmpty ? "No gem set." : $"Now: {Enhancements.GemName(current.Gem)} {Enhancement.Roman(current.Grade)}: {Enhancements.EffectText(current.Gem, slot, current.Grade)}";

            if (action == EnhanceAction.Remove)
                text += settings.RemoveReturnsGem ? "\n\nRemoving gives one gem back." : "\n\n<color=orange>Removing destroys the gem.</color>";
            else
                text += $"\n\nAfter: {Enhancements.GemName(next.Gem)} {Enhancement.Roman(next.Grade)}: {Enhancements.EffectText(next.Gem, slot, next.Grade)}";

            text += Rules.IsArmor(slot)
                ? "\n\nArmor bonuses from all worn pieces add up, to a cap per stat."
                : "\n\nWeapon bonuses work while this weapon is in your hands.";
            return text + $"\nGrades: up to {Enhancement.Roman(settings.MaxGrade)}.";
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnCraftPressed))]
    static class CraftButtonPatch
    {
        /// The action is performed locally, only at the station the list was
        /// built for.  Returning false for this tab stops the vanilla path
        /// from running on top.
        static bool Prefix(InventoryGui __instance)
        {
            if (!Active) return true;

            var entry = SelectedEntry(__instance);
            var player = Player.m_localPlayer;

            // The station is checked before anything is spent.
            if (!AtListStation(player))
            {
                if (player != null) player.Message(MessageHud.MessageType.Center, "$msg_missingstation");
                return false;
            }

            // With no selected entry, nothing happens, but vanilla is still blocked.
            if (entry != null && Enhancer.TryPerform(player, entry.Item, entry.Action, entry.Gem))
            {
                var station = player.GetCurrentCraftingStation();
                if (station != null) station.m_craftItemEffects.Create(player.transform.position, Quaternion.identity);
                // The panel is refreshed only after a successful action, so the rows show the new
                // state.
                UpdateCraftingPanel.Invoke(__instance, new object[] { false });
            }
            return false;
        }
    }
}
