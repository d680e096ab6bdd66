// Stand-in for the game's items, not the game: item drops and their data, inventories, the item
// database, lights on items, effects, and the small helpers (stable string hash, Vector2i,
// Utils) that the plug-in calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class StringExtensionMethods
{
    /// A hash that is the same in every run (FNV-1a over the characters).
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public static class Utils
{
    public static float DistanceXZ(Vector3 v0, Vector3 v1)
    {
        float dx = v1.x - v0.x, dz = v1.z - v0.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private void Awake() => m_itemData.m_dropPrefab = gameObject;

    public class ItemData
    {
        public enum ItemType
        {
            None, OneHandedWeapon, Bow, Shield, Helmet, Chest, Legs, TwoHandedWeapon, Torch, Shoulder,
            Utility, Tool, Attach_Atgeir, TwoHandedWeaponLeft, Trinket,
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Sprite[] m_icons = Array.Empty<Sprite>();
            public float m_maxDurability = 100f;
        }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1, m_quality = 1, m_variant;
        public float m_durability = 100f;
        public Vector2i m_gridPos;

        public ItemData Clone() => (ItemData)MemberwiseClone();
        public float GetMaxDurability() => m_shared.m_maxDurability;
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)] : null;
    }
}

public class Inventory
{
    private readonly string m_name;
    private readonly Sprite m_bkg;
    private readonly int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public Sprite GetBkg() => m_bkg;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public void RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    /// Puts `amount` of the item in cell (x, y); an occupied cell takes it only onto the same item
    /// when stacking is allowed.
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool allowStack)
    {
        if (x < 0 || y < 0 || x >= m_width || y >= m_height) return false;
        ItemDrop.ItemData there = GetItemAt(x, y);
        if (there != null)
        {
            if (!allowStack || there.m_shared.m_name != item.m_shared.m_name) return false;
            there.m_stack += amount;
            return true;
        }
        item.m_stack = amount;
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
        return true;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i && i.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.Find(i => i && i.name.GetStableHashCode() == hash);
}

/// Effects played at a place: a copy of each prefab there.
[Serializable]
public class EffectList
{
    public GameObject[] m_effectPrefabs = Array.Empty<GameObject>();

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f)
    {
        var created = new GameObject[m_effectPrefabs.Length];
        for (int i = 0; i < created.Length; i++)
        {
            created[i] = UnityEngine.Object.Instantiate(m_effectPrefabs[i], baseParent, false);
            created[i].transform.SetPositionAndRotation(basePos, baseRot);
            created[i].transform.localScale = Vector3.one * scale;
        }
        return created;
    }
}

/// Keeps the light's range as it was set up; the range is scaled down with distance.
public class LightLod : MonoBehaviour
{
    public bool m_lightLod = true;
    public float m_lightDistance = 40f;
    private float m_baseRange;
    private Light m_light;

    private void Awake()
    {
        m_light = GetComponent<Light>();
        if (m_light) m_baseRange = m_light.range;
    }

    private void Update()
    {
        if (!m_light || !m_lightLod || !GameCamera.instance) return;
        float d = Vector3.Distance(GameCamera.instance.transform.position, transform.position);
        m_light.range = m_baseRange * Mathf.Clamp01(1f - d / m_lightDistance);
    }
}

/// Varies the light's intensity around the one it was set up with.
public class LightFlicker : MonoBehaviour
{
    private float m_baseIntensity;
    private Light m_light;

    private void Awake()
    {
        m_light = GetComponent<Light>();
        if (m_light) m_baseIntensity = m_light.intensity;
    }

    private void Update()
    {
        if (m_light) m_light.intensity = m_baseIntensity * (0.8f + 0.2f * Mathf.Sin(Time.time * 10f));
    }
}
