// Stand-in for the Unity engine (UnityEngine), which is the host and is not rebuilt:
// only the members that src/ and the host's part in example/ call, each doing its plain work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class Object
    {
        // Every GameObject made is in the scene until Destroy
        private protected static readonly List<GameObject> _scene = new List<GameObject>();

        private bool _destroyed;

        public virtual string name { get; set; }

        // As in the engine, a destroyed object compares equal to null
        public static bool operator ==(Object a, Object b) => a is null || a._destroyed ? b is null || b._destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Here the object is marked, unparented and unlisted at once, with its children. Unity
        /// carries out Destroy only after the current Update loop, so in this stub DestroyImmediate
        /// behaves just like Destroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj._destroyed = true;
            if (!(obj is GameObject gameObject)) return;
            foreach (Transform child in gameObject.transform) Destroy(child.gameObject);
            gameObject.transform.SetParent(null, false);
            _scene.Remove(gameObject);
        }

        public static void DestroyImmediate(GameObject obj) { Destroy(obj); }

        // A new object under parent, with fresh components of the original's types
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            // Skip(1) passes over the RectTransform the constructor already added. Each other
            // component is a fresh default instance, and no children are copied, unlike Unity,
            // which clones field values and the whole child hierarchy.
            foreach (Component c in original.components.Skip(1)) copy.Add((Component)Activator.CreateInstance(c.GetType()));
            copy.transform.SetParent(parent, false);
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Component
        {
            return FindObjectsOfType<T>(false).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Component
        {
            return _scene.Where(o => includeInactive || o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            // In this stub every object starts with a RectTransform, where Unity gives a new
            // GameObject a plain Transform.
            Add(new RectTransform());
            _scene.Add(this);
        }

        // The first component: a RectTransform
        public Transform transform => (Transform)components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag is set, where Unity also calls OnEnable or OnDisable on the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            if (transform is T existing) return existing;
            return (T)Add(new T());
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new List<Transform>();
        internal Transform parent;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // No rotation or scale: the localPositions added up its parents
        internal Vector3 position => parent == null ? localPosition : parent.position + localPosition;

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
            if (worldPositionStays) localPosition = world - (p == null ? Vector3.zero : p.position);
        }

        // Walks a copy of the children, so they can be destroyed on the way
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// The rect comes from sizeDelta and pivot alone, so it matches Unity only when anchorMin
        /// equals anchorMax. Unity also adds the parent's size times the anchor spread.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        // The rect's pivot stands at its position on the screen
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - rect.position;
            return true;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float xMax => x + width;
        public float yMin => y;
        public float yMax => y + height;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color cyan => new Color(0, 1, 1, 1);
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        public static float Abs(float f) => MathF.Abs(f);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public void SetVector(string name, Vector4 value) { _properties[name] = value; }
        public void SetFloat(string name, float value) { _properties[name] = value; }
        public Vector4 GetVector(string name) => _properties.TryGetValue(name, out object v) ? (Vector4)v : default;
        public float GetFloat(string name) => _properties.TryGetValue(name, out object v) ? (float)v : 0f;
        public Texture GetTexture(string name) => _properties.TryGetValue(name, out object v) ? v as Texture : null;
    }

    public enum TextureWrapMode { Repeat, Mirror }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // True for a PNG or JPEG that decodes; anything else leaves the texture as it was
        public bool LoadImage(byte[] data)
        {
            bool png = data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpeg = data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpeg) return false;
            try
            {
                // Only the width and height are kept from the decoded image, where Unity also
                // loads the pixels into the texture.
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored here, where Unity uses them to cut the sprite from the
        /// texture and to place its origin.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    // What the host sets for the frame
    public static class Input
    {
        public static float scrollWheel;
        public static bool leftButton;
        public static Vector3 mousePosition;
        public static Touch[] touches = new Touch[0];

        public static int touchCount => touches.Length;

        /// <summary>
        /// Any other axis reads as 0 here, where Unity returns the value of axes set up in the
        /// input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scrollWheel : 0f;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetMouseButton(int button) => button == 0 && leftButton;
    }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum TouchPhase { Moved }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        // A folder "Data" in the directory the program starts in, so Backgrounds is made there
        public static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        public static bool isPlaying = true;
    }

    public struct LayerMask
    {
        // The engine's built-in layers: the project's settings add none here
        private static readonly string[] _layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public static int NameToLayer(string layerName) => Array.IndexOf(_layers, layerName);
    }

    public class LineRenderer : Component
    {
        private Vector3[] _positions = new Vector3[0];
        public Material material;
        public float startWidth, endWidth;
        public bool useWorldSpace = true;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public class Camera : Component { }

    public struct UIVertex
    {
        public Vector3 position;
        public Color color;

        public static UIVertex simpleVert => new UIVertex { color = Color.white };
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _calls = new List<Action>();

        public void AddListener(Action call) { _calls.Add(call); }
        public void Invoke() { foreach (Action call in _calls) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> _calls = new List<Action<T0>>();

        public void AddListener(Action<T0> call) { _calls.Add(call); }
        public void Invoke(T0 arg) { foreach (Action<T0> call in _calls) call(arg); }
    }
}
