/*
 * Decides whether an item prefab carries a Unity Light under any direct child whose name starts
 * with "attach", and caches the answer per stable hash of the prefab name. Has(string) hashes a
 * name and defers to Has(int), which looks the prefab up in ObjectDB. LogAll runs that check once
 * over every item that Vanity.SlotFor gives a slot and logs the lit ones. ScanBack is a coroutine
 * that clones the attach child of each holsterable item under a throwaway root, waits a second,
 * judges each light as on or off and logs a detailed report. The one-shot flags are set only once
 * ObjectDB exists, so an early call does not use up the single run.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace TALTATO.VanityOutfit
{
    /// <summary>Finds gear that carries a light, for keeping it off outfits.</summary>
    internal static class Lights
    {
        /// <summary>
        /// Filled only when the prefab was found, so an item not yet registered is looked up again
        /// on the next call instead of being stuck at false.
        /// </summary>
        private static readonly Dictionary<int, bool> s_cache = new Dictionary<int, bool>();
        private static bool s_logged;
        private static bool s_scanned;

        /// <summary>
        /// ScanBack skips every item whose type is not in this set.
        /// </summary>
        private static readonly HashSet<ItemDrop.ItemData.ItemType> s_holsterable = new HashSet<ItemDrop.ItemData.ItemType>
        {
            ItemDrop.ItemData.ItemType.OneHandedWeapon,
            ItemDrop.ItemData.ItemType.Bow,
            ItemDrop.ItemData.ItemType.Shield,
            ItemDrop.ItemData.ItemType.TwoHandedWeapon,
            ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft,
            ItemDrop.ItemData.ItemType.Torch,
            ItemDrop.ItemData.ItemType.Tool,
            ItemDrop.ItemData.ItemType.Attach_Atgeir,
        };

        internal static bool Has(string prefab)
        {
            // A null or empty name returns false without touching the cache.
            return !string.IsNullOrEmpty(prefab) && Has(prefab.GetStableHashCode());
        }

        /// <summary>One-time log of the gear excluded from costumes; also warms the cache.</summary>
        internal static void LogAll()
        {
            if (s_logged || !ObjectDB.instance) return;
            s_logged = true;

            List<string> lit = new List<string>();
            foreach (GameObject item in ObjectDB.instance.m_items)
            {
                ItemDrop drop = item ? item.GetComponent<ItemDrop>() : null;
                // Calling Has here also caches the result for every slotted item, so later lookups
                // for them skip the child search.
                if (drop && Vanity.SlotFor(drop.m_itemData) >= 0 && Has(item.name)) lit.Add(item.name);
            }
            Debug.Log("[LorveLix] Light-emitting pieces excluded from outfits: " +
                      (lit.Count > 0 ? string.Join(", ", lit) : "none"));
        }

        /// <summary>True when one of the item's attach points carries a light.</summary>
        internal static bool Has(int hash)
        {
            // A hash of zero is treated as no item.
            if (hash == 0) return false;
            if (s_cache.TryGetValue(hash, out bool known)) return known;

            ObjectDB db = ObjectDB.instance;
            GameObject prefab = db ? db.GetItemPrefab(hash) : null;
            // Returns without caching, so the lookup is retried once the prefab exists.
            if (!prefab) return false;

            known = false;
            foreach (Transform child in prefab.transform)
            {
                // Only direct children are tested, so a light on the prefab root or under a
                // differently named child is not counted; passing true below also finds lights on
                // inactive objects.
                if (!child.name.StartsWith("attach")) continue;
                if (child.GetComponentsInChildren<Light>(true).Length > 0) { known = true; break; }
            }
            s_cache[hash] = known;
            return known;
        }

        /// <summary>Logs which holstered pieces actually display a light.</summary>
        internal static IEnumerator ScanBack()
        {
            if (s_scanned || !ObjectDB.instance) yield break;
            s_scanned = true;

            GameObject root = new GameObject("TALTATO_VanityLightScan");
            // Clones are parked 5000 units below the origin.
            root.transform.position = new Vector3(0f, -5000f, 0f);
            // The finally block destroys the root and every clone under it after the report, or
            // when an exception leaves the block.
            try
            {
                List<KeyValuePair<GameObject, GameObject>> items = new List<KeyValuePair<GameObject, GameObject>>();
                foreach (GameObject item in ObjectDB.instance.m_items)
                {
                    ItemDrop drop = item ? item.GetComponent<ItemDrop>() : null;
                    if (!drop || !s_holsterable.Contains(drop.m_itemData.m_shared.m_itemType)) continue;

                    Transform attach = null;
                    foreach (Transform child in item.transform)
                    {
                        // The first child in transform order with either exact name is used, so
                        // "attach" can win over a later "attach_back".
                        if (child.name == "attach_back" || child.name == "attach") { attach = child; break; }
                    }
                    if (!attach) continue;

                    try
                    {
                        // Passing false keeps the clone's local transform under the root; the
                        // attach child is then forced active and its colliders are disabled before
                        // its lights are read.
                        GameObject instance = Object.Instantiate(attach.gameObject, root.transform, false);
                        instance.SetActive(true);
                        foreach (Collider col in instance.GetComponentsInChildren<Collider>(true)) col.enabled = false;
                        items.Add(new KeyValuePair<GameObject, GameObject>(item, instance));
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning("[LorveLix] Light scan " + item.name + ": " + e.Message);
                    }
                }

                // Lets the clones run their own scripts for a second of frames before their lights
                // are inspected.
                yield return new WaitForSeconds(1f);

                List<string> lit = new List<string>();
                System.Text.StringBuilder detail = new System.Text.StringBuilder();
                foreach (KeyValuePair<GameObject, GameObject> entry in items)
                {
                    // A clone destroyed during the wait compares equal to null and is skipped;
                    // items whose clones have no lights are left out of the report.
                    if (!entry.Value) continue;
                    Light[] lights = entry.Value.GetComponentsInChildren<Light>(true);
                    if (lights.Length == 0) continue;

                    bool anyOn = false;
                    detail.Append("  ").Append(entry.Key.name).Append(" (")
                        .Append(entry.Key.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType)
                        .Append(")\n");

                    foreach (Light l in lights)
                    {
                        LightLod lod = l.GetComponent<LightLod>();
                        // When LightLod is present and its m_lightLod flag is set, range comes
                        // from its m_baseRange field (falling back to l.range) and the on/off
                        // state from the LightLod component's enabled flag.
                        bool useLod = lod && lod.m_lightLod;
                        float baseRange = useLod ? Field<float>(lod, "m_baseRange", l.range) : l.range;
                        bool enabled = useLod ? lod.enabled : l.enabled;
                        LightFlicker flicker = l.GetComponent<LightFlicker>();
                        // With a flicker, the larger of the current intensity and m_baseIntensity
                        // is used, so a light read at a dim moment still counts: intensity 0.2
                        // with base 1.5 gives 1.5.
                        float configured = flicker
                            ? Mathf.Max(l.intensity, Field<float>(flicker, "m_baseIntensity", l.intensity))
                            : l.intensity;
                        // A light is on only if its object is active, it is enabled, intensity and
                        // the brightest colour channel both exceed 0.001, and its range exceeds
                        // 0.001 unless it is directional; a pure black light is therefore off.
                        bool on = l.gameObject.activeInHierarchy && enabled && configured > 0.001f &&
                                  l.color.maxColorComponent > 0.001f &&
                                  (l.type == LightType.Directional || baseRange > 0.001f);
                        anyOn |= on;

                        detail.Append("    ").Append(on ? "ON  " : "off ").Append(Path(l.transform, entry.Value.transform))
                            .Append(" active=").Append(l.gameObject.activeInHierarchy)
                            .Append(" enabled=").Append(enabled)
                            .Append(" type=").Append(l.type)
                            .Append(" intensity=").Append(configured.ToString("0.###"))
                            .Append(" range=").Append(baseRange.ToString("0.##"))
                            .Append(" color=#").Append(ColorUtility.ToHtmlStringRGB(l.color));
                        if (useLod)
                        {
                            detail.Append(" lod: baseRange=").Append(baseRange.ToString("0.##"))
                                .Append(" distance=").Append(lod.m_lightDistance.ToString("0.#"));
                        }
                        detail.Append(" comps=");
                        // Lists the other components on the light's object, skipping destroyed
                        // ones, the Transform and the Light itself.
                        foreach (Component comp in l.GetComponents<Component>())
                        {
                            if (!comp || comp is Transform || comp is Light) continue;
                            detail.Append(comp.GetType().Name).Append(' ');
                        }
                        detail.Append('\n');
                    }
                    // One light that is on marks the whole item as lit.
                    if (anyOn) lit.Add(entry.Key.name);
                }

                Debug.Log("[LorveLix] Holstered light scan: " + items.Count +
                          " holsterable items, lit on the back: " + (lit.Count > 0 ? string.Join(", ", lit) : "none") + "\n" +
                          detail);
            }
            finally
            {
                Object.Destroy(root);
            }
        }

        /// <summary>
        /// Reads a possibly private field by name through AccessTools and returns the fallback if
        /// the field is missing or if reading or casting it throws.
        /// </summary>
        private static T Field<T>(object o, string name, T fallback)
        {
            try
            {
                var field = AccessTools.Field(o.GetType(), name);
                return field != null ? (T)field.GetValue(o) : fallback;
            }
            catch { return fallback; }
        }

        /// <summary>
        /// Builds a slash path from the root's name down to t, stopping early at the top of the
        /// hierarchy: a light "Point" under "fx" under the clone "attach" gives "attach/fx/Point".
        /// </summary>
        private static string Path(Transform t, Transform root)
        {
            string path = t.name;
            while (t != root && t.parent)
            {
                t = t.parent;
                path = t.name + "/" + path;
            }
            return path;
        }
    }
}
