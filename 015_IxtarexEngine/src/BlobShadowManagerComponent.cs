/*
 * Draws soft shadow quads on the nav mesh under active blob shadow objects, all in one dynamic
 * mesh. Update projects each object down onto the nav mesh and fills the mutable half of a
 * double-buffered list. OnBeforeRender swaps the halves, and OnRender turns the presentable list
 * into vertices faded by camera distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[Component("Graphics/Lighting/Blob Shadow Manager", true)]
	[FastAccess]
	public class BlobShadowManagerComponent : MeshComponent
	{
		public static bool EnableBlobShadows = true;

		[Radius]
		public float MinDistance { get; set; } = 20f;

		[Radius]
		public float MaxDistance { get; set; } = 30f;

		/// <summary>
		/// Makes sure this component calls navMesh.Initialize at most once, even if the nav mesh
		/// still reports not initialized afterwards.
		/// </summary>
		private bool navMeshInitialized;
		private INavMesh navMesh;

		private PresentableObject<List<ShadowInfo>> shadows = new PresentableObject<List<ShadowInfo>>();
		/// <summary>
		/// List capacity the mesh part was last sized for; a change forces the part and both
		/// buffers to be rebuilt.
		/// </summary>
		private int previousCapacity;
		private Material material;
		private MeshPart<Vertex> part;

		private Vertex[] vertices;
		private int[] indices;

		protected override void OnCreate()
		{
			base.OnCreate();

			if (!EnableBlobShadows)
			{
				Enabled = false;
			}

			material = Material.FromFile("BlobShadow.bdae");
			// Takes the first nav mesh in the world at creation only; a nav mesh added later is
			// not picked up, and without one Update does nothing.
			navMesh = World.Root.AllComponents.OfType<INavMesh>().FirstOrDefault();

			GeometryFactory.CreateEmpty(this);
		}

		protected override void OnDestroy()
		{
			material?.Dispose();
			material = null;
		}

		public override bool IsGroupMember(ComponentGroup group) => true;

		public override void OnBeforeRender(RenderInfo renderInfo)
		{
			shadows.Swap();
		}

		public override void OnRender(RenderInfo renderInfo)
		{
			if (renderInfo.Camera != null)
			{
				UpdateMesh(renderInfo.Camera.GameObject.WorldPosition);
			}
		}

		public override void OnEditorUpdate()
		{
			if (World.PlayMode == PlayMode.Stopped)
			{
				Update();
			}
		}

		public override void OnUpdate()
		{
			Update();
		}

		private void Update()
		{
			if (navMesh == null)
			{
				return;
			}

			if (!navMesh.IsInitialized && !navMeshInitialized)
			{
				navMesh.Initialize();
				navMeshInitialized = true;
			}

			ClearShadows();

			foreach (BlobShadowComponent blobShadow in World.EnumerateActiveComponents<BlobShadowComponent>(ComponentGroupOptions.None))
			{
				var position = blobShadow.GameObject.WorldPosition;
				var height = 2f;
				// Samples 2 units above the object; a negative result skips the shadow, otherwise
				// the result minus that offset is the drop from object to shadow plane.
				var targetHeight = navMesh.GetHeight(position + Vector3.Up * height);
				if (targetHeight >= 0)
				{
					targetHeight -= height;

					// Example: Radius 1, FocusScale 1, Focus 0.75 and drop 0.5 give focus 0.5,
					// inner radius 0.5, outer radius 1.25 and full opacity; at drop 3.5 focus is
					// -1, so opacity is 0.
					var relativeHeight = targetHeight / (blobShadow.Radius * 2f * blobShadow.FocusScale);
					var focus = blobShadow.Focus - relativeHeight;

					var innerFactor = GameMath.Clamp01(focus);
					var opacityFactor = GameMath.Clamp01(focus + 1f);

					var innerRadius = blobShadow.Radius * innerFactor;
					var radius = blobShadow.Radius + .5f * ((1f - innerFactor) * blobShadow.Radius);
					var opacity = blobShadow.Opacity * opacityFactor;

					AddShadow(position - Vector3.Up * targetHeight, innerRadius, radius, opacity);
				}
			}

			shadows.Dirty = true;
		}

		private void UpdateMesh(Vector3 cameraPosition)
		{
			var shadowList = shadows.Presentable;

			// Buffers follow list capacity, not count, so they are rebuilt only when capacity
			// changes; an empty list still gets one quad.
			if (previousCapacity != shadowList.Capacity || part == null)
			{
				ClearParts();

				var capacity = Math.Max(shadowList.Capacity, 1);

				part = AddPart<Vertex>(PrimitiveType.IndexedTriangleList, capacity * 4, capacity * 6, material, MeshOptions.DynamicVertex);
				vertices = new Vertex[capacity * 4];
				indices = new int[capacity * 6];

				for (var i = 0; i < capacity; i++)
				{
					// Two triangles per quad, corners (0,1,2) and (3,2,1); indices never change,
					// so they are set once per rebuild.
					indices[i * 6] = i * 4;
					indices[i * 6 + 1] = i * 4 + 1;
					indices[i * 6 + 2] = i * 4 + 2;
					indices[i * 6 + 3] = i * 4 + 3;
					indices[i * 6 + 4] = i * 4 + 2;
					indices[i * 6 + 5] = i * 4 + 1;
				}

				part.SetIndices(indices);

				previousCapacity = shadowList.Capacity;

			}

			for (var i = 0; i < shadowList.Count; i++)
			{
				var info = shadowList[i];

				var distance = Vector3.Distance(info.Position, cameraPosition);
				// Linear fade: with the defaults 20 and 30, a shadow 25 units away gets fade 0.5,
				// and beyond 30 it vanishes.
				var fade = 1f - GameMath.Clamp01((distance - MinDistance) / (MaxDistance - MinDistance));

				for (var corner = 0; corner < 4; corner++)
				{
					vertices[(i * 4) + corner].Radius = new Vector2(info.InnerRadius, info.Radius);
					vertices[(i * 4) + corner].Color = Color32.Black.WithA((byte)(fade * info.Opacity * 255));
					vertices[(i * 4) + corner].Center = info.Position;
				}

				vertices[(i * 4)].Position = info.Position + (Vector3.Right + Vector3.Front) * info.Radius;
				vertices[(i * 4) + 1].Position = info.Position + (Vector3.Left + Vector3.Front) * info.Radius;
				vertices[(i * 4) + 2].Position = info.Position + (Vector3.Right + Vector3.Back) * info.Radius;
				vertices[(i * 4) + 3].Position = info.Position + (Vector3.Left + Vector3.Back) * info.Radius;
			}

			part.SetVertices(vertices);
			// Only the filled quads are drawn; vertices past Count keep stale data but lie outside
			// the primitive count.
			part.PrimitiveCount = shadowList.Count * 2;

			UpdateBoundingBox();
		}

		private void AddShadow(Vector3 position, float innerRadius, float radius, float opacity)
		{
			shadows.Mutable.Add(new ShadowInfo() { Position = position, InnerRadius = innerRadius, Radius = radius, Opacity = opacity });
		}

		private void ClearShadows()
		{
			shadows.Mutable.Clear();
		}

		private struct ShadowInfo
		{
			public Vector3 Position;
			public float InnerRadius;
			public float Radius;
			public float Opacity;
		}

		private struct Vertex
		{
			[VertexPosition]
			public Vector3 Position;
			[VertexColor(0)]
			public Color32 Color;
			[VertexTexture(0)]
			public Vector3 Center;
			[VertexTexture(1)]
			public Vector2 Radius;
		}
	}
}
