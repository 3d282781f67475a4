/*
 * Writes a WAV stream through a RiffWriter. WriteHeader emits the RIFF/WAVE header and the fmt
 * chunk and leaves the data chunk open; WriteSampleData appends raw sample bytes; Dispose closes
 * the data and RIFF chunks, then closes the writer. WriteHeader must be called once, before any
 * samples are written.
 */
using System;
using System.IO;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class WavWriter : IDisposable
    {
        public enum AudioFormat
        {
            PCM = 1,
            Float = 3,
        }

        private bool headerWritten;
        private RiffWriter writer;

        public WavWriter(Stream stream, bool leaveOpen = false)
        {
            this.writer = new RiffWriter(stream, leaveOpen);
        }

        /// <summary>
        /// The two EndChunk calls close the open "data" chunk and then the outer "RIFF" chunk.
        /// Without a header no chunks were opened, so only the writer is closed.
        /// </summary>
        public void Dispose()
        {
            if (headerWritten)
            {
                writer.EndChunk();
                writer.EndChunk();
            }
            writer.Close();
        }

        /// <summary>
        /// Close is just Dispose under another name.
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        public void WriteHeader(
            AudioFormat format = AudioFormat.PCM,
            int channelCount = 2,
            int sampleBitCount = 16,
            int sampleRate = 44100)
        {
            if (this.headerWritten == true)
            {
                throw new InvalidOperationException("Invalid WAV writer state: Header already written.");
            }

            writer.BeginChunk("RIFF");
            writer.WriteRiffId("WAVE");
            writer.BeginChunk("fmt ");

            writer.Write((short)format);
            writer.Write((short)channelCount);             // channel count
            writer.Write(sampleRate);                      // samples per second
            // For the defaults, 44100 × 2 × 16 / 8 = 176400 bytes per second, and block align is 2
            // × 16 / 8 = 4 bytes per frame.
            writer.Write(sampleRate * channelCount * sampleBitCount / 8);  // average bytes per second
            writer.Write((short)(channelCount * sampleBitCount / 8));      // block align
            writer.Write((short)sampleBitCount);         // bits per sample

            if (format == AudioFormat.Float)
            {
                // The float fmt chunk carries an extra 16-bit extension-size field, set to zero
                // here.
                writer.Write((short)0); // no extension
            }

            writer.EndChunk();
            // The data chunk stays open for WriteSampleData until Dispose closes it.
            writer.BeginChunk("data");

            this.headerWritten = true;
        }

        public void WriteSampleData(byte[] sampleData)
        {
            WriteSampleData(sampleData, 0, sampleData.Length);
        }

        public void WriteSampleData(byte[] sampleData, int startIndex, int size)
        {
            if (this.headerWritten == false)
            {
                throw new InvalidOperationException("Invalid WAV writer state: Trying to write samples without header.");
            }

            // Bytes are passed through unchanged; no format, size or alignment check is made on
            // them.
            writer.Write(sampleData, startIndex, size);
        }

        public Stream BaseStream => this.writer.BaseStream;
    }
}
