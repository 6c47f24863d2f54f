// Stand-in for the Unity engine's renderers and their assets (this machine has no Unity, and draws
// nothing): each keeps the state the game sets on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        /// <summary>The shader of that name; the same object every time it is asked for.</summary>
        public static Shader Find(string name)
        {
            if (!s_Shaders.TryGetValue(name, out var shader))
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }

            return shader;
        }

        /// <summary>A number for the property name, the same for the whole run (Unity numbers them as asked).</summary>
        public static int PropertyToID(string name)
        {
            if (!s_PropertyIds.TryGetValue(name, out var id))
            {
                id = s_PropertyIds.Count + 1;
                s_PropertyIds[name] = id;
            }

            return id;
        }
    }

    public partial class Material : Object
    {
        public Color color = Color.white;
        public Shader shader;
        internal Renderer m_Owner;
        private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private Dictionary<int, Vector2> m_TextureScales = new Dictionary<int, Vector2>();

        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of the source's shader and property values.</summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            shader = source.shader;
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_TextureScales = new Dictionary<int, Vector2>(source.m_TextureScales);
        }

        internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            copy.m_Floats = new Dictionary<int, float>(m_Floats);
            copy.m_TextureScales = new Dictionary<int, Vector2>(m_TextureScales);
            return copy;
        }

        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;

        public void SetTextureScale(int nameID, Vector2 value) => m_TextureScales[nameID] = value;
    }

    public partial class Texture : Object
    {
    }

    public sealed partial class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;

        /// <summary>The renderer's own copy of its material, made on first use as Unity does.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial == null || sharedMaterial.m_Owner != this)
                {
                    sharedMaterial = sharedMaterial == null ? new Material() : Instantiate(sharedMaterial);
                    sharedMaterial.m_Owner = this;
                }

                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>The drawn size (for sliced and tiled sprites).</summary>
        public Vector2 size = Vector2.one;
    }

    /// <summary>A line through its positions (two).</summary>
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }

            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;
    }

    /// <summary>A trail behind a moving object, time seconds long; Clear drops the trail drawn so far.</summary>
    public sealed class TrailRenderer : Renderer
    {
        public float time = 5f;

        public void Clear()
        {
        }
    }

    public sealed class TextMesh : Component
    {
        public string text = string.Empty;
        public float characterSize = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A packed set of sprites, looked up by name.</summary>
    public sealed class SpriteAtlas : Object
    {
        private readonly List<Sprite> m_Sprites = new List<Sprite>();

        /// <summary>
        /// The stand-in's own way to pack sprites into the atlas (Unity's editor packs them): the host
        /// adds the sprites the atlas holds.
        /// </summary>
        public void Add(params Sprite[] sprites) => m_Sprites.AddRange(sprites);

        /// <summary>A copy of the first sprite of that name in the atlas, as Unity hands out; null if none.</summary>
        public Sprite GetSprite(string name)
        {
            foreach (var sprite in m_Sprites)
            {
                if (sprite.name != name) continue;
                var copy = Instantiate(sprite);
                copy.name = name + "(Clone)";
                return copy;
            }

            return null;
        }
    }
}
