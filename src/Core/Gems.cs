namespace NorthernGemcraft.Core;

/// The gems that can be set, each an item of the game.
internal enum Gem { Bloodstone, Jade, Iolite }

internal static class Gems
{
    public static readonly Gem[] All = { Gem.Bloodstone, Gem.Jade, Gem.Iolite };

    static readonly string[] Prefabs = { "GemstoneRed", "GemstoneGreen", "GemstoneBlue" };

    /// The gem's prefab in the game's ObjectDB.
    public static string PrefabName(Gem gem) => Prefabs[(int)gem];
}
