using System.IO;
using UnityEngine;

namespace DRARITEC.Unity
{
    /// <summary>
    /// Opens a text asset from Resources as a reader.
    /// </summary>
    public class ResourceReader
    {
        /// <summary>
        /// The path has no extension, as Resources.Load wants it.
        /// </summary>
        public TextReader OpenFile(string resourcePath)
        {
            var textAsset = Resources.Load<TextAsset>(resourcePath);
            return new StringReader(textAsset.text);
        }
    }
}
