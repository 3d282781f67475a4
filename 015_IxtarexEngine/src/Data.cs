/*
 * Supplies baked indirect light and simple blob-shadow parameters to rendering. A light probe
 * cloud reads a count-prefixed list of 27-float probe records and, for a queried position, asks
 * its point cloud field for the containing cell and barycentric weights, then blends that cell's
 * three or four probes into one reused output point. A shadow component claims a slot from a
 * counter shared by all instances on its first render and then writes its position, radius,
 * softness and ambient radius into global material parameters named after that slot. A light
 * extension reports whether a light needs a shadow map.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;
using Ixtarex.Engine.Irradiance;
using Ixtarex.Templates;
using System.IO;

namespace Ixtarex.Engine
{
	public class LightProbe
	{
		public IrradiancePoint Point { get; set; } = IrradiancePoint.CreateDefault();

		public LightProbe()
		{
		}

		public void Read(BinaryReader reader)
		{
			// Reads exactly 27 consecutive floats in stream order, so each probe record is 108
			// bytes and Point.Data must hold at least 27 entries.
			for (int i = 0; i < 27; ++i)
			{
				Point.Data[i] = reader.ReadSingle();
			}
		}
	}

	/// <summary>
	/// Provides irradiance by interpolating the light probes stored in a point cloud field,
	/// over the tetrahedron or triangle that contains the requested position.
	/// </summary>
	[Component("Graphics/Lighting/Light Probe Cloud", false)]
	public class LightProbeCloudComponent : PointCloudFieldComponent<LightProbe>, IIrradianceProvider
	{
		/// <summary>
		/// GetIrradiancePoint overwrites this instance in place and returns it, so a result kept by
		/// a caller changes on the next successful lookup.
		/// </summary>
		private IrradiancePoint outputPoint = IrradiancePoint.CreateDefault();

		public IrradiancePoint GetIrradiancePoint(Vector3 position)
		{
			Vector4 barycentricVector = default(Vector4);
			// The search runs in object space; with no field or no containing cell the index is -1
			// and the shared default point is returned.
			int nClosestCellIdx = this.PointCloudField != null ? this.PointCloudField.SearchCell(this.WorldToObject(position), out barycentricVector) : -1;
			if (nClosestCellIdx != -1)
			{
				var cell = this.PointCloudField.Cells[nClosestCellIdx];
				var points = Elements;
				// A negative P3 marks a three-point cell, so only the first three barycentric
				// weights are used.
				if (cell.P3 >= 0)
				{
					// tetrahedron
					outputPoint.InPlaceTetrahedralInterpolation(
						points[cell.P0].Point, points[cell.P1].Point, points[cell.P2].Point, points[cell.P3].Point, barycentricVector);
				}
				else
				{
					// triangle
					outputPoint.InPlaceTriangularInterpolation(
						points[cell.P0].Point, points[cell.P1].Point, points[cell.P2].Point, barycentricVector.XYZ);
				}
				return outputPoint;
			}

			return IrradiancePoint.Default;
		}

		public override List<LightProbe> ReadElements(BinaryReader reader)
		{
			// The count comes first and also sets the list capacity; a count of zero gives an
			// empty list.
			var pointCount = reader.ReadInt32();
			var list = new List<LightProbe>(pointCount);
			for (int i = 0; i < pointCount; ++i)
			{
				var lightProbe = new LightProbe();
				lightProbe.Read(reader);
				list.Add(lightProbe);
			}
			return list;
		}

		/// <summary>
		/// Every position gets full weight 1 and the method always reports success.
		/// </summary>
		public bool GetInfluenceWeight(Vector3 pos, out float weight)
		{
			weight = 1;
			return true;
		}
	}

	/// <summary>
	/// Feeds the global material parameters used to produce soft shadows
	/// </summary>
	[Component("Graphics/Lighting/ShadowComponent", false)]
	public class ShadowComponent : Component
	{
		private IMaterialParameter shadowPositionParam;
		private IMaterialParameter shadowRadiusParam;
		private IMaterialParameter shadowSoftnessParam;
		private IMaterialParameter ambientRadiusParam;

		private int shadowersMax;
		/// <summary>
		/// Static, so every ShadowComponent draws its slot from one shared counter.
		/// </summary>
		private static int shadowersCount;
		private int shadowerIndex;

		/// <summary>
		/// Offset from the game object's world position
		/// </summary>
		public Vector3 ShadowOffset { get; set; }
		public float ShadowRadius { get; set; }
		public float ShadowSoftness { get; set; }
		public float AmbientShadowRadius { get; set; }

		public ShadowComponent()
		{
			ShadowOffset = new Vector3(0.0f, 0.30f, 0.0f);
			ShadowRadius = 0.4f;
			ShadowSoftness = 0.3f;
			AmbientShadowRadius = 1.0f;
			shadowersMax = 4;
			shadowersCount = 0;
			shadowerIndex = -1;
		}

		private void AssignIndex()
		{
			if (shadowerIndex >= 0)
				return;
			// Wraps the counter into the range 0 to shadowersMax - 1; with a counter of 5 and a
			// maximum of 4 the slot is 1 and the counter becomes 6, so a fifth shadower shares
			// slot 0 with the first.
			shadowerIndex = shadowersCount % shadowersMax;
			shadowersCount++;
		}

		// Get the next free entry in the arrays of shadowers items
		private void SetShadowParameters()
		{
			if (Active)
			{
				if (GameObject != null)
				{
					AssignIndex();
					// Slot 2 looks up "shadow2Position"; a parameter that is not valid is skipped
					// instead of written.
					shadowPositionParam = Material.GetGlobalParameter("shadow" + shadowerIndex.ToString() + "Position");
					if (shadowPositionParam.IsValid)
						shadowPositionParam.SetValue(GameObject.WorldPosition + ShadowOffset);
					shadowRadiusParam = Material.GetGlobalParameter("shadow" + shadowerIndex.ToString() + "Radius");
					if (shadowRadiusParam.IsValid)
						shadowRadiusParam.SetValue(ShadowRadius);
					shadowSoftnessParam = Material.GetGlobalParameter("shadow" + shadowerIndex.ToString() + "Softness");
					if (shadowSoftnessParam.IsValid)
						shadowSoftnessParam.SetValue(ShadowSoftness);
					ambientRadiusParam = Material.GetGlobalParameter("ambient" + shadowerIndex.ToString() + "Radius");
					if (ambientRadiusParam.IsValid)
						ambientRadiusParam.SetValue(AmbientShadowRadius);
				}
			}
		}

		public override void OnRender(RenderInfo renderInfo)
		{
			// A slot is taken on the first render and kept for later frames.
			SetShadowParameters();
		}
	}

	public static class LightComponentExtensions
	{
		public static bool HasShadowMap(this LightComponent light)
		{
			// Both conditions are required: a dynamic light in any other shadow mode, or a
			// shadow-mapped light that is not dynamic, returns false.
			return light.LightUsage == LightComponent.Usage.Dynamic &&
				light.ShadowMode == LightComponent.EShadowMode.ShadowMap;
		}
	}
}
