namespace NorthernGemcraft.Core;

/// Where gemcraft can be done, and on what.
internal static class Eligibility
{
    /// Null where the settings ask for no level.
    public static int? RequiredLevel(CraftingStation station)
    {
        var level = SettingsSync.Current.StationLevel;
        return station != null && level > 0 ? level : null;
    }

    public static bool StationReady(CraftingStation station) => RequiredLevel(station) is not int level || station.GetLevel() >= level;

    /// Gear that can hold a gem, made at that station.
    public static bool RecipeQualifies(Recipe recipe, CraftingStation station) =>
        recipe?.m_craftingStation != null && station != null && recipe.m_craftingStation.m_name == station.m_name
        && SettingsSync.Current.CanEnhance(Rules.SlotFor((int)recipe.m_item.m_itemData.m_shared.m_itemType));
}
