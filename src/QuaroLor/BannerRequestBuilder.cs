using Newtonsoft.Json;
using UnityEngine;

namespace QuaroLor
{
    /// <summary>
    /// Addresses of the banner server, built on the base address from Resources/Config/Server
    /// </summary>
    internal static class BannerRequestBuilder
    {
        public enum UserAction
        {
            Click,
            View,
            Redirect,
            Viewed
        }

        private class ServerConfig
        {
            public string BaseUrl { get; set; }
        }

        private static string _baseUrl;

        private static string BaseUrl
        {
            get
            {
                if (_baseUrl == null)
                {
                    var config = Resources.Load<TextAsset>("Config/Server");
                    _baseUrl = JsonConvert.DeserializeObject<ServerConfig>(config.text).BaseUrl;
                }
                return _baseUrl;
            }
        }

        public static string FrequencyUrl()
        {
            return BaseUrl + "banners/frequency";
        }

        public static string BannersUrl()
        {
            return BaseUrl + "banners/list";
        }

        /// <summary>
        /// PUT address that records one user action on a banner
        /// </summary>
        public static string PutLogsUrl(string id, UserAction action)
        {
            return BaseUrl + "banners/" + id + "/" + action.ToString().ToLowerInvariant();
        }
    }
}
