using System;
using HarmonyLib;

namespace NorthernGemcraft.Core;

/// The settings in force: the server's on a client connected to one, else the local config's.
internal static class SettingsSync
{
    const string Rpc = "NorthernGemcraft.Settings";

    static EnhanceSettings fromServer;

    /// The local config's settings as they are now; the plugin hands these in.
    public static Func<EnhanceSettings> Local = () => new EnhanceSettings();

    public static EnhanceSettings Current =>
        fromServer != null && ZNet.instance != null && !ZNet.instance.IsServer() ? fromServer : Local();

    /// The server sends its settings to each peer as it connects; a client takes them.
    [HarmonyPatch(typeof(ZNet), "OnNewConnection")]
    static class ConnectionPatch
    {
        static void Postfix(ZNet __instance, ZNetPeer peer)
        {
            if (__instance.IsServer())
            {
                peer.m_rpc.Invoke(Rpc, Pack(Local()));
                return;
            }

            fromServer = null;
            peer.m_rpc.Register<ZPackage>(Rpc, (_, package) => fromServer = Unpack(package));
        }
    }

    static ZPackage Pack(EnhanceSettings settings)
    {
        var package = new ZPackage();
        package.Write(settings.Enabled);
        package.Write(settings.MaxGrade);
        package.Write(settings.RemoveReturnsGem);
        package.Write((int)settings.Slots);
        package.Write(settings.StationLevel);
        package.Write(settings.CoinsPerGrade);
        package.Write(settings.Caps);
        return package;
    }

    static EnhanceSettings Unpack(ZPackage package) => new()
    {
        Enabled = package.ReadBool(),
        MaxGrade = package.ReadInt(),
        RemoveReturnsGem = package.ReadBool(),
        Slots = (Slot)package.ReadInt(),
        StationLevel = package.ReadInt(),
        CoinsPerGrade = package.ReadInt(),
        Caps = package.ReadString(),
    };
}
