/*
 * Registers the plugin with BepInEx and binds its configuration entries to static fields that
 * other code reads. It then creates a persistent object carrying the BootsItemRuntime component.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace WaterWalkingBoots;

/// <summary>
/// BepInProcess limits loading to the named game executable.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
[BepInProcess("How to Fish.exe")]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "torridex.howtofish.waterwalkingboots";
    public const string Name = "Water Walking Boots";
    public const string Version = "0.3.16";
    /// <summary>
    /// These fields are static so other classes can log and read settings, and all of them are set
    /// in Awake.
    /// </summary>
    internal static ManualLogSource Log;
    internal static ConfigEntry<KeyCode> PurchaseKey, ToggleKey;
    internal static ConfigEntry<int> PurchasePrice;
    internal static ConfigEntry<float> SurfacePadding;

    private void Awake()
    {
        Log = Logger;
        PurchaseKey = Config.Bind("Vendor", "PurchaseKey", KeyCode.Alpha9,
            "Buy Water Walking Boots while at a vendor.");
        PurchasePrice = Config.Bind("Vendor", "PurchasePrice", 15000,
            "Price of Water Walking Boots at vendors.");
        ToggleKey = Config.Bind("Controls", "ToggleKey", KeyCode.E,
            "Toggle Water Walking Boots ON/OFF while the boots are held.");
        // AcceptableValueRange keeps the padding between 0 and 0.25.
        SurfacePadding = Config.Bind("WaterWalking", "SurfacePadding", 0.12f,
            new ConfigDescription("How far above the water surface the player's feet are held.",
            new AcceptableValueRange<float>(0f, 0.25f)));
        var holder = new GameObject("WaterWalkingBootsRuntime");
        // The holder survives scene loads, so the runtime component stays active across scene
        // changes.
        DontDestroyOnLoad(holder);
        holder.AddComponent<BootsItemRuntime>();
        Logger.LogInfo("Water Walking Boots " + Version + " loaded. Purchase the boots " +
                       "from any money vendor with 9.");
    }
}
