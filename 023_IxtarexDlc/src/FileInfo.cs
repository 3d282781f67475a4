/*
 * Mutable per-file record; FromFile fills the TOC fields, ResolveFeatures sets OutputName and
 * Weight.
 */
namespace Ixtarex.Dlc
{
    public struct FileInfo
    {
        public string Name;
        public string OutputName;
        public int Folder;
        public int Archive;
        public int Offset;
        public int Size;
        public int OriginalSize;
        public uint CRC;
        public int Weight;
    }
}
