/*
 * Starts the plug-in with a .cfg that sets the price and padding, and checks the load log, the
 * values read back, the default keys and the runtime object that is created.
 */
using UnityEngine;
using WaterWalkingBoots;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadingBindsTheSettingsKeepsARuntimeAndLogs()
    {
        string log = Game.Start("[Vendor]\nPurchasePrice = 900\n[WaterWalking]\nSurfacePadding = 0.9\n");

        Assert.Contains("[Info : Water Walking Boots] Water Walking Boots 0.3.16 loaded.", log);
        Assert.Equal(900, Plugin.PurchasePrice.Value);
        Assert.Equal(0.25f, Plugin.SurfacePadding.Value);
        Assert.Equal(KeyCode.Alpha9, Plugin.PurchaseKey.Value);
        Assert.Equal(KeyCode.E, Plugin.ToggleKey.Value);
        Assert.NotNull(GameObject.Find("WaterWalkingBootsRuntime").GetComponent<BootsItemRuntime>());
    }
}
