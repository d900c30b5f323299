// Stands in for Unity's renderers and render assets (materials, shaders, sprites, textures, meshes, fonts, lights): values held, nothing drawn; a texture keeps its pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material material_;
        private MaterialPropertyBlock propertyBlock;

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        public Material sharedMaterial { get; set; }

        /// <summary>This renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                // Unity also makes this copy the renderer's sharedMaterial, but this stub leaves
                // sharedMaterial on the original, and a sharedMaterial set after the copy exists
                // is not picked up here.
                if (material_ == null)
                    material_ = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
                return material_;
            }
            set
            {
                material_ = value;
                sharedMaterial = value;
            }
        }

        /// <summary>
        /// This is a zero-size box at the transform's position, whereas Unity gives the world-space
        /// box around the drawn geometry.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public void SetPropertyBlock(MaterialPropertyBlock properties) => propertyBlock = properties;
    }

    public class SpriteRenderer : Renderer
    {
        private Vector2? size_;

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        /// <summary>The drawn size; the sprite's own size unless set.</summary>
        public Vector2 size
        {
            get => size_ ?? (sprite != null ? sprite.rect.size / sprite.pixelsPerUnit : Vector2.zero);
            set => size_ = value;
        }

        public override Bounds bounds
        {
            get
            {
                // The box is centred on the transform position and ignores the sprite's pivot and
                // any rotation, unlike Unity, whose sprite bounds follow the pivot and the rotated
                // corners.
                Vector3 scale = transform.lossyScale;
                Vector2 s = size;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x * scale.x), Mathf.Abs(s.y * scale.y), 0f));
            }
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < this.positions.Length; i++)
                this.positions[i] = positions[i];
        }
    }

    public class TrailRenderer : Renderer
    {
        public void Clear()
        {
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        /// <summary>A shader of that name; every name is known.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        /// <summary>The same number for the same name, for the run.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_PropertyIds)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id))
                    s_PropertyIds[name] = id = s_PropertyIds.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>A blank placeholder, as Resources makes for missing art.</summary>
        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        public Color color
        {
            get => properties.TryGetValue("_Color", out object value) ? (Color)value : Color.white;
            set => properties["_Color"] = value;
        }

        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetColor(int nameID, Color value) => properties["#" + nameID] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetFloat(int nameID, float value) => properties["#" + nameID] = value;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    /// <summary>Keeps its pixels; nothing is uploaded anywhere.</summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;

        /// <summary>A blank placeholder, as Resources makes for missing art.</summary>
        private Texture2D() : this(0, 0)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            // Each pixel is one Color32 whatever the format, and mipChain is ignored, so no mip
            // levels are kept as they would be in Unity.
            pixels = new Color32[Math.Max(0, width) * Math.Max(0, height)];
        }

        public TextureFormat format { get; }

        public void Apply()
        {
        }

        /// <summary>There is no screen: the area read stays blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
        }

        /// <summary>Four bytes a pixel (r, g, b, a), rows from the bottom.</summary>
        public byte[] GetRawTextureData()
        {
            // The data is always four bytes a pixel, while Unity's raw data follows the texture
            // format and includes any mip levels.
            var data = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                data[i * 4] = pixels[i].r;
                data[i * 4 + 1] = pixels[i].g;
                data[i * 4 + 2] = pixels[i].b;
                data[i * 4 + 3] = pixels[i].a;
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            // Only the pixels the data covers are filled and the rest are left as they were,
            // whereas Unity throws when the data is too short for the texture.
            for (int i = 0; i < pixels.Length && i * 4 + 3 < data.Length; i++)
                pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }

        /// <summary>The colour at texture coordinates u, v, blended from the four nearest pixels.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            if (width <= 0 || height <= 0)
                return Color.clear;
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        /// <summary>
        /// Out-of-range coordinates clamp to the edge pixels, unlike Unity's default Repeat wrap
        /// mode, under which they wrap round.
        /// </summary>
        private Color Pixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>The sprite's box in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public struct CharacterInfo
    {
        public Vector2 uvBottomLeft { get; set; }
        public Vector2 uvTopRight { get; set; }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    /// <summary>A font with no glyphs: its texture is blank and no character is found.</summary>
    public class Font : Object
    {
        public Font()
        {
            material = new Material((Shader)null) { mainTexture = new Texture2D(1, 1) };
        }

        public int fontSize { get; set; } = 16;
        public Material material { get; set; }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname, fontSize = size };

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            info = default;
            return false;
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
        public LightShadows shadows { get; set; }
        public float spotAngle { get; set; } = 30f;
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point,
        Area,
    }

    public static class RenderSettings
    {
        private static readonly Color s_DefaultAmbient = new Color(0.2f, 0.2f, 0.2f, 1f);

        static RenderSettings()
        {
            Engine.OnReset += () => ambientLight = s_DefaultAmbient;
        }

        public static Color ambientLight { get; set; } = s_DefaultAmbient;
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft,
    }

    /// <summary>Sorting layers by name; a name seen first gets the next id, "Default" is 0.</summary>
    public struct SortingLayer
    {
        private static readonly List<string> s_Names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            lock (s_Names)
            {
                int index = s_Names.IndexOf(name);
                if (index < 0)
                {
                    s_Names.Add(name);
                    index = s_Names.Count - 1;
                }
                return index;
            }
        }

        internal static string IDToName(int id)
        {
            lock (s_Names)
                return id >= 0 && id < s_Names.Count ? s_Names[id] : "";
        }
    }
}
