using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TALTATO.VanityOutfit {

using Selectable = UnityEngine.UI.Selectable;

// A stack of panels, one per preset. Each shows the preset's name (with a
// house mark on the home preset), a preview of its items drawn with cloned
// InventoryElement prefabs, and Select/Save/Delete buttons.
internal static class Presets {
  // Presets per character, and which of them is the home preset.
  internal const int Count = 5;
  /// <summary>
  /// The home preset is always the last of the five, so indices 0 to 3 are the numbered presets.
  /// </summary>
  internal const int HomeIndex = Count - 1;

  const float Pad = 8f;
  const float TitleH = 24f;
  const float Gap = 6f;
  const float PanelGap = 8f;
  // Preview slots are drawn smaller than the grid's own cells.
  const float SlotScale = 0.8f;
  const float BtnH = 34f;

  /// <summary>
  /// These values index each Panel's Buttons and Labels arrays, and OnButton switches on them; Wear
  /// is the button labelled Select.
  /// </summary>
  const int Save = 0, Wear = 1, Delete = 2;

  class Panel {
    public RectTransform Root;
    public TMP_Text Title;
    public Image HomeIcon;
    public InventoryElement[] Slots;
    public Graphic[] SlotBg;
    public Button[] Buttons;
    public TMP_Text[] Labels;
    public float W, H;
  }

  static Panel[] s_panels;
  static int s_confirmDelete = -1;
  static float s_confirmUntil;
  static Sprite s_house;

  // Preset key: "home" for the last slot, the index for the others.
  internal static object Id(int n) => n == HomeIndex ? Home.HomeId : n;

  //---------------------------------------------------------------- nav wiring

  // Explicit gamepad navigation: `above` leads to the first panel's Select,
  // Select leads down to Save, Save and Delete are side by side, and both
  // lead down to the next panel's Select.
  internal static void SetupNav(Selectable above) {
    // Requires Create to have run; s_panels is dereferenced without a null check.
    for (int n = 0; n < Count; n++) {
      Button[] b = s_panels[n].Buttons;
      // Moving up from a panel's Select lands on the previous panel's Save, not its Delete.
      Selectable up = n > 0 ? s_panels[n - 1].Buttons[Save] : above;
      // The last panel has no down target, so the gamepad stops there.
      Selectable down = n < Count - 1 ? s_panels[n + 1].Buttons[Wear] : null;
      b[Wear].navigation = new Navigation { mode = Navigation.Mode.Explicit,
        selectOnUp = up, selectOnDown = b[Save] };
      b[Save].navigation = new Navigation { mode = Navigation.Mode.Explicit,
        selectOnUp = b[Wear], selectOnDown = down, selectOnRight = b[Delete] };
      b[Delete].navigation = new Navigation { mode = Navigation.Mode.Explicit,
        selectOnUp = b[Wear], selectOnDown = down, selectOnLeft = b[Save] };
    }
  }

  internal static Button WearButton(int n) => s_panels[n].Buttons[Wear];

  internal static int PanelOf(GameObject go) {
    // Returns -1 before the panels are built, for a destroyed object, or when go lies in no preset
    // panel.
    if (s_panels == null || !go) return -1;
    for (int n = 0; n < Count; n++)
      if (s_panels[n].Root && go.transform.IsChildOf(s_panels[n].Root))
        return n;
    return -1;
  }

  //---------------------------------------------------------------- build

  // Builds all preset panels under `parent`: title row, a row of preview
  // slots, and the buttons to the right of the slots.
  internal static void Create(InventoryGui ig, Transform parent) {
    InventoryGrid g = R.ContainerGrid(ig);
    float space = g.m_elementSpace;
    GameObject elem = g.m_elementPrefab;
    float elemW = ((RectTransform)elem.transform).sizeDelta.x;
    // Prefabs sized by anchors can report a near-zero width; the grid spacing minus a 4 margin is
    // used instead.
    if (elemW <= 1f) elemW = space - 4f;
    float slotStep = space * SlotScale;
    float slotW = elemW * SlotScale;
    float btnW = space * 1.3f;
    // Row height fits whichever is taller, the scaled slots or two button rows plus the gap
    // between them. Example: slotW 56 against 2·34+6 = 74 gives 74.
    float h = Mathf.Max(slotW, BtnH * 2f + Gap);

    Transform bkgT = ig.m_container.Find("Bkg");
    Image bkg = bkgT ? bkgT.GetComponent<Image>() : null;

    s_panels = new Panel[Count];
    for (int n = 0; n < Count; n++) {
      Panel p = new Panel();
      // Four steps plus one slot width: the fifth slot's right edge, since steps include spacing
      // but the last slot does not.
      float slotsW = slotStep * 4f + slotW;
      // Example with space 70 and elemW 64: slotsW = 56·4 + 51.2 = 275.2, btnW = 91, W = 8 + 275.2
      // + 16 + 182 + 6 + 8 = 495.2.
      p.W = Pad + slotsW + PanelGap * 2f + btnW * 2f + Gap + Pad;
      p.H = TitleH + Pad + h + Pad;

      GameObject root = new GameObject("VanityPreset" + n, typeof(RectTransform));
      root.transform.SetParent(parent, false);
      p.Root = (RectTransform)root.transform;
      p.Root.pivot = p.Root.anchorMin = p.Root.anchorMax = new Vector2(0f, 1f);
      p.Root.sizeDelta = new Vector2(p.W, p.H);

      // Background, same box as the container's Bkg.
      GameObject bg = new GameObject("Bkg", typeof(RectTransform), typeof(Image));
      bg.transform.SetParent(root.transform, false);
      RectTransform bkgRT = (RectTransform)bg.transform;
      bkgRT.anchorMin = Vector2.zero;
      bkgRT.anchorMax = Vector2.one;
      Image shadeImg = bg.GetComponent<Image>();
      if (bkg) {
        // The vanilla Bkg overhangs the container rect; the same overhang is applied on each side
        // so the frame matches.
        Vector2 o = (bkg.rectTransform.rect.size - ig.m_container.rect.size) * 0.5f;
        bkgRT.offsetMin = -o;
        bkgRT.offsetMax = o;
        shadeImg.sprite = bkg.sprite;
        shadeImg.type = bkg.type;
        shadeImg.pixelsPerUnitMultiplier = bkg.pixelsPerUnitMultiplier;
      }
      else
        bkgRT.offsetMin = bkgRT.offsetMax = Vector2.zero;
      Outfit.Shade(shadeImg, bkg);

      GameObject titleGo = UnityEngine.Object.Instantiate(
        ig.m_containerName.gameObject, root.transform, false);
      // The clone is a copy of the container name object; StripClone is applied before it is used
      // as a title.
      Outfit.StripClone(titleGo);
      RectTransform titleRT = (RectTransform)titleGo.transform;
      titleRT.pivot = new Vector2(0f, 1f);
      titleRT.anchorMin = titleRT.anchorMax = new Vector2(0f, 1f);
      // the home preset's house mark sits left in the title row, so the
      // text shifts right of it.
      float homeSize = n == HomeIndex ? TitleH - 4f : 0f;
      float titleX = Pad + (homeSize > 0f ? homeSize + 4f : 0f);
      titleRT.anchoredPosition = new Vector2(titleX, -4f);
      titleRT.sizeDelta = new Vector2(p.W - titleX - Pad, TitleH);
      p.Title = titleGo.GetComponent<TMP_Text>();

      if (homeSize > 0f) {
        GameObject hom = new GameObject(
          "HomeIcon", typeof(RectTransform), typeof(Image));
        hom.transform.SetParent(root.transform, false);
        RectTransform homRT = (RectTransform)hom.transform;
        homRT.pivot = new Vector2(0f, 0.5f);
        homRT.anchorMin = homRT.anchorMax = new Vector2(0f, 1f);
        homRT.sizeDelta = new Vector2(homeSize, homeSize);
        // Centred vertically on the title band, using the same TitleH + Pad height the slot row
        // starts below.
        homRT.anchoredPosition = new Vector2(Pad, -(TitleH + Pad) * 0.5f);
        p.HomeIcon = hom.GetComponent<Image>();
        p.HomeIcon.preserveAspect = true;
        p.HomeIcon.raycastTarget = false;
        p.HomeIcon.enabled = false;
      }
      if (p.Title) {
        p.Title.enableAutoSizing = true;
        // Auto-sizing only shrinks: the prefab's font size is the ceiling, and long names go down
        // to 8.
        p.Title.fontSizeMax = p.Title.fontSize;
        p.Title.fontSizeMin = 8f;
        p.Title.alignment = TextAlignmentOptions.MidlineLeft;
      }

      p.Slots = new InventoryElement[Vanity.Count];
      p.SlotBg = new Graphic[Vanity.Count];
      // The slots sit vertically centred in the row; slotW is already scaled, matching the
      // localScale set below.
      float slotY = -(TitleH + Pad + (h - slotW) * 0.5f);
      for (int s = 0; s < Vanity.Count; s++) {
        GameObject go = UnityEngine.Object.Instantiate(elem, root.transform, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.pivot = new Vector2(0f, 1f);
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        // Scaling the transform rather than sizeDelta keeps the prefab's inner layout intact, so
        // its icon and text shrink with it.
        rt.localScale = new Vector3(SlotScale, SlotScale, 1f);
        rt.anchoredPosition = new Vector2(Pad + s * slotStep, slotY);

        InventoryElement el = go.GetComponent<InventoryElement>();
        if (el) {
          // Click / tooltip / durability off on clones.
          if (el.m_button) {
            // The navigation mode is cleared as well as the button disabled, so gamepad navigation
            // does not land on a preview slot.
            el.m_button.navigation = new Navigation { mode = Navigation.Mode.None };
            el.m_button.enabled = false;
          }
          if (el.m_tooltip) el.m_tooltip.enabled = false;
          if (el.m_durability) el.m_durability.gameObject.SetActive(false);
          if (el.m_quality) el.m_quality.enabled = false;
          if (el.m_equiped) el.m_equiped.enabled = false;
          if (el.m_queued) el.m_queued.enabled = false;
          if (el.m_noteleport) el.m_noteleport.enabled = false;
          if (el.m_food) el.m_food.enabled = false;
          if (el.m_selected) el.m_selected.SetActive(false);
          if (el.m_dropFocus) el.m_dropFocus.enabled = false;
        }
        p.Slots[s] = el;
        // the graphic tinted as filled or empty slot in Update.
        p.SlotBg[s] = el && el.m_button && el.m_button.targetGraphic
          ? el.m_button.targetGraphic : go.GetComponent<Image>();
      }

      // Buttons right of the slots: Select across the top, Save and Delete
      // side by side below it.
      p.Buttons = new Button[3];
      p.Labels = new TMP_Text[3];
      float btnX = Pad + slotsW + PanelGap * 2f;
      // The two button rows are centred in the row height just as the slots are.
      float btnY = -(TitleH + Pad + (h - (BtnH * 2f + Gap)) * 0.5f);
      MakeButton(ig, p, n, Wear, root.transform,
        new Vector2(btnX, btnY), new Vector2(btnW * 2f + Gap, BtnH));
      MakeButton(ig, p, n, Save, root.transform,
        new Vector2(btnX, btnY - BtnH - Gap), new Vector2(btnW, BtnH));
      MakeButton(ig, p, n, Delete, root.transform,
        new Vector2(btnX + btnW + Gap, btnY - BtnH - Gap), new Vector2(btnW, BtnH));

      s_panels[n] = p;
    }
  }

  // One of the panel's Select/Save/Delete buttons, cloned from the vanilla
  // take-all button.
  static void MakeButton(InventoryGui ig, Panel p, int preset, int action,
      Transform parent, Vector2 pos, Vector2 size) {
    GameObject go = UnityEngine.Object.Instantiate(
      ig.m_takeAllButton.gameObject, parent, false);
    // The take-all button can be inactive in the prefab, so the clone is switched on explicitly.
    go.SetActive(true);
    Outfit.StripClone(go);
    RectTransform rt = (RectTransform)go.transform;
    rt.pivot = new Vector2(0f, 1f);
    rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
    rt.sizeDelta = size;
    rt.anchoredPosition = pos;

    Button b = go.GetComponent<Button>();
    if (b.targetGraphic) Outfit.Tint(b.targetGraphic, Plugin.ButtonTint.Value, false);
    // A fresh event drops every listener copied from the take-all button, so these buttons never
    // take items.
    b.onClick = new Button.ButtonClickedEvent();
    // preset and action are parameters, so each lambda captures its own values and not a shared
    // loop variable.
    b.onClick.AddListener(() => OnButton(preset, action));
    p.Buttons[action] = b;

    // explicit anchors/offset/size so the label sits in the
    // same centered rect on every button.
    TMP_Text label = go.GetComponentInChildren<TMP_Text>(true);
    if (label) {
      RectTransform lrt = label.rectTransform;
      lrt.anchorMin = Vector2.zero;
      lrt.anchorMax = Vector2.one;
      lrt.offsetMin = new Vector2(4f, 2f);
      lrt.offsetMax = new Vector2(-4f, -2f);
      label.enableAutoSizing = true;
      label.fontSizeMax = 22f;
      label.fontSizeMin = 12f;
      label.alignment = TextAlignmentOptions.Center;
    }
    p.Labels[action] = label;
  }

  //---------------------------------------------------------------- buttons

  static void OnButton(int n, int action) {
    object preset = Id(n);
    switch (action) {
      case Save:
        Vanity.SavePreset(preset, n == HomeIndex ? Loc.Get("home")
            : Loc.Get("preset", (n + 1).ToString()));
        // Any other action cancels a pending delete confirmation.
        s_confirmDelete = -1;
        // ask for a name right after saving.
        if (TextInput.instance)
          TextInput.instance.RequestText(new Namer(preset), Loc.Get("name_topic"), 24);
        break;

      case Wear:
        if (!Vanity.PresetExists(preset)) return;
        Vanity.LoadPreset(preset);
        Outfit.Dirty = true;
        Outfit.Rebuild();
        s_confirmDelete = -1;
        break;

      case Delete:
        if (!Vanity.PresetExists(preset)) return;
        // Delete needs two presses on the same preset within 3 seconds of unscaled time; the first
        // only arms it.
        if (s_confirmDelete == n && Time.unscaledTime < s_confirmUntil) {
          Vanity.DeletePreset(preset);
          s_confirmDelete = -1;
        }
        else {
          s_confirmDelete = n;
          // Unscaled time keeps the window running while game time is paused.
          s_confirmUntil = Time.unscaledTime + 3f;
        }
        break;
    }
    var ig = InventoryGui.instance;
    // The move-item sound also plays when a delete is only armed, but not when Select or Delete
    // are pressed on an empty preset.
    if (ig && ig.m_moveItemEffects != null)
      ig.m_moveItemEffects.Create(ig.transform.position, Quaternion.identity);
  }

  //---------------------------------------------------------------- refresh

  class Namer : TextReceiver {
    readonly object m_id;
    public Namer(object id) { m_id = id; }
    public string GetText() => Vanity.PresetName(m_id);

    public void SetText(string text) {
      // Blank or whitespace-only input keeps the old name; anything else is trimmed before it is
      // stored.
      if (!string.IsNullOrWhiteSpace(text) && Vanity.PresetExists(m_id))
        Vanity.SetPresetName(m_id, text.Trim());
    }
  }

  // Places the scaled panel stack (top-left of the crafting panel, or
  // bottom-left of the container without it) and refreshes each panel's
  // title, preview slots and button labels.
  internal static void Update(InventoryGui ig) {
    if (s_panels == null) return;
    Vector3[] t = new Vector3[4];
    (ig.m_crafting ? ig.m_crafting : ig.m_container).GetWorldCorners(t);

    // The scale is clamped to 0.3 to 2.0 whatever the config holds.
    float k = Mathf.Clamp(Plugin.PresetScale.Value, 0.3f, 2.0f);
    RectTransform canvas = (RectTransform)s_panels[0].Root.parent;
    // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so t[1] is the
    // crafting panel's top-left and t[0] the container's bottom-left.
    Vector3 pos = canvas.InverseTransformPoint(ig.m_crafting ? t[1] : t[0]);
    pos += new Vector3(Plugin.PresetOffsetX.Value,
      Plugin.PresetOffsetY.Value - (ig.m_crafting ? 0f : 8f), 0);

    float total = 0f;
    foreach (Panel p in s_panels) total += p.H * k;
    float gap = 8f * k;
    // next to the crafting panel the stack spreads over its height.
    if (ig.m_crafting) gap = Mathf.Clamp((
      canvas.InverseTransformPoint(t[1]).y
      - canvas.InverseTransformPoint(t[0]).y
      - total) / (Count - 1), 8f * k, 36f * k);

    // Stack the panels down from the anchor, sharing `gap` between each.
    float y = 0f;
    for (int n = 0; n < Count; n++) {
      Panel p = s_panels[n];
      p.Root.localScale = new Vector3(k, k, 1f);
      p.Root.localPosition = pos + new Vector3(0f, y, 0f);
      y -= p.H * k + gap;

      object preset = Id(n);
      bool has = Vanity.PresetExists(preset);

      if (p.Title) {
        p.Title.text = has ? Vanity.PresetName(preset)
          : n == HomeIndex ? Loc.Get("home") : Loc.Get("empty");
        p.Title.alpha = has ? 1f : 0.5f;
      }
      // House icon = the map's own house pin, resolved once.
      if (p.HomeIcon) {
        // The lookup is retried each refresh until the minimap exists; the icon stays off while no
        // sprite is found.
        if (!p.HomeIcon.sprite) p.HomeIcon.sprite = HouseSprite();
        p.HomeIcon.enabled = p.HomeIcon.sprite != null;
        p.HomeIcon.color = new Color(1f, 1f, 1f, has ? 1f : 0.5f);
      }
      for (int s = 0; s < Vanity.Count; s++) {
        InventoryElement e = p.Slots[s];
        if (!e) continue;
        // A hidden slot counts as occupied even without an item, so it gets the filled tint and
        // the "hidden" caption.
        bool hidden = has && Vanity.PresetHidden(preset, s);
        Sprite icon = null;
        if (has && Vanity.TryGetPresetItem(preset, s, out var prefab, out int variant)
            && !Lights.Has(prefab)) {
          var pg = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefab) : null;
          var pd = pg ? pg.GetComponent<ItemDrop>() : null;
          var sp = pd ? pd.m_itemData.m_shared.m_icons : null;
          if (sp != null && sp.Length > 0)
            icon = sp[Mathf.Clamp(variant, 0, sp.Length - 1)];
        }
        // hidden items are drawn faded.
        if (e.m_icon) {
          e.m_icon.enabled = icon != null;
          e.m_icon.sprite = icon;
          e.m_icon.color = new Color(1, 1, 1, hidden ? 0.3f : 1f);
        }
        // filled (or hidden) and empty slots get their own tint.
        if (p.SlotBg[s])
          p.SlotBg[s].color = icon != null || hidden
            ? Plugin.FilledSlot.Value : Plugin.EmptySlot.Value;
        // empty slots show the slot caption, hidden ones "hidden".
        if (e.m_amount) {
          e.m_amount.enabled = hidden || icon == null;
          e.m_amount.text = hidden ? Loc.Get("hidden") : Loc.Slot(s);
        }
      }
      // The confirm label disappears on its own once the 3 second window ends, since every refresh
      // compares against the clock.
      bool armed = s_confirmDelete == n
        && Time.unscaledTime < s_confirmUntil;
      // Save is always shown enabled; Select and Delete are greyed on an empty preset, matching
      // the early returns in OnButton.
      SetLabel(p.Labels[Save], Loc.Get("save"), true);
      SetLabel(p.Labels[Wear], Loc.Get("select"), has);
      SetLabel(p.Labels[Delete], armed ? Loc.Get("confirm")
          : Loc.Get("delete"), has);
    }
  }

  static Sprite HouseSprite() {
    // A found sprite is cached for good; a null result is not cached, so the search runs again
    // next call.
    if (s_house || !Minimap.instance) return s_house;
    foreach (var data in Minimap.instance.m_icons)
      if (data.m_name == Minimap.PinType.Icon1) { // "House"
        s_house = data.m_icon;
        break;
      }
    return s_house;
  }

  static void SetLabel(TMP_Text t, string text, bool enabled) {
    if (!t) return;
    t.text = text;
    t.alpha = enabled ? 1f : 0.4f;
  }
}
}
