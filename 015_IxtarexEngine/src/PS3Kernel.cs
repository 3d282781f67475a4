/*
 * Wraps a native shader kernel reached through P/Invoke into "nativeengine", exposing its name and
 * its named parameters. GetParameter resolves a name to a native id once and caches the result: a
 * KernelParameter that reads and writes values through the kernel handle, or a shared
 * NullKernelParameter whose members do nothing for names the kernel lacks. The class holds two
 * separate native pointers: Handle, the kernel that parameters talk to, released on dispose when
 * autoRelease is set, and self, set by InitSelf and destroyed by CloseHandle when autoDestroy is
 * set. Value transfer goes through protected static wrappers that pass struct addresses, pinned
 * arrays or marshaled UTF-8 strings to the externs. Disposal releases Handle, raises Disposing,
 * then destroys self, and runs only once.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    public class PS3Kernel : IDisposable, INativeReference
    {
        /// <summary>
        /// Values run consecutively from 0 (Float 0 up to Color32 7); TypeToShaderValueType maps
        /// all three texture types onto the single Sampler value.
        /// </summary>
        public enum EShaderParameterType
        {
            Float = 0,
            Vector2,
            Vector3,
            Vector4,
            Matrix4,
            Sampler,
            Color,
            Color32
        };

        /// <summary>
        /// Created only when autoRelease is true, and released in OnDispose only on an explicit
        /// dispose of an owned wrapper; otherwise it stays null.
        /// </summary>
        private ResourceHandle resourceHandle;
        private bool autoRelease;
        /// <summary>
        /// Name-to-parameter cache built lazily by GetParameter; it stores both found and not-found
        /// lookups and is never cleared, so entries live as long as this wrapper.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, IKernelParameter> parameters;

        /// <summary>
        /// self is a second native pointer, distinct from Handle: only InitSelf sets it,
        /// CloseHandle destroys and zeroes it, and INativeReference.Self hands it out.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        private IntPtr self;
        /// <summary>
        /// Makes Dispose2 do its work at most once, however many times Dispose is called.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Defaults to true, so CloseHandle destroys self on dispose unless InitSelf passed false.
        /// </summary>
        private bool autoDestroy = true;

        // -----------------------------------------------------------------------

        public PS3Kernel(PS3Kernel kernel) : this(kernel.Handle, false)
        {
        }

        /// <summary>
        /// Public entry to the protected constructor; autoRelease decides whether this wrapper owns
        /// the handle and releases it on dispose.
        /// </summary>
        public static PS3Kernel FromHandle(IntPtr handle, bool autoRelease)
        {
            return new PS3Kernel(handle, autoRelease);
        }

        /// <summary>
        /// The handle is stored as given and no AddRef is made. The copy constructor routes through
        /// here with autoRelease false, so a copy shares the same native kernel, never releases it,
        /// and starts with its own empty parameter cache.
        /// </summary>
        protected PS3Kernel(IntPtr glitchMaterial, bool autoRelease)
        {
            this.autoRelease = autoRelease;
            Handle = glitchMaterial;

            // A zero or unowned handle has nothing to release, so the finalizer is suppressed; the
            // warning finalizer can therefore only run for owned, non-zero handles that were never
            // disposed.
            if (Handle == IntPtr.Zero || !autoRelease)
                GC.SuppressFinalize(this);

            // Paired with the Release call in OnDispose, which is reached only when autoRelease is
            // true and disposing is true.
            if (autoRelease)
                resourceHandle = ResourceHandle.Create("PS3Kernel");
        }

        public IKernelParameter GetParameter(string name)
        {
            // The dictionary is sized from the native parameter count; with a zero Handle the
            // count call is skipped and capacity 0 is used.
            if (parameters == null)
            {
                int count = (Handle != IntPtr.Zero) ? PS3Kernel_GetParameterCount_private(Handle) : 0;
                parameters = new System.Collections.Generic.Dictionary<string, IKernelParameter>(count);
            }

            IKernelParameter kernelParameter = null;

            // A cache hit returns at once with no native call, including hits on names already
            // known to be missing.
            if (!parameters.TryGetValue(name, out kernelParameter))
            {
                // The native id comes back as int and is narrowed to short; -1 means the kernel
                // has no such name. Example: looking up "foo" when it is missing yields -1,
                // NullParameter is cached under "foo", and a second lookup returns that same
                // shared instance from the dictionary.
                short id = (short)GetParameterId_private(Handle, name);
                if (id != -1)
                    kernelParameter = new KernelParameter(this, id);
                else
                    kernelParameter = KernelParameter.NullParameter;

                // Negative results are stored too, so a missing name costs only one native lookup
                // per wrapper.
                parameters[name] = kernelParameter;
            }

            return kernelParameter;
        }

        public bool HasParameter(string name)
        {
            // Goes through GetParameter, so the check also fills the cache; it is true only for a
            // KernelParameter, whose IsValid is always true.
            return GetParameter(name).IsValid;
        }

        public System.Collections.Generic.IEnumerable<string> GetParameters()
        {
            // As an iterator, nothing runs until enumeration starts; the count is read once at
            // that point and names for indexes 0 to len-1 come straight from native code, not from
            // the parameter cache.
            int len = PS3Kernel_GetParameterCount_private(Handle);
            for (int i = 0; i < len; ++i)
            {
                yield return GetParameterName_private(Handle, i);
            }

            yield break;
        }

        /// <summary>
        /// Uses exact type equality, so types derived from the listed ones are not matched.
        /// Example: typeof(TextureCube) gives Sampler, while typeof(int) throws even though
        /// KernelParameter can set int values.
        /// </summary>
        private static EShaderParameterType TypeToShaderValueType(System.Type type)
        {
            if (type == typeof(float))
                return EShaderParameterType.Float;
            if (type == typeof(Vector2))
                return EShaderParameterType.Vector2;
            if (type == typeof(Vector3))
                return EShaderParameterType.Vector3;
            if (type == typeof(Vector4))
                return EShaderParameterType.Vector4;
            if (type == typeof(Matrix4))
                return EShaderParameterType.Matrix4;
            if (type == typeof(Color))
                return EShaderParameterType.Color;
            if (type == typeof(Color32))
                return EShaderParameterType.Color32;
            if (type == typeof(Texture2D))
                return EShaderParameterType.Sampler;
            if (type == typeof(Texture3D))
                return EShaderParameterType.Sampler;
            if (type == typeof(TextureCube))
                return EShaderParameterType.Sampler;

            throw new GraphicsException("Parameter type not supported");

        }

        // -----------------------------------------------------------------------

        public string Name
        {
            // Reads and writes the name of the Handle kernel, not self, through the UTF-8 helpers
            // further down.
            get { return GetName_private(Handle); }
            set { SetName_private(Handle, value); }
        }

        // -----------------------------------------------------------------------

        public IntPtr Handle { get; private set; }

        // -----------------------------------------------------------------------

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // Zero both before InitSelf has run and after CloseHandle has destroyed the
                // pointer, so either case raises ObjectDisposedException.
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");

                return self;
            }
        }

        /// <summary>
        /// Raised from Dispose2 only on an explicit dispose, after an owned Handle has already been
        /// released and before self is destroyed.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Sets the native self pointer; passing false for autoDestroy suppresses the finalizer and
        /// stops CloseHandle from destroying self, while passing true does not re-register
        /// finalization.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;

            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // Zeroing self after destruction keeps a second call from destroying it again and
            // makes the Self getter throw from then on.
            if (self != IntPtr.Zero && autoDestroy)
            {
                PS3Kernel_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs the full cleanup path, then suppresses the finalizer because nothing remains for it
        /// to do.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forwards to the explicit interface method so both ways of disposing share one code path.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        private void OnDispose(bool disposing)
        {
            // Only owned handles are released. Handle is zeroed afterwards so Name and new lookups
            // no longer see the old pointer, but KernelParameter instances keep the copy they
            // captured when they were created.
            if (autoRelease && Handle != IntPtr.Zero)
            {
                Release(Handle);
                Handle = IntPtr.Zero;
            }

            // Non-short-circuit & on two bools gives the same result as &&; resourceHandle exists
            // only when autoRelease is true, and this release is skipped when disposing is false.
            if (autoRelease & disposing)
                resourceHandle.Release();
        }

        protected virtual void Dispose2(bool disposing)
        {
            // Guards the whole sequence, so repeated Dispose calls do nothing after the first.
            if (!disposed)
            {
                OnDispose(disposing);

                if (disposing)
                {
                    // Copying the delegate to a local before the null check means the invoked list
                    // cannot change between the check and the call.
                    Action handler = Disposing;
                    if (handler != null)
                        handler();
                }

                // Runs after the Disposing handlers, so they can still read Self before the native
                // object is destroyed.
                CloseHandle();
                disposed = true;
            }
        }

        ~PS3Kernel()
        {
            // Only writes a warning; no native release happens here. It runs only for objects
            // whose finalization was not suppressed by the constructor, InitSelf or Dispose.
            Console.WriteLine("WARNING: Object of type PS3Kernel was not disposed");
        }

        // -----------------------------------------------------------------------

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_Destruct(IntPtr self);

        /// <summary>
        /// Returns a native UTF-8 string pointer, which GetName_private turns into a managed
        /// string.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PS3Kernel_GetName_private(IntPtr kernel);

        /// <summary>
        /// Receives a string under the default P/Invoke string marshaling; SetName_private prepares
        /// the value passed here.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetName_private(IntPtr material, string name);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueInt_private(IntPtr kernel, int id, int value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueFloat_private(IntPtr kernel, int id, float value);

        /// <summary>
        /// Vector2, Vector3, Matrix4, Color and Color32 setters take a pointer to the struct, which
        /// the unsafe wrappers supply as the address of their by-value parameter.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueVector2_private(IntPtr kernel, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueVector3_private(IntPtr kernel, int id, IntPtr value);

        /// <summary>
        /// Unlike the other struct setters, Vector4 is passed by value rather than through a
        /// pointer.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueVector4_private(IntPtr kernel, int id, Vector4 value);

        /// <summary>
        /// Receives the address of a Matrix4 struct; the _private0 variant below instead receives
        /// the pinned array built by Matrix4.ToArray. Both are reached through overloads named
        /// SetValueMatrix4_private.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueMatrix4_private(IntPtr kernel, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueColor_private(IntPtr kernel, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueColor32_private(IntPtr kernel, int id, IntPtr value);

        /// <summary>
        /// Takes a pointer to the first float and an element count.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueFloatArray_private(IntPtr kernel, int id, IntPtr value, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueMatrix4_private0(IntPtr kernel, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueMatrix4Array_private(IntPtr kernel, int id, IntPtr value, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetValueInt_private(IntPtr kernel, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3Kernel_GetValueFloat_private(IntPtr kernel, int id);

        /// <summary>
        /// The caller allocates the struct and passes its address; the native side writes the value
        /// through it.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_GetValueVector2_private(IntPtr kernel, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_GetValueVector3_private(IntPtr kernel, int id, IntPtr ret);

        /// <summary>
        /// Vector4 is returned by value, matching the by-value Vector4 setter.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Vector4 PS3Kernel_GetValueVector4_private(IntPtr kernel, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_GetValueMatrix4_private(IntPtr kernel, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_GetValueColor_private(IntPtr kernel, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_GetValueColor32_private(IntPtr kernel, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_SetValueSampler_private(IntPtr kernel, int id, IntPtr sampler);

        /// <summary>
        /// A zero result is treated by GetSampler as no sampler bound.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PS3Kernel_GetValueSampler_private(IntPtr kernel, int id);

        /// <summary>
        /// The element count that KernelParameter uses to size its buffers before bulk reads.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetSizeArray_private(IntPtr kernel, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetValueIntArrayIndex_private(IntPtr kernel, int id, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PS3Kernel_GetValueFloatArrayIndex_private(IntPtr kernel, int id, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_GetValueVector2ArrayIndex_private(IntPtr kernel, int id, int index, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_GetValueVector3ArrayIndex_private(IntPtr kernel, int id, int index, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Vector4 PS3Kernel_GetValueVector4ArrayIndex_private(IntPtr kernel, int id, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_GetValueMatrix4ArrayIndex_private(IntPtr kernel, int id, int index, IntPtr ret);

        /// <summary>
        /// Bulk array getters receive only a buffer pointer and no length, so the caller must first
        /// allocate GetSizeArray elements; the int result is passed back by the wrappers.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetValueIntArray_private(IntPtr kernel, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetValueFloatArray_private(IntPtr kernel, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetValueVector2Array_private(IntPtr kernel, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetValueVector3Array_private(IntPtr kernel, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetValueVector4Array_private(IntPtr kernel, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PS3Kernel_GetValueMatrix4Array_private(IntPtr kernel, int id, IntPtr array);

        /// <summary>
        /// Native reference counting; Release below is what OnDispose calls for owned handles.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_AddRef(IntPtr kernel);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PS3Kernel_Release(IntPtr kernel);

        /// <summary>
        /// Returns the native value-type enum, which KernelParameter converts to a managed Type
        /// through GlitchTypeToType.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.video.E_SHADER_PARAMETER_VALUE_TYPE PS3Kernel_GetValueType_private(IntPtr kernel, int id);

        // -----------------------------------------------------------------------

        class NullKernelParameter : IKernelParameter, IMaterialParameter
        {
            #region IKernelParameter Members

            /// <summary>
            /// NullKernelParameter is the null object handed out for names the kernel lacks:
            /// IsValid is false, every setter does nothing, and getters return default structs or
            /// null, so callers need not check validity before use.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return false;
                }
            }

            public bool IsGlobal
            {
                get
                {
                    return false;
                }
            }

            public void SetValue(int value) { }
            public void SetValue(float value) { }
            public void SetValue(Vector2 value) { }
            public void SetValue(Vector3 value) { }
            public void SetValue(Vector4 value) { }
            public void SetValue(Matrix4 value) { }
            public void SetValue(Color value) { }
            public void SetValue(Color32 value) { }
            public void SetValue(PS3Sampler value) { }
            public void SetValue(Texture value) { }
            public void SetValue(int[] value) { }
            public void SetValue(float[] value) { }
            public void SetValue(Vector2[] value) { }
            public void SetValue(Vector3[] value) { }
            public void SetValue(Vector4[] value) { }
            public void SetValue(Matrix4[] value) { }
            public void SetValueTexture(IntPtr value) { }
            public void SetValueFloatAtIndex(float value, int index) { }
            public void SetValueMatrix4AtIndex(Matrix4 value, int index) { }
            
            /// <summary>
            /// Scalar and struct getters return zero or default-constructed values.
            /// </summary>
            public int GetInt() { return 0; }
            public float GetFloat() { return 0.0f; }
            public Vector2 GetVector2() { return new Vector2(); }
            public Vector3 GetVector3() { return new Vector3(); }
            public Vector4 GetVector4() { return new Vector4(); }
            public Matrix4 GetMatrix4() { return new Matrix4(); }
            public Color GetColor() { return new Color(); }
            public Color32 GetColor32() { return new Color32(); }
            public Texture GetTexture() { return null; }
            public PS3Sampler GetSampler() { return null; }
            
            /// <summary>
            /// Returns null, whereas KernelParameter maps the native value type.
            /// </summary>
            public Type GetValueType() { return null; }

            public string GetMetadata(string key)
            {
                // Returns null here while KernelParameter returns an empty string, so callers can
                // see either.
                return null;
            }

            public int GetArraySize()
            {
                // Reports size 0, yet the array getters below return null rather than the empty
                // arrays KernelParameter returns for size 0.
                return 0;
            }

            public int[] GetIntArray()
            {
                return null;
            }

            public float[] GetFloatArray()
            {
                return null;
            }

            public Vector2[] GetVector2Array()
            {
                return null;
            }

            public Vector3[] GetVector3Array()
            {
                return null;
            }

            public Vector4[] GetVector4Array()
            {
                return null;
            }

            public Matrix4[] GetMatrix4Array()
            {
                return null;
            }

            public float GetValueFloatArrayIndex(int index)
            {
                return 0.0f;
            }

            public int GetValueIntArrayIndex(int index)
            {
                return 0;
            }

            public Vector2 GetValueVector2ArrayIndex(int index)
            {
                return new Vector2();
            }

            public Vector3 GetValueVector3ArrayIndex(int index)
            {
                return new Vector3();
            }

            public Vector4 GetValueVector4ArrayIndex(int index)
            {
                return new Vector4();
            }

            public Matrix4 GetValueMatrix4ArrayIndex(int index)
            {
                return new Matrix4();
            }
            #endregion
        }

        // -----------------------------------------------------------------------

        class KernelParameter : IKernelParameter, IMaterialParameter
        {
            /// <summary>
            /// KernelParameter binds a native parameter id to a kernel handle; each call goes
            /// straight to native code with that pair, and only the sampler wrapper is cached.
            /// </summary>
            int id;
            PS3Kernel kernel;
            /// <summary>
            /// Captured once at construction; later changes to kernel.Handle, such as zeroing on
            /// dispose, are not seen here.
            /// </summary>
            IntPtr kernelHandle;
            /// <summary>
            /// Holds the PS3Sampler wrapper after the first GetSampler call that finds a non-zero
            /// handle.
            /// </summary>
            object CachedValue;

            /// <summary>
            /// The id comes from GetParameter as a short and is never -1, since missing names get
            /// NullParameter instead.
            /// </summary>
            public KernelParameter(PS3Kernel kernel, int id)
            {
                this.kernel = kernel;
                this.kernelHandle = kernel.Handle;
                this.id = id;
            }

            #region IMaterialParameter

            public bool IsValid
            {
                get
                {
                    // Always true, because instances are only created for ids the kernel reported.
                    return true;
                }
            }

            public bool IsGlobal
            {
                get
                {
                    return false;
                }
            }

            public void SetValue(int value)
            {
                // Setters call the protected static wrappers of the outer class with the captured
                // handle and id.
                PS3Kernel.SetValueInt_private(kernelHandle, id, value);
            }

            public void SetValue(float value)
            {
                PS3Kernel.SetValueFloat_private(kernelHandle, id, value);
            }

            public void SetValue(Vector2 value)
            {
                // The wrapper passes the address of its own copy of value to native code.
                PS3Kernel.SetValueVector2_private(kernelHandle, id, value);
            }

            public void SetValue(Vector3 value)
            {
                PS3Kernel.SetValueVector3_private(kernelHandle, id, value);
            }

            public void SetValue(Vector4 value)
            {
                PS3Kernel.SetValueVector4_private(kernelHandle, id, value);
            }

            public void SetValue(Color value)
            {
                PS3Kernel.SetValueColor_private(kernelHandle, id, value);
            }

            public void SetValue(Color32 value)
            {
                PS3Kernel.SetValueColor32_private(kernelHandle, id, value);
            }

            public void SetValue(Texture value)
            {
            }

            /// <summary>
            /// Only float[] and Matrix4[] arrays can be written; the int, Vector2, Vector3 and
            /// Vector4 array setters throw NotSupportedException.
            /// </summary>
            public void SetValue(int[] value)
            {
                throw new NotSupportedException();
            }

            public void SetValue(float[] value)
            {
                // Pinning stops the garbage collector from moving the array while native code
                // reads it; the pin is freed right after the call.
                GCHandle pinnedArray = GCHandle.Alloc(value, GCHandleType.Pinned);
                IntPtr valueArray = pinnedArray.AddrOfPinnedObject();
                // The count passed is value.Length elements, not bytes.
                PS3Kernel.SetValueFloatArray_private(kernelHandle, id, valueArray, value.Length);
                pinnedArray.Free();
            }

            public void SetValue(Vector2[] value)
            {
                throw new NotSupportedException();
            }

            public void SetValue(Vector3[] value)
            {
                throw new NotSupportedException();
            }

            public void SetValue(Vector4[] value)
            {
                throw new NotSupportedException();
            }

            public void SetValue(Matrix4 value)
            {
                // The matrix is copied into an array by ToArray, pinned, and sent through the
                // IntPtr overload to the _private0 extern, unlike the struct-address path that
                // takes a Matrix4 directly.
                GCHandle pinnedArray = GCHandle.Alloc(value.ToArray(), GCHandleType.Pinned);
                IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                PS3Kernel.SetValueMatrix4_private(kernelHandle, id, pointer);
                pinnedArray.Free();
            }

            public void SetValue(Matrix4[] value)
            {
                // Pins the whole Matrix4[] and passes the first element's address together with
                // the element count.
                GCHandle pinnedArray = GCHandle.Alloc(value, GCHandleType.Pinned);
                IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                PS3Kernel.SetValueMatrix4Array_private(kernelHandle, id, pointer, value.Length);
                pinnedArray.Free();
            }

            public void SetValueTexture(IntPtr value)
            {
            }

            public void SetValueFloatAtIndex(float value, int index)
            {
                // Read-modify-write of the whole array. Example: native size 4 and index 2 reads 4
                // floats, replaces element 2 and writes all 4 back; an index outside 0 to 3 throws
                // IndexOutOfRangeException before anything is written, and size 0 makes every
                // index throw.
                float[] array = GetFloatArray();
                array[index] = value;
                SetValue(array);
            }

            public void SetValueMatrix4AtIndex(Matrix4 value, int index)
            {
                // Same pattern for matrices, writing back through the pinned Matrix4[] setter.
                Matrix4[] array = GetMatrix4Array();
                array[index] = value;
                SetValue(array);
            }

            public int GetInt()
            {
                // Calls the extern directly instead of the wrapper; both take the same handle and
                // id.
                return PS3Kernel_GetValueInt_private(kernelHandle, id);
            }

            public float GetFloat()
            {
                return PS3Kernel_GetValueFloat_private(kernelHandle, id);
            }

            public Vector2 GetVector2()
            {
                // The wrapper creates a zeroed struct, lets native code fill it through its
                // address, and returns a copy.
                return PS3Kernel.GetValueVector2_private(kernelHandle, id);   
            }

            public Vector3 GetVector3()
            {
                return PS3Kernel.GetValueVector3_private(kernelHandle, id);
            }

            public Vector4 GetVector4()
            {
                return PS3Kernel_GetValueVector4_private(kernelHandle, id);
            }

            public Matrix4 GetMatrix4()
            {
                return PS3Kernel.GetValueMatrix4_private(kernelHandle, id);
            }

            public Color GetColor()
            {
                return PS3Kernel.GetValueColor_private(kernelHandle, id);
            }

            public Color32 GetColor32()
            {
                return PS3Kernel.GetValueColor32_private(kernelHandle, id);
            }

            public PS3Sampler GetSampler()
            {
                // The cache is filled only when the native handle is non-zero, so an unbound
                // sampler is queried again on each call; once filled it is returned without asking
                // native code again.
                if (CachedValue == null)
                {
                    IntPtr handle = PS3Kernel_GetValueSampler_private(kernelHandle, id);       
                    // The wrapper is created with autoRelease false, so disposing it does not
                    // release the native sampler.
                    CachedValue = (handle != IntPtr.Zero) ? PS3Sampler.FromHandle(handle, false) : null;
                }

                return (PS3Sampler)CachedValue;
            }

            public Texture GetTexture()
            {
                return null;
            }

            public int GetArraySize()
            {
                // Element count of the native array parameter, used to size every bulk read below.
                return PS3Kernel_GetSizeArray_private(kernelHandle, id);
            }

            public float[] GetFloatArray()
            {
                // The buffer is sized from the native count before native code writes into it.
                float[] array = new float[GetArraySize()];
                // Needed because taking &array[0] of an empty array throws
                // IndexOutOfRangeException.
                if (array.Length == 0)
                    return array;

                unsafe
                {
                    // fixed pins the array only while native code writes into it; returning inside
                    // the block ends the pin. Native code may write only the GetArraySize element
                    // count it reported.
                    fixed (float * p = &array[0])
                    {
                        IntPtr pointer = new IntPtr(p);
                        PS3Kernel_GetValueFloatArray_private(kernelHandle, id, pointer);
                        return array;
                    }
                }
            }

            public int[] GetIntArray()
            {
                // Same size, empty check and pin pattern as GetFloatArray, for int elements.
                int[] array = new int[GetArraySize()];
                if (array.Length == 0)
                    return array;

                unsafe
                {
                    fixed (int* p = &array[0])
                    {
                        IntPtr pointer = new IntPtr(p);
                        PS3Kernel_GetValueIntArray_private(kernelHandle, id, pointer);
                        return array;
                    }
                }
            }

            public Vector2[] GetVector2Array()
            {
                // Same pattern; the buffer holds one Vector2 per reported element.
                Vector2[] array = new Vector2[GetArraySize()];
                if (array.Length == 0)
                    return array;

                unsafe
                {
                    fixed (Vector2* p = &array[0])
                    {
                        IntPtr pointer = new IntPtr(p);
                        PS3Kernel_GetValueVector2Array_private(kernelHandle, id, pointer);
                        return array;
                    }
                }
            }

            public Vector3[] GetVector3Array()
            {
                // Same pattern; example: native size 3 gives a buffer of 3 Vector3 values filled
                // in one call.
                Vector3[] array = new Vector3[GetArraySize()];
                if (array.Length == 0)
                    return array;

                unsafe
                {
                    fixed (Vector3* p = &array[0])
                    {
                        IntPtr pointer = new IntPtr(p);
                        PS3Kernel_GetValueVector3Array_private(kernelHandle, id, pointer);
                        return array;
                    }
                }
            }

            public Vector4[] GetVector4Array()
            {
                // Same pattern for Vector4 elements.
                Vector4[] array = new Vector4[GetArraySize()];
                if (array.Length == 0)
                    return array;

                unsafe
                {
                    fixed (Vector4* p = &array[0])
                    {
                        IntPtr pointer = new IntPtr(p);
                        PS3Kernel_GetValueVector4Array_private(kernelHandle, id, pointer);
                        return array;
                    }
                }
            }

            public Matrix4[] GetMatrix4Array()
            {
                // Same pattern; example: size 2 gives 2 Matrix4 values written through one
                // pointer.
                Matrix4[] array = new Matrix4[GetArraySize()];
                if (array.Length == 0)
                    return array;

                unsafe
                {
                    fixed (Matrix4* p = &array[0])
                    {
                        IntPtr pointer = new IntPtr(p);
                        PS3Kernel_GetValueMatrix4Array_private(kernelHandle, id, pointer);
                        return array;
                    }
                }
            }

            public float GetValueFloatArrayIndex(int index)
            {
                // Single-element reads go straight to native code without fetching the whole
                // array.
                return PS3Kernel_GetValueFloatArrayIndex_private(kernelHandle, id, index);
            }

            public int GetValueIntArrayIndex(int index)
            {
                return PS3Kernel_GetValueIntArrayIndex_private(kernelHandle, id, index);
            }

            public Vector2 GetValueVector2ArrayIndex(int index)
            {
                return PS3Kernel.GetValueVector2ArrayIndex_private(kernelHandle, id, index);
            }

            public Vector3 GetValueVector3ArrayIndex(int index)
            {
                return PS3Kernel.GetValueVector3ArrayIndex_private(kernelHandle, id, index);
            }

            public Vector4 GetValueVector4ArrayIndex(int index)
            {
                return PS3Kernel_GetValueVector4ArrayIndex_private(kernelHandle, id, index);
            }

            public Matrix4 GetValueMatrix4ArrayIndex(int index)
            {
                return PS3Kernel.GetValueMatrix4ArrayIndex_private(kernelHandle, id, index);
            }
       
            #endregion

            public Type GetValueType()
            {
                // Asks native code for the parameter's value type and converts it to a managed
                // Type.
                return GlitchTypeToType(PS3Kernel.GetValueType_private(kernelHandle, id));
            }

            private static Type GlitchTypeToType(glitch.video.E_SHADER_PARAMETER_VALUE_TYPE glitchType)
            {
                // ESPVT_COLOR maps to Color32 and ESPVT_COLOR_FLOAT to Color; all three sampler
                // kinds map to PS3Sampler.
                switch (glitchType)
                {
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_COLOR:
                        return typeof(Color32);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_INT:
                        return typeof(int);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_FLOAT:
                        return typeof(float);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_FLOAT_VECTOR_3:
                        return typeof(Vector3);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_FLOAT_VECTOR_4:
                        return typeof(Vector4);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_FLOAT_VECTOR_2:
                        return typeof(Vector2);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_FLOAT_MATRIX_4X4:
                        return typeof(Matrix4);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_TEXTURE_SAMPLER_2D:
                        return typeof(PS3Sampler);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_TEXTURE_SAMPLER_3D:
                        return typeof(PS3Sampler);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_TEXTURE_SAMPLER_CUBE:
                        return typeof(PS3Sampler);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_COLOR_FLOAT:
                        return typeof(Color);
                }

                // Any native type not listed above yields null.
                return null;
            }

            public string GetMetadata(string key)
            {
                // Always an empty string for real parameters, whatever the key.
                return "";
            }

            /// <summary>
            /// One shared NullKernelParameter instance is stored in the dictionaries for every
            /// missing name across all kernels.
            /// </summary>
            private static readonly NullKernelParameter nullParameter = new NullKernelParameter();

            public static NullKernelParameter NullParameter
            {
                get { return nullParameter; }
            }
        }

        // -----------------------------------------------------------------------

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int PS3Kernel_GetParameterCount_private(IntPtr kernel);

        /// <summary>
        /// Returns a native UTF-8 string pointer that GetParameterName_private converts.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PS3Kernel_GetParameterName_private(IntPtr kernel, int id);

        /// <summary>
        /// Receives a string under the default P/Invoke marshaling; GetParameterId_private prepares
        /// the value passed here.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int PS3Kernel_GetParameterId_private(IntPtr kernel, string name);

        // -----------------------------------------------------------------------

        protected static string GetName_private(IntPtr kernel)
        {
            // Turns the native UTF-8 pointer into a managed string through the UTF-8 marshaler.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PS3Kernel_GetName_private(kernel));
        }

        protected static void SetName_private(IntPtr material, string name)
        {
            // The name is marshaled to a native UTF-8 buffer and read back with PtrToStringAnsi,
            // and that string replaces name for the native call; if the marshaler returns a zero
            // pointer, the original name is passed.
            IntPtr nativePointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = (nativePointer == IntPtr.Zero) ?
                name :
                Marshal.PtrToStringAnsi(nativePointer);

            PS3Kernel_SetName_private(material, name);
            // The native buffer is freed only after the call, once the string built from it has
            // been passed on.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativePointer);
        }

        protected static void SetValueInt_private(IntPtr kernel, int id, int value)
        {
            PS3Kernel_SetValueInt_private(kernel, id, value);
        }

        protected static void SetValueFloat_private(IntPtr kernel, int id, float value)
        {
            PS3Kernel_SetValueFloat_private(kernel, id, value);
        }

        protected static unsafe void SetValueVector2_private(IntPtr kernel, int id, Vector2 value)
        {
            // value is a by-value parameter held on the stack, so its address stays fixed without
            // pinning; the pointer is valid only during this call.
            IntPtr v = (System.IntPtr)(void*)&value;
            PS3Kernel_SetValueVector2_private(kernel, id, v);
        }

        protected static unsafe void SetValueVector3_private(IntPtr kernel, int id, Vector3 value)
        {
            IntPtr v = (System.IntPtr)(void*)&value;
            PS3Kernel_SetValueVector3_private(kernel, id, v);
        }

        protected static void SetValueVector4_private(IntPtr kernel, int id, Vector4 value)
        {
            PS3Kernel_SetValueVector4_private(kernel, id, value);
        }

        protected static unsafe void SetValueMatrix4_private(IntPtr kernel, int id, Matrix4 value)
        {
            IntPtr v = (System.IntPtr)(void*)&value;
            // Calls the struct-pointer extern, not _private0, which is used by the IntPtr overload
            // below.
            PS3Kernel_SetValueMatrix4_private(kernel, id, v);
        }

        protected static unsafe void SetValueColor_private(IntPtr kernel, int id, Color value)
        {
            IntPtr v = (System.IntPtr)(void*)&value;
            PS3Kernel_SetValueColor_private(kernel, id, v);
        }

        protected static unsafe void SetValueColor32_private(IntPtr kernel, int id, Color32 value)
        {
            IntPtr v = (System.IntPtr)(void*)&value;
            PS3Kernel_SetValueColor32_private(kernel, id, v);
        }

        protected static void SetValueFloatArray_private(IntPtr kernel, int id, IntPtr value, int count)
        {
            PS3Kernel_SetValueFloatArray_private(kernel, id, value, count);
        }

        protected static void SetValueMatrix4_private(IntPtr kernel, int id, IntPtr value)
        {
            // Reached from KernelParameter.SetValue(Matrix4) with a pointer to the pinned ToArray
            // copy.
            PS3Kernel_SetValueMatrix4_private0(kernel, id, value);
        }

        protected static void SetValueMatrix4Array_private(IntPtr kernel, int id, IntPtr value, int count)
        {
            PS3Kernel_SetValueMatrix4Array_private(kernel, id, value, count);
        }

        protected static int GetValueInt_private(IntPtr kernel, int id)
        {
            return PS3Kernel_GetValueInt_private(kernel, id);
        }

        protected static float GetValueFloat_private(IntPtr kernel, int id)
        {
            return PS3Kernel_GetValueFloat_private(kernel, id);
        }

        protected static unsafe Vector2 GetValueVector2_private(IntPtr kernel, int id)
        {
            // Zero-initialised, filled by native code through its address, and returned as a copy.
            Vector2 a = new Vector2();
            IntPtr ret = (System.IntPtr)(void*)&a;
            PS3Kernel_GetValueVector2_private(kernel, id, ret);
            return a;
        }

        protected static unsafe Vector3 GetValueVector3_private(IntPtr kernel, int id)
        {
            Vector3 a = new Vector3();
            IntPtr ret = (System.IntPtr)(void*)&a;
            PS3Kernel_GetValueVector3_private(kernel, id, ret);
            return a;
        }

        protected static Vector4 GetValueVector4_private(IntPtr kernel, int id)
        {
            return PS3Kernel_GetValueVector4_private(kernel, id);
        }

        protected static unsafe Matrix4 GetValueMatrix4_private(IntPtr kernel, int id)
        {
            Matrix4 a = new Matrix4();
            IntPtr ret = (System.IntPtr)(void*)&a;

            PS3Kernel_GetValueMatrix4_private(kernel, id, ret);
            return a; ;
        }

        protected static unsafe Color GetValueColor_private(IntPtr kernel, int id)
        {
            Color a = new Color();
            IntPtr ret = (System.IntPtr)(void*)&a;
            PS3Kernel_GetValueColor_private(kernel, id, ret);
            return a;
        }

        protected static unsafe Color32 GetValueColor32_private(IntPtr kernel, int id)
        {
            Color32 a = new Color32();
            IntPtr ret = (System.IntPtr)(void*)&a;
            PS3Kernel_GetValueColor32_private(kernel, id, ret);
            return a;
        }

        protected static void SetValueSampler_private(IntPtr kernel, int id, IntPtr sampler)
        {
            PS3Kernel_SetValueSampler_private(kernel, id, sampler);
        }

        protected static IntPtr GetValueSampler_private(IntPtr kernel, int id)
        {
            return PS3Kernel_GetValueSampler_private(kernel, id);
        }

        protected static int GetSizeArray_private(IntPtr kernel, int id)
        {
            return PS3Kernel_GetSizeArray_private(kernel, id);
        }

        protected static int GetValueIntArrayIndex_private(IntPtr kernel, int id, int index)
        {
            return PS3Kernel_GetValueIntArrayIndex_private(kernel, id, index);
        }

        protected static float GetValueFloatArrayIndex_private(IntPtr kernel, int id, int index)
        {
            return PS3Kernel_GetValueFloatArrayIndex_private(kernel, id, index);
        }

        protected static unsafe Vector2 GetValueVector2ArrayIndex_private(IntPtr kernel, int id, int index)
        {
            Vector2 v = new Vector2();
            IntPtr ret = (System.IntPtr)(void*)&v;
            PS3Kernel_GetValueVector2ArrayIndex_private(kernel, id, index, ret);
            return v;
        }

        protected static unsafe Vector3 GetValueVector3ArrayIndex_private(IntPtr kernel, int id, int index)
        {
            Vector3 v = new Vector3();
            IntPtr ret = (System.IntPtr)(void*)&v;
            PS3Kernel_GetValueVector3ArrayIndex_private(kernel, id, index, ret);
            return v;
        }

        protected static Vector4 GetValueVector4ArrayIndex_private(IntPtr kernel, int id, int index)
        {
            return PS3Kernel_GetValueVector4ArrayIndex_private(kernel, id, index);
        }

        protected static unsafe Matrix4 GetValueMatrix4ArrayIndex_private(IntPtr kernel, int id, int index)
        {
            Matrix4 v = new Matrix4();
            IntPtr ret = (System.IntPtr)(void*)&v;
            PS3Kernel_GetValueMatrix4ArrayIndex_private(kernel, id, index, ret);
            return v;
        }

        protected static int GetValueIntArray_private(IntPtr kernel, int id, IntPtr array)
        {
            return PS3Kernel_GetValueIntArray_private(kernel, id, array);
        }

        protected static int GetValueFloatArray_private(IntPtr kernel, int id, IntPtr array)
        {
            return PS3Kernel_GetValueFloatArray_private(kernel, id, array);
        }

        protected static int GetValueVector2Array_private(IntPtr kernel, int id, IntPtr array)
        {
            return PS3Kernel_GetValueVector2Array_private(kernel, id, array);
        }

        protected static int GetValueVector3Array_private(IntPtr kernel, int id, IntPtr array)
        {
            return PS3Kernel_GetValueVector3Array_private(kernel, id, array);
        }

        protected static int GetValueVector4Array_private(IntPtr kernel, int id, IntPtr array)
        {
            return PS3Kernel_GetValueVector4Array_private(kernel, id, array);
        }

        protected static int GetValueMatrix4Array_private(IntPtr kernel, int id, IntPtr array)
        {
            return PS3Kernel_GetValueMatrix4Array_private(kernel, id, array);
        }

        /// <summary>
        /// Public static reference-count helpers on a raw kernel handle; OnDispose calls Release
        /// for owned handles.
        /// </summary>
        public static void AddRef(IntPtr kernel)
        {
            PS3Kernel_AddRef(kernel);
        }

        public static void Release(IntPtr kernel)
        {
            PS3Kernel_Release(kernel);
        }

        protected static glitch.video.E_SHADER_PARAMETER_VALUE_TYPE GetValueType_private(IntPtr kernel, int id)
        {
            return PS3Kernel_GetValueType_private(kernel, id);
        }

        protected static int GetParameterCount_private(IntPtr kernel)
        {
            return PS3Kernel_GetParameterCount_private(kernel);
        }

        protected static string GetParameterName_private(IntPtr kernel, int id)
        {
            // Returns the name of the parameter at index id, as enumerated by GetParameters.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PS3Kernel_GetParameterName_private(kernel, id));
        }

        protected static int GetParameterId_private(IntPtr kernel, string name)
        {
            // Same UTF-8 round trip as SetName_private before the name is passed to the native
            // lookup.
            IntPtr nativePointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = (nativePointer == IntPtr.Zero) ?
                name :
                Marshal.PtrToStringAnsi(nativePointer);

            // GetParameter treats a result of -1 as no parameter with this name.
            int ret = PS3Kernel_GetParameterId_private(kernel, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativePointer);

            return ret;
        }
    }
}
