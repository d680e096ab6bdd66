/*
 * Lets the local player show a chosen cosmetic outfit over their real armor by patching the game's
 * visual-equipment setup through Harmony. Plugin binds the config, applies every patch in Awake,
 * and then runs several per-frame updaters. Vanity keeps the outfit, the per-slot hide flags, the
 * presets and the mode flags as strings in the player's custom data, and Refresh rebuilds the
 * rigging. The SetupVisEquipment prefix records which character is being rebuilt, so the per-slot
 * Set*Item prefixes rewrite hashes only for that character, and a finalizer clears the record
 * afterwards. Dying sets a shame flag that suppresses the outfit until an armor piece is equipped.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace TALTATO.VanityOutfit
{
    /// <summary>
    /// The order must match Vanity.SlotType index for index. Key builds storage keys from these
    /// names, so renaming a member orphans the data already saved under the old name.
    /// </summary>
    internal enum Slot { Helmet, Chest, Legs, Shoulder, Trinket }

    /// <summary>
    /// GUID is also the Harmony id passed to PatchAll in Awake.
    /// </summary>
    [BepInPlugin(GUID, "LorveLix", "1.0.7")]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "taltato.vanityoutfit";
        /// <summary>
        /// These are static so the patch classes and updaters can read them without an instance.
        /// They stay null until Awake binds them.
        /// </summary>
        internal static ConfigEntry<float> HoldTime, CloseDistance, CamFraming, CamHeight;
        internal static ConfigEntry<bool> WalkOfShame;
        internal static ConfigEntry<Color> PanelTint, ButtonTint, FilledSlot, EmptySlot;
        internal static ConfigEntry<bool> HomeOutfit;
        internal static ConfigEntry<float> HomeDelay, HomeRadius;
        internal static ConfigEntry<bool> HomeHideWeapons;
        internal static ConfigEntry<float> PresetScale, PresetOffsetX, PresetOffsetY;
        internal static ConfigEntry<KeyboardShortcut> CycleKey;
        internal static ConfigEntry<bool> LogMenuLayout, LogHolsteredLights;
        /// <summary>
        /// Set in Awake so the static OnSpawned patch can start a coroutine, which needs a
        /// MonoBehaviour.
        /// </summary>
        internal static Plugin Instance;

        void Awake()
        {
            Instance = this;
            // BepInEx stores each entry by section and key, so renaming either one starts a fresh
            // entry at its default value.
            HoldTime = Config.Bind("Barber", "HoldTime", 0.5f,
                "Seconds to hold Use on the Barber Station to open the Outfit menu.");
            CloseDistance = Config.Bind("Barber", "CloseDistance", 5f,
                "The Outfit menu closes if you move farther than this (m) from the Barber Station.");
            CamFraming = Config.Bind("Camera", "Framing", 1.15f,
                "Space around the character in the outfit camera (1 = full height, higher = farther).");
            CamHeight = Config.Bind("Camera", "Height", 0.95f,
                "Height (m) of the point the outfit camera looks at.");
            PanelTint = Config.Bind("Colors", "PanelColor", new Color(0.25f, 0.44f, 1f),
                "Tint of the wooden panels in the Outfit menu (multiplies the texture, ignores time-of-day lighting).");
            ButtonTint = Config.Bind("Colors", "ButtonColor", new Color(0.55f, 1f, 1f),
                "Tint of buttons and checkboxes in the Outfit menu (multiplies the texture, ignores time-of-day lighting).");
            FilledSlot = Config.Bind("Colors", "FilledSlot", new Color(0f, 0.42f, 0.48f, 0.6f),
                "Background of filled outfit/preset slots.");
            EmptySlot = Config.Bind("Colors", "EmptySlot", new Color(0.04f, 0.09f, 0.32f, 0.6f),
                "Background of empty outfit/preset slots.");
            PresetScale = Config.Bind("Presets", "PanelScale", 1f, "Size of the preset panels.");
            PresetOffsetX = Config.Bind("Presets", "OffsetX", 0f, "Horizontal shift of the preset panels.");
            PresetOffsetY = Config.Bind("Presets", "OffsetY", 0f, "Vertical shift of the preset panels (negative = down).");
            HomeOutfit = Config.Bind("Home", "Enabled", true,
                "Wear the Home preset automatically at home and switch back when you leave. Home = you get Resting with a bed you own nearby (or, with LocationIntro, you enter a home pin area with a bed you own nearby).");
            HomeRadius = Config.Bind("Home", "Radius", 30f,
                "Meters: how close your own bed must be, how far a house pin is searched, and the size of the home area.");
            HomeHideWeapons = Config.Bind("Home", "HideWeapons", true,
                "While the Home outfit is on, weapons, shields and tools on your back or hip are not shown, and neither is their light. Set to false to always show them.");
            HomeDelay = Config.Bind("Home", "Delay", 1.5f,
                "Seconds you have to stay in/out before the Home outfit switches (avoids flickering on the doorstep).");
            // The default shortcut is O with LeftAlt as the modifier.
            CycleKey = Config.Bind("Hotkeys", "CycleOutfit", new KeyboardShortcut(KeyCode.O, KeyCode.LeftAlt),
                "Cycles your saved presets (Home excluded) and your real gear. Ctrl is crouch in Valheim, that's why the default is Alt+O.");
            WalkOfShame = Config.Bind("Gameplay", "WalkOfShame", true,
                "After death the outfit is off until you equip an armor piece.");
            LogHolsteredLights = Config.Bind("Debug", "LogHolsteredLights", false,
                "Once per game, when you enter a world: writes to the BepInEx log which holstered weapons, shields and tools give off light. For bug reports.");
            LogMenuLayout = Config.Bind("Debug", "LogMenuLayout", false,
                "Writes the panels, images and colors of the Outfit menu to the BepInEx log the first time the menu opens. For bug reports.");
            // PatchAll applies every HarmonyPatch class in this assembly. It comes after all Bind
            // calls, so no patch can read a config entry that is still null.
            new Harmony(GUID).PatchAll();
        }

        /// <summary>
        /// Runs every frame in a fixed order: barber hold, then outfit, home, hotkey, and finally
        /// headgear.
        /// </summary>
        void Update() { BarberHold.Update(); Outfit.Update(); Home.Update(); Hotkey.Update(); Headgear.Update(); }
    }

    /// <summary>
    /// Reflection accessors to private game members, built once when the class is first touched so
    /// later calls skip the lookup. A FieldRef reads and writes the field by reference, and the
    /// delegates are open-instance, taking the target object as their first argument.
    /// </summary>
    internal static class R
    {
        internal static readonly AccessTools.FieldRef<Humanoid, VisEquipment> VisEq =
            AccessTools.FieldRefAccess<Humanoid, VisEquipment>("m_visEquipment");
        internal static readonly AccessTools.FieldRef<InventoryGui, GameObject> DragGo =
            AccessTools.FieldRefAccess<InventoryGui, GameObject>("m_dragGo");
        internal static readonly AccessTools.FieldRef<InventoryGui, InventoryGrid> ContainerGrid =
            AccessTools.FieldRefAccess<InventoryGui, InventoryGrid>("m_containerGrid");
        internal static readonly AccessTools.FieldRef<InventoryGrid, bool> JumpToNext =
            AccessTools.FieldRefAccess<InventoryGrid, bool>("jumpToNextContainer");
        internal static readonly System.Action<Humanoid, VisEquipment, bool> SetupVisEquipment =
            AccessTools.MethodDelegate<System.Action<Humanoid, VisEquipment, bool>>(
                AccessTools.Method(typeof(Humanoid), "SetupVisEquipment"));
        internal static readonly System.Func<InventoryGrid, int, int, int, InventoryElement> GetElement =
            AccessTools.MethodDelegate<System.Func<InventoryGrid, int, int, int, InventoryElement>>(
                AccessTools.Method(typeof(InventoryGrid), "GetElement"));
        /// <summary>
        /// The explicit parameter types pick the AddItem overload that takes an item, three ints
        /// and a bool.
        /// </summary>
        internal static readonly System.Func<Inventory, ItemDrop.ItemData, int, int, int, bool, bool> AddItemAt =
            AccessTools.MethodDelegate<System.Func<Inventory, ItemDrop.ItemData, int, int, int, bool, bool>>(
                AccessTools.Method(typeof(Inventory), "AddItem",
                    new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) }));
        internal static readonly AccessTools.FieldRef<FejdStartup, GameObject> PreviewInstance =
            AccessTools.FieldRefAccess<FejdStartup, GameObject>("m_playerInstance");
        internal static readonly AccessTools.FieldRef<InventoryGui, int> ActiveGroup =
            AccessTools.FieldRefAccess<InventoryGui, int>("m_activeGroup");
        internal static readonly AccessTools.FieldRef<Character, Quaternion> LookYaw =
            AccessTools.FieldRefAccess<Character, Quaternion>("m_lookYaw");
        internal static readonly System.Func<Bed, long> BedOwner =
            AccessTools.MethodDelegate<System.Func<Bed, long>>(AccessTools.Method(typeof(Bed), "GetOwner"));
        internal static readonly AccessTools.FieldRef<Minimap, List<Minimap.PinData>> Pins =
            AccessTools.FieldRefAccess<Minimap, List<Minimap.PinData>>("m_pins");
        internal static readonly System.Action<InventoryGui, int, bool> SetActiveGroup =
            AccessTools.MethodDelegate<System.Action<InventoryGui, int, bool>>(
                AccessTools.Method(typeof(InventoryGui), "SetActiveGroup",
                    new[] { typeof(int), typeof(bool) }));
    }

    /// Keys in the player's custom data: "<key>" is the item itself, "<key>.hide" says whether
    /// the slot is hidden, a preset is "p<name>" (with ".<slot>" and ".<slot>.hide"), and its flags are
    /// ".name", ".hidebelt", ".ctxhelm" and ".off".
    /// An item with a light on it is never the visual.
    internal static class Vanity
    {
        /// <summary>
        /// Every key begins with this prefix so it cannot collide with other entries in the
        /// player's custom data.
        /// </summary>
        private const string DataPrefix = "taltato.vanity.";
        private const string HideSuffix = ".hide";
        private const string BeltKey = "taltato.vanity.hidebelt";
        private const string CtxKey = "taltato.vanity.ctxhelm";
        private const string ShameKey = "taltato.vanity.shame";
        private const string OffKey = "taltato.vanity.off";
        private const string HomeModeKey = "taltato.vanity.homemode";
        /// <summary>
        /// Index i is the item type shown in Slot i; SlotFor returns that index.
        /// </summary>
        internal static readonly ItemDrop.ItemData.ItemType[] SlotType =
        {
            ItemDrop.ItemData.ItemType.Helmet, ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs, ItemDrop.ItemData.ItemType.Shoulder,
            ItemDrop.ItemData.ItemType.Trinket,
        };
        /// <summary>
        /// Must equal both SlotType.Length and the number of Slot members, because the preset loops
        /// run from 0 to Count and cast the index to Slot.
        /// </summary>
        internal const int Count = 5;
        internal static bool Applying;      // a humanoid's rigging is being rebuilt right now
        internal static Player Target;      // ...and it is this one

        /// True for the character preview on the start screen.
        internal static bool IsPreview(Humanoid h)
        {
            // Returns false when no start screen exists, and otherwise compares GameObjects with
            // the preview instance.
            var fs = FejdStartup.instance;
            if (!fs || !h) return false;
            var preview = R.PreviewInstance(fs);
            return preview && preview == h.gameObject;
        }
        /// <summary>
        /// While the start-screen preview is being rebuilt, this reads that player's data instead
        /// of the local player's. It is null when neither player exists, and every caller then
        /// returns without changing anything.
        /// </summary>
        private static Dictionary<string, string> Data
        {
            get
            {
                var p = Applying && Target ? Target : Player.m_localPlayer;
                return p ? p.m_customData : null;
            }
        }

        /// <summary>
        /// For example, Key(0) is "taltato.vanity.Helmet".
        /// </summary>
        private static string Key(int slot) => DataPrefix + ((Slot)slot).ToString();
        /// <summary>
        /// Returns the slot index for an armor type, or -1 for null or any other type, such as a
        /// weapon.
        /// </summary>
        internal static int SlotFor(ItemDrop.ItemData item)
        {
            if (item == null) return -1;
            for (int i = 0; i < SlotType.Length; i++)
                if (item.m_shared.m_itemType == SlotType[i]) return i;
            return -1;
        }
        /// The stored item, or false when there is none or its prefab is gone (a mod that was removed).
        internal static bool TryGetItem(int slot, out string prefab, out int variant)
        {
            // The out values are reset first, so every false return leaves prefab null and variant
            // 0.
            prefab = null; variant = 0;
            var d = Data;
            if (d == null || !d.TryGetValue(Key(slot), out var v) || string.IsNullOrEmpty(v)) return false;
            // A stored value looks like "prefab|variant". A value without a '|' keeps variant 0,
            // and TryParse also gives 0 for text that is not a number.
            var p = v.Split('|');
            // When no ObjectDB.instance exists, the name is accepted without this check.
            if (ObjectDB.instance && !ObjectDB.instance.GetItemPrefab(p[0])) return false;
            // An item for which Lights.Has is true is treated as if nothing were stored.
            if (Lights.Has(p[0])) return false;
            prefab = p[0];
            if (p.Length > 1) int.TryParse(p[1], out variant);
            return true;
        }
        /// <summary>
        /// Only the value "1" counts. A missing key or null Data reads as not hidden.
        /// </summary>
        internal static bool IsHidden(int slot)
            => (Data?.TryGetValue(Key(slot) + HideSuffix, out var v) ?? false) && v == "1";
        internal static bool Shamed
        {
            get => (Data?.TryGetValue(ShameKey, out var v) ?? false) && v == "1";
            // Does nothing when the value is unchanged, which avoids a needless Refresh.
            set { var d = Data; if (d == null || value == Shamed) return; if (value) d[ShameKey] = "1"; else d.Remove(ShameKey); Refresh(); }
        }
        /// <summary>
        /// On false, the caller keeps the worn item's hash. On true, it writes hash over it, and
        /// hash stays 0 when the slot is hidden.
        /// </summary>
        internal static bool TryGetVisual(Slot slot, out int hash, out int variant)
        {
            hash = 0; variant = 0;
            if (Suppressed) return false;
            if (IsHidden((int)slot)) return true; // show the dummy, not whatever is worn underneath
            if (!TryGetItem((int)slot, out var prefab, out variant)) return false;
            hash = prefab.GetStableHashCode(); // what the game's own code would send
            return true;
        }

        /// Same answer with the item's prefab name instead: the trinket is set by name.
        internal static bool TryGetVisualName(Slot slot, out string name)
        {
            // A hidden trinket returns true with an empty name, so the worn trinket is replaced by
            // "".
            name = "";
            if (Suppressed) return false;
            if (IsHidden((int)slot)) return true;
            if (!TryGetItem((int)slot, out var prefab, out _)) return false;
            name = prefab;
            return true;
        }

        internal static bool BeltHidden
        {
            get => (Data?.TryGetValue(BeltKey, out var v) ?? false) && v == "1";
            // Unlike Shamed, this always refreshes, and it also clears Off so that changing a flag
            // turns the outfit back on.
            set { var d = Data; if (d == null) return; if (value) d[BeltKey] = "1"; else d.Remove(BeltKey); d.Remove(OffKey); Refresh(); }
        }
        /// The helmet is not drawn while sheltered.
        internal static bool ContextualHelm
        {
            get => (Data?.TryGetValue(CtxKey, out var v) ?? false) && v == "1";
            set { var d = Data; if (d == null) return; if (value) d[CtxKey] = "1"; else d.Remove(CtxKey); d.Remove(OffKey); Refresh(); }
        }
        /// A weapon, shield or tool on the back or hip: only while the Home outfit is on and the option is set.
        internal static bool HideBack(int hash) => Applying && hash != 0 && !Suppressed && HomeMode && Plugin.HomeHideWeapons.Value;

        /// <summary>
        /// Applies only while the local player is being rebuilt, because Target is null outside a
        /// rebuild. It is ignored while Outfit.Active is set.
        /// </summary>
        internal static bool HelmetContextHidden =>
            Target == Player.m_localPlayer && Target && !Outfit.Active && !Suppressed && ContextualHelm && Headgear.Sheltered;
        /// Cached: iterating every prefab on every Refresh is too slow, and it never changes during a game.
        private static int s_beltHash;
        /// <summary>
        /// 0 means the belt has not been found yet, so the search runs again on later calls until
        /// it succeeds. The match is on the item's shared name token, and the result is the stable
        /// hash of the prefab's name.
        /// </summary>
        internal static int BeltHash
        {
            get
            {
                if (s_beltHash != 0 || !ObjectDB.instance) return s_beltHash;
                foreach (var o in ObjectDB.instance.m_items)
                {
                    var id = o ? o.GetComponent<ItemDrop>() : null;
                    if (id && id.m_itemData.m_shared.m_name == "$item_beltstrength")
                    { s_beltHash = o.name.GetStableHashCode(); break; }
                }
                return s_beltHash;
            }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (WalkOfShame and Shamed) or Off,
        /// unless Outfit.Active is set during a rebuild of the local player. For example, with Off
        /// set and Outfit.Active false, the outfit is suppressed; with Outfit.Active true, it shows
        /// anyway.
        /// </summary>
        internal static bool Suppressed =>
            (Plugin.WalkOfShame.Value && Shamed || Off) && !(Outfit.Active && Target == Player.m_localPlayer);
        /// Off without forgetting anything: every item and flag stays.
        internal static bool Off
        {
            get => (Data?.TryGetValue(OffKey, out var v) ?? false) && v == "1";
            // Does nothing when unchanged, so setting the same value twice refreshes only once.
            set { var d = Data; if (d == null || value == Off) return; if (value) d[OffKey] = "1"; else d.Remove(OffKey); Refresh(); }
        }
        /// <summary>
        /// Returns false and changes nothing for non-armor items, for a missing data dictionary or
        /// drop prefab, and for light items. Otherwise it stores "prefabName|variant" for the
        /// item's slot.
        /// </summary>
        internal static bool Register(ItemDrop.ItemData item)
        {
            int slot = SlotFor(item);
            var d = Data;
            if (slot < 0 || d == null || !item.m_dropPrefab) return false;
            if (Lights.Has(item.m_dropPrefab.name)) return false; // never becomes your visual
            d[Key(slot)] = item.m_dropPrefab.name + "|" + item.m_variant;
            // Choosing switches the outfit back on.
            d.Remove(OffKey);
            Refresh();
            return true;
        }
        /// <summary>
        /// Removes only the stored item. The slot's hide flag is kept.
        /// </summary>
        internal static void Clear(int slot)
        {
            var d = Data;
            if (d == null) return;
            d.Remove(Key(slot));
            d.Remove(OffKey);
            Refresh();
        }
        /// <summary>
        /// Like Register and Clear, this clears Off, so editing a slot turns the outfit back on.
        /// </summary>
        internal static void SetHidden(int slot, bool hidden)
        {
            var d = Data;
            if (d == null) return;
            if (hidden) d[Key(slot) + HideSuffix] = "1";
            else d.Remove(Key(slot) + HideSuffix);
            d.Remove(OffKey);
            Refresh();
        }

        // Presets: saved outfits the menu can switch between. They store slots
        // only, never the real gear or the Shame flag, so switching is always
        // pure presentation and can never lose or dupe anything.
        private static string PKey(object id) => DataPrefix + "p" + (id?.ToString() ?? "");
        /// <summary>
        /// For example, PSlot(2, 0) is "taltato.vanity.p2.Helmet".
        /// </summary>
        private static string PSlot(object id, int slot) => PKey(id) + "." + ((Slot)slot).ToString();
        /// <summary>
        /// The preset exists when its bare key is present; CopyCurrentTo writes "1" there.
        /// </summary>
        internal static bool PresetExists(object id) => Data?.ContainsKey(PKey(id)) ?? false;
        internal static string PresetName(object id) =>
            Data != null && Data.TryGetValue(PKey(id) + ".name", out var v) ? v : "";
        /// <summary>
        /// Line breaks in the name become spaces.
        /// </summary>
        internal static void SetPresetName(object id, string name)
        { var d = Data; if (d != null) d[PKey(id) + ".name"] = name.Replace("\n", " "); }
        /// <summary>
        /// Unlike TryGetItem, this does no prefab or light check and returns the raw stored name.
        /// </summary>
        internal static bool TryGetPresetItem(object id, int slot, out string prefab, out int variant)
        {
            prefab = null; variant = 0;
            var d = Data;
            if (d == null || !d.TryGetValue(PSlot(id, slot), out var v) || string.IsNullOrEmpty(v)) return false;
            var p = v.Split('|'); prefab = p[0];
            if (p.Length > 1) int.TryParse(p[1], out variant);
            return true;
        }
        internal static bool PresetHidden(object id, int slot)
            => (Data?.TryGetValue(PSlot(id, slot) + HideSuffix, out var v) ?? false) && v == "1";
        /// <summary>
        /// Compares the raw stored strings slot by slot, treating missing as empty, then the hide
        /// flags, then the belt, helmet and off flags. Because it reads Key directly rather than
        /// TryGetItem, an item whose prefab is gone still has to match.
        /// </summary>
        internal static bool MatchesPreset(object id)
        {
            var d = Data;
            if (d == null || !PresetExists(id)) return false;
            for (int i = 0; i < Count; i++)
            {
                d.TryGetValue(Key(i), out var a); d.TryGetValue(PSlot(id, i), out var b);
                if ((a ?? "") != (b ?? "")) return false;
                if (IsHidden(i) != PresetHidden(id, i)) return false;
            }
            bool belt = d.TryGetValue(PKey(id) + ".hidebelt", out var bv) && bv == "1";
            bool helm = d.TryGetValue(PKey(id) + ".ctxhelm", out var cv) && cv == "1";
            bool off = d.TryGetValue(PKey(id) + ".off", out var ov) && ov == "1";
            return belt == BeltHidden && helm == ContextualHelm && off == Off;
        }
        /// <summary>
        /// Removes every key the preset can have, so deleting a missing preset does nothing.
        /// </summary>
        internal static void DeletePreset(object id)
        {
            var d = Data;
            if (d == null) return;
            d.Remove(PKey(id));
            d.Remove(PKey(id) + ".name");
            d.Remove(PKey(id) + ".hidebelt");
            d.Remove(PKey(id) + ".ctxhelm");
            d.Remove(PKey(id) + ".off");
            for (int i = 0; i < Count; i++) { d.Remove(PSlot(id, i)); d.Remove(PSlot(id, i) + HideSuffix); }
        }
        /// <summary>
        /// Writes only the values that are set and never removes any, so a preset that already
        /// holds data must be deleted first, as SavePreset does. Items that TryGetItem rejects are
        /// not copied, and Off is copied only when withOff is true.
        /// </summary>
        internal static void CopyCurrentTo(object id, bool withOff = false)
        {
            var d = Data;
            if (d == null) return;
            d[PKey(id)] = "1";
            for (int i = 0; i < Count; i++)
            {
                if (TryGetItem(i, out var prefab, out int variant)) d[PSlot(id, i)] = prefab + "|" + variant;
                if (IsHidden(i)) d[PSlot(id, i) + HideSuffix] = "1";
            }
            if (BeltHidden) d[PKey(id) + ".hidebelt"] = "1";
            if (ContextualHelm) d[PKey(id) + ".ctxhelm"] = "1";
            if (withOff && Off) d[PKey(id) + ".off"] = "1";
        }
        internal static void SavePreset(object id, string defaultName)
        {
            var d = Data;
            if (d == null) return;
            // The name is read before DeletePreset removes it. An existing non-empty name is kept;
            // otherwise defaultName is used.
            var name = PresetExists(id) && PresetName(id).Length > 0 ? PresetName(id) : defaultName;
            DeletePreset(id);
            CopyCurrentTo(id);
            d[PKey(id) + ".name"] = name;
        }
        /// <summary>
        /// Overwrites every slot, hide flag and mode flag, removing any the preset lacks, and then
        /// refreshes once. A preset with no ".off" key therefore switches the outfit back on.
        /// </summary>
        internal static void LoadPreset(object id)
        {
            var d = Data;
            if (d == null || !PresetExists(id)) return;
            for (int i = 0; i < Count; i++)
            {
                if (d.TryGetValue(PSlot(id, i), out var v) && !string.IsNullOrEmpty(v)) d[Key(i)] = v;
                else d.Remove(Key(i));
                if (PresetHidden(id, i)) d[Key(i) + HideSuffix] = "1";
                else d.Remove(Key(i) + HideSuffix);
            }
            if (d.TryGetValue(PKey(id) + ".hidebelt", out var belt) && belt == "1") d[BeltKey] = "1";
            else d.Remove(BeltKey);
            if (d.TryGetValue(PKey(id) + ".ctxhelm", out var helm) && helm == "1") d[CtxKey] = "1";
            else d.Remove(CtxKey);
            if (d.TryGetValue(PKey(id) + ".off", out var off) && off == "1") d[OffKey] = "1";
            else d.Remove(OffKey);
            Refresh();
        }

        /// Preset outfit at home, the real gear everywhere else.
        internal static bool HomeMode
        {
            get => (Data?.TryGetValue(HomeModeKey, out var v) ?? false) && v == "1";
            // Does nothing when the value is unchanged.
            set { var d = Data; if (d == null || value == HomeMode) return; if (value) d[HomeModeKey] = "1"; else d.Remove(HomeModeKey); Refresh(); }
        }
        /// <summary>
        /// Re-runs the game's SetupVisEquipment on the local player so the prefixes below apply the
        /// current data again. Exceptions are logged rather than thrown back to the caller, and the
        /// start-screen preview is refreshed by CharacterPreview_Patch instead.
        /// </summary>
        internal static void Refresh()
        {
            var p = Player.m_localPlayer;
            if (!p) return;
            try
            {
                var vis = R.VisEq(p);
                if (vis) R.SetupVisEquipment(p, vis, false);
            }
            catch (System.Exception e) { Debug.LogWarning("[LorveLix] Refresh: " + e); }
        }
    }

    [HarmonyPatch(typeof(Humanoid), "SetupVisEquipment")]
    static class SetupVisEquipment_Patch
    {
        /// <summary>
        /// Applying is true only for the local player or the preview, so other characters pass
        /// through the slot prefixes unchanged.
        /// </summary>
        static void Prefix(Humanoid __instance)
        {
            // The start screen rigs its preview with this same code: it gets its own saved outfit.
            bool us = (Player.m_localPlayer && __instance == Player.m_localPlayer) || Vanity.IsPreview(__instance);
            Vanity.Applying = us;
            Vanity.Target = us ? __instance as Player : null;
        }
        /// <summary>
        /// A Harmony finalizer runs even when the original method throws, so Applying and Target
        /// never stay set after a rebuild.
        /// </summary>
        static void Finalizer() { Vanity.Applying = false; Vanity.Target = null; }
    }

    /// Refresh after the preview is set up, so the character screen shows the chosen outfit right away.
    [HarmonyPatch(typeof(FejdStartup), "SetupCharacterPreview")]
    static class CharacterPreview_Patch
    {
        /// <summary>
        /// Runs setup again on the preview player, whose Target makes Data read the preview's own
        /// saved outfit.
        /// </summary>
        static void Postfix(FejdStartup __instance)
        {
            try
            {
                var go = R.PreviewInstance(__instance);
                var p = go ? go.GetComponent<Player>() : null;
                var vis = p ? R.VisEq(p) : null;
                if (vis) R.SetupVisEquipment(p, vis, false);
            }
            catch (System.Exception e) { Debug.LogWarning("[LorveLix] Preview: " + e); }
        }
    }

    [HarmonyPatch(typeof(VisEquipment), "SetHelmetItem")]
    static class SetHelmet_Patch
    {
        /// <summary>
        /// __0 is the helmet hash. A light item being worn keeps its hash. The shelter check runs
        /// after the outfit swap, so it wins: with a helmet chosen and the player sheltered, the
        /// final hash is 0.
        /// </summary>
        static void Prefix(ref int __0)
        {
            if (Vanity.Applying && !Lights.Has(__0))
            { if (Vanity.TryGetVisual(Slot.Helmet, out int h, out _)) __0 = h; if (Vanity.HelmetContextHidden) __0 = 0; }
        }
    }
    [HarmonyPatch(typeof(VisEquipment), "SetChestItem")]
    static class SetChest_Patch
    { static void Prefix(ref int __0) { if (Vanity.Applying && !Lights.Has(__0) && Vanity.TryGetVisual(Slot.Chest, out int h, out _)) __0 = h; } }

    [HarmonyPatch(typeof(VisEquipment), "SetLegItem")]
    static class SetLeg_Patch
    { static void Prefix(ref int __0) { if (Vanity.Applying && !Lights.Has(__0) && Vanity.TryGetVisual(Slot.Legs, out int h, out _)) __0 = h; } }

    [HarmonyPatch(typeof(VisEquipment), "SetShoulderItem")]
    static class SetShoulder_Patch
    {
        /// <summary>
        /// The shoulder also carries a variant, __1, which is replaced together with the hash.
        /// </summary>
        static void Prefix(ref int __0, ref int __1)
        { if (Vanity.Applying && !Lights.Has(__0) && Vanity.TryGetVisual(Slot.Shoulder, out int h, out int v)) { __0 = h; __1 = v; } }
    }

    /// Hides the strength belt while the belt flag is set.
    [HarmonyPatch(typeof(VisEquipment), "SetUtilityItem")]
    static class SetUtility_Patch
    {
        /// <summary>
        /// The __0 != 0 check keeps an empty slot from matching while BeltHash is still 0 because
        /// the belt was not found.
        /// </summary>
        static void Prefix(ref int __0)
        {
            if (Vanity.Applying && __0 != 0 && !Vanity.Suppressed && Vanity.BeltHidden && __0 == Vanity.BeltHash)
                __0 = 0;
        }
    }

    /// Holstered items are not shown while the Home outfit hides weapons.
    [HarmonyPatch(typeof(VisEquipment), "SetLeftBackItem")]
    static class SetLeftBack_Patch
    {
        /// <summary>
        /// All three arguments are zeroed together when the item is hidden.
        /// </summary>
        static void Prefix(ref int __0, ref int __1, ref int __2)
        { if (Vanity.HideBack(__0)) { __0 = 0; __1 = 0; __2 = 0; } }
    }

    [HarmonyPatch(typeof(VisEquipment), "SetRightBackItem")]
    static class SetRightBack_Patch
    { static void Prefix(ref int __0, ref int __1) { if (Vanity.HideBack(__0)) { __0 = 0; __1 = 0; } } }

    /// <summary>
    /// The trinket is passed as a prefab name rather than a hash, so Lights.Has and the visual
    /// lookup use the name overload.
    /// </summary>
    [HarmonyPatch(typeof(VisEquipment), "SetTrinketItem")]
    static class SetTrinket_Patch
    { static void Prefix(ref string __0) { if (Vanity.Applying && !Lights.Has(__0) && Vanity.TryGetVisualName(Slot.Trinket, out var n)) __0 = n; } }

    /// <summary>
    /// Only the local player, and only while WalkOfShame is on. The Shamed setter refreshes the
    /// rigging at once.
    /// </summary>
    [HarmonyPatch(typeof(Player), "OnDeath")]
    static class OnDeath_Patch
    { static void Prefix(Player __instance) { if (__instance == Player.m_localPlayer && Plugin.WalkOfShame.Value) Vanity.Shamed = true; } }

    /// Equipping an armor piece clears the shame.
    [HarmonyPatch(typeof(Humanoid), "EquipItem")]
    static class EquipItem_Patch
    {
        /// <summary>
        /// Only a successful equip by the local player counts. Any armor slot type clears the
        /// shame, and the setter refreshes.
        /// </summary>
        static void Postfix(Humanoid __instance, ItemDrop.ItemData __0, bool __result)
        {
            if (!__result || __instance != Player.m_localPlayer) return;
            if (Vanity.SlotFor(__0) >= 0 && Vanity.Shamed) Vanity.Shamed = false;
        }
    }

    /// <summary>
    /// While Outfit.Active is set, both TakeInput checks report that input may not be taken.
    /// </summary>
    [HarmonyPatch(typeof(PlayerController), "TakeInput")]
    static class ControllerTakeInput_Patch
    { static void Postfix(ref bool __result) { if (Outfit.Active) __result = false; } }
    [HarmonyPatch(typeof(Player), "TakeInput")]
    static class PlayerTakeInput_Patch
    { static void Postfix(ref bool __result) { if (Outfit.Active) __result = false; } }

    [HarmonyPatch(typeof(Player), "OnSpawned")]
    static class OnSpawned_Patch
    {
        /// <summary>
        /// Refreshes once the local player spawns so the stored outfit is applied. LogAll always
        /// runs, while the holstered-light scan runs only when its debug option is on.
        /// </summary>
        static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;
            Lights.LogAll();
            if (Plugin.LogHolsteredLights.Value && Plugin.Instance) Plugin.Instance.StartCoroutine(Lights.ScanBack());
            Vanity.Refresh();
        }
    }
}
