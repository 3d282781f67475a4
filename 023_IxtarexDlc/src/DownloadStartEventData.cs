/*
 * Immutable payload carrying one archive count, set only by its constructor.
 */
namespace Ixtarex.Dlc
{
    internal struct DownloadStartEventData
    {
        public readonly long ArchiveCount;

        public DownloadStartEventData(long archiveCount)
        {
            ArchiveCount = archiveCount;
        }
    }
}
