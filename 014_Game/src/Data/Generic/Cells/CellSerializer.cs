/*
 * Serializes cell objects to a bit stream as their string value: an integer length prefix followed
 * by the UTF-16 bytes, with -1 marking a missing value.
 */
using System;
using System.Text;
using static Ixtarex.Engine.BitStream;

namespace Game.Data.Generic.Cells
{
    public class CellSerializer : Serializer
    {
        public CellSerializer() : base(16, 16)
        {

        }
        protected override byte[] ToByteArray(object value)
        {
            return null;
        }

        protected override object FromBitSegment(byte[] byteCache, BitSegment segment)
        {
            return null;
        }


        public override object Peek(Ixtarex.Engine.BitStream stream, Type type, WorkBuffer workBuffer, int bits)
        {
            return null;
        }


        /// <summary>
        /// A null cell and a cell whose Value is null both write only the -1 marker. For "ab",
        /// Encoding.Unicode gives 4 bytes, so 4 is written and then the 4-byte array.
        /// </summary>
        public override void Write(Ixtarex.Engine.BitStream stream, object value, int bits)
        {
            BaseCell cellValue = (BaseCell)value;
            string stringValue = cellValue?.Value;
            if (stringValue == null)
            {
                stream.WriteInt(-1);
            }
            else
            {
                var bytes = Encoding.Unicode.GetBytes(stringValue);
                stream.WriteInt(bytes.Length);
                stream.Write((object)bytes);
            }
        }

        /// <summary>
        /// type must derive from BaseCell and have a public parameterless constructor, since a
        /// fresh instance is created and filled through SetValue.
        /// </summary>
        public override object Read(Ixtarex.Engine.BitStream stream, Type type, WorkBuffer workBuffer, int bits)
        {
            var length = stream.ReadInt();

            if (length == -1) //null marker
            {
                return null;
            }

            // An empty string reads back as a new cell with no value set; its empty payload is skipped.
            if (length == 0)
            {
                stream.Read<byte[]>();
                return Activator.CreateInstance(type);
            }

            // The length prefix only selects the case; the bytes themselves come from the array
            // read next.
            var bytes = stream.Read<byte[]>();
            var chars = Encoding.Unicode.GetChars(bytes);
            string stringValue = new string(chars);

            var l = Activator.CreateInstance(type) as BaseCell;
            l.SetValue(stringValue);
            return l;
        }
    }
}
