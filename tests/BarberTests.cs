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
        Host.Hold("Use", 0.2f);
        Assert.Equal(uses + 1, w.Barber.m_uses);
        Assert.False(InventoryGui.IsVisible());

        Host.Hold("Use", 0.6f);
        Assert.True(InventoryGui.IsVisible());
        Assert.Equal(uses + 1, w.Barber.m_uses);
        Assert.DoesNotContain("[Warning", Host.Log.ToString());
    }
}
