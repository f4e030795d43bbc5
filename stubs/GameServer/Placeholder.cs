// Stand-in for the game's server, not the real one: its asset bundles, images and the pages that
// the web view shows (news, event details) are blank placeholders, a few bytes for any such path.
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

        /// <summary>The placeholder bytes for a bundle, image or page path, or null for any other path.</summary>
        public static byte[] For(string path)
        {
            if (IsPage(path))
            {
                return Encoding.UTF8.GetBytes("<html><body></body></html>");
            }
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

        /// <summary>ConfigUrl.News and ConfigUrl.Detail.</summary>
        private static bool IsPage(string path)
        {
            return path == "main/news" || path.StartsWith("main/detail/", StringComparison.Ordinal);
        }

        public static string ContentType(string path)
        {
            if (IsPage(path))
            {
                return "text/html; charset=utf-8";
            }
            return Path.GetExtension(path).ToLowerInvariant() == ".unity3d" ? "application/octet-stream" : "image/png";
        }
    }
}
