/*
 * Holds a struct value only in encoded form and exits the application when the stored bytes stop
 * matching the recorded hash. Every constructor and setter marshals the value into a byte buffer,
 * encodes it in place and records a hash. GetValue decodes a copy, checks the hash and, on a
 * mismatch, asks the global DeviceEventDispatcherComponent to exit. The rotate amount and XOR key
 * are drawn randomly once per closed generic type and shared by all its instances. Init must run
 * before any encode because it sizes the buffers from T.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Game.Utils
{
    /// <summary>
    /// Due to various vulnerabilities on Android, we've introduced the Game.Utils.CriticalValue struct.
    /// Instead of being a pure value container, it also encodes its value, including a simple hash test
    /// so that if you memory scan and change the encoded value, it'll exit the app
    /// </summary>
    /// <typeparam name="T">value type</typeparam>
    public class CriticalValue<T> where T : struct
    {
        /// <summary>
        /// These hold the marshalled size of T split into whole 4-byte blocks and leftover bytes; a
        /// double gives 8 = 2 blocks + 0, and a short gives 2 = 0 blocks + 2.
        /// </summary>
        private int    k_size;
        private int    k_blocks;
        private int    k_reminder;
        private byte[] m_buff;
        /// <summary>
        /// Bytes of the XOR key, used one per leftover byte by index i &amp; 3.
        /// </summary>
        private byte[] cxor;

        // simple hash encode
        private int m_hash;

        /// <summary>
        /// Random().Next() is non-negative, so the rotate amount is always 1 to 7. The same amount
        /// serves both the 32-bit block rotation and the 8-bit leftover-byte rotation.
        /// </summary>
        private static readonly byte k_encodeRot = (byte)(( 1 + new Random().Next() % 7 ));
        private static readonly uint k_encodeXor = (uint)new Random().Next();

        public CriticalValue()
        {
            Init();
            SetValue( default(T) );
        }

        public CriticalValue( T value )
        {
            Init();
            SetValue( value );
        }

        public CriticalValue( CriticalValue<T> other )
        {
            Init();
            SetValue( other.GetValue() );
        }

        public void SetValue( T value )
        {
            Encode( value );
            MakeHash( value );
        }

        public void SetValue( CriticalValue<T> other )
        {
            T value = other.GetValue();
            Encode( value );
            MakeHash( value );
        }

        public T GetValue()
        {
            T value = Decode( m_buff );

            if ( !CheckHash( value ) )
            {
                DeviceEventDispatcherComponent eventsDispatcher = GameDll.World.GetGlobalComponent<DeviceEventDispatcherComponent>();
                eventsDispatcher.ExitApplication (false);
            }

            return value;
        }

        public override bool Equals( object obj )
        {
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Output is the encoded bytes, then a newline and the decoded value; because it calls
            // GetValue, ToString runs the same hash check.
            string s = "[" + m_buff[0];
            for ( int i = 1; i < m_buff.Length; ++i )
            {
                s += "," + m_buff[ i ];
            }
            s += "]\n";

            s += GetValue();

            return s;
        }


        private void Init()
        {
            m_hash = 0;
            // Buffer sizes and loop bounds use the unmanaged marshalled size of T, which can
            // differ from its managed size.
            k_size = Marshal.SizeOf(default(T));
            k_blocks = k_size / 4;
            k_reminder = k_size % 4;
            cxor = new byte[4];
            m_buff = new byte[k_size];
            // A uint marshals to 4 bytes, so this fills all of cxor.
            WriteBuffer( k_encodeXor, ref cxor );
        }

        /// <summary>
        /// The struct is marshalled into temporary unmanaged memory, copied into buf and freed; buf
        /// must hold Marshal.SizeOf(val) bytes, which Init ensures for m_buff.
        /// </summary>
        private void WriteBuffer( T val, ref byte[] buf )
        {
            int size = Marshal.SizeOf( val );
            IntPtr ptr = Marshal.AllocHGlobal( size );
            Marshal.StructureToPtr( val, ptr, false );
            Marshal.Copy( ptr, buf, 0, size );
            Marshal.FreeHGlobal( ptr );
        }

        private void WriteBuffer( uint val, ref byte[] buf )
        {
            int size = Marshal.SizeOf( val );
            IntPtr ptr = Marshal.AllocHGlobal( size );
            Marshal.StructureToPtr( val, ptr, false );
            Marshal.Copy( ptr, buf, 0, size );
            Marshal.FreeHGlobal( ptr );
        }

        private static T ReadBuffer( byte[] buf )
        {
            int size = buf.Length;
            IntPtr ptr = Marshal.AllocHGlobal( size );
            Marshal.Copy( buf,0, ptr, size );
            T val = (T)Marshal.PtrToStructure( ptr, typeof(T) );
            Marshal.FreeHGlobal( ptr );
            return val;
        }

        /// <summary>
        /// Each full block is read big-endian into a uint, rotated left by rot, XORed with the key
        /// and written back big-endian; for example, bytes 00 00 00 01 with rot 3 become 0x00000008
        /// before the XOR. Leftover bytes are each rotated within 8 bits and XORed with one key
        /// byte.
        /// </summary>
        private void Encode( T value )
        {
            byte rot = k_encodeRot;
            uint xor = k_encodeXor;

            WriteBuffer( value, ref m_buff );

            if( k_blocks > 0 )
            {
                for( int off = 0; off + 3 < k_size; off += 4 )
                {
                    // convert from bytes to uint
                    uint tempN = 0;
                    for( int i = 0; i < 4; ++i )
                    {
                        tempN <<= 8;
                        tempN += m_buff[ off + i ];
                    }

                    tempN = ( tempN << rot ) | ( tempN >> ( 32 - rot ) ); // rol n, rot
                    tempN = tempN ^ xor; // xor n, xor

                    // convert back to bytes
                    for( int i = 3; i >= 0; --i )
                    {
                        m_buff[ off + i ] = (byte)( tempN );
                        tempN >>=8;
                    }
                }
            }
            if( k_reminder > 0 )
            {
                for( int i = k_size - k_reminder; i < k_size; ++i )
                {
                    // The shift can set bits above bit 7; the byte cast below drops them, which
                    // makes this an 8-bit rotation.
                    uint temp = (uint)m_buff[ i ]; // convert to uint
                    temp = ( temp << rot ) | ( temp >> (8 - rot) ); // rol [i], rot
                    temp = temp ^ cxor[ i & 3 ]; // xor [i], xor

                    m_buff[ i ] = (byte)temp; // convert to byte
                }
            }
        }

        /// <summary>
        /// Decoding works on a copy so m_buff stays encoded, applying the XOR before the right
        /// rotation, the reverse of Encode's order. For a 6-byte T, bytes 0 to 3 form one block,
        /// and bytes 4 and 5 use cxor[0] and cxor[1].
        /// </summary>
        private T Decode( byte[] buf )
        {
            byte[] decodeBuff = new byte[ buf.Length ];
            Array.Copy( buf, decodeBuff, buf.Length ); // backup source buff
            byte rot = k_encodeRot;
            uint xor = k_encodeXor;

            if( k_blocks > 0 )
            {
                for( int off = 0; off + 3 < k_size; off += 4 )
                {
                    // convert from bytes to uint
                    uint tempN = 0;
                    for( int i = 0; i < 4; ++i )
                    {
                        tempN <<= 8;
                        tempN += decodeBuff[ off + i ];
                    }

                    tempN = tempN ^ xor; // xor n, xor
                    tempN = ( tempN >> rot ) | ( tempN << (32 - rot) ); // ror n, rot

                    // convert back to bytes
                    for( int i = 3; i >= 0; --i )
                    {
                        decodeBuff[ off + i ] = (byte)( tempN );
                        tempN >>= 8;
                    }
                }
            }
            if( k_reminder > 0 )
            {
                for( int i = k_size - k_reminder; i < k_size; ++i )
                {
                    uint temp = decodeBuff[ i ]; // convert to uint
                    temp = temp ^ cxor[ i & 3 ]; // xor [i], xor
                    temp = ( temp >> rot ) | ( temp << ( 8 - rot ) ); // ror [i], rot

                    decodeBuff[ i ] = (byte)temp; // convert to byte
                }
            }

            return ReadBuffer( decodeBuff );
        }

        private bool CheckHash( T value )
        {
            // MakeHash and CheckHash must use the same formula; otherwise every GetValue call
            // would exit the application.
            return m_hash == ( m_buff.GetHashCode() ^ value.GetHashCode() );
        }

        private void MakeHash( T value )
        {
            m_hash = m_buff.GetHashCode() ^ value.GetHashCode();
        }
    }
}
