using Newtonsoft.Json;
using UnityEngine;

namespace QuabeVia
{
    /// <summary>
    /// Manipulation settings, read from Resources "Config/ConfigManipulation".
    /// </summary>
    public class ConfigManipulation
    {
        public ConfigManipulation()
        {
            JsonConvert.PopulateObject(Resources.Load<TextAsset>("Config/ConfigManipulation").text, this);
        }

        /// <summary>
        /// How near to the camera (along z) a dropped object may come.
        /// </summary>
        [JsonProperty]
        public float ClosestObjectDistance { get; private set; }
    }
}
