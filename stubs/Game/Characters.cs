// Stand-in for the game's characters, not the game: the local player with its custom data,
// equipment, rigging (SetupVisEquipment sends each worn piece to VisEquipment's setters), death
// and spawn, input and Use on a hovered interactable; the barber station, beds, pieces and
// status effects. Plain working bodies written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

public interface Hoverable
{
    string GetHoverText();
}

public class Character : MonoBehaviour
{
    private Quaternion m_lookYaw = Quaternion.identity;
    private Vector3 m_lookDir = Vector3.forward;
    private readonly SEMan m_seman = new SEMan();
    protected bool m_dead;
    public bool m_inShelter;

    public void FaceLookDirection() => transform.rotation = m_lookYaw;
    public void SetLookDir(Vector3 dir) => m_lookDir = dir.normalized;
    public Vector3 GetLookDir() => m_lookDir;
    public bool IsDead() => m_dead;
    public bool InShelter() => m_inShelter;
    public SEMan GetSEMan() => m_seman;

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (this == Player.m_localPlayer && MessageHud.instance) MessageHud.instance.ShowMessage(type, msg);
    }
}

public class Humanoid : Character
{
    protected VisEquipment m_visEquipment;
    public ItemDrop.ItemData m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem;
    public ItemDrop.ItemData m_leftItem, m_rightItem, m_hiddenLeftItem, m_hiddenRightItem;

    protected virtual void Awake() => m_visEquipment = GetComponent<VisEquipment>();

    /// Equips the item in the place its type says, then rigs the character again.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item)
    {
        // The game's Humanoid first unequips the item that already holds the slot; this stub only
        // overwrites the slot field, with no unequip step for the replaced item.
        if (item == null) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet: m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Chest: m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Utility: m_utilityItem = item; break;
            case ItemDrop.ItemData.ItemType.Trinket: m_trinketItem = item; break;
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: m_leftItem = item; break;
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool:
            case ItemDrop.ItemData.ItemType.Attach_Atgeir: m_rightItem = item; break;
            default: return false;
        }
        if (m_visEquipment) SetupVisEquipment(m_visEquipment, false);
        return true;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && Array.IndexOf(new[]
        { m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem, m_leftItem, m_rightItem }, item) >= 0;

    /// Puts the items in the hands on the back (holstered).
    public void HideHandItems()
    {
        m_hiddenLeftItem = m_leftItem;
        m_hiddenRightItem = m_rightItem;
        m_leftItem = m_rightItem = null;
        if (m_visEquipment) SetupVisEquipment(m_visEquipment, false);
    }

    private static int Hash(ItemDrop.ItemData item) =>
        item != null && item.m_dropPrefab ? item.m_dropPrefab.name.GetStableHashCode() : 0;

    /// Sends every worn piece to the rig's setters.
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        visEq.SetLeftBackItem(Hash(m_hiddenLeftItem), m_hiddenLeftItem?.m_variant ?? 0, m_hiddenLeftItem?.m_quality ?? 0);
        visEq.SetRightBackItem(Hash(m_hiddenRightItem), m_hiddenRightItem?.m_quality ?? 0);
        visEq.SetHelmetItem(Hash(m_helmetItem));
        visEq.SetChestItem(Hash(m_chestItem));
        visEq.SetLegItem(Hash(m_legItem));
        visEq.SetShoulderItem(Hash(m_shoulderItem), m_shoulderItem?.m_variant ?? 0);
        visEq.SetUtilityItem(Hash(m_utilityItem));
        visEq.SetTrinketItem(m_trinketItem != null && m_trinketItem.m_dropPrefab ? m_trinketItem.m_dropPrefab.name : "");
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public long m_playerID;
    public GameObject m_hovering;
    private readonly Inventory m_inventory = new Inventory("Inventory", new Sprite("inventory_bkg"), 8, 4);

    public long GetPlayerID() => m_playerID;
    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath() => m_dead = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() => m_dead = false;

    /// False while dead, typing or in a menu.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !IsDead() && !(Chat.instance && Chat.instance.HasFocus()) &&
        !Console.IsVisible() && !TextInput.IsVisible() && !Menu.IsVisible();

    /// Use on the hovered interactable: a press, then a hold each frame while the key stays down.
    private void Update()
    {
        if (this != m_localPlayer || !TakeInput() || !m_hovering) return;
        var target = m_hovering.GetComponent<Interactable>();
        if (target == null) return;
        bool alt = ZInput.GetButton("AltPlace");
        if (ZInput.GetButtonDown("Use") || ZInput.GetButtonDown("JoyUse")) target.Interact(this, false, alt);
        else if (ZInput.GetButton("Use") || ZInput.GetButton("JoyUse")) target.Interact(this, true, alt);
    }
}

/// Moves the local player forward while the Forward button is held and input is taken.
public class PlayerController : MonoBehaviour
{
    public float m_speed = 4f;
    private Player m_character;

    private void Awake() => m_character = GetComponent<Player>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => m_character && m_character == Player.m_localPlayer && m_character.TakeInput();

    private void Update()
    {
        if (!TakeInput() || !ZInput.GetButton("Forward")) return;
        m_character.transform.position += m_character.transform.forward * (m_speed * Time.deltaTime);
    }
}

/// The character's rig: each setter keeps what it was given, which is what is drawn.
public class VisEquipment : MonoBehaviour
{
    public int m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_shoulderVariant, m_utilityItem;
    public int m_leftBackItem, m_leftBackVariant, m_leftBackQuality, m_rightBackItem, m_rightBackQuality;
    public string m_trinketItem = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHelmetItem(int hash) => m_helmetItem = hash;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetChestItem(int hash) => m_chestItem = hash;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLegItem(int hash) => m_legItem = hash;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShoulderItem(int hash, int variant) { m_shoulderItem = hash; m_shoulderVariant = variant; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetUtilityItem(int hash) => m_utilityItem = hash;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLeftBackItem(int hash, int variant, int quality) { m_leftBackItem = hash; m_leftBackVariant = variant; m_leftBackQuality = quality; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRightBackItem(int hash, int quality) { m_rightBackItem = hash; m_rightBackQuality = quality; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTrinketItem(string name) => m_trinketItem = name;
}

public class SEMan
{
    public static readonly int s_statusEffectResting = "Resting".GetStableHashCode();
    private readonly HashSet<int> m_effects = new HashSet<int>();

    public bool HaveStatusEffect(int nameHash) => m_effects.Contains(nameHash);
    public void AddStatusEffect(int nameHash) => m_effects.Add(nameHash);
    public void RemoveStatusEffect(int nameHash) => m_effects.Remove(nameHash);
}

/// A built piece; every piece in the world can be found by distance.
public class Piece : MonoBehaviour
{
    private static readonly List<Piece> s_allPieces = new List<Piece>();

    private void Awake() => s_allPieces.Add(this);

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        s_allPieces.RemoveAll(piece => !piece);
        foreach (Piece piece in s_allPieces)
            if (Vector3.Distance(piece.transform.position, p) < radius) pieces.Add(piece);
    }
}

public class Bed : MonoBehaviour
{
    public long m_owner;
    public long GetOwner() => m_owner;
}

/// The barber station: its own interaction counts each use.
public class Barber : MonoBehaviour, Interactable, Hoverable
{
    public float m_useDistance = 2f;
    public int m_uses;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        m_uses++;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize("$piece_barber\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");
}
