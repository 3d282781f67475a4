/*
 * Wraps a native particle-system component and exposes its materials and its kernels' parameters
 * to the property system. The constructor reads every native kernel into a table keyed by name,
 * and property names of the form kernel.parameter are resolved through that table. A value set as
 * a property is kept in a managed dictionary and also written to its kernel at once; if the native
 * object is not created yet, the whole dictionary is written again in OnCreate. Colour parameters
 * are exchanged as Color in sRGB gamma but held in the kernel as linear vectors, and image
 * samplers are exchanged as path strings. Materials are read lazily into a cached list that
 * OverrideMaterial keeps in step with the native slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Ixtarex.Engine;

namespace Ixtarex.Engine
{
    [RequiredSystem(typeof(LightManagerComponent))]
    [Component("Graphics/Particles/ParticleSystem3", true)]
    [KeepInHeadlessMode(false)]
    [Ixtarex.Aspects.FastAccess()]
    public class ParticleSystem3Component :
        SceneNodeComponent,
        IMaterialProvider,
        Ixtarex.Util.IPropertyProvider,
        IBounded
    {
        #region ImplPublicField

        // Tempory fields
        private List<Material> materials = null;

        #endregion ImplPublicField

        #region ImplPrivateField
        /// <summary>
        /// Set when a property is written before the native object exists, so that OnCreate writes
        /// every stored value again; OnCreate clears it after doing so.
        /// </summary>
        private bool applyParametersOnCreate;
        #endregion ImplPrivateField

        #region ImplConstructor
        /// <summary>
        /// Initializes a new instance of ParticleSystem3Component.
        /// </summary>
        /// <param name="sceneNode">
        /// Handle to the native object.
        /// </param>
        public ParticleSystem3Component(IntPtr sceneNode) : base (sceneNode)
        {
            // Fills the kernel table once, by index, from the native side. If two kernels share a
            // name, the later index replaces the earlier entry, so only one of them can be reached
            // by name.
            var count = GetKernelCount_private();
            for (int i = 0; i < count; ++i)
            {
                var kernelHandle = GetKernel_private(i);
                var kernel = PS3Kernel.FromHandle(kernelHandle, false);
                kernels[kernel.Name] = kernel;
            }
        }
        #endregion

        #region ImplPrivateConstructor
        #endregion ImplPrivateConstructor

        #region ImplPrivateMethods
        /// <summary>
        /// Yields the kernels in the table's enumeration order. Through GetPropertyNames, this
        /// order decides the order in which property names are listed.
        /// </summary>
        private IEnumerable<PS3Kernel> GetKernels()
        {
            foreach (var kernel in kernels)
            {
                yield return kernel.Value;
            }
        }
        #endregion

        #region IMaterialProvider
        /// <summary>
        /// Wraps each native material slot, from index 0 up to the native count, in a managed
        /// Material. It is lazy and reads nothing until it is enumerated.
        /// </summary>
        private IEnumerable<Material> GetMaterials()
        {
            var count = GetMaterialCount_private();
            for (int i = 0; i < count; ++i)
            {
                var handle = GetMaterial_private(i);
                yield return Material.FromHandle(handle, false);
            }
        }

        public IEnumerable<Material> Materials
        {
            get
            {
                // The first access snapshots the native materials into a list. Later calls return
                // that same list, which changes only through OverrideMaterial.
                if (materials == null)
                {
                    materials = GetMaterials().ToList();
                }
                return materials;
            }
        }

        public event EventHandler OnMaterialsChanged;

        /// <summary>
        /// Replaces only the first material whose name matches ordinally, or the first material of
        /// all when name is null or empty. If nothing matches, nothing is written and no event is
        /// raised.
        /// </summary>
        public void OverrideMaterial(string name, Material material, bool keepOriginalParameters)
        {
            // Counts the position in the cached list, and this must equal the native slot index
            // passed to SetMaterial_private.
            int i = 0;

            foreach (var original in Materials)
            {
                if (String.IsNullOrEmpty(name) || String.CompareOrdinal(original.Name, name) == 0)
                {
                    // Copies the original's parameters into the incoming material before it is
                    // bound, so the replacement keeps the look of the slot it takes over.
                    if (keepOriginalParameters)
                    {
                        material.CopyFrom(original);
                    }

                    SetMaterial_private(i, material.Handle);
                    // Puts a fresh wrapper of the new handle into the cached list, so Materials
                    // reports the material that is now bound in that slot.
                    if (materials != null)
                        materials[i] = Material.FromHandle(material.Handle, false);

                    OnMaterialsChanged?.Invoke(this, EventArgs.Empty);
                    // Returns at once, so the loop never moves on after the list it walks has been
                    // changed.
                    return;
                }
                ++i;
            }
        }
        #endregion


        #region IPropertyProvider
        /// <summary>
        /// Kernel table keyed by kernel name, filled only in the constructor and read by every name
        /// lookup.
        /// </summary>
        Dictionary<string, PS3Kernel> kernels = new Dictionary<string, PS3Kernel>();
        /// <summary>
        /// Values set through SetPropertyValue, keyed by the full kernel.parameter name. Reads are
        /// served from here first, and this is what gets written again on create.
        /// </summary>
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// Splits at the first dot only. For example, "Emitter.rate.x" gives kernel "Emitter" and
        /// parameter "rate.x". The result is null when there is no dot or no such kernel; otherwise
        /// Item2 is whatever the kernel returns for that parameter name, which is why callers check
        /// it with ?. before use.
        /// </summary>
        private Tuple<PS3Kernel, IKernelParameter> GetParameterFromName(string name)
        {
            var splitPos = name.IndexOf('.');
            if (splitPos < 0)
                return null;
            var kernelName = name.Substring(0, splitPos);
            var parameterName = name.Substring(splitPos + 1);
            PS3Kernel kernel;
            kernels.TryGetValue(kernelName, out kernel);
            if (kernel == null)
                return null;
            return Tuple.Create(kernel, kernel.GetParameter(parameterName));
        }

        /// <summary>
        /// Builds names in the same kernel.parameter form that GetParameterFromName splits, so each
        /// listed name can be resolved back.
        /// </summary>
        public IEnumerable<string> GetPropertyNames()
        {
            foreach (var kernel in GetKernels())
            {
                foreach (var param in kernel.GetParameters())
                {
                    yield return $"{kernel.Name}.{param}";
                }
            }
        }

        /// <summary>
        /// An unresolved name gives a null type, and null then fails every IsAssignableFrom test,
        /// so null is returned. A sampler parameter maps to string only for an image sampler, and
        /// other samplers keep their own type. A Vector3 or Vector4 maps to Color when the name
        /// contains "color" in any case; for example, "Emitter.StartColor" of type Vector4 becomes
        /// Color.
        /// </summary>
        public Type GetPropertyType(string name)
        {
            var p = GetParameterFromName(name);
            var type = p?.Item2?.GetValueType();

            if (typeof(PS3Sampler).IsAssignableFrom(type))
            {
                var samplerType = p?.Item2?.GetSampler().GetType();
                if (typeof(PS3ImageSampler).IsAssignableFrom(samplerType))
                {
                    return typeof(string);
                }
            }
            else if (typeof(Vector3).IsAssignableFrom(type) && name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1) 
            { 
                return typeof(Color);
            }
            else if (typeof(Vector4).IsAssignableFrom(type) && name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return typeof(Color);
            }

            return type;
        }

        /// <summary>
        /// Every name gets the Parameters category. The extra attribute follows the same tests as
        /// GetPropertyType: a texture attribute for image samplers, and a colour attribute whose
        /// flag is false for Vector3 colours and true for Vector4 colours.
        /// </summary>
        public IEnumerable<Attribute> GetPropertyAttributes(string name)
        {
            yield return new CategoryAttribute("Parameters");

            var p = GetParameterFromName(name);
            var type = p?.Item2?.GetValueType();
            if (typeof(PS3Sampler).IsAssignableFrom(type))
            {
                var samplerType = p?.Item2?.GetSampler().GetType();
                if (typeof(PS3ImageSampler).IsAssignableFrom(samplerType))
                {
                    yield return new TextureAttribute();
                }
            }
            else if (typeof(Vector3).IsAssignableFrom(type) && name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                yield return new ColorAttribute(false);
            }
            else if (typeof(Vector4).IsAssignableFrom(type) && name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                yield return new ColorAttribute(true);
            }
        }

        public object GetPropertyValue(string name)
        {
            // A stored value wins over the kernel, so a read returns exactly the object that was
            // set (for example, an sRGB Color) rather than a value converted back from linear.
            if (parameters.ContainsKey(name))
            {
                return parameters[name];
            }

            return GetParameterValue(name);
        }

        /// <summary>
        /// Returns true only when PropertyReference finds no reflected member for the name on this
        /// component.
        /// </summary>
        public bool HasProperty(string name)
        {
            PropertyReference pr = new PropertyReference(this, name);
            return pr.MemberInfo == null;
        }

        /// <summary>
        /// Any property name, wheter it exists or not, will return a valid GetPropertyType
        /// </summary>
        /// <returns></returns>
        public bool ProvidesAllUnknownProperties()
        {
            return true;
        }

        /// <summary>
        /// The value is kept in the parameters dictionary as well as pushed to the kernel, so it
        /// can be read back unchanged and applied again once the native effect is created. A null
        /// value removes the stored entry; it clears an image sampler's path, and any other kernel
        /// value stays as it is.
        /// </summary>
        public void SetPropertyValue(string name, object value)
        {
            // Null is never kept in the dictionary, so after a null set, reads fall back to the
            // kernel's current value.
            if (value != null)
                parameters[name] = value;
            else
                parameters.Remove(name);
            SetParameterValue(name, value);
        }

        private object GetParameterValue(string name)
        {
            // Turns the raw kernel value into the form the property system uses, so a stored value
            // and a kernel value share one shape.
            var p = GetParameterFromName(name);
            var value = p?.Item2?.GetValueObject();
            var type = p?.Item2?.GetValueType();
            var valueType = value?.GetType();
            // Tests the runtime type of the value rather than the declared type, and returns the
            // path so image samplers read as strings.
            if (typeof(PS3ImageSampler).IsAssignableFrom(valueType))
            {
                return ((PS3ImageSampler)value)?.Path;
            }
            else if (typeof(Vector3).IsAssignableFrom(type) && name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                // The kernel holds linear components. For example, linear (0.5, 0.5, 0.5) becomes
                // a Color in sRGB gamma through ToSrgbGamma, which undoes what ApplyParameter does
                // with ToLinearGamma.
                var v3 = (Vector3)value;
                return new Color(v3.X, v3.Y, v3.Z).ToSrgbGamma();
            }
            else if (typeof(Vector4).IsAssignableFrom(type) && name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                var v4 = (Vector4)value;
                return new Color(v4.X, v4.Y, v4.Z, v4.W).ToSrgbGamma();
            }
            return value;
        }

        private void SetParameterValue(string name, object value)
        {
            // The write to the kernel happens whether or not the component is created yet; only
            // the replay flag depends on Created.
            var p = GetParameterFromName(name);
            if (p?.Item2 != null)
            {
                ApplyParameter(p.Item2, name, value);
            }

            if (!Created)
            {
                applyParametersOnCreate = true;
                return;
            }
        }

        protected override void OnCreate()
        {
            // Replays every stored value only when a set happened before creation, then clears the
            // flag so a later create does not replay again unless another early set happens.
            if (applyParametersOnCreate)
            {
                ApplyParameters();
                applyParametersOnCreate = false;
            }
        }

        private void ApplyParameters()
        {
            // Names that no longer resolve to a kernel parameter are skipped rather than treated
            // as errors.
            foreach (var parameter in parameters)
            {
                var p = GetParameterFromName(parameter.Key);
                if (p?.Item2 != null)
                {
                    ApplyParameter(p.Item2, parameter.Key, parameter.Value);
                }
            }
        }

        /// <summary>
        /// Invalid parameters are ignored. Colours arrive in sRGB gamma and are converted to linear
        /// before they are written, which mirrors GetParameterValue. Image samplers take a path
        /// string; any other sampler value must be a PS3Sampler and is bound to the kernel's
        /// sampler handle. A null value writes nothing, except as an image sampler's path.
        /// </summary>
        private void ApplyParameter(IKernelParameter parameter, string name, object value)
        {
            if (!parameter.IsValid)
                return;

            var type = parameter.GetValueType();
            // The sampler branch is chosen by declared type before any null check, so a null value
            // reaches the image-sampler path assignment.
            if (typeof(PS3Sampler).IsAssignableFrom(type))
            {
                var sampler = parameter.GetSampler();
                var samplerType = sampler.GetType();
                if (typeof(PS3ImageSampler).IsAssignableFrom(samplerType))
                {
                    ((PS3ImageSampler)sampler).Path = (string)value;
                }
                else
                {
                    ((PS3Sampler)value)?.Bind(sampler.Handle);
                }
            }
            else if (value != null && typeof(Vector3).IsAssignableFrom(type) && name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                // The value must already be a Color; the cast is not guarded. Alpha is dropped for
                // Vector3 parameters and kept for Vector4 parameters.
                var color = (Color)value;
                color = color.ToLinearGamma();
                parameter.SetValue(new Vector3(color.R, color.G, color.B));
            }
            else if (value != null && typeof(Vector4).IsAssignableFrom(type) && name.IndexOf("color", StringComparison.OrdinalIgnoreCase) != -1)
            {
                var color = (Color)value;
                color = color.ToLinearGamma();
                parameter.SetValue(new Vector4(color.R, color.G, color.B, color.A));
            }
            else if (value != null)
            {
                // Any other non-null value is handed to the kernel parameter as it is, with no
                // conversion.
                parameter.SetValueObject(value);
            }
        }

        public event EventHandler PropertyProviderChanged;
        #endregion IPropertyProvider

        #region Methods
        /// <summary>
        /// Cdecl entry points into the native engine. Each one except the constructor takes the
        /// component's native Self handle first.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ParticleSystem3Component_Construct();

        protected override void ConstructNative()
        {
            // Creates the native object and binds this wrapper to it.
            InitSelf(ParticleSystem3Component_Construct(), true);
        }

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_GetAnimationSchedule", CallingConvention = CallingConvention.Cdecl)]
        private static extern ParticleAnimationSchedule ParticleSystem3Component_GetAnimationSchedule(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_SetAnimationSchedule", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystem3Component_SetAnimationSchedule(IntPtr self, ParticleAnimationSchedule value);

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_GetTimeScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern float ParticleSystem3Component_GetTimeScale(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_SetTimeScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystem3Component_SetTimeScale(IntPtr self, float value);

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_GetMaterialCount_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ParticleSystem3Component_GetMaterialCount_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_GetMaterial_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ParticleSystem3Component_GetMaterial_private(IntPtr self, int bufferIndex);

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_SetMaterial_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystem3Component_SetMaterial_private(IntPtr self, int bufferIndex, IntPtr handle);

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_GetKernelCount_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ParticleSystem3Component_GetKernelCount_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "ParticleSystem3Component_GetKernel_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ParticleSystem3Component_GetKernel_private(IntPtr self, int bufferIndex);
        #endregion Methods

        #region Properties
        /// <summary>
        /// Forwards straight to the native component each time it is read or written, with nothing
        /// cached on the managed side.
        /// </summary>
        public ParticleAnimationSchedule AnimationSchedule
        {
            get
            {
                return ParticleSystem3Component_GetAnimationSchedule(((INativeReference)this).Self);
            }
    
            set
            {
                ParticleSystem3Component_SetAnimationSchedule(((INativeReference)this).Self, value);
            }
        }
        
        /// <summary>
        /// Read and written straight through to native each time, with no range check on the
        /// managed side.
        /// </summary>
        public float TimeScale
        {
            get
            {
                return ParticleSystem3Component_GetTimeScale(((INativeReference)this).Self);
            }
    
            set
            {
                ParticleSystem3Component_SetTimeScale(((INativeReference)this).Self, value);
            }
        }
    
        /// <summary>
        /// Upper bound on the material indices used by GetMaterial_private and SetMaterial_private.
        /// </summary>
        protected int GetMaterialCount_private()
        {
            return ParticleSystem3Component_GetMaterialCount_private(((INativeReference)this).Self);
        }

        protected IntPtr GetMaterial_private(int bufferIndex)
        {
            return ParticleSystem3Component_GetMaterial_private(((INativeReference)this).Self, bufferIndex);
        }

        /// <summary>
        /// Writes a native material slot directly, without touching the cached Materials list or
        /// raising OnMaterialsChanged; OverrideMaterial does both around this call.
        /// </summary>
        protected void SetMaterial_private(int bufferIndex, IntPtr handle)
        {
            ParticleSystem3Component_SetMaterial_private(((INativeReference)this).Self, bufferIndex, handle);
        }

        /// <summary>
        /// Read once by the constructor to size the kernel table; kernels added later are not
        /// picked up.
        /// </summary>
        protected int GetKernelCount_private()
        {
            return ParticleSystem3Component_GetKernelCount_private(((INativeReference)this).Self);
        }

        protected IntPtr GetKernel_private(int bufferIndex)
        {
            return ParticleSystem3Component_GetKernel_private(((INativeReference)this).Self, bufferIndex);
        }

        #endregion Properties
    }
}
