using System.IO;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// Lets the host supply sequence files from whatever storage it uses.
    /// </summary>
    public interface ISequenceFileManager
    {
        /// <summary>
        /// Returns a readable stream at the input path
        /// </summary>
        /// <param name="path"> Path of the file </param>
        Stream GetFileStreamRead(string path);
    }
}
