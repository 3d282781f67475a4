using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Newtonsoft.Json.Linq;

namespace Ixtarex.Templates.Serialization
{
    /// <summary>
    /// Writes Newtonsoft JTokens in the compact "Rson" binary format that
    /// <see cref="BinaryJsonReader"/> reads. Each string is written inline the first time and by
    /// its table index afterwards.
    /// </summary>
    public class BinaryJsonWriter : IDisposable
    {
        BinaryWriter writer;
        int stringIndex = 1;
        /// <summary>
        /// Numbered as the reader numbers them: index 0 is the empty string, the first inline
        /// string gets index 1.
        /// </summary>
        Dictionary<string, int> stringTable = new Dictionary<string, int>();

        public BinaryJsonWriter(Stream stream, bool leaveOpen = false)
        {
            this.writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen);
        }

        /// <summary>
        /// Writes the header (magic "Rson", a reserved Int32 the reader skips, version 1) and then
        /// the token.
        /// </summary>
        public void WriteRoot(JToken token)
        {
            writer.Write(Encoding.ASCII.GetBytes("Rson"));
            writer.Write(0);
            writer.Write(1);

            WriteToken(token);
            writer.Flush();
        }

        void WriteToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JObject jobject = (JObject)token;
                    writer.Write((byte)BinaryJsonToken.Object);
                    writer.Write7BitEncodedInt(jobject.Count);
                    foreach (JProperty property in jobject.Properties())
                    {
                        WriteString(property.Name);
                        WriteToken(property.Value);
                    }
                    break;
                case JTokenType.Array:
                    JArray jarray = (JArray)token;
                    writer.Write((byte)BinaryJsonToken.Array);
                    writer.Write7BitEncodedInt(jarray.Count);
                    foreach (JToken item in jarray)
                    {
                        WriteToken(item);
                    }
                    break;
                case JTokenType.Integer:
                    // The format holds 32-bit integers only; a larger value throws OverflowException.
                    writer.Write((byte)BinaryJsonToken.Integer);
                    writer.Write(Convert.ToInt32(((JValue)token).Value, CultureInfo.InvariantCulture));
                    break;
                case JTokenType.Float:
                    writer.Write((byte)BinaryJsonToken.Float);
                    writer.Write(Convert.ToSingle(((JValue)token).Value, CultureInfo.InvariantCulture));
                    break;
                case JTokenType.Boolean:
                    writer.Write((byte)BinaryJsonToken.Boolean);
                    writer.Write((bool)((JValue)token).Value);
                    break;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    writer.Write((byte)BinaryJsonToken.Null);
                    break;
                case JTokenType.String:
                case JTokenType.Guid:
                case JTokenType.Uri:
                case JTokenType.TimeSpan:
                    writer.Write((byte)BinaryJsonToken.String);
                    WriteString(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture));
                    break;
                case JTokenType.Date:
                    // Dates have no token of their own and are kept as ISO 8601 strings.
                    object date = ((JValue)token).Value;
                    writer.Write((byte)BinaryJsonToken.String);
                    WriteString(date is DateTimeOffset ? ((DateTimeOffset)date).ToString("o", CultureInfo.InvariantCulture) : ((DateTime)date).ToString("o", CultureInfo.InvariantCulture));
                    break;
                default:
                    throw new NotSupportedException($"Token type '{token.Type}' not supported.");
            }
        }

        /// <summary>
        /// The inverse of BinaryJsonReader.ReadString: a string not yet written goes inline and
        /// takes the next index; an empty string or a repeated one is written as "" followed by
        /// its 7-bit index.
        /// </summary>
        void WriteString(string s)
        {
            int index;

            if (s.Length == 0)
            {
                index = 0;
            }
            else if (!this.stringTable.TryGetValue(s, out index))
            {
                this.writer.Write(s);
                this.stringTable.Add(s, this.stringIndex);
                this.stringIndex++;
                return;
            }

            this.writer.Write("");
            this.writer.Write7BitEncodedInt(index);
        }

        public void Close()
        {
            this.writer.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
