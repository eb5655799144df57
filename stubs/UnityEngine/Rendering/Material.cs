// Stand-in for the Unity engine: Shader, Material and Sprite as plain data (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader is only a name here; Find gives the same object for the same name.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            lock (found)
            {
                Shader shader;
                if (!found.TryGetValue(name, out shader) || shader == null)
                {
                    shader = new Shader();
                    shader.name = name;
                    found[name] = shader;
                }
                return shader;
            }
        }
    }

    /// <summary>Named shader properties kept in dictionaries; ints are stored as floats.</summary>
    public class Material : Object
    {
        private Shader materialShader;
        private Dictionary<string, Color> colorProperties = new Dictionary<string, Color>();
        private Dictionary<string, float> floatProperties = new Dictionary<string, float>();
        private Dictionary<string, Vector4> vectorProperties = new Dictionary<string, Vector4>();
        private Dictionary<string, Texture> textureProperties = new Dictionary<string, Texture>();

        /// <summary>The renderer whose `material` made this copy (see Renderer.material).</summary>
        internal Renderer instanceOwner;

        public Material(Shader shader)
        {
            materialShader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            materialShader = source.materialShader;
            name = source.name;
            colorProperties = new Dictionary<string, Color>(source.colorProperties);
            floatProperties = new Dictionary<string, float>(source.floatProperties);
            vectorProperties = new Dictionary<string, Vector4>(source.vectorProperties);
            textureProperties = new Dictionary<string, Texture>(source.textureProperties);
        }

        public Shader shader
        {
            get { return materialShader; }
        }

        public void SetColor(string name, Color value)
        {
            colorProperties[name] = value;
        }

        /// <summary>A colour that was never set reads as (0, 0, 0, 0).</summary>
        public Color GetColor(string name)
        {
            Color value;
            colorProperties.TryGetValue(name, out value);
            return value;
        }

        public void SetFloat(string name, float value)
        {
            floatProperties[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            floatProperties.TryGetValue(name, out value);
            return value;
        }

        public void SetInt(string name, int value)
        {
            floatProperties[name] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            vectorProperties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            textureProperties[name] = value;
        }
    }

    /// <summary>No sprite art exists here; a sprite is only an object that can be referenced.</summary>
    public sealed class Sprite : Object
    {
    }
}
