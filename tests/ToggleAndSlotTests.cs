/*
 * Tests the key that switches the held boots on and off, and the hotbar slot. The key works only
 * while the boots are in hand and follows the ToggleKey setting. The slot shows the boots' icon
 * and its indicator, and it gets its own look back when another item or nothing fills it.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToggleAndSlotTests
{
    [Fact]
    public void TheToggleKeySwitchesHeldBootsAndTheSlotIndicator()
    {
        Game.Start();
        // Game.Buy waits, looks at the vendor and presses Alpha9, so the boots are in hand and the
        // hint shows them as off.
        Assert.Contains("[GUI] E: Activate Boots   [OFF]", Game.Buy());

        string on = Game.Run("press E", "status");
        Assert.Contains("Water Walking Boots ON", on);
        Assert.Contains("[GUI] E: Deactivate Boots   [ON]", on);
        Assert.Contains("indicator lit", on);

        string off = Game.Run("press E", "status");
        Assert.Contains("[GUI] E: Activate Boots   [OFF]", off);
        Assert.Contains("indicator dark", off);
    }

    [Fact]
    public void TheKeyDoesNothingWithoutTheBootsInHandAndFollowsTheSetting()
    {
        Game.Start("[Controls]\nToggleKey = F\n");
        // The substring "Water Walking Boots O" matches both the ON and the OFF message, so one
        // check proves that no toggle happened at all.
        Assert.DoesNotContain("Water Walking Boots O", Game.Run("wait 2", "press F"));
        Assert.Contains("[GUI] F: Activate Boots   [OFF]", Game.Run("look vendor", "press Alpha9"));
        // With the key set to F, the default E no longer toggles.
        Assert.DoesNotContain("Water Walking Boots O", Game.Run("press E"));

        // Stowed boots neither toggle nor show the hint, and holding them again brings the hint
        // back.
        string stowed = Game.Run("stow", "press F");
        Assert.DoesNotContain("Water Walking Boots O", stowed);
        Assert.DoesNotContain("Activate Boots", stowed);
        Assert.Contains("F: Activate Boots", Game.Run("hold"));
        Assert.Contains("Water Walking Boots ON", Game.Run("press F"));
    }

    [Fact]
    public void TheBootsSlotShowsTheIconAndOtherItemsGetTheSlotsOwnLookBack()
    {
        Game.Start();
        Game.Buy();
        Assert.Contains("Hotbar slot: Water Walking Boots, image WWBootsIconTexture, preview none", Game.Run("status"));
        // After a drop the slot is empty, shows its own preview image again and has no indicator.
        Assert.Contains("Hotbar slot: empty, image slot preview, preview none, indicator none", Game.Run("drop", "status"));
    }

    [Fact]
    public void TheSlotsOwnLookIsCapturedOnceAndGivenBack()
    {
        Game.Start();
        Game.Buy();
        InventorySlot slot = Player.LocalPlayer.HotbarSlot;
        // Setting the boots a second time must not replace the saved look with the boots' icon.
        // Otherwise the rod, set next, would not get the preview texture, the raycast target and
        // the Cube mesh back.
        slot.SetItem(Player.LocalPlayer.Holding.HeldItem);
        slot.SetItem(GameObject.Find("Fishing Rod").GetComponent<Item>());

        RawImage image = slot.GetComponent<RawImage>();
        Assert.Equal("slot preview", image.texture.name);
        Assert.True(image.raycastTarget);
        Assert.Equal("Cube", slot.GetComponent<MeshFilter>().sharedMesh.name);
        // GetComponentInChildren(true) also searches inactive children, so this proves the
        // indicator is removed, not only hidden.
        Assert.Null(slot.GetComponentInChildren<WaterWalkingBoots.WaterBootsSlotIndicator>(true));
    }
}
