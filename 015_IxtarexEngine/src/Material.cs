/*
 * Wraps a native engine material behind an IntPtr handle and exposes its render states, shader
 * parameters, techniques, technique modifiers and per-file metadata to managed code. Nearly every
 * member forwards to a cdecl export of the nativeengine library, converting strings through
 * UTF8StringMarshaler and passing structs either by value or through stack pointers. Ownership of
 * the native reference follows the autoRelease flag: owning wrappers (from FromFile, Clone, the
 * Create factories, or after Grab) release it in Dispose, while borrowing wrappers only use the
 * handle. Parameters, technique modifiers, names, user data, shader lists and metadata are fetched
 * lazily and cached, some per instance and some in static tables shared by every material.
 * Parameter access goes through IMaterialParameter objects, with one shared null object standing
 * in for names the material lacks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Util;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public partial class Material : IDisposable, INativeReference
	{
		/// <summary>
		/// Engine resource token, created whenever this wrapper becomes an owner of the native
		/// reference (constructor with autoRelease true, or Grab) and released in OnDispose, only
		/// on the disposing path.
		/// </summary>
		private ResourceHandle resourceHandle;

		/// <summary>
		/// Turns a borrowing wrapper into an owning one: it adds a native reference so that the
		/// Release issued later by OnDispose is balanced, re-enables the finalizer the constructor
		/// suppressed, and creates the resource token. The autoRelease check makes a second call do
		/// nothing, and a wrapper whose Handle is zero is left as it is.
		/// </summary>
		public void Grab()
		{
			if (!autoRelease && Handle != IntPtr.Zero) {
				autoRelease = true;
				// Needed because the constructor called GC.SuppressFinalize for borrowing
				// wrappers; without re-registering, a grabbed material that is never disposed
				// would not reach the finalizer warning.
				GC.ReRegisterForFinalize(this);
				AddRef(Handle);
				resourceHandle = ResourceHandle.Create("Material");
			}
		}

		/// <summary>
		/// Per-instance cache from parameter name to parameter object, created on the first
		/// GetParameter call while cacheParameters is set; names the material does not have are
		/// stored too, as the shared NullParameter.
		/// </summary>
		private Dictionary<string, IMaterialParameter> parameters;
		/// <summary>
		/// Cached material name; null means it has not been read yet, so the Name getter asks the
		/// native side on first use.
		/// </summary>
		private string name;

		/// <summary>
		/// Lazily created wrapper around the native user-data pointer; see UserData.
		/// </summary>
		protected MaterialUserData userData;

		/// <summary>
		/// True when this wrapper owns a native reference and must release it on dispose; set by
		/// the constructor or by Grab, and it also decides whether resourceHandle exists.
		/// </summary>
		private bool autoRelease;

		/// <summary>
		/// Snapshot of FileName followed by ShaderNames, taken when the first DataChanged handler
		/// is attached; changed file paths are matched against these entries by suffix.
		/// </summary>
		private string[] fileNames;

		/// <summary>
		/// Lazily built map from technique modifier name to wrapper; null until TechniqueModifiers
		/// is first read, then either a fresh dictionary or the shared emptyModifiers instance.
		/// </summary>
		private Dictionary<string, TechniqueModifier> techniqueModifiers;

		/// <summary>
		/// Builds techniqueModifiers once. For a count of zero it reuses the static empty
		/// dictionary instead of allocating; otherwise it asks the native side for each modifier
		/// name by index and creates a TechniqueModifier, which resolves its own id by name.
		/// Dictionary.Add throws ArgumentException if two indices report the same name, leaving
		/// techniqueModifiers null.
		/// </summary>
		private void InitModifiers()
		{
			if (techniqueModifiers != null)
				return;
			int count = GetTechniqueModifierCount_private(Handle);
			if (count == 0) {
				techniqueModifiers = emptyModifiers;
				return;
			}
			Dictionary<string, TechniqueModifier> dict = new Dictionary<string, TechniqueModifier>(count);
			for (int i = 0; i < count; ++i) {
				string name = GetTechniqueModifierName(i);
				dict.Add(name, new TechniqueModifier(this, name));
			}
			techniqueModifiers = dict;
		}

        /// <summary>
        /// The extern declarations below bind cdecl exports of the nativeengine library one to one.
        /// Every bool crosses as a single byte (UnmanagedType.U1), string arguments use the default
        /// DllImport string marshalling, and struct values either travel by value (Vector4, the
        /// enums, DepthOffset, the attribute descriptor) or as an IntPtr to a caller-owned buffer
        /// that the native side reads or fills.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_Destruct(IntPtr self);

        /// <summary>
        /// Returns a pointer to a native UTF-8 string; GetName_private turns it into a managed
        /// string.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetName_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetName_private(IntPtr material, string name);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetFileName_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern uint Material_GetRendererUniqueID_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueInt_private(IntPtr material, int id, int value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueFloat_private(IntPtr material, int id, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueVector2_private(IntPtr material, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueVector3_private(IntPtr material, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueVector4_private(IntPtr material, int id, Vector4 value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueMatrix4_private(IntPtr material, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueColor_private(IntPtr material, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueColor32_private(IntPtr material, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueIntArray_private(IntPtr material, int id, IntPtr value, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueFloatArray_private(IntPtr material, int id, IntPtr value, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueVector2Array_private(IntPtr material, int id, IntPtr value, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueVector3Array_private(IntPtr material, int id, IntPtr value, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueVector4Array_private(IntPtr material, int id, IntPtr value, int count);

        /// <summary>
        /// A second Matrix4 setter export; the IntPtr overload of SetValueMatrix4_private, which
        /// MaterialParameter.SetValue(Matrix4) uses, calls this one rather than
        /// Material_SetValueMatrix4_private.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueMatrix4_private0(IntPtr material, int id, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueMatrix4Array_private(IntPtr material, int id, IntPtr value, int count);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueFloatAtIndex_private(IntPtr material, int id, int index, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueMatrix4AtIndex_private(IntPtr material, int id, int index, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetValueInt_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern float Material_GetValueFloat_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_GetValueVector2_private(IntPtr material, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_GetValueVector3_private(IntPtr material, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern Vector4 Material_GetValueVector4_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_GetValueMatrix4_private(IntPtr material, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_GetValueColor_private(IntPtr material, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_GetValueColor32_private(IntPtr material, int id, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetValueTexture_private(IntPtr material, int id, IntPtr texture);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetValueTexture_private(IntPtr material, int id);

        /// <summary>
        /// Element count of an array parameter; MaterialParameter uses it to size the managed array
        /// before a whole-array read.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetSizeArray_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetValueIntArrayIndex_private(IntPtr material, int id, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern float Material_GetValueFloatArrayIndex_private(IntPtr material, int id, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_GetValueVector2ArrayIndex_private(IntPtr material, int id, int index, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_GetValueVector3ArrayIndex_private(IntPtr material, int id, int index, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern Vector4 Material_GetValueVector4ArrayIndex_private(IntPtr material, int id, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_GetValueMatrix4ArrayIndex_private(IntPtr material, int id, int index, IntPtr ret);

        /// <summary>
        /// The whole-array getters write into a caller buffer that MaterialParameter sizes first
        /// with Material_GetSizeArray_private; their int result is not read by MaterialParameter.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetValueIntArray_private(IntPtr material, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetValueFloatArray_private(IntPtr material, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetValueVector2Array_private(IntPtr material, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetValueVector3Array_private(IntPtr material, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetValueVector4Array_private(IntPtr material, int id, IntPtr array);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetValueMatrix4Array_private(IntPtr material, int id, IntPtr array);

        /// <summary>
        /// Native reference counting: AddRef is reached from Grab and Release from OnDispose for
        /// owning wrappers.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_AddRef(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_Release(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern glitch.video.E_SHADER_PARAMETER_VALUE_TYPE Material_GetValueType_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetParameterCount_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetParameterName_private(IntPtr material, int id);

        /// <summary>
        /// Returned by value; GetTechniqueAttributeDescriptor copies its per-attribute arrays and
        /// packed name bytes into managed arrays.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern GlitchTechniqueAttributeDescriptor Material_GetTechniqueAttributeDescriptor_private(IntPtr material, int technique);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetTechniqueParameterCount_private(IntPtr material, int technique);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetTechniqueParameter_private(IntPtr material, int technique, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetTechniqueCount_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetTechniqueId_private(IntPtr material, string name);

        /// <summary>
        /// Technique, effective technique and modifier names come back as native strings that the
        /// managed callers release with MoreMarshal.DestroyNativeString after converting them.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetTechniqueName_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetEffectiveTechniqueName_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetCurrentTechnique_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetCurrentTechnique_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetEffectiveTechnique_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetTechniqueModifierCount_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetTechniqueModifierId_private(IntPtr material, string name);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetTechniqueModifierEnabled_private(IntPtr material, int id, [MarshalAs(UnmanagedType.U1)] bool enabled);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool Material_GetTechniqueModifierEnabled_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetTechniqueModifierName_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool Material_HasTechniqueShaderCompiled_private(IntPtr material, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetParameterId_private(IntPtr material, string name);

        /// <summary>
        /// Global parameters belong to no material, so these calls take no material pointer; the
        /// ids they return are later used with a zero material handle by MaterialParameter.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetGlobalParameterId_private(string name);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_RemoveGlobalParameter_private(int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_AddGlobalParameter_private(string name, EShaderParameterType type, int count);

        /// <summary>
        /// These factories return a new native material; the static FromFile and CreateDefault
        /// methods wrap the result as an owning wrapper.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_CreateDefaultMaterial_private(glitch.video.E_MATERIAL_TYPE materialType);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_CreateMaterialFromFile_private(string fileName);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_CreateMaterialClone_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetTechniqueLastLog_private(IntPtr material, int id);

        /// <summary>
        /// Both take a file name rather than a material and return native strings: a
        /// newline-separated shader list and the raw metadata text parsed by MetadataHandler.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetMaterialShaders_private(string fileName);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetMetadata_private(string fileName);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool Material_GetBlendEnabled_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetBlendEnabled_private(IntPtr material, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern Blend Material_GetSourceBlend_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetSourceBlend_private(IntPtr material, Blend value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern Blend Material_GetDestBlend_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetDestBlend_private(IntPtr material, Blend value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern BlendFunction Material_GetBlendFunction_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetBlendFunction_private(IntPtr material, BlendFunction value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern CullMode Material_GetCullMode_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetCullMode_private(IntPtr material, CullMode value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool Material_GetDepthTestEnabled_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetDepthTestEnabled_private(IntPtr material, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool Material_GetDepthWriteEnabled_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetDepthWriteEnabled_private(IntPtr material, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern CompareFunction Material_GetDepthFunction_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetDepthFunction_private(IntPtr material, CompareFunction value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern PolygonMode Material_GetPolygonMode_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetPolygonMode_private(IntPtr material, PolygonMode value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern DepthOffset Material_GetDepthOffset_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetDepthOffset_private(IntPtr material, DepthOffset value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern float Material_GetLineWidth_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetLineWidth_private(IntPtr material, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern float Material_GetPointSize_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetPointSize_private(IntPtr material, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool Material_GetStencilTestEnabled_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetStencilTestEnabled_private(IntPtr material, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetStencilFunc_private(IntPtr material, CompareFunction value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern CompareFunction Material_GetStencilFunc_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetStencilFuncRef_private(IntPtr material, int value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetStencilFuncRef_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetStencilFuncMask_private(IntPtr material, int value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetStencilFuncMask_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetStencilOpFail_private(IntPtr material, StencilOperation value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern StencilOperation Material_GetStencilOpFail_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetStencilOpZFail_private(IntPtr material, StencilOperation value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern StencilOperation Material_GetStencilOpZFail_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetStencilOpZPass_private(IntPtr material, StencilOperation value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern StencilOperation Material_GetStencilOpZPass_private(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_SetStencilMask_private(IntPtr material, int value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_GetStencilMask_private(IntPtr material);

        /// <summary>
        /// Destination comes first: CopyFrom passes this material's handle, then the source handle.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void Material_CopyFrom_private(IntPtr material, IntPtr otherMaterial);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern uint Material_GetRendererHashCode(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern ulong Material_GetMaterialHashCode(IntPtr material);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int Material_Compare(IntPtr left, IntPtr right);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_GetUserData(IntPtr material);

        /// <summary>
        /// The color travels as a pointer to a Color32 on the caller's stack; see
        /// CreateDiagnosticMaterial_private.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_CreateDiagnosticMaterial_private(string matRendererName, IntPtr color, [MarshalAs(UnmanagedType.U1)] bool wireframe);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Material_CreateMaterialRendererFromShaders_private(string matRendererName, string vertexShaderFilename, string fragmentShaderFilename, [MarshalAs(UnmanagedType.U1)] bool unique);

        /// <summary>
        /// Wraps the same native handle as material without adding a native reference, so this
        /// wrapper does not keep the material alive and its Dispose releases nothing; Grab makes it
        /// an owner. A null argument throws NullReferenceException before any state is set.
        /// </summary>
        public Material(Material material)
            : this(material.Handle, false)
        {
        }

        /// <summary>
        /// Only owning wrappers with a nonzero handle keep their finalizer registered, so the
        /// warning in ~Material is limited to them; every owning wrapper also gets a resource
        /// token. A zero handle with autoRelease true still creates a token, and OnDispose releases
        /// that token on Dispose while skipping the native Release.
        /// </summary>
        protected Material(IntPtr glitchMaterial, bool autoRelease)
        {
            this.autoRelease = autoRelease;
            Handle = glitchMaterial;
            if (Handle == IntPtr.Zero || !autoRelease)
                GC.SuppressFinalize(this);
            if (autoRelease)
                resourceHandle = ResourceHandle.Create("Material");
        }

        /// <summary>
        /// Wraps an existing native pointer; autoRelease true hands ownership of one native
        /// reference to the wrapper, which then releases it in Dispose.
        /// </summary>
        public static Material FromHandle(IntPtr handle, bool autoRelease)
        {
            return new Material(handle, autoRelease);
        }

        /// <summary>
        /// Loads a material from a file as an owning wrapper. A non-empty techniqueName is passed
        /// through MoreReflection.Intern and assigned to CurrentTechnique, whose setter ignores
        /// names the material does not define, so an unknown technique leaves the loaded current
        /// technique unchanged and raises no error.
        /// </summary>
        public static Material FromFile(string fileName, string techniqueName = "") {
            Material mat = FromHandle(CreateMaterialFromFile_private(fileName), true);
            if (!string.IsNullOrEmpty(techniqueName))
            {
                mat.CurrentTechnique = MoreReflection.Intern(techniqueName);
            }
            return mat;
        }

        /// <summary>
        /// Creates a native copy of this material; with the default autoRelease true the returned
        /// wrapper owns the copy and needs its own Dispose, separate from this one.
        /// </summary>
        public Material Clone(bool autoRelease = true)
        {
            return Material.FromHandle(Material_CreateMaterialClone_private(Handle), autoRelease);
        }

        /// <summary>
        /// Applies a MaterialStates bundle through the property setters, each of which writes
        /// straight to the native material; BlendMode and Stencil fan out into four and eight
        /// native calls. DepthOffset, LineWidth and PointSize are not part of the bundle and keep
        /// their current values.
        /// </summary>
        protected void SetMaterialStates_protected(MaterialStates states)
        {
            this.BlendMode = states.BlendMode;
            this.Stencil = states.Stencil;
            this.CullMode = states.CullMode;
            this.DepthTestEnabled = states.DepthTestEnabled;
            this.DepthWriteEnabled = states.DepthWriteEnabled;
            this.DepthFunction = states.DepthFunction;
            this.PolygonMode = states.PolygonMode;
        }

        /// <summary>
        /// The single-field blend and stencil properties are private; callers read and write them
        /// in groups through BlendMode and Stencil.
        /// </summary>
        bool BlendEnabled {
            get { return Material_GetBlendEnabled_private(Handle); }
            set {
                Material_SetBlendEnabled_private(Handle, value);
            }
        }

        Blend SourceBlend {
            get {
                return Material_GetSourceBlend_private(Handle);
            }
            set {
                Material_SetSourceBlend_private(Handle, value);
            }
        }

        Blend DestBlend {
            get {
                return Material_GetDestBlend_private(Handle);
            }
            set {
                Material_SetDestBlend_private(Handle, value);
            }
        }

        BlendFunction BlendFunction
        {
            get {
                return Material_GetBlendFunction_private(Handle);
            }
            set {
                Material_SetBlendFunction_private(Handle, value);
            }
        }

        /// <summary>
        /// The public state properties below keep no managed copy: every get and set is one native
        /// call on Handle, so values set elsewhere on the same native material are seen at once.
        /// </summary>
        public CullMode CullMode {
            get {
                return Material_GetCullMode_private(Handle);
            }
            set {
                Material_SetCullMode_private(Handle, value);
            }
        }

        public bool DepthTestEnabled {
            get {
                return Material_GetDepthTestEnabled_private(Handle);
            }
            set {
                Material_SetDepthTestEnabled_private(Handle, value);
            }
        }

        public bool DepthWriteEnabled {
            get {
                return Material_GetDepthWriteEnabled_private(Handle);
            }
            set {
                Material_SetDepthWriteEnabled_private(Handle, value);
            }
        }

        public CompareFunction DepthFunction {
            get {
                return Material_GetDepthFunction_private(Handle);
            }
            set {
                Material_SetDepthFunction_private(Handle, value);
            }
        }

        public PolygonMode PolygonMode {
            get {
                return Material_GetPolygonMode_private(Handle);
            }
            set {
                Material_SetPolygonMode_private(Handle, value);
            }
        }

        public DepthOffset DepthOffset {
            get {
                return Material_GetDepthOffset_private(Handle);
            }
            set {
                Material_SetDepthOffset_private(Handle, value);
            }
        }

        public float LineWidth {
            get {
                return Material_GetLineWidth_private(Handle);
            }
            set {
                Material_SetLineWidth_private(Handle, value);
            }
        }

        public float PointSize {
            get {
                return Material_GetPointSize_private(Handle);
            }
            set {
                Material_SetPointSize_private(Handle, value);
            }
        }

        bool StencilTestEnabled
        {
            get {
                return Material_GetStencilTestEnabled_private(Handle);
            }
            set {
                Material_SetStencilTestEnabled_private(Handle, value);
            }
        }

        CompareFunction StencilFunc {
            get {
                return Material_GetStencilFunc_private(Handle);
            }
            set {
                Material_SetStencilFunc_private(Handle, value);
            }
        }

        int StencilFuncRef {
            get {
                return Material_GetStencilFuncRef_private(Handle);
            }
            set {
                Material_SetStencilFuncRef_private(Handle, value);
            }
        }

        int StencilFuncMask {
            get {
                return Material_GetStencilFuncMask_private(Handle);
            }
            set {
                Material_SetStencilFuncMask_private(Handle, value);
            }
        }

        StencilOperation StencilOpFail {
            get {
                return Material_GetStencilOpFail_private(Handle);
            }
            set {
                Material_SetStencilOpFail_private(Handle, value);
            }
        }

        StencilOperation StencilOpZFail {
            get {
                return Material_GetStencilOpZFail_private(Handle);
            }
            set {
                Material_SetStencilOpZFail_private(Handle, value);
            }
        }

        StencilOperation StencilOpZPass {
            get {
                return Material_GetStencilOpZPass_private(Handle);
            }
            set {
                Material_SetStencilOpZPass_private(Handle, value);
            }
        }

        int StencilMask {
            get {
                return Material_GetStencilMask_private(Handle);
            }
            set {
                Material_SetStencilMask_private(Handle, value);
            }
        }

        /// <summary>
        /// Composite view over the four blend properties; the getter performs four native reads and
        /// the setter four native writes, both in the order Enabled, DestBlend, SourceBlend,
        /// Function.
        /// </summary>
        public BlendMode BlendMode {
            get {
                return new BlendMode {
                    Enabled = BlendEnabled,
                    DestBlend = DestBlend,
                    SourceBlend = SourceBlend,
                    Function = BlendFunction,
                };
            }
            set {
                BlendEnabled = value.Enabled;
                DestBlend = value.DestBlend;
                SourceBlend = value.SourceBlend;
                BlendFunction = value.Function;
            }
        }

        /// <summary>
        /// Composite view over the eight stencil properties. The masks and reference value are
        /// stored natively as int and exposed as uint; the explicit casts keep the bit pattern in
        /// the default unchecked context, so a TestMask of 0xFFFFFFFF is written as -1 and read
        /// back as 0xFFFFFFFF.
        /// </summary>
        public StencilMode Stencil {
            get {
                return new StencilMode {
                    Enabled = StencilTestEnabled,
                    TestFunction = StencilFunc,
                    TestMask = (uint)StencilFuncMask,
                    WriteMask = (uint)StencilMask,
                    Value = (uint)StencilFuncRef,
                    TestFailOperation = StencilOpFail,
                    DepthFailOperation = StencilOpZFail,
                    DepthPassOperation = StencilOpZPass
                };
            }
            set {
                StencilTestEnabled = value.Enabled;
                StencilFunc = value.TestFunction;
                StencilFuncMask = (int)value.TestMask;
                StencilMask = (int)value.WriteMask;
                StencilFuncRef = (int)value.Value;
                StencilOpFail = value.TestFailOperation;
                StencilOpZFail = value.DepthFailOperation;
                StencilOpZPass = value.DepthPassOperation;
            }
        }

        /// <summary>
        /// Native hash of this material's renderer; the same value the static GetRendererHashCode
        /// returns for Handle.
        /// </summary>
        public uint RendererHashCode {
            get {
                return Material_GetRendererHashCode(Handle);
            }
        }

        /// <summary>
        /// Copies the other material's native state into this one. Nothing happens while this
        /// wrapper's Handle is zero, as after an owning wrapper's Dispose; otherwise otherMaterial
        /// must be non-null, and its handle is passed on without a check.
        /// </summary>
        public void CopyFrom(Material otherMaterial)
        {
            if (Handle != IntPtr.Zero)
                Material_CopyFrom_private(Handle, otherMaterial.Handle);
        }

        /// <summary>
        /// Resolves a shader parameter by name. With cacheParameters off, each call asks the native
        /// side and allocates a new MaterialParameter. With it on, results are kept in parameters,
        /// misses included as NullParameter, so an absent name costs one native lookup and later
        /// calls return the cached null object. A zero Handle skips the native call and yields
        /// NullParameter.
        /// </summary>
        public IMaterialParameter GetParameter(string name)
        {
            if (!cacheParameters) {
                // The native id is truncated to short before the comparison; -1 from the native
                // side, or the zero-handle shortcut, selects NullParameter.
                short id = (short) (Handle != IntPtr.Zero ? GetParameterId_private(Handle, name) : -1);
                if (id == -1)
                    return MaterialParameter.NullParameter;
                return new MaterialParameter(this, id);
            }
            if (parameters == null) {
                // The native parameter count is only a capacity hint; entries are added one at a
                // time as names are requested.
                int count = (int) (Handle != IntPtr.Zero ? Material_GetParameterCount_private(Handle) : 0);
                parameters = new Dictionary<string, IMaterialParameter> (count);
            }
            IMaterialParameter result = null;
            if (!parameters.TryGetValue(name, out result)) {
                short id = (short) (Handle != IntPtr.Zero ? GetParameterId_private(Handle, name) : -1);
                if (id != -1) {
                    result = new MaterialParameter(this, id);
                } else {
                    result = MaterialParameter.NullParameter;
                }
                parameters[name] = result;
            }
            return result;
        }

        /// <summary>
        /// True for any name GetParameter resolves to a MaterialParameter and false for
        /// NullParameter; with caching on, the call also fills the cache for that name.
        /// </summary>
        public bool HasParameter(string name) {
            return GetParameter(name).IsValid;
        }

        /// <summary>
        /// Iterator: the native count and names are read when the sequence is enumerated, not when
        /// this method is called, so Handle must still be valid at enumeration time. Names come out
        /// in native index order, 0 to count minus 1.
        /// </summary>
        public IEnumerable<string> GetParameters() {
            var len = Material_GetParameterCount_private(Handle);
            for (var i = 0; i < len; ++i)
                yield return GetParameterName_private(Handle, i);
        }

        /// <summary>
        /// Deferred like GetParameters. Each technique-local index is mapped to a material
        /// parameter id and then to that parameter's name; the technique id from the name lookup is
        /// passed on without a not-found check.
        /// </summary>
        public IEnumerable<string> GetTechniqueParameters(string technique) {
            var techniqueId = GetTechniqueId_private(Handle, technique);
            var count = Material_GetTechniqueParameterCount_private(Handle, techniqueId);
            for (var i = 0; i < count; ++i)
                yield return GetParameterName_private(Handle, Material_GetTechniqueParameter_private(Handle, techniqueId, i));
        }

        /// <summary>
        /// Native lookup by name; the CurrentTechnique setter treats a result of -1 as not found.
        /// </summary>
        public int GetTechniqueId(string name) {
            return GetTechniqueId_private(Handle, name);
        }

        /// <summary>
        /// Round trip through the technique name: CurrentTechnique reads the current id and
        /// converts it to a name, which GetTechniqueAttributeDescriptor resolves back to an id.
        /// </summary>
        public TechniqueAttributeDescriptor GetCurrentTechniqueAttributeDescriptor() {
            return GetTechniqueAttributeDescriptor(CurrentTechnique);
        }

        /// <summary>
        /// The vertex attributes the named technique reads. The renderer packs their names one
        /// after another in one buffer, each NameLength bytes long.
        /// </summary>
        public unsafe TechniqueAttributeDescriptor GetTechniqueAttributeDescriptor(string technique) {
            // The technique name is resolved to an id and the native descriptor comes back by
            // value.
            var native = GetTechniqueAttributeDescriptor_private(Handle, GetTechniqueId_private(Handle, technique));
            // Count is clamped to 32, so a native Count of 40 yields 32 entries and the result's
            // Count also reads 32; the managed arrays are sized to the clamped count.
            int count = (int)Math.Min(native.Count, 32u);
            var result = new TechniqueAttributeDescriptor {
                Count = (uint)count,
                Name = new string[count],
                Type = new uint[count],
                ValueType = new uint[count],
                ArraySize = new uint[count],
                ValueTypeSize = new uint[count],
                Index = new uint[count]
            };
            // Running byte offset into the packed name buffer. With NameLength values 8 and 6,
            // name 0 is decoded from bytes 0 to 7 and name 1 from bytes 8 to 13; lengths are in
            // bytes, not characters, and no terminator is expected between names.
            int offset = 0;
            for (int i = 0; i < count; i++) {
                int length = (int)native.NameLength[i];
                // Decoded as UTF-8 straight from native memory; the offset has to advance after
                // each name so the next one starts where this one ended.
                result.Name[i] = System.Text.Encoding.UTF8.GetString((byte*)native.Name + offset, length);
                offset += length;
                result.Type[i] = native.Type[i];
                result.ValueType[i] = native.ValueType[i];
                result.ArraySize[i] = native.ArraySize[i];
                result.ValueTypeSize[i] = native.ValueTypeSize[i];
                result.Index[i] = native.Index[i];
            }
            return result;
        }

        /// <summary>
        /// Uses the effective technique id, whereas CurrentTechniqueLastLog reads the log of the
        /// current technique id.
        /// </summary>
        public bool HasCurrentTechniqueShaderCompiled {
            get {
                return Material_HasTechniqueShaderCompiled_private(Handle, Material_GetEffectiveTechnique_private(Handle));
            }
        }

        public string CurrentTechniqueLastLog {
            get {
                return GetTechniqueLastLog_private(Handle, Material_GetCurrentTechnique_private(Handle));
            }
        }

        /// <summary>
        /// The current technique name is read at call time, but the native id lookup and parameter
        /// reads happen only when the result is enumerated.
        /// </summary>
        public IEnumerable<string> GetCurrentTechniqueParameters()
        {
            return GetTechniqueParameters(CurrentTechnique);
        }

        /// <summary>
        /// Static metadata parsers keyed by material file name, or by renderer name for
        /// CreateMaterialFromShaders, shared by every Material instance; inserts and the lookup in
        /// GetMetadata run under a lock on this dictionary.
        /// </summary>
        static Dictionary<string, MetadataHandler> allMetadataPerFile = new Dictionary<string, MetadataHandler>();
        static Func<string, MetadataHandler> metadataHandlerGenerator = GenerateMetadataHandler;

        /// <summary>
        /// Fetches the raw metadata text for one file from the native side and parses it at once.
        /// </summary>
        static MetadataHandler GenerateMetadataHandler(string filename)
        {
            return new MetadataHandler(GetMetadata_private(filename));
        }

        /// <summary>
        /// Returns the parser for this material's FileName, creating it on first use; later
        /// materials with the same FileName reuse it, so the native metadata text is read once per
        /// file name unless CreateMaterialFromShaders replaces the entry.
        /// </summary>
        MetadataHandler GetMetadata()
        {
            lock (allMetadataPerFile) {
                // Holding the lock across the native read and the parse means two threads asking
                // for the same file build only one handler.
                var filename = FileName;
                MetadataHandler handler;
                if (!allMetadataPerFile.TryGetValue(filename, out handler))
                    allMetadataPerFile[filename] = handler = GenerateMetadataHandler(filename);
                return handler;
            }
        }

        /// <summary>
        /// Null when the technique or key is absent; a key listed without a value yields the string
        /// "true".
        /// </summary>
        public string GetTechniqueMetadata(string techniqueName, string name) {
            return GetMetadata().GetTechniqueMetadata(techniqueName, name);
        }

        /// <summary>
        /// Material-level keys are the first two fields joined by an underscore, so a line M_a_b_c
        /// is found with name "a_b" and returns "c".
        /// </summary>
        public string GetMaterialMetadata(string name) {
            return GetMetadata().GetMaterialMetadata(name);
        }

        /// <summary>
        /// Per-parameter lookup; lines with the P_ prefix and lines with no recognized prefix both
        /// land in this table.
        /// </summary>
        public string GetParameterMetadata(string parameterName, string name) {
            return GetMetadata().GetParameterMetadata(parameterName, name);
        }

        /// <summary>
        /// Deferred: the technique count is read on enumeration, and each name is a separately
        /// allocated native string that GetTechniqueName releases after conversion.
        /// </summary>
        public IEnumerable<string> Techniques {
            get {
                var count = Material_GetTechniqueCount_private(Handle);
                for (var i = 0; i < count; ++i)
                    yield return GetTechniqueName(i);
            }
        }

        /// <summary>
        /// One empty map shared by every material without modifiers; it is only exposed through
        /// IReadOnlyDictionary.
        /// </summary>
        private static readonly Dictionary<string, TechniqueModifier> emptyModifiers = new Dictionary<string, TechniqueModifier>();

        /// <summary>
        /// Builds the modifier map on first access and keeps it; the set of modifiers is not
        /// re-read afterwards, while each modifier's Enabled state is read from the native side on
        /// every access.
        /// </summary>
        public IReadOnlyDictionary<string, TechniqueModifier> TechniqueModifiers {
            get {
                if (techniqueModifiers == null)
                    InitModifiers();
                return techniqueModifiers;
            }
        }

        /// <summary>
        /// The native string is copied into a managed string first and only then released with
        /// MoreMarshal.DestroyNativeString; the two methods below follow the same order.
        /// </summary>
        string GetTechniqueName(int id)
        {
            var namePtr = Material_GetTechniqueName_private(Handle, id);
            string name = MoreMarshal.NativeStringToString(namePtr);
            MoreMarshal.DestroyNativeString(namePtr);
            return name;
        }

        string GetEffectiveTechniqueName(int id)
        {
            var namePtr = Material_GetEffectiveTechniqueName_private(Handle, id);
            string name = MoreMarshal.NativeStringToString(namePtr);
            MoreMarshal.DestroyNativeString(namePtr);
            return name;
        }

        string GetTechniqueModifierName(int id)
        {
            var namePtr = Material_GetTechniqueModifierName_private(Handle, id);
            string name = MoreMarshal.NativeStringToString(namePtr);
            MoreMarshal.DestroyNativeString(namePtr);
            return name;
        }

        /// <summary>
        /// The getter converts the native current id to a name. The setter looks the name up and
        /// applies it only when found, so an unknown or misspelled name is ignored silently and the
        /// previous technique stays active.
        /// </summary>
        public string CurrentTechnique {
            get {
                return GetTechniqueName(Material_GetCurrentTechnique_private(Handle));
            }
            set {
                var id = GetTechniqueId_private(Handle, value);
                if (id != -1)
                    Material_SetCurrentTechnique_private(Handle, id);
            }
        }

        /// <summary>
        /// Enables or disables a modifier by name without going through TechniqueModifiers; unknown
        /// names are ignored, as in the CurrentTechnique setter.
        /// </summary>
        public void SetTechniqueModifierEnabled(string name, bool enabled) {
            var id = GetTechniqueModifierId_private(Handle, name);
            if (id != -1)
                Material_SetTechniqueModifierEnabled_private(Handle, id, enabled);
        }

        /// <summary>
        /// Name of the technique id the native side reports as effective, read through separate
        /// native calls from CurrentTechnique.
        /// </summary>
        public string EffectiveTechnique {
            get {
                return GetEffectiveTechniqueName(Material_GetEffectiveTechnique_private(Handle));
            }
        }

        /// <summary>
        /// Raises dataChanged when the changed path ends with the material file or any of its
        /// shaders, compared case-insensitively; a change to Data/Shaders/Base.VERT matches an
        /// entry shaders/base.vert.
        /// </summary>
        private void GameApplication_DataChanged(object sender, GameApplication.DataChangedEventArgs e) {
            if (fileNames != null && fileNames.Any(f => e.FilePath.EndsWith(f, StringComparison.OrdinalIgnoreCase))) {
                if (dataChanged != null)
                    dataChanged();
            }
        }

        /// <summary>
        /// Hooks GameApplication.DataChanged only while at least one handler is subscribed. When
        /// the application does not support data-change notification, add and remove do nothing, so
        /// handlers are dropped without error. The first subscriber triggers the fileNames
        /// snapshot; later subscribers do not refresh it.
        /// </summary>
        public event Action DataChanged {
            add {
                if (!GameApplication.Instance.SupportsDataChanged)
                    return;
                var first = dataChanged == null;
                dataChanged += value;
                if (first) {
                    // FileName comes first, followed by every shader listed for it; the snapshot
                    // is rebuilt only when the handler list goes from empty to non-empty.
                    fileNames = new[] { FileName }.Concat(ShaderNames).ToArray();
                    GameApplication.Instance.DataChanged += GameApplication_DataChanged;
                }
            }
            remove {
                if (!GameApplication.Instance.SupportsDataChanged)
                    return;
                // Here first means the list was already empty before removal; in that case nothing
                // was hooked, so nothing is unhooked.
                var first = dataChanged == null;
                dataChanged -= value;
                if (!first && dataChanged == null)
                    GameApplication.Instance.DataChanged -= GameApplication_DataChanged;
            }
        }

        /// <summary>
        /// Backing delegate for DataChanged; whether it is null decides when GameApplication is
        /// hooked and unhooked.
        /// </summary>
        private event Action dataChanged;

        /// <summary>
        /// The cast keeps the numeric value, so DefaultMaterialType members must line up with the
        /// native material type enum.
        /// </summary>
        public static Material CreateDefault(DefaultMaterialType type) {
            return Material.FromHandle(Material_CreateDefaultMaterial_private((glitch.video.E_MATERIAL_TYPE)type), true);
        }

        /// <summary>
        /// Each color and wireframe combination gets its own renderer name: "diagnostic" followed
        /// by color.ToString(), plus a trailing "w" for wireframe, so a solid and a wireframe
        /// material of the same color use different names.
        /// </summary>
        public static Material CreateDiagnostic(Color32 color, bool wireframe) {
            return Material.FromHandle(CreateDiagnosticMaterial_private("diagnostic" + color.ToString() + (wireframe ? "w" : String.Empty), color, wireframe), true);
        }

        /// <summary>
        /// Creates a material from a vertex and a fragment shader file and records metadata under
        /// matRendererName in the shared metadata table. A non-empty metadata string replaces any
        /// entry for that name; a null or empty one only overwrites an entry that already exists,
        /// with an empty parser, and otherwise leaves the table untouched.
        /// </summary>
        public static Material CreateMaterialFromShaders(string matRendererName, string vertexShaderFilename, string fragmentShaderFilename, bool unique, string metadata)
        {
            var ptr = CreateMaterialRendererFromShaders_private(matRendererName, vertexShaderFilename, fragmentShaderFilename, unique);
            if (!String.IsNullOrEmpty(metadata) || allMetadataPerFile.ContainsKey(matRendererName)) {
                lock (allMetadataPerFile) {
                    allMetadataPerFile[matRendererName] = new MetadataHandler(metadata ?? "");
                }
            }
            return Material.FromHandle(ptr, true);
        }

        /// <summary>
        /// Static cache of global parameter objects by name; unlike the per-material cache, names
        /// that are not found are not stored, so each miss queries the native side again.
        /// </summary>
        static Dictionary<string, IMaterialParameter> globalParameters = new Dictionary<string, IMaterialParameter>();
        /// <summary>
        /// Switches GetParameter between per-instance caching and a fresh native lookup on each
        /// call; it is static, so it applies to every material.
        /// </summary>
        static bool cacheParameters = true;

        /// <summary>
        /// Global parameters are wrapped with a null material, which gives them a zero handle and
        /// makes IsGlobal true.
        /// </summary>
        public static IMaterialParameter GetGlobalParameter(string name)
        {
            IMaterialParameter result = null;
            if (!globalParameters.TryGetValue(name, out result)) {
                short id = (short) GetGlobalParameterId_private(name);
                if (id != -1) {
                    result = new MaterialParameter(null, id);
                    globalParameters[name] = result;
                } else {
                    result = MaterialParameter.NullParameter;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the existing global parameter when the name is already known, ignoring type and
        /// count in that case; otherwise registers it natively with the element type from
        /// TypeToShaderValueType and caches the new object. The == comparison works because
        /// NullParameter is a single shared instance.
        /// </summary>
        public static IMaterialParameter AddGlobalParameter(string name, Type type, int count = 1)
        {
            IMaterialParameter result = GetGlobalParameter(name);
            if (result == MaterialParameter.NullParameter) {
                // An unsupported type throws GraphicsException here, before anything is registered
                // natively or cached.
                int id = AddGlobalParameter_private(name, TypeToShaderValueType(type), count);
                result = new MaterialParameter(null, id);
                globalParameters[name] = result;
            }
            return result;
        }

        /// <summary>
        /// Maps a managed type to the native parameter type. Arrays of float and vectors map to
        /// their element type and the length travels separately as count, so
        /// AddGlobalParameter(name, typeof(Vector3[]), 16) registers a Vector3 parameter with count
        /// 16. Any type not listed, including int[] and Matrix4[], throws GraphicsException.
        /// </summary>
        private static EShaderParameterType TypeToShaderValueType(Type type) {
            if (type == typeof(int))
                return EShaderParameterType.Int;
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
                return EShaderParameterType.Texture2D;
            if (type == typeof(Texture2DArray))
                return EShaderParameterType.Texture2DArray;
            if (type == typeof(Texture3D))
                return EShaderParameterType.Texture3D;
            if (type == typeof(TextureCube))
                return EShaderParameterType.TextureCube;
            if (type == typeof(float[]))
                return EShaderParameterType.Float;
            if (type == typeof(Vector2[]))
                return EShaderParameterType.Vector2;
            if (type == typeof(Vector3[]))
                return EShaderParameterType.Vector3;
            if (type == typeof(Vector4[]))
                return EShaderParameterType.Vector4;
            throw new GraphicsException("Parameter type not supported");
        }

        /// <summary>
        /// The managed cache entry is dropped first, then the native id is looked up again; an
        /// unknown name only clears the cache. MaterialParameter objects already handed out keep
        /// the id they were built with.
        /// </summary>
        public static void RemoveGlobalParameter(string name)
        {
            globalParameters.Remove(name);
            short id = (short) GetGlobalParameterId_private(name);
            if (id != -1)
                Material_RemoveGlobalParameter_private(id);
        }

        /// <summary>
        /// The getter reads the native name once and caches it. The setter compares against the
        /// cache, so assigning the same name again makes no native call; if the name was never
        /// read, the comparison is against null and a first non-null assignment reaches the native
        /// side.
        /// </summary>
        public string Name {
            get {
                if (name == null) name = GetName_private(Handle);
                return name;
            }
            set {
                if (name != value) {
                    name = value;
                    SetName_private(Handle, value);
                }
            }
        }

        /// <summary>
        /// Shader file lists per material file name, shared by every instance and guarded by
        /// locking this cache object.
        /// </summary>
        static Ixtarex.Util.Cache<string, string[]> shaderNamesPerFile = new Ixtarex.Util.Cache<string, string[]>();

        /// <summary>
        /// Cuts everything from the first colon at index 2 or later, which leaves a colon at index
        /// 0 or 1, such as a drive letter, in place. For example "C:/data/a.mat:x" becomes
        /// "C:/data/a.mat", while "a.mat" or any name shorter than three characters is returned
        /// unchanged.
        /// </summary>
        public string FileName
        {
            get {
                string ret = GetFileName_private(Handle);
                if (ret.Length >= 3) {
                    int idx = ret.IndexOf(':', 2);
                    if (idx != -1)
                        return ret.Substring(0, idx);
                }
                return ret;
            }
        }

        /// <summary>
        /// Reads the newline-separated shader list for FileName once per file name and caches it;
        /// empty entries are dropped, so text of a.vert, newline, a.frag, newline gives two names,
        /// and a null native result gives an empty array.
        /// </summary>
        public IEnumerable<string> ShaderNames {
            get {
                lock (shaderNamesPerFile) {
                    return shaderNamesPerFile.Get(FileName, f => GetMaterialShaders_private(f)?.Split(new [] { '\n' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0]);
                }
            }
        }

        /// <summary>
        /// Wrapped on first access and kept; the native user-data pointer is not read again
        /// afterwards.
        /// </summary>
        public MaterialUserData UserData {
            get {
                if (userData == null)
                    userData = MaterialUserData.FromHandle(Material_GetUserData(Handle));
                return userData;
            }
        }

        /// <summary>
        /// Native material pointer, set at construction and cleared by OnDispose only when this
        /// wrapper owned it, so a borrowing wrapper keeps its Handle after Dispose.
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Separate native pointer used by INativeReference and destroyed by CloseHandle; only
        /// InitSelf sets it, and it stays zero otherwise.
        /// </summary>
        [TemplateIgnore(true)]
       	private IntPtr self;

		/// <summary>
		/// Throws ObjectDisposedException once self is zero, which is the case after CloseHandle
		/// destroyed it or when InitSelf was never called.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException ("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

		/// <summary>
		/// Makes Dispose2 run its cleanup at most once, so repeated Dispose calls do nothing.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// When false, CloseHandle leaves self alone and InitSelf suppresses the finalizer.
		/// </summary>
		private bool autoDestroy = true;

        /// <summary>
        /// Raised by Dispose2 after OnDispose, so for an owning wrapper Handle is already zero when
        /// handlers run, while self is still intact.
        /// </summary>
        protected event Action Disposing;

		/// <summary>
		/// Attaches the INativeReference pointer; with autoDestroy false this object neither
		/// destroys it nor keeps a finalizer.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Destroys self only when this object owns it, then clears it so a second call does
		/// nothing.
		/// </summary>
		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy) {
				Material_Destruct (self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Runs the full cleanup and then suppresses the finalizer, so a disposed material does not
		/// print the undisposed warning.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose2 (true);
			GC.SuppressFinalize (this);
		}

        /// <summary>
        /// Public entry point that forwards to the explicit interface implementation, so both paths
        /// share the same cleanup.
        /// </summary>
        public void Dispose() { ((IDisposable)this).Dispose(); }

        /// <summary>
        /// Releases the native reference only for owning wrappers and clears Handle so it cannot be
        /// released twice; the resource token is released only when disposing is true.
        /// </summary>
        void OnDispose(bool disposing)
        {
            if (autoRelease && Handle != IntPtr.Zero) {
                Release(Handle);
                Handle = IntPtr.Zero;
            }
            // resourceHandle exists exactly when this wrapper became an owner, which is when
            // autoRelease is true.
            if (autoRelease && disposing)
                resourceHandle.Release();
        }

        /// <summary>
        /// Cleanup order: release the material reference, raise Disposing, then destroy self. An
        /// override that skips the base call loses that order and the once-only guard.
        /// </summary>
        protected virtual void Dispose2(bool disposing) {
            if (!disposed) {
                OnDispose(disposing);
                // Disposing handlers run only when disposing is true.
                if (disposing) {
                    var ev = Disposing;
                    if (ev != null) ev();
                }
                // self is destroyed last, after Disposing handlers had the chance to reach it
                // through INativeReference.Self.
                CloseHandle ();
                disposed = true;
            }
        }

		/// <summary>
		/// Only reports that a material reached finalization without Dispose; it releases nothing.
		/// Finalization stays registered only for owning wrappers with a nonzero handle (from the
		/// constructor or Grab) and is cancelled by Dispose or by InitSelf with autoDestroy false.
		/// </summary>
		~Material() {
			Console.WriteLine ("WARNING: Object of type Material was not disposed");
        }

        /// <summary>
        /// Converts the native UTF-8 name into a managed string through the shared marshaler
        /// instance.
        /// </summary>
        protected static string GetName_private(IntPtr material)
        {
            return (string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(Material_GetName_private(material));
        }

        /// <summary>
        /// When the marshaler produces a native UTF-8 buffer, the name is rebuilt from that buffer
        /// with Marshal.PtrToStringAnsi before the call, so the extern's default string marshalling
        /// receives a string built from the UTF-8 bytes; the buffer is freed only after the native
        /// call returns. Every helper below that passes a string follows this pattern.
        /// </summary>
        protected static void SetName_private(IntPtr material, string name)
        {
            IntPtr namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = namePtr == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(namePtr);
            Material_SetName_private(material, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
        }

        protected static string GetFileName_private(IntPtr material)
        {
            return (string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(Material_GetFileName_private(material));
        }

        protected static uint GetRendererUniqueID_private(IntPtr material)
        {
            return Material_GetRendererUniqueID_private(material);
        }

        protected static void SetValueInt_private(IntPtr material, int id, int value)
        {
            Material_SetValueInt_private(material, id, value);
        }

        protected static void SetValueFloat_private(IntPtr material, int id, float value)
        {
            Material_SetValueFloat_private(material, id, value);
        }

        /// <summary>
        /// value is a by-value parameter, so it is already a fixed stack variable and its address
        /// can be passed without pinning; the pointer is valid only for the duration of the native
        /// call.
        /// </summary>
        protected static void SetValueVector2_private(IntPtr material, int id, Vector2 value)
        {
            unsafe {
                IntPtr ptr = (IntPtr) (&value);
                Material_SetValueVector2_private(material, id, ptr);
            }
        }

        protected static void SetValueVector3_private(IntPtr material, int id, Vector3 value)
        {
            unsafe {
                IntPtr ptr = (IntPtr) (&value);
                Material_SetValueVector3_private(material, id, ptr);
            }
        }

        /// <summary>
        /// Vector4 is passed by value in the extern signature, so no pointer is needed, unlike
        /// Vector2 and Vector3.
        /// </summary>
        protected static void SetValueVector4_private(IntPtr material, int id, Vector4 value)
        {
            Material_SetValueVector4_private(material, id, value);
        }

        /// <summary>
        /// This overload calls Material_SetValueMatrix4_private; the IntPtr overload below goes to
        /// the separate Material_SetValueMatrix4_private0 export.
        /// </summary>
        protected static void SetValueMatrix4_private(IntPtr material, int id, Matrix4 value)
        {
            unsafe {
                IntPtr ptr = (IntPtr) (&value);
                Material_SetValueMatrix4_private(material, id, ptr);
            }
        }

        protected static void SetValueColor_private(IntPtr material, int id, Color value)
        {
            unsafe {
                IntPtr ptr = (IntPtr) (&value);
                Material_SetValueColor_private(material, id, ptr);
            }
        }

        protected static void SetValueColor32_private(IntPtr material, int id, Color32 value)
        {
            unsafe {
                IntPtr ptr = (IntPtr) (&value);
                Material_SetValueColor32_private(material, id, ptr);
            }
        }

        /// <summary>
        /// The array setters take a pointer the caller keeps pinned, plus an element count;
        /// MaterialParameter pins the managed array only for the length of the call.
        /// </summary>
        protected static void SetValueIntArray_private(IntPtr material, int id, IntPtr value, int count)
        {
            Material_SetValueIntArray_private(material, id, value, count);
        }

        protected static void SetValueFloatArray_private(IntPtr material, int id, IntPtr value, int count)
        {
            Material_SetValueFloatArray_private(material, id, value, count);
        }

        protected static void SetValueVector2Array_private(IntPtr material, int id, IntPtr value, int count)
        {
            Material_SetValueVector2Array_private(material, id, value, count);
        }

        protected static void SetValueVector3Array_private(IntPtr material, int id, IntPtr value, int count)
        {
            Material_SetValueVector3Array_private(material, id, value, count);
        }

        protected static void SetValueVector4Array_private(IntPtr material, int id, IntPtr value, int count)
        {
            Material_SetValueVector4Array_private(material, id, value, count);
        }

        /// <summary>
        /// Used by MaterialParameter.SetValue(Matrix4), which passes the address of its own
        /// by-value copy.
        /// </summary>
        protected static void SetValueMatrix4_private(IntPtr material, int id, IntPtr value)
        {
            Material_SetValueMatrix4_private0(material, id, value);
        }

        protected static void SetValueMatrix4Array_private(IntPtr material, int id, IntPtr value, int count)
        {
            Material_SetValueMatrix4Array_private(material, id, value, count);
        }

        protected static void SetValueFloatAtIndex_private(IntPtr material, int id, int index, float value)
        {
            Material_SetValueFloatAtIndex_private(material, id, index, value);
        }

        /// <summary>
        /// Same pattern as SetValueMatrix4_private: the address of the by-value copy is passed for
        /// one indexed element.
        /// </summary>
        protected static void SetValueMatrix4AtIndex_private(IntPtr material, int id, int index, Matrix4 value)
        {
            unsafe {
                IntPtr ptr = (IntPtr) (&value);
                Material_SetValueMatrix4AtIndex_private(material, id, index, ptr);
            }
        }

        protected static int GetValueInt_private(IntPtr material, int id)
        {
            return Material_GetValueInt_private(material, id);
        }

        protected static float GetValueFloat_private(IntPtr material, int id)
        {
            return Material_GetValueFloat_private(material, id);
        }

        /// <summary>
        /// The native side fills a zero-initialized stack copy through its address; any field it
        /// does not write stays zero.
        /// </summary>
        protected static Vector2 GetValueVector2_private(IntPtr material, int id)
        {
            Vector2 ret = new Vector2();
            unsafe {
                IntPtr intPtr = (IntPtr) (&ret);
                Material_GetValueVector2_private(material, id, intPtr);
            }
            return ret;
        }

        protected static Vector3 GetValueVector3_private(IntPtr material, int id)
        {
            Vector3 ret = new Vector3();
            unsafe {
                IntPtr intPtr = (IntPtr) (&ret);
                Material_GetValueVector3_private(material, id, intPtr);
            }
            return ret;
        }

        /// <summary>
        /// Returned by value, as the extern signature declares, so no out buffer is used.
        /// </summary>
        protected static Vector4 GetValueVector4_private(IntPtr material, int id)
        {
            return Material_GetValueVector4_private(material, id);
        }

        protected static Matrix4 GetValueMatrix4_private(IntPtr material, int id)
        {
            Matrix4 ret = new Matrix4();
            unsafe {
                IntPtr intPtr = (IntPtr) (&ret);
                Material_GetValueMatrix4_private(material, id, intPtr);
            }
            return ret;
        }

        protected static Color GetValueColor_private(IntPtr material, int id)
        {
            Color ret = new Color();
            unsafe {
                IntPtr intPtr = (IntPtr) (&ret);
                Material_GetValueColor_private(material, id, intPtr);
            }
            return ret;
        }

        protected static Color32 GetValueColor32_private(IntPtr material, int id)
        {
            Color32 ret = new Color32();
            unsafe {
                IntPtr intPtr = (IntPtr) (&ret);
                Material_GetValueColor32_private(material, id, intPtr);
            }
            return ret;
        }

        protected static void SetValueTexture_private(IntPtr material, int id, IntPtr texture)
        {
            Material_SetValueTexture_private(material, id, texture);
        }

        /// <summary>
        /// Returns the raw native texture pointer; MaterialParameter.GetTexture wraps a nonzero one
        /// in a Texture created with autoRelease false.
        /// </summary>
        protected static IntPtr GetValueTexture_private(IntPtr material, int id)
        {
            return Material_GetValueTexture_private(material, id);
        }

        protected static int GetSizeArray_private(IntPtr material, int id)
        {
            return Material_GetSizeArray_private(material, id);
        }

        protected static int GetValueIntArrayIndex_private(IntPtr material, int id, int index)
        {
            return Material_GetValueIntArrayIndex_private(material, id, index);
        }

        protected static float GetValueFloatArrayIndex_private(IntPtr material, int id, int index)
        {
            return Material_GetValueFloatArrayIndex_private(material, id, index);
        }

        protected static Vector2 GetValueVector2ArrayIndex_private(IntPtr material, int id, int index)
        {
            Vector2 ret = new Vector2();
            unsafe {
                IntPtr intPtr = (IntPtr) (&ret);
                Material_GetValueVector2ArrayIndex_private(material, id, index, intPtr);
            }
            return ret;
        }

        protected static Vector3 GetValueVector3ArrayIndex_private(IntPtr material, int id, int index)
        {
            Vector3 ret = new Vector3();
            unsafe {
                IntPtr intPtr = (IntPtr) (&ret);
                Material_GetValueVector3ArrayIndex_private(material, id, index, intPtr);
            }
            return ret;
        }

        protected static Vector4 GetValueVector4ArrayIndex_private(IntPtr material, int id, int index)
        {
            return Material_GetValueVector4ArrayIndex_private(material, id, index);
        }

        protected static Matrix4 GetValueMatrix4ArrayIndex_private(IntPtr material, int id, int index)
        {
            Matrix4 ret = new Matrix4();
            unsafe {
                IntPtr intPtr = (IntPtr) (&ret);
                Material_GetValueMatrix4ArrayIndex_private(material, id, index, intPtr);
            }
            return ret;
        }

        /// <summary>
        /// The whole-array getters write into memory the caller sized from GetSizeArray_private and
        /// pass the native int result through unchanged.
        /// </summary>
        protected static int GetValueIntArray_private(IntPtr material, int id, IntPtr array)
        {
            return Material_GetValueIntArray_private(material, id, array);
        }

        protected static int GetValueFloatArray_private(IntPtr material, int id, IntPtr array)
        {
            return Material_GetValueFloatArray_private(material, id, array);
        }

        protected static int GetValueVector2Array_private(IntPtr material, int id, IntPtr array)
        {
            return Material_GetValueVector2Array_private(material, id, array);
        }

        protected static int GetValueVector3Array_private(IntPtr material, int id, IntPtr array)
        {
            return Material_GetValueVector3Array_private(material, id, array);
        }

        protected static int GetValueVector4Array_private(IntPtr material, int id, IntPtr array)
        {
            return Material_GetValueVector4Array_private(material, id, array);
        }

        protected static int GetValueMatrix4Array_private(IntPtr material, int id, IntPtr array)
        {
            return Material_GetValueMatrix4Array_private(material, id, array);
        }

        /// <summary>
        /// Public reference-count helpers; Grab calls AddRef once and OnDispose calls Release once
        /// for each owning wrapper.
        /// </summary>
        public static void AddRef(IntPtr material)
        {
            Material_AddRef(material);
        }

        public static void Release(IntPtr material)
        {
            Material_Release(material);
        }

        protected static glitch.video.E_SHADER_PARAMETER_VALUE_TYPE GetValueType_private(IntPtr material, int id)
        {
            return Material_GetValueType_private(material, id);
        }

        protected static int GetParameterCount_private(IntPtr material)
        {
            return Material_GetParameterCount_private(material);
        }

        /// <summary>
        /// Maps a parameter id back to its name; GetParameters, GetTechniqueParameters and
        /// MaterialParameter.GetMetadata rely on it.
        /// </summary>
        protected static string GetParameterName_private(IntPtr material, int id)
        {
            return (string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(Material_GetParameterName_private(material, id));
        }

        protected static GlitchTechniqueAttributeDescriptor GetTechniqueAttributeDescriptor_private(IntPtr material, int technique)
        {
            return Material_GetTechniqueAttributeDescriptor_private(material, technique);
        }

        protected static int GetTechniqueParameterCount_private(IntPtr material, int technique)
        {
            return Material_GetTechniqueParameterCount_private(material, technique);
        }

        protected static int GetTechniqueParameter_private(IntPtr material, int technique, int index)
        {
            return Material_GetTechniqueParameter_private(material, technique, index);
        }

        protected static int GetTechniqueCount_private(IntPtr material)
        {
            return Material_GetTechniqueCount_private(material);
        }

        /// <summary>
        /// Converts the name with the same UTF-8 round trip as SetName_private; the
        /// CurrentTechnique setter treats a result of -1 as not found.
        /// </summary>
        protected static int GetTechniqueId_private(IntPtr material, string name)
        {
            IntPtr namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = namePtr == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(namePtr);
            int result = Material_GetTechniqueId_private(material, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return result;
        }

        protected static IntPtr GetTechniqueName_private(IntPtr material, int id)
        {
            return Material_GetTechniqueName_private(material, id);
        }

        protected static IntPtr GetEffectiveTechniqueName_private(IntPtr material, int id)
        {
            return Material_GetEffectiveTechniqueName_private(material, id);
        }

        protected static void SetCurrentTechnique_private(IntPtr material, int id)
        {
            Material_SetCurrentTechnique_private(material, id);
        }

        protected static int GetCurrentTechnique_private(IntPtr material)
        {
            return Material_GetCurrentTechnique_private(material);
        }

        protected static int GetEffectiveTechnique_private(IntPtr material)
        {
            return Material_GetEffectiveTechnique_private(material);
        }

        protected static int GetTechniqueModifierCount_private(IntPtr material)
        {
            return Material_GetTechniqueModifierCount_private(material);
        }

        protected static int GetTechniqueModifierId_private(IntPtr material, string name)
        {
            IntPtr namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = namePtr == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(namePtr);
            int result = Material_GetTechniqueModifierId_private(material, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return result;
        }

        protected static void SetTechniqueModifierEnabled_private(IntPtr material, int id, [MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            Material_SetTechniqueModifierEnabled_private(material, id, enabled);
        }

        protected static bool GetTechniqueModifierEnabled_private(IntPtr material, int id)
        {
            return Material_GetTechniqueModifierEnabled_private(material, id);
        }

        protected static IntPtr GetTechniqueModifierName_private(IntPtr material, int id)
        {
            return Material_GetTechniqueModifierName_private(material, id);
        }

        protected static bool HasTechniqueShaderCompiled_private(IntPtr material, int id)
        {
            return Material_HasTechniqueShaderCompiled_private(material, id);
        }

        /// <summary>
        /// Shared by both branches of GetParameter, which truncate the result to short before
        /// comparing it with -1.
        /// </summary>
        protected static int GetParameterId_private(IntPtr material, string name)
        {
            IntPtr namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = namePtr == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(namePtr);
            int result = Material_GetParameterId_private(material, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return result;
        }

        /// <summary>
        /// Global lookup with no material; GetGlobalParameter and RemoveGlobalParameter both
        /// compare its short-truncated result with -1.
        /// </summary>
        protected static int GetGlobalParameterId_private(string name)
        {
            IntPtr namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = namePtr == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(namePtr);
            int result = Material_GetGlobalParameterId_private(name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return result;
        }

        protected static void RemoveGlobalParameter_private(int id)
        {
            Material_RemoveGlobalParameter_private(id);
        }

        /// <summary>
        /// Registers a global parameter and returns its native id, which AddGlobalParameter wraps
        /// directly in a MaterialParameter.
        /// </summary>
        protected static int AddGlobalParameter_private(string name, EShaderParameterType type, int count)
        {
            IntPtr namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = namePtr == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(namePtr);
            int result = Material_AddGlobalParameter_private(name, type, count);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);
            return result;
        }

        protected static IntPtr CreateDefaultMaterial_private(glitch.video.E_MATERIAL_TYPE materialType)
        {
            return Material_CreateDefaultMaterial_private(materialType);
        }

        protected static IntPtr CreateMaterialFromFile_private(string fileName)
        {
            IntPtr fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            fileName = fileNamePtr == IntPtr.Zero ? fileName : Marshal.PtrToStringAnsi(fileNamePtr);
            IntPtr result = Material_CreateMaterialFromFile_private(fileName);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
            return result;
        }

        protected static IntPtr CreateMaterialClone_private(IntPtr material)
        {
            return Material_CreateMaterialClone_private(material);
        }

        protected static string GetTechniqueLastLog_private(IntPtr material, int id)
        {
            return (string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(Material_GetTechniqueLastLog_private(material, id));
        }

        /// <summary>
        /// Returns the shader list as a managed string, possibly null, which ShaderNames treats as
        /// no shaders.
        /// </summary>
        protected static string GetMaterialShaders_private(string fileName)
        {
            IntPtr fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            fileName = fileNamePtr == IntPtr.Zero ? fileName : Marshal.PtrToStringAnsi(fileNamePtr);
            string result = (string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(Material_GetMaterialShaders_private(fileName));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
            return result;
        }

        /// <summary>
        /// Raw metadata text for one file; MetadataHandler treats null, empty or whitespace-only
        /// text as no metadata.
        /// </summary>
        protected static string GetMetadata_private(string fileName)
        {
            IntPtr fileNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            fileName = fileNamePtr == IntPtr.Zero ? fileName : Marshal.PtrToStringAnsi(fileNamePtr);
            string result = (string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(Material_GetMetadata_private(fileName));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fileNamePtr);
            return result;
        }

        /// <summary>
        /// The protected static wrappers from here down to CopyFrom_private forward one to one to
        /// the matching extern with no added logic.
        /// </summary>
        protected static bool GetBlendEnabled_private(IntPtr material)
        {
            return Material_GetBlendEnabled_private(material);
        }

        protected static void SetBlendEnabled_private(IntPtr material, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            Material_SetBlendEnabled_private(material, value);
        }

        protected static Blend GetSourceBlend_private(IntPtr material)
        {
            return Material_GetSourceBlend_private(material);
        }

        protected static void SetSourceBlend_private(IntPtr material, Blend value)
        {
            Material_SetSourceBlend_private(material, value);
        }

        protected static Blend GetDestBlend_private(IntPtr material)
        {
            return Material_GetDestBlend_private(material);
        }

        protected static void SetDestBlend_private(IntPtr material, Blend value)
        {
            Material_SetDestBlend_private(material, value);
        }

        protected static BlendFunction GetBlendFunction_private(IntPtr material)
        {
            return Material_GetBlendFunction_private(material);
        }

        protected static void SetBlendFunction_private(IntPtr material, BlendFunction value)
        {
            Material_SetBlendFunction_private(material, value);
        }

        protected static CullMode GetCullMode_private(IntPtr material)
        {
            return Material_GetCullMode_private(material);
        }

        protected static void SetCullMode_private(IntPtr material, CullMode value)
        {
            Material_SetCullMode_private(material, value);
        }

        protected static bool GetDepthTestEnabled_private(IntPtr material)
        {
            return Material_GetDepthTestEnabled_private(material);
        }

        protected static void SetDepthTestEnabled_private(IntPtr material, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            Material_SetDepthTestEnabled_private(material, value);
        }

        protected static bool GetDepthWriteEnabled_private(IntPtr material)
        {
            return Material_GetDepthWriteEnabled_private(material);
        }

        protected static void SetDepthWriteEnabled_private(IntPtr material, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            Material_SetDepthWriteEnabled_private(material, value);
        }

        protected static CompareFunction GetDepthFunction_private(IntPtr material)
        {
            return Material_GetDepthFunction_private(material);
        }

        protected static void SetDepthFunction_private(IntPtr material, CompareFunction value)
        {
            Material_SetDepthFunction_private(material, value);
        }

        protected static PolygonMode GetPolygonMode_private(IntPtr material)
        {
            return Material_GetPolygonMode_private(material);
        }

        protected static void SetPolygonMode_private(IntPtr material, PolygonMode value)
        {
            Material_SetPolygonMode_private(material, value);
        }

        protected static DepthOffset GetDepthOffset_private(IntPtr material)
        {
            return Material_GetDepthOffset_private(material);
        }

        protected static void SetDepthOffset_private(IntPtr material, DepthOffset value)
        {
            Material_SetDepthOffset_private(material, value);
        }

        protected static float GetLineWidth_private(IntPtr material)
        {
            return Material_GetLineWidth_private(material);
        }

        protected static void SetLineWidth_private(IntPtr material, float value)
        {
            Material_SetLineWidth_private(material, value);
        }

        protected static float GetPointSize_private(IntPtr material)
        {
            return Material_GetPointSize_private(material);
        }

        protected static void SetPointSize_private(IntPtr material, float value)
        {
            Material_SetPointSize_private(material, value);
        }

        protected static bool GetStencilTestEnabled_private(IntPtr material)
        {
            return Material_GetStencilTestEnabled_private(material);
        }

        protected static void SetStencilTestEnabled_private(IntPtr material, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            Material_SetStencilTestEnabled_private(material, value);
        }

        protected static void SetStencilFunc_private(IntPtr material, CompareFunction value)
        {
            Material_SetStencilFunc_private(material, value);
        }

        protected static CompareFunction GetStencilFunc_private(IntPtr material)
        {
            return Material_GetStencilFunc_private(material);
        }

        protected static void SetStencilFuncRef_private(IntPtr material, int value)
        {
            Material_SetStencilFuncRef_private(material, value);
        }

        protected static int GetStencilFuncRef_private(IntPtr material)
        {
            return Material_GetStencilFuncRef_private(material);
        }

        protected static void SetStencilFuncMask_private(IntPtr material, int value)
        {
            Material_SetStencilFuncMask_private(material, value);
        }

        protected static int GetStencilFuncMask_private(IntPtr material)
        {
            return Material_GetStencilFuncMask_private(material);
        }

        protected static void SetStencilOpFail_private(IntPtr material, StencilOperation value)
        {
            Material_SetStencilOpFail_private(material, value);
        }

        protected static StencilOperation GetStencilOpFail_private(IntPtr material)
        {
            return Material_GetStencilOpFail_private(material);
        }

        protected static void SetStencilOpZFail_private(IntPtr material, StencilOperation value)
        {
            Material_SetStencilOpZFail_private(material, value);
        }

        protected static StencilOperation GetStencilOpZFail_private(IntPtr material)
        {
            return Material_GetStencilOpZFail_private(material);
        }

        protected static void SetStencilOpZPass_private(IntPtr material, StencilOperation value)
        {
            Material_SetStencilOpZPass_private(material, value);
        }

        protected static StencilOperation GetStencilOpZPass_private(IntPtr material)
        {
            return Material_GetStencilOpZPass_private(material);
        }

        protected static void SetStencilMask_private(IntPtr material, int value)
        {
            Material_SetStencilMask_private(material, value);
        }

        protected static int GetStencilMask_private(IntPtr material)
        {
            return Material_GetStencilMask_private(material);
        }

        protected static void CopyFrom_private(IntPtr material, IntPtr otherMaterial)
        {
            Material_CopyFrom_private(material, otherMaterial);
        }

        /// <summary>
        /// Public static pass-throughs for callers that hold only a raw material pointer; each
        /// returns the native result unchanged.
        /// </summary>
        public static uint GetRendererHashCode(IntPtr material) {
            return Material_GetRendererHashCode(material);
        }

        public static ulong GetMaterialHashCode(IntPtr material) {
            return Material_GetMaterialHashCode(material);
        }

        public static int Compare(IntPtr left, IntPtr right) {
            return Material_Compare(left, right);
        }

        public static IntPtr GetUserData(IntPtr material) {
            return Material_GetUserData(material);
        }

        /// <summary>
        /// The color's stack address and the converted name both stay valid until the native call
        /// returns; the name buffer is freed afterwards.
        /// </summary>
        protected static IntPtr CreateDiagnosticMaterial_private(string matRendererName, Color32 color, [MarshalAs(UnmanagedType.U1)] bool wireframe)
        {
            unsafe {
                IntPtr ptr = (IntPtr) (&color);
                IntPtr matRendererNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(matRendererName);
                matRendererName = matRendererNamePtr == IntPtr.Zero ? matRendererName : Marshal.PtrToStringAnsi(matRendererNamePtr);
                IntPtr result = Material_CreateDiagnosticMaterial_private(matRendererName, ptr, wireframe);
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(matRendererNamePtr);
                return result;
            }
        }

        /// <summary>
        /// All three strings are converted before the call, and their buffers are freed only after
        /// it, in the order they were created.
        /// </summary>
        protected static IntPtr CreateMaterialRendererFromShaders_private(string matRendererName, string vertexShaderFilename, string fragmentShaderFilename, [MarshalAs(UnmanagedType.U1)] bool unique)
        {
            IntPtr matRendererNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(matRendererName);
            matRendererName = matRendererNamePtr == IntPtr.Zero ? matRendererName : Marshal.PtrToStringAnsi(matRendererNamePtr);
            IntPtr vertexShaderFilenamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(vertexShaderFilename);
            vertexShaderFilename = vertexShaderFilenamePtr == IntPtr.Zero ? vertexShaderFilename : Marshal.PtrToStringAnsi(vertexShaderFilenamePtr);
            IntPtr fragmentShaderFilenamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fragmentShaderFilename);
            fragmentShaderFilename = fragmentShaderFilenamePtr == IntPtr.Zero ? fragmentShaderFilename : Marshal.PtrToStringAnsi(fragmentShaderFilenamePtr);
            IntPtr result = Material_CreateMaterialRendererFromShaders_private(matRendererName, vertexShaderFilename, fragmentShaderFilename, unique);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(matRendererNamePtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(vertexShaderFilenamePtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(fragmentShaderFilenamePtr);
            return result;
        }

        /// <summary>
        /// Numeric values follow declaration order starting at 0 and are passed straight to the
        /// native AddGlobalParameter, so inserting or reordering members changes what the native
        /// side receives.
        /// </summary>
        public enum EShaderParameterType {
            Int,
            Float,
            Vector2,
            Vector3,
            Vector4,
            Matrix4,
            Texture2D,
            Texture2DArray,
            Texture3D,
            TextureCube,
            Color,
            Color32,
        }

        /// <summary>
        /// Handle to one named technique modifier; it captures the material's Handle and the
        /// modifier id once at construction and does not hold the Material object itself.
        /// </summary>
        public class TechniqueModifier {
            internal TechniqueModifier(Material material, string name) {
                materialHandle = material.Handle;
                Name = name;
                // Resolved once by name; InitModifiers only passes names the native side listed
                // for this material.
                this.modifierId = GetTechniqueModifierId_private(materialHandle, name);
            }
            IntPtr materialHandle;
            int modifierId;

            public string Name { get; private set; }

            /// <summary>
            /// Reads and writes the native flag on every access; no value is cached on the managed
            /// side.
            /// </summary>
            public bool Enabled {
                get { return Material_GetTechniqueModifierEnabled_private(materialHandle, modifierId); }
                set { Material_SetTechniqueModifierEnabled_private(materialHandle, modifierId, value); }
            }
        }

        /// <summary>
        /// Parses a material's metadata text into three lookups: material-level keys, per-technique
        /// keys and per-parameter keys. Each line is split on underscores, a missing value field
        /// means the value "true", and a later line overwrites an earlier one with the same key. A
        /// kind that never appears keeps its dictionary null, and its getter returns null.
        /// </summary>
        class MetadataHandler {
            Dictionary<string, string> MaterialMetadata;
            Dictionary<string, Dictionary<string, string>> TechniqueMetadata;
            Dictionary<string, Dictionary<string, string>> ParameterMetadata;

            public MetadataHandler(string metadata) {
                // Null, empty or whitespace-only text leaves all three dictionaries null, so every
                // getter returns null.
                var m = metadata?.Trim();
                if (string.IsNullOrEmpty(m))
                    return;
                foreach (var line in m.Split('\n')) {
                    // Each line needs enough fields for its form: three for M_, T_ and P_ lines
                    // and two for unprefixed ones; a shorter line, an empty one included, throws
                    // IndexOutOfRangeException. Fields after the value are ignored, so a value
                    // cannot itself contain an underscore.
                    var fields = line.Split('_');
                    string value = "true"; // defaults to the attribute being true
                    if (line.StartsWith("M_", StringComparison.Ordinal)) {
                        if (MaterialMetadata == null)
                            MaterialMetadata = new Dictionary<string, string>();
                        // Material keys join the first two fields after the prefix, so M_a_b_2
                        // stores key a_b with value 2, and M_a_b stores it with true.
                        string k = fields[1] + "_" + fields[2];
                        if (fields.Length > 3)
                            value = fields[3];
                        MaterialMetadata[k] = value;
                    } else if (line.StartsWith("T_", StringComparison.Ordinal)) {
                        if (TechniqueMetadata == null)
                            TechniqueMetadata = new Dictionary<string, Dictionary<string, string>>();
                        // T_Shadow_cast stores cast = true under technique Shadow, and
                        // T_Shadow_bias_2 stores bias = 2 there.
                        string technique = fields[1];
                        Dictionary<string, string> d;
                        if (!TechniqueMetadata.TryGetValue(technique, out d))
                            TechniqueMetadata[technique] = d = new Dictionary<string, string>();
                        string k = fields[2];
                        if (fields.Length > 3)
                            value = fields[3];
                        d[k] = value;
                    } else {
                        string parameter, key;
                        if (line.StartsWith("P_", StringComparison.Ordinal)) {
                            parameter = fields[1];
                            key = fields[2];
                            if (fields.Length > 3)
                                value = fields[3];
                        } else {
                            parameter = fields[0];
                            key = fields[1];
                            if (fields.Length > 2)
                                value = fields[2];
                        }
                        if (ParameterMetadata == null)
                            ParameterMetadata =new Dictionary<string, Dictionary<string, string>>();
                        Dictionary<string, string> d;
                        if (!ParameterMetadata.TryGetValue(parameter, out d))
                            ParameterMetadata[parameter] = d = new Dictionary<string, string>();
                        d[key] = value;
                    }
                }
            }

            /// <summary>
            /// Two-level lookup that returns null when either the technique or the key is missing.
            /// </summary>
            public string GetTechniqueMetadata(string technique, string name) {
                string ret = null;
                Dictionary<string, string> d;
                if (TechniqueMetadata != null && TechniqueMetadata.TryGetValue(technique, out d))
                    d.TryGetValue(name, out ret);
                return ret;
            }

            public string GetMaterialMetadata(string material) {
                string ret = null;
                if (MaterialMetadata != null)
                    MaterialMetadata.TryGetValue(material, out ret);
                return ret;
            }

            public string GetParameterMetadata(string parameter, string name) {
                string ret = null;
                Dictionary<string, string> d;
                if (ParameterMetadata != null && ParameterMetadata.TryGetValue(parameter, out d))
                    d.TryGetValue(name, out ret);
                return ret;
            }
        }

        /// <summary>
        /// Null object returned for parameters a material does not have: setters do nothing, value
        /// getters return zero or default structs, array, texture and type getters return null, and
        /// IsValid is false so HasParameter can tell it apart.
        /// </summary>
        class NullMaterialParameter : IMaterialParameter
        {
            public bool IsValid
            {
                get { return false; }
            }

            public bool IsGlobal { get { return false; } }

            public void SetValue(int value)
            {
            }

            public void SetValue(float value)
            {
            }

            public void SetValue(Vector2 value)
            {
            }

            public void SetValue(Vector3 value)
            {
            }

            public void SetValue(Vector4 value)
            {
            }

            public void SetValue(Matrix4 value)
            {
            }

            public void SetValue(Color value)
            {
            }

            public void SetValue(Color32 value)
            {
            }

            public void SetValue(Texture value)
            {
            }

            public void SetValue(int[] value)
            {
            }

            public void SetValue(float[] value)
            {
            }

            public void SetValue(Vector2[] value)
            {
            }

            public void SetValue(Vector3[] value)
            {
            }

            public void SetValue(Vector4[] value)
            {
            }

            public void SetValue(Matrix4[] value)
            {
            }

            public void SetValueTexture(IntPtr value)
            {
            }

            public void SetValueFloatAtIndex(float value, int index)
            {
            }

            public void SetValueMatrix4AtIndex(Matrix4 value, int index)
            {
            }

            public int GetInt()
            {
                return 0;
            }

            public float GetFloat()
            {
                return 0f;
            }

            public Vector2 GetVector2()
            {
                return new Vector2();
            }

            public Vector3 GetVector3()
            {
                return new Vector3();
            }

            public Vector4 GetVector4()
            {
                return new Vector4();
            }

            public Matrix4 GetMatrix4()
            {
                return new Matrix4();
            }

            public Color GetColor()
            {
                return new Color();
            }

            public Color32 GetColor32()
            {
                return new Color32();
            }

            public Texture GetTexture()
            {
                return null;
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

            /// <summary>
            /// Zero, so a loop bounded by this size runs no iterations.
            /// </summary>
            public int GetArraySize()
            {
                return 0;
            }

            public float GetValueFloatArrayIndex(int index)
            {
                return 0f;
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

            public Type GetValueType()
            {
                return null;
            }

            public string GetMetadata(string key) {
                return null;
            }
        }

        /// <summary>
        /// Live view of one shader parameter: every get and set goes to the native side through the
        /// stored handle and id, with no managed copy of the value. The handle is taken from the
        /// material at construction, and a null material gives a global parameter with handle zero.
        /// </summary>
        class MaterialParameter : IMaterialParameter
        {
            public MaterialParameter(Material material, int id)
            {
                this.material = material;
                this.materialHandle = material != null ? material.Handle : IntPtr.Zero;
                this.id = id;
            }

            private int id;
            private Material material;
            private IntPtr materialHandle;

            /// <summary>
            /// Single instance shared by every lookup, which lets AddGlobalParameter detect a miss
            /// with ==.
            /// </summary>
            private static readonly NullMaterialParameter nullParameter = new NullMaterialParameter();

            public static NullMaterialParameter NullParameter
            {
                get
                {
                    return nullParameter;
                }
            }

            public bool IsValid
            {
                get { return true; }
            }

            /// <summary>
            /// Global parameters are created with a null material, which leaves the handle zero.
            /// </summary>
            public bool IsGlobal { get { return materialHandle == IntPtr.Zero; } }

            public void SetValue(int value)
            {
                Material_SetValueInt_private(materialHandle, id, value);
            }

            public void SetValue(float value)
            {
                Material_SetValueFloat_private(materialHandle, id, value);
            }

            public void SetValue(Vector2 value)
            {
                SetValueVector2_private(materialHandle, id, value);
            }

            public void SetValue(Vector3 value)
            {
                SetValueVector3_private(materialHandle, id, value);
            }

            public void SetValue(Vector4 value)
            {
                Material_SetValueVector4_private(materialHandle, id, value);
            }

            public void SetValue(Color value)
            {
                SetValueColor_private(materialHandle, id, value);
            }

            public void SetValue(Color32 value)
            {
                SetValueColor32_private(materialHandle, id, value);
            }

            public void SetValue(Texture value)
            {
                // A null texture is sent as a zero pointer.
                Material_SetValueTexture_private(materialHandle, id, value != null ? value.Handle : IntPtr.Zero);
            }

            public void SetValue(int[] value)
            {
                // fixed pins the array only for the duration of the native call, and value.Length
                // supplies the element count passed with it.
                unsafe {
                    fixed (int* ptr = value) {
                        Material_SetValueIntArray_private(materialHandle, id, (IntPtr)ptr, value.Length);
                    }
                }
            }

            public void SetValue(float[] value)
            {
                unsafe {
                    fixed (float* ptr = value) {
                        Material_SetValueFloatArray_private(materialHandle, id, (IntPtr)ptr, value.Length);
                    }
                }
            }

            public void SetValue(Vector2[] value)
            {
                unsafe {
                    fixed (Vector2* ptr = value) {
                        Material_SetValueVector2Array_private(materialHandle, id, (IntPtr)ptr, value.Length);
                    }
                }
            }

            public void SetValue(Vector3[] value)
            {
                unsafe {
                    fixed (Vector3* ptr = value) {
                        Material_SetValueVector3Array_private(materialHandle, id, (IntPtr)ptr, value.Length);
                    }
                }
            }

            public void SetValue(Vector4[] value)
            {
                unsafe {
                    fixed (Vector4* ptr = value) {
                        Material_SetValueVector4Array_private(materialHandle, id, (IntPtr)ptr, value.Length);
                    }
                }
            }

            public void SetValue(Matrix4 value)
            {
                unsafe {
                    // Passes the address of this by-value copy through the IntPtr overload, which
                    // uses the Material_SetValueMatrix4_private0 export.
                    SetValueMatrix4_private(materialHandle, id, (IntPtr) (&value));
                }
            }

            public void SetValue(Matrix4[] value)
            {
                unsafe {
                    fixed (Matrix4* ptr = value) {
                        Material_SetValueMatrix4Array_private(materialHandle, id, (IntPtr)ptr, value.Length);
                    }
                }
            }

            public void SetValueFloatAtIndex(float value, int index)
            {
                Material_SetValueFloatAtIndex_private(materialHandle, id, index, value);
            }

            public void SetValueMatrix4AtIndex(Matrix4 value, int index)
            {
                SetValueMatrix4AtIndex_private(materialHandle, id, index, value);
            }

            public void SetValueTexture(IntPtr value)
            {
                Material_SetValueTexture_private(materialHandle, id, value);
            }

            public int GetInt()
            {
                return Material_GetValueInt_private(materialHandle, id);
            }

            public float GetFloat()
            {
                return Material_GetValueFloat_private(materialHandle, id);
            }

            public Vector2 GetVector2()
            {
                return GetValueVector2_private(materialHandle, id);
            }

            public Vector3 GetVector3()
            {
                return GetValueVector3_private(materialHandle, id);
            }

            public Vector4 GetVector4()
            {
                return Material_GetValueVector4_private(materialHandle, id);
            }

            public Matrix4 GetMatrix4()
            {
                return GetValueMatrix4_private(materialHandle, id);
            }

            public Color GetColor()
            {
                return GetValueColor_private(materialHandle, id);
            }

            public Color32 GetColor32()
            {
                return GetValueColor32_private(materialHandle, id);
            }

            /// <summary>
            /// Each call wraps the pointer in a new Texture created with autoRelease false; a zero
            /// pointer gives null.
            /// </summary>
            public Texture GetTexture()
            {
                IntPtr ptr = Material_GetValueTexture_private(materialHandle, id);
                if (ptr != IntPtr.Zero)
                    return Texture.FromHandle(ptr, false);
                return null;
            }

            public int GetArraySize()
            {
                return Material_GetSizeArray_private(materialHandle, id);
            }

            public float[] GetFloatArray()
            {
                // The array is sized from the native element count first, and the native side then
                // fills it through the pinned first element.
                float[] value = new float[GetArraySize()];
                unsafe {
                    fixed (float* valueptr = &value[0]) {
                        Material_GetValueFloatArray_private(materialHandle, id, (IntPtr)valueptr);
                    }
                }
                return value;
            }

            public int[] GetIntArray()
            {
                int[] value = new int[GetArraySize()];
                unsafe {
                    fixed (int* valueptr = &value[0]) {
                        Material_GetValueIntArray_private(materialHandle, id, (IntPtr)valueptr);
                    }
                }
                return value;
            }

            public Vector2[] GetVector2Array()
            {
                Vector2[] value = new Vector2[GetArraySize()];
                unsafe {
                    fixed (Vector2* valueptr = &value[0]) {
                        Material_GetValueVector2Array_private(materialHandle, id, (IntPtr)valueptr);
                    }
                }
                return value;
            }

            public Vector3[] GetVector3Array()
            {
                Vector3[] value = new Vector3[GetArraySize()];
                unsafe {
                    fixed (Vector3* valueptr = &value[0]) {
                        Material_GetValueVector3Array_private(materialHandle, id, (IntPtr)valueptr);
                    }
                }
                return value;
            }

            public Vector4[] GetVector4Array()
            {
                Vector4[] value = new Vector4[GetArraySize()];
                unsafe {
                    fixed (Vector4* valueptr = &value[0]) {
                        Material_GetValueVector4Array_private(materialHandle, id, (IntPtr)valueptr);
                    }
                }
                return value;
            }

            public Matrix4[] GetMatrix4Array()
            {
                Matrix4[] value = new Matrix4[GetArraySize()];
                unsafe {
                    fixed (Matrix4* valueptr = &value[0]) {
                        Material_GetValueMatrix4Array_private(materialHandle, id, (IntPtr)valueptr);
                    }
                }
                return value;
            }

            public float GetValueFloatArrayIndex(int index)
            {
                return Material_GetValueFloatArrayIndex_private(materialHandle, id, index);
            }

            public int GetValueIntArrayIndex(int index)
            {
                return Material_GetValueIntArrayIndex_private(materialHandle, id, index);
            }

            public Vector2 GetValueVector2ArrayIndex(int index)
            {
                return GetValueVector2ArrayIndex_private(materialHandle, id, index);
            }

            public Vector3 GetValueVector3ArrayIndex(int index)
            {
                return GetValueVector3ArrayIndex_private(materialHandle, id, index);
            }

            public Vector4 GetValueVector4ArrayIndex(int index)
            {
                return Material_GetValueVector4ArrayIndex_private(materialHandle, id, index);
            }

            public Matrix4 GetValueMatrix4ArrayIndex(int index)
            {
                return GetValueMatrix4ArrayIndex_private(materialHandle, id, index);
            }

            /// <summary>
            /// Maps the native value type to a managed type through GlitchTypeToType, which returns
            /// null for unmapped types.
            /// </summary>
            public Type GetValueType()
            {
                return GlitchTypeToType(Material_GetValueType_private(materialHandle, id));
            }

            /// <summary>
            /// ESPVT_COLOR maps to Color32 and ESPVT_COLOR_FLOAT to Color; any native type without
            /// a case here yields null, and there is no case for int or float arrays.
            /// </summary>
            private static Type GlitchTypeToType(glitch.video.E_SHADER_PARAMETER_VALUE_TYPE glitchType)
            {
                switch (glitchType)
                {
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
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_COLOR:
                        return typeof(Color32);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_COLOR_FLOAT:
                        return typeof(Color);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_TEXTURE_SAMPLER_2D:
                        return typeof(Texture2D);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_TEXTURE_SAMPLER_2D_ARRAY:
                        return typeof(Texture2DArray);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_TEXTURE_SAMPLER_3D:
                        return typeof(Texture3D);
                    case glitch.video.E_SHADER_PARAMETER_VALUE_TYPE.ESPVT_TEXTURE_SAMPLER_CUBE:
                        return typeof(TextureCube);
                }
                return null;
            }

            /// <summary>
            /// Global parameters have no material and return null; otherwise the id is turned back
            /// into its parameter name and looked up in the owning material's metadata, which may
            /// trigger the first metadata load for that file.
            /// </summary>
            public string GetMetadata(string key) {
                return material?.GetParameterMetadata(GetParameterName_private(materialHandle, id), key);
            }
        }
    }
}
