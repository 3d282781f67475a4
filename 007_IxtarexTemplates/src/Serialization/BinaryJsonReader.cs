/*
 * Decodes the Rson binary form into a Newtonsoft JToken tree. ReadRoot checks a four-byte tag,
 * skips one Int32, requires version 1, and then reads one token recursively. Every token starts
 * with a type byte, and objects and arrays carry a 7-bit-encoded count. Property names and string
 * values share one table, so a repeated string is stored once and later referred to by index. The
 * table is filled as strings are read, so the stream must be read strictly in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Templates.Serialization
{
    public class BinaryJsonReader : IDisposable
    {
        BinaryReader reader;
        /// <summary>
        /// Index 0 is reserved in stringTable, so the first inline string gets index 1.
        /// </summary>
        int stringIndex = 1;
        Dictionary<int, string> stringTable = new Dictionary<int, string> { { 0, "" } };

        /// <summary>
        /// With leaveOpen false (the default), disposing this reader also disposes the stream.
        /// </summary>
        public BinaryJsonReader(Stream stream, bool leaveOpen = false)
        {
            this.reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen);
        }

        /// <summary>
        /// Reads one root, then disposes the reader and, with it, the stream.
        /// </summary>
        public static JToken ReadFromStream(Stream stream)
        {
            using (BinaryJsonReader reader = new BinaryJsonReader(stream))
            {
                return reader.ReadRoot();
            }
        }

        public JToken ReadRoot()
        {
            // FourCC packs the tag so that the four bytes R, s, o, n, read as a little-endian
            // Int32 by BinaryReader, match it. JsonTemplateReader.AutoDetectFormat makes the same
            // test byte by byte.
            if (reader.ReadInt32() != FourCC("Rson"))
                throw new FileLoadException("Invalid Dson file format.");

            reader.ReadInt32();
            int version = reader.ReadInt32();

            if (version != 1)
                throw new NotSupportedException($"Version '{version}' not supported.");

            return ReadToken();
        }

        /// <summary>
        /// Reads a property count, then name/token pairs. A repeated name makes JObject.Add throw.
        /// </summary>
        JObject ReadObject()
        {
            int nProperties = Read7BitEncodedInt(this.reader);
            JObject jobject = new JObject();

            for (int i = 0; i < nProperties; ++i)
            {
                string name = ReadString();
                JToken token = ReadToken();
                jobject.Add(name, token);
            }

            return jobject;
        }

        JValue ReadValue(BinaryJsonToken type)
        {
            // Each kind reads a fixed-width payload: 4 bytes for Float and Integer, 1 for Boolean,
            // and none for Null.
            if (type == BinaryJsonToken.Float)
            {
                return new JValue(this.reader.ReadSingle());
            }
            else if (type == BinaryJsonToken.String)
            {
                return new JValue(ReadString());
            }
            else if (type == BinaryJsonToken.Integer)
            {
                return new JValue(this.reader.ReadInt32());
            }
            else if (type == BinaryJsonToken.Boolean)
            {
                return new JValue(this.reader.ReadBoolean());
            }
            else if(type == BinaryJsonToken.Null)
            {
                return JValue.CreateNull();
            }

            throw new NotSupportedException($"Token type '{type}' not supported.");
        }

        JArray ReadArray()
        {
            int size = Read7BitEncodedInt(reader);
            JArray jarray = new JArray();

            for (int i = 0; i < size; ++i)
            {
                JToken token = ReadToken();
                jarray.Add(token);
            }

            return jarray;
        }

        JToken ReadToken()
        {
            // Object and Array recurse; every other byte goes to ReadValue, which throws for kinds
            // it does not know.
            BinaryJsonToken prefix = (BinaryJsonToken)this.reader.ReadByte();

            if (prefix == BinaryJsonToken.Object)
            {
                return ReadObject();
            }
            else if (prefix == BinaryJsonToken.Array)
            {
                return ReadArray();
            }
            else
            {
                return ReadValue(prefix);
            }
        }

        /// <summary>
        /// An inline string uses BinaryReader's length prefix and gets the next index. For example,
        /// a first inline "name" gets index 1. Later, an empty inline string followed by index 1
        /// returns "name", and one followed by index 0 returns "".
        /// </summary>
        string ReadString()
        {
            string s = this.reader.ReadString();

            if (s != "")
            {
                this.stringTable.Add(this.stringIndex, s);
                this.stringIndex++;
                return s;
            }

            int index = Read7BitEncodedInt(this.reader);

            if (index == 0)
                return "";

            return this.stringTable[index];
        }

        static int FourCC(string code)
        {
            if (code.Length != 4)
                throw new InvalidOperationException("Invalid code length. Must be 4.");

            char[] chars = code.ToCharArray();

            return chars[3] << 24 | chars[2] << 16 | chars[1] << 8 | chars[0];
        }

        /// <summary>
        /// Reads low 7 bits first, and bit 0x80 marks that another byte follows. For example, bytes
        /// 0x96 0x01 give 0x16 + (1 &lt;&lt; 7) = 150. At most five bytes are read; a sixth
        /// continuation byte throws a FormatException.
        /// </summary>
        int Read7BitEncodedInt(BinaryReader reader)
        {
            int value = 0;
            int bitshift = 0;

            byte low7bits;

            do
            {
                if (bitshift == 35) //Integers can only be 5 bytes max
                    throw new FormatException("Invalid 7 bit encoded interger.");

                low7bits = reader.ReadByte();

                value |= (low7bits & 0x7F) << bitshift;

                bitshift += 7;
            } while ((low7bits & 0x80) > 0);

            return value;
        }

        public void Close()
        {
            // Disposing the BinaryReader closes the stream unless leaveOpen was set.
            this.reader.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
