/*
 * Tests the boots' support on water. While they are on, the feet are held at the surface plus the
 * padding, whose floor is 0.12. Nothing happens more than 3 above the water or deeper than 2.5. A
 * fast fall is stopped only close to the surface, only the local player stops swimming, and the
 * surface object takes a jumpable layer.
 */
using UnityEngine;
using WaterWalkingBoots;
using Xunit;

public class WaterWalkingTests
{
    private const string Surface = "WaterWalkingBoots_Surface";

    /// <summary>
    /// Starts fresh with the given config, buys the boots and presses E to switch them on.
    /// </summary>
    private static void BootsOn(string config = null)
    {
        Game.Start(config);
        Game.Buy();
        Game.Run("press E");
    }

    [Fact]
    public void BootsOnHoldTheFeetAtTheSurfaceAndOffThePlayerSwims()
    {
        BootsOn();
        // From y -0.5 the feet are lifted to 0.12, the padding floor, so the player does not swim.
        Assert.Contains("Position (6.00, 0.12, -4.00), swimming False", Game.Run("goto 6 -0.5 -4", "wait 1", "status"));
        // Stowing the boots does not stop the support while they stay on.
        Assert.Contains("Position (6.00, 0.12, -4.00), swimming False", Game.Run("stow", "wait 1", "status"));

        Game.Run("hold", "press E");
        // Once the boots are off, the player stays at -0.5 and swims.
        Assert.Contains("Position (6.00, -0.50, -4.00), swimming True", Game.Run("goto 6 -0.5 -4", "wait 1", "status"));
    }

    [Fact]
    public void NothingIsLiftedFartherThan3FromTheWaterOrDeeperThan2AndAHalf()
    {
        BootsOn();
        Assert.Contains("Position (6.00, 5.00, -4.00)", Game.Run("goto 6 5 -4", "wait 1", "status"));
        // At y 5 no surface object is created at all.
        Assert.Null(GameObject.Find(Surface));
        // At -2.7, deeper than 2.5, the player is left where they are.
        Assert.Contains("Position (6.00, -2.70, -4.00)", Game.Run("goto 6 -2.7 -4", "wait 1", "status"));
    }

    [Fact]
    public void ThePaddingIsTheSettingWithAFloorOf012()
    {
        BootsOn("[WaterWalking]\nSurfacePadding = 0.2\n");
        // A padding of 0.2 gives 0.20. The next run's 0.05 is raised to the 0.12 floor.
        Assert.Contains("Position (6.00, 0.20, -4.00)", Game.Run("goto 6 -0.5 -4", "wait 1", "status"));

        BootsOn("[WaterWalking]\nSurfacePadding = 0.05\n");
        Assert.Contains("Position (6.00, 0.12, -4.00)", Game.Run("goto 6 -0.5 -4", "wait 1", "status"));
    }

    [Fact]
    public void AFastFallIsStoppedOnlyNearTheSurface()
    {
        BootsOn();
        Rigidbody body = Player.LocalPlayer.Rigidbody;
        Game.Run("goto 6 1 -4");
        body.linearVelocity = new Vector3(1f, -3f, 0f);
        Game.Run("wait 0.02");
        // At y 1 the downward speed of 3 is cut to zero after 0.02 seconds and the sideways speed
        // of 1 is kept. At y 2 the velocity is left as it was, so "near" ends between 1 and 2.
        Assert.Equal(new Vector3(1f, 0f, 0f), body.linearVelocity);

        Game.Run("goto 6 2 -4");
        body.linearVelocity = new Vector3(1f, -3f, 0f);
        Game.Run("wait 0.02");
        Assert.Equal(new Vector3(1f, -3f, 0f), body.linearVelocity);
    }

    [Fact]
    public void OnlyTheSupportedLocalPlayerStopsSwimming()
    {
        BootsOn();
        var other = new GameObject("other swimmer");
        other.transform.position = new Vector3(6f, -0.5f, -8f);
        PlayerMovement otherMovement = other.AddComponent<PlayerMovement>();
        Game.Run("goto 6 -0.5 -4", "wait 1");

        Assert.True(BootsItemRuntime.WaterSurfaceSupportActive);
        Assert.False(Player.LocalPlayer.Movement.IsSwimming);
        // The other swimmer is at the same depth but is not the local player, so it keeps
        // swimming.
        Assert.True(otherMovement.IsSwimming);
    }

    [Fact]
    public void ThePlatformTakesAJumpableLevelLayer()
    {
        BootsOn();
        Game.Run("goto 6 -0.5 -4", "wait 0.1");
        // By default the surface object takes the level layer.
        Assert.Equal(Level.LevelLayer, GameObject.Find(Surface).layer);

        BootsOn();
        // A mask of 1 << 9, which is 512, allows jumping only on layer 9, so the surface object
        // takes layer 9.
        GameInfo.CanJumpOnLayers = new LayerMask { value = 1 << 9 };
        Game.Run("goto 6 -0.5 -4", "wait 0.1");
        Assert.Equal(9, GameObject.Find(Surface).layer);
    }
}
