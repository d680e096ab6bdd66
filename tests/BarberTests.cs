/*
 * Drives the barber station through the host's timed input. A Use press shorter than the hold time
 * counts as one use, and a longer hold opens the outfit menu without adding a use. Use pressed
 * with AltPlace held still reaches the station, and the hover hint lists the hold line only within
 * reach.
 */
using UnityEngine;
using Xunit;

public class BarberTests
{
    [Fact]
    public void A_tap_reaches_the_station_and_a_hold_opens_the_menu()
    {
        World w = Host.Reset();
        int uses = w.Barber.m_uses;
        w.Player.m_hovering = w.Barber.gameObject;
        // 0.2 s is under the 0.5 s HoldTime default, so the release counts as a tap.
        Host.Hold("Use", 0.2f);
        Assert.Equal(uses + 1, w.Barber.m_uses);
        Assert.False(InventoryGui.IsVisible());

        Host.Hold("Use", 0.6f);
        Assert.True(InventoryGui.IsVisible());
        Assert.Equal(uses + 1, w.Barber.m_uses);
        Assert.DoesNotContain("[Warning", Host.Log.ToString());
    }

    [Fact]
    public void Alt_use_passes_through_and_the_hint_shows_only_within_reach()
    {
        World w = Host.Reset();
        int uses = w.Barber.m_uses;
        w.Player.m_hovering = w.Barber.gameObject;
        ZInput.SetButton("AltPlace", true);
        ZInput.SetButton("Use", true);
        Engine.Frame();
        Assert.Equal(uses + 1, w.Barber.m_uses);
        ZInput.SetButton("Use", false);
        ZInput.SetButton("AltPlace", false);
        Engine.Frame();
        Assert.Equal(uses + 1, w.Barber.m_uses);

        Assert.Equal("Barber station\n[<color=yellow><b>E</b></color>] Use\n[<color=yellow><b>E</b></color>] Hold: Outfit", w.Hud.m_hoverName.text);
        w.Player.transform.position = new Vector3(0f, 0f, -1.5f);
        Engine.Frame();
        Assert.Equal("Barber station\n[<color=yellow><b>E</b></color>] Use", w.Hud.m_hoverName.text);
    }
}
