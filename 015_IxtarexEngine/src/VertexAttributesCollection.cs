/*
 * Stores a set of vertex attributes as a 32-bit mask, where bit n is set when the attribute with
 * numeric value n is present. Membership, enumeration and ordering all read this mask directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public struct VertexAttributesCollection : IEnumerable<VertexAttributes>, IComparable<VertexAttributesCollection>
    {
        /// <summary>
        /// Bit n means VertexAttributes value n is in the set. Example: Position at value 0 and
        /// Normal at value 2 give a mask of 0b101.
        /// </summary>
        uint mask;

        internal VertexAttributesCollection(uint mask) { this.mask = mask; }

        public bool Contains(VertexAttributes attribute)
        {
            // Shift binds tighter than &, so this tests the single bit for the attribute.
            return (mask & 1 << (int)attribute) != 0;
        }

        IEnumerator<VertexAttributes> IEnumerable<VertexAttributes>.GetEnumerator()
        {
            // Yields attributes in ascending numeric order by scanning all 32 bits.
            for (int i = 0; i < 32; i++)
                if ((mask & 1 << i) != 0)
                    yield return (VertexAttributes)i;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<VertexAttributes>)this).GetEnumerator();
        }

        /// <summary>
        /// If Count ever exceeds 32, this constant divides by zero and the build fails, because
        /// the mask has only 32 bits.
        /// </summary>
        const uint Static_Assert_VertexAttributes_Count_Max_32 = 0 / ((int)VertexAttributes.Count < 33 ? 1 : 0);

        /// <summary>
        /// Orders collections by raw mask value. A mask of 5 (0b101) sorts after 3 (0b011), even
        /// though both hold two attributes.
        /// </summary>
        public int CompareTo(VertexAttributesCollection other)
        {
            if (mask > other.mask)
                return 1;
            if (mask < other.mask)
                return -1;
            else
                return 0;
        }
    }
}
