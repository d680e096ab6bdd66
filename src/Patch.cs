using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;


namespace TALTATO.VanityOutfit {
//---------------------------------------------------------- the panel itself

// While the outfit panel is open it draws its own grids, so vanilla
// InventoryGui.UpdateContainer is skipped.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
internal static class UpdateContainer_Patch {
  static bool Prefix(InventoryGui __instance, Player __0) {
    // Returning true lets vanilla run normally whenever the panel is closed; every other path
    // below returns false so vanilla never redraws over the panel.
    if (!Outfit.Active) return true;
    try { Outfit.UpdatePanel(__instance, __0); }
    catch (Exception e) {
      Debug.LogWarning("[LorveLix] UpdatePanel: " + e);
      // A failing panel update closes the panel, so the next frame falls back to vanilla instead
      // of logging the same exception every frame.
      Outfit.Close();
    }
    return false;
  }
}

// Vanilla gamepad handling is skipped while the panel is open; the tab
// buttons cycle through the panel's grids instead.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateGamepad))]
internal static class UpdateGamepad_Patch {
  static bool Prefix(InventoryGui __instance) {
    if (!Outfit.Active) return true;
    // With the inventory group inactive, touch input or a text prompt up, tab presses are
    // swallowed rather than cycling grids.
    if (!__instance.m_inventoryGroup.IsActive || ZInput.IsTouchActive() ||
        TextInput.IsVisible())
      return false;
    if (ZInput.GetButtonDown("JoyTabLeft")) Outfit.CycleGroups(__instance, -1);
    else if (ZInput.GetButtonDown("JoyTabRight")) Outfit.CycleGroups(__instance, 1);
    return false;
  }
}

// InventoryGui.Update is skipped while a text prompt is open over the panel.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
internal static class InventoryGuiUpdate_Patch {
  /// <summary>
  /// Runs vanilla unless both the panel and a text prompt are open, so typing a preset name does
  /// not also drive inventory input.
  /// </summary>
  static bool Prefix() => !Outfit.Active || !TextInput.IsVisible();
}

// Hides the crosshair and the hover texts while the panel is open, and
// turns the crosshair back on once it is closed.
[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateCrosshair))]
internal static class Crosshair_Patch {
  /// <summary>
  /// Records that the crosshair was turned off, so it is re-enabled exactly once after the panel
  /// closes rather than on every frame.
  /// </summary>
  static bool s_hidden;

  static bool Prefix(Hud __instance) {
    if (!Outfit.Active) {
      if (s_hidden) {
        s_hidden = false;
        if (__instance.m_crosshair)
          __instance.m_crosshair.enabled = true;
      }

      // The bow crosshair and author window are not restored here; vanilla's own update sets them
      // again.
      return true;
    }

    s_hidden = true;
    if (__instance.m_crosshair) __instance.m_crosshair.enabled = false;
    if (__instance.m_crosshairBow) __instance.m_crosshairBow.enabled = false;
    if (__instance.m_hoverName) __instance.m_hoverName.text = "";
    if (__instance.m_hoveredPieceAuthorWindow)
      __instance.m_hoveredPieceAuthorWindow.SetActive(false);
    return false;
  }
}

// A container counts as open while the panel is active.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.IsContainerOpen))]
internal static class IsContainerOpen_Patch {
  static void Postfix(ref bool __result) {
    // Only forces true; with the panel closed the vanilla result passes through unchanged.
    if (Outfit.Active)
      __result = true;
  }
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
internal static class Hide_Patch {
  /// <summary>
  /// Closing the inventory always closes the panel too, so no outfit state outlives the inventory
  /// screen.
  /// </summary>
  static void Postfix() => Outfit.Close();
}

//---------------------------------------------------------- drag & drop

// Clicks are passed to Outfit.OnClick while the panel is open; vanilla only
// runs when it didn't handle them.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
internal static class OnSelectedItem_Patch {
  /// <summary>
  /// Runs ahead of other mods' prefixes so the panel sees the click first and can stop it from
  /// reaching them.
  /// </summary>
  [HarmonyPriority(Priority.First)]
  static bool Prefix(InventoryGui __instance, InventoryGrid grid,
      ItemDrop.ItemData item) {
    if (!Outfit.Active) return true;
    // A live drag object means an item is held; OnClick gets this so it can tell a drop from a
    // plain pick.
    bool drag = R.DragGo(__instance);
    return !Outfit.OnClick(__instance, grid, item, drag);
  }
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnRightClickItem))]
internal static class OnRightClickItem_Patch {
  [HarmonyPriority(Priority.First)]
  static bool Prefix(InventoryGui __instance, InventoryGrid grid,
      ItemDrop.ItemData item) {
    if (!Outfit.Active) return true;
    // Same handling as left click: a right click the panel consumes never reaches vanilla.
    bool drag = R.DragGo(__instance);
    return !Outfit.OnClick(__instance, grid, item, drag);
  }
}

//---------------------------------------------------------- camera pull-in

// While the panel is open the camera looks at the player from Outfit.CamDir,
// at a distance derived from the field of view, pulled in by obstacles and
// blended smoothly toward that pose.
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.LateUpdate))]
internal static class Camera_Patch {
  static bool s_blending;
  static Vector3 s_pos;
  static Quaternion s_rot;
  static Camera s_cam;

  static void Postfix(GameCamera __instance) {
    Player player = Player.m_localPlayer;
    if (!Outfit.Active || !player) {
      // Clearing the flag makes the next opening capture a fresh starting pose instead of blending
      // from a stale one.
      s_blending = false;
      return;
    }

    Transform t = __instance.transform;

    // postfix runs after the game's own write, so this keeps the camera's
    // current position/rotation as the starting pose for the blend below.
    if (!s_blending) {
      s_pos = t.position;
      s_rot = t.rotation;
      s_blending = true;
    }

    if (!s_cam) s_cam = t.GetComponentInChildren<Camera>();
    // Without a child Camera, 65 degrees stands in for the field of view.
    float fov = s_cam ? s_cam.fieldOfView : 65f;

    // distance from the vertical FOV scaled by CamFraming, then shortened by
    // a raycast against the game's camera block mask.
    float dist = 1f * Mathf.Max(0.5f, Plugin.CamFraming.Value)
      / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);

    Vector3 target = player.transform.position + Vector3.up * Plugin.CamHeight.Value;
    if (Physics.Raycast(target, Outfit.CamDir, out RaycastHit hit, dist,
        __instance.m_blockCameraMask))
      dist = Mathf.Max(0.8f, hit.distance - 0.25f);

    Vector3 wantPos = target + Outfit.CamDir * dist;
    Quaternion wantRot = Quaternion.LookRotation(target - wantPos, Vector3.up);

    // frame-rate independent exponential smoothing on unscaledDeltaTime.
    float k = 1f - Mathf.Exp(-8f * Time.unscaledDeltaTime);
    s_pos = Vector3.Lerp(s_pos, wantPos, k);
    s_rot = Quaternion.Slerp(s_rot, wantRot, k);
    t.SetPositionAndRotation(s_pos, s_rot);
  }
}

}
