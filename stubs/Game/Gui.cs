// Stand-in for the game's screens and input, not the game: the inventory screen (built with its
// plain parts when it is created) and its grids, the HUD, the camera, the menu, chat, console,
// text prompt, centre messages, map pins, the start screen's character preview, the game's words
// and its button input. Plain working bodies written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class Ui
{
    internal static T Make<T>(string name, Transform parent, Vector2 pos, Vector2 size) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(T));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return go.GetComponent<T>();
    }

    internal static RectTransform Panel(string name, Transform parent, Vector2 pos, Vector2 size, string sprite)
    {
        Image img = Make<Image>(name, parent, pos, size);
        img.sprite = sprite != null ? new Sprite(sprite) : null;
        return img.rectTransform;
    }

    internal static Button Button(string name, Transform parent, Vector2 pos, string label)
    {
        Image img = Make<Image>(name, parent, pos, new Vector2(120f, 34f));
        img.sprite = new Sprite("button");
        Button b = img.gameObject.AddComponent<Button>();
        b.targetGraphic = img;
        Make<TMP_Text>("Text", b.transform, Vector2.zero, new Vector2(110f, 30f)).text = label;
        return b;
    }

    internal static Toggle Toggle(string name, Transform parent, Vector2 pos, string label)
    {
        Toggle t = Make<Toggle>(name, parent, pos, new Vector2(160f, 28f));
        Image box = Make<Image>("Background", t.transform, new Vector2(-66f, 0f), new Vector2(28f, 28f));
        box.sprite = new Sprite("checkbox");
        Image check = Make<Image>("Checkmark", box.transform, Vector2.zero, new Vector2(20f, 20f));
        check.sprite = new Sprite("checkbox_marker");
        t.targetGraphic = box;
        t.graphic = check;
        Make<TMP_Text>("Label", t.transform, new Vector2(16f, 0f), new Vector2(120f, 28f)).text = label;
        return t;
    }
}

public class InventoryElement : MonoBehaviour
{
    public Image m_icon, m_equiped, m_queued, m_noteleport, m_food, m_dropFocus;
    public TMP_Text m_amount, m_quality;
    public GuiBar m_durability;
    public UITooltip m_tooltip;
    public Button m_button;
    public GameObject m_selected;
    public Vector2i m_pos;
}

public class UITooltip : MonoBehaviour { }

public class GuiBar : MonoBehaviour { }

public class UIGamePad : MonoBehaviour
{
    public GameObject m_hint;
}

/// A group of the screen that the gamepad works in; one is active at a time.
public class UIGroupHandler : MonoBehaviour
{
    public GameObject m_defaultElement;
    public int m_groupPriority;
    public GameObject m_enableWhenActiveAndGamepad;
    private bool m_active;

    public bool IsActive => m_active;

    public void SetActive(bool active)
    {
        m_active = active;
        if (m_enableWhenActiveAndGamepad) m_enableWhenActiveAndGamepad.SetActive(active);
    }
}

/// One element per cell of an inventory, copied from the element prefab.
public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select }

    public GameObject m_elementPrefab;
    public float m_elementSpace = 70f;
    public UIGroupHandler m_uiGroup;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<Vector2i> OnMoveToLowerInventoryGrid;
    private bool jumpToNextContainer;
    private Inventory m_inventory;
    private readonly List<InventoryElement> m_elements = new List<InventoryElement>();
    private int m_width;
    private Vector2i m_selected;

    public Inventory GetInventory() => m_inventory;
    public void SetGamepadSelection(Vector2i pos) => m_selected = pos;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        int w = inventory.GetWidth(), h = inventory.GetHeight();
        if (m_elements.Count != w * h || m_width != w)
        {
            foreach (InventoryElement e in m_elements) Destroy(e.gameObject);
            m_elements.Clear();
            m_width = w;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var el = UnityEngine.Object.Instantiate(m_elementPrefab, transform, false).GetComponent<InventoryElement>();
                    var rt = (RectTransform)el.transform;
                    rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
                    rt.anchoredPosition = new Vector2(x * m_elementSpace, -y * m_elementSpace);
                    el.m_pos = new Vector2i(x, y);
                    el.m_button.onClick.AddListener(() =>
                        m_onSelected?.Invoke(this, m_inventory.GetItemAt(el.m_pos.x, el.m_pos.y), el.m_pos, Modifier.Select));
                    m_elements.Add(el);
                }
        }
        bool active = m_uiGroup && m_uiGroup.IsActive;
        foreach (InventoryElement el in m_elements)
        {
            ItemDrop.ItemData item = inventory.GetItemAt(el.m_pos.x, el.m_pos.y);
            el.m_icon.enabled = item != null;
            el.m_icon.sprite = item?.GetIcon();
            el.m_amount.enabled = item != null && item.m_stack > 1;
            el.m_amount.text = item != null ? item.m_stack.ToString() : "";
            el.m_equiped.enabled = player && item != null && player.IsItemEquiped(item);
            el.m_queued.enabled = item != null && item == dragItem;
            el.m_selected.SetActive(active && el.m_pos.x == m_selected.x && el.m_pos.y == m_selected.y);
        }
        if (active) UpdateGamepad(w, h);
    }

    private void UpdateGamepad(int w, int h)
    {
        if (ZInput.GetButtonDown("JoyDPadLeft")) m_selected.x = Mathf.Max(0, m_selected.x - 1);
        if (ZInput.GetButtonDown("JoyDPadRight")) m_selected.x = Mathf.Min(w - 1, m_selected.x + 1);
        if (ZInput.GetButtonDown("JoyDPadUp")) m_selected.y = Mathf.Max(0, m_selected.y - 1);
        if (ZInput.GetButtonDown("JoyDPadDown"))
        {
            if (m_selected.y < h - 1) m_selected.y++;
            else if (jumpToNextContainer) OnMoveToLowerInventoryGrid?.Invoke(m_selected);
        }
    }

    private InventoryElement GetElement(int x, int y, int width)
    {
        int i = y * width + x;
        return i >= 0 && i < m_elements.Count ? m_elements[i] : null;
    }
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory = new Inventory("Chest", null, 5, 2);
    public Inventory GetInventory() => m_inventory;
}

/// The inventory screen: the player's panel and grid, the container panel and grid, the crafting
/// panel, the gamepad groups, and picking up and putting down items.
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_player, m_container, m_crafting;
    public TMP_Text m_containerName, m_containerWeight;
    public Button m_takeAllButton, m_stackAllButton;
    public Toggle m_pvp;
    public InventoryGrid m_playerGrid, m_containerGrid;
    public UIGroupHandler[] m_uiGroups;
    public UIGroupHandler m_inventoryGroup;
    public EffectList m_moveItemEffects = new EffectList();
    public GameObject m_dragGo;
    private ItemDrop.ItemData m_dragItem;
    private Inventory m_dragInventory;
    private Container m_currentContainer;
    private int m_activeGroup;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
        ((RectTransform)transform).sizeDelta = new Vector2(1920f, 1080f);
        m_inventoryGroup = gameObject.AddComponent<UIGroupHandler>();
        GameObject element = ElementPrefab();
        m_player = Ui.Panel("Player", transform, new Vector2(-300f, 200f), new Vector2(600f, 320f), "woodpanel_playerinventory");
        m_playerGrid = Grid("PlayerGrid", m_player, new Vector2(0f, -10f), new Vector2(560f, 280f), element);
        m_pvp = Ui.Toggle("PVP", m_player, new Vector2(200f, -180f), "PvP");
        m_container = Ui.Panel("Container", transform, new Vector2(-300f, -200f), new Vector2(600f, 300f), null);
        RectTransform bkg = Ui.Panel("Bkg", m_container, Vector2.zero, new Vector2(24f, 24f), "woodpanel_container");
        bkg.anchorMin = Vector2.zero;
        bkg.anchorMax = Vector2.one;
        m_containerName = Ui.Make<TMP_Text>("container_name", m_container, new Vector2(0f, 130f), new Vector2(400f, 30f));
        m_containerWeight = Ui.Make<TMP_Text>("Weight", m_container, new Vector2(250f, 130f), new Vector2(80f, 30f));
        m_takeAllButton = Ui.Button("TakeAll", m_container, new Vector2(200f, -120f), "Take all");
        m_stackAllButton = Ui.Button("StackAll", m_container, new Vector2(60f, -120f), "Stack all");
        m_containerGrid = Grid("ContainerGrid", m_container, Vector2.zero, new Vector2(560f, 200f), element);
        m_container.gameObject.SetActive(false);
        m_crafting = Ui.Panel("Crafting", transform, new Vector2(400f, 0f), new Vector2(500f, 700f), "crafting_panel_bkg");
        m_uiGroups = new[] { m_containerGrid.m_uiGroup, m_playerGrid.m_uiGroup, m_crafting.gameObject.AddComponent<UIGroupHandler>() };
    }

    private InventoryGrid Grid(string name, Transform parent, Vector2 pos, Vector2 size, GameObject element)
    {
        InventoryGrid grid = Ui.Make<InventoryGrid>(name, parent, pos, size);
        grid.m_elementPrefab = element;
        grid.m_uiGroup = grid.gameObject.AddComponent<UIGroupHandler>();
        grid.m_onSelected = OnSelectedItem;
        return grid;
    }

    private static GameObject ElementPrefab()
    {
        InventoryElement el = Ui.Make<InventoryElement>("InventoryElement", null, Vector2.zero, new Vector2(64f, 64f));
        Image bkg = el.gameObject.AddComponent<Image>();
        bkg.sprite = new Sprite("item_bkg");
        el.m_button = el.gameObject.AddComponent<Button>();
        el.m_button.targetGraphic = bkg;
        el.m_tooltip = el.gameObject.AddComponent<UITooltip>();
        el.m_icon = Ui.Make<Image>("icon", el.transform, Vector2.zero, new Vector2(56f, 56f));
        el.m_amount = Ui.Make<TMP_Text>("amount", el.transform, new Vector2(0f, -20f), new Vector2(60f, 20f));
        el.m_quality = Ui.Make<TMP_Text>("quality", el.transform, new Vector2(20f, 20f), new Vector2(20f, 20f));
        el.m_durability = Ui.Make<GuiBar>("durability", el.transform, new Vector2(0f, -28f), new Vector2(56f, 4f));
        el.m_equiped = Ui.Make<Image>("equiped", el.transform, Vector2.zero, new Vector2(64f, 64f));
        el.m_queued = Ui.Make<Image>("queued", el.transform, Vector2.zero, new Vector2(64f, 64f));
        el.m_noteleport = Ui.Make<Image>("noteleport", el.transform, new Vector2(20f, -20f), new Vector2(16f, 16f));
        el.m_food = Ui.Make<Image>("foodicon", el.transform, new Vector2(-20f, 20f), new Vector2(16f, 16f));
        el.m_dropFocus = Ui.Make<Image>("dropfocus", el.transform, Vector2.zero, new Vector2(64f, 64f));
        el.m_selected = Ui.Make<Image>("selected", el.transform, Vector2.zero, new Vector2(64f, 64f)).gameObject;
        return el.gameObject;
    }

    public static bool IsVisible() => instance && instance.m_visible;

    public void Show(Container container, int activeGroup)
    {
        m_visible = true;
        m_currentContainer = container;
        m_inventoryGroup.SetActive(true);
        SetActiveGroup(activeGroup, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_inventoryGroup.SetActive(false);
        if (m_dragGo) Destroy(m_dragGo);
        m_dragItem = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (!m_visible || !player) return;
        UpdateGamepad();
        m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
        UpdateContainer(player);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateContainer(Player player)
    {
        m_container.gameObject.SetActive(m_currentContainer);
        if (!m_currentContainer) return;
        m_containerName.text = m_currentContainer.name;
        m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), player, m_dragItem);
    }

    /// Tab left and right move through the groups.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGamepad()
    {
        if (!m_inventoryGroup.IsActive) return;
        int n = m_uiGroups.Length;
        if (ZInput.GetButtonDown("JoyTabLeft")) SetActiveGroup((m_activeGroup + n - 1) % n, true);
        else if (ZInput.GetButtonDown("JoyTabRight")) SetActiveGroup((m_activeGroup + 1) % n, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsContainerOpen() => m_currentContainer;

    /// Picks the item up, or puts the held item down on an empty cell.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        if (m_dragGo)
        {
            // In this stub, dropping onto an occupied cell ends the drag with nothing moved,
            // whereas the game's inventory screen swaps or stacks the two items.
            if (grid.GetInventory().GetItemAt(pos.x, pos.y) == null)
            {
                m_dragInventory.RemoveItem(m_dragItem);
                grid.GetInventory().AddItem(m_dragItem, m_dragItem.m_stack, pos.x, pos.y, false);
            }
            Destroy(m_dragGo);
            m_dragItem = null;
        }
        else if (item != null)
        {
            m_dragItem = item;
            m_dragInventory = grid.GetInventory();
            m_dragGo = new GameObject("DragItem", typeof(RectTransform));
        }
    }

    /// Uses the item: equips it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        if (item != null && Player.m_localPlayer) Player.m_localPlayer.EquipItem(item);
    }

    private void SetActiveGroup(int index, bool playSound)
    {
        m_activeGroup = index;
        for (int i = 0; i < m_uiGroups.Length; i++) m_uiGroups[i].SetActive(i == index);
    }
}

public class Hud : MonoBehaviour
{
    public Image m_crosshair, m_crosshairBow;
    public TMP_Text m_hoverName;
    public GameObject m_hoveredPieceAuthorWindow;

    private void Awake()
    {
        m_crosshair = Ui.Make<Image>("crosshair", transform, Vector2.zero, new Vector2(8f, 8f));
        m_crosshairBow = Ui.Make<Image>("crosshair_bow", transform, Vector2.zero, new Vector2(32f, 32f));
        m_hoverName = Ui.Make<TMP_Text>("HoverName", transform, new Vector2(0f, -60f), new Vector2(400f, 60f));
        m_hoveredPieceAuthorWindow = Ui.Make<Image>("PieceAuthor", transform, new Vector2(0f, -120f), new Vector2(300f, 40f)).gameObject;
    }

    private void Update() => UpdateCrosshair();

    /// The crosshair, and the hover text of what the local player looks at.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCrosshair()
    {
        Player player = Player.m_localPlayer;
        GameObject hovering = player ? player.m_hovering : null;
        Hoverable hover = hovering ? hovering.GetComponent<Hoverable>() : null;
        m_crosshair.enabled = player;
        m_hoverName.text = hover != null ? hover.GetHoverText() : "";
        m_hoveredPieceAuthorWindow.SetActive(hovering && hovering.GetComponent<Piece>());
    }
}

/// Follows the local player from behind its look direction.
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public int m_blockCameraMask = 1;
    public float m_distance = 4f, m_height = 1.6f;

    private void Awake()
    {
        instance = this;
        new GameObject("Main Camera", typeof(Camera)).transform.SetParent(transform, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (!player) return;
        Vector3 target = player.transform.position + Vector3.up * m_height;
        Vector3 pos = target - player.GetLookDir() * m_distance;
        transform.SetPositionAndRotation(pos, Quaternion.LookRotation(target - pos, Vector3.up));
    }
}

/// The in-game menu; its settings prefab holds the gameplay settings.
public class Menu : MonoBehaviour
{
    public static Menu instance;
    public GameObject m_settingsPrefab;
    public bool m_visible;

    private void Awake()
    {
        instance = this;
        m_settingsPrefab = new GameObject("Settings", typeof(RectTransform));
        m_settingsPrefab.SetActive(false);
        new GameObject("Gameplay", typeof(RectTransform), typeof(Valheim.SettingsGui.GameplaySettings))
            .transform.SetParent(m_settingsPrefab.transform, false);
    }

    public static bool IsVisible() => instance && instance.m_visible;
}

namespace Valheim.SettingsGui
{
    public class GameplaySettings : MonoBehaviour
    {
        private Toggle m_toggleRun;
        private void Awake() => m_toggleRun = Ui.Toggle("ToggleRun", transform, Vector2.zero, "Toggle run");
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;
    private void Awake() => instance = this;
    public bool HasFocus() => m_focused;
}

public class Console : MonoBehaviour
{
    public static Console instance;
    public bool m_visible;
    private void Awake() => instance = this;
    public static bool IsVisible() => instance && instance.m_visible;
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

/// The text prompt: shown by a request, closed when the player enters the text.
public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public string m_topic = "", m_text = "";
    public int m_charLimit;
    private TextReceiver m_receiver;
    private bool m_visible;

    private void Awake() => instance = this;
    public static bool IsVisible() => instance && instance.m_visible;

    public void RequestText(TextReceiver receiver, string topic, int charLimit)
    {
        m_receiver = receiver;
        m_topic = topic;
        m_charLimit = charLimit;
        m_text = receiver.GetText();
        m_visible = true;
    }

    public void OnEnter(string text)
    {
        if (!m_visible) return;
        m_visible = false;
        m_text = text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text;
        m_receiver.SetText(m_text);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public string m_centerText = "", m_topLeftText = "";

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text)
    {
        text = Localization.instance.Localize(text);
        if (type == MessageType.Center) m_centerText = text;
        else m_topLeftText = text;
    }
}

public class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4 }

    public class PinData
    {
        public PinType m_type;
        public Vector3 m_pos;
    }

    public class SpriteData
    {
        public PinType m_name;
        public Sprite m_icon;
    }

    public static Minimap instance;
    public List<SpriteData> m_icons = new List<SpriteData>();
    public List<PinData> m_pins = new List<PinData>();

    private void Awake()
    {
        instance = this;
        foreach (PinType t in Enum.GetValues(typeof(PinType)))
            m_icons.Add(new SpriteData { m_name = t, m_icon = new Sprite("mapicon_" + t.ToString().ToLowerInvariant()) });
    }
}

/// The start screen: its character preview is a player with that character's own custom data.
public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;
    public GameObject m_playerInstance;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupCharacterPreview(Dictionary<string, string> customData)
    {
        if (m_playerInstance) Destroy(m_playerInstance);
        var go = new GameObject("PlayerPreview", typeof(VisEquipment), typeof(Player));
        go.transform.SetParent(transform, false);
        var player = go.GetComponent<Player>();
        player.m_customData = new Dictionary<string, string>(customData);
        m_playerInstance = go;
        player.SetupVisEquipment(go.GetComponent<VisEquipment>(), false);
    }
}

/// The game's words in the selected language; `$key` tokens in a text are replaced by them.
public class Localization
{
    private static Localization s_instance;
    private static readonly Dictionary<string, string> s_gameWords = new Dictionary<string, string>
    {
        { "KEY_Use", "E" }, { "item_beltstrength", "Strength belt" }, { "item_trinket", "Trinket" },
        { "piece_barber", "Barber station" }, { "piece_use", "Use" },
    };
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();
    private string m_language;

    public static Localization instance => s_instance ??= new Localization();

    private Localization() => SetupLanguage("English");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language)
    {
        m_language = language;
        m_words.Clear();
        foreach (KeyValuePair<string, string> w in s_gameWords) AddWord(w.Key, w.Value);
    }

    private void AddWord(string key, string value) => m_words[key] = value;
    public string GetSelectedLanguage() => m_language;
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string w) ? w : m.Value);
}

/// The game's buttons; the host presses and releases them between frames.
public static class ZInput
{
    private static readonly HashSet<string> s_held = new HashSet<string>();
    private static readonly Dictionary<string, int> s_downFrame = new Dictionary<string, int>();
    public static bool m_touchActive;

    public static void SetButton(string name, bool down)
    {
        if (down && s_held.Add(name)) s_downFrame[name] = Time.frameCount;
        if (!down) s_held.Remove(name);
    }
    public static bool GetButton(string name) => s_held.Contains(name);
    public static bool GetButtonDown(string name) => s_downFrame.TryGetValue(name, out int f) && f == Time.frameCount;
    public static bool IsTouchActive() => m_touchActive;
}
