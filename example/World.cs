// The host's part: the plain game world that the plug-in runs in, built from the stand-ins in
// stubs/ (engine, loader, game). The example and the tests create it the same way.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using ItemType = ItemDrop.ItemData.ItemType;

/// <summary>
/// Holds the objects that Create builds so the example and the tests can reach them; only Create
/// fills these fields.
/// </summary>
public sealed class World
{
    public Player Player;
    public InventoryGui Gui;
    public Hud Hud;
    public GameCamera Camera;
    public Barber Barber;
    public Bed Bed;

    /// The item database, the screens, the local player with some gear, a barber station and a bed.
    public static World Create()
    {
        // Unity UI dispatches button and toggle input through an EventSystem in the scene, so the
        // inventory grid's cell buttons need this object to react to clicks.
        new GameObject("EventSystem", typeof(EventSystem));
        // ObjectDB must exist and hold the prefabs before any Give, because Give looks each prefab
        // up by name through ObjectDB.instance.
        ObjectDB db = new GameObject("ObjectDB", typeof(ObjectDB)).GetComponent<ObjectDB>();
        db.m_items.AddRange(new[]
        {
            Item("LeatherHelmet", ItemType.Helmet), Item("BronzeHelmet", ItemType.Helmet),
            Item("LanternHelmet", ItemType.Helmet, light: true),
            Item("LeatherTunic", ItemType.Chest), Item("BronzeChest", ItemType.Chest),
            Item("LeatherPants", ItemType.Legs), Item("BronzeLegs", ItemType.Legs),
            Item("HideCape", ItemType.Shoulder, variants: 3), Item("BlueTrinket", ItemType.Trinket),
            Item("StrengthBelt", ItemType.Utility, "$item_beltstrength"), Item("LuckyCharm", ItemType.Utility),
            Item("IronSword", ItemType.OneHandedWeapon), Item("Torch", ItemType.Torch, light: true),
        });
        // Each of these components records itself as its type's instance in Awake.
        // Player.TakeInput asks Chat, Console, TextInput and Menu through those instances, and
        // Character.Message shows text only when MessageHud.instance exists.
        foreach (System.Type t in new[] { typeof(MessageHud), typeof(Minimap), typeof(TextInput), typeof(Chat), typeof(Console), typeof(Menu) })
            new GameObject(t.Name, t);
        // InventoryGui.Awake casts its own transform to RectTransform, so its object is built with
        // one, and the Hud is built the same way. VisEquipment is listed before Player so it is
        // already on the object when Humanoid.Awake looks it up. The Piece on the barber and the
        // bed adds them to the list that Piece.GetAllPiecesInRadius searches.
        var world = new World
        {
            Hud = new GameObject("Hud", typeof(RectTransform), typeof(Hud)).GetComponent<Hud>(),
            Gui = new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui)).GetComponent<InventoryGui>(),
            Camera = new GameObject("GameCamera", typeof(GameCamera)).GetComponent<GameCamera>(),
            Player = new GameObject("Player", typeof(VisEquipment), typeof(Player), typeof(PlayerController)).GetComponent<Player>(),
            Barber = new GameObject("BarberStation", typeof(Barber), typeof(Piece)).GetComponent<Barber>(),
            Bed = new GameObject("Bed", typeof(Bed), typeof(Piece)).GetComponent<Bed>(),
        };
        // Player.Update, PlayerController, the Hud, the camera and Character.Message act only for
        // Player.m_localPlayer, so it is set as soon as the player exists.
        Player.m_localPlayer = world.Player;
        // The bed below gets the same owner ID, so its GetOwner() equals this player's
        // GetPlayerID().
        world.Player.m_playerID = 1;
        world.Barber.transform.position = new Vector3(0f, 0f, 2f);
        world.Bed.transform.position = new Vector3(3f, 0f, 0f);
        world.Bed.m_owner = 1;
        // EquipItem puts each leather piece in the slot its item type names and then sends the
        // worn set to the player's VisEquipment; the remaining items are only carried.
        foreach (string name in new[] { "LeatherHelmet", "LeatherTunic", "LeatherPants" })
            world.Player.EquipItem(world.Give(name));
        foreach (string name in new[] { "BronzeHelmet", "BronzeChest", "BronzeLegs", "LanternHelmet", "BlueTrinket", "StrengthBelt", "LuckyCharm", "IronSword", "Torch" })
            world.Give(name);
        // HideCape is built with three icon variants, and this one takes variant 2, the last of
        // them.
        world.Give("HideCape", 2);
        return world;
    }

    /// A copy of the item put in the first free cell of the player's inventory.
    public ItemDrop.ItemData Give(string prefab, int variant = 0)
    {
        GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
        ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_variant = variant;
        Inventory inv = Player.GetInventory();
        // Tries the cells in reading order: cell i is column i % width and row i / width, so in
        // the player's 8-wide inventory i = 10 is cell (2, 1). The loop stops at the first cell
        // where AddItem succeeds.
        for (int i = 0; !inv.AddItem(item, 1, i % inv.GetWidth(), i / inv.GetWidth(), false); i++) { }
        return item;
    }

    // An item prefab: worn parts under "attach", a light there for the pieces that carry one.
    private static GameObject Item(string name, ItemType type, string token = null, int variants = 1, bool light = false)
    {
        // The prefab is made inactive at once, so in Unity it gets no Update calls and is not
        // shown in the scene.
        var go = new GameObject(name, typeof(ItemDrop));
        go.SetActive(false);
        ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        // Without a token the name becomes "$item_" plus the lower-cased prefab name, e.g.
        // "LeatherHelmet" gives "$item_leatherhelmet"; StrengthBelt passes "$item_beltstrength",
        // which Localization has a word for.
        shared.m_name = token ?? "$item_" + name.ToLowerInvariant();
        shared.m_itemType = type;
        // One sprite per variant, named by prefab and index: variants 3 gives HideCape0, HideCape1
        // and HideCape2.
        shared.m_icons = Enumerable.Range(0, variants).Select(i => new Sprite(name + i)).ToArray();
        var attach = new GameObject("attach", typeof(Collider));
        attach.transform.SetParent(go.transform, false);
        if (light)
        {
            // LanternHelmet and Torch get a warm point light under "attach", with LightLod and
            // LightFlicker on the same object.
            var lamp = new GameObject("Point light", typeof(Light));
            lamp.transform.SetParent(attach.transform, false);
            lamp.GetComponent<Light>().color = new Color(1f, 0.6f, 0.2f);
            lamp.AddComponent<LightLod>();
            lamp.AddComponent<LightFlicker>();
        }
        return go;
    }
}
