/*
 * Runs as a coroutine: fetches the banner list, gives it to the storage, then downloads each
 * banner's files into the picture cache one at a time. Errors only log a warning; a failed file is
 * skipped and the next one is tried.
 */
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace QuaroLor
{
    /// <summary>
    /// Downloads the banner list into the storage, then each banner's picture and video into the cache
    /// </summary>
    internal static class BannerInfoDownloader
    {
        public static IEnumerator DownloadBannerInfo(BannerStorage storage)
        {
            var www = new WWW(BannerRequestBuilder.BannersUrl());
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("[Banner] Can't download banners: " + www.error);
                yield break;
            }

            var banners = JsonConvert.DeserializeObject<BannersObject>(www.text);
            // A false Status ends the run before the storage is given anything.
            if (!banners.Status)
            {
                Debug.LogWarning("[Banner] Server has no banners");
                yield break;
            }

            // The storage offers only banners whose files are cached, so it can take them now.
            storage.SetBanners(banners.Banners.Values);
            foreach (var info in banners.Banners.Values)
            {
                yield return DownloadToCache(info.ImageUrl, info.ImageFilename);
                // The image is always fetched; the video only when a filename is set.
                if (info.VideoFilename != null)
                {
                    yield return DownloadToCache(info.VideoUrl, info.VideoFilename);
                }
            }
        }

        private static IEnumerator DownloadToCache(string url, string filename)
        {
            // A file already in the cache is not fetched again.
            if (PictureCache.GetPathByFilename(filename) != null)
            {
                yield break;
            }

            var www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("[Banner] Can't download " + url + ": " + www.error);
                yield break;
            }
            PictureCache.Save(filename, www.bytes);
        }
    }
}
