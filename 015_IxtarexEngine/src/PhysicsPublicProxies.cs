using System.ComponentModel;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	/// <summary>
	/// <para>Component that acts as a tag for a GameObject to use the scene geometry for collisions. It can be used in situations where the physics engine is actively updating the overall state of an object.</para>
	/// </summary>
	[Component("Physics/Colliders/Tag Static Mesh", enabled: true)]
	public class TagStaticMeshCollider : TagComponent
	{
	}

	/// <summary>
	/// <para>Static mesh tag component that is created with <c>Ignore</c> set.</para>
	/// </summary>
	[Component("Physics/Colliders/Tag Ignore Static Mesh", enabled: true)]
	public class TagIgnoreStaticMeshCollider : TagStaticMeshCollider
	{
		/// <summary>
		/// Creates the static mesh tag with <c>Ignore</c> set.
		/// </summary>
		public TagIgnoreStaticMeshCollider()
		{
			// Ignore is set in the constructor, so every instance starts with it set. In every
			// other respect the type behaves as TagStaticMeshCollider.
			Ignore = true;
		}
	}
}
