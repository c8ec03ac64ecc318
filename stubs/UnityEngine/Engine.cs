// Stand-in for Unity's engine: Time, Input, Cursor, Screen, Application, QualitySettings, Random, the scene components
// (Terrain, Light, Animator, Camera) and the assets (Texture, Texture2D, RenderTexture, Font).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Stand-in time is counted by the frame loop (StandIn.Step seconds a frame), not read from a clock.
    public static class Time
    {
        internal static float _time, _deltaTime, _unscaledTime, _unscaledDeltaTime;
        internal static int _frameCount;
        private static float _timeScale = 1f;

        public static float time => _time;
        public static float deltaTime => _deltaTime;
        public static float unscaledTime => _unscaledTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;
        public static float realtimeSinceStartup => _unscaledTime;
        public static int frameCount => _frameCount;
        public static float timeScale { get => _timeScale; set => _timeScale = Math.Max(0f, value); }
        // The physics runs once a frame, so one step covers the frame's scaled time.
        public static float fixedDeltaTime => StandIn.Step * _timeScale;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new(), Down = new(), Up = new();

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        // Screen pixels with the origin at the bottom left.
        public static Vector3 mousePosition => new Vector3(StandIn.Mouse.x, Screen.height - StandIn.Mouse.y, 0f);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 2f;
    }

    // Seeded with 0 at start and by StandIn.Reset, so runs repeat; InitState is Unity's own way to seed.
    public static class Random
    {
        private static System.Random _rng = new System.Random(0);

        public static void InitState(int seed) { _rng = new System.Random(seed); }

        // max is excluded; for example Range(0, 3) gives 0, 1 or 2.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + _rng.Next(maxExclusive - minInclusive);
            if (minInclusive > maxExclusive) return maxExclusive + 1 + _rng.Next(minInclusive - maxExclusive);
            return minInclusive;
        }

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_rng.NextDouble() * (maxInclusive - minInclusive);
        public static float value => (float)_rng.NextDouble();
    }

    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain => Object.Live.OfType<Terrain>().FirstOrDefault(t => !t._dead && t.isActiveAndEnabled);

        public float detailObjectDensity { get; set; } = 1f;
        public float treeDistance { get; set; } = 5000f;
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
        // Stand-in rule for the main camera: the first enabled Camera on an active object named "MainCamera".
        public static Camera main =>
            Object.Live.OfType<Camera>().FirstOrDefault(c => !c._dead && c.isActiveAndEnabled && c.gameObject.name == "MainCamera");

        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        // Perspective with fieldOfView as the vertical angle; x, y in pixels from the bottom left, z the depth along
        // forward (negative behind). For example, a point 10 m straight ahead lands on the screen centre (960, 540, 10).
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float w = targetTexture != null ? targetTexture.width : Screen.width;
            float h = targetTexture != null ? targetTexture.height : Screen.height;
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float z = Math.Abs(local.z) < 1e-6f ? (local.z < 0 ? -1e-6f : 1e-6f) : local.z;
            float f = h / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector3(w / 2f + local.x * f / z, h / 2f + local.y * f / z, local.z);
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            _pixels = new Color[width * height];
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // Rows from the bottom up, width × height colours.
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < _pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        // Uploads to the graphics card in Unity; the stand-in has no card, the pixels above are the texture.
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        public int depth { get; set; }
    }

    public class Font : Object
    {
        private Font() { }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }
}
