// Stand-in for Unity's engine core (UnityEngine.dll), written from what the plug-in calls: objects,
// game objects, components, the transform hierarchy, the script lifecycle, time and key input.
// Engine is the host's side: it empties the scene and runs one frame a call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; } = "";

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        // There is one scene here and nothing unloads it, so every object is kept already.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Unlike Unity, destroying here sends no OnDisable or OnDestroy to the scripts.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject gameObject)
                gameObject.Destroy();
            else if (obj is Component component && obj is not Transform)
                component.gameObject.components.Remove(component);
            if (obj is not null)
                obj.destroyed = true;
        }

        public static T[] FindObjectsByType<T>() where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Engine.objects.Where(g => findObjectsInactive == FindObjectsInactive.Include || g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<T>().ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();

        /// <summary>
        /// Copies a hierarchy: every component gets the original's field values, and references into
        /// the copied hierarchy, also inside arrays and lists, point at the copies. Meshes, materials
        /// and textures are shared.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, null, map);
            copy.name = original.name + "(Clone)";
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            foreach (var pair in map)
            {
                if (pair.Key is not Component source || source is Transform)
                    continue;
                // Unity copies only serialized fields and gives the copy its own instances of
                // serialized plain classes. This stub copies every instance field, private and
                // non-serialized ones too. Any value that is not a Unity Object, such as a
                // HandTransforms or a List of NPCQuest, stays shared between the original and the
                // copy.
                for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        field.SetValue(pair.Value, Remap(field.GetValue(source), map));
            }
            copy.Activate();
            return copy;
        }

        private static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag, activeSelf = source.activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components.Where(c => c is not Transform))
                map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            Type type = value?.GetType();
            if (value is Object obj)
                return map.TryGetValue(obj, out Object copy) ? copy : obj;
            if (value is Array array && type.GetElementType().IsSubclassOf(typeof(Object)))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericArguments()[0].IsSubclassOf(typeof(Object)))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                    copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            // Each call makes a new Mesh, where Unity shares one built-in mesh per primitive type.
            // Every type but Cube gets a SphereCollider, where Unity gives its other primitives
            // capsule or mesh colliders.
            primitive.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            primitive.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube)
                primitive.AddComponent<BoxCollider>();
            else
                primitive.AddComponent<SphereCollider>();
            return primitive;
        }

        /// <summary>
        /// Deactivating sends no OnDisable, unlike Unity, because Activate returns at once for an
        /// inactive object.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            Activate();
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
            if (activeInHierarchy && component is MonoBehaviour behaviour)
                behaviour.Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return new T[0];
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Runs Awake and OnEnable on what is now active in the hierarchy.
        internal void Activate()
        {
            if (!activeInHierarchy)
                return;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
                behaviour.Wake();
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Activate();
        }

        internal void Destroy()
        {
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Destroy();
            transform.parent?.children.Remove(transform);
            foreach (Component component in components)
                component.destroyed = true;
            destroyed = true;
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found)
                    return found;
            return default;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled only stores the flag. Unity would also send OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabled)
                Send("OnEnable");
        }

        // Calls the script's method of that name, private ones included; an exception is printed
        // and the frame goes on, as Unity logs it.
        internal void Send(string message)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null)
                    continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException error)
                {
                    Console.WriteLine(error.InnerException);
                }
                return;
            }
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new(1f, 1f, 1f);
        public Vector3 forward => rotation * Vector3.forward;
        internal Quaternion rotation => parent is null ? localRotation : parent.rotation * localRotation;
        internal Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent is null ? value : parent.InverseTransformPoint(value);
        }

        internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position), scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        /// <summary>
        /// Only the world position is kept. With worldPositionStays, Unity also keeps the world
        /// rotation and scale.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        /// <summary>
        /// Only a direct child's exact name is matched. Unity also accepts paths such as "a/b".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>The host presses a key: GetKeyDown is true for it in the next frame.</summary>
        public static void Press(KeyCode key) => down.Add(key);
    }

    /// <summary>The host's side of the engine: an empty scene, and one frame a call.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();

        public static void Reset()
        {
            foreach (GameObject gameObject in objects.ToArray())
                if (gameObject.transform.parent is null)
                    gameObject.Destroy();
        }

        public static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            foreach (MonoBehaviour behaviour in Running())
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            // FixedUpdate runs exactly once per frame here. Unity runs it on its own fixed step,
            // zero or more times a frame.
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate", "OnGUI" })
            {
                // OnGUI is sent once a frame, clearing the boxes first. Unity sends it once for
                // each GUI event, often several times a frame.
                if (message == "OnGUI")
                    GUI.boxes.Clear();
                foreach (MonoBehaviour behaviour in Running())
                    behaviour.Send(message);
            }
            Input.down.Clear();
        }

        // Enabled scripts on objects active in the hierarchy, checked again as each one's turn comes.
        private static IEnumerable<MonoBehaviour> Running() =>
            Object.FindObjectsByType<MonoBehaviour>().Where(b => b != null && b.enabled && b.gameObject.activeInHierarchy);
    }
}
