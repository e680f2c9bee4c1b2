/*
 * Data types that Newtonsoft.Json fills from the banner list response, mapping the lowercase keys
 * named in each JsonProperty onto these properties. Banners arrive as a dictionary keyed by
 * string, and BannerInfo derives the cache filenames from its media URLs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace QuaroLor
{
    // Containes all banners for current game
    internal class BannersObject
    {
        [JsonProperty(PropertyName = "status")]
        public bool Status { get; set; }
        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }
        [JsonProperty(PropertyName = "banners")]
        public Dictionary<string, BannerInfo> Banners { get; set; }
    }

    // Store banner information
    public class BannerInfo
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "image")]
        public string ImageUrl { get; set; }
        [JsonProperty(PropertyName = "video")]
        public string VideoUrl { get; set; }
        [JsonProperty(PropertyName = "link")]
        public string Url { get; set; }

        /// <summary>
        /// Path.GetFileName keeps the text after the last separator, so "img/summer.png" gives
        /// "summer.png"; a null URL gives null.
        /// </summary>
        public string ImageFilename
        {
            get { return System.IO.Path.GetFileName(ImageUrl); }
        }

        /// <summary>
        /// Null when there is no video URL, which is how Banner.Show decides whether to play a
        /// video.
        /// </summary>
        public string VideoFilename
        {
            get { return System.IO.Path.GetFileName(VideoUrl); }
        }


        /// <summary>
        /// Last banner show time
        /// </summary>
        public long ShowTimestamp { get; set; }

    }

}
