/*
 * Declares the C entry points in the nativeengine library that back the lightmap component. Every
 * import uses the cdecl convention. All except Construct take the native object's handle as their
 * first argument, and Construct returns a new handle. Booleans cross the boundary as single bytes.
 * Structs such as rectangles, positions and colors are passed as pointers to managed locals, and
 * native strings come back as raw pointers that the managed wrappers decode as UTF-8. The imports
 * are private, so only this class's wrappers call them.
 */
namespace Ixtarex.Engine {
    using System;
    using System.Runtime.InteropServices;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Templates;
    using Ixtarex.Util;

    public partial class LightmapComponent {

        /// <summary>
        /// Frees the native object. CloseHandle calls it only when the instance owns the handle,
        /// then zeroes the field so it is never called twice for the same handle.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_Destruct",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_Destruct(System.IntPtr self);

        /// <summary>
        /// Creates a native object and returns its handle, which ConstructNative stores through
        /// InitSelf as an owned handle, without a zero check.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_Construct",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr LightmapComponent_Construct();

        /// <summary>
        /// Receives the native handle of the owning GameObject when OnCreate assigns Owner_private.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_SetOwner_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_SetOwner_private(System.IntPtr self, System.IntPtr gameObjectOwner);

        /// <summary>
        /// The string uses the default DllImport string marshaling. The wrapper passes a string it
        /// has already run through the UTF-8 marshaler and PtrToStringAnsi.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_SetOutputFilePath_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_SetOutputFilePath_private(System.IntPtr self, System.String outputFilePath);

        /// <summary>
        /// Declared as returning IntPtr, not string, so the interop marshaler takes no ownership of
        /// the returned buffer. GetCacheDirPath decodes it with the UTF-8 marshaler.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetCacheDirPath",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr LightmapComponent_GetCacheDirPath(System.IntPtr self);

        /// <summary>
        /// Opens an assignment batch for the given lightmap path. DoAssignLightmaps pairs it with
        /// the End call in a finally block.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_BeginAssignLightmap_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_BeginAssignLightmap_private(System.IntPtr self, System.String lightmapFilePath);

        /// <summary>
        /// Called once per InstanceInfo inside a batch. irradiance and directional are texture
        /// handles or zero, and textureIdx is the array layer, which is 0 outside texture-array
        /// mode.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_AssignLightmap_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_AssignLightmap_private(System.IntPtr self, System.IntPtr snc, System.Int32 renderData, System.IntPtr irradiance, System.IntPtr directional, System.Int32 uvOffset, System.Int32 uvCount, System.Int32 textureIdx);

        /// <summary>
        /// Closes the batch. It runs even when an assignment inside the batch throws.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_EndAssignLightmap_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_EndAssignLightmap_private(System.IntPtr self);

        /// <summary>
        /// BuildExecutorType is declared over int, so it crosses as a 32-bit value.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ResetPrecompute_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_ResetPrecompute_private(System.IntPtr self, Ixtarex.Engine.LightmapComponent.BuildExecutorType buildExecutor);

        /// <summary>
        /// Takes only the handle.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ClearCache_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_ClearCache_private(System.IntPtr self);

        /// <summary>
        /// The U1 return attribute reads a one-byte bool instead of the four-byte default that the
        /// marshaler uses for Boolean.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ValidateLicense_private",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_ValidateLicense_private(System.IntPtr self);

        /// <summary>
        /// Also takes a one-byte bool argument. strictnessLevel and the path are passed as the
        /// wrapper receives them, after the path's UTF-8 round trip.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ValidateMesh_private",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_ValidateMesh_private(System.IntPtr self, System.IntPtr meshComponent, System.String path, System.Int32 strictnessLevel, [MarshalAs(UnmanagedType.U1)] System.Boolean breakChartOnMaterialBoundary);

        /// <summary>
        /// Backs the public GetSkipMeshWithBadUV. The flag is read as a single byte.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetSkipMeshWithBadUV",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_GetSkipMeshWithBadUV(System.IntPtr self);

        /// <summary>
        /// Backs the public SetSkipMeshWithBadUV. The value is sent as a single byte, matching the
        /// getter.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_SetSkipMeshWithBadUV",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_SetSkipMeshWithBadUV(System.IntPtr self, [MarshalAs(UnmanagedType.U1)] System.Boolean value);

        /// <summary>
        /// The Int32 result is returned unchanged by the wrapper. The three floats follow the path
        /// string in this order.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreateInstances_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_CreateInstances_private(System.IntPtr self, System.IntPtr meshComponent, System.String path, System.Single outputPixelSize, System.Single emissiveOutputPixelSize, System.Single clusterSize);

        /// <summary>
        /// Takes a mesh component handle, a part index, the pre-converted path and a system index.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreatePrecomputedInstance_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_CreatePrecomputedInstance_private(System.IntPtr self, System.IntPtr meshComponent, System.Int32 partIdx, System.String path, System.Int32 systemIdx);

        /// <summary>
        /// Takes a geometry index and nothing else.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_PackGeometry_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_PackGeometry_private(System.IntPtr self, System.Int32 geometryIdx);

        /// <summary>
        /// Takes eight scalars in a fixed order that the wrapper forwards unchanged. The Int32
        /// result goes back to the caller.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreateSystems_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_CreateSystems_private(System.IntPtr self, System.Int32 targetNumPixels, System.Single maxDistanceInPixelUnits, System.Single clusterSize, System.Int32 irradianceBudget, System.Int32 irradianceQuality, System.Single backFaceTolerance, System.Int32 environmentResolution, System.Int32 samplesPerCluster);

        /// <summary>
        /// Takes only a system count.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreatePrecomputedSystems_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_CreatePrecomputedSystems_private(System.IntPtr self, System.Int32 systemCount);

        /// <summary>
        /// positions is a raw pointer supplied by the caller with its element count. Nothing on the
        /// managed side checks that the count matches the buffer.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreateProbeSet_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_CreateProbeSet_private(System.IntPtr self, System.IntPtr positions, System.Int32 count, System.Int32 environmentResolution);

        /// <summary>
        /// This import and the next three return success as one-byte bools, which their wrappers
        /// pass back unchanged.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_PackSystems_private",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_PackSystems_private(System.IntPtr self);

        /// <summary>
        /// Takes one float in addition to the handle.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CalculateSystemsDependencies_private",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_CalculateSystemsDependencies_private(System.IntPtr self, System.Single rayOriginsPerPixelArea);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ClusterSystems_private",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_ClusterSystems_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_LightPrecomputeSystems_private",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_LightPrecomputeSystems_private(System.IntPtr self);

        /// <summary>
        /// Takes only the handle and returns nothing.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreateRayOriginPositions_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_CreateRayOriginPositions_private(System.IntPtr self);

        /// <summary>
        /// The instance queries that follow take an index into the range this count reports. The
        /// managed side does not check those indices.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstanceCount_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_GetInstanceCount_private(System.IntPtr self);

        /// <summary>
        /// Returns a raw pointer that GetInstancePath_private decodes as UTF-8.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstancePath_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr LightmapComponent_GetInstancePath_private(System.IntPtr self, System.Int32 instIdx);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstanceBakeSystem_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_GetInstanceBakeSystem_private(System.IntPtr self, System.Int32 instIdx);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstancePartIdx_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_GetInstancePartIdx_private(System.IntPtr self, System.Int32 instIdx);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstanceVertexCount_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_GetInstanceVertexCount_private(System.IntPtr self, System.Int32 instIdx);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstanceSystemIdx_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_GetInstanceSystemIdx_private(System.IntPtr self, System.Int32 instIdx);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstanceChartCount_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_GetInstanceChartCount_private(System.IntPtr self, System.Int32 instIdx);

        /// <summary>
        /// ret points at a zeroed AxisBox2 local in the wrapper, which the native side fills in.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstanceChartPackedBoundingRect_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_GetInstanceChartPackedBoundingRect_private(System.IntPtr self, System.Int32 instIdx, System.Int32 chartIdx, System.IntPtr ret);

        /// <summary>
        /// The rectangle is read through a pointer to the wrapper's by-value parameter.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_SetInstanceChartPackedBoundingRect_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_SetInstanceChartPackedBoundingRect_private(System.IntPtr self, System.Int32 instIdx, System.Int32 chartIdx, System.IntPtr packedBoundingRect);

        /// <summary>
        /// Takes only the handle and returns a count.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetSystemCount_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_GetSystemCount_private(System.IntPtr self);

        /// <summary>
        /// ret points at a zeroed Vector3 local that the native side fills in for the given part.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetInstancePosition_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_GetInstancePosition_private(System.IntPtr self, System.IntPtr meshComponent, System.Int32 partIdx, System.IntPtr ret);

        /// <summary>
        /// Takes the same executor enum as ResetPrecompute, as a 32-bit value.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ResetBake_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_ResetBake_private(System.IntPtr self, Ixtarex.Engine.LightmapComponent.BuildExecutorType buildExecutor);

        /// <summary>
        /// The bool argument is sent as a single byte.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreateAtlasMeshes_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_CreateAtlasMeshes_private(System.IntPtr self, [MarshalAs(UnmanagedType.U1)] System.Boolean breakChartOnMaterialBoundary);

        /// <summary>
        /// Takes twelve settings, two of them bools sent as single bytes. The Int32 result is
        /// returned to the caller unchanged.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreateBakeSystem_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_CreateBakeSystem_private(System.IntPtr self, System.Int32 size, [MarshalAs(UnmanagedType.U1)] System.Boolean inputOnly, System.Single pushOff, System.Single aoDistance, System.Int32 aoQuality, System.Single aoCullingThreshold, System.Int32 maxAntialiasingSamples, System.Int32 maxLightSamples, System.Int32 postProcessingFilterSize, System.Single backFaceTolerance, System.Int32 finalGatherQuality, [MarshalAs(UnmanagedType.U1)] System.Boolean finalGatherPostFiltering);

        /// <summary>
        /// transparencyColor points at the wrapper's copy of the Color argument, valid only during
        /// the call.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_AssignInstancesToBakeSystem_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_AssignInstancesToBakeSystem_private(System.IntPtr self, System.IntPtr meshComponent, System.Int32 bakeSystemIdx, System.Single weight, System.IntPtr transparencyColor);

        /// <summary>
        /// Takes a bake system index and a target count.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_SplitBakeSystem_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_SplitBakeSystem_private(System.IntPtr self, System.Int32 bakeSystemIdx, System.Int32 targetCount);

        /// <summary>
        /// Takes only the handle and returns the count.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GetBakeSystemCount_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 LightmapComponent_GetBakeSystemCount_private(System.IntPtr self);

        /// <summary>
        /// The last argument is a one-byte bool. The padding and index are passed as given.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_PackBakeSystemCharts_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_PackBakeSystemCharts_private(System.IntPtr self, System.Int32 bakeSystemIdx, System.Int32 padding, [MarshalAs(UnmanagedType.U1)] System.Boolean detectChartsWithCylindricalShape);

        /// <summary>
        /// Takes only the handle.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_AssignBakeUVs_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_AssignBakeUVs_private(System.IntPtr self);

        /// <summary>
        /// Takes only the handle.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_RestoreUVs_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_RestoreUVs_private(System.IntPtr self);

        /// <summary>
        /// Takes a bake system index and a float scale.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GenerateBakeInputTextures_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_GenerateBakeInputTextures_private(System.IntPtr self, System.Int32 bakeSystemIdx, System.Single emissivityScale);

        /// <summary>
        /// The output prefix gets the same UTF-8 pre-conversion as the other string arguments.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_CreateBakeInputSystems_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_CreateBakeInputSystems_private(System.IntPtr self, System.String outputPrefix);

        /// <summary>
        /// lc is a native handle supplied by the caller, sent with an Int32 hash code.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_AddBakeLight_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_AddBakeLight_private(System.IntPtr self, System.IntPtr lc, System.Int32 hashCode);

        /// <summary>
        /// texture is a raw handle, and envColor points at the wrapper's copy of the Color
        /// argument.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_SetEnvironmentMap",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_SetEnvironmentMap(System.IntPtr self, System.IntPtr texture, System.IntPtr envColor, System.Single intensity, System.Int32 resolution);

        /// <summary>
        /// This import and the ten after it take only the handle and return nothing.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_UpdateVisibilityBuffers_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_UpdateVisibilityBuffers_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_RunEnlightenSolver_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_RunEnlightenSolver_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_BakeIndirect_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_BakeIndirect_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_BakeDirect_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_BakeDirect_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_BakeFinalGather_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_BakeFinalGather_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_BakeAO_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_BakeAO_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_BakeVisibility_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_BakeVisibility_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_BakeProbeSetDirect_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_BakeProbeSetDirect_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_BakeProbeSetIndirect_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_BakeProbeSetIndirect_private(System.IntPtr self);

        [DllImport("nativeengine",EntryPoint = "LightmapComponent_WriteLightmapUV_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_WriteLightmapUV_private(System.IntPtr self);

        /// <summary>
        /// Takes two pre-converted strings, and pointers to the wrapper's copies of the direction
        /// vector and the intensity color. finalGather is sent as a single byte.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ComposeLightmapImages_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_ComposeLightmapImages_private(System.IntPtr self, System.String lightmapFolder, System.String outputPath, System.Single direct, System.Single indirect, [MarshalAs(UnmanagedType.U1)] System.Boolean finalGather, System.Single ambientOcclusion, System.IntPtr dominantLightDirection, System.IntPtr dominantLightIntensity);

        /// <summary>
        /// coefficients is a raw caller buffer. Success returns as a one-byte bool.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ComposeProbeSetOutputs_private",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_ComposeProbeSetOutputs_private(System.IntPtr self, System.Single direct, System.Single indirect, System.IntPtr coefficients);

        /// <summary>
        /// Takes only the handle.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_ResetRuntime_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_ResetRuntime_private(System.IntPtr self);

        /// <summary>
        /// The argument and the result are both one-byte bools.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_LoadRadiosityData_private",CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean LightmapComponent_LoadRadiosityData_private(System.IntPtr self, [MarshalAs(UnmanagedType.U1)] System.Boolean useTextureArray);

        /// <summary>
        /// Takes only the handle.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_AssignRuntimeLightmaps_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_AssignRuntimeLightmaps_private(System.IntPtr self);

        /// <summary>
        /// Takes a system index and a float scale.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_GenerateRuntimeInputTextures_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_GenerateRuntimeInputTextures_private(System.IntPtr self, System.Int32 systemIdx, System.Single emissivityScale);

        /// <summary>
        /// Backs the public AddRuntimeLight. lc is a native handle supplied by the caller, sent
        /// with an Int32 hash code.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_AddRuntimeLight",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_AddRuntimeLight(System.IntPtr self, System.IntPtr lc, System.Int32 hashCode);

        /// <summary>
        /// Takes a system index.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_UpdateInputLighting_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_UpdateInputLighting_private(System.IntPtr self, System.Int32 systemIdx);

        /// <summary>
        /// Takes a system index and a float scale.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_SolveRadiosity_private",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_SolveRadiosity_private(System.IntPtr self, System.Int32 systemIdx, System.Single indirectScale);

        /// <summary>
        /// Backs the public SwapRuntimeOutput and takes only the handle.
        /// </summary>
        [DllImport("nativeengine",EntryPoint = "LightmapComponent_SwapRuntimeOutput",CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightmapComponent_SwapRuntimeOutput(System.IntPtr self);
    }

}
