/*
 * Owns the native counterpart of the QA automation component: the handle returned by the native
 * constructor is kept in self, and every public method passes that handle to a matching native
 * function. All calls read the handle through INativeReference.Self, which throws once the handle
 * is cleared, so calls made after disposal fail in managed code instead of reaching native code.
 * Dispose raises Disposing, destroys the native object when this instance owns it, and marks the
 * instance disposed.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;


namespace Ixtarex.Engine
{
	public partial class QAAutomationComponent : Component, IDisposable, INativeReference
	{
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// A zero handle means construction never stored one, or CloseHandle has already
				// destroyed the native object.
				if (this.self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return this.self;
			}
		}

		protected event Action Disposing;

		[TemplateIgnore(true)]
		private IntPtr self;

		/// <summary>
		/// When autoDestroy is false the native object is not owned here, so CloseHandle never
		/// destructs it and finalization is suppressed.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			this.self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}

		private bool autoDestroy = true;

		/// <summary>
		/// Clearing self after the destruct call turns a second call into a no-op and makes Self
		/// throw from then on.
		/// </summary>
		private void CloseHandle()
		{
			if (this.self != IntPtr.Zero && this.autoDestroy)
			{
				QAAutomationComponent_Destruct(this.self);
				self = IntPtr.Zero;
			}
		}
		/// <summary>
		/// Dispose2(true) raises Disposing before the handle closes, so handlers still run while
		/// the native object exists. The constructor's handler removes the instance id.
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

		private bool disposed = false;
		/// <summary>
		/// The disposed flag makes repeated calls do nothing. The disposing argument only decides
		/// whether Disposing is raised; CloseHandle runs in both cases.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					var evt = this.Disposing;
					if (evt != null)
						evt();
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// The finalizer only logs a warning and does not call Dispose2, so the native object is
		/// destroyed only through Dispose.
		/// </summary>
		~QAAutomationComponent()
		{
			System.Console.WriteLine("WARNING: Object of type QAAutomationComponent was not disposed");
		}

		/// <summary>
		/// Native code receives the instance id along with the three callbacks and passes that id
		/// back when it calls them; the returned handle is owned, because autoDestroy is true.
		/// </summary>
		protected virtual void ConstructNative(int instance, OnAskForInformation askForInfoCallBack, OnGetHierarchy getHierarchyCallback, OnRenderForScreenshot renderForScreenshotCallback)
		{
			this.InitSelf(QAAutomationComponent_Construct(instance, askForInfoCallBack, getHierarchyCallback, renderForScreenshotCallback), true);
		}

		protected void UpdateQAAutomation_private()
		{
			QAAutomationComponent_UpdateQAAutomation_private(((INativeReference)this).Self);
		}

		protected void StartManager_private()
		{
			QAAutomationComponent_StartManager_private(((INativeReference)this).Self);
		}

		public void SetMethodInfoData(string jsonData)
		{
			QAAutomationComponent_SetMethodInfoData(((INativeReference)this).Self, jsonData);
		}

		public void OnShopUpdated()
		{
			QAAutomationComponent_OnShopUpdated(((INativeReference)this).Self);
		}

		public void SetFirstLoadTime()
		{
			QAAutomationComponent_SetFirstLoadTime(((INativeReference)this).Self);
		}

		public void DownloadStarted(string dlcName, int sizeType, int dlcType)
		{
			QAAutomationComponent_DownloadStarted(((INativeReference)this).Self, dlcName, sizeType, dlcType);
		}

		public void DownloadEnded(string dlcName, [MarshalAs(UnmanagedType.U1)] bool success)
		{
			QAAutomationComponent_DownloadEnded(((INativeReference)this).Self, dlcName, success);
		}

		public void DownloadsPaused()
		{
			QAAutomationComponent_DownloadsPaused(((INativeReference)this).Self);
		}

		public void DownloadsResumed()
		{
			QAAutomationComponent_DownloadsResumed(((INativeReference)this).Self);
		}

		public void EnterSection(string location)
		{
			QAAutomationComponent_EnterSection(((INativeReference)this).Self, location);
		}

		public void ExitSection(string location)
		{
			QAAutomationComponent_ExitSection(((INativeReference)this).Self, location);
		}

		public void AddLogMsg(string msg)
		{
			QAAutomationComponent_AddLogMsg(((INativeReference)this).Self, msg);
		}

		/// <summary>
		/// This method is public so that BrowseHierarchy can find it by name through reflection.
		/// The path is passed as a single-byte string, and item must point to a GUIItemPhantom_c
		/// written by GUIItemWrapper.AllocMarshal.
		/// </summary>
		public bool addObjectAtPath_Marshal([MarshalAs(UnmanagedType.LPStr)] StringBuilder path, IntPtr item)
		{
			return QAAutomationComponent_addObjectAtPath_Marshal(((INativeReference)this).Self, path, item);
		}

	}
}
