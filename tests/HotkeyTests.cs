/*
 * Checks the CycleOutfit shortcut, which is Alt+O by default. With presets saved, each press wears
 * the next one, then the real gear, then wraps around. With no presets it only switches the outfit
 * off and on. Cycle presses the shortcut and returns the centre message.
 */
using UnityEngine;
using Xunit;

public class HotkeyTests
{
    private static string Cycle()
    {
        Host.Keys(KeyCode.LeftAlt, KeyCode.O);
        return MessageHud.instance.m_centerText;
    }

    [Fact]
    public void The_hotkey_cycles_the_presets_then_the_real_gear()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        Host.Click(Host.Item("BronzeHelmet"));
        Host.Press(Host.Buttons(0)[1]);
        TextInput.instance.OnEnter("");
        Host.Click(Host.Item("BronzeChest"));
        Host.Press(Host.Buttons(2)[1]);
        TextInput.instance.OnEnter("Work");
        // Row 4 is the Home row, which the cycle skips even though it is saved.
        Host.Press(Host.Buttons(4)[1]);
        TextInput.instance.OnEnter("");
        // Clearing the helmet leaves the outfit empty, so Preset 1 shows its helmet over the real
        // tunic.
        Host.Click(w.Gui.m_containerGrid, 0);
        w.Gui.Hide();

        Assert.Equal("Preset 1", Cycle());
        Assert.Equal((Host.Hash("BronzeHelmet"), Host.Hash("LeatherTunic")), (Host.Vis.m_helmetItem, Host.Vis.m_chestItem));
        Assert.Equal("Work", Cycle());
        Assert.Equal(Host.Hash("BronzeChest"), Host.Vis.m_chestItem);
        Assert.Equal("Real equipment", Cycle());
        Assert.Equal((Host.Hash("LeatherHelmet"), Host.Hash("LeatherTunic")), (Host.Vis.m_helmetItem, Host.Vis.m_chestItem));
        Assert.Equal("Preset 1", Cycle());

        // Neither plain O nor Alt+O pressed while chat has focus cycles, so the Preset 1 helmet
        // stays.
        Host.Keys(KeyCode.O);
        Chat.instance.m_focused = true;
        Cycle();
        Assert.Equal("BronzeHelmet|0", Host.Data("Helmet"));
    }

    [Fact]
    public void Without_presets_the_hotkey_turns_the_outfit_off_and_on()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        Host.Click(Host.Item("BronzeHelmet"));
        w.Gui.Hide();
        Assert.Equal("Real equipment", Cycle());
        Assert.Equal(Host.Hash("LeatherHelmet"), Host.Vis.m_helmetItem);
        Host.OpenMenu();
        // The open menu draws the outfit even while it is off; hiding the menu returns to the real
        // gear.
        Assert.Equal(Host.Hash("BronzeHelmet"), Host.Vis.m_helmetItem);
        w.Gui.Hide();
        Assert.Equal(Host.Hash("LeatherHelmet"), Host.Vis.m_helmetItem);
        Assert.Equal("Outfit", Cycle());
        Assert.Equal(Host.Hash("BronzeHelmet"), Host.Vis.m_helmetItem);
    }
}
