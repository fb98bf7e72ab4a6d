/*
 * Checks how the plug-in creates the boots item once the game's item table is loaded. The tests
 * reach GameInfo's static dictionaries by reflection, then drive the host through Game.Start and
 * Game.Run. They cover the boots' entries in the item, ID and name tables and in FishNet's
 * spawnable prefabs, the held name, the scale of the embedded model, the choice of item ID and the
 * wait for the table to fill.
 */
using System.Collections;
using System.Text.RegularExpressions;
using FishNet;
using FishNet.Object;
using HarmonyLib;
using UnityEngine;
using WaterWalkingBoots;
using Xunit;

public class ForgeTests
{
    /// <summary>
    /// The field is cast to the non-generic IDictionary so the tests can read and write it without
    /// naming its types. The keys are bytes, so an int key such as 231 would not match, which is
    /// why every lookup casts to byte.
    /// </summary>
    private static IDictionary Table(string name) => (IDictionary)AccessTools.Field(typeof(GameInfo), name).GetValue(null);

    [Fact]
    public void ForgedBootsJoinTheTablesAndSpawnablesAndAreNamedWhenHeld()
    {
        Game.Start();
        string log = Game.Run("wait 2");

        Assert.Contains("WATER WALKING BOOTS READY: Item ID 231. Purchase from any money vendor.", log);
        Assert.Contains("Registered Water Walking Boots with FishNet spawnables.", log);
        Assert.DoesNotContain("Warning", log);
        var boots = (Item)Table("_allItems")[(byte)231];
        // Assert.Same checks that both spawnable tables hold the very object stored in the item
        // table, not copies of it.
        Assert.Same(boots, Table("_idToSpawnable")[(byte)231]);
        Assert.Same(boots, Table("_nameToSpawnable")["waterwalkingboots"]);
        Assert.Contains(boots.GetComponent<NetworkObject>(), InstanceFinder.NetworkManager.SpawnablePrefabs.Prefabs);
        // The stub's ImageConversion.LoadImage takes only the size from the PNG header, so this
        // width of 64 is all the embedded texture shows here.
        Assert.Equal(64, boots.GetComponent<BootsWorldVisualKeeper>().SourceTexture.width);
        Assert.Equal("Water Walking Boots", boots.GetName());

        // Looking at the vendor and pressing the purchase key buys the boots into the hand, while
        // the fishing rod stays in the world.
        string status = Game.Run("look vendor", "press Alpha9", "status");
        Assert.Contains("holding Water Walking Boots", status);
        Assert.Contains("In the world: Fishing Rod", status);
    }

    [Fact]
    public void TheEmbeddedModelIsScaledTo042HighWithItsBaseAtZero()
    {
        Game.Start();
        Game.Run("wait 2");

        Mesh mesh = ((Item)Table("_allItems")[(byte)231]).GetComponentInChildren<MeshFilter>(true).sharedMesh;
        Assert.Equal("Water Walking Boots supplied GLB", mesh.name);
        // Both values are compared to 4 decimal places, and the bounds come from the stub's
        // RecalculateBounds over the mesh's vertices.
        Assert.Equal(0.42f, mesh.bounds.size.y, 4);
        Assert.Equal(0f, mesh.bounds.min.y, 4);
    }

    [Fact]
    public void TheIdIsTheFirstFreeFrom231AndNoneFreeStopsForging()
    {
        Game.Start();
        object rod = Table("_allItems")[(byte)1];
        // Taking ID 231 with the rod's entry makes 232 the first free ID.
        Table("_allItems")[(byte)231] = rod;
        Assert.Contains("Item ID 232.", Game.Run("wait 1"));

        Game.Start();
        // Every ID from 231 up to 255, the largest byte, is taken, so no ID is left.
        for (int id = 231; id <= 255; id++)
            Table("_allItems")[(byte)id] = rod;
        string log = Game.Run("wait 3");
        // Over 3 seconds the message must appear exactly once, so running out of IDs is logged
        // once and not on every later attempt.
        Assert.Single(Regex.Matches(log, "No free custom Item ID was available."));
        Assert.DoesNotContain("READY", log);
    }

    [Fact]
    public void ForgingWaitsForTheItemTable()
    {
        Game.Start();
        IDictionary items = Table("_allItems");
        object rod = items[(byte)1];
        // While the table is empty, nothing is created for 2 seconds of game time.
        items.Clear();
        Assert.DoesNotContain("READY", Game.Run("wait 2"));

        items[(byte)1] = rod;
        // Once the table holds an entry again, the boots appear within 1.1 seconds and still take
        // 231.
        Assert.Contains("READY: Item ID 231.", Game.Run("wait 1.1"));
    }
}
