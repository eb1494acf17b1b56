// A plain stand-in for Valheim's InventoryGui: its crafting panel in outline, with the widgets as plain objects.
// Craft lists the station's recipes, Upgrade the player's items made there; OnCraftPressed crafts at once.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public Button m_tabCraft, m_tabUpgrade, m_craftButton, m_variantButton;
    public TMP_Text m_recipeName, m_recipeDecription, m_itemCraftType, m_minStationLevelText;
    public Image m_minStationLevelIcon;
    public RectTransform m_recipeListRoot;
    public GameObject[] m_recipeRequirementList;
    public float m_recipeListBaseSize = 400f, m_recipeListSpace = 30f;
    public Color m_minStationLevelBasecolor;

    List<RecipeDataPair> m_availableRecipes = new();
    RecipeDataPair m_selectedRecipe;
    ItemDrop.ItemData m_craftUpgradeItem;

    public class RecipeDataPair
    {
        public Recipe Recipe;
        public ItemDrop.ItemData ItemData;
        public GameObject InterfaceElement { get; set; }
    }

    /// The widgets the game's prefab holds.
    void Awake()
    {
        instance = this;
        m_tabCraft = Widget<Button>(typeof(TMP_Text));
        m_tabUpgrade = Widget<Button>(typeof(TMP_Text));
        ((RectTransform)m_tabUpgrade.transform).anchoredPosition = new Vector2(100f, 0f);
        m_craftButton = Widget<Button>(typeof(TMP_Text), typeof(UITooltip));
        m_variantButton = Widget<Button>();
        m_recipeName = Widget<TMP_Text>();
        m_recipeDecription = Widget<TMP_Text>();
        m_itemCraftType = Widget<TMP_Text>();
        m_minStationLevelText = Widget<TMP_Text>();
        m_minStationLevelIcon = Widget<Image>();
        m_recipeListRoot = (RectTransform)Widget<Image>().transform;
        m_recipeRequirementList = Enumerable.Range(0, 4).Select(_ => Widget<TMP_Text>().gameObject).ToArray();
    }

    T Widget<T>(params Type[] more) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(transform);
        foreach (var type in more) go.AddComponent(type);
        return go.AddComponent<T>();
    }

    /// Opened at a station, the Craft tab is the one selected.
    public void Show()
    {
        m_tabCraft.interactable = false;
        m_tabUpgrade.interactable = true;
        UpdateCraftingPanel(true);
    }

    public void OnTabCraftPressed()
    {
        m_tabCraft.interactable = false;
        m_tabUpgrade.interactable = true;
        UpdateCraftingPanel(false);
    }

    public void OnTabUpgradePressed()
    {
        m_tabCraft.interactable = true;
        m_tabUpgrade.interactable = false;
        UpdateCraftingPanel(false);
    }

    public void UpdateCraftingPanel(bool focusView = false)
    {
        var station = Player.m_localPlayer.GetCurrentCraftingStation();
        m_tabCraft.gameObject.SetActive(station != null);
        m_tabUpgrade.gameObject.SetActive(station != null);
        UpdateRecipeList(ObjectDB.instance.m_recipes.Where(r => station != null && r.m_craftingStation.m_name == station.m_name).ToList());
        SetRecipe(m_availableRecipes.Count > 0 ? Math.Max(0, m_availableRecipes.IndexOf(m_selectedRecipe)) : -1, focusView);
    }

    public void UpdateRecipeList(List<Recipe> recipes)
    {
        foreach (var pair in m_availableRecipes) Destroy(pair.InterfaceElement);
        m_availableRecipes.Clear();

        var player = Player.m_localPlayer;
        foreach (var recipe in recipes)
        {
            if (m_tabUpgrade.interactable) AddRecipeToList(player, recipe, null, true);
            else foreach (var item in player.GetInventory().GetAllItems().Where(i => i.m_shared.m_name == recipe.m_item.m_itemData.m_shared.m_name))
                AddRecipeToList(player, recipe, item, true);
        }
    }

    /// A row with a "name" label.
    void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        var element = new GameObject("RecipeElement");
        element.transform.SetParent(m_recipeListRoot);
        var label = new GameObject("name").AddComponent<TMP_Text>();
        label.transform.SetParent(element.transform);
        label.text = Localization.instance.Localize((item ?? recipe.m_item.m_itemData).m_shared.m_name);
        m_availableRecipes.Add(new RecipeDataPair { Recipe = recipe, ItemData = item, InterfaceElement = element });
    }

    /// <summary>
    /// The center argument is ignored; in the game it scrolls the list to the selected row.
    /// </summary>
    void SetRecipe(int index, bool center) => m_selectedRecipe = index >= 0 ? m_availableRecipes[index] : null;

    public void OnSelectedRecipe(GameObject button) => SetRecipe(m_availableRecipes.FindIndex(p => p.InterfaceElement == button), false);

    /// Every frame in the game: the panel of the selected row.
    public void UpdateRecipe(Player player, float dt)
    {
        // Only the name and the craft button's state are set here. The game's UpdateRecipe also
        // fills the description, requirements and station level.
        var item = m_selectedRecipe?.ItemData ?? m_selectedRecipe?.Recipe.m_item.m_itemData;
        m_recipeName.text = item == null ? "" : Localization.instance.Localize(item.m_shared.m_name);
        m_craftButton.interactable = item != null;
    }

    public void OnCraftPressed()
    {
        if (m_selectedRecipe == null) return;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        DoCrafting(Player.m_localPlayer);
    }

    /// Only an upgrade is played: a new item of the next quality in the old one's place, without its custom data.
    void DoCrafting(Player player)
    {
        // No resources are consumed here, unlike the game, which takes the recipe's requirements
        // from the player when crafting.
        var old = m_craftUpgradeItem;
        if (old == null) return;

        var item = m_selectedRecipe.Recipe.m_item.m_itemData.Clone();
        item.m_quality = old.m_quality + 1;
        item.m_durability = item.GetMaxDurability();
        player.GetInventory().RemoveItem(old);
        player.GetInventory().AddItem(item, old.m_gridPos);
    }

    public static void HideRequirement(Transform elementRoot) => elementRoot.gameObject.SetActive(false);

    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality)
    {
        var name = req.m_resItem.m_itemData.m_shared.m_name;
        elementRoot.gameObject.SetActive(true);
        elementRoot.GetComponent<TMP_Text>().text = $"{Localization.instance.Localize(name)} {player.GetInventory().CountItems(name)}/{req.m_amount}";
        return true;
    }
}
