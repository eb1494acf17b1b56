// A plain stand-in for Valheim's own types that Northern Gemcraft calls: no game runs behind it. A patched method
// gives the game's plain value (no food, no status effects), so what a patch changes shows in what it returns.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Player, item, inventory, crafting and network types carry just enough state for patches to read
/// and change. Character keeps a single health number, and Damage lowers it by the sum of blunt,
/// slash and pierce through RPC_Damage. ZNet.Connect links two ZRpc ends, so that Invoke on one end
/// runs, within the same call, the handler registered on the other.
/// </summary>
public class Character : MonoBehaviour
{
    public float m_health = 100f;

    public virtual bool IsPlayer() => false;
    public bool IsTamed() => false;
    public bool IsDead() => m_health <= 0f;
    public float GetHealth() => m_health;
    /// <summary>
    /// This adds hp with no cap, so health can pass any maximum here; the game's Heal stops at the
    /// character's maximum health.
    /// </summary>
    public void Heal(float hp, bool showText = true) => m_health += hp;

    /// The game sends the hit to the owner of the character, who takes it in RPC_Damage.
    public void Damage(HitData hit) => RPC_Damage(0L, hit);
    public void RPC_Damage(long sender, HitData hit) => m_health -= hit.GetTotalDamage();
}

public class Humanoid : Character
{
    readonly Inventory m_inventory = new();
    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new();
    public CraftingStation m_currentStation;

    public override bool IsPlayer() => true;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[{type}] {msg}");

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = 25f;
        stamina = 50f;
        eitr = 0f;
    }

    public float GetEquipmentMovementModifier() => 0f;
    public float GetEquipmentModifierPlusSE(int index) => 0f;
    public float GetMaxCarryWeight() => 300f;
}

public class SEMan
{
    readonly Character m_character;
    public SEMan(Character character) => m_character = character;

    public void ModifyStaminaRegen(ref float staminaMultiplier) { }
    public void ModifyEitrRegen(ref float eitrMultiplier) { }
    public void ModifyHealthRegen(ref float regenMultiplier) { }
    public void ModifyRunStaminaDrain(float baseDrain, ref float drain) { }
}

public class Attack
{
    public float m_attackStamina, m_attackEitr;
    public Humanoid m_character;

    public float GetAttackStamina() => m_attackStamina;
    public static float GetAttackEitr(Character character, ItemDrop.ItemData weapon) => weapon.m_shared.m_attack.m_attackEitr;
}

public class HitData
{
    public DamageTypes m_damage;
    public Character m_attacker;

    public Character GetAttacker() => m_attacker;
    public float GetTotalDamage() => m_damage.m_blunt + m_damage.m_slash + m_damage.m_pierce;

    public struct DamageTypes
    {
        public float m_blunt, m_slash, m_pierce;

        public void Modify(float multiplier)
        {
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
        }
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    /// The game's numbers.
    public enum ItemType { Material = 1, OneHandedWeapon = 3, Helmet = 6, TwoHandedWeapon = 14, Shoulder = 17 }

    public class SharedData
    {
        public string m_name;
        public ItemType m_itemType;
        public Attack m_attack = new();
        public float m_maxDurability = 100f, m_durabilityPerLevel = 50f;
        public HitData.DamageTypes m_damages;
    }

    public class ItemData
    {
        public SharedData m_shared = new();
        public Dictionary<string, string> m_customData = new();
        public int m_stack = 1, m_quality = 1;
        public float m_durability;
        public bool m_equipped;
        public Vector2i m_gridPos;

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public float GetMaxDurability() => GetMaxDurability(m_quality);
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + (quality - 1) * m_shared.m_durabilityPerLevel;
        /// <summary>
        /// Quality and world level are ignored here, so every quality gets the base damages; the
        /// game raises damage for each quality level.
        /// </summary>
        public HitData.DamageTypes GetDamage(int quality, float worldLevel) => m_shared.m_damages;

        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool extended)
        {
            var attack = item.m_shared.m_attack;
            var text = $"{item.m_shared.m_name}\n$item_durability: {item.m_durability:0}/{item.GetMaxDurability(qualityLevel):0}";
            if (attack.m_attackStamina > 0f) text += $"\n$item_staminause: <color=orange>{attack.m_attackStamina}</color>";
            if (attack.m_attackEitr > 0f) text += $"\n$item_eitruse: <color=orange>{attack.m_attackEitr}</color>";
            return text;
        }
    }
}

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class Inventory
{
    const int Width = 8;
    readonly List<ItemDrop.ItemData> m_inventory = new();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);
    public void RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public void RemoveItem(string name, int amount)
    {
        foreach (var item in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
        {
            var taken = Math.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack == 0) m_inventory.Remove(item);
        }
    }

    /// Into the first free place of the grid.
    public void AddItem(ItemDrop.ItemData item)
    {
        var place = 0;
        while (GetItemAt(place % Width, place / Width) != null) place++;
        AddItem(item, new Vector2i(place % Width, place / Width));
    }

    internal void AddItem(ItemDrop.ItemData item, Vector2i position)
    {
        item.m_gridPos = position;
        m_inventory.Add(item);
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
    public bool m_hasCraftTab = true;
    public int m_level = 1;   // the game counts the station's extensions
    public EffectList m_craftItemEffects = new();

    public int GetLevel() => m_level;
}

/// Sounds and particles: nothing to play here.
public class EffectList
{
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot) => Array.Empty<GameObject>();
}

public class Recipe
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount, m_amountPerLevel;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(r => r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

/// Texts stay as they are: no language files here.
public class Localization
{
    public static Localization instance = new();
    public string Localize(string text) => text;
}

public class MessageHud
{
    public enum MessageType { Center = 2 }
}

public class UITooltip : MonoBehaviour
{
    public string m_text;
}

/// The network in one process: Connect joins a server and a client by a pair of RPC ends.
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public bool m_isServer;

    public bool IsServer() => m_isServer;

    void OnNewConnection(ZNetPeer peer) { }

    public static void Connect(ZNet server, ZNet client)
    {
        var toServer = new ZRpc();
        var toClient = new ZRpc { m_other = toServer };
        toServer.m_other = toClient;
        client.OnNewConnection(new ZNetPeer { m_rpc = toServer });
        server.OnNewConnection(new ZNetPeer { m_rpc = toClient });
    }
}

public class ZNetPeer
{
    public ZRpc m_rpc;
}

public class ZRpc
{
    readonly Dictionary<string, Action<ZRpc, object>> handlers = new();
    internal ZRpc m_other;

    public void Register<T>(string name, Action<ZRpc, T> f) => handlers[name] = (rpc, arg) => f(rpc, (T)arg);

    /// Runs the handler the other end registered under that name, if any.
    public void Invoke(string method, params object[] parameters)
    {
        // Only the first parameter reaches the handler; the game's ZRpc packs every parameter into
        // the call.
        if (m_other.handlers.TryGetValue(method, out var handler)) handler(m_other, parameters[0]);
    }
}

/// Values are queued in the order written, not turned into bytes.
public class ZPackage
{
    readonly Queue<object> values = new();

    public void Write(bool value) => values.Enqueue(value);
    public void Write(int value) => values.Enqueue(value);
    public void Write(string value) => values.Enqueue(value);
    public bool ReadBool() => (bool)values.Dequeue();
    public int ReadInt() => (int)values.Dequeue();
    public string ReadString() => (string)values.Dequeue();
}
