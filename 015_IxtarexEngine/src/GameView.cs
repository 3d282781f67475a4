/*
 * Wraps a native view object whose handle is created and initialised with a window handle in the
 * constructor. Render builds a RenderInfo and filter flags from the view kind and arguments and
 * passes them to World.Render, then can swap buffers and keep the frame stats. The main view draws
 * to the shared screen target, while other views create their own render target on first render.
 * Camera falls back to the world's main camera, and the picking helpers cast rays through it using
 * the native view size. Every native call reads INativeReference.Self, which throws once the
 * handle is gone; Dispose runs the Disposing handlers before closing the handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using GameMathType = System.Double;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class GameView : IDisposable, INativeReference
	{
		private bool mainView;
		private bool editorView;
		/// <summary>
		/// Owned by this view only when it is not the main view; the main view points at
		/// RenderTarget.ScreenRenderTarget, which GameView_Disposing leaves alone.
		/// </summary>
		private RenderTarget viewTarget;
		/// <summary>
		/// Explicitly assigned camera; while it is null the Camera getter falls back to
		/// World.MainCamera.
		/// </summary>
		private CameraComponent camera;

        #region SetAndGet
        public bool PostProcessEnabled { get; set; } = true;
        #endregion

        public const string DefaultCaptureFile = "screencapture.png";

		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameView_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_Init_private(IntPtr self, IntPtr hwnd, [MarshalAs(UnmanagedType.U1)] bool mainView);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GameView_GetDisplayId_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_PrepareRender_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_GetSize(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameView_BeginCaptureScreen(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameView_EndCaptureScreen_private(IntPtr self, string filename);

		/// <summary>
		/// When false, CloseHandle keeps the native object alive, and InitSelf suppresses
		/// finalization.
		/// </summary>
		private bool autoDestroy = true;

		public GameView(IntPtr hwnd, World world, bool mainView, bool editorView)
		{
			World = world;
			this.mainView = mainView;
			this.editorView = editorView;

			// Must run before Init_private, because every native wrapper reads Self, which throws
			// ObjectDisposedException while the handle is still zero.
			ConstructNative();

			Init_private(hwnd, mainView);

			if (mainView)
			{
				viewTarget = RenderTarget.ScreenRenderTarget;
			}

			// An explicit Dispose raises Disposing, so the owned render target and the camera
			// subscription are released before the handle is closed.
			Disposing += GameView_Disposing;
		}

		private void GameView_Disposing()
		{
			if (!mainView)
			{
				viewTarget?.Dispose();
				viewTarget = null;
			}

			// Going through the setter detaches world_AnyComponentRemoved if an explicit camera
			// was set.
			Camera = null;
		}

		public World World
		{
			get;
			private set;
		}

		public FrameStats RenderStats
		{
			get;
			private set;
		}


		public CameraComponent Camera
		{
			get
			{
				// Gives the explicit camera if one is set; otherwise the world's main camera, or
				// null when that is missing or destroyed.
				var cam = camera;
				if (cam == null)
				{
					if (World.MainCamera == null || World.MainCamera.Destroyed)
						return null;

					cam = World.MainCamera;
				}

				return cam;
			}
			set
			{
				// The removal handler is attached only while an explicit camera is held and is
				// detached before the field changes, so it is never subscribed twice.
				if (camera != value)
				{
					if (camera != null)
					{
						World.AnyComponentRemoved -= world_AnyComponentRemoved;
					}

					camera = value;

					if (camera != null)
					{
						World.AnyComponentRemoved += world_AnyComponentRemoved;
					}
				}
			}
		}

		private void world_AnyComponentRemoved(ComponentListItemArgs c)
		{
			// Clears only an explicitly set camera; the World.MainCamera fallback is read again on
			// every get.
			if (c.Component == camera)
				Camera = null;
		}

		public void Render(bool drawDebug = true, bool drawEditorOnly = true, bool swapBuffers = true)
		{
			if (GameApplication.Instance == null || World == null)
				return;

			PrepareRender_private();

			IntPtr selfWorld = ((INativeReference)World).Self;

			IntPtr selfCamera = World.PlayMode == PlayMode.Loading ? IntPtr.Zero : Camera == null ? IntPtr.Zero : ((INativeReference)Camera).Self;

			var info = new RenderInfo();
			// The main view ignores the debug, editor and post-process arguments in RenderInfo and
			// takes its size from the screen target; MenuVisible follows whether a camera exists.
			if (mainView)
			{
				info.Camera = Camera;
				info.DebugVisible = false;
				info.EditorVisible = false;
				info.MenuVisible = Camera != null;
				info.IsEditorView = false;
				info.Width = RenderTarget.ScreenRenderTarget.Width;
				info.Height = RenderTarget.ScreenRenderTarget.Height;
				info.PostProcessVisible = true;
			}
			else
			{
				if (viewTarget == null)
				{
					// Created on the first render from the native display id, then reused until
					// disposal.
					viewTarget = new RenderTarget(GetDisplayId_private());
				}

				info.ViewId = ((INativeReference)viewTarget).Self;
				info.Camera = Camera;
				info.DebugVisible = drawDebug;
				info.EditorVisible = drawEditorOnly;
				info.MenuVisible = false;
				info.IsEditorView = editorView;
				// Size comes from the native view and is rounded; a width of 799.6 becomes 800.
				info.Width = (int)GameMath.Round(Size.X);
				info.Height = (int)GameMath.Round(Size.Y);
				info.PostProcessVisible = PostProcessEnabled;
			}

			// Flags come from the arguments and PostProcessEnabled for both view kinds; with a
			// camera, drawDebug true, drawEditorOnly false and post-process on, the result is
			// Scene3D | ClearColor | DrawDebug2D | DrawDebug3D | PostProcess.
			RenderFilter filter = RenderFilter.Scene3D;
			if (info.Camera != null)
				filter |= RenderFilter.ClearColor;
			if (drawDebug)
			{
				filter |= RenderFilter.DrawDebug2D;
				filter |= RenderFilter.DrawDebug3D;
			}
			if (drawEditorOnly)
				filter |= RenderFilter.DrawEditorOnly;
			if (PostProcessEnabled)
				filter |= RenderFilter.PostProcess;

			// viewTarget is the screen target for the main view and the view's own target
			// otherwise.
			World.Render(info, viewTarget, filter, null);

			if (swapBuffers)
				SwapBuffers();
		}

		public void SwapBuffers()
		{
			// Relies on GameApplication.Instance, which Render checks before calling this but
			// which is not checked here.
			RenderStats = GameApplication.Instance.SwapBuffers();
		}

		public CollisionResult CollideSceneWithScreenPos(Vector2 screenPos, CollisionMask layerMask = CollisionMask.DefaultQuery)
		{
			Line3 ray = ScreenToWorld(screenPos);

			return World.CollideClosestWithLine(ray, layerMask);
		}

		public IEnumerable<CollisionResult> CollideAllSceneWithScreenPos(Vector2 screenPos, CollisionMask layerMask = CollisionMask.DefaultQuery)
		{
			Line3 ray = ScreenToWorld(screenPos);

			return World.CollideAllWithLine(ray, layerMask);
		}

		public Line3 ScreenToWorld(Vector2 screenPosition)
		{
			// With no camera a default Line3 is returned, and the collide helpers pass that
			// default ray on to the world.
			if (Camera == null)
				return default(Line3);

			return Camera.ScreenToWorld(screenPosition, Size);
		}

		public Vector2 WorldToScreen(Vector3 worldPosition)
		{
			if (Camera == null)
				return default(Vector2);

			return Camera.WorldToScreen(worldPosition, Size);
		}

		public bool EndCaptureScreen(string filename = DefaultCaptureFile)
		{
			return EndCaptureScreen_private(filename);
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// Throws both after disposal and before ConstructNative has stored a handle.
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");

				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;

			// A handle this object will never destroy needs no finalizer.
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			if (self != IntPtr.Zero)
			{
				// With autoDestroy false the native object is kept and self stays non-zero.
				if (autoDestroy)
				{
					GameView_Destruct(self);
					self = IntPtr.Zero;
				}
			}
		}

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
			if (!disposed)
			{
				// Disposing handlers touch other managed objects, so they run only on an explicit
				// Dispose.
				if (disposing)
				{
					var handler = Disposing;
					if (handler != null) handler();
				}

				CloseHandle();

				// Makes later Dispose calls do nothing.
				disposed = true;
			}
		}

		~GameView()
		{
			Console.WriteLine("WARNING: Object of type GameView was not disposed");
		}

		protected virtual void ConstructNative()
		{
			InitSelf(GameView_Construct());
		}

		protected void Init_private(IntPtr hwnd, [MarshalAs(UnmanagedType.U1)] bool mainView)
		{
			GameView_Init_private(((INativeReference)this).Self, hwnd, mainView);

		}

		protected int GetDisplayId_private()
		{
			return GameView_GetDisplayId_private(((INativeReference)this).Self);
		}

		protected void PrepareRender_private()
		{
			GameView_PrepareRender_private(((INativeReference)this).Self);

		}

		public bool BeginCaptureScreen()
		{
			return GameView_BeginCaptureScreen(((INativeReference)this).Self);
		}

		protected bool EndCaptureScreen_private(string filename)
		{
			IntPtr self = ((INativeReference)this).Self;
			IntPtr filenamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(filename);
			filename = filenamePtr == IntPtr.Zero ? filename : Marshal.PtrToStringAnsi(filenamePtr);
			bool ret = GameView_EndCaptureScreen_private(self, filename);
			// The marshalled filename pointer is released only after the native call has returned.
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(filenamePtr);
			return ret;
		}

		public unsafe Vector2 Size
		{
			get
			{
				var self = ((INativeReference)this).Self;
				Vector2 size = default(Vector2);
				// Native code writes the view size into this stack local through its address.
				var sizePtr = new IntPtr(&size);
				GameView_GetSize(self, sizePtr);
				return size;
			}
		}
	}
}
