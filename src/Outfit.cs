/*
 * Runs the vanity outfit menu opened at a barber, on top of the game's inventory screen. Open
 * saves the player's facing, turns them toward the camera, rebuilds a one-row temporary inventory
 * from Vanity and shows it in the container grid; Setup then tints the panels, fades out crafting,
 * redirects the grid's down-navigation and registers an extra UI group. The toggle row and the
 * belt and helm panels are built once by CreateRow and reused on later openings. While open,
 * UpdatePanel lays the toggles under the cells, and Update keeps the facing and closes the menu on
 * distance or a hidden GUI. Every change made to the game's UI is recorded in static fields, lists
 * and dictionaries, and Close puts it back through RestoreColors.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valheim.SettingsGui;

namespace TALTATO.VanityOutfit;

// The outfit menu opened at the barber: the five vanity slots shown in the game's container
// grid, a hide toggle under each slot, and belt and helm toggles below the container.
internal static class Outfit
{
  /// <summary>
  /// Set by Open before the GUI is shown and cleared first in Close, so a second Close returns at
  /// once; OnGridDown also ignores input while it is false.
  /// </summary>
  internal static bool Active;
  /// <summary>
  /// Update hides the GUI once this barber is destroyed or the player is farther from it than
  /// CloseDistance.
  /// </summary>
  static Barber s_barber;
  /// <summary>
  /// Rebuilt by Rebuild on each change: Vanity.Count columns by one row, where column i holds slot
  /// i.
  /// </summary>
  static Inventory s_inv;
  /// <summary>
  /// Created once by CreateRow and only deactivated on close, so later openings reuse the same
  /// objects.
  /// </summary>
  static GameObject s_root, s_row;
  /// <summary>
  /// One hide toggle per slot, indexed by grid column. The navigation in CreateRow and the clamp in
  /// OnGridDown use indices up to 4, which matches five slots.
  /// </summary>
  static Toggle[] s_btns;
  static TMP_Text[] s_txt;
  static UIGroupHandler s_group;
  /// <summary>
  /// The grid's down callback and jump flag as they were before Setup, written back by Close.
  /// </summary>
  static Action<Vector2i> s_prevLower;
  static bool s_prevJump;

  /// <summary>
  /// Horizontal unit vector from the player toward the camera at opening; Update re-applies it
  /// every frame.
  /// </summary>
  internal static Vector3 CamDir;
  static Quaternion s_savedYaw;
  /// <summary>
  /// Nothing here resets it, so the layout is logged at most once per run.
  /// </summary>
  static bool s_dumped;
  static float s_openTime;

  /// <summary>
  /// Returns when there is no inventory GUI or the menu is already open. Vanity.Refresh runs before
  /// Rebuild so the grid shows current data. Setup is wrapped so a failure only logs a warning; the
  /// menu then stays Active.
  /// </summary>
  internal static void Open(Barber barber)
  {
    var ig = InventoryGui.instance;
    if (!ig || Active) return;
    s_barber = barber;
    Active = true;
    s_openTime = Time.time;
    FacePlayerToCamera();
    Vanity.Refresh();
    Rebuild();
    ig.Show(null, 1); // open on the player tab, the crafting panel is dimmed in Setup
    try { Setup(ig); }
    catch (Exception e) { Debug.LogWarning("[LorveLix] Setup UI: " + e); }
  }

  internal static void Close()
  {
    if (!Active) return;
    Active = false;
    s_barber = null;
    // Home.CancelAuto is called only when the outfit changed during this session, before Dirty is
    // cleared for the next one.
    if (Dirty) Home.CancelAuto();
    Dirty = false;
    Vanity.Refresh();
    var player = Player.m_localPlayer;
    if (player)
    {
      // Puts back the yaw saved by FacePlayerToCamera, undoing the framing Update held.
      R.LookYaw(player) = s_savedYaw;
      player.FaceLookDirection();
      player.SetLookDir(s_savedYaw * Vector3.forward);
    }
    var ig = InventoryGui.instance;
    if (!ig) return;
    // The facing is restored before this block, so an exception in the UI teardown only logs a
    // warning and still leaves the player turned back.
    try
    {
      var grid = R.ContainerGrid(ig);
      grid.OnMoveToLowerInventoryGrid = s_prevLower;
      R.JumpToNext(grid) = s_prevJump;
      if (s_root) s_root.SetActive(false);
      RestoreColors();
      if (s_group)
      {
        s_group.SetActive(false);
        // Removes only our group and keeps the game's groups in order; Setup appends it again on
        // the next opening.
        ig.m_uiGroups = Array.FindAll(ig.m_uiGroups, g => g != s_group);
      }
      if (ig.m_takeAllButton) ig.m_takeAllButton.gameObject.SetActive(true);
      if (ig.m_stackAllButton) ig.m_stackAllButton.gameObject.SetActive(true);
      // Hides the container panel that UpdatePanel activated.
      ig.m_container.gameObject.SetActive(false);
    }
    catch (Exception e) { Debug.LogWarning("[LorveLix] Close: " + e); }
  }

  /// <summary>
  /// Runs each frame but does nothing while the menu is closed.
  /// </summary>
  internal static void Update()
  {
    if (!Active) return;
    var ig = InventoryGui.instance;
    var player = Player.m_localPlayer;
    if (!ig || !InventoryGui.IsVisible() || !player) { Close(); return; }
    // Hiding the GUI makes the visibility check above close the menu once the GUI no longer
    // reports visible.
    if (!s_barber || Vector3.Distance(player.transform.position, s_barber.transform.position)
        > Plugin.CloseDistance.Value) { ig.Hide(); return; }
    // Hold the captured framing so the player keeps facing the camera.
    var want = Quaternion.LookRotation(CamDir, Vector3.up);
    // The 0.5 degree margin avoids rewriting the yaw every frame, while the look direction is
    // still set each time.
    if (Quaternion.Angle(R.LookYaw(player), want) > 0.5f)
    {
      R.LookYaw(player) = want;
      player.FaceLookDirection();
    }
    player.SetLookDir(CamDir);
    // From a selected toggle, up returns to the item grid on that toggle's column.
    if (s_group && s_group.IsActive && SelectedButton() && !TextInput.IsVisible()
        && (ZInput.GetButtonDown("JoyDPadUp") || ZInput.GetButtonDown("JoyLStickUp")))
    {
      // IndexOf gives -1 when the selection is the belt, helm or a wear button, so Math.Max sends
      // up to column 0; from hide toggle 3 it selects cell (3, 0).
      var col = Math.Max(0, Array.IndexOf(s_btns, SelectedButton()));
      R.ContainerGrid(ig).SetGamepadSelection(new Vector2i(col, 0));
      R.SetActiveGroup(ig, 0, true);
    }

    // Waits until half a second after Open before logging, and only when LogMenuLayout is on.
    if (Plugin.LogMenuLayout.Value && !s_dumped && Time.time - s_openTime > 0.5f)
    {
      s_dumped = true;
      DumpLayout(ig);
    }
  }

  // Everything the menu is made of, with the properties that decide its look (sprite name,
  // material and colours for graphics, alpha for canvas groups).
  static void DumpLayout(InventoryGui ig)
  {
    try
    {
      var sb = new System.Text.StringBuilder("[LorveLix] Outfit menu layout\n");
      // The player panel is walked two levels deep, the container and our own root four.
      DumpNode(ig.m_player, 0, 2, sb);
      DumpNode(ig.m_container, 0, 4, sb);
      if (s_root) DumpNode(s_root.transform, 0, 4, sb);
      Debug.Log(sb.ToString());
    }
    catch (Exception e) { Debug.LogWarning("[LorveLix] LogMenuLayout: " + e); }
  }

  /// <summary>
  /// Each node is indented two spaces per depth. A node at depth max is printed but its children
  /// are not: with max 2, root, children and grandchildren appear. "col" is the graphic's colour,
  /// "cr" the colour on its canvas renderer.
  /// </summary>
  static void DumpNode(Transform t, int depth, int max, System.Text.StringBuilder sb)
  {
    sb.Append(' ', depth * 2).Append(t.name);
    if (!t.gameObject.activeSelf) sb.Append(" (off)");
    if (t is RectTransform rt) sb.Append(" s").Append(rt.rect.size);
    var group = t.GetComponent<CanvasGroup>();
    if (group) sb.Append(" group=").Append(group.alpha);
    var g = t.GetComponent<Graphic>();
    if (g)
    {
      var img = g as Image;
      sb.Append(" [").Append(g.GetType().Name).Append(g.enabled ? "" : " off");
      sb.Append(" sprite=").Append(img && img.sprite ? img.sprite.name : "-");
      sb.Append(" mat=").Append(g.material ? g.material.name : "-");
      sb.Append(" col=").Append(ColorUtility.ToHtmlStringRGBA(g.color));
      sb.Append(" cr=").Append(ColorUtility.ToHtmlStringRGBA(g.canvasRenderer.GetColor()));
      sb.Append(']');
    }
    sb.AppendLine();
    if (depth >= max) return;
    for (int i = 0; i < t.childCount; i++) DumpNode(t.GetChild(i), depth + 1, max, sb);
  }

  // Cycles between the game's own group and the preset wear buttons.
  internal static void CycleGroups(InventoryGui ig, int dir)
  {
    if (!s_group) return;
    int ours = Array.IndexOf(ig.m_uiGroups, s_group);
    // Our group is not registered while the menu is closed, so nothing happens then.
    if (ours < 0) return;
    var es = EventSystem.current;
    const int count = 6; // the game's group and five preset panels
    int current = 0;
    if (R.ActiveGroup(ig) == ours && es && es.currentSelectedGameObject)
    {
      int panel = Presets.PanelOf(es.currentSelectedGameObject);
      // A selection outside any preset panel, such as a hide toggle, counts as position 0.
      current = panel >= 0 ? panel + 1 : 0;
    }
    // Wraps in both directions: from 0 with dir -1, (0 - 1 + 6) % 6 = 5, the last preset panel.
    int next = (current + dir + count) % count;
    // When some other group is active, forward goes to the game's group and backward to the last
    // preset panel.
    if (R.ActiveGroup(ig) != 0 && R.ActiveGroup(ig) != ours) next = dir > 0 ? 0 : count - 1;
    if (next == 0)
    {
      R.SetActiveGroup(ig, 0, true);
      return;
    }
    R.SetActiveGroup(ig, ours, true);
    if (es) es.SetSelectedGameObject(Presets.WearButton(next - 1).gameObject);
  }

  /// <summary>
  /// Saves the current yaw for Close, then turns the player toward the camera on the horizontal
  /// plane.
  /// </summary>
  static void FacePlayerToCamera()
  {
    var player = Player.m_localPlayer;
    if (!player) return;
    s_savedYaw = R.LookYaw(player);
    var dir = GameCamera.instance
      ? GameCamera.instance.transform.position - player.transform.position : Vector3.zero;
    dir.y = 0f;
    // With no camera, or the camera less than 0.1 units away horizontally (squared length under
    // 0.01), the player's backward direction is used.
    if (dir.sqrMagnitude < 0.01f) dir = -player.transform.forward;
    CamDir = dir.normalized;
    R.LookYaw(player) = Quaternion.LookRotation(CamDir, Vector3.up);
    player.FaceLookDirection();
    player.SetLookDir(CamDir);
  }

  /// <summary>
  /// Null when nothing is selected or the selection has no Toggle.
  /// </summary>
  static Toggle SelectedButton()
  {
    var es = EventSystem.current;
    var go = es ? es.currentSelectedGameObject : null;
    return go ? go.GetComponent<Toggle>() : null;
  }

  /// <summary>
  /// Called on every slot change; the old inventory is dropped and rebuilt, sharing the player
  /// inventory's background.
  /// </summary>
  internal static void Rebuild()
  {
    var player = Player.m_localPlayer;
    s_inv = new Inventory("vanity_outfit",
      player ? player.GetInventory().GetBkg() : null, Vanity.Count, 1);
    for (int i = 0; i < Vanity.Count; i++)
    {
      // Empty slots and unknown prefabs are skipped, leaving that cell empty.
      if (!Vanity.TryGetItem(i, out var prefab, out int variant)) continue;
      var go = ObjectDB.instance.GetItemPrefab(prefab);
      var drop = go ? go.GetComponent<ItemDrop>() : null;
      if (!drop) continue;
      // A clone is placed so the prefab's own item data is not modified; it is set to one item at
      // full durability with the stored variant.
      var item = drop.m_itemData.Clone();
      item.m_dropPrefab = go;
      item.m_variant = variant;
      item.m_stack = 1;
      item.m_durability = item.GetMaxDurability();
      R.AddItemAt(s_inv, item, 1, i, 0, true);
    }
  }

  // A temporary tint keeps the original colour and material to restore on close.
  internal static void Tint(Graphic g, Color tint, bool temporary)
  {
    if (!g) return;
    if (temporary)
    {
      if (!s_orig.ContainsKey(g)) s_orig[g] = g.color;
      if (!s_origMat.ContainsKey(g)) s_origMat[g] = g.material;
    }
    var basis = temporary ? s_orig[g] : g.color;
    // The material is cleared so the tinted colour draws plainly; for temporary tints
    // RestoreColors puts it back.
    g.material = null;
    g.color = Mul(basis, tint);
  }

  /// <summary>
  /// Component-wise product, alpha included.
  /// </summary>
  internal static Color Mul(Color a, Color b) => new(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);

  // A backdrop copies its source's colour and material, or gets the panel tint without one.
  internal static void Shade(Image bg, Image src)
  {
    if (!bg) return;
    if (!src)
    {
      bg.color = Color.white;
      Tint(bg, Plugin.PanelTint.Value, false);
      return;
    }
    // Recorded so Setup re-copies the source on each opening, after the source itself has been
    // tinted.
    s_mirror[bg] = src;
    Mirror(bg, src);
  }

  static void Mirror(Image bg, Image src)
  {
    bg.color = src.color;
    bg.material = src.material;
  }

  // The panel's backdrop images: woodpanel sprites, the crafting panel sprite or
  // litpanel materials.
  internal static List<Image> PanelBackgrounds(RectTransform panel)
  {
    var list = new List<Image>();
    if (!panel) return list;
    foreach (var img in panel.GetComponentsInChildren<Image>(true))
    {
      string s = img.sprite ? img.sprite.name : "";
      string m = img.material ? img.material.name : "";
      if (s.StartsWith("woodpanel") || s == "crafting_panel_bkg" || m.StartsWith("litpanel")) list.Add(img);
    }
    return list;
  }

  /// <summary>
  /// Keeps only the first original colour, so RestoreColors undoes repeated calls back to the
  /// pre-menu state.
  /// </summary>
  static void SetColor(Graphic g, Color c)
  {
    if (!g) return;
    if (!s_orig.ContainsKey(g)) s_orig[g] = g.color;
    g.color = c;
  }

  /// <summary>
  /// Undoes each recorded change; destroyed objects are skipped by the Unity null check, and
  /// clearing lets the next opening record fresh originals.
  /// </summary>
  static void RestoreColors()
  {
    foreach (var kv in s_orig) if (kv.Key) kv.Key.color = kv.Value;
    s_orig.Clear();
    foreach (var kv in s_origMat) if (kv.Key) kv.Key.material = kv.Value;
    s_origMat.Clear();
    foreach (var kv in s_origColors) if (kv.Key) kv.Key.colors = kv.Value;
    s_origColors.Clear();
    ShowCrafting(true);
    foreach (var e in s_shifted)
      if (e) ((RectTransform)e.transform).anchoredPosition += new Vector2(0f, GridTopPad);
    s_shifted.Clear();
    foreach (var go in s_hiddenGos) if (go) go.SetActive(true);
    s_hiddenGos.Clear();
    var ig = InventoryGui.instance;
    // The container size is only written back when ResizePanel actually resized it.
    if (s_sized && ig)
    {
      ig.m_container.sizeDelta = s_origSize;
      s_sized = false;
    }
  }

  /// <summary>
  /// The group used to fade out the crafting panel, and whether that panel already had one before
  /// the menu opened.
  /// </summary>
  static CanvasGroup s_craftingGroup;
  static bool s_craftingHadGroup;

  // Fades out and locks the crafting panel while the menu is open, and undoes it afterwards.
  static void ShowCrafting(bool show)
  {
    var ig = InventoryGui.instance;
    if (!ig || !ig.m_crafting) return;
    if (!show)
    {
      s_craftingGroup = ig.m_crafting.GetComponent<CanvasGroup>();
      s_craftingHadGroup = s_craftingGroup;
      if (!s_craftingGroup) s_craftingGroup = ig.m_crafting.gameObject.AddComponent<CanvasGroup>();
      s_craftingGroup.alpha = 0f;
      s_craftingGroup.interactable = false;
      s_craftingGroup.blocksRaycasts = false;
      return;
    }
    // Does nothing when the crafting panel was never faded in this session.
    if (s_craftingGroup)
    {
      if (s_craftingHadGroup)
      {
        s_craftingGroup.alpha = 1f;
        s_craftingGroup.interactable = true;
        s_craftingGroup.blocksRaycasts = true;
      }
      else UnityEngine.Object.Destroy(s_craftingGroup); // added by us
      s_craftingGroup = null;
    }
  }

  static Vector2 s_origSize;
  const float GridTopPad = 8f;

  // The container shrinks to one row of cells, the grid's top padding and the toggle row,
  // when that is smaller than its current height.
  static void ResizePanel(InventoryGui ig)
  {
    var bkg = ig.m_container;
    var grid = R.ContainerGrid(ig);
    var gridRT = (RectTransform)grid.transform;
    s_origSize = bkg.sizeDelta;
    float h = bkg.rect.height, gh = gridRT.rect.height, space = grid.m_elementSpace;
    // Skips an unlaid-out container or a grid no taller than one element space.
    if (h <= 1f || gh <= space) return;
    float cell = h - gh + space;
    float rowH = s_btns != null && s_btns[0]
      ? ((RectTransform)s_btns[0].transform).rect.height + 8f : 34f;
    float needed = cell * (1f + GridTopPad / space) + rowH + 12f + GridTopPad;
    if (needed >= h) return;
    bkg.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, needed);
    s_sized = true;
  }

  /// <summary>
  /// Keeps Setup from shrinking an already shrunk container; RestoreColors clears it.
  /// </summary>
  static bool s_sized;

  // Tints the panels, hooks the container grid's navigation and shows the toggle row.
  static void Setup(InventoryGui ig)
  {
    foreach (var img in PanelBackgrounds(ig.m_player)) Tint(img, Plugin.PanelTint.Value, true);
    foreach (var img in PanelBackgrounds(ig.m_container)) Tint(img, Plugin.PanelTint.Value, true);
    ShowCrafting(false);
    var grid = R.ContainerGrid(ig);
    s_prevLower = grid.OnMoveToLowerInventoryGrid;
    s_prevJump = R.JumpToNext(grid);
    // Down from the grid now goes to OnGridDown; Close puts the saved values back.
    grid.OnMoveToLowerInventoryGrid = OnGridDown;
    R.JumpToNext(grid) = true;
    if (!s_root) CreateRow(ig);
    foreach (var kv in s_mirror) if (kv.Key && kv.Value) Mirror(kv.Key, kv.Value);
    if (!s_sized) ResizePanel(ig);
    s_root.SetActive(true);
    // Drawn after the container's siblings so the toggles stay on top.
    s_root.transform.SetAsLastSibling();
    // The row's navigation group joins the game's groups.
    if (Array.IndexOf(ig.m_uiGroups, s_group) < 0)
    {
      var groups = new List<UIGroupHandler>(ig.m_uiGroups) { s_group };
      ig.m_uiGroups = groups.ToArray();
    }
  }

  /// <summary>
  /// Called once; s_row holds the hide toggles, and s_root also hosts the preset, belt and helm
  /// panels and the navigation group.
  /// </summary>
  static void CreateRow(InventoryGui ig)
  {
    s_root = new GameObject("VanityOutfitUI", typeof(RectTransform));
    s_root.transform.SetParent(ig.m_container.parent, false);
    // Ignoring layout keeps any layout group on the container's parent from moving the row.
    s_root.AddComponent<LayoutElement>().ignoreLayout = true;
    s_row = new GameObject("VanityOutfitRow", typeof(RectTransform));
    s_row.transform.SetParent(s_root.transform, false);
    s_btns = new Toggle[Vanity.Count];
    s_txt = new TMP_Text[Vanity.Count];
    var src = SettingsToggle();
    // Each toggle takes one grid spacing minus 4, at least 40: spacing 70 gives 66.
    float width = Mathf.Max(40f, R.ContainerGrid(ig).m_elementSpace - 4f);
    for (int i = 0; i < Vanity.Count; i++)
    {
      // A copy of i per iteration; the lambdas would otherwise all see the loop's final value.
      int slot = i;
      var toggle = src
        ? BuildToggle(ig, src, width, out s_txt[i])
        : ClonePvpToggle(ig, out s_txt[i]);
      toggle.gameObject.name = "VanityHide" + i;
      // Replacing the event drops listeners carried over from a cloned source.
      toggle.onValueChanged = new Toggle.ToggleEvent();
      toggle.group = null;
      toggle.interactable = true;
      // Set without notifying, so the initial state does not call SetHidden or mark the outfit
      // Dirty.
      toggle.SetIsOnWithoutNotify(Vanity.IsHidden(slot));
      toggle.onValueChanged.AddListener(v =>
      {
        Vanity.SetHidden(slot, v);
        Dirty = true;
      });
      s_btns[i] = toggle;
    }
    Presets.Create(ig, s_root.transform);
    var wear = Presets.WearButton(0);
    CreateBeltPanel(ig, src);
    for (int i = 0; i < Vanity.Count; i++)
    {
      // Left and right along the row; down to the belt toggle for the first two, the helm
      // toggle for the rest, or the first wear button when neither exists.
      var nav = new Navigation { mode = Navigation.Mode.Explicit };
      nav.selectOnLeft = i > 0 ? s_btns[i - 1] : null;
      nav.selectOnRight = i < 4 ? s_btns[i + 1] : null;
      // Slots 0 and 1 go down to the belt toggle; slots 2 to 4 to the helm toggle, falling back to
      // the belt when it is missing.
      Selectable below = i >= 2 ? (s_ctx ? s_ctx : (Selectable)s_belt) : s_belt;
      nav.selectOnDown = below ? below : wear;
      s_btns[i].navigation = nav;
    }
    if (s_belt)
    {
      s_belt.navigation = new Navigation { mode = Navigation.Mode.Explicit,
        selectOnUp = s_btns[0], selectOnRight = s_ctx ? (Selectable)s_ctx : wear };
    }
    if (s_ctx)
    {
      s_ctx.navigation = new Navigation { mode = Navigation.Mode.Explicit,
        selectOnUp = s_btns[4], selectOnLeft = s_belt, selectOnRight = wear };
    }
    Presets.SetupNav(s_btns[0]);
    // Its own navigation group, with the priority of the game's first group.
    s_group = s_root.AddComponent<UIGroupHandler>();
    s_group.m_defaultElement = s_btns[0].gameObject;
    // Falls back to priority 0 when the game has no groups.
    s_group.m_groupPriority = ig.m_uiGroups.Length > 0 ? ig.m_uiGroups[0].m_groupPriority : 0;
    s_group.m_enableWhenActiveAndGamepad = null;
  }

  // A toggle on its own backdrop, copied from the container's Bkg image.
  static RectTransform CreateTogglePanel(InventoryGui ig, Toggle src, string name,
    float width, Func<bool> get, Action<bool> set, out Toggle toggle, out TMP_Text label)
  {
    var go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(s_root.transform, false);
    var rt = (RectTransform)go.transform;
    rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
    var bkg = ig.m_container.Find("Bkg");
    var srcImg = bkg ? bkg.GetComponent<Image>() : null;
    var panelBkg = new GameObject("Bkg", typeof(RectTransform), typeof(Image));
    panelBkg.transform.SetParent(go.transform, false);
    var pr = (RectTransform)panelBkg.transform;
    pr.anchorMin = Vector2.zero;
    pr.anchorMax = Vector2.one;
    var pb = panelBkg.GetComponent<Image>();
    if (srcImg)
    {
      // Half the size difference between Bkg and container, then halved again on each side: Bkg
      // 420 by 320 over 400 by 300 gives over (10, 10) and a backdrop 5 larger on each edge.
      var over = (((RectTransform)bkg).rect.size - ig.m_container.rect.size) * 0.5f;
      pr.offsetMin = -over * 0.5f;
      pr.offsetMax = over * 0.5f;
      pb.sprite = srcImg.sprite;
      pb.type = srcImg.type;
      pb.pixelsPerUnitMultiplier = srcImg.pixelsPerUnitMultiplier;
    }
    else pr.offsetMin = pr.offsetMax = Vector2.zero;
    pb.color = Color.white; // dressed by Shade below
    Shade(pb, srcImg);
    label = null;
    Toggle tog = null;
    if (src) tog = BuildToggle(ig, src, width, out label, go.transform);
    // The pvp clone is the fallback when no settings toggle is available.
    if (!tog)
    {
      tog = ClonePvpToggle(ig, out label);
      tog.transform.SetParent(go.transform, false);
    }
    tog.gameObject.name = name + "Toggle";
    tog.onValueChanged = new Toggle.ToggleEvent();
    tog.group = null;
    tog.interactable = true;
    // The initial state comes from get without notifying; later changes call set and mark the
    // outfit Dirty.
    tog.SetIsOnWithoutNotify(get());
    tog.onValueChanged.AddListener(v =>
    {
      set(v);
      Dirty = true;
    });
    var tr = (RectTransform)tog.transform;
    tr.pivot = tr.anchorMax = tr.anchorMin = new Vector2(0f, 0.5f);
    float th = Mathf.Max(28f, tr.rect.height);
    tr.anchoredPosition = new Vector2(8f, 0f);
    // Padded by 16 each way: width 240 and a 26-high toggle, raised to 28, give a 256 by 44 panel.
    rt.sizeDelta = new Vector2(width + 16f, th + 16f);
    toggle = tog;
    return rt;
  }

  // The belt and contextual helm toggles, each on its own panel below the container.
  const float TogglePanelW = 240f;
  static RectTransform s_beltPanel, s_ctxPanel;
  static Toggle s_belt, s_ctx;
  static TMP_Text s_beltLabel, s_ctxLabel;
  internal static bool Dirty; // the outfit changed while the menu was open

  /// <summary>
  /// Both panels are built with the settings toggle as model, or the pvp clone without one.
  /// </summary>
  static void CreateBeltPanel(InventoryGui ig, Toggle src)
  {
    s_beltPanel = CreateTogglePanel(ig, src, "VanityBeltPanel", TogglePanelW,
      () => Vanity.BeltHidden, v => Vanity.BeltHidden = v, out s_belt, out s_beltLabel);
    s_ctxPanel = CreateTogglePanel(ig, src, "VanityCtxHelmPanel", TogglePanelW,
      () => Vanity.ContextualHelm, v => Vanity.ContextualHelm = v, out s_ctx, out s_ctxLabel);
  }

  /// <summary>
  /// Called each UI update, so the panels follow the container when it moves or resizes.
  /// </summary>
  static void UpdateBeltPanel(InventoryGui ig)
  {
    if (!s_beltPanel) return;
    var corners = new Vector3[4];
    ig.m_container.GetWorldCorners(corners);
    var parent = (RectTransform)s_beltPanel.parent;
    // corners[0] is the container's bottom-left in world space; with the panel's top-left pivot,
    // the panel hangs 6 right of it and 14 below.
    s_beltPanel.localPosition = parent.InverseTransformPoint(corners[0]) + new Vector3(6f, -14f, 0f);
    s_belt.interactable = true;
    s_belt.SetIsOnWithoutNotify(Vanity.BeltHidden);
    if (s_beltLabel) s_beltLabel.text = Loc.Get("hide_belt", Loc.Game("$item_beltstrength"));
    if (!s_ctxPanel) return;
    // The helm panel sits to the right of the belt panel with an 8-unit gap.
    s_ctxPanel.localPosition = s_beltPanel.localPosition + new Vector3(s_beltPanel.rect.width + 8f, 0f, 0f);
    s_ctx.interactable = true;
    s_ctx.SetIsOnWithoutNotify(Vanity.ContextualHelm);
    if (s_ctxLabel) s_ctxLabel.text = Loc.Get("ctx_helm");
  }

  // The run toggle from the game's settings, used as a model when both its graphics are images.
  static Toggle SettingsToggle()
  {
    try
    {
      var menu = Menu.instance;
      var prefab = menu ? menu.m_settingsPrefab : null;
      if (!prefab) return null;
      var gameplay = prefab.GetComponentInChildren<GameplaySettings>(true);
      var runToggle = gameplay
        ? AccessTools.Field(typeof(GameplaySettings), "m_toggleRun").GetValue(gameplay) as Toggle
        : null;
      if (!runToggle) runToggle = prefab.GetComponentInChildren<Toggle>(true);
      return runToggle && runToggle.targetGraphic is Image && runToggle.graphic is Image
        ? runToggle : null;
    }
    catch (Exception e) { Debug.LogWarning("[LorveLix] Settings toggle: " + e); return null; }
  }

  static Toggle BuildToggle(InventoryGui ig, Toggle src, float width, out TMP_Text label,
    Transform parent = null)
  {
    var srcBox = (Image)src.targetGraphic;
    var srcCheck = (Image)src.graphic;
    float box = srcBox.rectTransform.rect.height;
    // The box takes the source's height, 26 when that is below 8, capped at 28: a 40-high source
    // gives 28.
    if (box < 8f) box = 26f;
    box = Mathf.Min(box, 28f);
    var go = new GameObject("VanityHide", typeof(RectTransform), typeof(Image), typeof(Toggle));
    go.transform.SetParent(parent ? parent : s_row.transform, false);
    var rt = (RectTransform)go.transform;
    rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
    rt.sizeDelta = new Vector2(width, box);
    // The root image is transparent but still takes clicks for the whole width, label included.
    go.GetComponent<Image>().color = new Color(0, 0, 0, 0); // invisible button, box drawn below
    var boxGo = new GameObject("Box", typeof(RectTransform), typeof(Image));
    boxGo.transform.SetParent(go.transform, false);
    var bRT = (RectTransform)boxGo.transform;
    bRT.pivot = bRT.anchorMax = bRT.anchorMin = new Vector2(0f, 0.5f);
    bRT.sizeDelta = new Vector2(box, box);
    var boxImg = boxGo.GetComponent<Image>();
    CopyImage(srcBox, boxImg);
    var checkGo = new GameObject("Check", typeof(RectTransform), typeof(Image));
    checkGo.transform.SetParent(boxGo.transform, false);
    var cRT = (RectTransform)checkGo.transform;
    cRT.pivot = cRT.anchorMax = cRT.anchorMin = new Vector2(0.5f, 0.5f);
    float scale = srcBox.rectTransform.rect.height > 1f
      ? srcCheck.rectTransform.rect.height / srcBox.rectTransform.rect.height : 0.7f;
    // The check keeps its ratio to the source box, clamped to 0.3 to 1.2: a 30-high check in a
    // 40-high box gives 0.75, so 21 in a 28 box.
    cRT.sizeDelta = new Vector2(box, box) * Mathf.Clamp(scale, 0.3f, 1.2f);
    var checkImg = checkGo.GetComponent<Image>();
    CopyImage(srcCheck, checkImg);
    var text = UnityEngine.Object.Instantiate(ig.m_containerName.gameObject, go.transform, false);
    StripClone(text);
    var tr = (RectTransform)text.transform;
    tr.anchorMin = new Vector2(0f, 0f);
    tr.anchorMax = new Vector2(1f, 1f);
    tr.pivot = new Vector2(0f, 0.5f);
    // The label fills the rest of the width, starting 4 units right of the box.
    tr.offsetMin = new Vector2(box + 4f, 0f);
    tr.offsetMax = Vector2.zero;
    label = text.GetComponent<TMP_Text>();
    if (label)
    {
      label.enableAutoSizing = true;
      label.fontSizeMax = Mathf.Min(label.fontSize, 18f);
      label.fontSizeMin = 8f;
      label.alignment = TextAlignmentOptions.MidlineLeft;
    }
    var toggle = go.GetComponent<Toggle>();
    toggle.targetGraphic = boxImg;
    toggle.graphic = checkImg;
    toggle.transition = src.transition;
    toggle.colors = src.colors;
    toggle.spriteState = src.spriteState;
    // Multiplies the colour copied from the source box by ButtonTint; not temporary, since this
    // toggle is ours.
    Tint(boxImg, Plugin.ButtonTint.Value, false);
    return toggle;
  }

  static void CopyImage(Image from, Image to)
  {
    to.sprite = from.sprite;
    to.type = from.type;
    to.color = from.color;
    to.material = from.material;
    to.preserveAspect = from.preserveAspect;
    to.pixelsPerUnitMultiplier = from.pixelsPerUnitMultiplier;
  }

  static Toggle ClonePvpToggle(InventoryGui ig, out TMP_Text label)
  {
    // Activated because the source may be inactive; CreateTogglePanel re-parents it out of the row
    // when used there.
    var go = UnityEngine.Object.Instantiate(ig.m_pvp.gameObject, s_row.transform, false);
    go.SetActive(true);
    StripClone(go);
    var rt = (RectTransform)go.transform;
    rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
    label = go.GetComponentInChildren<TMP_Text>(true);
    if (label)
    {
      label.enableAutoSizing = true;
      label.fontSizeMax = label.fontSize;
      label.fontSizeMin = 8f;
    }
    return go.GetComponent<Toggle>();
  }

  // Removes gamepad hints and Localize components from a clone, so its label stays ours.
  internal static void StripClone(GameObject go)
  {
    foreach (var pad in go.GetComponentsInChildren<UIGamePad>(true))
    {
      if (pad.m_hint) UnityEngine.Object.Destroy(pad.m_hint);
      UnityEngine.Object.Destroy(pad);
    }
    foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
      if (mb && mb.GetType().Name == "Localize") UnityEngine.Object.Destroy(mb);
  }

  // Down from the item grid selects the hide toggle under the same column.
  static void OnGridDown(Vector2i pos)
  {
    var ig = InventoryGui.instance;
    if (!Active || !ig || !s_group) return;
    int x = Mathf.Clamp(pos.x, 0, 4);
    R.SetActiveGroup(ig, Array.IndexOf(ig.m_uiGroups, s_group), true);
    var es = EventSystem.current;
    if (es) es.SetSelectedGameObject(s_btns[x].gameObject);
  }

  /// <summary>
  /// Lays out the menu on the container panel each time it is called.
  /// </summary>
  internal static void UpdatePanel(InventoryGui ig, Player player)
  {
    var grid = R.ContainerGrid(ig);
    ig.m_container.gameObject.SetActive(true);
    grid.UpdateInventory(s_inv, player, null);
    for (int x = 0; x < Vanity.Count; x++)
    {
      var el = R.GetElement(grid, x, 0, Vanity.Count);
      // HashSet.Add returns false for a cell already moved, so each cell shifts down once however
      // often this runs.
      if (el && s_shifted.Add(el))
        ((RectTransform)el.transform).anchoredPosition += new Vector2(0f, -GridTopPad); // all five, filled or not
    }
    ig.m_containerName.text = Loc.Get("title");
    if (ig.m_containerWeight) ig.m_containerWeight.text = "";
    // Take all / stack act on a container which does not exist here, hide them.
    if (ig.m_takeAllButton) ig.m_takeAllButton.gameObject.SetActive(false);
    if (ig.m_stackAllButton) ig.m_stackAllButton.gameObject.SetActive(false);
    // Any other active button in the container panel is hidden until the menu closes.
    foreach (Transform t in ig.m_container)
    {
      if (!t.gameObject.activeSelf || !t.GetComponent<Button>()) continue;
      if (ig.m_takeAllButton && t == ig.m_takeAllButton.transform) continue;
      if (ig.m_stackAllButton && t == ig.m_stackAllButton.transform) continue;
      t.gameObject.SetActive(false);
      if (!s_hiddenGos.Contains(t.gameObject)) s_hiddenGos.Add(t.gameObject);
    }
    // Cells holding an item or a hidden slot get the filled colour, the rest the empty one.
    for (int x = 0; x < Vanity.Count; x++)
    {
      var el = R.GetElement(grid, x, 0, Vanity.Count);
      if (!el) continue;
      // A hidden slot counts as filled even with no item in it.
      SetColor(el.m_button && el.m_button.targetGraphic
        ? el.m_button.targetGraphic : el.GetComponent<Image>(),
        s_inv.GetItemAt(x, 0) != null || Vanity.IsHidden(x)
          ? Plugin.FilledSlot.Value : Plugin.EmptySlot.Value);
      // The button's normal colour goes white; the original is kept for restoring.
      if (el.m_button && !s_origColors.ContainsKey(el.m_button))
      {
        s_origColors[el.m_button] = el.m_button.colors;
        var cb = el.m_button.colors;
        cb.normalColor = Color.white;
        el.m_button.colors = cb;
      }
      if (s_inv.GetItemAt(x, 0) == null && el.m_amount)
      {
        el.m_amount.enabled = true;
        // Empty cells show the slot's name in their amount text.
        el.m_amount.text = Loc.Slot(x);
      }
      // The hide toggle goes below its own cell.
      if (s_btns == null || !s_btns[x]) continue;
      var cellRT = (RectTransform)el.transform;
      var btnRT = (RectTransform)s_btns[x].transform;
      btnRT.position = cellRT.TransformPoint(cellRT.rect.center);
      // Placed at the cell's centre and then lowered by half the cell, half the toggle and 6: a
      // 64-high cell and 28-high toggle give 52.
      btnRT.anchoredPosition += new Vector2(0f, -(cellRT.rect.height * 0.5f + btnRT.rect.height * 0.5f + 6f));
      s_btns[x].interactable = true;
      s_btns[x].SetIsOnWithoutNotify(Vanity.IsHidden(x));
      if (s_txt[x]) s_txt[x].text = Loc.Get("hide");
    }
    Presets.Update(ig);
    UpdateBeltPanel(ig);
  }

  // Called from the patch for tile clicks. Returns false to let the game handle it.
  internal static bool OnClick(InventoryGui ig, InventoryGrid grid, ItemDrop.ItemData item,
    bool dragging)
  {
    if (grid == R.ContainerGrid(ig))
    {
      if (!dragging && item != null)
      {
        Vanity.Clear(item.m_gridPos.x);
        Dirty = true;
        Rebuild();
        Effect(ig);
      }
      return true;
    }
    if (grid == ig.m_playerGrid && !dragging && item != null && Vanity.SlotFor(item) >= 0)
    {
      if (!Vanity.Register(item))
      {
        var player = Player.m_localPlayer;
        // A refused item is still consumed, with a centre message and no change to the outfit.
        if (player) player.Message(MessageHud.MessageType.Center, Loc.Get("has_light"));
        return true;
      }
      Dirty = true;
      Rebuild();
      Effect(ig);
      return true;
    }
    return false;
  }

  static void Effect(InventoryGui ig)
  {
    // Played at the GUI's position when the game defines move effects.
    if (ig.m_moveItemEffects != null)
      ig.m_moveItemEffects.Create(ig.transform.position, Quaternion.identity);
  }

  /// <summary>
  /// Original colours and materials recorded by Tint and SetColor, and button ColorBlocks from
  /// UpdatePanel, all put back by RestoreColors.
  /// </summary>
  static readonly Dictionary<Graphic, Color> s_orig = new();
  static readonly Dictionary<Graphic, Material> s_origMat = new();
  static readonly Dictionary<Selectable, ColorBlock> s_origColors = new();

  /// <summary>
  /// Kept across openings, unlike the collections below, which RestoreColors clears on each close.
  /// </summary>
  static readonly Dictionary<Image, Image> s_mirror = new(); // bg object -> source art
  static readonly HashSet<InventoryElement> s_shifted = new(); // grid cells moved down once
  static readonly List<GameObject> s_hiddenGos = new(); // container buttons hidden while open
}
