/*
 * Three updaters, each expected to be called repeatedly. Headgear turns player.InShelter readings
 * into a debounced Sheltered flag and asks Vanity to refresh when ContextualHelm is on. Home
 * decides whether the player is at home, from the LocationIntro plugin's State.InHome getter when
 * that plugin is installed and otherwise from a bed the player owns. After HomeDelay it loads the
 * "home" preset over a stashed copy of the current look and restores that copy on leaving. Hotkey
 * steps through the filled presets, then real gear, then back. It calls Home.CancelAuto, so a
 * manual choice cancels the automatic swap for the rest of that visit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace TALTATO.VanityOutfit
{
    /// <summary>Tracks whether the player stays sheltered, with a short settle delay.</summary>
    internal static class Headgear
    {
        /// <summary>
        /// Seconds a new raw reading must hold before Sheltered follows it.
        /// </summary>
        private const float Delay = 0.75f;

        internal static bool Sheltered;
        private static bool s_raw;
        private static float s_since;
        private static float s_next;

        internal static void Update()
        {
            Player player = Player.m_localPlayer;
            // Both flags are cleared while there is no local player, so the next player starts
            // unsheltered.
            if (!player) { Sheltered = s_raw = false; return; }
            if (Time.time < s_next) return;
            // Shelter is sampled at most every 0.25 seconds.
            s_next = Time.time + 0.25f;

            bool inside = player.InShelter();
            // Going inside at a reading of 10.0 gives gaps of 0.25 and 0.5 at the next two
            // readings, and Sheltered flips at 10.75, where 0.75 is no longer below Delay; a
            // change back before then restarts the timer.
            if (inside != s_raw) { s_raw = inside; s_since = Time.time; }
            if (inside == Sheltered || Time.time - s_since < Delay) return;

            Sheltered = inside;
            if (Vanity.ContextualHelm) Vanity.Refresh();
        }
    }

    /// <summary>Automatic home preset: own bed area, a resting status, or LocationIntro's zone.</summary>
    internal static class Home
    {
        internal const string HomeId = "home";
        /// <summary>
        /// Preset name that holds the look worn before the home preset was loaded.
        /// </summary>
        private const string Stash = "stash";
        /// <summary>
        /// Reused buffer for the radius query, so no new list is made on each check.
        /// </summary>
        private static readonly List<Piece> s_pieces = new List<Piece>();

        private static float s_since;
        private static bool s_lastState;
        private static float s_nextCheck;
        private static bool s_skipVisit;
        private static bool s_hasArea;
        private static Vector3 s_center;

        private static bool s_locResolved;
        private static Func<bool> s_locInHome;

        /// <summary>
        /// Resolves once, because the flag is set before the lookup; if the plugin or its getter is
        /// missing, or binding throws, the delegate stays null and bed-based detection is used for
        /// the session.
        /// </summary>
        private static bool HasLocationIntro()
        {
            if (!s_locResolved)
            {
                s_locResolved = true;
                try
                {
                    if (Chainloader.PluginInfos.ContainsKey("taltato.locationintro"))
                    {
                        Type t = AccessTools.TypeByName("TALTATO.LocationIntro.State");
                        MethodInfo getter = t != null ? AccessTools.PropertyGetter(t, "InHome") : null;
                        if (getter != null) s_locInHome = AccessTools.MethodDelegate<Func<bool>>(getter);
                    }
                }
                catch (Exception e) { Debug.LogWarning("[LorveLix] LocationIntro: " + e); }
            }
            return s_locInHome != null;
        }

        private static bool LocationIntroInHome()
        {
            // A throwing delegate is dropped, so later checks fall back to bed-based detection.
            try { return s_locInHome(); } catch { s_locInHome = null; return false; }
        }

        private static bool OwnBedNear(Player p)
        {
            long id = p.GetPlayerID();
            s_pieces.Clear();
            Piece.GetAllPiecesInRadius(p.transform.position, Plugin.HomeRadius.Value, s_pieces);
            foreach (Piece piece in s_pieces)
            {
                Bed bed = piece ? piece.GetComponent<Bed>() : null;
                if (bed && R.BedOwner(bed) == id) return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the nearest Icon1 pin within HomeRadius by shrinking r to each closer pin's XZ
        /// distance, and keeps the player's height: with radius 30, pins at 20 and 12 give the one
        /// at 12; if no pin qualifies, the player's own position is used.
        /// </summary>
        private static Vector3 AreaCenter(Player p)
        {
            Vector3 cur = p.transform.position, best = cur;
            float r = Plugin.HomeRadius.Value;
            Minimap map = Minimap.instance;
            List<Minimap.PinData> pins = map ? R.Pins(map) : null;
            if (pins != null)
            {
                foreach (Minimap.PinData pin in pins)
                {
                    if (pin == null || pin.m_type != Minimap.PinType.Icon1) continue;
                    float d = Utils.DistanceXZ(pin.m_pos, cur);
                    if (d <= r) { r = d; best = new Vector3(pin.m_pos.x, cur.y, pin.m_pos.z); }
                }
            }
            return best;
        }

        private static bool IsResting(Player p)
        {
            SEMan sem = p.GetSEMan();
            return sem != null && sem.HaveStatusEffect(SEMan.s_statusEffectResting);
        }

        /// <summary>
        /// With LocationIntro, the player must be in its home zone, and an own bed nearby is needed
        /// only to enter, not to stay. Otherwise a centre is fixed once, when the player rests or
        /// home mode is on and an own bed is near, and later checks only measure distance from it.
        /// </summary>
        private static bool Inside(Player p)
        {
            if (HasLocationIntro())
            {
                if (!LocationIntroInHome()) return false;
                return s_lastState || OwnBedNear(p);
            }

            if (!s_hasArea)
            {
                if ((!IsResting(p) && !Vanity.HomeMode) || !OwnBedNear(p)) return false;
                s_center = AreaCenter(p);
                s_hasArea = true;
            }
            return Vector3.Distance(p.transform.position, s_center) <= Plugin.HomeRadius.Value;
        }

        internal static void Update()
        {
            Player player = Player.m_localPlayer;
            // Nothing is checked while home switching is disabled or Outfit.Active is set, and the
            // timers and state stay frozen.
            if (!player || player.IsDead() || !Plugin.HomeOutfit.Value || Outfit.Active) return;
            if (Time.time < s_nextCheck) return;
            s_nextCheck = Time.time + 0.25f;

            bool inside = Inside(player);
            if (inside != s_lastState) { s_lastState = inside; s_since = Time.time; }
            // A change must hold for HomeDelay seconds before anything is swapped.
            if (Time.time - s_since < Plugin.HomeDelay.Value) return;
            // After leaving, the skip flag and the fixed centre are cleared, so the next visit
            // starts fresh.
            if (!inside) { s_skipVisit = false; s_hasArea = false; }

            if (inside)
            {
                // Nothing is done if this visit was cancelled, home mode is already on, the home
                // preset is missing, or the current look already matches it.
                if (s_skipVisit || Vanity.HomeMode || !Vanity.PresetExists(HomeId) ||
                    Vanity.MatchesPreset(HomeId)) return;
                // Any older stash is deleted before the current look is copied into it.
                Vanity.DeletePreset(Stash);
                Vanity.CopyCurrentTo(Stash, true);
                Vanity.LoadPreset(HomeId);
                Vanity.HomeMode = true;
            }
            else if (Vanity.HomeMode)
            {
                if (Vanity.PresetExists(Stash)) Vanity.LoadPreset(Stash);
                Vanity.DeletePreset(Stash);
                Vanity.HomeMode = false;
            }
        }

        /// <summary>
        /// Marks the current visit as skipped and leaves home mode without loading the stash, so
        /// the look the player just chose stays.
        /// </summary>
        internal static void CancelAuto()
        {
            if (s_lastState) s_skipVisit = true;
            if (!Vanity.HomeMode) return;
            Vanity.DeletePreset(Stash);
            Vanity.HomeMode = false;
        }
    }

    /// <summary>Hotkey cycle through the saved presets, then real gear, then back.</summary>
    internal static class Hotkey
    {
        internal static void Update()
        {
            if (!Plugin.CycleKey.Value.IsDown()) return;
            Player player = Player.m_localPlayer;
            if (!player || player.IsDead() || Outfit.Active) return;
            // The key is ignored while chat has focus or the console, a text input or the menu is
            // open.
            if ((Chat.instance && Chat.instance.HasFocus()) || Console.IsVisible() ||
                TextInput.IsVisible() || Menu.IsVisible()) return;
            Cycle();
        }

        private static void Cycle()
        {
            List<int> filled = new List<int>();
            // Only indices below Presets.HomeIndex count, so the home slot is never part of the
            // cycle.
            for (int i = 0; i < Presets.HomeIndex; ++i)
            {
                if (Vanity.PresetExists(i)) filled.Add(i);
            }

            // Real gear restarts at the first filled preset. Otherwise the step goes past the
            // preset the look matches, and no match gives FindIndex -1 and so index 0. With filled
            // [0,2,5] and a look matching 2, preset 5 loads; after 5, real gear follows.
            int next = 0;
            if (!Vanity.Off)
            {
                int current = filled.FindIndex(i => Vanity.MatchesPreset(i));
                next = current + 1;
            }

            Home.CancelAuto();

            string name;
            if (next < filled.Count)
            {
                int index = filled[next];
                Vanity.LoadPreset(index);
                name = Vanity.PresetName(index);
                // An unnamed preset is shown by its number counted from 1.
                if (string.IsNullOrEmpty(name)) name = Loc.Get("preset", (index + 1).ToString());
            }
            else if (!Vanity.Off)
            {
                Vanity.Off = true;
                name = Loc.Get("real_gear");
            }
            else
            {
                Vanity.Off = false;
                name = Loc.Get("title");
            }

            if (MessageHud.instance) MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, name);
        }
    }
}
