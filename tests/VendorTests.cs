/*
 * Tests the vendor purchase. The buy prompt and its colour depend on money. A vendor counts as
 * found by hover, by a ray or within a cone, and a solid collider in between hides it. A purchase
 * happens only when money suffices, and dropped boots get their physics back.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class VendorTests
{
    /// <summary>
    /// The price is shown with a thousands separator: 15000 appears as $15,000.
    /// </summary>
    private const string Prompt = "[9] Buy Water Walking Boots - $15,000";

    /// <summary>
    /// Advances 0.25 seconds of game time and reports whether that output contains the prompt.
    /// </summary>
    private static bool PromptShown() => Game.Run("wait 0.25").Contains(Prompt);

    /// <summary>
    /// Turns the camera only about the vertical axis, since the X and Z angles are zero.
    /// </summary>
    private static void Face(float yaw) => Player.LocalPlayer.CamObject.localRotation = Quaternion.Euler(0f, yaw, 0f);

    [Fact]
    public void TheBuyPromptShowsAtAMoneyVendorOnlyAndRedWhenMoneyIsShort()
    {
        Game.Start();
        Assert.Contains($"[GUI] {Prompt} (RGBA(1.000, 1.000, 1.000, 1.000))", Game.Run("wait 2", "look vendor"));
        // One short of the price, the prompt turns from white to RGBA(1, 0.45, 0.35).
        Assert.Contains($"[GUI] {Prompt} (RGBA(1.000, 0.450, 0.350, 1.000))", Game.Run("money 14999"));
        Assert.DoesNotContain(Prompt, Game.Run("look away"));

        // The fisher is no money vendor, so the key buys nothing and the money stays at 20,000.
        string atFisher = Game.Run("money 20000", "look fisher", "press Alpha9", "status");
        Assert.DoesNotContain(Prompt, atFisher);
        Assert.Contains("money 20,000, holding nothing", atFisher);
    }

    [Fact]
    public void BuyingSpawnsTheBootsIntoTheHandsAndTakesThePriceOnlyWhenMoneySuffices()
    {
        Game.Start();
        Assert.Contains("Purchased Water Walking Boots for $15,000!", Game.Buy());
        Assert.Contains("money 5,000, holding Water Walking Boots", Game.Run("status"));

        int items = Object.FindObjectsByType<Item>().Length;
        string again = Game.Run("press Alpha9", "status");
        Assert.Contains("Not enough money! Need $15,000.", again);
        Assert.Contains("money 5,000", again);
        // A refused purchase spawns no item, so the number of items stays the same.
        Assert.Equal(items, Object.FindObjectsByType<Item>().Length);
    }

    [Fact]
    public void AVendorIsFoundByHoverByRayOrInTheCone()
    {
        Game.Start();
        Game.Run("wait 2", "look vendor");
        // The vendor, once looked at, still counts after the camera turns around. At z -12 it no
        // longer does.
        Face(180f);
        Assert.True(PromptShown());
        Game.Run("goto 0 1 -12");
        Assert.False(PromptShown());

        Game.Run("goto 0 1 -6", "look away");
        // From (0, 1, -6), a yaw of 30 degrees still finds the vendor and 50 does not, so the
        // cone's edge lies between these angles.
        Face(30f);
        Assert.True(PromptShown());
        Face(50f);
        Assert.False(PromptShown());

        GameObject.Find("vendor").GetComponent<NPC>().MouthPosForItems.position = new Vector3(0f, 2.5f, 20f);
        Face(0f);
        Assert.True(PromptShown());
        // The wall covers x -1 to 1, y 1 to 3 and z -4.6 to -4.4. It stands between the player at
        // z -6 and the moved mouth point at z 20, and as a solid collider it hides the vendor. As
        // a trigger it is ignored.
        var wall = new GameObject("wall");
        wall.transform.position = new Vector3(0f, 2f, -4.5f);
        BoxCollider collider = wall.AddComponent<BoxCollider>();
        collider.size = new Vector3(2f, 2f, 0.2f);
        Assert.False(PromptShown());
        collider.isTrigger = true;
        Assert.True(PromptShown());
    }

    [Fact]
    public void DroppedBootsGetTheirCollidersAndBodyBack()
    {
        Game.Start();
        Game.Buy();
        Assert.Matches("In the world: Water Walking Boots .*colliders on, body free, renderers on", Game.Run("drop", "status"));

        Item boots = Object.FindObjectsByType<Item>().Single(i => i.GetName() == "Water Walking Boots");
        // Turning the colliders off and the body kinematic is undone within 0.25 seconds, so the
        // plug-in puts them back on its own.
        foreach (Collider collider in boots.GetComponentsInChildren<Collider>(true))
            collider.enabled = false;
        boots.GetComponent<Rigidbody>().isKinematic = true;
        Assert.Matches("In the world: Water Walking Boots .*colliders on, body free", Game.Run("wait 0.25", "status"));
    }
}
