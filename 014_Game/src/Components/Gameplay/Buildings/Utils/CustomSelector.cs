/*
 * A mesh collider that takes its shape from the mesh already on its own object and is never drawn.
 * It still collides when that mesh is disabled.
 */
using System.Runtime.CompilerServices;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;

using Game.Components.Gameplay;
using Game.Components.Graphics._3D;
using static Game.Components.Graphics._3D.VertexUtils;


namespace Game.Components.Gameplay.Buildings.Utils
{
	[KeepInHeadlessMode(false), Component("Buildings/Utils/", false)]
	public class CustomSelector : LegacyMeshColliderComponent
	{
		public CustomSelector() : base(false)
		{
			AllowDisabledMeshCollision = true;
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			InitWithGameObjectMesh();
			SetRenderable(false);
		}
	}
}
