// Stand-in for the game's own code (Assembly-CSharp.dll), written from what the plug-in calls: the
// player, items, NPCs, money and the hotbar slot. The methods the plug-in patches are kept from
// inlining, so a patch reaches every caller.
// The game fills its serialized fields from its own data; here the level and reflection do.
#pragma warning disable CS0649
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public sealed class Player : MonoBehaviour
{
    public static Player LocalPlayer { get; internal set; }

    public PlayerHolding Holding = new();
    public Rigidbody Rigidbody;
    public Transform CamObject;
    public PlayerMovement Movement;
    public InventorySlot HotbarSlot;
    public Transform Transform => transform;
}

public sealed class PlayerHolding
{
    public Item HeldItem;
}

public sealed class PlayerMovement : MonoBehaviour
{
    private bool _isSwimming;

    public bool IsSwimming => _isSwimming;

    private void FixedUpdate() => UnderWaterCheck();

    // The player's position is at its feet.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UnderWaterCheck() => _isSwimming = transform.position.y < WaterManager.GetWaterHeight(transform.position);
}

public static class WaterManager
{
    internal static float _waterHeight;

    public static float GetWaterHeight(Vector3 position) => _waterHeight;
}

public class Item : MonoBehaviour
{
    internal byte _id;
    internal Collider _pickUpCollider;
    internal Collider[] _worldColliders;
    internal HandTransforms _handTransformsRight, _handTransformsLeft;
    internal Mesh _mesh;
    private Player _holder;

    public byte ID => _id;
    public HandTransforms HandTransformsRight => _handTransformsRight;
    public HandTransforms HandTransformsLeft => _handTransformsLeft;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetName() => gameObject.name;

    /// <summary>
    /// Puts the item into the player's hands and hotbar slot, its body kinematic and its colliders
    /// off. With no player it leaves the hands and slot and stays as it is in the world.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSyncedHolder(Player player, bool asServer)
    {
        if (_holder != null && _holder.Holding.HeldItem == this)
            _holder.Holding.HeldItem = null;
        if (_holder != null && _holder.HotbarSlot.Item == this)
            _holder.HotbarSlot.SetItem(null);
        _holder = player;
        if (player == null)
            return;
        player.Holding.HeldItem = this;
        player.HotbarSlot.SetItem(this);
        GetComponent<Rigidbody>().isKinematic = true;
        if (_pickUpCollider != null)
            _pickUpCollider.enabled = false;
        foreach (Collider collider in _worldColliders ?? new Collider[0])
            collider.enabled = false;
    }
}

public sealed class HandTransforms
{
    public HandTransforms(bool enabled, Vector3 position, Quaternion rotation, Quaternion[] fingerRots, Transform target) =>
        FingerRots = fingerRots;

    public Quaternion[] FingerRots;
}

public sealed class ItemExtraRigidbody : MonoBehaviour { }

public sealed class RigidbodySync : MonoBehaviour { }

public sealed class ItemManager : MonoBehaviour
{
    public static ItemManager Instance { get; private set; }

    private void Awake() => Instance = this;

    public Item SpawnNewItem(Item item, Vector3 position, Quaternion rotation) =>
        Instantiate(item.gameObject, position, rotation).GetComponent<Item>();
}

public static class GameInfo
{
    internal static Dictionary<byte, Item> _allItems = new();
    internal static Dictionary<byte, Item> _idToSpawnable = new();
    internal static Dictionary<string, Item> _nameToSpawnable = new();

    public static LayerMask LevelLayer, CanJumpOnLayers;
}

public enum QuestType { Fish, Money }

public sealed class NPCQuest
{
    public QuestType Type;
}

public sealed class NPC : MonoBehaviour
{
    internal List<NPCQuest> _quests = new();
    public Transform MouthPosForItems;
}

public sealed class Interactable : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnStartHover() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnStopHover() { }
}

public static class MoneyManager
{
    public static int Money;

    public static void AddMoney(int amount, Player player) => Money += amount;
}

public sealed class InventorySlot : MonoBehaviour
{
    internal RawImage _itemImage;
    internal MeshFilter _filter;

    public Item Item { get; private set; }

    /// <summary>Shows the item's mesh as the slot's 3D preview, or nothing for no item.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetItem(Item item)
    {
        Item = item;
        _filter.sharedMesh = item == null ? null : item._mesh;
        _itemImage.enabled = item != null;
    }
}
