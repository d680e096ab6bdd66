/*
 * Checks what loading the plug-in sets up. It binds nineteen settings with their defaults and
 * descriptions, and patches exactly the listed game methods under the plug-in's Harmony id.
 */
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void Loader_binds_the_settings_and_applies_every_patch()
    {
        Host.Reset();
        ConfigFile config = Host.Plugin.Config;
        // Adding or removing a setting changes this count.
        Assert.Equal(19, config.Count);
        Assert.True(config.TryGetEntry("Barber", "HoldTime", out ConfigEntry<float> hold));
        Assert.Equal(0.5f, hold.Value);
        Assert.StartsWith("Seconds to hold Use", hold.Description);
        Assert.True(config.TryGetEntry("Home", "Radius", out ConfigEntry<float> radius));
        Assert.Equal(30f, radius.Value);
        Assert.True(config.TryGetEntry("Hotkeys", "CycleOutfit", out ConfigEntry<KeyboardShortcut> key));
        Assert.Equal(KeyCode.O, key.Value.MainKey);
        // Alt+O is the default that the hotkey and home tests press.
        Assert.Equal(new[] { KeyCode.LeftAlt }, key.Value.Modifiers);

        // Names each method whose patch owners include the plug-in's id as Type.Method, then sorts
        // the names ordinally so the result depends neither on patch order nor on culture.
        var patched = Harmony.GetAllPatchedMethods()
            .Where(m => Harmony.GetPatchInfo(m).Owners.Contains("taltato.vanityoutfit"))
            .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, System.StringComparer.Ordinal);
        // The expected names must be kept in the same ordinal order.
        Assert.Equal(new[]
        {
            "Barber.GetHoverText", "Barber.Interact", "FejdStartup.SetupCharacterPreview", "GameCamera.LateUpdate",
            "Hud.UpdateCrosshair", "Humanoid.EquipItem", "Humanoid.SetupVisEquipment", "InventoryGui.Hide",
            "InventoryGui.IsContainerOpen", "InventoryGui.OnRightClickItem", "InventoryGui.OnSelectedItem",
            "InventoryGui.Update", "InventoryGui.UpdateContainer", "InventoryGui.UpdateGamepad",
            "Localization.SetupLanguage", "Player.OnDeath", "Player.OnSpawned", "Player.TakeInput",
            "PlayerController.TakeInput", "VisEquipment.SetChestItem", "VisEquipment.SetHelmetItem",
            "VisEquipment.SetLeftBackItem", "VisEquipment.SetLegItem", "VisEquipment.SetRightBackItem",
            "VisEquipment.SetShoulderItem", "VisEquipment.SetTrinketItem", "VisEquipment.SetUtilityItem",
        }, patched);
    }
}
