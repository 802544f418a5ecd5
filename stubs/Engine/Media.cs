// Stand-in for the Unity engine (UnityEngine): time, screen, camera, animation, audio, renderers, textures,
// WWW and asset bundles, doing for CybeVan what the engine does and no more. It is not Unity: nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Defaults to 1280 by 720 and can be set; Unity's Screen.width and height are read-only
        /// and report the real display.
        /// </summary>
        private static int screenWidth = 1280;
        private static int screenHeight = 720;

        public static int width { get { return screenWidth; } set { screenWidth = value; } }
        public static int height { get { return screenHeight; } set { screenHeight = value; } }
    }

    public static class Application
    {
        /// <summary>
        /// Settable and null until assigned; in Unity it is read-only and supplied by the platform.
        /// </summary>
        public static string persistentDataPath { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// How often the device has vibrated.
        /// </summary>
        public static int VibrateCount { get; private set; }

        /// <summary>
        /// Only counts the call; Unity vibrates the device.
        /// </summary>
        public static void Vibrate()
        {
            VibrateCount++;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Does nothing; Unity's version unloads unreferenced assets and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class GL
    {
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
        {
            // Returns the matrix unchanged; Unity adapts it to the graphics API in use.
            return proj;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            // No MainCamera tag check, which Unity's Camera.main requires.
            get { return (Camera)FindObjectOfType(typeof(Camera)); }
        }

        public Matrix4x4 projectionMatrix
        {
            // Fixed at 60 degrees, 0.3 to 1000 and the screen aspect; in Unity these are camera
            // settings and projectionMatrix can be set.
            get { return Matrix4x4.Perspective(60, (float)Screen.width / Screen.height, 0.3f, 1000f); }
        }

        /// <summary>
        /// Camera space looks down -z, as OpenGL's.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix; }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(view);
            return new Vector3((ndc.x + 1) / 2 * Screen.width, (ndc.y + 1) / 2 * Screen.height, -view.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Matrix4x4 proj = projectionMatrix;
            float ndcX = position.x / Screen.width * 2 - 1;
            float ndcY = position.y / Screen.height * 2 - 1;
            Vector3 view = new Vector3(ndcX * position.z / proj[0, 0], ndcY * position.z / proj[1, 1], -position.z);
            return worldToCameraMatrix.inverse.MultiplyPoint(view);
        }
    }

    public class Texture : Object
    {
    }

    public enum TextureFormat
    {
        RGB24,
    }

    public class Texture2D : Texture
    {
        private byte[] data;

        /// <summary>
        /// The format and mipChain arguments are ignored; Unity adds mip levels to the raw data
        /// when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Load(new byte[width * height * 3]);
        }

        internal void Load(byte[] pixels)
        {
            data = (byte[])pixels.Clone();
        }

        public void Apply()
        {
        }

        public byte[] GetRawTextureData()
        {
            return (byte[])data.Clone();
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Color color { get; set; }
        public Texture mainTexture { get; set; }

        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return (float)properties[name]; }
        public void SetMatrix(string name, Matrix4x4 value) { properties[name] = value; }
        public Matrix4x4 GetMatrix(string name) { return (Matrix4x4)properties[name]; }
    }

    /// <summary>
    /// A renderer of a unit cube mesh.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField]
        private bool isEnabled = true;
        [SerializeField]
        private Material renderMaterial;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public Material material
        {
            get { return renderMaterial ?? (renderMaterial = new Material()); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get { return transform.localToWorldMatrix; }
        }

        public Bounds bounds
        {
            get
            {
                Matrix4x4 matrix = localToWorldMatrix;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = matrix.MultiplyPoint(new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f));
                    min = Vector3.Min(min, corner);
                    max = Vector3.Max(max, corner);
                }
                return new Bounds((min + max) / 2, max - min);
            }
        }
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    [Serializable]
    public class AnimationEvent
    {
        public float time { get; set; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get; set; }

        public AnimationClip()
        {
            events = new AnimationEvent[0];
        }
    }

    [Serializable]
    public class AnimationState
    {
        [SerializeField]
        internal AnimationClip clip;
        [SerializeField]
        internal string stateName;
        internal bool playing;
        internal float startTime;

        public string name { get { return stateName; } }
        public float length { get { return clip.length; } }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }

        internal bool IsPlaying
        {
            get
            {
                bool loops = wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever;
                return playing && (loops || Time.time - startTime < length);
            }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField]
        private List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get { return states.FirstOrDefault(o => o.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState state = new AnimationState();
            state.clip = clip;
            state.stateName = newName;
            state.wrapMode = clip.wrapMode;
            states.Add(state);
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public IEnumerator GetEnumerator()
        {
            return states.GetEnumerator();
        }

        public bool Play(string name)
        {
            AnimationState state = this[name];
            if (state == null)
                return false;
            foreach (AnimationState other in states.Where(o => o.layer == state.layer))
                other.playing = false;
            state.playing = true;
            state.startTime = Time.time;
            return true;
        }

        public void CrossFade(string name)
        {
            // Switches at once; Unity's CrossFade blends over a fade length of 0.3 s by default.
            Play(name);
        }

        public void Stop()
        {
            foreach (AnimationState state in states)
                state.playing = false;
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
                state.playing = false;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.IsPlaying;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private float startTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; }
        public bool playOnAwake { get; set; }

        public AudioSource()
        {
            volume = 1;
            playOnAwake = true;
        }

        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Time.time - startTime < clip.length); }
        }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public class TextAsset : Object
    {
    }

    public class Collider : Component
    {
    }

    public class Collider2D : Component
    {
    }

    public class Collision
    {
    }

    public class Collision2D
    {
    }

    /// <summary>
    /// Reads file:// URLs at once.
    /// </summary>
    public class WWW : IDisposable
    {
        private readonly string path;
        private AssetBundle bundle;

        public WWW(string url)
        {
            path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (File.Exists(path))
                bytesDownloaded = (int)new FileInfo(path).Length;
            else
                error = "Couldn't open file " + path;
        }

        public string error { get; private set; }
        public int bytesDownloaded { get; private set; }

        public bool isDone
        {
            get { return true; }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && error == null)
                    bundle = new AssetBundle(Path.GetFileName(path), File.ReadAllLines(path));
                return bundle;
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Unity's bundle format can't be read here: a bundle file lists its assets' names, one a line,
    /// and LoadAsset gives the prefab that the host registered under a listed name.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private readonly HashSet<string> assets;

        internal AssetBundle(string name, IEnumerable<string> assetNames)
        {
            this.name = name;
            assets = new HashSet<string>(assetNames.Select(o => o.Trim()).Where(o => o.Length > 0));
            loaded.Add(this);
        }

        /// <summary>
        /// The host registers the prefab that a bundle's asset name stands for.
        /// </summary>
        public static void Register(string assetName, Object prefab)
        {
            registered[assetName] = prefab;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return loaded.ToList();
        }

        public T LoadAsset<T>(string assetName) where T : Object
        {
            Object asset;
            if (!loaded.Contains(this) || assetName == null || !assets.Contains(assetName) || !registered.TryGetValue(assetName, out asset))
                return null;
            return asset as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // The flag is ignored; Unity destroys the loaded objects when it is true.
            loaded.Remove(this);
        }
    }

    public class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}
