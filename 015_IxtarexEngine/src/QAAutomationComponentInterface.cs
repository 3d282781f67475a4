/*
 * Declares the exported functions of the nativeengine library that back the component, all with
 * the cdecl calling convention. Every instance function takes as its first argument the handle
 * returned by QAAutomationComponent_Construct, which the managed wrappers read through
 * INativeReference.Self. Strings use the default P/Invoke marshaling for this declaration, and
 * bool values crossing the boundary are one byte where U1 is specified.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixtarex.Engine
{
	public partial class QAAutomationComponent : INativeReference
	{
		/// <summary>
		/// Called only from CloseHandle, and only for an owned handle. After it returns, the handle
		/// must not be used again.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_Destruct(IntPtr self);

		/// <summary>
		/// The three delegates are passed as function pointers that native code keeps and calls
		/// later with the given instance id, so they are held in static fields on the managed side.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr QAAutomationComponent_Construct(int instance, OnAskForInformation askForInfoCallBack, OnGetHierarchy getHierarchyCallback, OnRenderForScreenshot renderForScreenshotCallback);

		/// <summary>
		/// Called once per component update.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_UpdateQAAutomation_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_UpdateQAAutomation_private(IntPtr self);

		/// <summary>
		/// Called on every scene load while the component is started.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_StartManager_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_StartManager_private(IntPtr self);

		/// <summary>
		/// Receives the JSON answer to the most recent information request.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_SetMethodInfoData", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_SetMethodInfoData(IntPtr self, string jsonData);

		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_OnShopUpdated", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_OnShopUpdated(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_SetFirstLoadTime", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_SetFirstLoadTime(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_DownloadStarted", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_DownloadStarted(IntPtr self, string dlcName, int sizeType, int dlcType);

		/// <summary>
		/// U1 passes success as a single byte.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_DownloadEnded", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_DownloadEnded(IntPtr self, string dlcName, [MarshalAs(UnmanagedType.U1)] bool success);

		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_DownloadsPaused", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_DownloadsPaused(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_DownloadsResumed", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_DownloadsResumed(IntPtr self);

		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_EnterSection", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_EnterSection(IntPtr self, string location);

		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_ExitSection", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_ExitSection(IntPtr self, string location);

		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_AddLogMsg", CallingConvention = CallingConvention.Cdecl)]
		private static extern void QAAutomationComponent_AddLogMsg(IntPtr self, string msg);

		/// <summary>
		/// The return value is marshaled as a one-byte bool. The path goes as a single-byte,
		/// zero-terminated string, and item must point to unmanaged memory laid out as
		/// GUIItemPhantom_c.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "QAAutomationComponent_addObjectAtPath_Marshal", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool QAAutomationComponent_addObjectAtPath_Marshal(IntPtr self, [MarshalAs(UnmanagedType.LPStr)] StringBuilder path, IntPtr item);
	}
}
