// Stand-in for the Unity engine's meshes and their renderer (this machine has no Unity, and draws nothing):
// a Mesh keeps the arrays it is given, MeshFilter and MeshRenderer keep what the game sets, and a Material
// keeps its textures.
using System.Collections.Immutable;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }

        public Vector2[] uv { get; set; }

        public Vector2[] uv2 { get; set; }

        public Color32[] colors32 { get; set; }

        public int[] triangles { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;
    }

    public partial class Material
    {
        // Immutable, so a copy of the material (Instantiate) does not share later changes.
        private ImmutableDictionary<int, Texture> m_Textures = ImmutableDictionary<int, Texture>.Empty;

        /// <summary>The "_MainTex" texture.</summary>
        public Texture mainTexture
        {
            get => m_Textures.TryGetValue(Shader.PropertyToID("_MainTex"), out var texture) ? texture : null;
            set => SetTexture("_MainTex", value);
        }

        public void SetTexture(string name, Texture value) => m_Textures = m_Textures.SetItem(Shader.PropertyToID(name), value);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
    }
}
