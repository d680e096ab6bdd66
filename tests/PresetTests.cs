/*
 * Checks the five preset rows. Save asks for a name through the text prompt, trims it and shows
 * the saved pieces, and Wear puts the preset back on the outfit. A blank name leaves the row
 * unchanged, and Delete needs a second press within three seconds. Title reads a row's name label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PresetTests
{
    /// <summary>
    /// Column indices into a row's buttons as returned by Host.Buttons.
    /// </summary>
    private const int Wear = 0, Save = 1, Delete = 2;

    private static TMP_Text Title(int n) => Host.Ui("VanityPreset" + n + "/container_name").GetComponent<TMP_Text>();

    [Fact]
    public void Save_names_the_preset_through_the_prompt_and_select_wears_it_back()
    {
        World w = Host.Reset();
        Host.OpenMenu();
        Host.Click(Host.Item("BronzeHelmet"));
        Host.Toggle("VanityOutfitRow/VanityHide1", true);
        Host.Press(Host.Buttons(0)[Save]);
        Assert.True(TextInput.IsVisible());
        // The prompt offers Preset 1 as the default name, with a 24-character limit.
        Assert.Equal(("Outfit name", 24, "Preset 1"), (TextInput.instance.m_topic, TextInput.instance.m_charLimit, TextInput.instance.m_text));
        // Surrounding spaces are trimmed, which leaves Battle.
        TextInput.instance.OnEnter("  Battle  ");
        Engine.Frame();
        Assert.Equal("Battle", Title(0).text);
        InventoryElement slot = Host.Ui("VanityPreset0").GetComponentsInChildren<InventoryElement>()[0];
        Assert.Equal("BronzeHelmet0", slot.m_icon.sprite.name);
        Assert.Equal("Hidden", Host.Ui("VanityPreset0").GetComponentsInChildren<InventoryElement>()[1].m_amount.text);

        Host.Click(w.Gui.m_containerGrid, 0);
        Host.Toggle("VanityOutfitRow/VanityHide1", false);
        Host.Press(Host.Buttons(0)[Wear]);
        Assert.Equal("BronzeHelmet|0", Host.Data("Helmet"));
        Assert.Equal("1", Host.Data("Chest.hide"));
        Assert.Equal("BronzeHelmet0", w.Gui.m_containerGrid.transform.GetChild(0).GetComponent<InventoryElement>().m_icon.sprite.name);

        Host.Click(w.Gui.m_containerGrid, 0);
        Host.Press(Host.Buttons(0)[Save]);
        // A name of only spaces saves nothing, so the title stays Battle.
        TextInput.instance.OnEnter("   ");
        Engine.Frame();
        Assert.Equal("Battle", Title(0).text);
        Assert.False(Host.Player.m_customData.ContainsKey("taltato.vanity.p0.Helmet"));
    }

    [Fact]
    public void Delete_needs_a_second_press_within_three_seconds()
    {
        Host.Reset();
        Host.Set("Presets", "PanelScale", 3f);
        Host.OpenMenu();
        Host.Set("Presets", "PanelScale", 1f);
        // The panel was built while PanelScale was 3, which gives scale 2 here; setting 1 after
        // opening does not rescale the open panel.
        Assert.Equal(new Vector3(2f, 2f, 1f), Host.Ui("VanityPreset0").localScale);
        Assert.Equal(("Empty", 0.5f, 0.4f), (Title(1).text, Title(1).alpha, Host.Buttons(1)[Wear].GetComponentInChildren<TMP_Text>().alpha));
        Assert.Equal("Home", Title(4).text);
        // On empty row 3, Wear and Delete do nothing: the title stays Empty and the label stays
        // Delete.
        Host.Press(Host.Buttons(3)[Wear]);
        Host.Press(Host.Buttons(3)[Delete]);
        Assert.Equal(("Empty", "Delete"), (Title(3).text, Host.Buttons(3)[Delete].GetComponentInChildren<TMP_Text>().text));
        Assert.Equal("mapicon_icon1", Host.Ui("VanityPreset4/HomeIcon").GetComponent<Image>().sprite.name);
        Host.Press(Host.Buttons(1)[Save]);
        TextInput.instance.OnEnter("");
        Engine.Frame();
        Assert.Equal("Preset 2", Title(1).text);

        TMP_Text label = Host.Buttons(1)[Delete].GetComponentInChildren<TMP_Text>();
        // The first press only arms Delete and shows Sure?. After 3.1 s the label reverts, so the
        // next press arms it again, and only the third press, inside the window, empties the row.
        Host.Press(Host.Buttons(1)[Delete]);
        Assert.Equal("Sure?", label.text);
        Engine.Run(3.1f);
        Assert.Equal("Delete", label.text);
        Host.Press(Host.Buttons(1)[Delete]);
        Assert.Equal("Preset 2", Title(1).text);
        Host.Press(Host.Buttons(1)[Delete]);
        Assert.Equal("Empty", Title(1).text);
    }
}
