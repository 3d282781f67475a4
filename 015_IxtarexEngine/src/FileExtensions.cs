using System.IO;

namespace Ixtarex.Util
{
    /// <summary>
    /// Streams over files of the file system, by path.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// The file opened for reading; throws FileNotFoundException when it is missing.
        /// </summary>
        public static Stream ReadAsStream(this string path)
        {
            return File.OpenRead(path);
        }

        public static Stream FileStream(string path, FileMode mode)
        {
            return new System.IO.FileStream(path, mode);
        }
    }
}
