/*
 * Checks that the hover hint and the menu follow the selected Localization language. French
 * translates the labels, while Trinket stays in English. An unknown language falls back to
 * English, and the finally block restores English for later tests.
 */
using TMPro;
using Xunit;

public class WordsTests
{
    [Fact]
    public void The_menu_and_hover_hint_follow_the_selected_language()
    {
        World w = Host.Reset();
        try
        {
            Localization.instance.SetupLanguage("French");
            w.Player.m_hovering = w.Barber.gameObject;
            UnityEngine.Engine.Frame();
            Assert.EndsWith("\n[<color=yellow><b>E</b></color>] Maintenir : Tenue", w.Hud.m_hoverName.text);
            Host.OpenMenu();
            Assert.Equal("Tenue", w.Gui.m_containerName.text);
            Assert.Equal("Masquer Strength belt", Host.Ui("VanityBeltPanel/VanityBeltPanelToggle").GetComponentInChildren<TMP_Text>().text);
            Assert.Equal("Trinket", w.Gui.m_containerGrid.transform.GetChild(4).GetComponent<InventoryElement>().m_amount.text);

            // An unknown language name brings back the English title on the next frame.
            Localization.instance.SetupLanguage("Klingon");
            UnityEngine.Engine.Frame();
            Assert.Equal("Outfit", w.Gui.m_containerName.text);
        }
        finally { Localization.instance.SetupLanguage("English"); }
    }
}
