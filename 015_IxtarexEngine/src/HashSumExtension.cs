/*
 * Registers HashSum generators that hash engine value types by their components. Vectors and
 * quaternions hash by coordinates, colours by channels, angles by radians, textures by name,
 * stencil modes by their settings and boxes by their two edges. RegisterAll checks for the
 * Quaternion generator first, so a repeat call returns without registering anything twice.
 */
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public static class HashSumExtension
	{
		public static void RegisterAll()
		{

			// An application created again after GameApplication.Destroy finds them registered.
			if (HashSum.GetGenerator(typeof(Quaternion)) != null) return;
			// Each generator gets the value as object and casts it back to its registered type
			// before hashing.
			HashSum.RegisterGenerator(typeof(Quaternion), (o) => ComputeHash((Quaternion)o));
			HashSum.RegisterGenerator(typeof(Vector2), (x) => ComputeHash((Vector2)x));
			HashSum.RegisterGenerator(typeof(Vector3), (o) => ComputeHash((Vector3)o));
			HashSum.RegisterGenerator(typeof(Vector4), (o) => ComputeHash((Vector4)o));
			HashSum.RegisterGenerator(typeof(Angle), (o) => ComputeHash((Angle)o));
			HashSum.RegisterGenerator(typeof(Color), (x) => ComputeHash((Color)x));
			HashSum.RegisterGenerator(typeof(Color32), (x) => ComputeHash((Color32)x));
			HashSum.RegisterGenerator(typeof(Texture), (x) => ComputeHash((Texture)x));
			HashSum.RegisterGenerator(typeof(StencilMode), (x) => ComputeHash((StencilMode)x));
			HashSum.RegisterGenerator(typeof(AxisBox3), (x) => ComputeHash((AxisBox3)x));
		}

		public static HashSum ComputeHash(Quaternion x)
		{
			return HashSum.FromObjects(x.X, x.Y, x.Z, x.W);
		}

		public static HashSum ComputeHash(Vector2 x)
		{
			return HashSum.FromObjects(x.X, x.Y);
		}

		public static HashSum ComputeHash(Vector3 x)
		{
			return HashSum.FromObjects(x.X, x.Y, x.Z);
		}

		public static HashSum ComputeHash(Vector4 x)
		{
			return HashSum.FromObjects(x.X, x.Y, x.Z, x.W);
		}

		public static HashSum ComputeHash(Angle x)
		{
			return HashSum.FromObjects(x.Radians);
		}

		public static HashSum ComputeHash(Color x)
		{
			return HashSum.FromObjects(x.R, x.G, x.B, x.A);
		}

		public static HashSum ComputeHash(Color32 x)
		{
			// Byte channels are widened to int before hashing.
			return HashSum.FromObjects((int)x.R, (int)x.G, (int)x.B, (int)x.A);
		}

		public static HashSum ComputeHash(Texture x)
		{
			// Only the name is hashed, so textures sharing a name hash alike.
			return HashSum.FromObject(x.Name);
		}

		public static HashSum ComputeHash(StencilMode x)
		{
			// Enum settings go through ToInt so they are hashed as integers.
			return HashSum.FromObjects(x.Enabled, x.TestFunction.ToInt(), x.TestMask, x.WriteMask, x.Value, x.TestFailOperation.ToInt(), x.DepthFailOperation.ToInt(), x.DepthPassOperation.ToInt());
		}

		public static HashSum ComputeHash(AxisBox3 x)
		{
			return HashSum.FromObjects(x.MinEdge, x.MaxEdge);
		}
	}
}
