// Stand-in for the Unity engine (renderers, camera, canvas, materials, shaders, textures, fonts):
// not Unity's code. It plays a renderer that supports every effect and draws nothing; materials
// keep the values they are given so that they can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingOrder { get; set; }
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects { get; set; } = true;
        public static bool supportsRenderTextures { get; set; } = true;
    }

    public class Shader : Object
    {
        /// <summary>True unless a test says otherwise.</summary>
        public bool isSupported { get; set; } = true;

        /// <summary>Every shader name is known to the stand-in's renderer.</summary>
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
        }

        public void SetFloat(string name, float value)
        {
            properties[name] = value;
        }

        /// <summary>A Vector2 arrives with z = 0.</summary>
        public void SetVector(string name, Vector3 value)
        {
            properties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            properties[name] = value;
        }

        public float GetFloat(string name)
        {
            return Get<float>(name);
        }

        public Vector3 GetVector(string name)
        {
            return Get<Vector3>(name);
        }

        public Texture GetTexture(string name)
        {
            return Get<Texture>(name);
        }

        private T Get<T>(string name)
        {
            object value;
            return properties.TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureWrapMode
    {
        Clamp = 1,
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A texture without pixels: images are not decoded here.</summary>
    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            RenderTexture texture = new RenderTexture();
            texture.width = width;
            texture.height = height;
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public void DiscardContents()
        {
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    public static class Graphics
    {
        /// <summary>Draws nothing: there is no renderer.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public class Font : Object
    {
        /// <summary>Fills the font's glyph texture; there is none here.</summary>
        public void RequestCharactersInTexture(string characters)
        {
        }
    }
}
