using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace QuaroLor
{
    /// <summary>
    /// How often and how many times per session each kind of content may show; intervals in minutes.
    /// The defaults (all off) apply until the server's settings arrive.
    /// </summary>
    internal class FrequencySettings
    {
        public bool Enabled { get; set; }
        public int MaxExternalsPerSession { get; set; }
        public int MaxVideosPerSession { get; set; }
        public int MaxBannersPerSession { get; set; }
        public double IntervalBetweenExternals { get; set; }
        public double IntervalBetweenVideos { get; set; }
        public double IntervalBetweenBanners { get; set; }

        /// <summary>
        /// Downloads the settings and passes them on; on a failed request nothing is passed on
        /// </summary>
        public static IEnumerator DownloadBannerFrequency(Action<FrequencySettings> onReceived)
        {
            var www = new WWW(BannerRequestBuilder.FrequencyUrl());
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("[Banner] Can't download frequency settings: " + www.error);
                yield break;
            }
            onReceived(JsonConvert.DeserializeObject<FrequencySettings>(www.text));
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
