// Stand-in for Unity's engine (UnityEngine): lights, render settings, shader globals, materials,
// textures and canvases. Nothing is drawn; every value is kept so it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; } = new(1f, 1f, 1f);
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
    }

    public sealed class Shader
    {
        private static readonly Dictionary<string, int> Ids = new();
        internal static readonly Dictionary<int, object> Globals = new();

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out var id))
                    Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalColor(int id, Color value) => Globals[id] = value;
        public static void SetGlobalFloat(int id, float value) => Globals[id] = value;
        public static Color GetGlobalColor(int id) => Globals.TryGetValue(id, out var v) ? (Color)v : default;
        public static float GetGlobalFloat(int id) => Globals.TryGetValue(id, out var v) ? (float)v : 0f;
    }

    /// <summary>Holds only the properties its shader was made with.</summary>
    public sealed class Material
    {
        private readonly Dictionary<int, object> _values = new();

        public Material(params string[] properties)
        {
            foreach (var property in properties)
                _values[Shader.PropertyToID(property)] = null;
        }

        public bool HasProperty(int id) => _values.ContainsKey(id);
        public void SetColor(int id, Color value) => _values[id] = value;
        public void SetFloat(int id, float value) => _values[id] = value;
        public Color GetColor(int id) => _values.TryGetValue(id, out var v) && v is Color c ? c : default;
        public float GetFloat(int id) => _values.TryGetValue(id, out var v) && v is float f ? f : 0f;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture
    {
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        /// <summary>
        /// Coordinates index the array directly, so a point outside the texture throws, unlike
        /// Unity, which clamps or repeats it by wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        /// <summary>
        /// Empty here, unlike Unity, where Apply uploads the set pixels to the graphics card;
        /// nothing is drawn here, so the array is the whole texture.
        /// </summary>
        public void Apply()
        {
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public enum TextAnchor { MiddleCenter, LowerRight }

    public enum FontStyle { Normal, Bold }

    public sealed class WaitForSeconds
    {
        public WaitForSeconds(float seconds) => this.seconds = seconds;

        internal float seconds { get; }
    }
}

namespace UnityEngine.Rendering
{
    // BloodSky imports this namespace; its one type here is the ambient mode the render settings
    // would use.
    public enum AmbientMode { Skybox, Trilight, Flat }
}
