// The start: a console host that does the game's and the mod loader's part and no more. It loads
// the level, loads the plug-in as BepInEx would, then runs one command a line from standard input
// and prints what each one logged and the GUI boxes of the last frame.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WaterWalkingBoots;

public static class Host
{
    private const float FrameLength = 1f / 60f;
    private static Interactable _hovered;

    public static void Main()
    {
        // Start's output comes first, then one command a line until end of input, when ReadLine
        // gives null. Blank lines are skipped because Run reads words[0], which would throw on an
        // empty line and print "Command failed".
        Console.Write(Start());
        for (string line; (line = Console.ReadLine()) != null;)
            if (line.Trim().Length > 0)
                Console.Write(Run(line));
    }

    /// <summary>Loads the level, then the plug-in onto a manager object, as BepInEx does.</summary>
    public static string Start() => Capture(() =>
    {
        Level.Load();
        _hovered = null;
        // Level.Load has already emptied the scene and rebuilt it, so _hovered is cleared above;
        // it would otherwise point at an NPC from the old scene. The plug-in's Awake and OnEnable
        // run inside this AddComponent, because the manager object is active, and its Start runs
        // at the first frame.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    });

    /// <summary>
    /// Runs one command and the frames it takes: `wait` its seconds, `look` a quarter second,
    /// `status` none, any other one frame.
    /// </summary>
    public static string Run(string line) => Capture(() =>
    {
        // RemoveEmptyEntries keeps doubled spaces from making empty words. A missing argument
        // throws IndexOutOfRangeException, which Capture reports as "Command failed".
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Player player = Player.LocalPlayer;
        int frames = 1;
        switch (words[0])
        {
            case "wait":
                // At 60 frames a second, "wait 0.5" gives 30 frames and "wait 2" gives 120. A
                // negative number runs no frames, because the loop below does not start.
                frames = (int)Math.Round(Number(words[1]) * 60f);
                break;
            case "press":
                // The key name must match a KeyCode member exactly. The press shows through
                // GetKeyDown only in the next frame, and that frame clears it.
                Input.Press(Enum.Parse<KeyCode>(words[1]));
                break;
            case "look":
                Look(player, words[1]);
                // 15 frames at 1/60 s is the quarter second the summary names.
                frames = 15;
                break;
            case "goto":
                player.Transform.position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                break;
            case "money":
                MoneyManager.Money = int.Parse(words[1]);
                break;
            case "stow":
                // stow deactivates the held item and empties the hands but leaves the item in the
                // hotbar slot, so hold can take it back. While it is inactive, FindObjectsByType
                // leaves it out, so status does not list it in the world.
                player.Holding.HeldItem.gameObject.SetActive(false);
                player.Holding.HeldItem = null;
                break;
            case "hold":
                player.Holding.HeldItem = player.HotbarSlot.Item;
                player.Holding.HeldItem.gameObject.SetActive(true);
                break;
            case "drop":
                Item dropped = player.Holding.HeldItem;
                // With a null holder, SetSyncedHolder clears the hands and the slot but leaves the
                // body and colliders as they were. The item is then placed 1.2 units in front of
                // the player.
                dropped.SetSyncedHolder(null, true);
                dropped.transform.position = player.Transform.position + player.Transform.forward * 1.2f;
                break;
            case "status":
                Status(player);
                // No frame runs here, so the GUI loop below prints the boxes kept from the last
                // frame that ran.
                frames = 0;
                break;
            default:
                Console.WriteLine("Unknown command: " + words[0]);
                frames = 0;
                break;
        }
        // The frames run after the command has changed the scene, so the plug-in's scripts see the
        // change in their first frame.
        for (int i = 0; i < frames; i++)
            Engine.Frame(FrameLength);
        foreach (GUIBox box in GUI.Boxes)
            Console.WriteLine($"[GUI] {box.Text} ({box.TextColor})");
    });

    /// <summary>
    /// InvariantCulture makes "0.5" parse the same on machines whose locale uses a decimal comma.
    /// </summary>
    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    // Turns the camera to the object and hovers its Interactable; "away" turns it round and ends the hover.
    private static void Look(Player player, string name)
    {
        // Any earlier hover is ended first, even when the new target is the same object, so each
        // look sends one stop and at most one start.
        if (_hovered != null)
            _hovered.OnStopHover();
        _hovered = null;
        Transform camera = player.CamObject;
        GameObject target = name == "away" ? null : GameObject.Find(name);
        // "away", or a name that matches no active object, points the camera opposite its current
        // forward direction.
        Vector3 direction = target == null ? -camera.forward : target.transform.position - camera.position;
        // Pitch is minus atan2 of the height difference over the ground distance, and yaw is
        // atan2(x, z) measured from +z. For a target one unit right and one unit ahead at eye
        // height, this gives yaw 45 and pitch 0. For a target below the camera the pitch is
        // positive, which in Unity's convention tilts the view down.
        float horizontal = MathF.Sqrt(direction.x * direction.x + direction.z * direction.z);
        camera.localRotation = Quaternion.Euler(-MathF.Atan2(direction.y, horizontal) * 180f / MathF.PI,
            MathF.Atan2(direction.x, direction.z) * 180f / MathF.PI, 0f);
        // An object without an Interactable is looked at but not hovered.
        _hovered = target == null ? null : target.GetComponent<Interactable>();
        if (_hovered != null)
            _hovered.OnStartHover();
    }

    private static void Status(Player player)
    {
        Item held = player.Holding.HeldItem;
        Console.WriteLine($"Position {player.Transform.position}, swimming {player.Movement.IsSwimming}, money {MoneyManager.Money:N0}, " +
                          $"holding {(held == null ? "nothing" : held.GetName())}");
        InventorySlot slot = player.HotbarSlot;
        RawImage image = slot.GetComponent<RawImage>();
        Mesh preview = slot.GetComponent<MeshFilter>().sharedMesh;
        // Passing true also finds an indicator on an inactive child. The output shows "none" when
        // no indicator exists on the slot.
        WaterBootsSlotIndicator indicator = slot.GetComponentInChildren<WaterBootsSlotIndicator>(true);
        Console.WriteLine($"Hotbar slot: {(slot.Item == null ? "empty" : slot.Item.GetName())}, " +
                          $"image {(image.enabled ? image.texture.name : "off")}, preview {(preview == null ? "none" : preview.name)}, " +
                          $"indicator {(indicator == null ? "none" : indicator.Light.enabled ? "lit" : "dark")}");
        // The held item is filtered out here, and inactive (stowed) items are already excluded by
        // FindObjectsByType, so only loose items are listed.
        foreach (Item item in UnityEngine.Object.FindObjectsByType<Item>().Where(i => i != held))
        {
            Rigidbody body = item.GetComponent<Rigidbody>();
            Console.WriteLine($"In the world: {item.GetName()} at {item.transform.position}, " +
                              $"colliders {(item.GetComponentsInChildren<Collider>(true).All(c => c.enabled) ? "on" : "off")}, " +
                              $"body {(body.isKinematic ? "kinematic" : "free")}, " +
                              $"renderers {(item.GetComponentsInChildren<Renderer>(true).All(r => r.enabled) ? "on" : "off")}");
        }
    }

    private static string Capture(Action action)
    {
        // Everything written during the action, including plug-in log lines and exceptions printed
        // by script calls, goes into the buffer. The finally block restores the console even when
        // the action throws, and the error message is appended so the caller still gets one
        // string.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        catch (Exception error)
        {
            output.WriteLine("Command failed: " + error.Message);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
