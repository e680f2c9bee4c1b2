using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace UnityUi.Localization
{
    /// <summary>
    /// The game's texts by key, read from Resources/Localization/Texts.
    /// </summary>
    public static class Localization
    {
        private static Dictionary<string, string> _texts;

        /// <summary>
        /// The text of a key; the key itself when it has none.
        /// </summary>
        public static string Get(string key)
        {
            if (_texts == null)
            {
                _texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Localization/Texts").text);
            }
            string text;
            return _texts.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>
        /// The text of a key with its {0}, {1}... placeholders filled.
        /// </summary>
        public static string Format(string key, params object[] args)
        {
            return string.Format(Get(key), args);
        }
    }
}
