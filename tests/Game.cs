using System.IO;
using System.Linq;
using WaterWalkingBoots;
using Xunit;

// The engine stand-in holds one scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example's host, as a user would from its standard input.</summary>
internal static class Game
{
    private static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");

    /// <summary>A fresh level and plug-in, with this .cfg text or none.</summary>
    public static string Start(string config = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.Delete(ConfigPath);
        if (config != null)
            File.WriteAllText(ConfigPath, config);
        BootsItemRuntime.BootsActive = false;
        return Host.Start();
    }

    public static string Run(params string[] commands) => string.Concat(commands.Select(Host.Run));

    public static string Buy() => Run("wait 2", "look vendor", "press Alpha9");
}
