/*
 * Drives the outfit menu, which borrows the inventory's container panel. Opening it turns the
 * player toward the camera, frames the camera on them, fills a five-slot grid, tints and shrinks
 * the panel, and takes over movement and hover. Walking out of range closes it and puts every
 * change back. The other tests cover setting and clearing slots, refusing lit pieces, gamepad
 * moves, and the fallback that clones the PvP toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Drops the height and normalises, so facing comparisons look only at the horizontal
    /// direction.
    /// </summary>
    private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z).normalized;

    [Fact]
    public void The_menu_frames_the_player_and_walking_away_restores_the_screen()
    {
        World w = Host.Reset();
        InventoryGui ig = w.Gui;
        Image bkg = ig.m_container.Find("Bkg").GetComponent<Image>();
        // Facing, camera direction and panel size are captured before opening, so the state after
        // closing can be compared with them.
        Vector3 facing = w.Player.transform.forward;
        Vector3 toCamera = Flat(w.Camera.transform.position - w.Player.transform.position);
        Vector2 size = ig.m_container.sizeDelta;
        Host.Set("Debug", "LogMenuLayout", true);
        Host.OpenMenu();
        Engine.Run(1.5f);
        // The logged panel colour 4070FF is the tint as hex: 0.25×255≈64 gives 0x40, 0.44×255≈112
        // gives 0x70, and 1×255 gives 0xFF.
        Assert.Contains("[LorveLix] Outfit menu layout\nPlayer s(600.00, 320.00) [Image sprite=woodpanel_playerinventory mat=- col=4070FFFF", Host.Log.ToString());

        Assert.Equal("Outfit", ig.m_containerName.text);
        Assert.Equal(5, ig.m_containerGrid.transform.childCount);
        // Grid order is Helmet, Chest, Legs, Cape, Trinket, so click index 0 in other tests is the
        // helmet slot.
        Assert.Equal(new[] { "Helmet", "Chest", "Legs", "Cape", "Trinket" }, System.Array.ConvertAll(
            ig.m_containerGrid.GetComponentsInChildren<InventoryElement>(), e => e.m_amount.text));
        Assert.Equal(new Color(0.25f, 0.44f, 1f), bkg.color);
        // While the menu is open the crafting panel gets a CanvasGroup at alpha 0, and closing
        // removes it again.
        Assert.Equal(0f, ig.m_crafting.GetComponent<CanvasGroup>().alpha);
        Assert.False(ig.m_takeAllButton.gameObject.activeSelf);
        Assert.True(ig.m_container.sizeDelta.y < size.y);
        Assert.True(ig.IsContainerOpen());
        Assert.True((w.Player.transform.forward - toCamera).magnitude < 0.05f);
        Vector3 target = w.Player.transform.position + Vector3.up * 0.95f;
        // The camera sits 1.15 / tan 30° ≈ 1.99 from a point 0.95 above the player's feet,
        // compared to two decimals.
        Assert.Equal(1.15f / Mathf.Tan(30f * Mathf.Deg2Rad), Vector3.Distance(w.Camera.transform.position, target), 2);
        w.Player.m_hovering = w.Barber.gameObject;
        Engine.Frame();
        // With the menu open, hovering the barber shows neither a crosshair nor hover text.
        Assert.False(w.Hud.m_crosshair.enabled);
        Assert.Equal("", w.Hud.m_hoverName.text);
        w.Player.m_hovering = null;
        // Holding Forward does not move the player while the menu is open.
        Host.Hold("Forward", 0.5f);
        Assert.Equal(Vector3.zero, w.Player.transform.position);

        // Moving the player to z=8 takes them out of the menu's reach, and within 0.1 s everything
        // is restored.
        w.Player.transform.position = new Vector3(0f, 0f, 8f);
        Engine.Run(0.1f);
        Assert.False(InventoryGui.IsVisible());
        Assert.False(ig.m_container.gameObject.activeSelf);
        Assert.Equal(Color.white, bkg.color);
        Assert.Null(ig.m_crafting.GetComponent<CanvasGroup>());
        Assert.True(ig.m_takeAllButton.gameObject.activeSelf);
        Assert.Equal(size, ig.m_container.sizeDelta);
        Assert.Null(ig.m_containerGrid.OnMoveToLowerInventoryGrid);
        Assert.True((w.Player.transform.forward - facing).magnitude < 0.05f);
        Assert.True(w.Hud.m_crosshair.enabled);
        Assert.True(w.Player.GetComponent<PlayerController>().TakeInput());
    }

    [Fact]
    public void Choosing_clearing_and_hiding_slots_changes_what_is_drawn()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        Host.Click(Host.Item("BronzeHelmet"));
        Host.Click(Host.Item("HideCape"));
        Assert.Equal("BronzeHelmet|0", Host.Data("Helmet"));
        Assert.Equal("HideCape|2", Host.Data("Shoulder"));
        Assert.Equal(Host.Hash("BronzeHelmet"), Host.Vis.m_helmetItem);
        Assert.Equal((Host.Hash("HideCape"), 2), (Host.Vis.m_shoulderItem, Host.Vis.m_shoulderVariant));
        Assert.Equal("BronzeHelmet0", w.Gui.m_containerGrid.transform.GetChild(0).GetComponent<InventoryElement>().m_icon.sprite.name);

        Host.Click(w.Gui.m_containerGrid, 0);
        Assert.Null(Host.Data("Helmet"));
        Assert.Equal(Host.Hash("LeatherHelmet"), Host.Vis.m_helmetItem);

        // VanityHide1 is the second toggle, matching Chest; turning it on stores "1" and draws no
        // chest.
        Host.Toggle("VanityOutfitRow/VanityHide1", true);
        Assert.Equal("1", Host.Data("Chest.hide"));
        Assert.Equal(0, Host.Vis.m_chestItem);
        Host.Toggle("VanityOutfitRow/VanityHide1", false);
        Assert.Equal(Host.Hash("LeatherTunic"), Host.Vis.m_chestItem);
    }

    [Fact]
    public void A_piece_with_a_light_is_refused_and_other_clicks_reach_the_game()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        Host.Click(Host.Item("LanternHelmet"));
        Assert.Null(Host.Data("Helmet"));
        Assert.Equal("Emits light: not usable in outfits", MessageHud.instance.m_centerText);

        ItemDrop.ItemData sword = Host.Item("IronSword");
        // The sword is not a piece the menu takes, so the click reaches the game and starts a
        // drag. Dropping it on cell 31 of an eight-wide grid gives 31 = 3×8 + 7, that is (7, 3).
        Host.Click(sword);
        Assert.True(w.Gui.m_dragGo);
        Host.Click(w.Gui.m_playerGrid, 31);
        Assert.Equal((7, 3), (sword.m_gridPos.x, sword.m_gridPos.y));
    }

    [Fact]
    public void The_gamepad_moves_between_the_grid_its_toggles_and_the_presets()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        // JoyTabRight activates the grid group. From slot 0, right twice reaches slot 2, and down
        // moves to the toggle under it, VanityHide2, which leaves the group. Up returns to slot 2,
        // and JoyTabLeft lands in preset row 4.
        Host.Tap("JoyTabRight");
        Assert.True(w.Gui.m_uiGroups[0].IsActive);
        Host.Tap("JoyDPadRight");
        Host.Tap("JoyDPadRight");
        Host.Tap("JoyDPadDown");
        Assert.Equal("VanityHide2", EventSystem.current.currentSelectedGameObject.name);
        Assert.False(w.Gui.m_uiGroups[0].IsActive);

        Host.Tap("JoyDPadUp");
        Assert.True(w.Gui.m_uiGroups[0].IsActive);
        Assert.True(w.Gui.m_containerGrid.transform.GetChild(2).GetComponent<InventoryElement>().m_selected.activeSelf);
        Host.Tap("JoyTabLeft");
        Assert.Equal("VanityPreset4", EventSystem.current.currentSelectedGameObject.transform.parent.name);
    }

    [Fact]
    public void Without_the_settings_model_the_toggles_are_cloned_from_the_pvp_toggle()
    {
        World w = Host.Reset();
        GameObject settings = Menu.instance.m_settingsPrefab;
        Object.Destroy(w.Gui.gameObject);
        w.Gui = new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui)).GetComponent<InventoryGui>();
        // The GUI is replaced with a bare one and the settings prefab is removed, so the toggles
        // must be cloned from the PvP toggle; the finally block puts the prefab back.
        Menu.instance.m_settingsPrefab = null;
        try
        {
            Host.OpenMenu();
            Transform hide = Host.Ui("VanityOutfitRow/VanityHide3");
            Assert.Equal("Hide", hide.Find("Label").GetComponent<TMPro.TMP_Text>().text);
            Host.Toggle("VanityOutfitRow/VanityHide3", true);
            Assert.Equal(0, Host.Vis.m_shoulderItem);
            Assert.NotNull(Host.Ui("VanityBeltPanel/VanityBeltPanelToggle").Find("Background"));
        }
        finally { Menu.instance.m_settingsPrefab = settings; }
    }
}
