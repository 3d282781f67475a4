namespace Ixtarex.Dlc
{
    /// <summary>
    /// Immutable snapshot of install progress handed to the UI; every field is set once by the
    /// constructor and sizes are in bytes.
    /// </summary>
    public struct ProgressEventData
    {
        // Some statistics that can be useful for the UI to display a downloading window during the is a MustDownload load.
        public readonly string[] Tags;

        // the amount of byte downloaded from network, this does not include the byte read from the local disk during decompression
        public readonly long DownloadedSize;

        // the amount of decompressed byte decompressed on the disk
        public readonly long InstalledSize;

        // the count of file that has been downloaded already
        public readonly long DownloadedFileCount;

        // the targeted download size
        public readonly long DownloadTotalSize;

        // the targeted installation size (this is not a maximum, the installed might be smaller than this if some file are optimised)
        public readonly long InstallTotalSize;

        // the total file count in the download TOC
        public readonly long TotalFileCount;

        // The number of archive being downloads
        public readonly long ArchiveCount;

        /// <summary>
        /// Tags is stored as given, so the caller's array is shared with this snapshot.
        /// </summary>
        public ProgressEventData(
            string[] tags,
            long downloadedSize,
            long installedSize,
            long downloadedFileCount,
            long downloadTotalSize,
            long installTotalSize,
            long totalFileCount,
            long archiveCount)
        {
            Tags = tags;
            DownloadedSize = downloadedSize;
            InstalledSize = installedSize;
            DownloadedFileCount = downloadedFileCount;
            DownloadTotalSize = downloadTotalSize;
            InstallTotalSize = installTotalSize;
            TotalFileCount = totalFileCount;
            ArchiveCount = archiveCount;
        }
    }
}
