using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Dlc
{
    /// <summary>
    /// Summary of a download request; sizes are in bytes.
    /// </summary>
    public struct RequestInfos
    {
        // List of file indices to download from the request
        internal List<int> FileIndicesToDownload;

        // The list of tags to install
        public string[] Tags;

        // The total number of files for the alive tags
        public long TotalFiles;

        // The nb of bytes to download
        public long TotalDownloadSize;

        // The maximum size of possible data written to disk
        public long TotalDiskSizeNeeded;
    }
}
