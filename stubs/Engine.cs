// Stand-in for the Unity engine (UnityEngine and its Rendering, Networking and AddressableAssets
// parts): the members that the plug-in, its example and its tests call, each doing the small real
// thing on plain data. It is not Unity: there is no renderer, scene or frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        // Component fields are copied and arrays cloned, so changing the copy never changes the
        // original; the children are copied the same way.
        public static GameObject Instantiate(GameObject source, Transform parent)
        {
            // Unlike Unity's Instantiate, the copy keeps the source's name without "(Clone)",
            // Awake is not run on the copied components, and fields that point at other objects in
            // the source hierarchy still point at the originals.
            var copy = new GameObject(source.name) { active = source.active };
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                for (var type = clone.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(clone) is Array array) field.SetValue(clone, array.Clone());
                clone.gameObject = copy; copy.components.Add(clone);
            }
            copy.transform.SetParent(parent);
            foreach (var child in source.transform.children) Instantiate(child.gameObject, copy.transform);
            return copy;
        }

        // Takes effect at once, children and components included, and calls OnDestroy as Unity does.
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (var component in gameObject.components.ToArray()) Destroy(component);
            }
            else if (obj is Component component) { component.gameObject.components.Remove(component); Message(component, "OnDestroy"); }
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);
        // There are no scenes to leave.
        public static void DontDestroyOnLoad(Object obj) { }

        internal static void Message(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new(); internal bool active = true;
        public Transform transform { get; }

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name; transform = (Transform)AddComponent(typeof(Transform));
            foreach (var type in components) AddComponent(type);
        }

        /// <summary>
        /// Only the flag changes; OnEnable and OnDisable are not called as they are in Unity.
        /// </summary>
        public void SetActive(bool value) => active = value;

        // Awake runs as soon as the component is added, as Unity does: this is how a plug-in starts.
        public Component AddComponent(Type type)
        {
            // Awake runs here even when the GameObject is inactive, whereas Unity waits until the
            // object becomes active.
            var component = (Component)Activator.CreateInstance(type); component.gameObject = this;
            components.Add(component); Message(component, "Awake"); return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            !includeInactive && !active ? new T[0] : components.OfType<T>()
                .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class MonoBehaviour : Component { }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new(); Transform parent;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this); parent = newParent; newParent?.children.Add(this);
        }
    }

    public class ScriptableObject : Object { public static T CreateInstance<T>() where T : ScriptableObject, new() => new(); }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static implicit operator Color32(Color c) => new(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
        static byte Byte(float value) => (byte)Mathf.Round(Mathf.Clamp01(value) * 255f);
    }

    public struct Color32 { public byte r, g, b, a; public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; } }

    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }

    public struct Vector3
    {
        public float x, y, z; public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Rect { public float x, y, width, height; public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; } }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t); t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { sRGB }

    // Pixels are kept row by row from the bottom, as Unity reads them.
    public class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        public int width { get; private set; } public int height { get; private set; }
        public FilterMode filterMode; public TextureWrapMode wrapMode;
        internal void Resize(int newWidth, int newHeight) { width = newWidth; height = newHeight; pixels = new Color32[newWidth * newHeight]; }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D white;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false) => Resize(width, height);

        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4, TextureFormat.RGBA32, false)
            { name = "UnityWhite", pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray() };

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        // There is no graphics memory to upload to.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; ++y)
            for (int x = 0; x < (int)source.width; ++x)
                pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// Each call makes a new texture, where Unity hands out pooled ones; depth and format are
        /// ignored.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        { var texture = new RenderTexture(); texture.Resize(width, height); return texture; }

        public static void ReleaseTemporary(RenderTexture texture) => Destroy(texture);
    }

    public static class Graphics
    {
        /// <summary>
        /// Pixels are copied index by index up to the shorter array, with no scaling, where Unity
        /// draws the source stretched over the whole destination.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) =>
            Array.Copy(source.pixels, dest.pixels, Math.Min(source.pixels.Length, dest.pixels.Length));
    }

    /// <summary>
    /// A settable field fixed at Vulkan, where Unity reports the device actually in use.
    /// </summary>
    public static class SystemInfo { public static Rendering.GraphicsDeviceType graphicsDeviceType = Rendering.GraphicsDeviceType.Vulkan; }

    public static class ImageConversion
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // Only PNG, and only its header: the size comes from it, the pixels stay blank.
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            texture.Resize(BigEndian(data, 16), BigEndian(data, 20)); return true;
        }

        static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; } public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; } public float pixelsPerUnit { get; private set; }

        // The pivot is given normalised and kept in pixels, as Unity reports it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new()
            { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    // Properties exist once set, as a shader's would.
    public sealed class Material : Object
    {
        readonly Dictionary<string, object> properties = new(); readonly HashSet<string> keywords = new();

        public Material() { }
        public Material(Material source) { name = source.name; properties = new(source.properties); keywords = new(source.keywords); }

        public bool HasProperty(string property) => properties.ContainsKey(property);
        public Texture GetTexture(string property) => Get<Texture>(property);
        public Color GetColor(string property) => Get<Color>(property);
        public float GetFloat(string property) => Get<float>(property);
        T Get<T>(string property) => properties.TryGetValue(property, out var value) && value is T typed ? typed : default;
        public void SetTexture(string property, Texture value) => properties[property] = value;
        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        // The getter hands out a copy, as Unity's does, so changes must be written back.
        public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }
    }

    public sealed class Light : Component { public Color color; }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, Vulkan }
}

namespace UnityEngine.Networking
{
    // True while the host runs as server.
    public static class NetworkServer { public static bool active; }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // The game's assets by key; a caller may put its own asset under a key.
        public static readonly Dictionary<object, Object> assets = new();

        /// <summary>
        /// Unlike Addressables, nothing loads in the background: the handle holds its result at
        /// once, and a missing key or an asset of another type gives null.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            new(assets.TryGetValue(key, out var asset) ? asset as T : null);
    }

    public readonly struct AsyncOperationHandle<T> { readonly T result; public AsyncOperationHandle(T result) => this.result = result; public T WaitForCompletion() => result; }

    public class AssetReference
    {
        public AssetReference(string key) => RuntimeKey = key;
        public object RuntimeKey { get; }
        public bool RuntimeKeyIsValid() => RuntimeKey is string key && key.Length > 0;
    }
}
