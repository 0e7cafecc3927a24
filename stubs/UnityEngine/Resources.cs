// Stands in for the Unity engine's assets: sprites loaded from Resources/ beside the binaries, and
// textures that encode to PNG and JPG.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Sprite
    {
    }

    public static class Resources
    {
        public static object Load(string path, Type systemTypeInstance)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            // Any existing PNG gives an empty Sprite, whatever type is asked for, unlike Unity,
            // which returns an asset of that type.
            return File.Exists(file) ? new Sprite() : null;
        }
    }

    public class Texture2D
    {
        private readonly int width;
        private readonly int height;
        private readonly byte[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        public byte[] EncodeToPNG()
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG()
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream, 75);
            return stream.ToArray();
        }
    }
}
