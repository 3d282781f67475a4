/*
 * Wraps a native Collada factory object in a disposable managed handle, and exposes static calls
 * into the nativeengine library for settings that belong to no instance. The constructor gets the
 * native pointer through ConstructNative and InitSelf. Instance access goes through
 * INativeReference.Self, which throws once the pointer has been zeroed. Disposal runs Dispose,
 * then Dispose2, then the Disposing event, then CloseHandle, which destroys the native object only
 * when autoDestroy is set. String arguments are encoded with the shared UTF8StringMarshaler, and
 * each temporary buffer is freed right after its native call returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace Ixtarex.Engine
{
    public class ColladaFactory : IDisposable,INativeReference
    {
   
        /// <summary>
        /// Holds the native object pointer. Zero means no object was set or it has been destroyed,
        /// and the Self getter turns that into ObjectDisposedException.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
		[SuppressMessage("Discarded value", "IDE0052:Discarded value", Justification = "Used by native code.")]
		private IntPtr self;
		
#region native methods bindings
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ColladaFactory_Construct();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		static extern bool ColladaFactory_GetCreateCustomRootSceneNode(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_SetCreateCustomRootSceneNode(IntPtr self,[MarshalAs(UnmanagedType.U1)] bool value);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int ColladaFactory_GetShaderDefinesCount();
		/// <summary>
		/// The result comes back as an IntPtr so the wrapper decodes it as UTF-8 itself. The
		/// wrapper never frees this native buffer.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ColladaFactory_GetShaderDefine(int i);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_AddShaderDefine(string define);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_AddShaderDefine0(string shader,string define);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_RemoveShaderDefine(string define);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		static extern bool ColladaFactory_FindShaderDefine(string define);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_AddBatchedMesh(string path);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_ClearBatchedColladaDb();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		static extern bool ColladaFactory_GetNeedVertexColor1Stream();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_SetNeedVertexColor1Stream([MarshalAs(UnmanagedType.U1)] bool value);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr ColladaFactory_GetCustomHardwareTransformFeedbackeffect();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void ColladaFactory_SetCustomHardwareTransformFeedbackeffect(string effectFilename);
#endregion native methods bindings

        public ColladaFactory() : base()
        {
            // This calls a virtual method from the constructor, so an override in a subclass runs
            // before that subclass's constructor body.
            ConstructNative();
        }


        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // CloseHandle zeroes self after destroying the object, so any use after disposal,
                // including CreateCustomRootSceneNode, throws here.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Called when the object is disposed.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Initializes the wrapper with existing native object.
        /// </summary>
        /// <param name="_self"></param>
        /// <param name="autoDestroy"></param>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            // With autoDestroy false, CloseHandle later leaves both the pointer and the native
            // object untouched, so Self keeps returning the pointer even after Dispose.
            this.autoDestroy = autoDestroy;
            // If we pass false to autoDestroy, it means that the user will manually destroy the native object.
            if (!autoDestroy)
            {
                // Destructor is not necessary in this case
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Closes the handle, releases native object.
        /// </summary>
        private void CloseHandle()
        {

            // A zero pointer means there is nothing to free, and zeroing self after the destruct
            // stops a second destruct of the same object.
            if (self != IntPtr.Zero && autoDestroy)
            {
                ColladaFactory_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Dispose2(true) releases the native object. Suppressing finalization afterwards keeps the
        /// finalizer's not-disposed warning from printing.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls no-ops, so Disposing fires and the
            // native destruct runs at most once.
            if (!disposed)
            {
                // Subscribers are notified only on explicit disposal and before the native object
                // is released, so they can still reach it through Self.
                if (disposing)
                {
                    if (Disposing != null)
                        Disposing.Invoke();
                }
                CloseHandle();

                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer only writes a warning and does not call Dispose2. A native object whose
        /// wrapper is never disposed is not destroyed here.
        /// </summary>
        ~ColladaFactory()
        {
            Console.WriteLine("WARNING: Object of type ColladaFactory was not disposed");
        }
        private bool autoDestroy = true;

		protected virtual void ConstructNative()
		{
			InitSelf(ColladaFactory_Construct());
		}

		private			bool disposed;

        /// <summary>
        /// Static members pass no instance pointer, so they act on native state not tied to any
        /// ColladaFactory object, and they still work after disposal.
        /// </summary>
        public static int GetShaderDefinesCount()
        {
            return ColladaFactory_GetShaderDefinesCount();
        }

        public static string GetShaderDefine(int i)
        {
            // A zero pointer from native decodes to null.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaFactory_GetShaderDefine(i));
        }

        public static void AddShaderDefine(string define)
        {
            // The string is encoded into a UTF-8 buffer, read back as ANSI into a new string, and
            // that new string is what gets passed. The buffer is freed after the call. A null
            // argument leaves tempPointer zero, so null is passed on, and freeing a zero pointer
            // does nothing.
            IntPtr tempPointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(define);
            define = tempPointer == IntPtr.Zero ? define : Marshal.PtrToStringAnsi(tempPointer); //convert back to use the new string as the real data
            ColladaFactory_AddShaderDefine(define);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tempPointer);
        }

        public static void AddShaderDefine(string shader, string define)
        {
            // Each argument gets its own temporary buffer, and both buffers are freed only after
            // the native call returns.
            IntPtr tempPointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(shader);
            shader = tempPointer == IntPtr.Zero ? shader : Marshal.PtrToStringAnsi(tempPointer); //convert back to use the new string as the real data
            IntPtr tempPointer1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(define);
            define = tempPointer1 == IntPtr.Zero ? define : Marshal.PtrToStringAnsi(tempPointer1); //convert back to use the new string as the real data
            ColladaFactory_AddShaderDefine0(shader, define);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tempPointer);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tempPointer1);
        }

        public static void RemoveShaderDefine(string define)
        {
            IntPtr tempPointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(define);
            define = tempPointer == IntPtr.Zero ? define : Marshal.PtrToStringAnsi(tempPointer); //convert back to use the new string as the real data
            ColladaFactory_RemoveShaderDefine(define);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tempPointer);
        }

        public static bool FindShaderDefine(string define)
        {
            IntPtr tempPointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(define);
            define = tempPointer == IntPtr.Zero ? define : Marshal.PtrToStringAnsi(tempPointer); //convert back to use the new string as the real data
            // The result is stored first so the buffer can be freed before returning.
            bool result = ColladaFactory_FindShaderDefine(define);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tempPointer);
            return result;
        }

        public static void AddBatchedMesh(string path)
        {
            IntPtr tempPointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            path = tempPointer == IntPtr.Zero ? path : Marshal.PtrToStringAnsi(tempPointer); //convert back to use the new string as the real data
            ColladaFactory_AddBatchedMesh(path);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tempPointer);
        }

        public static void ClearBatchedColladaDb()
        {
            ColladaFactory_ClearBatchedColladaDb();
        }

        public static bool GetNeedVertexColor1Stream()
        {
            return ColladaFactory_GetNeedVertexColor1Stream();
        }

        public static void SetNeedVertexColor1Stream([MarshalAs(UnmanagedType.U1)]bool value)
        {
            ColladaFactory_SetNeedVertexColor1Stream(value);
        }

        public static string GetCustomHardwareTransformFeedbackeffect()
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaFactory_GetCustomHardwareTransformFeedbackeffect());
        }

        public static void SetCustomHardwareTransformFeedbackeffect(string effectFilename)
        {
            IntPtr tempPointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(effectFilename);
            effectFilename = tempPointer == IntPtr.Zero ? effectFilename : Marshal.PtrToStringAnsi(tempPointer); //convert back to use the new string as the real data
            ColladaFactory_SetCustomHardwareTransformFeedbackeffect(effectFilename);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tempPointer);
        }

        /// <summary>
        /// Both accessors go through Self, so reading or setting this after disposal throws
        /// ObjectDisposedException. The value lives in the native object, not in a managed field.
        /// </summary>
        public bool CreateCustomRootSceneNode { get => ColladaFactory_GetCreateCustomRootSceneNode(((INativeReference)this).Self); set => ColladaFactory_SetCreateCustomRootSceneNode(((INativeReference)this).Self,value); }
    }
}
