using System.IO;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// Default file manager: reads sequence files from the file system.
    /// </summary>
    public class SequenceFileManager : ISequenceFileManager
    {
        public Stream GetFileStreamRead(string path)
        {
            return File.OpenRead(path);
        }
    }
}
