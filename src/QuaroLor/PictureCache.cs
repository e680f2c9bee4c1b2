using System.IO;
using UnityEngine;

namespace QuaroLor
{
    /// <summary>
    /// Downloaded banner pictures and videos, kept as files named after their URL's last segment
    /// </summary>
    internal static class PictureCache
    {
        private static string _folder;

        public static void Init()
        {
            _folder = Path.Combine(Application.temporaryCachePath, "QuaroLor");
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Full path of a cached file, or null when it has not been downloaded
        /// </summary>
        public static string GetPathByFilename(string filename)
        {
            var path = Path.Combine(_folder, filename);
            return File.Exists(path) ? path : null;
        }

        public static void Save(string filename, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(_folder, filename), data);
        }
    }
}
