// Stand-in for Unity's renderers, Material, Shader, Sprite, Camera, Screen, Input, Canvas, CanvasGroup and Texture2D (engine not available here).
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i];
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Sprite : Object { }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, whose Shader.Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        // The first live enabled camera tagged MainCamera, else the first live enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in s_All)
                {
                    if (c.m_Destroyed || !c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                // Falling back to an untagged camera differs from Unity, where Camera.main is null
                // unless an enabled camera is tagged MainCamera.
                return first;
            }
        }

        // Plain top-down projection: world x/z around the camera onto the screen, z = distance.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Rotation and the orthographic flag are ignored here, unlike Unity, which projects
            // through the camera's full view and projection.
            var cam = transform.position;
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            return new Vector3(
                Screen.width / 2f + (position.x - cam.x) * pixelsPerUnit,
                Screen.height / 2f + (position.z - cam.z) * pixelsPerUnit,
                Vector3.Distance(cam, position));
        }

        internal static void Register(Camera c) => s_All.Add(c);
        internal static void ResetAll() => s_All.Clear();
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are settable here; in Unity they are read-only and report the actual
        /// screen.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Input
    {
        // Settable by the driver/tests.
        public static Vector3 mousePosition { get; set; }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    // Pixels are stored with y = 0 as the bottom row, as in Unity.
    public class Texture2D : Texture
    {
        readonly Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_Pixels = new Color[width * height];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(new Color(1, 1, 1, 1));
        }

        public TextureFormat format { get; }

        // 8-bit formats keep what a byte can hold; RGB24 has no alpha.
        Color Store(Color c)
        {
            float Q(float v) => (float)Math.Round(Mathf.Clamp01(v) * 255f) / 255f;
            return format == TextureFormat.RGB24 ? new Color(Q(c.r), Q(c.g), Q(c.b), 1f) : new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = Store(color);
        }
        public Color GetPixel(int x, int y) =>
            m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        /// <summary>
        /// Does nothing here, unlike Unity, where Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            int comps = format == TextureFormat.RGB24 ? 3 : 4;
            var data = new byte[width * height * comps];
            int k = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    var c = m_Pixels[y * width + x];
                    data[k++] = (byte)Math.Round(c.r * 255f);
                    data[k++] = (byte)Math.Round(c.g * 255f);
                    data[k++] = (byte)Math.Round(c.b * 255f);
                    if (comps == 4) data[k++] = (byte)Math.Round(c.a * 255f);
                }
            }
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(data, width, height,
                comps == 3 ? ColorComponents.RedGreenBlue : ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }
}
