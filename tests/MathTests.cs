using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Geom;
using Xunit;

namespace Tests
{
	public class MathTests
	{
		static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True(expected.Distance(actual) < 1e-4f, $"expected {expected}, got {actual}");
		}

		[Fact]
		public void MatrixTransformsPointScaleThenRotationThenTranslation()
		{
			// Row vectors: a * b applies a first. Scale 2, turn 90 degrees about Up (X goes to
			// Front, -Z), then move by (10, 0, 0).
			Matrix4 m = Matrix4.CreateScale(2) * Matrix4.CreateRotationY(Angle.FromDegrees(90)) * Matrix4.CreateTranslation(10, 0, 0);

			Near(new Vector3(10, 0, -2), Vector3.Transform(new Vector3(1, 0, 0), m));
			Near(new Vector3(10, 0, -2), (m * new Vector4(1, 0, 0, 1)).XYZ);
			// A direction is not moved.
			Near(new Vector3(0, 0, -2), m * new Vector3(1, 0, 0));

			Matrix4.Decompose(m, out Vector3 scale, out Quaternion rotation, out Vector3 translation);
			Near(new Vector3(2, 2, 2), scale);
			Near(new Vector3(10, 0, 0), translation);
			Near(Vector3.Front, rotation * Vector3.Right);
		}

		[Fact]
		public void InverseUndoesTheMatrixAndSingularFails()
		{
			Matrix4 m = Matrix4.CreateScale(1, 2, 4) * Matrix4.FromQuaternion(Quaternion.FromAngleAxis(Angle.FromDegrees(30), new Vector3(1, 1, 0))) * Matrix4.CreateTranslation(3, -5, 7);

			Assert.True(Matrix4.Invert(m, out Matrix4 inverse));
			Near(new Vector3(1, 2, 3), Vector3.Transform(Vector3.Transform(new Vector3(1, 2, 3), m), inverse));

			Assert.False(Matrix4.Invert(Matrix4.CreateScale(1, 0, 1), out Matrix4 singular));
			Assert.True(float.IsNaN(singular.M11));
		}

		[Fact]
		public void QuaternionsCombineRightToLeftLikeTheirMatrices()
		{
			Quaternion yawLeft = Quaternion.FromAngleAxis(Angle.FromDegrees(90), Vector3.Up);
			Quaternion pitchUp = Quaternion.FromAngleAxis(Angle.FromDegrees(90), Vector3.Right);

			// pitchUp * yawLeft turns by yawLeft first: Right -> Front -> Up.
			Near(Vector3.Up, pitchUp * yawLeft * Vector3.Right);
			Near(Vector3.Front, yawLeft * pitchUp * Vector3.Right);
			Near(Vector3.Up, Vector3.Transform(Vector3.Right, Matrix4.FromQuaternion(yawLeft) * Matrix4.FromQuaternion(pitchUp)));
			Near(Vector3.Right, (pitchUp * yawLeft).Inverse() * Vector3.Up);
		}

		[Fact]
		public void YawTurnsRightPitchUpAndRollRoundTrips()
		{
			Near(Vector3.Right, Quaternion.FromYawPitch(Angle.FromDegrees(90), Angle.Zero) * Vector3.Front);
			Near(Vector3.Up, Quaternion.FromYawPitch(Angle.Zero, Angle.FromDegrees(90)) * Vector3.Front);

			Angle yaw = default, pitch = default, roll = default;
			Quaternion.FromYawPitchRoll(Angle.FromDegrees(120), Angle.FromDegrees(-30), Angle.FromDegrees(45)).ToYawPitchRoll(ref yaw, ref pitch, ref roll);
			Assert.Equal(120, yaw.Degrees, 2);
			Assert.Equal(-30, pitch.Degrees, 2);
			Assert.Equal(45, roll.Degrees, 2);

			// LookRotation turns Front onto the direction; along up there is no such rotation.
			Near(new Vector3(1, 0, 1).GetNormalized(), Quaternion.LookRotation(new Vector3(1, 0, 1), Vector3.Up) * Vector3.Front);
			Assert.False(Quaternion.LookRotation(Vector3.Up * 3, Vector3.Up).IsValid);
			Assert.False(Quaternion.LookRotation(Vector3.Zero, Vector3.Up).IsValid);
		}

		[Fact]
		public void BoxClipsSegmentAndRayMeetsGround()
		{
			AxisBox3 box = AxisBox3.FromPoints(new Vector3(2, 2, 2), new Vector3(0, 0, 0));

			Assert.True(box.IntersectsWithSegment(new Line3(new Vector3(-1, 1, 1), new Vector3(3, 1, 1)), out Vector3 entrance, out Vector3 exit));
			Near(new Vector3(0, 1, 1), entrance);
			Near(new Vector3(2, 1, 1), exit);
			Assert.True(box.IntersectsWithSegment(new Line3(new Vector3(1, 1, 1), new Vector3(1, 5, 1)), out entrance, out exit));
			Near(new Vector3(1, 1, 1), entrance);
			Assert.False(box.IntersectsWithSegment(new Line3(new Vector3(-1, 1, 1), new Vector3(-0.5f, 1, 1)), out _, out _));
			Assert.False(AxisBox3.Empty.IntersectsWithSegment(new Line3(Vector3.Zero, Vector3.One), out _, out _));
			Assert.Equal(box, AxisBox3.Union(AxisBox3.Empty, box));

			Plane ground = Plane.FromPointNormal(Vector3.Zero, Vector3.Up);
			Near(new Vector3(3, 0, -4), ground.IntersectWithLine(new Line3(new Vector3(1, 2, -2), new Vector3(2, 1, -3))));
			Assert.True(ground.IntersectWithLine(new Line3(Vector3.Up, Vector3.Up + Vector3.Right)).IsNaN);
		}

		[Fact]
		public void AngleNormalizesIntoItsRange()
		{
			Assert.Equal(-90, Angle.FromDegrees(270).Normalize(AngleNormalizeMode.MinusPiToPi).Degrees, 3);
			Assert.Equal(-180, Angle.FromDegrees(180).Normalize(AngleNormalizeMode.PlusMinus180).Degrees, 3);
			Assert.Equal(270, Angle.FromDegrees(-90).Normalize(AngleNormalizeMode.Repeat).Degrees, 3);
			Assert.Equal(0, Angle.FromDegrees(-720).Normalize(AngleNormalizeMode.Repeat).Degrees, 3);
			Assert.Equal(Angle.FromDegrees(10), Angle.FromDegrees(30).Clamp(Angle.FromDegrees(-10), Angle.FromDegrees(10)));
		}

		[Fact]
		public void ColorsReadFromHexAndBytes()
		{
			Assert.Equal(new Color32(0xb2, 0xf4, 0xff, 0x80), Color32.ParseHex("#b2f4ff80"));
			Assert.Equal(new Color32(0xa6, 0xce, 0xe3, 255), Color32.ParseHex("a6cee3"));
			Assert.False(Color32.TryParseHex("#12345", out _));
			Assert.Throws<FormatException>(() => Color32.ParseHex("#zzzzzz"));
			Assert.Equal(Color32.ParseHex("#66000080"), Color32.ParseHex(Color32.ParseHex("#66000080").ToString()));

			Color32 c = Color32.FromARGB(0x80FF4020);
			Assert.Equal(new Color32(0xFF, 0x40, 0x20, 0x80), c);
			Assert.Equal(0x80FF4020u, c.ToARGB());

			Assert.Equal(new Color32(255, 0, 128, 255), new Color(1.5f, -1, 0.5f, 1).ToColor32());
			Color back = new Color(0.2f, 0.5f, 0.8f).ToLinearGamma().ToSrgbGamma();
			Assert.Equal(0.5f, back.G, 4);
		}

		[Fact]
		public void RectangleEdgesAndExpand()
		{
			Rectangle r = new Rectangle(10, 20, 30, 40);
			r.Left = 0;
			r.Bottom = 100;
			Assert.Equal(new Rectangle(0, 20, 40, 80), r);

			Rectangle bounds = Rectangle.Invalid;
			bounds.Expand(Rectangle.Invalid);
			Assert.False(bounds.IsValid);
			bounds.Expand(5, 5);
			bounds.Expand(new Rectangle(-5, 0, 2, 2));
			Assert.Equal(new Rectangle(-5, 0, 10, 5), bounds);

			Assert.Equal(new Rectangle(-4, 0, 17, 25), new Rectangle(0, 1, 10, 20) + new Borders(1, 3, 4, 4));
		}

		[Fact]
		public void TimeUnitsAndRemainder()
		{
			Time t = Time.FromMilliseconds(90000);
			Assert.Equal(1.5f, t.Minutes, 5);
			Assert.Equal(90, t.Seconds, 5);
			Assert.Equal(0.5f, Time.FromSeconds(2.5f) % Time.FromSeconds(1), 5);
			Assert.True(Time.FromSeconds(1) > Time.Zero);
		}
	}
}
