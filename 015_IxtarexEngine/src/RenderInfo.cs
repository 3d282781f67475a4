using System;

namespace Ixtarex.Engine
{
	public struct RenderInfo
	{
		public bool EditorVisible
		{
			get;
			set;
		}

		public bool DebugVisible
		{
			get;
			set;
		}

		public bool MenuVisible
		{
			get;
			set;
		}

		/// <summary>
		/// True if the scene is rendered to a target surface for post processing.
		/// </summary>
		public bool PostProcessVisible
		{
			get;
			set;
		}

		/// <summary>
		/// The main camera in the scene.
		/// </summary>
		public CameraComponent Camera
		{
			get;
			set;
		}

		/// <summary>
		/// Key that selects the post process chain for this view.
		/// </summary>
		public IntPtr ViewId
		{
			get;
			set;
		}

		/// <summary>
		/// View id zero marks the main view; it matches the default chain key in
		/// PostProcessManager.
		/// </summary>
		public bool IsMainView
		{
			get
			{
				return ViewId == IntPtr.Zero;
			}
		}

		public bool IsEditorView
		{
			get;
			set;
		}

		public int Width
		{
			get;
			set;
		}

		public int Height
		{
			get;
			set;
		}
	}
}
