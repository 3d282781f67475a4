/*
 * Wraps a heap owned by the nativeengine library, reached through cdecl P/Invoke. The size,
 * maximum size and free-memory calls are static and need no instance; the two setters return a
 * result code. An instance holds a native pointer given through InitSelf. Dispose raises
 * Disposing, then destructs the pointer if this wrapper owns it, and then clears it. The finalizer
 * only prints a warning and does not call Dispose2.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine.Graphics
{
    internal class ProcessBufferHeap : IDisposable, INativeReference
    {
        /// <summary>
        /// Returned by the native setters and marshalled by numeric value, so the member order
        /// fixes the numbers the native side must use: SUCCESS is 0, IN_USE is 1, OUT_OF_MEMORY is
        /// 2.
        /// </summary>
        public enum E_PROCESS_BUFFER_HEAP_ALLOC_RESULT
        {
            SUCCESS,
            IN_USE,
            OUT_OF_MEMORY,
        }

        /// <summary>
        /// Native object pointer. IntPtr.Zero means it was never set, or it was released by
        /// CloseHandle.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        /// <summary>
        /// When true, this wrapper owns the native object and destructs it in CloseHandle.
        /// </summary>
        private bool autoDestroy = true;

        #region P/Invoke

        [DllImportAttribute( "nativeengine", CallingConvention = CallingConvention.Cdecl )]
        private static extern void ProcessBufferHeap_Destruct( IntPtr self );

        [DllImportAttribute( "nativeengine", CallingConvention = CallingConvention.Cdecl )]
        private static extern E_PROCESS_BUFFER_HEAP_ALLOC_RESULT ProcessBufferHeap_SetSize( uint size );

        [DllImportAttribute( "nativeengine", CallingConvention = CallingConvention.Cdecl )]
        private static extern uint ProcessBufferHeap_GetSize();

        [DllImportAttribute( "nativeengine", CallingConvention = CallingConvention.Cdecl )]
        private static extern E_PROCESS_BUFFER_HEAP_ALLOC_RESULT ProcessBufferHeap_SetMaxSize( uint size );

        [DllImportAttribute( "nativeengine", CallingConvention = CallingConvention.Cdecl )]
        private static extern uint ProcessBufferHeap_GetMaxSize();

        [DllImportAttribute( "nativeengine", CallingConvention = CallingConvention.Cdecl )]
        private static extern uint ProcessBufferHeap_GetAvailableMemory();


        #endregion

        #region NeedsImplementation

        /// <summary>
        /// Throws ObjectDisposedException whenever the pointer is zero, which covers both a wrapper
        /// that was never initialised and one that has already been closed.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if ( self == IntPtr.Zero )
                {
                    throw new ObjectDisposedException( "Object " + GetType().Name + " is disposed." );
                }
                return self;
            }
        }

        /// <summary>
        /// Raised from Dispose2 only when its disposing argument is true.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// With autoDestroy false, the native object belongs elsewhere: finalization is suppressed,
        /// and CloseHandle neither destructs nor clears the pointer, so Self still returns it after
        /// Dispose.
        /// </summary>
        protected void InitSelf( IntPtr _self, bool autoDestroy = true )
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if ( !autoDestroy )
            {
                GC.SuppressFinalize( this );
            }
        }

        private void CloseHandle()
        {
            // Destructs only an owned, non-zero pointer, then zeroes it so that a repeated call
            // does nothing.
            if ( self != IntPtr.Zero && ( autoDestroy ) )
            {
                ProcessBufferHeap_Destruct( self );
                self= IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2( true );
            // Suppressing finalization after a real dispose keeps the finalizer's warning from
            // printing.
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Forwards to the explicit implementation, so both ways of disposing share one path.
        /// </summary>
        public void Dispose()
        {
            ( (IDisposable)( this ) ).Dispose();
        }

        protected virtual void Dispose2( bool disposing )
        {
            // The disposed flag makes every call after the first a no-op. The event is copied to a
            // local before the null check, so a handler removed in between is not invoked through
            // a null reference.
            if ( !disposed )
            {
                if ( disposing )
                {
                    var e = Disposing; if ( e != null ) e();
                }

                CloseHandle();
                disposed = true;
            }
        }

        ~ProcessBufferHeap()
        {
            Console.WriteLine( "WARNING: Object of type ProcessBufferHeap was not disposed" );
        }

        #endregion

        /// <summary>
        /// Acts on the native heap directly with no instance; the result code reports success, in
        /// use, or out of memory.
        /// </summary>
        public static E_PROCESS_BUFFER_HEAP_ALLOC_RESULT SetSize( uint size )
        {
            return ProcessBufferHeap_SetSize( size );
        }

        public static uint GetSize()
        {
            return ProcessBufferHeap_GetSize();
        }

        public static E_PROCESS_BUFFER_HEAP_ALLOC_RESULT SetMaxSize( uint size )
        {
            return ProcessBufferHeap_SetMaxSize( size );
        }

        public static uint GetMaxSize()
        {
            return ProcessBufferHeap_GetMaxSize();
        }

        public static uint GetAvailableMemory()
        {
            return ProcessBufferHeap_GetAvailableMemory();
        }

    }
}
