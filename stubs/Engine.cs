// Stand-in for the Unity engine API (objects, scene, physics, data, logging and input), written for
// this project's scripts; Unity itself is not rebuilt here. Only the members that src/, the example
// and the tests call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;

        public string name
        {
            get => objectName;
            set => objectName = value;
        }

        /// <summary>True when the object is there, as Unity's own test.</summary>
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null);

        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T FindObjectOfType<T>() where T : Object
        {
            return SceneManager.Objects.SelectMany(o => o.Components).OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Makes the object, then sends it Awake and OnEnable as Unity does.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject obj = (ScriptableObject)Activator.CreateInstance(type, true);
            Wake(obj);
            return obj;
        }

        internal static void Wake(ScriptableObject obj)
        {
            StandIn.Send(obj, "Awake");
            StandIn.Send(obj, "OnEnable");
        }
    }

    /// <summary>A new GameObject joins the active scene.</summary>
    public class GameObject : Object
    {
        public int layer;
        public Transform transform { get; }
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            SceneManager.Objects.Add(this);
        }

        /// <summary>
        /// No message is sent to the new component; Unity calls Awake and OnEnable on a
        /// MonoBehaviour during AddComponent.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();
    }

    public class Transform : Component
    {
        public Vector3 position;
        /// <summary>
        /// A plain field that only LookAt changes; in Unity, forward is derived from the rotation.
        /// </summary>
        public Vector3 forward = Vector3.forward;

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = (worldPosition - position).normalized;
            if (direction != Vector3.zero)
            {
                forward = direction;
            }
        }
    }

    /// <summary>Rays from a camera look straight down: screen (x, y) is world (x, ?, y).</summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first Camera found in the scene; Unity returns the enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        public Ray ScreenPointToRay(Vector3 position) => StandIn.RayDown(position);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    /// <summary>An axis-aligned box of size around its transform's position plus center.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    /// <summary>The host sets bounds; nothing is rendered.</summary>
    public class MeshRenderer : Component
    {
        public Bounds bounds;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
            StandIn.Logs.Add(message.ToString());
        }

        /// <summary>Printed and kept with an "[Error] " mark in front.</summary>
        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
            StandIn.Logs.Add("[Error] " + message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
            StandIn.Drawn.Add($"Line {start} {end} {color}");
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f)
        {
            StandIn.Drawn.Add($"Ray {start} {dir} {color}");
        }
    }

    /// <summary>Set by the host for each frame.</summary>
    public static class Time
    {
        public static float deltaTime;
    }

    /// <summary>Set by the host for each frame: the button pressed down this frame (-1 for none).</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static int buttonDown = -1;

        public static bool GetMouseButtonDown(int button) => button == buttonDown;
    }

    /// <summary>Casts against the enabled BoxColliders of the active scene.</summary>
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -1)
        {
            Vector3 line = end - start;
            return Cast(new Ray(start, line), line.magnitude, layerMask, out _);
        }

        /// <summary>
        /// Every layer is tested here; Unity's default mask leaves out the Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            return Cast(ray, maxDistance, -1, out hitInfo);
        }

        /// <summary>Nearest box entered along the ray within maxDistance; a box holding the origin is not hit.</summary>
        private static bool Cast(Ray ray, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            if (ray.direction == Vector3.zero)
            {
                return false;
            }
            foreach (BoxCollider box in SceneManager.Objects.Where(o => (layerMask & (1 << o.layer)) != 0)
                .SelectMany(o => o.Components).OfType<BoxCollider>().Where(c => c.enabled))
            {
                float enter = Entry(ray, box.bounds);
                if (enter >= 0f && enter <= maxDistance && enter < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * enter, distance = enter, collider = box };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Distance at which the ray enters the box, or -1 when it misses or starts inside.</summary>
        private static float Entry(Ray ray, Bounds bounds)
        {
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { bounds.min.x, bounds.min.y, bounds.min.z };
            float[] max = { bounds.max.x, bounds.max.y, bounds.max.z };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-9f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (min[axis] - origin[axis]) / direction[axis];
                float t2 = (max[axis] - origin[axis]) / direction[axis];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter <= exit ? enter : -1f;
        }
    }

    /// <summary>Loads the assets of a type from Assets/Resources/folder, each a JSON file.</summary>
    public static class Resources
    {
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine("Assets", "Resources", path);
            if (!Directory.Exists(folder))
            {
                return new Object[0];
            }
            List<Object> found = new List<Object>();
            foreach (string file in Directory.GetFiles(folder, "*.asset").OrderBy(f => f))
            {
                ScriptableObject asset = ScriptableObject.CreateInstance(systemTypeInstance);
                try
                {
                    // A file whose fields the type does not hold is an asset of another type.
                    JsonConvert.PopulateObject(File.ReadAllText(file), asset, JsonUtility.Settings(MissingMemberHandling.Error));
                }
                catch (JsonException)
                {
                    continue;
                }
                asset.name = Path.GetFileNameWithoutExtension(file);
                found.Add(asset);
            }
            return found.ToArray();
        }
    }

    /// <summary>Reads and writes public and [SerializeField] fields only, as Unity does.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings());
        }

        /// <summary>
        /// No type check is made; Unity's FromJson rejects types derived from UnityEngine.Object
        /// and needs FromJsonOverwrite for them.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings());

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings());
        }

        internal static JsonSerializerSettings Settings(MissingMemberHandling missing = MissingMemberHandling.Ignore)
        {
            return new JsonSerializerSettings
            {
                ContractResolver = Resolver,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MissingMemberHandling = missing
            };
        }

        private static readonly FieldResolver Resolver = new FieldResolver();

        private class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> fields = new List<MemberInfo>();
                for (Type type = objectType; type != null && type != typeof(Object); type = type.BaseType)
                {
                    fields.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute)) : f.IsDefined(typeof(SerializeField))));
                }
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "Untitled" };
        internal static readonly List<GameObject> Objects = new List<GameObject>();

        public static Scene GetActiveScene() => active;

        /// <summary>Starts a new, empty scene of that name; kept assets stay.</summary>
        public static void LoadScene(string sceneName)
        {
            // The new scene is in place as soon as this returns; Unity finishes LoadScene in the
            // next frame and loads the named scene's contents instead of starting empty.
            active = new Scene { name = sceneName };
            Objects.Clear();
            StandIn.Clear();
        }
    }
}
