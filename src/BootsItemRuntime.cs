/*
 * Adds a custom boots item to the game and lets the player walk on water while holding it and
 * switched on. Once per second until it succeeds or fails for good, it builds a hidden template
 * item through reflection, adds it to the game's item dictionaries and FishNet's spawnable
 * prefabs, and installs Harmony patches. Near a money vendor a key press spawns a copy for the
 * configured price and hands it to the player. While the boots are switched on, each physics step
 * places a hidden box collider just above the water under the player and lifts the player onto it.
 * The static BootsId, BootsActive and WaterSurfaceSupportActive fields link the per-frame code to
 * the static patch callbacks, which reach this component through FindFirstObjectByType.
 */
using BepInEx;
using BepInEx.Configuration;
using FishNet.Object;
using HarmonyLib;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace WaterWalkingBoots
{
    /// <summary>
    /// Holds the template, the water platform and the vendor UI state. The static Harmony callbacks
    /// find this component with FindFirstObjectByType, so they act on the first instance in the
    /// scene.
    /// </summary>
    public sealed class BootsItemRuntime : MonoBehaviour
    {
        /// <summary>
        /// The item ID chosen by TryForgeItem, or 0 before forging and after a failed forge. Every
        /// ID comparison in this class checks BootsId != 0 first, so an item whose ID is 0 is never
        /// taken for the boots.
        /// </summary>
        internal static byte BootsId;

        /// <summary>
        /// Key added to the game's name-to-spawnable map, and only when no entry already uses it.
        /// </summary>
        private const string InternalSpawnName = "waterwalkingboots";

        /// <summary>
        /// Created once by InstallPatches. Its being non-null also stops patches from being
        /// installed twice, and InstallVendorHoverPatch does nothing while it is null.
        /// </summary>
        private static Harmony _harmony;
        private string _purchaseStatus = "";
        private GameObject _holder;
        private GameObject _template;
        private Texture2D _bootsTexture;
        /// <summary>
        /// Set when no free ID remains or item creation throws. After that Update stops retrying
        /// for the rest of the session.
        /// </summary>
        private bool _forgeFailed;
        /// <summary>
        /// Starts at 0, so the first Update tries to forge at once. After that it tries once per
        /// second of unscaled time.
        /// </summary>
        private float _retryTimer;
        private float _vendorScanTimer;
        /// <summary>
        /// Cached result of DetectVendorInteraction. Update and OnGUI read it between scans.
        /// </summary>
        private bool _nearVendor;
        private float _purchaseStatusUntil;
        /// <summary>
        /// Set and cleared by the Harmony postfixes on Interactable hover start and stop.
        /// </summary>
        private Component _hoveredInteractable;
        /// <summary>
        /// Only the toggle key changes this flag. It keeps its value after the boots leave the
        /// hand, and the physics step reads it without checking what is held.
        /// </summary>
        internal static bool BootsActive;
        /// <summary>
        /// True only after a physics step has placed the platform under the player.
        /// UnderWaterCheckPostfix requires it before it clears the swimming state.
        /// </summary>
        internal static bool WaterSurfaceSupportActive;
        /// <summary>
        /// Previous frame's held state, so the slot indicators are refreshed only when it changes.
        /// </summary>
        private bool _lastHeldState;
        private GameObject _waterPlatform;
        private BoxCollider _waterPlatformCollider;

        /// <summary>
        /// Start runs before the first Update, so the icon texture is already loaded, or has
        /// already failed, when TryForgeItem hands it to the visual keeper.
        /// </summary>
        void Start()
        {
            LoadBootTexture();
        }

        void Update()
        {
            // TryForgeItem can return early without setting _forgeFailed, for example while the
            // item tables are still empty, so this keeps retrying until a template exists.
            if (_template == null && !_forgeFailed)
            {
                _retryTimer -= Time.unscaledDeltaTime;

                if (_retryTimer <= 0f)
                {
                    _retryTimer = 1f;
                    TryForgeItem();
                }
            }

            bool holdingBoots = GetHeldBoots() != null;
            // The toggle works only while the boots are in hand.
            if (holdingBoots && Input.GetKeyDown(Plugin.ToggleKey.Value))
            {
                BootsActive = !BootsActive;
                // Refreshed immediately so the hotbar light shows the new ON/OFF state.
                RefreshBootIndicators();
                Plugin.Log.LogInfo("Water Walking Boots " + (BootsActive ? "ON" : "OFF"));
            }
            // Picking up or putting away the boots also refreshes the indicators, even when no
            // toggle happened.
            if (_lastHeldState != holdingBoots)
            {
                _lastHeldState = holdingBoots;
                RefreshBootIndicators();
            }

            // DetectVendorInteraction uses raycasts and a scene-wide NPC search, so it runs only
            // every 0.2 s of unscaled time, about five times a second.
            _vendorScanTimer -= Time.unscaledDeltaTime;
            if (_vendorScanTimer <= 0f)
            {
                _vendorScanTimer = 0.2f;
                _nearVendor = DetectVendorInteraction();
            }

            // Buying needs a finished template and a vendor found by the latest scan.
            if (_template != null && _nearVendor && Input.GetKeyDown(Plugin.PurchaseKey.Value))
                TryPurchaseBoots();
        }

        /// <summary>
        /// Runs in the physics step so the body position and velocity changes line up with the
        /// rigidbody simulation.
        /// </summary>
        void FixedUpdate()
        {
            UpdateWaterWalkingSurface();
        }

        /// <summary>
        /// Each early exit calls DisableWaterPlatform, which hides the platform and clears
        /// WaterSurfaceSupportActive, so the swim patch stops overriding as soon as support ends.
        /// </summary>
        private void UpdateWaterWalkingSurface()
        {
            if (!BootsActive)
            {
                DisableWaterPlatform();
                return;
            }

            Player player = Player.LocalPlayer;
            if (player == null)
            {
                DisableWaterPlatform();
                return;
            }

            Transform playerTransform = player.Transform;
            Vector3 playerPosition = playerTransform.position;
            if (!TryGetWaterHeight(playerPosition, out float waterY))
            {
                DisableWaterPlatform();
                return;
            }

            // Support applies only within 3 units of the water height. For example, a player at y
            // = 5 over water at y = 1 is 4 units away, so the platform is turned off.
            const float maxSurfaceDistance = 3f;
            if (Mathf.Abs(playerPosition.y - waterY) > maxSurfaceDistance)
            {
                DisableWaterPlatform();
                return;
            }

            EnsureWaterPlatform();
            if (_waterPlatform == null)
                return;

            // The padding is at least 0.12. The box is 0.12 tall and centred on surfaceY, so its
            // top face is surfaceY + 0.06 = waterY + padding. With water at 0 and padding 0.12,
            // the centre is at 0.06 and the top at 0.12, the same height as requiredFeetY below.
            float padding = Mathf.Max(Plugin.SurfacePadding.Value, 0.12f);
            const float surfaceInset = 0.06f;
            float surfaceY = waterY + padding - surfaceInset;
            Vector3 surfaceCenter = new(playerPosition.x, surfaceY, playerPosition.z);
            // Runs before the move and uses the new centre, so any collider already overlapping
            // that spot is set to ignore the platform and is not pushed aside by it.
            PrepareWaterPlatformCollisions(player, surfaceCenter);
            _waterPlatform.transform.position = surfaceCenter;
            if (!_waterPlatform.activeSelf)
                _waterPlatform.SetActive(true);
            WaterSurfaceSupportActive = true;

            Collider playerCollider = FindBestPlayerCollider(player);
            Rigidbody playerBody = player.Rigidbody;
            if (playerCollider != null)
            {
                float feetY = playerCollider.bounds.min.y;
                float requiredFeetY = waterY + padding;
                // Only feet more than 1 cm below the surface and less than 2.5 units under the
                // water are lifted. With water at 0 and padding 0.12, feet at -0.3 are moved up by
                // 0.42. Feet at -3 are left alone.
                if (feetY < requiredFeetY - 0.010f && feetY > waterY - 2.5f)
                {
                    float correction = requiredFeetY - feetY;
                    Vector3 corrected = playerTransform.position + Vector3.up * correction;

                    if (playerBody != null)
                    {
                        // Only downward velocity is zeroed, so a jump that is already moving
                        // upward keeps its speed.
                        playerBody.position = corrected;
                        Vector3 v = playerBody.linearVelocity;
                        if (v.y < 0f)
                            v.y = 0f;
                        playerBody.linearVelocity = v;
                    }
                    else
                    {
                        playerTransform.position = corrected;
                    }
                }
            }

            // This applies at any depth up to 1.5 units above the water. A fall faster than 0.5
            // units per second loses all vertical speed, so the player lands on the platform
            // instead of bouncing or sinking into it.
            if (playerBody != null && playerBody.position.y <= waterY + 1.5f && playerBody.linearVelocity.y < -0.5f)
            {
                Vector3 v = playerBody.linearVelocity;
                v.y = 0f;
                playerBody.linearVelocity = v;
            }
        }

        /// <summary>
        /// Picks the non-trigger collider with the largest bounds volume, including inactive
        /// children. On a tie the first one found is kept. It returns null when every collider is a
        /// trigger or has zero volume, because the comparison is strictly greater than 0.
        /// </summary>
        private static Collider FindBestPlayerCollider(Player player)
        {
            Collider[] colliders = player.GetComponentsInChildren<Collider>(true);
            Collider best = null;
            float bestVolume = 0f;

            foreach (Collider collider in colliders)
            {
                if (collider == null || collider.isTrigger)
                    continue;

                Bounds b = collider.bounds;
                float volume = b.size.x * b.size.y * b.size.z;
                if (volume > bestVolume)
                {
                    bestVolume = volume;
                    best = collider;
                }
            }

            return best;
        }

        /// <summary>
        /// Tries three static members of WaterManager in a fixed order: the method
        /// GetWaterHeight(Vector3), then the property WaterHeight, then the field WaterHeight. The
        /// first to give a float or a double wins. A member that gives any other type falls through
        /// to the next one.
        /// </summary>
        private static bool TryGetWaterHeight(Vector3 position, out float waterY)
        {
            waterY = 0f;

            try
            {
                // The lookup runs again on every physics step. Invoking with a null target only
                // works for a static method; otherwise the exception is caught below and the
                // lookup reports no water.
                MethodInfo method = AccessTools.Method(typeof(WaterManager), "GetWaterHeight", new[] { typeof(Vector3) });
                if (method != null)
                {
                    object result = method.Invoke(null, new object[] { position });
                    if (result is float floatHeight)
                    {
                        waterY = floatHeight;
                        return true;
                    }
                    if (result is double doubleHeight)
                    {
                        waterY = (float)doubleHeight;
                        return true;
                    }
                }

                PropertyInfo property = AccessTools.Property(typeof(WaterManager), "WaterHeight");
                if (property != null)
                {
                    object result = property.GetValue(null);
                    if (result is float floatHeight)
                    {
                        waterY = floatHeight;
                        return true;
                    }
                    if (result is double doubleHeight)
                    {
                        waterY = (float)doubleHeight;
                        return true;
                    }
                }

                FieldInfo field = AccessTools.Field(typeof(WaterManager), "WaterHeight");
                if (field != null)
                {
                    object result = field.GetValue(null);
                    if (result is float floatHeight)
                    {
                        waterY = floatHeight;
                        return true;
                    }
                    if (result is double doubleHeight)
                    {
                        waterY = (float)doubleHeight;
                        return true;
                    }
                }
            }
            catch (Exception error)
            {
                Plugin.Log.LogDebug("Water height lookup failed: " + error.Message);
            }

            return false;
        }

        /// <summary>
        /// Built once and kept across scene loads. It starts inactive until
        /// UpdateWaterWalkingSurface has positioned it.
        /// </summary>
        private void EnsureWaterPlatform()
        {
            if (_waterPlatform != null)
                return;

            _waterPlatform = new GameObject("WaterWalkingBoots_Surface");
            UnityEngine.Object.DontDestroyOnLoad(_waterPlatform);

            _waterPlatformCollider = _waterPlatform.AddComponent<BoxCollider>();
            // The layer comes from the game's CanJumpOnLayers mask, preferably one that is also in
            // LevelLayer.
            _waterPlatform.layer = FindWaterPlatformLayer();
            _waterPlatformCollider.isTrigger = false;
            _waterPlatformCollider.size = new Vector3(1.15f, 0.12f, 1.15f);
            _waterPlatform.SetActive(false);

            Plugin.Log.LogInfo("Created Water Walking Boots surface collider.");
        }

        /// <summary>
        /// Collision with the player's main collider is switched back on at every step. Every other
        /// collider overlapping the spot, triggers included, is set to ignore the platform. The
        /// overlap box uses 0.55 of the box size, which is 10% wider than the box's half extents
        /// (0.6325 against 0.575 across), so near neighbours are caught too.
        /// </summary>
        private void PrepareWaterPlatformCollisions(Player player, Vector3 position)
        {
            if (_waterPlatformCollider == null)
                return;

            Collider playerCollider = FindBestPlayerCollider(player);
            Vector3 halfExtents = _waterPlatformCollider.size * 0.55f;

            if (playerCollider != null)
                Physics.IgnoreCollision(_waterPlatformCollider, playerCollider, false);

            Collider[] overlaps = Physics.OverlapBox(position, halfExtents, Quaternion.identity, ~0, QueryTriggerInteraction.Collide);
            foreach (Collider collider in overlaps)
            {
                if (collider == null || collider == _waterPlatformCollider || collider == playerCollider)
                    continue;
                // Ignore pairs build up over time. Apart from the player's collider, nothing here
                // turns them back on.
                Physics.IgnoreCollision(_waterPlatformCollider, collider, true);
            }
        }

        private void DisableWaterPlatform()
        {
            WaterSurfaceSupportActive = false;
            if (_waterPlatform != null && _waterPlatform.activeSelf)
                _waterPlatform.SetActive(false);
        }

        /// <summary>
        /// Returns the lowest set bit of LevelLayer ∩ CanJumpOnLayers, or of CanJumpOnLayers alone
        /// when the two do not overlap, and 0 when both are empty. For example, a level mask with
        /// bits 6 and 9 and a jump mask with bits 9 and 11 give layer 9.
        /// </summary>
        private static int FindWaterPlatformLayer()
        {
            int mask = GameInfo.LevelLayer.value & GameInfo.CanJumpOnLayers.value;
            if (mask == 0)
                mask = GameInfo.CanJumpOnLayers.value;

            for (int i = 0; i < 32; i++)
            {
                if ((mask & (1 << i)) != 0)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// A vendor is any NPC whose private _quests list holds a quest of type Money. It returns
        /// false for a null NPC or a missing field.
        /// </summary>
        private static bool IsMoneyVendor(NPC npc)
        {
            if (npc == null)
                return false;
            FieldInfo quests = AccessTools.Field(typeof(NPC), "_quests");
            var value = quests?.GetValue(npc) as IEnumerable<NPCQuest>;
            return value != null && value.Any(q => q != null && q.Type == QuestType.Money);
        }

        /// <summary>
        /// Looks up the component's parents first, then its children, including inactive ones.
        /// </summary>
        private static NPC VendorFrom(Component component) =>
            component == null ? null : (component.GetComponentInParent<NPC>() ?? component.GetComponentInChildren<NPC>(true));

        /// <summary>
        /// Three tests run in order, and the first match wins. First, the interactable being
        /// hovered belongs to a money vendor within 5.35 units of the player. Second, a 5-unit
        /// camera ray reaches a vendor through any triggers before hitting a solid object. Third, a
        /// money vendor lies within 5 units and about 44 degrees of the view direction, and a
        /// line-of-sight ray reaches it.
        /// </summary>
        private bool DetectVendorInteraction()
        {
            Player player = Player.LocalPlayer;
            if (player == null || player.CamObject == null)
                return false;

            NPC hovered = VendorFrom(_hoveredInteractable);
            if (IsMoneyVendor(hovered) && Vector3.Distance(player.transform.position, hovered.transform.position) <= 5.35f)
                return true;

            var hits = Physics.RaycastAll(player.CamObject.position, player.CamObject.forward, 5f, ~0, QueryTriggerInteraction.Collide)
                .OrderBy(h => h.distance);
            foreach (RaycastHit hit in hits)
            {
                // The player's own colliders are skipped so the ray can start inside the player's
                // body.
                if (hit.collider.GetComponentInParent<Player>() == player)
                    continue;
                NPC npc = VendorFrom(hit.collider);
                if (IsMoneyVendor(npc))
                    return true;
                // Triggers are passed through, but the first solid collider that is not a vendor
                // ends the ray test.
                if (!hit.collider.isTrigger)
                    break;
            }

            foreach (NPC npc in UnityEngine.Object.FindObjectsByType<NPC>())
            {
                if (!IsMoneyVendor(npc))
                    continue;
                // Aims at the vendor's mouth point when it has one, otherwise 1 unit above its
                // origin.
                Vector3 point = npc.MouthPosForItems != null ? npc.MouthPosForItems.position : npc.transform.position + Vector3.up;
                Vector3 direction = point - player.CamObject.position;
                float distance = direction.magnitude;
                if (distance < 0.01f || distance > 5f)
                    continue;
                // A dot product of at least 0.72 means the vendor is within about 44 degrees of
                // the camera's forward direction.
                if (Vector3.Dot(player.CamObject.forward, direction / distance) < 0.72f)
                    continue;
                // The ray must reach this same NPC first, so a vendor behind a wall does not
                // count.
                if (Physics.Raycast(player.CamObject.position, direction / distance, out RaycastHit hit, distance + 0.5f, ~0, QueryTriggerInteraction.Collide) &&
                    VendorFrom(hit.collider) == npc)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shortens number-row key names. For example, Alpha5 is shown as 5, while F stays F.
        /// </summary>
        private static string PurchaseKeyLabel()
        {
            KeyCode key = Plugin.PurchaseKey.Value;
            string name = key.ToString();
            return name.StartsWith("Alpha", StringComparison.Ordinal) ? name.Substring(5) : name;
        }

        /// <summary>
        /// Builds a root-first path of object names joined by slashes, such as Canvas/Hotbar/Slot.
        /// </summary>
        private static string BuildTransformPath(Transform target)
        {
            List<string> names = new();
            Transform current = target;
            while (current != null)
            {
                names.Add(current.gameObject.name);
                current = current.parent;
            }
            names.Reverse();
            return string.Join("/", names);
        }

        /// <summary>
        /// Returns null when there is no local player, nothing is held, BootsId is 0 or the held
        /// item has another ID. Any exception is swallowed and also gives null, because this is
        /// called every frame from Update and OnGUI.
        /// </summary>
        Item GetHeldBoots()
        {
            try
            {
                Player player = Player.LocalPlayer;
                if (player == null || player.Holding == null)
                    return null;
                Item item = player.Holding.HeldItem;
                if (item != null && BootsId != 0 && item.ID == BootsId)
                    return item;
            }
            catch { }
            return null;
        }

        private static void RefreshBootIndicators()
        {
            // Includes inactive indicators, so hotbar slots that are hidden right now also update.
            foreach (WaterBootsSlotIndicator indicator in UnityEngine.Object.FindObjectsByType<WaterBootsSlotIndicator>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                indicator.Refresh();
        }

        /// <summary>
        /// Each failed check shows a short status message and returns without spending money.
        /// </summary>
        private void TryPurchaseBoots()
        {
            Player player = Player.LocalPlayer;
            if (player == null)
            {
                SetPurchaseStatus("Player not ready.");
                return;
            }
            if (_template == null)
            {
                SetPurchaseStatus("Boots item is not ready.");
                return;
            }

            // A negative configured price is clamped to 0, which makes the boots free.
            int price = Mathf.Max(0, Plugin.PurchasePrice.Value);
            // Having exactly the price is enough.
            if (MoneyManager.Money < price)
            {
                SetPurchaseStatus($"Not enough money! Need ${price:N0}.");
                return;
            }
            if (ItemManager.Instance == null)
            {
                SetPurchaseStatus("Item manager not ready.");
                return;
            }

            Item templateItem = _template.GetComponent<Item>();
            if (templateItem == null)
            {
                SetPurchaseStatus("Boots prefab missing.");
                return;
            }

            try
            {
                Vector3 spawnDir = player.CamObject != null ? player.CamObject.forward : player.Transform.forward;
                // Spawns 1.2 units ahead of the player along the camera view, or the body's facing
                // when there is no camera, and 0.8 units up.
                Vector3 spawnPos = player.Transform.position + spawnDir * 1.2f + Vector3.up * 0.8f;
                Item spawned = ItemManager.Instance.SpawnNewItem(templateItem, spawnPos, Quaternion.identity);
                if (spawned == null)
                {
                    SetPurchaseStatus("Could not spawn boots.");
                    return;
                }
                // Money is taken only after the spawn returns an item. If the spawn throws, the
                // catch runs before any money changes.
                MoneyManager.AddMoney(-price, player);
                // Passing the new item to the player triggers SetSyncedHolderPostfix, which
                // refreshes the pickup keeper.
                spawned.SetSyncedHolder(player, true);
                SetPurchaseStatus($"Purchased Water Walking Boots for ${price:N0}!");
                Plugin.Log.LogInfo($"Water Walking Boots purchased from money vendor for ${price:N0}. " +
                                   $"Money remaining: {MoneyManager.Money:N0}");
            }
            catch (Exception error)
            {
                SetPurchaseStatus("Purchase failed - check log.");
                Plugin.Log.LogError($"Water Walking Boots vendor purchase failed: {error}");
            }
        }

        /// <summary>
        /// Shown for 2.5 s of unscaled time, and only while OnGUI still sees the player near a
        /// vendor.
        /// </summary>
        private void SetPurchaseStatus(string message)
        {
            _purchaseStatus = message;
            _purchaseStatusUntil = Time.unscaledTime + 2.5f;
        }

        /// <summary>
        /// Finds the Interactable type by name at runtime and adds a postfix to each hover method
        /// it finds. It is called from the end of InstallPatches, once _harmony exists.
        /// </summary>
        static void InstallVendorHoverPatch()
        {
            if (_harmony == null)
                return;
            Type interactable = AccessTools.TypeByName("Interactable");
            if (interactable == null)
                return;
            MethodInfo start = AccessTools.Method(interactable, "OnStartHover");
            MethodInfo stop = AccessTools.Method(interactable, "OnStopHover");
            if (start != null)
                _harmony.Patch(start, postfix: new HarmonyMethod(typeof(BootsItemRuntime), nameof(OnInteractableStartHover)));
            if (stop != null)
                _harmony.Patch(stop, postfix: new HarmonyMethod(typeof(BootsItemRuntime), nameof(OnInteractableStopHover)));
        }

        /// <summary>
        /// Harmony passes the patched object as __instance. It is stored on the first runtime
        /// component found.
        /// </summary>
        static void OnInteractableStartHover(Component __instance)
        {
            BootsItemRuntime instance = UnityEngine.Object.FindFirstObjectByType<BootsItemRuntime>();
            if (instance != null)
                instance._hoveredInteractable = __instance;
        }

        static void OnInteractableStopHover(Component __instance)
        {
            BootsItemRuntime instance = UnityEngine.Object.FindFirstObjectByType<BootsItemRuntime>();
            // Cleared only when this same object ends its hover, so a late stop from another
            // object does not erase the current hover.
            if (instance != null && instance._hoveredInteractable == __instance)
                instance._hoveredInteractable = null;
        }

        /// <summary>
        /// Draws two independent boxes: a toggle panel while the boots are held, and the vendor
        /// prompt with an optional status line while near a vendor.
        /// </summary>
        void OnGUI()
        {
            if (GetHeldBoots() != null)
            {
                GUIStyle toggleStyle = new(GUI.skin.box)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 17,
                    fontStyle = FontStyle.Bold
                };
                toggleStyle.normal.textColor = BootsActive ? new Color(0.35f, 1f, 0.55f) : Color.white;
                string action = Plugin.ToggleKey.Value + (BootsActive ? ": Deactivate Boots" : ": Activate Boots");
                string value = BootsActive ? "ON" : "OFF";
                float panelWidth = 330f;
                // A 330 px wide panel, centred horizontally, 195 px above the bottom edge.
                GUI.Box(new Rect((Screen.width - panelWidth) * 0.5f, Screen.height - 195f, panelWidth, 34f), action + "   [" + value + "]", toggleStyle);
            }

            if (!_nearVendor)
                return;

            GUIStyle style = new(GUI.skin.box)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 18,
                fontStyle = FontStyle.Bold
            };
            // Turns red when money is below the raw configured price, which is not clamped at 0
            // the way the purchase price is.
            style.normal.textColor = MoneyManager.Money >= Plugin.PurchasePrice.Value
                ? Color.white : new Color(1f, 0.45f, 0.35f);

            string label = $"[{PurchaseKeyLabel()}] Buy Water Walking Boots - ${Plugin.PurchasePrice.Value:N0}";
            float width = Mathf.Min(420f, Screen.width * 0.30f);
            // Placed to the left of centre, but never closer than 12 px to the left edge. On a
            // 1920×1080 screen, width = min(420, 576) = 420, x = max(12, 960 - 420 - 270) = 270, y
            // = 723.6.
            float x = Mathf.Max(12f, Screen.width * 0.5f - width - 270f);
            float y = Screen.height * 0.67f;
            GUI.Box(new Rect(x, y, width, 38f), label, style);
            if (!string.IsNullOrEmpty(_purchaseStatus) && Time.unscaledTime < _purchaseStatusUntil)
            {
                GUIStyle statusStyle = new(GUI.skin.box) { alignment = TextAnchor.MiddleCenter, fontSize = 15, fontStyle = FontStyle.Bold };
                statusStyle.normal.textColor = Color.white;
                GUI.Box(new Rect(x + 45f, y + 44f, width - 90f, 30f), _purchaseStatus, statusStyle);
            }
        }

        /// <summary>
        /// Reads boots_icon.png from the folder of the plugin assembly. On any failure
        /// _bootsTexture stays null, and the hotbar then keeps the slot's own image.
        /// </summary>
        void LoadBootTexture()
        {
            try
            {
                string pluginDirectory = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
                string texturePath = Path.Combine(pluginDirectory, "boots_icon.png");
                if (!File.Exists(texturePath))
                {
                    Plugin.Log.LogWarning("Boot icon not found: " + texturePath);
                    return;
                }

                // The 2×2 size is only a starting point; LoadImage resizes the texture to fit the
                // decoded PNG.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(texturePath)))
                {
                    Plugin.Log.LogWarning("Could not decode boots_icon.png");
                    return;
                }

                texture.name = "WWBootsIconTexture";
                texture.wrapMode = TextureWrapMode.Clamp;
                _bootsTexture = texture;
                Plugin.Log.LogInfo("Loaded Water Walking Boots texture.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not load Water Walking Boots texture: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the boots template from scratch next to a real item taken as a reference, and
        /// adds it to the game's private static item dictionaries. It returns quietly, and is
        /// retried, while those tables are empty or hold no usable reference. It stops for good
        /// when no ID is free or anything throws.
        /// </summary>
        void TryForgeItem()
        {
            try
            {
                FieldInfo allItemsField = AccessTools.Field(typeof(GameInfo), "_allItems");
                FieldInfo idMapField = AccessTools.Field(typeof(GameInfo), "_idToSpawnable");
                FieldInfo nameMapField = AccessTools.Field(typeof(GameInfo), "_nameToSpawnable");

                IDictionary allItems = allItemsField?.GetValue(null) as IDictionary;
                IDictionary idMap = idMapField?.GetValue(null) as IDictionary;
                IDictionary nameMap = nameMapField?.GetValue(null) as IDictionary;

                if (allItems == null || allItems.Count == 0)
                    return;

                Item reference = FindReferenceItem(allItems);
                if (reference == null)
                {
                    Plugin.Log.LogWarning("No suitable vanilla item reference found yet. Retrying...");
                    return;
                }

                // IDs are searched from 231 to 255. When all are taken, the 0 sentinel ends
                // forging for good.
                byte freeId = FindFreeItemId(allItems, 231);
                if (freeId == 0)
                {
                    Plugin.Log.LogError("No free custom Item ID was available.");
                    _forgeFailed = true;
                    return;
                }

                BootsId = freeId;

                // The new item copies its layers from the reference item. The visual layer comes
                // from the reference's first renderer, and the collider layer from its first world
                // collider, so the boots render and collide like a normal item.
                int itemLayer = reference.gameObject.layer;
                int visualLayer = itemLayer;
                int colliderLayer = itemLayer;

                Renderer refRenderer = reference.GetComponentInChildren<Renderer>(true);
                if (refRenderer != null)
                    visualLayer = refRenderer.gameObject.layer;

                Collider[] refColliders = AccessTools.Field(typeof(Item), "_worldColliders")?.GetValue(reference) as Collider[];
                if (refColliders != null && refColliders.Length > 0 && refColliders[0] != null)
                    colliderLayer = refColliders[0].gameObject.layer;

                // The holder is inactive, so the template built under it stays inactive in the
                // scene. Components added to it do not get Awake until an active copy exists.
                _holder = new GameObject("WWBootsTemplateHolder");
                _holder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_holder);

                _template = new GameObject("WW Boots Item");
                _template.transform.SetParent(_holder.transform, false);
                _template.layer = itemLayer;

                // RegisterWithFishNet later looks up this NetworkObject by type.
                _template.AddComponent<NetworkObject>();

                Rigidbody rb = _template.AddComponent<Rigidbody>();
                Rigidbody referenceRb = reference.GetComponent<Rigidbody>();
                // Physics settings are copied from the reference item. Without a reference body,
                // the boots get 1.5 mass and continuous collision detection.
                if (referenceRb != null)
                {
                    rb.mass = referenceRb.mass;
                    rb.interpolation = referenceRb.interpolation;
                    rb.collisionDetectionMode = referenceRb.collisionDetectionMode;
                    rb.linearDamping = referenceRb.linearDamping;
                    rb.angularDamping = referenceRb.angularDamping;
                }
                else
                {
                    rb.mass = 1.5f;
                    rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
                }

                // A solid box for collisions with the world, on the reference's collider layer.
                GameObject worldColliderObj = new GameObject("WorldCollider");
                worldColliderObj.transform.SetParent(_template.transform, false);
                worldColliderObj.layer = colliderLayer;
                BoxCollider worldCollider = worldColliderObj.AddComponent<BoxCollider>();
                worldCollider.size = new Vector3(0.52f, 0.42f, 0.52f);

                // A larger trigger, tagged Item, used for pickup.
                GameObject pickupObj = new GameObject("PickupTrigger");
                pickupObj.transform.SetParent(_template.transform, false);
                pickupObj.layer = itemLayer;
                pickupObj.tag = "Item";
                BoxCollider pickupCollider = pickupObj.AddComponent<BoxCollider>();
                pickupCollider.isTrigger = true;
                pickupCollider.size = new Vector3(0.8f, 0.8f, 0.8f);

                GameObject model = BuildBootsModel(_template.transform, visualLayer);

                // The keeper gets the model root and the icon from Start, which is null if the
                // icon failed to load.
                BootsWorldVisualKeeper visualKeeper = _template.AddComponent<BootsWorldVisualKeeper>();
                visualKeeper.VisualRoot = model;
                visualKeeper.SourceTexture = _bootsTexture;

                BootsPickupKeeper pickupKeeper = _template.AddComponent<BootsPickupKeeper>();
                pickupKeeper.PickupCollider = pickupCollider;
                pickupKeeper.WorldColliders = new Collider[] { worldCollider };
                pickupKeeper.Body = rb;

                List<Renderer> renderers = new List<Renderer>(model.GetComponentsInChildren<Renderer>(true));

                // Private Item fields are set by name. SetField only logs a missing field, so the
                // item may end up partly configured without an error.
                Item item = _template.AddComponent<Item>();
                SetField(item, "_id", freeId);
                SetField(item, "_canPickUp", true);
                // These are the item's own cost and worth fields. The vendor price comes from the
                // PurchasePrice setting instead.
                SetField(item, "_cost", 15000);
                SetField(item, "_worth", 7500);
                SetField(item, "_ignoredBySeagulls", true);
                SetField(item, "_ignoredByMoneyNPC", false);
                SetField(item, "_worldColliders", new Collider[] { worldCollider });
                SetField(item, "_pickUpCollider", pickupCollider);
                SetField(item, "_hoverTextTarget", model.transform);
                SetField(item, "_extraRigs", new ItemExtraRigidbody[0]);
                SetField(item, "_renderers", renderers);
                SetField(item, "_skinRenderers", new List<Renderer>());
                SetField(item, "_trailEffects", new List<GameObject>());
                SetField(item, "_modelForwardLength", 0.4f);
                SetField(item, "_modelHeight", 0.42f);
                SetField(item, "_heldPos", new Vector3(0.23f, -0.52f, 0.72f));
                SetField(item, "_heldRot", new Vector3(5f, 12f, 0f));

                // The inventory mesh is the first MeshFilter under the model, if there is one.
                MeshFilter modelFilter = model.GetComponentInChildren<MeshFilter>(true);
                if (modelFilter != null)
                    SetField(item, "_mesh", modelFilter.sharedMesh);
                SetField(item, "_inventoryMeshRot", new Vector3(18f, -32f, -8f));
                SetField(item, "_inventoryMeshScale", 0.95f);
                SetField(item, "_inventoryMeshPos", new Vector3(0f, -0.02f, 0f));

                // Copied only when the reference has a non-null value.
                CopyOptionalField(reference, item, "_impactSoundType");

                // Empty transforms on the model act as hand targets. Finger rotations come from
                // the reference item's hands.
                Transform rightGrip = CreateBootGrip(model.transform, "RightHandGrip", new Vector3(-0.20f, 0.23f, -0.02f), new Vector3(10f, -90f, 80f));
                Transform leftGrip = CreateBootGrip(model.transform, "LeftHandGrip", new Vector3(0.20f, 0.23f, -0.02f), new Vector3(10f, 90f, -80f));
                SetField(item, "_handTransformsRight", new HandTransforms(true, Vector3.zero, Quaternion.identity, FingerPose(reference.HandTransformsRight), rightGrip));
                SetField(item, "_handTransformsLeft", new HandTransforms(true, Vector3.zero, Quaternion.identity, FingerPose(reference.HandTransformsLeft), leftGrip));

                CopyOptionalField(reference, item, "_floatInfos");

                RigidbodySync sync = _template.AddComponent<RigidbodySync>();
                SetField(sync, "_extraHinges", new Rigidbody[0]);

                // FindFreeItemId has just checked that this ID is absent, so Add meets no
                // duplicate key.
                allItems.Add(freeId, item);

                // The ID and name maps are optional and are only added to when the key is not
                // already present.
                if (idMap != null && !idMap.Contains(freeId))
                    idMap.Add(freeId, item);

                if (nameMap != null && !nameMap.Contains(InternalSpawnName))
                    nameMap.Add(InternalSpawnName, item);

                // The registration result is ignored. Patches are installed only after a template
                // exists, and the non-null _template also stops the retries in Update.
                RegisterWithFishNet(_template);
                InstallPatches();

                Plugin.Log.LogInfo($"WATER WALKING BOOTS READY: Item ID {freeId}. Purchase from any money vendor.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Water Walking Boots item creation failed: {e}");
                // A half-built template and its id are dropped, so no purchase spawns it.
                _template = null;
                BootsId = 0;
                _forgeFailed = true;
            }
        }

        /// <summary>
        /// Tries the imported model first. If that throws, it falls back to two boots built from
        /// primitives. Each branch uses its own vertical offset (-0.20 or -0.02), and both turn the
        /// model 180 degrees.
        /// </summary>
        private GameObject BuildBootsModel(Transform parent, int visualLayer)
        {
            GameObject model = new GameObject("WWBootsModel");
            model.transform.SetParent(parent, false);
            model.layer = visualLayer;

            try
            {
                ImportedBootsModel.Create(model.transform, visualLayer);

                model.transform.localPosition = new Vector3(0f, -0.20f, 0f);
                model.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                return model;
            }
            catch (Exception error)
            {
                Plugin.Log.LogWarning($"Supplied Water Walking Boots model could not load; using the previous model: {error}");
            }

            // Uses the URP Lit shader, or Standard when URP Lit cannot be found.
            Shader shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null)
                shader = Shader.Find("Standard");

            Material upperMat = new Material(shader);
            upperMat.name = "WWBootsUpper";
            upperMat.color = new Color(0.035f, 0.20f, 0.46f);

            Material soleMat = new Material(shader);
            soleMat.name = "WWBootsSole";
            soleMat.color = new Color(0.025f, 0.045f, 0.065f);

            Material trimMat = new Material(shader);
            trimMat.name = "WWBootsTrim";
            trimMat.color = new Color(0.05f, 0.72f, 0.92f);
            // Emission is enabled only when the shader has an emission color property.
            if (trimMat.HasProperty("_EmissionColor"))
            {
                trimMat.EnableKeyword("_EMISSION");
                trimMat.SetColor("_EmissionColor", new Color(0.01f, 0.28f, 0.46f));
            }

            Material buckleMat = new Material(shader);
            buckleMat.name = "WWBootsBuckles";
            buckleMat.color = new Color(0.90f, 0.64f, 0.16f);

            // Two boots 0.135 units either side of centre, turned -4 and +4 degrees.
            BuildSingleBoot(model.transform, -0.135f, -4f, upperMat, soleMat, trimMat, buckleMat, visualLayer);
            BuildSingleBoot(model.transform, 0.135f, 4f, upperMat, soleMat, trimMat, buckleMat, visualLayer);

            model.transform.localPosition = new Vector3(0f, -0.02f, 0f);
            model.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

            return model;
        }

        /// <summary>
        /// An empty child transform at the given local position and Euler rotation.
        /// </summary>
        private static Transform CreateBootGrip(Transform parent, string name, Vector3 localPosition, Vector3 localRotation)
        {
            GameObject grip = new GameObject(name);
            grip.transform.SetParent(parent, false);
            grip.transform.localPosition = localPosition;
            grip.transform.localRotation = Quaternion.Euler(localRotation);
            return grip.transform;
        }

        /// <summary>
        /// Always returns 15 rotations. It copies as many as the source has and fills the rest with
        /// identity. A null source, or one with no rotations, gives all identity. A source with 10
        /// rotations leaves indices 10 to 14 at identity.
        /// </summary>
        private static Quaternion[] FingerPose(HandTransforms source)
        {
            Quaternion[] result = new Quaternion[15];
            Quaternion[] original = source?.FingerRots;
            for (int i = 0; i < result.Length; i++)
                result[i] = original != null && i < original.Length ? original[i] : Quaternion.identity;
            return result;
        }

        private static void BuildSingleBoot(Transform parent, float x, float yaw, Material upper, Material sole, Material trim, Material buckle, int layer)
        {
            // Any x of 0 or more is named RightBoot.
            GameObject boot = new GameObject(x < 0f ? "LeftBoot" : "RightBoot");
            boot.transform.SetParent(parent, false);
            boot.transform.localPosition = new Vector3(x, 0f, 0f);
            boot.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            boot.layer = layer;

            AddBootPart("Sole", boot.transform, PrimitiveType.Cube, new Vector3(0f, -0.145f, 0.045f), new Vector3(0.215f, 0.060f, 0.470f), Vector3.zero, sole, layer);
            AddBootPart("WaterTread", boot.transform, PrimitiveType.Cube, new Vector3(0f, -0.181f, 0.055f), new Vector3(0.180f, 0.018f, 0.390f), Vector3.zero, trim, layer);
            AddBootPart("Foot", boot.transform, PrimitiveType.Cube, new Vector3(0f, -0.055f, 0.055f), new Vector3(0.190f, 0.145f, 0.350f), new Vector3(5f, 0f, 0f), upper, layer);
            AddBootPart("RoundedToe", boot.transform, PrimitiveType.Sphere, new Vector3(0f, -0.055f, 0.235f), new Vector3(0.195f, 0.140f, 0.200f), Vector3.zero, upper, layer);
            AddBootPart("Heel", boot.transform, PrimitiveType.Cube, new Vector3(0f, -0.045f, -0.170f), new Vector3(0.190f, 0.180f, 0.140f), Vector3.zero, upper, layer);
            AddBootPart("Shaft", boot.transform, PrimitiveType.Cube, new Vector3(0f, 0.155f, -0.125f), new Vector3(0.205f, 0.340f, 0.185f), new Vector3(-5f, 0f, 0f), upper, layer);
            AddBootPart("Cuff", boot.transform, PrimitiveType.Cube, new Vector3(0f, 0.335f, -0.140f), new Vector3(0.230f, 0.055f, 0.205f), new Vector3(-5f, 0f, 0f), trim, layer);
            AddBootPart("AnkleStrap", boot.transform, PrimitiveType.Cube, new Vector3(0f, 0.055f, -0.015f), new Vector3(0.225f, 0.045f, 0.050f), new Vector3(-12f, 0f, 0f), trim, layer);
            // The buckle sits on the side that matches the sign of the boot's offset.
            AddBootPart("Buckle", boot.transform, PrimitiveType.Cube, new Vector3(x < 0f ? -0.116f : 0.116f, 0.065f, -0.008f), new Vector3(0.025f, 0.075f, 0.065f), Vector3.zero, buckle, layer);
        }

        /// <summary>
        /// Builds one primitive part with the given local transform, material and layer.
        /// </summary>
        private static GameObject AddBootPart(string name, Transform parent, PrimitiveType primitive, Vector3 position, Vector3 scale, Vector3 rotation, Material material, int layer)
        {
            GameObject part = GameObject.CreatePrimitive(primitive);
            part.name = name;
            part.transform.SetParent(parent, false);
            part.transform.localPosition = position;
            part.transform.localRotation = Quaternion.Euler(rotation);
            part.transform.localScale = scale;
            part.layer = layer;

            // The primitive's own collider is destroyed immediately rather than at the end of the
            // frame. This keeps the template's colliders limited to the world box and the pickup
            // trigger.
            Collider col = part.GetComponent<Collider>();
            if (col != null)
                UnityEngine.Object.DestroyImmediate(col);

            Renderer renderer = part.GetComponent<Renderer>();
            if (renderer != null)
                renderer.sharedMaterial = material;

            return part;
        }

        /// <summary>
        /// Returns the first item, in the dictionary's enumeration order, that has a Rigidbody on
        /// itself and a Renderer anywhere below. It returns null when none has both.
        /// </summary>
        private static Item FindReferenceItem(IDictionary allItems)
        {
            foreach (DictionaryEntry entry in allItems)
            {
                Item item = entry.Value as Item;
                if (item == null)
                    continue;

                Rigidbody rb = item.GetComponent<Rigidbody>();
                Renderer renderer = item.GetComponentInChildren<Renderer>(true);

                if (rb != null && renderer != null)
                    return item;
            }

            return null;
        }

        private static byte FindFreeItemId(IDictionary allItems, byte start)
        {
            // The counter is an int so the loop can pass 255 and end. A byte counter would wrap to
            // 0 and loop forever.
            for (int i = start; i <= 255; i++)
            {
                byte id = (byte)i;

                if (!allItems.Contains(id))
                    return id;
            }

            // 0 means no free ID, which TryForgeItem treats as a permanent failure.
            return 0;
        }

        /// <summary>
        /// Runs only once. Each of the four patches is skipped when its target method cannot be
        /// found. The hover patches are added last.
        /// </summary>
        private static void InstallPatches()
        {
            if (_harmony != null)
                return;

            _harmony = new Harmony("torridex.howtofish.waterwalkingboots.itemtest");

            MethodInfo getName = AccessTools.Method(typeof(Item), "GetName");
            if (getName != null)
            {
                _harmony.Patch(
                    original: getName,
                    prefix: new HarmonyMethod(typeof(BootsItemRuntime), nameof(GetNamePrefix))
                );
            }

            MethodInfo syncedHolder = AccessTools.Method(typeof(Item), "SetSyncedHolder");
            if (syncedHolder != null)
            {
                _harmony.Patch(
                    original: syncedHolder,
                    postfix: new HarmonyMethod(typeof(BootsItemRuntime), nameof(SetSyncedHolderPostfix))
                );
            }

            MethodInfo slotSetItem = AccessTools.Method(typeof(InventorySlot), "SetItem");
            if (slotSetItem != null)
            {
                _harmony.Patch(
                    original: slotSetItem,
                    postfix: new HarmonyMethod(typeof(BootsItemRuntime), nameof(InventorySlotPostfix))
                );
            }

            MethodInfo underWaterCheck = AccessTools.Method(typeof(PlayerMovement), "UnderWaterCheck");
            if (underWaterCheck != null)
            {
                _harmony.Patch(
                    original: underWaterCheck,
                    postfix: new HarmonyMethod(typeof(BootsItemRuntime), nameof(UnderWaterCheckPostfix))
                );
            }

            InstallVendorHoverPatch();
        }

        /// <summary>
        /// Runs after the game's underwater check, and only for the local player's movement while
        /// the platform is supporting them. It forces the private _isSwimming field to false so the
        /// player is not put into swimming while standing on the water.
        /// </summary>
        static void UnderWaterCheckPostfix(PlayerMovement __instance)
        {
            if (!BootsActive || !WaterSurfaceSupportActive)
                return;
            Player player = Player.LocalPlayer;
            if (player == null || player.Movement != __instance)
                return;
            FieldInfo swimming = AccessTools.Field(typeof(PlayerMovement), "_isSwimming");
            swimming?.SetValue(__instance, false);
        }

        /// <summary>
        /// For the boots, returning false skips the original method and uses the fixed name. Every
        /// other item runs the original.
        /// </summary>
        static bool GetNamePrefix(Item __instance, ref string __result)
        {
            if (__instance != null && BootsId != 0 && __instance.ID == BootsId)
            {
                __result = "Water Walking Boots";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs after any item's holder changes, but only the boots' pickup keeper is refreshed.
        /// </summary>
        static void SetSyncedHolderPostfix(Item __instance)
        {
            if (__instance == null || BootsId == 0 || __instance.ID != BootsId)
                return;

            BootsPickupKeeper keeper = __instance.GetComponent<BootsPickupKeeper>();
            if (keeper != null)
                keeper.RefreshNow();
        }
        /// <summary>
        /// Runs after every inventory slot SetItem. On first use it records the slot's original
        /// image in an added state component. Then it removes any boots icon and indicator objects
        /// already in the slot. A slot that now holds something other than the boots gets its image
        /// restored; the boots get the icon texture, an empty 3D mesh and a fresh indicator.
        /// </summary>
        static void InventorySlotPostfix(InventorySlot __instance, Item item)
        {
            try
            {
                RawImage image = AccessTools.Field(typeof(InventorySlot), "_itemImage")?.GetValue(__instance) as RawImage;
                MeshFilter filter = AccessTools.Field(typeof(InventorySlot), "_filter")?.GetValue(__instance) as MeshFilter;
                WaterBootsSlotState state = __instance.GetComponent<WaterBootsSlotState>();
                if (state == null)
                {
                    state = __instance.gameObject.AddComponent<WaterBootsSlotState>();
                    // Captured only when the state component is first added, so the stored look is
                    // the slot's own, not the boots icon.
                    state.Capture(image);
                }

                foreach (WaterBootsSlotIcon oldIcon in __instance.GetComponentsInChildren<WaterBootsSlotIcon>(true))
                {
                    // DestroyImmediate removes them at once, so they are gone before the new
                    // indicator is added below.
                    if (oldIcon != null)
                        UnityEngine.Object.DestroyImmediate(oldIcon.gameObject);
                }

                foreach (WaterBootsSlotIndicator oldIndicator in __instance.GetComponentsInChildren<WaterBootsSlotIndicator>(true))
                {
                    if (oldIndicator != null)
                        UnityEngine.Object.DestroyImmediate(oldIndicator.gameObject);
                }

                bool isBoots = item != null && BootsId != 0 && item.ID == BootsId;
                if (!isBoots)
                {
                    state.Restore(image);
                    return;
                }

                BootsItemRuntime runtime = UnityEngine.Object.FindFirstObjectByType<BootsItemRuntime>();
                if (image != null && runtime != null && runtime._bootsTexture != null)
                {
                    image.texture = runtime._bootsTexture;
                    image.material = null;
                    image.uvRect = new Rect(0f, 0f, 1f, 1f);
                    image.color = Color.white;
                    image.enabled = true;
                    image.raycastTarget = false;
                }

                // The slot's 3D mesh is cleared even when the icon texture could not be applied.
                if (filter != null)
                    filter.sharedMesh = null;

                GameObject indicatorObject = new GameObject("WWBootsSlotIndicator");
                indicatorObject.transform.SetParent(__instance.transform, false);
                WaterBootsSlotIndicator indicator = indicatorObject.AddComponent<WaterBootsSlotIndicator>();
                indicator.Light = indicatorObject.AddComponent<RawImage>();
                indicator.Refresh();
            }
            catch (Exception error)
            {
                Plugin.Log.LogDebug("Could not update Water Walking Boots hotbar UI: " + error.Message);
            }
        }

        /// <summary>
        /// Looks up the field on the source's runtime type and writes it onto the destination. Here
        /// both objects are Items. A null value is skipped, so the destination keeps its default.
        /// </summary>
        private static void CopyOptionalField(object source, object destination, string fieldName)
        {
            FieldInfo field = AccessTools.Field(source.GetType(), fieldName);
            if (field == null)
                return;

            object value = field.GetValue(source);
            if (value != null)
                field.SetValue(destination, value);
        }

        /// <summary>
        /// A missing field is only logged. A value of the wrong type makes SetValue throw, which
        /// aborts TryForgeItem through its catch.
        /// </summary>
        private static void SetField(object target, string fieldName, object value)
        {
            FieldInfo field = AccessTools.Field(target.GetType(), fieldName);

            if (field != null)
                field.SetValue(target, value);
            else
                Plugin.Log.LogDebug("Optional field not found: " + target.GetType().Name + "." + fieldName);
        }

        /// <summary>
        /// Adds the template to FishNet's spawnable prefabs through reflection. It returns false
        /// when any piece is missing: the types, the NetworkObject component, the NetworkManager,
        /// SpawnablePrefabs or a matching AddObject.
        /// </summary>
        private static bool RegisterWithFishNet(GameObject template)
        {
            try
            {
                Type networkObjectType = Type.GetType("FishNet.Object.NetworkObject, FishNet.Runtime");
                Type instanceFinderType = Type.GetType("FishNet.InstanceFinder, FishNet.Runtime");

                if (networkObjectType == null || instanceFinderType == null)
                {
                    Plugin.Log.LogWarning("Could not resolve FishNet runtime types.");
                    return false;
                }

                Component networkObject = template.GetComponent(networkObjectType);

                if (networkObject == null)
                    return false;

                PropertyInfo networkManagerProp = instanceFinderType.GetProperty("NetworkManager", BindingFlags.Public | BindingFlags.Static);
                object networkManager = networkManagerProp?.GetValue(null);

                if (networkManager == null)
                {
                    Plugin.Log.LogWarning("FishNet NetworkManager is not ready.");
                    return false;
                }

                object manager = networkManager.GetType().GetProperty("SpawnablePrefabs")?.GetValue(networkManager);

                if (manager == null)
                    return false;

                MethodInfo addObject = null;

                // Uses the first public AddObject whose first parameter is a NetworkObject.
                foreach (MethodInfo method in manager.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (method.Name != "AddObject")
                        continue;

                    ParameterInfo[] methodParams = method.GetParameters();

                    if (methodParams.Length >= 1 && methodParams[0].ParameterType == networkObjectType)
                    {
                        addObject = method;
                        break;
                    }
                }

                if (addObject == null)
                    return false;

                ParameterInfo[] parameters = addObject.GetParameters();

                object[] args = new object[parameters.Length];
                args[0] = networkObject;

                // Every other parameter gets its declared default, false for a bool, or null.
                // Invoke turns a null for any other value type into that type's default. For
                // example, a required bool parameter becomes false.
                for (int i = 1; i < args.Length; i++)
                {
                    if (parameters[i].HasDefaultValue)
                        args[i] = parameters[i].DefaultValue;
                    else if (parameters[i].ParameterType == typeof(bool))
                        args[i] = false;
                    else
                        args[i] = null;
                }

                addObject.Invoke(manager, args);
                Plugin.Log.LogInfo("Registered Water Walking Boots with FishNet spawnables.");

                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("FishNet registration failed: " + e.Message);
                return false;
            }
        }
    }
}
