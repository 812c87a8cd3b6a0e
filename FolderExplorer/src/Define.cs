namespace FolderExplorer
{
    public static class Define
    {
        /// <summary>
        /// Upper bound of the scan thread count option.
        /// </summary>
        public const int MaxThreadCount = 64;
    }
}
