// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
namespace UnityEngine
{
    /// <summary>A shader by name (nothing is drawn).</summary>
    public sealed class Shader : Object
    {
        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    /// <summary>A material: its shader and name (nothing is drawn).</summary>
    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
        }

        public Shader shader { get; set; }
    }
}
