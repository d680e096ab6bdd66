/*
 * Checks how the stored outfit reaches VisEquipment. Saved pieces replace the real ones, hidden
 * slots draw nothing, and a lit real piece still shows. Another player holding the same data is
 * left alone. The other tests cover hiding the helmet under shelter, the outfit going off at death
 * until armour is equipped, the start-screen preview, spawning with a gone or lit prefab, and the
 * startup light log.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class OutfitTests
{
    [Fact]
    public void The_rig_draws_stored_hidden_and_lit_pieces_and_leaves_others_alone()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        Host.Click(Host.Item("BronzeHelmet"));
        Host.Click(Host.Item("BronzeChest"));
        Host.Click(Host.Item("BlueTrinket"));
        Host.Toggle("VanityOutfitRow/VanityHide2", true);
        // The belt toggle hides only the strength belt, so the utility slot is drawn empty while
        // that belt is worn.
        Host.Toggle("VanityBeltPanel/VanityBeltPanelToggle", true);
        w.Gui.Hide();

        w.Player.EquipItem(Host.Item("StrengthBelt"));
        Assert.Equal(Host.Hash("BronzeHelmet"), Host.Vis.m_helmetItem);
        Assert.Equal(Host.Hash("BronzeChest"), Host.Vis.m_chestItem);
        Assert.Equal(0, Host.Vis.m_legItem);
        Assert.Equal("BlueTrinket", Host.Vis.m_trinketItem);
        Assert.Equal(0, Host.Vis.m_utilityItem);
        // LuckyCharm is not the strength belt, so it shows even with the belt toggle on.
        w.Player.EquipItem(Host.Item("LuckyCharm"));
        Assert.Equal(Host.Hash("LuckyCharm"), Host.Vis.m_utilityItem);
        // A lit helmet that is really equipped overrides the stored BronzeHelmet.
        w.Player.EquipItem(Host.Item("LanternHelmet"));
        Assert.Equal(Host.Hash("LanternHelmet"), Host.Vis.m_helmetItem);

        Player other = new GameObject("Other", typeof(VisEquipment), typeof(Player)).GetComponent<Player>();
        // The other player gets a copy of the same custom data, yet its real helmet is drawn, not
        // the outfit.
        other.m_customData = new Dictionary<string, string>(w.Player.m_customData);
        other.EquipItem(Host.Item("LeatherHelmet"));
        Assert.Equal(Host.Hash("LeatherHelmet"), other.GetComponent<VisEquipment>().m_helmetItem);
        Object.Destroy(other.gameObject);
    }

    [Fact]
    public void Contextual_headgear_hides_the_helmet_after_a_settled_stay_under_a_roof()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        Host.Toggle("VanityCtxHelmPanel/VanityCtxHelmPanelToggle", true);
        w.Gui.Hide();
        w.Player.m_inShelter = true;
        Engine.Run(0.5f);
        Assert.Equal(Host.Hash("LeatherHelmet"), Host.Vis.m_helmetItem);
        // 0.5 s under the roof still shows the helmet, while 1.25 s hides it, so the settle delay
        // lies between the two; leaving brings it back within 1.25 s.
        Engine.Run(0.75f);
        Assert.Equal(0, Host.Vis.m_helmetItem);
        w.Player.m_inShelter = false;
        Engine.Run(1.25f);
        Assert.Equal(Host.Hash("LeatherHelmet"), Host.Vis.m_helmetItem);
    }

    [Fact]
    public void After_death_the_outfit_is_off_until_an_armour_piece_is_equipped()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        Host.Click(Host.Item("BronzeHelmet"));
        w.Gui.Hide();
        // Death switches the outfit off; a weapon does not bring it back, but an armour piece
        // does.
        w.Player.OnDeath();
        Assert.Equal(Host.Hash("LeatherHelmet"), Host.Vis.m_helmetItem);
        w.Player.EquipItem(Host.Item("IronSword"));
        Assert.Equal(Host.Hash("LeatherHelmet"), Host.Vis.m_helmetItem);
        w.Player.EquipItem(Host.Item("LeatherPants"));
        Assert.Equal(Host.Hash("BronzeHelmet"), Host.Vis.m_helmetItem);
    }

    [Fact]
    public void The_start_screen_preview_wears_its_own_character_outfit()
    {
        Host.Reset();
        Host.Player.m_customData["taltato.vanity.Helmet"] = "BronzeHelmet|0";
        var screen = new GameObject("FejdStartup", typeof(FejdStartup)).GetComponent<FejdStartup>();
        // The live player's data says BronzeHelmet, but the preview uses the dictionary passed to
        // it, which says LeatherHelmet.
        screen.SetupCharacterPreview(new Dictionary<string, string> { { "taltato.vanity.Helmet", "LeatherHelmet|0" } });
        Assert.Equal(Host.Hash("LeatherHelmet"), screen.m_playerInstance.GetComponent<VisEquipment>().m_helmetItem);
        Object.Destroy(screen.gameObject);
    }

    [Fact]
    public void Spawning_draws_the_stored_outfit_at_once_and_a_gone_or_lit_prefab_shows_the_real_gear()
    {
        Host.Reset();
        Host.Player.m_customData["taltato.vanity.Helmet"] = "BronzeHelmet|0";
        Host.Player.m_customData["taltato.vanity.Chest"] = "RemovedChest|0";
        Host.Player.m_customData["taltato.vanity.Legs"] = "LanternHelmet|0";
        // RemovedChest names no known prefab and the Legs entry names a lit piece, so both slots
        // fall back to the real tunic and trousers, while the valid helmet is drawn at once.
        Host.Player.OnSpawned();
        Assert.Equal(Host.Hash("BronzeHelmet"), Host.Vis.m_helmetItem);
        Assert.Equal(Host.Hash("LeatherTunic"), Host.Vis.m_chestItem);
        Assert.Equal(Host.Hash("LeatherPants"), Host.Vis.m_legItem);
    }

    [Fact]
    public void Lights_are_logged_at_spawn_and_the_holstered_scan_reports_the_lit_torch()
    {
        Host.Reset();
        Engine.Run(1f);
        string log = Host.Log.ToString();
        Assert.Contains("[LorveLix] Light-emitting pieces excluded from outfits: LanternHelmet\n", log);
        Assert.Contains("Holstered light scan: 2 holsterable items, lit on the back: Torch\n", log);
        Assert.Contains("ON  attach/Point light active=True enabled=True type=Point", log);
        Assert.Contains("range=10 color=#FF9933 lod: baseRange=10 distance=40 comps=LightLod LightFlicker", log);
    }
}
