namespace QuaroLor
{
    /// <summary>
    /// Shows counted in this session, one counter per kind of content
    /// </summary>
    internal class ShowStats
    {
        public int ExternalsShown { get; set; }
        public int VideosShown { get; set; }
        public int BannersShown { get; set; }
    }
}
