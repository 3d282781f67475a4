/*
 * Defines a mesh component with no fast-access members of its own. The constructor asks
 * GeometryFactory to set it up as empty geometry. Its IFastAccess methods only forward calls at
 * nonzero levels to base classes.
 */
using Ixtarex;
using Ixtarex.Aspects;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	[Component("Graphics/Geometry/Empty Mesh", false)]
	public class EmptyMeshComponent : MeshComponent, IFastAccess
	{
		public EmptyMeshComponent()
		{
			GeometryFactory.CreateEmpty(this);
		}
		


		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// At level 0 there is no member here, so the value is dropped without error.
			if( level != 0 )
				base.SetFastValueAtLevel(token, level-1, value);
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			if( level != 0 )
				return base.GetFastValueAtLevel(token, level-1);
			// Level 0 yields null, since no member here has a token.
			return null;
		}

		static Dictionary<FastTokenKey, int> __FastAccessMap = null;

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetEmptyMeshFastToken(FastTokenKey fastTokenKey, int level)
		{
			int ret;
			// initialize map of mangled names for quick access
			if( __FastAccessMap == null )
				__FastAccessMap = new Dictionary<FastTokenKey, int>(0)
				{
				};
			// The map is empty, so every name is resolved by SceneNodeComponent one level up.
			if( !__FastAccessMap.TryGetValue(fastTokenKey, out ret) )
				ret = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
			else
				ret |= (level << 24);
			return ret;
		}
	}
}
