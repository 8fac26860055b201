// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): plain, with
// the members that the plugin and the host call. Engine.Frame is the host's call that runs one frame.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public float sqrMagnitude => x * x + y * y + z * z + w * w;
    }

    /// No rotation is ever applied.
    public struct Quaternion { }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f);
        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp01(t);
            return new(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float v) => Math.Abs(v);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Engine
    {
        /// The host's call: time moves on, then LateUpdate runs on every active behaviour.
        public static void Frame(float seconds)
        {
            Time.frameCount++;
            Time.time += seconds;
            Time.unscaledTime += seconds;
            Time.unscaledDeltaTime = seconds;
            foreach (var b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled))
                b.GetType().GetMethod("LateUpdate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
        }
    }

    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        /// Every object made, components and assets alike, for the Find calls.
        static readonly List<Object> all = new();
        static int lastId;
        int id;

        public Object() { Register(); }
        void Register() { id = ++lastId; all.Add(this); }

        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;

        /// No level is ever unloaded here.
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            all.OfType<T>().Where(o => o is not Component c || c.gameObject.activeInHierarchy).ToArray();

        internal static T[] FindAll<T>() => all.OfType<T>().ToArray();

        internal Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy.Register();
            return copy;
        }

        /// Copies the object of the component, without its children, under the parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            GameObject from = original.gameObject, go = (GameObject)from.Copy();
            go.name = from.name + "(Clone)";
            // No Awake runs on the copies, unlike Unity, which calls Awake on the components of an
            // instantiated active object. Each copy is also a memberwise copy, so lists and other
            // reference fields are shared with the original, where Unity gives the clone's
            // serialized fields values of their own.
            go.components = from.components.Select(c => (Component)c.Copy()).ToList();
            go.components.ForEach(c => c.gameObject = go);
            go.transform = (Transform)from.transform.Copy();
            go.transform.gameObject = go;
            go.transform.children = new();
            go.transform.parent = null;
            go.transform.SetParent(parent, true);
            return go.GetComponent<T>();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();
        public Transform transform { get; internal set; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name, params Type[] components)
        {
            // The components parameter is ignored, whereas Unity adds a component of each listed
            // type.
            this.name = name;
            // Every object gets a RectTransform, as a canvas or a text would give it one.
            transform = new RectTransform { gameObject = this };
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            // This stub calls Awake even when the object is inactive, where Unity waits until the
            // object first becomes active.
            c.gameObject = this;
            components.Add(c);
            // Awake runs at once, private or not.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return default;
            if (GetComponent<T>() is T found) return found;
            return transform.children.Select(c => c.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    /// Positions are world positions; no rotation, and a parent's scale is not carried down.
    public class Transform : Component
    {
        internal List<Transform> children = new();
        public Transform parent { get; internal set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 lossyScale => localScale;
        public Vector3 forward => new(0f, 0f, 1f);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored: position is always a world position, so both modes
            // keep it. In Unity, false keeps the local position, and the object moves with its new
            // parent.
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    /// Sized by sizeDelta alone, whatever the anchors.
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot = new(0.5f, 0.5f), anchoredPosition, sizeDelta, offsetMin, offsetMax;

        public Rect rect => new(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);

        /// Bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 p = position, s = lossyScale;
            corners[0] = new(p.x + r.x * s.x, p.y + r.y * s.y, p.z);
            corners[1] = new(p.x + r.x * s.x, p.y + r.yMax * s.y, p.z);
            corners[2] = new(p.x + r.xMax * s.x, p.y + r.yMax * s.y, p.z);
            corners[3] = new(p.x + r.xMax * s.x, p.y + r.y * s.y, p.z);
        }
    }

    public static class RectTransformUtility
    {
        /// The rect is taken to cover the screen from its lower left corner, as a canvas does.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new(screenPoint.x + rect.rect.x, screenPoint.y + rect.rect.y);
            return true;
        }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    /// Orthographic. The main camera is the enabled one named "Main Camera".
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
        public static Camera main => allCameras.FirstOrDefault(c => c.name == "Main Camera");

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float perUnit = Screen.height / (2f * orthographicSize);
            Vector3 c = transform.position;
            return new((p.x - c.x) * perUnit + Screen.width / 2f, (p.y - c.y) * perUnit + Screen.height / 2f, p.z - c.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float planeDistance = 100f;
        public int sortingOrder;

        /// A canvas covers the screen.
        void Awake() => ((RectTransform)transform).sizeDelta = new(Screen.width, Screen.height);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true, interactable = true;
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
        public Vector4 border;
    }

    public class SpriteRenderer : Component { }

    public class Collision
    {
        public GameObject gameObject;
    }

    /// The game's layer names, set by the host.
    public static class LayerMask
    {
        public static readonly string[] names = new string[32];
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll<T>();
    }

    public enum KeyCode { None = 0, Delete = 127 }

    /// Keys are held by the host.
    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new();
        public static bool GetKey(KeyCode key) => held.Contains(key);
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public class Image : Behaviour
    {
        public enum Type { Simple, Sliced }
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Sprite sprite;
        public Type type;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }

    public enum LoadSceneMode { Single, Additive }

    /// A load only raises sceneLoaded; no object is unloaded.
    public static class SceneManager
    {
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;
        public static void LoadScene(string sceneName, LoadSceneMode mode) => sceneLoaded?.Invoke(new Scene(), mode);
    }
}
