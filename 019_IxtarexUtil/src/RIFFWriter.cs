/*
 * Writes nested RIFF chunks to a seekable stream. BeginChunk records where a chunk starts and
 * writes its four-character id followed by a zero size placeholder. EndChunk pops the innermost
 * open chunk and seeks back to fill in its real size. Chunks close in reverse order of opening,
 * and Close and Dispose end any chunks still open so their sizes get written.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Ixtarex.Util
{
    public class RiffWriter : BinaryWriter
    {
        private BinaryWriter currentWriter;
        private byte[] idArray = new byte[4];

        public RiffWriter(Stream stream, bool leaveOpen = false)
            : base(stream, System.Text.Encoding.ASCII, leaveOpen)
        {
            // Seeking is required because each chunk's size is patched in after its contents are
            // written.
            if (!stream.CanSeek)
                throw new System.NotSupportedException("Only seekable stream are supported for Riff writing");
            currentWriter = this;
        }

        public static RiffWriter FromStream(Stream stream, bool leaveOpen = false)
        {
            return new RiffWriter(stream, leaveOpen);
        }

        public static RiffWriter FromFile(string fileName)
        {
            return new RiffWriter(File.Create(fileName));
        }

        struct ChunkInfo
        {
            public long Offset;
        }


        System.Collections.Generic.Stack<ChunkInfo> chunkStack = new System.Collections.Generic.Stack<ChunkInfo>();

        public void BeginChunk(string id)
        {
            chunkStack.Push(new ChunkInfo { Offset = this.BaseStream.Position });
            WriteRiffId(id);
            // This int is the four-byte size placeholder that EndChunk overwrites.
            this.Write(0);
        }

        public void EndChunk()
        {
            var chunk = chunkStack.Pop();
            // The size leaves out the 8-byte id and size header, so a chunk begun at offset 12 and
            // ended at 40 gets size 20.
            var chunkSize = this.BaseStream.Position - chunk.Offset - 8;

            var oldPosition = BaseStream.Position;
            try
            {
                BaseStream.Seek(chunk.Offset + 4, SeekOrigin.Begin);
                this.currentWriter.Write((UInt32)chunkSize);
            }
            finally
            {
                // Returns to the end of the written data so later writes append after this chunk.
                if (oldPosition != BaseStream.Position)
                    BaseStream.Seek(oldPosition, SeekOrigin.Begin);
            }

        }

        private void EndAllChunks()
        {
            while (chunkStack.Count > 0)
            {
                EndChunk();
            }
        }

        public override void Close()
        {
            EndAllChunks();

            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                EndAllChunks();
            }
            base.Dispose(disposing);
        }

        public void WriteRiffId(string id)
        {
            if (id.Length != 4)
                throw new IOException("Invalid RIFF chunk id, must be size 4 ASCII string");

            Encoding.ASCII.GetBytes(id, 0, 4, idArray, 0);
            this.currentWriter.Write(idArray);
        }

    }
}
