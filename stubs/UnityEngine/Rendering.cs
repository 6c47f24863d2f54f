// Stand-in for the Unity engine's renderers and their assets (this machine has no Unity, and draws
// nothing): each keeps the state the game sets on it.
namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        internal Renderer m_Owner;
    }

    public class Texture : Object
    {
    }

    public sealed class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public int sortingOrder;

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
    }

    public sealed class TextMesh : Component
    {
        public string text = string.Empty;
        public float characterSize = 1f;
        public Color color = Color.white;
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
