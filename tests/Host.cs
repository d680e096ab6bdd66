// The test host: loads the plug-in through the loader stand-in, creates the world once (as the
// example does), and puts it back in a plain state before each test. Input goes in as a player
// gives it, between frames.
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Host
{
    public static readonly World World;
    public static readonly StringWriter Log = new StringWriter();

    static Host()
    {
        System.Console.SetOut(Log);
        Chainloader.LoadPlugins(typeof(TALTATO.VanityOutfit.Plugin).Assembly);
        Set("Debug", "LogHolsteredLights", true);
        World = World.Create();
        World.Player.OnSpawned();
    }

    public static BaseUnityPlugin Plugin => Chainloader.PluginInfos["taltato.vanityoutfit"].Instance;
    public static Player Player => World.Player;
    public static VisEquipment Vis => Player.GetComponent<VisEquipment>();
    public static int Hash(string prefab) => prefab.GetStableHashCode();
    public static string Data(string key) => Player.m_customData.TryGetValue("taltato.vanity." + key, out string v) ? v : null;

    public static void Set<T>(string section, string key, T value)
    {
        Assert.True(Plugin.Config.TryGetEntry(section, key, out BepInEx.Configuration.ConfigEntry<T> entry));
        entry.Value = value;
    }

    /// No menu, prompt or focus; the player alive at the origin in leather, with no outfit data.
    public static World Reset()
    {
        if (InventoryGui.IsVisible()) World.Gui.Hide();
        if (TextInput.IsVisible()) TextInput.instance.OnEnter("");
        Chat.instance.m_focused = false;
        Console.instance.m_visible = false;
        Menu.instance.m_visible = false;
        Set("Home", "Enabled", false);
        Player p = Player;
        p.OnSpawned();
        p.m_hovering = null;
        p.m_inShelter = false;
        p.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectResting);
        p.transform.position = Vector3.zero;
        p.m_customData.Clear();
        p.m_shoulderItem = p.m_utilityItem = p.m_trinketItem = p.m_leftItem = p.m_rightItem = p.m_hiddenLeftItem = p.m_hiddenRightItem = null;
        foreach (string name in new[] { "LeatherHelmet", "LeatherTunic", "LeatherPants" }) p.EquipItem(Item(name));
        Engine.Run(1f);
        return World;
    }

    /// The player's own copy of the item.
    public static ItemDrop.ItemData Item(string prefab)
    {
        Inventory inv = Player.GetInventory();
        for (int i = 0; i < inv.GetWidth() * inv.GetHeight(); i++)
        {
            ItemDrop.ItemData item = inv.GetItemAt(i % inv.GetWidth(), i / inv.GetWidth());
            if (item != null && item.m_dropPrefab.name == prefab) return item;
        }
        return null;
    }

    /// Presses the button, keeps it down for the given time, lets go.
    public static void Hold(string button, float seconds)
    {
        ZInput.SetButton(button, true);
        Engine.Frame();
        Engine.Run(seconds);
        ZInput.SetButton(button, false);
        Engine.Frame();
    }

    public static void Tap(string button) => Hold(button, 0f);

    public static void Keys(params KeyCode[] keys)
    {
        foreach (KeyCode k in keys) Input.SetKey(k, true);
        Engine.Frame();
        foreach (KeyCode k in keys) Input.SetKey(k, false);
        Engine.Frame();
    }

    /// Holds Use at the barber station until the outfit menu is open.
    public static void OpenMenu()
    {
        Player.m_hovering = World.Barber.gameObject;
        Hold("Use", 0.6f);
        Player.m_hovering = null;
        Engine.Frame();
        Assert.True(InventoryGui.IsVisible());
    }

    /// Clicks the cell of an inventory grid.
    public static void Click(InventoryGrid grid, int index)
    {
        grid.transform.GetChild(index).GetComponent<InventoryElement>().m_button.onClick.Invoke();
        Engine.Frame();
    }

    public static void Click(ItemDrop.ItemData item) =>
        Click(World.Gui.m_playerGrid, item.m_gridPos.y * Player.GetInventory().GetWidth() + item.m_gridPos.x);

    public static Transform Ui(string path) => World.Gui.transform.Find("VanityOutfitUI/" + path);

    public static void Toggle(string path, bool on)
    {
        Ui(path).GetComponent<Toggle>().isOn = on;
        Engine.Frame();
    }

    /// Wear, Save and Delete of preset panel n.
    public static Button[] Buttons(int n) =>
        Ui("VanityPreset" + n).GetComponentsInChildren<Button>().Where(b => b.name == "TakeAll").ToArray();

    public static void Press(Button b)
    {
        b.onClick.Invoke();
        Engine.Frame();
    }
}
