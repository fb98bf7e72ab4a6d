// Stand-in for the game's level: one call builds the scene that the example and the tests use, on
// an empty scene each time. Water lies at y = 0; the player stands on a dock above it with a money
// vendor in front and a fisher with no money quest to its right.
using FishNet.Managing;
using UnityEngine;
using UnityEngine.UI;

public static class Level
{
    public const int LevelLayer = 6;

    public static void Load()
    {
        Engine.Reset();
        WaterManager._waterHeight = 0f;
        GameInfo.LevelLayer = new LayerMask { value = 1 << LevelLayer };
        GameInfo.CanJumpOnLayers = new LayerMask { value = 1 | 1 << LevelLayer };
        MoneyManager.Money = 20000;

        var dock = new GameObject("dock") { layer = LevelLayer };
        dock.transform.position = new Vector3(0f, 0.5f, -4f);
        dock.AddComponent<BoxCollider>().size = new Vector3(4f, 1f, 8f);

        GameObject playerObject = Body("player", new Vector3(0f, 1f, -6f));
        Player player = playerObject.AddComponent<Player>();
        player.Rigidbody = playerObject.AddComponent<Rigidbody>();
        player.Movement = playerObject.AddComponent<PlayerMovement>();
        player.CamObject = new GameObject("camera").transform;
        player.CamObject.SetParent(playerObject.transform, false);
        player.CamObject.localPosition = new Vector3(0f, 1.6f, 0f);
        var slotObject = new GameObject("hotbar slot");
        player.HotbarSlot = slotObject.AddComponent<InventorySlot>();
        player.HotbarSlot._filter = slotObject.AddComponent<MeshFilter>();
        player.HotbarSlot._itemImage = slotObject.AddComponent<RawImage>();
        player.HotbarSlot._itemImage.texture = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = "slot preview" };
        player.HotbarSlot._itemImage.enabled = false;
        Player.LocalPlayer = player;

        Npc("vendor", new Vector3(0f, 1f, -3f), QuestType.Money);
        Npc("fisher", new Vector3(1.5f, 1f, -7f), QuestType.Fish);

        GameObject rod = GameObject.CreatePrimitive(PrimitiveType.Cube);
        rod.name = "Fishing Rod";
        rod.transform.position = new Vector3(1f, 1.05f, -5f);
        rod.transform.localScale = new Vector3(0.1f, 0.1f, 1.2f);
        rod.AddComponent<Rigidbody>();
        Item item = rod.AddComponent<Item>();
        item._id = 1;
        item._worldColliders = new[] { rod.GetComponent<Collider>() };
        item._mesh = rod.GetComponent<MeshFilter>().sharedMesh;
        GameInfo._allItems = new() { [1] = item };
        GameInfo._idToSpawnable = new() { [1] = item };
        GameInfo._nameToSpawnable = new() { ["fishingrod"] = item };

        new GameObject("item manager").AddComponent<ItemManager>();
        new GameObject("network manager").AddComponent<NetworkManager>();
    }

    private static void Npc(string name, Vector3 position, QuestType quest)
    {
        GameObject npcObject = Body(name, position);
        npcObject.AddComponent<Interactable>();
        NPC npc = npcObject.AddComponent<NPC>();
        npc._quests.Add(new NPCQuest { Type = quest });
        npc.MouthPosForItems = new GameObject("mouth").transform;
        npc.MouthPosForItems.SetParent(npcObject.transform, false);
        npc.MouthPosForItems.localPosition = new Vector3(0f, 1.5f, 0.3f);
    }

    // An object standing at its feet with a person-sized body collider.
    private static GameObject Body(string name, Vector3 feet)
    {
        var body = new GameObject(name);
        body.transform.position = feet;
        BoxCollider collider = body.AddComponent<BoxCollider>();
        collider.center = new Vector3(0f, 0.9f, 0f);
        collider.size = new Vector3(0.6f, 1.8f, 0.6f);
        return body;
    }
}
