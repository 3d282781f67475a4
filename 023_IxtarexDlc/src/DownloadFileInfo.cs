namespace Ixtarex.Dlc
{
    /// <summary>
    /// Describes one file for a download; the last two paths are filled only while downloading.
    /// </summary>
    public struct DownloadFileInfo
    {
        // FILE INFORMATION

        // The original file name in the TOC
        public string Name;

        // The original file path relative to the DLC root folder
        public string RelativeName;

        // The output file path relative to the DLC root folder (don't use this)
        public string OutputRelativeName;

        // The offset in the archive
        public int Offset;

        // The size in the archive
        public int Size;

        // The uncompressed size
        public int OriginalSize;

        // The CRC sum (useful if you want to do some post check
        public uint CRC;

        // FILLED DURING DOWNLOAD ONLY

        // The archive file path
        public string FilePath;

        // The uncompressed file path
        public string UncompressedPath;
    }
}
