using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Text
{
	/// <summary>
	/// The native side of Textfield: the definition data goes to the native text field, which lays
	/// the text out, and the metrics come back from it.
	/// </summary>
	public partial class Textfield
	{
		/// <summary>
		/// Hands the current definition data to the native field and reads back the new layout.
		/// </summary>
		internal void FormatText()
		{
			IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(EditTextDefinitionData)));
			try
			{
				Marshal.StructureToPtr(mutableData, data, false);
				nativeTextfield.SetData(data);
			}
			finally
			{
				Marshal.DestroyStructure(data, typeof(EditTextDefinitionData));
				Marshal.FreeHGlobal(data);
			}

			UpdateMetrics();
		}

		/// <summary>
		/// With automatic height the field takes the height of its laid-out text.
		/// </summary>
		private void UpdateMetrics()
		{
			IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TextfieldMetrics)));
			try
			{
				nativeTextfield.GetMetrics(buffer);
				metrics = Marshal.PtrToStructure<TextfieldMetrics>(buffer);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}

			if (autoHeight)
			{
				height = metrics.height;
			}
			InvalidateCache();
		}

		/// <summary>
		/// A line the native field does not have gives all-zero metrics.
		/// </summary>
		public TextLineMetrics GetLineMetrics(int lineIndex)
		{
			IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TextLineMetrics)));
			try
			{
				return nativeTextfield.GetLineMetrics(lineIndex, buffer) ? Marshal.PtrToStructure<TextLineMetrics>(buffer) : new TextLineMetrics();
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		/// <summary>
		/// A character the native field does not have gives an empty rectangle.
		/// </summary>
		public Rectangle GetCharBoundaries(int charIndex)
		{
			IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Rectangle)));
			try
			{
				return nativeTextfield.GetCharBoundaries(charIndex, buffer) ? Marshal.PtrToStructure<Rectangle>(buffer) : new Rectangle();
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		/// <summary>
		/// One transform per glyph, in text order; the native field copies them during the call.
		/// </summary>
		protected void SetGlyphTransforms(GlyphTransform[] transforms)
		{
			if (transforms.Length == 0)
			{
				return;
			}
			GlyphTransformList list = new GlyphTransformList(transforms);
			IntPtr listPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GlyphTransformList)));
			try
			{
				Marshal.StructureToPtr(list, listPtr, false);
				nativeTextfield.SetGlyphTransforms(listPtr);
			}
			finally
			{
				Marshal.FreeHGlobal(listPtr);
				Marshal.FreeHGlobal(list.glyphTransformPtr);
			}
		}
	}
}
