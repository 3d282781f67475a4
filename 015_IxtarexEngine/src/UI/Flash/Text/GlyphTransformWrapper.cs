/*
 * Wraps a GlyphTransform so that its position, rotations, scales and alpha can be read and set one
 * component at a time. It also copies arrays of transforms into one unmanaged block, described by
 * a count and a pointer. The list accepts either plain transforms or wrappers, and for wrappers it
 * reads the transform each one holds.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine.UI.Flash.Text {
	public class GlyphTransformWrapper {
		GlyphTransform transform;

		public float X {
			get {
				return transform.X;
			}
			set {
				transform.X = value;
			}
		}

		public float Y {
			get {
				return transform.Y;
			}
			set {
				transform.Y = value;
			}
		}

		public float Z {
			get {
				return transform.Z;
			}
			set {
				transform.Z = value;
			}
		}

		public float RotationX {
			get {
				return transform.RotationX;
			}
			set {
				transform.RotationX = value;
			}
		}

		public float RotationY {
			get {
				return transform.RotationY;
			}
			set {
				transform.RotationY = value;
			}
		}

		public float Rotation {
			get {
				return transform.Rotation;
			}
			set {
				transform.Rotation = value;
			}
		}

		public float ScaleX {
			get {
				return transform.ScaleX;
			}
			set {
				transform.ScaleX = value;
			}
		}

		public float ScaleY {
			get {
				return transform.ScaleY;
			}
			set {
				transform.ScaleY = value;
			}
		}

		public float Alpha {
			get {
				return transform.Alpha;
			}
			set {
				transform.Alpha = value;
			}
		}

		public GlyphTransform Transform { 
			get {
				return transform;
			}
			set {
				transform = value;
			}
		}

		public GlyphTransformWrapper() {
			transform = GlyphTransform.Identity;
		}

		public GlyphTransformWrapper( GlyphTransform transform ) {
			this.transform = transform;
		}
	}

	/// <summary>
	/// The block behind glyphTransformPtr comes from Marshal.AllocHGlobal and stays allocated until
	/// it is released with Marshal.FreeHGlobal.
	/// </summary>
	struct GlyphTransformList {
		public int length;
		public IntPtr glyphTransformPtr;

		public GlyphTransformList (GlyphTransform[] transforms) {
			length = transforms.Length;
			// The element size is taken from the first transform, so the array must not be empty.
			// For example, three 40-byte transforms take 120 bytes, written at offsets 0, 40 and
			// 80.
			int transformSize = Marshal.SizeOf (transforms[0]);
			IntPtr cursor = Marshal.AllocHGlobal (transformSize * transforms.Length);
			glyphTransformPtr = cursor;
			for ( int i = 0; i < transforms.Length; i++ ) {
				// false because the target is freshly allocated memory, so there is no earlier
				// structure to release.
				Marshal.StructureToPtr (transforms[i], cursor, false);
				cursor = new IntPtr ( cursor.ToInt64() + transformSize );
			}
		}

		public GlyphTransformList (GlyphTransformWrapper[] transforms) {
			length = transforms.Length;
			// Same packing as above, but each element comes from a wrapper's Transform.
			int transformSize = Marshal.SizeOf (transforms[0].Transform);
			IntPtr cursor = Marshal.AllocHGlobal (transformSize * transforms.Length);
			glyphTransformPtr = cursor;
			for ( int i = 0; i < transforms.Length; i++ ) {
				Marshal.StructureToPtr (transforms[i].Transform, cursor, false);
				cursor = new IntPtr ( cursor.ToInt64() + transformSize );
			}
		}
	}
}
