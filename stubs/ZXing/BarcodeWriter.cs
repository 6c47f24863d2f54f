// Stand-in for the Unity build of ZXing.Net (this machine has no Unity): its Unity-only BarcodeWriter,
// which renders the barcode as Unity pixels (Color32[], row by row, black on white). The encoding itself
// is NuGet ZXing.Net's.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }
}

namespace ZXing.Rendering
{
    public sealed class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        private static readonly Color32 Foreground = new Color32(0, 0, 0, 255);
        private static readonly Color32 Background = new Color32(255, 255, 255, 255);

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var result = new Color32[matrix.Width * matrix.Height];
            for (var y = 0; y < matrix.Height; y++)
            {
                for (var x = 0; x < matrix.Width; x++)
                {
                    result[y * matrix.Width + x] = matrix[x, y] ? Foreground : Background;
                }
            }

            return result;
        }
    }
}
