/*
 * SetBanners replaces the whole list, and every Has or Get call scans it again through FindNext,
 * checking PictureCache on disk each time, so PictureCache.Init must have run first. Take stamps
 * the chosen info with the current UTC ticks, which puts it behind the others in the rotation.
 */
using System.Collections.Generic;

namespace QuaroLor
{
    /// <summary>
    /// Downloaded banner infos; hands out the one shown longest ago whose files are in the cache.
    /// A banner with a video counts as a video, the others as banners.
    /// </summary>
    internal class BannerStorage
    {
        private readonly List<BannerInfo> _banners = new List<BannerInfo>();

        public void SetBanners(IEnumerable<BannerInfo> banners)
        {
            _banners.Clear();
            _banners.AddRange(banners);
        }

        public bool HasVideoToShow()
        {
            return FindNext(true) != null;
        }

        public bool HasBannerToShow()
        {
            return FindNext(false) != null;
        }

        public Banner GetVideoToShow()
        {
            return Take(FindNext(true));
        }

        public Banner GetBannerToShow()
        {
            return Take(FindNext(false));
        }

        private BannerInfo FindNext(bool video)
        {
            BannerInfo next = null;
            foreach (var info in _banners)
            {
                if ((info.VideoFilename != null) != video || !IsCached(info))
                {
                    continue;
                }
                // The strict less-than keeps the earlier entry when timestamps are equal, so
                // banners with the same stamp come out in list order.
                if (next == null || info.ShowTimestamp < next.ShowTimestamp)
                {
                    next = info;
                }
            }
            return next;
        }

        private static bool IsCached(BannerInfo info)
        {
            return PictureCache.GetPathByFilename(info.ImageFilename) != null
                && (info.VideoFilename == null || PictureCache.GetPathByFilename(info.VideoFilename) != null);
        }

        private static Banner Take(BannerInfo info)
        {
            if (info == null)
            {
                return null;
            }
            // Example: A is stamped 5 and B is stamped 9, and both are cached; A is returned and
            // restamped with the current ticks, so the next call returns B.
            info.ShowTimestamp = System.DateTime.UtcNow.Ticks;
            return new Banner(info);
        }
    }
}
