namespace Ixtarex.Dlc
{
    /// <summary>
    /// Per-update byte counters for a download; readonly, so each update needs a new value.
    /// </summary>
    internal struct DownloadEventData
    {
        // the amount of byte downloaded from network, this does not include the byte read from the local disk during decompression
        public readonly long DownloadedSize;

        // the amount of decompressed byte decompressed on the disk
        public readonly long InstalledSize;

        public DownloadEventData(long downloadedSize, long installedSize)
        {
            DownloadedSize = downloadedSize;
            InstalledSize = installedSize;
        }
    }
}
