// Stand-in for UnityEngine's ImageConversion (EncodeToPNG on a Texture2D). No pixels are kept,
// so the PNG is a fixed placeholder: the PNG signature followed by the texture's size.
using System;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            byte[] png = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 0, 0, 0, 0, 0 };
            BitConverter.GetBytes(tex.width).CopyTo(png, 8);
            BitConverter.GetBytes(tex.height).CopyTo(png, 12);
            return png;
        }
    }
}
