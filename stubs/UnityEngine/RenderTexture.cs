// Stand-in for the Unity engine's render targets (this machine has no Unity, and draws nothing): a
// RenderTexture keeps its pixels in memory (transparent until cleared), GL.Clear fills the active one, and
// a camera rendering into one draws nothing.
using System;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }

    public class RenderTexture : Texture
    {
        internal Color32[] m_Pixels;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color32[width * height];
        }

        /// <summary>The render target that GL calls and Texture2D.ReadPixels work on; null is the screen.</summary>
        public static RenderTexture active { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool useMipMap { get; set; }
    }

    public static class GL
    {
        /// <summary>Clears the active render target; the colour buffer takes the background colour.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            var rt = RenderTexture.active;
            if (clearColor && rt != null) Array.Fill(rt.m_Pixels, backgroundColor);
        }
    }

    public sealed partial class Camera
    {
        /// <summary>Where Render draws: a RenderTexture, or the screen when null.</summary>
        public RenderTexture targetTexture { get; set; }

        /// <summary>Renders the camera's view now; there is nothing to draw, so the target keeps its pixels.</summary>
        public void Render()
        {
        }
    }
}
