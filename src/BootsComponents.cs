/*
 * Unity components that keep a boots item's dropped physics, world model and inventory slot image
 * in a consistent state. BootsPickupKeeper and BootsWorldVisualKeeper poll on unscaled-time timers
 * and re-apply state each tick, so changes made elsewhere are undone within a fraction of a
 * second. WaterBootsSlotState saves a slot RawImage's appearance once so it can be put back later.
 * WaterBootsSlotIndicator shows a shared one-pixel green texture whose visibility follows
 * BootsItemRuntime.BootsActive.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace WaterWalkingBoots
{
    public sealed class BootsPickupKeeper : MonoBehaviour
    {
        public Collider PickupCollider;
        public Collider[] WorldColliders;
        public Rigidbody Body;
        private Item _item;
        private float _timer;

        private void Awake()
        {
            _item = GetComponent<Item>();
        }

        private void OnEnable()
        {
            RefreshNow();
        }

        private void Update()
        {
            _timer -= Time.unscaledDeltaTime;
            if (_timer <= 0f)
            {
                // The 0.15 s interval uses unscaled time, so the restore keeps running even when
                // Time.timeScale is zero.
                _timer = 0.15f;
                RefreshNow();
            }
        }

        public void RefreshNow()
        {
            if (_item == null) _item = GetComponent<Item>();
            if (_item == null) return;

            var held = false;
            // Any exception while reading the local player's state is swallowed, which leaves held
            // false and lets the restore go ahead.
            try
            {
                var player = Player.LocalPlayer;
                held = player != null && player.Holding != null && player.Holding.HeldItem == _item;
            }
            catch
            {
            }

            // Leave the item alone while the local player is holding it.
            if (held) return;

            try
            {
                // The private fields are looked up by name only while unset. If a lookup fails,
                // the value stays null, that step below is skipped, and the lookup is retried on
                // the next refresh.
                if (PickupCollider == null)
                {
                    var pickupField = AccessTools.Field(typeof(Item), "_pickUpCollider");
                    PickupCollider = (pickupField != null ? pickupField.GetValue(_item) : null) as Collider;
                }

                // An empty array counts as unset too, so an Item whose collider list was empty is
                // queried again on each refresh.
                if (WorldColliders == null || WorldColliders.Length == 0)
                {
                    var worldField = AccessTools.Field(typeof(Item), "_worldColliders");
                    WorldColliders = (worldField != null ? worldField.GetValue(_item) : null) as Collider[];
                }

                if (Body == null) Body = GetComponent<Rigidbody>();

                if (PickupCollider != null)
                {
                    PickupCollider.enabled = true;
                    // The pickup collider stays a trigger while the world colliders below are made
                    // non-trigger, so only the world colliders give the body solid contacts.
                    PickupCollider.isTrigger = true;
                    if (!PickupCollider.gameObject.activeSelf) PickupCollider.gameObject.SetActive(true);
                }

                if (WorldColliders != null)
                {
                    for (var i = 0; i < WorldColliders.Length; i++)
                    {
                        var c = WorldColliders[i];
                        if (c == null) continue;

                        c.enabled = true;
                        c.isTrigger = false;
                        if (!c.gameObject.activeSelf) c.gameObject.SetActive(true);
                    }
                }

                if (Body != null)
                {
                    Body.isKinematic = false;
                    Body.detectCollisions = true;
                    Body.useGravity = true;
                    Body.WakeUp();
                }

                // This only matters when RefreshNow is called from outside, because Update and
                // OnEnable never run on an inactive object.
                if (!gameObject.activeSelf) gameObject.SetActive(true);
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level only, and the whole restore is tried again on
                // the next tick.
                Plugin.Log.LogDebug("Boots dropped-item state restore failed: " + ex.Message);
            }
        }
    }

    public sealed class WaterBootsSlotState : MonoBehaviour
    {
        private Texture _texture;
        private Material _material;
        private Rect _uvRect;
        private Color _color;
        private bool _raycastTarget;
        private bool _captured;

        public void Capture(RawImage image)
        {
            // Capture is one-shot. Later calls keep the first snapshot, so Restore returns the
            // image to how it looked before the first capture.
            if (_captured || image == null) return;
            _texture = image.texture;
            _material = image.material;
            _uvRect = image.uvRect;
            _color = image.color;
            _raycastTarget = image.raycastTarget;
            _captured = true;
        }

        public void Restore(RawImage image)
        {
            if (!_captured || image == null) return;
            image.texture = _texture;
            image.material = _material;
            image.uvRect = _uvRect;
            image.color = _color;
            image.raycastTarget = _raycastTarget;
            // The enabled flag is not part of the snapshot, so Restore always leaves the image
            // enabled.
            image.enabled = true;
        }
    }

    public sealed class WaterBootsSlotIcon : MonoBehaviour
    {
    }

    public sealed class WaterBootsSlotIndicator : MonoBehaviour
    {
        public RawImage Light;
        /// <summary>
        /// The texture is static, so every indicator shares it. It is created lazily on the first
        /// Refresh with a non-null Light.
        /// </summary>
        private static Texture2D _greenPixel;

        public void Refresh()
        {
            if (Light == null) return;

            if (_greenPixel == null)
            {
                _greenPixel = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                _greenPixel.name = "WWBootsGreenIndicator";
                _greenPixel.SetPixel(0, 0, new Color(0.16f, 1f, 0.32f, 1f));
                _greenPixel.Apply();
            }

            Light.texture = _greenPixel;
            Light.uvRect = new Rect(0f, 0f, 1f, 1f);
            Light.color = Color.white;
            // The texture and colour are set on every call, but whether the light shows depends
            // only on BootsItemRuntime.BootsActive.
            Light.enabled = BootsItemRuntime.BootsActive;
        }
    }

    public sealed class BootsWorldVisualKeeper : MonoBehaviour
    {
        public GameObject VisualRoot;
        public Texture2D SourceTexture;
        private Renderer[] _renderers;
        /// <summary>
        /// These are cloned copies of each renderer's materials, taken when the copies are first
        /// built.
        /// </summary>
        private Material[][] _defaultMaterials;
        private float _refreshTimer;

        private void Awake()
        {
            EnsureVisual();
        }

        private void OnEnable()
        {
            EnsureVisual();
        }

        private void LateUpdate()
        {
            _refreshTimer -= Time.unscaledDeltaTime;
            if (_refreshTimer <= 0f)
            {
                _refreshTimer = 0.5f;
                EnsureVisual();
            }
        }

        /// <summary>
        /// Runs on Awake, OnEnable and every 0.5 s of unscaled time. It reactivates the model child
        /// and reapplies the saved materials, undoing any material swaps made since.
        /// </summary>
        private void EnsureVisual()
        {
            if (VisualRoot == null)
            {
                var child = transform.Find("WWBootsModel");
                if (child != null) VisualRoot = child.gameObject;
            }
            if (VisualRoot == null) return;

            VisualRoot.SetActive(true);
            // Renderers are cached once, including inactive children. Renderers added later are
            // not picked up, and destroyed ones compare equal to null and are skipped below.
            if (_renderers == null)
                _renderers = VisualRoot.GetComponentsInChildren<Renderer>(true);

            // Copies are rebuilt only if the array lengths differ. For example, two renderers with
            // 2 and 1 materials give inner arrays of length 2 and 1, and null slots stay null.
            if (_defaultMaterials == null || _defaultMaterials.Length != _renderers.Length)
            {
                _defaultMaterials = new Material[_renderers.Length][];
                for (var r = 0; r < _renderers.Length; r++)
                {
                    var materials = _renderers[r].sharedMaterials;
                    _defaultMaterials[r] = new Material[materials.Length];
                    for (var m = 0; m < materials.Length; m++)
                        _defaultMaterials[r][m] = materials[m] == null ? null : new Material(materials[m]);
                }
            }

            for (var r = 0; r < _renderers.Length; r++)
            {
                var renderer = _renderers[r];
                if (renderer == null) continue;
                renderer.sharedMaterials = _defaultMaterials[r];
                renderer.enabled = true;
            }
        }
    }
}
