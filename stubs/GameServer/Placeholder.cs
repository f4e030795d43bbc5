// Stand-in for the game's server, not the real one: its asset bundles and images are blank
// placeholders, a few bytes for any such path.
using System;
using System.IO;
using System.Text;

namespace GameServer
{
    internal static class Placeholder
    {
        // The smallest PNG picture: one transparent pixel.
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>The placeholder bytes for a bundle or image path, or null for any other path.</summary>
        public static byte[] For(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".unity3d":
                    return Encoding.ASCII.GetBytes("placeholder bundle");
                case ".png":
                case ".jpg":
                case ".jpeg":
                    return Png;
                default:
                    return null;
            }
        }

        public static string ContentType(string path)
        {
            return Path.GetExtension(path).ToLowerInvariant() == ".unity3d" ? "application/octet-stream" : "image/png";
        }
    }
}
