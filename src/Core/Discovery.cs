/*
 * Keeps the gems a player has held as a comma-separated list of gem names under one key of
 * player.m_customData. Check appends each gem held but not yet listed, and IsDiscovered and
 * AnyDiscovered only read that list.
 */
using System.Linq;

namespace NorthernGemcraft.Core;

/// A gem once carried is known for good; kept in the player's custom data.
internal static class Discovery
{
    const string Key = "NorthernGemcraft.Discovered";

    public static void Check(Player player)
    {
        if (player == null) return;

        foreach (var gem in Gems.All)
            if (!IsDiscovered(player, gem) && Enhancer.Held(player, Gems.PrefabName(gem)) > 0)
                player.m_customData[Key] = player.m_customData.TryGetValue(Key, out var known) ? known + "," + gem : gem.ToString();
    }

    public static bool IsDiscovered(Player player, Gem gem) =>
        player.m_customData.TryGetValue(Key, out var known) && known.Split(',').Contains(gem.ToString());

    public static bool AnyDiscovered(Player player) => Gems.All.Any(gem => IsDiscovered(player, gem));
}
