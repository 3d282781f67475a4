/*
 * Converts vertex attribute data between engine values and raw bytes. Three helpers move one
 * attribute of arraySize components, each typeSize bytes wide, between a byte array and a Vector4
 * or Color32. ConvertStream rewrites count packed attributes from one component type and count
 * into another. It hands each attribute to ConvertValueArray, which hands each component to
 * ConvertValue. Between differing component types, only Byte to Float and Float to Byte write
 * output; every other pair leaves the destination bytes as they were.
 */
using Ixtarex.Engine;

namespace Game.Utils
{

    public class ByteArrayUtils
    {
        /// <summary>
        /// Component i is read at offset + i * typeSize; for example, Float with typeSize 4 and
        /// offset 16 reads bytes 16, 20 and 24 into components 0, 1 and 2. Components past
        /// arraySize stay 0, and component 0 keeps its starting 1 only when arraySize is 0.
        /// </summary>
        public static Vector4 ByteArrayToVector4(byte[] b, int offset, VertexAttributeTypes type, int typeSize, int arraySize)
        {
            Vector4 value;

            value = default(Vector4);
            value[0] = 1f;
            for (int i = 0; i < arraySize; i++)
            {
                int off = i * typeSize + offset;
                // UByte has no case here, so a UByte component keeps its initial value.
                switch (type)
                {
                    case VertexAttributeTypes.Float:
                        value[i] = System.BitConverter.ToSingle(b, off);
                        break;

                    case VertexAttributeTypes.Byte:
                        // Byte is read as an unsigned raw number, so 200 becomes 200f, without the
                        // signed /127 scaling used in ConvertValue.
                        value[i] = b[off];
                        break;

                    case VertexAttributeTypes.Int:
                        value[i] = System.BitConverter.ToInt32(b, off);
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Returns a new array of typeSize * arraySize bytes; a type with no case here, such as
        /// UByte, leaves its slots zero.
        /// </summary>
        public static byte[] Vector4ToByteArray(Vector4 v, VertexAttributeTypes type, int typeSize, int arraySize)
        {
            byte[] bytes = new byte[typeSize * arraySize];
            for (int i = 0; i < arraySize; i++)
            {
                int off = i * typeSize;
                switch (type)
                {
                    case VertexAttributeTypes.Float:
                        {
                            byte[] vBytes = System.BitConverter.GetBytes(v[i]);
                            // Only the first typeSize bytes of the 4-byte value are copied, so
                            // typeSize must not exceed 4 or BlockCopy throws.
                            System.Buffer.BlockCopy(vBytes, 0, bytes, off, typeSize);
                            break;
                        }

                    case VertexAttributeTypes.Byte:
                        // The float is cast to byte without scaling, so 3.7f is stored as 3.
                        bytes[off] = (byte)(v[i]);
                        break;

                    case VertexAttributeTypes.Int:
                        {
                            byte[] vBytes = System.BitConverter.GetBytes((int)v[i]);
                            System.Buffer.BlockCopy(vBytes, 0, bytes, off, typeSize);
                            break;
                        }
                }
            }

            return bytes;
        }

        /// <summary>
        /// Component i takes R, G, B, A for i from 0 to 3 and 0 beyond that. Float and Int store
        /// the raw channel number, so R = 255 becomes 255f, not 1.0.
        /// </summary>
        public static byte[] Color32ToByteArray(Color32 c, VertexAttributeTypes type, int typeSize, int arraySize)
        {
            byte[] bytes = new byte[typeSize * arraySize];

            for (int i = 0; i < arraySize; i++)
            {
                byte v = 0;
                switch (i)
                {
                    case 0: v = c.R; break;
                    case 1: v = c.G; break;
                    case 2: v = c.B; break;
                    case 3: v = c.A; break;
                }

                int off = i * typeSize;
                switch (type)
                {
                    case VertexAttributeTypes.Float:
                        {
                            byte[] vBytes = System.BitConverter.GetBytes(((float)v));
                            System.Buffer.BlockCopy(vBytes, 0, bytes, off, typeSize);
                            break;
                        }

                    case VertexAttributeTypes.Byte:
                    case VertexAttributeTypes.UByte:
                        {
                            bytes[off] = v;
                            break;
                        }

                    case VertexAttributeTypes.Int:
                        {
                            byte[] vBytes = System.BitConverter.GetBytes(((int)v));
                            System.Buffer.BlockCopy(vBytes, 0, bytes, off, typeSize);
                            break;
                        }
                }
            }
            return bytes;
        }

        public static void ConvertStream(byte[] dst, int dstStreamOffset, VertexAttributeTypes dstType, int dstTypeSize, int dstArraySize, byte[] src, VertexAttributeTypes srcType, int srcTypeSize, int srcArraySize, int count)
        {
            // Components of the same type with different widths cannot be converted, so the call
            // does nothing and dst is left unchanged.
            if ((dstType == srcType) && (dstTypeSize != srcTypeSize))
            {
                // "Incompatible types with different sizes."
                return;
            }

            // With an identical layout the whole stream is copied once from the start of src; for
            // example, Float, typeSize 4, arraySize 3 and count 10 copy 120 bytes to dst at
            // dstStreamOffset.
            if ((dstType == srcType) && (dstArraySize == srcArraySize))
            {
                //fast default case
                System.Buffer.BlockCopy(src, 0, dst, dstStreamOffset, dstTypeSize * dstArraySize * count);
            }
            else
            {
                for(int i = 0; i < count; ++i)
                {
                    // Offsets are the attribute index times each side's stride; for example, Float
                    // 4 x 3 into Byte 1 x 4 puts attribute 2 at src byte 24 and dst byte 8 +
                    // dstStreamOffset.
                    int srcOff = (i * srcArraySize) * srcTypeSize;
                    int dstOff = (i * dstArraySize) * dstTypeSize + dstStreamOffset;

                    ConvertValueArray(dst, dstOff, dstType, dstTypeSize, dstArraySize, src, srcOff, srcType, srcTypeSize, srcArraySize);
                }
            }
        }

        private static void ConvertValueArray(byte[] dst, int dstOffset, VertexAttributeTypes dstType, int dstTypeSize, int dstArraySize, byte[] src, int srcOffset, VertexAttributeTypes srcType, int srcTypeSize, int srcArraySize)
        {
            if ((dstType == srcType) && (dstTypeSize != srcTypeSize))
            {
                // "Incompatible types with different sizes."
                return;
            }

            if ((dstType == srcType) && (dstArraySize == srcArraySize))
            {
                //fast default case
                System.Buffer.BlockCopy(src, 0, dst, 0 , dstTypeSize * dstArraySize);
                return;
            }
            else if (dstType == srcType)
            {
                // When only the component counts differ, the smaller count is copied and extra
                // destination components stay untouched; for example, 3 floats into a 4-float slot
                // copies 12 bytes.
                int arraySize = System.Math.Min (dstArraySize, srcArraySize);
                System.Buffer.BlockCopy(src, srcOffset, dst, dstOffset, arraySize * dstTypeSize);
            }
            else
            {
                // Conversion also stops at the smaller count, so a fourth source component has
                // nowhere to go when the destination holds three.
                for (int j = 0, arraySize = System.Math.Min (dstArraySize, srcArraySize); j < arraySize; j++)
                {
                    ConvertValue(dst, dstOffset + j * dstTypeSize, dstType, dstTypeSize, src, srcOffset + j * srcTypeSize, srcType, srcTypeSize);
                }
            }
        }

        private static void ConvertValue(byte[] dst, int dstOffset, VertexAttributeTypes dstType, int dstTypeSize, byte[] src, int srcOffset, VertexAttributeTypes srcType, int srcTypeSize)
        {
            if ((dstType == srcType) && (dstTypeSize != srcTypeSize))
            {
                // "Incompatible types with different sizes."
                return;
            }
            else if (dstType == srcType)
            {
                System.Buffer.BlockCopy(src, dstOffset, dst, srcOffset, dstTypeSize);
                return;
            }

            // Only signed Byte to Float and Float to signed Byte are handled; other pairs return
            // without writing.
            switch (srcType)
            {
                case VertexAttributeTypes.Byte:
                    switch (dstType)
                    {
                        case VertexAttributeTypes.Float:
                        {
                            // The byte is read as signed and divided by 127, so 127 gives 1.0f and
                            // 129 (sbyte -127) gives -1.0f; the result always fills 4 destination
                            // bytes.
                            sbyte i = (sbyte)src[srcOffset];
                            float d = i / 127f;
                            byte[] bytes = System.BitConverter.GetBytes(d);
                            System.Buffer.BlockCopy(bytes, 0, dst, dstOffset, 4);
                        }
                        break;
                    }
                    break;

                case VertexAttributeTypes.Int:
                    break;

                case VertexAttributeTypes.UByte:
                    break;

                case VertexAttributeTypes.Float:
                    switch (dstType)
                    {
                        case VertexAttributeTypes.Byte:
                        {
                            // The value is scaled by 127 and truncated toward zero, so 0.5f
                            // becomes 63, and -1.0f becomes -127, which is stored as byte 129.
                            float d = System.BitConverter.ToSingle(src, srcOffset) * 127f;
                            sbyte bytes = (sbyte)(d);
                            dst[dstOffset] = (byte)bytes;
                            break;
                        }
                        case VertexAttributeTypes.Int:
                        case VertexAttributeTypes.UByte:
                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
