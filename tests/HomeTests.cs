/*
 * Exercises the Home preset, which is the outfit saved in preset row 4. It is worn after resting
 * by the player's own bed and kept while the player stays near the bed or a map pin. Leaving takes
 * it off and brings back the outfit worn before. Rest and WalkTo set the position and then run the
 * engine clock, so each step is a timed run of frames.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using TALTATO.LocationIntro;
using UnityEngine;
using Xunit;

public class HomeTests
{
    // Saves BronzeHelmet as the Home preset, then clears the look.
    private static void SaveHomeLook(World w)
    {
        Host.OpenMenu();
        Host.Click(Host.Item("BronzeHelmet"));
        // Row 4 is the Home row; Save opens the name prompt, and an empty name is accepted.
        Host.Press(Host.Buttons(4)[1]);
        TextInput.instance.OnEnter("");
        // Clearing grid slot 0 removes the helmet from the outfit again, so only the preset still
        // holds it.
        Host.Click(w.Gui.m_containerGrid, 0);
        w.Gui.Hide();
        Host.Set("Home", "Enabled", true);
    }

    private static void Rest(World w, float seconds)
    {
        w.Player.transform.position = Vector3.zero;
        w.Player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectResting);
        Engine.Run(seconds);
        w.Player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectResting);
    }

    private static void WalkTo(World w, float z, float seconds)
    {
        w.Player.transform.position = new Vector3(0f, 0f, z);
        Engine.Run(seconds);
    }

    [Fact]
    public void Resting_by_an_own_bed_wears_the_home_preset_in_the_pin_area_until_the_player_leaves()
    {
        World w = Host.Reset();
        SaveHomeLook(w);
        w.Player.EquipItem(Host.Item("IronSword"));
        w.Player.HideHandItems();
        var pin = new Minimap.PinData { m_type = Minimap.PinType.Icon1, m_pos = new Vector3(0f, 0f, 20f) };
        Minimap.instance.m_pins.Add(pin);
        Rest(w, 1f);
        // After one second of rest nothing is worn yet; the preset appears during the following
        // second, after the resting effect is gone.
        Assert.Null(Host.Data("Helmet"));
        Engine.Run(1f);
        Assert.Equal("BronzeHelmet|0", Host.Data("Helmet"));
        Assert.Equal((Host.Hash("BronzeHelmet"), 0), (Host.Vis.m_helmetItem, Host.Vis.m_rightBackItem));

        // The pin at z=20 keeps the area alive: z=45 is 25 away, inside the default 30 radius,
        // while z=55 is 35 away and outside it.
        WalkTo(w, 45f, 2f);
        Assert.Equal("BronzeHelmet|0", Host.Data("Helmet"));
        WalkTo(w, 55f, 2f);
        // No frame runs between removing the pin and the check, so the cleared helmet comes from
        // the walk to z=55.
        Minimap.instance.m_pins.Remove(pin);
        Assert.Null(Host.Data("Helmet"));
        Assert.Equal((Host.Hash("LeatherHelmet"), Host.Hash("IronSword")), (Host.Vis.m_helmetItem, Host.Vis.m_rightBackItem));
    }

    [Fact]
    public void Another_players_bed_makes_no_home_and_a_manual_change_cancels_the_visit()
    {
        World w = Host.Reset();
        SaveHomeLook(w);
        // Owner 1 is put back right after, so only this rest happens by a foreign bed.
        w.Bed.m_owner = 2;
        Rest(w, 3f);
        w.Bed.m_owner = 1;
        Assert.Null(Host.Data("Helmet"));
        WalkTo(w, 40f, 2f);

        Rest(w, 2f);
        Assert.Equal("BronzeHelmet|0", Host.Data("Helmet"));
        Host.OpenMenu();
        Host.Toggle("VanityOutfitRow/VanityHide1", true);
        w.Gui.Hide();
        Engine.Run(3f);
        // The manual change keeps the home look and adds the hide, but it clears homemode, which
        // ends the visit.
        Assert.Equal(("BronzeHelmet|0", "1", null), (Host.Data("Helmet"), Host.Data("Chest.hide"), Host.Data("homemode")));

        WalkTo(w, 40f, 2f);
        Assert.Equal("1", Host.Data("Chest.hide"));
        Rest(w, 2f);
        // A new rest wears the preset without the hide, and leaving brings back the hide kept from
        // before.
        Assert.Null(Host.Data("Chest.hide"));
        WalkTo(w, 40f, 2f);
        Assert.Equal("1", Host.Data("Chest.hide"));
    }

    [Fact]
    public void The_home_preset_replaces_the_real_gear_even_when_its_items_are_the_outfit_turned_off()
    {
        World w = Host.Reset();
        SaveHomeLook(w);
        Host.OpenMenu();
        Host.Click(Host.Item("BronzeHelmet"));
        w.Gui.Hide();
        WalkTo(w, 40f, 2f);
        // The cycle skips the Home row, so Alt+O here switches the outfit off instead of wearing a
        // preset.
        Host.Keys(KeyCode.LeftAlt, KeyCode.O);
        Rest(w, 2f);
        Assert.Equal((null, Host.Hash("BronzeHelmet")), (Host.Data("off"), Host.Vis.m_helmetItem));
        WalkTo(w, 40f, 2f);
        Assert.Equal(("1", Host.Hash("LeatherHelmet")), (Host.Data("off"), Host.Vis.m_helmetItem));
    }

    [Fact]
    public void The_LocationIntro_home_zone_stands_in_for_the_bed_area()
    {
        World w = Host.Reset();
        Chainloader.LoadPlugins(typeof(State).Assembly);
        NewSession();
        try
        {
            SaveHomeLook(w);
            State.InHome = true;
            WalkTo(w, 0f, 2f);
            Assert.Equal("BronzeHelmet|0", Host.Data("Helmet"));
            // z=100 lies far outside any radius, so only InHome keeps the look on.
            WalkTo(w, 100f, 2f);
            Assert.Equal("BronzeHelmet|0", Host.Data("Helmet"));
            State.InHome = false;
            Engine.Run(2f);
            Assert.Null(Host.Data("Helmet"));
        }
        finally
        {
            State.InHome = false;
            Chainloader.PluginInfos.Remove("taltato.locationintro");
            NewSession();
        }
    }

    // The plug-in looks for LocationIntro once per game session; this starts a new session.
    private static void NewSession()
    {
        // Resets the cached lookup through reflection: s_locResolved set to false makes the next
        // check search again, and s_locInHome set to null drops the kept result.
        System.Type home = AccessTools.TypeByName("TALTATO.VanityOutfit.Home");
        AccessTools.Field(home, "s_locResolved").SetValue(null, false);
        AccessTools.Field(home, "s_locInHome").SetValue(null, null);
    }
}
