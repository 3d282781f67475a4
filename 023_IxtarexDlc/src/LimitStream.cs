/*
 * Counts its own position from zero and stops reading at the limit. It cannot seek or write, and
 * disposing it closes the inner stream unless leaveOpen was set.
 */
using System;
using System.IO;

namespace Ixtarex.Dlc
{
    /// <summary>
    /// Read-only view of the next length bytes of another stream: reads end there, so a reader on top
    /// (the decompression of one file) never takes bytes that belong to what follows.
    /// </summary>
    internal class LimitStream : Stream
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;
        private readonly long length;
        /// <summary>
        /// Bytes read through this view so far, counted from zero whatever the inner stream's own
        /// position is.
        /// </summary>
        private long position;

        public LimitStream(Stream stream, long length, bool leaveOpen)
        {
            this.stream = stream;
            this.length = length;
            this.leaveOpen = leaveOpen;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        /// <summary>
        /// This is the limit, not the inner stream's length, even if fewer bytes remain there.
        /// </summary>
        public override long Length { get { return length; } }

        public override long Position
        {
            get { return position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Asks only for the bytes left: with length 100, position 90 and count 4096, at most
            // 10 are requested. At the limit the request is 0, so Read returns 0, which is end of
            // stream. The minimum never exceeds count, so the cast cannot overflow.
            int read = stream.Read(buffer, offset, (int)Math.Min(count, length - position));
            position += read;
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose (disposing true) with leaveOpen false closes the inner
            // stream.
            if (disposing && !leaveOpen)
            {
                stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
