/*
 * Exposes a memory-backed stream as System.IO.Stream. Open either pins a caller-supplied array and
 * passes its address to TalrolinMemoryStream_private, or passes a zero address when the array is
 * null or empty. Every Stream member forwards to that object, and Read and Write pin the caller's
 * array only for the duration of each call. Dispose releases the wrapped stream before unpinning
 * the backing array.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;


namespace Ixtarex.Engine
{
  public class TalrolinMemoryStream : Stream
  {
    /// <summary>
    /// Target of every forwarded member; set to null by Dispose.
    /// </summary>
    private TalrolinMemoryStream_private mNativeStream;
    private byte[] mBuffer;
    /// <summary>
    /// Allocated only on the array path, which is why Dispose checks IsAllocated before freeing it.
    /// </summary>
    private GCHandle mBufferHandle;
    
    /// <summary>
    /// size is passed through unchanged and is never compared with the array length.
    /// </summary>
    unsafe private TalrolinMemoryStream(uint size, byte[] buffer)
      {
        mBuffer = buffer;

        // An empty array is handled the same way as null: no pinning and a zero address.
        if( mBuffer != null && mBuffer.Length > 0 )
        {
            // The array stays pinned until Dispose, so the address held by the native stream
            // remains valid for the lifetime of this stream.
            mBufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            mNativeStream = new TalrolinMemoryStream_private( false, size, mBufferHandle.AddrOfPinnedObject() );
        }
        else
        {
            mNativeStream = new TalrolinMemoryStream_private( true, size, System.IntPtr.Zero );
        }
      }
    
    protected override void Dispose( bool disposing ) 
    {
      base.Dispose(disposing);

      if( mNativeStream != null )
      {
          mNativeStream.Dispose();
          mNativeStream = null;
      }

      // Freed after the wrapped stream is disposed, so the address it holds never refers to an
      // unpinned array while it still exists.
      if( mBufferHandle.IsAllocated )
      {
          mBufferHandle.Free();
      }
    }                 

    /// <summary>
    /// The supplied array itself becomes the backing storage; it is pinned here, not copied.
    /// </summary>
    public static TalrolinMemoryStream Open( uint size, byte[] buffer )
    {    
      return new TalrolinMemoryStream( size, buffer );
    }                              
    
    public static TalrolinMemoryStream Open( uint size )
    {    
      return new TalrolinMemoryStream( size, null );
    }                              
    
    public override int Read( byte[] buffer, int offset, int count )
    {
      // Pinned only for this call; the offset is passed separately rather than added to the
      // address.
      GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
      IntPtr bufferPtr = pinned.AddrOfPinnedObject();
      int readCount = mNativeStream.Read(bufferPtr, offset, count);
      pinned.Free();

      return readCount;
    }

    public override void Write( byte[] buffer, int offset, int count )
    {
      GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
      IntPtr bufferPtr = pinned.AddrOfPinnedObject();
      mNativeStream.Write( bufferPtr, offset, count);
      pinned.Free();
    }
    
    public IntPtr NativeStreamHandle
    {
      get
      {
        return mNativeStream.GetInternalStreamHandle();
      }
    }

    public bool IsOpen
    {
      get
      {
        return mNativeStream.IsOpen;
      }
    }

    public override bool CanRead
    {
      get
      {
        return mNativeStream.CanRead;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return mNativeStream.CanSeek;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return mNativeStream.CanWrite;
      }
    }

    public override long Length
    {
      get
      {
        return mNativeStream.Length;
      }
    }

    public override long Position
    {
      get
      {
        return mNativeStream.Position;
      }
      set
      {
        // Unchecked cast: positions beyond the int range do not reach the wrapped stream intact.
        mNativeStream.Position = (int)value;
      }
    }

    public override void Flush()
    {
      mNativeStream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return mNativeStream.Seek((int)offset, (int)origin);
    }

    public override void SetLength(long value)
    {
      mNativeStream.SetLength((int)value);
    }
  }
} // namespace Ixtarex.Engine
