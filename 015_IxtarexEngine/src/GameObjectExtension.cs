/*
 * Computes a bounding box, in the target's own object space, around the vertices of every mesh
 * component on the game object that is not editor-only, and reports whether any such mesh was
 * found.
 */
using System.Linq;

namespace Ixtarex.Engine
{
	public static class GameObjectExtension
	{
		public static (bool entitiesFound, AxisBox3 box) FitBoxToMeshes(this GameObject target)
		{
			var meshes = target.AllComponents.Where(c => c is MeshComponent && !c.IsEditorOnly()).Cast<MeshComponent>();
			var box = AxisBox3.Empty;

			bool entitiesFound = meshes != null && meshes.Count() > 0;

			if (entitiesFound)
			{
				foreach (var mesh in meshes)
				{
					var allVertexPosition = mesh.GetAllVertexPositions();

					var allPointsInsideObject = new System.Collections.Generic.List<Vector3>(allVertexPosition.Length);
					foreach (var v in allVertexPosition)
					{
						var worldp = mesh.GameObject.ObjectToWorld(v);
						// Passing each vertex through world space moves it from its mesh's object
						// space into the target's, so all points share the box's frame.
						var objectpoint = target.WorldToObject(worldp);
						allPointsInsideObject.Add(objectpoint);
					}

					// The box starts empty and grows by union, one mesh at a time.
					box = AxisBox3.Union(box, AxisBox3.FromPoints(allPointsInsideObject.ToArray()));
				}
			}

			return (entitiesFound, box);
		}
	}
}
