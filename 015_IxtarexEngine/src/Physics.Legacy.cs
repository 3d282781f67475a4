/*
 * Base physics component that owns a collision matrix with default layer pairings and maps layer
 * names to CollisionLayer values. The first nine enum names are built-in layers; game layers
 * follow in order, so game layer k takes value 9 + k.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Component that acts as a base for a physics system. Use GetPhysics() on <see cref="World"/> to get the current physics system.
	/// </summary>
	public abstract class BasePhysics : Component
	{
		public static bool PhysicsMultithreaded { get; set; } = true;

		public virtual void UpdatePhysics(float dt)
		{
		}

		public virtual void UpdateVisualDebugger()
		{
		}

		internal List<string> layer_names;

		internal Dictionary<string, string> layer_names_dict;

		internal List<string> gameLayers = new List<string>();

		public List<string> GameLayers
		{
			get => gameLayers;
			set
			{
				gameLayers = value;
				CollectLayerNames();
			}
		}

		internal void CollectLayerNames()
		{
			layer_names?.Clear();
			// Built-in names come first, then non-null game layers; ToDictionary throws if any
			// name repeats.
			layer_names = Enum.GetNames(typeof(CollisionLayer)).ToList().GetRange(0, 9);
			if (gameLayers != null)
			{
				layer_names.InsertRange(9, gameLayers.Where(s => s != null));
			}

			layer_names_dict = layer_names.ToDictionary(x => x, x => x);
		}

		public CollisionMatrix CollisionMatrix { get; set; }

		public IEnumerable<string> Layers
		{
			get
			{
				if (layer_names == null)
				{
					CollectLayerNames();
				}
				return layer_names.AsEnumerable();
			}
		}

		public Dictionary<string, string> LayersDict
		{
			get
			{
				if (layer_names == null)
				{
					CollectLayerNames();
				}
				return layer_names_dict;
			}
		}

		public int LayersCount
		{
			get
			{
				return 9 + GameLayers.Count;
			}
		}

		public BasePhysics()
		{
			GameLayers = new List<string>();

			this.CollisionMatrix = new CollisionMatrix();
			// Every layer starts colliding with every other, then chosen pairs are cleared; each
			// write is mirrored, so Static against Keyframe is off both ways.
			for (int i = 0; i < 16; ++i)
			{
				CollisionMatrix[(CollisionLayer)i] = CollisionMask.All;
			}
			CollisionMatrix[CollisionLayer.Static, CollisionLayer.Static] = false;
			CollisionMatrix[CollisionLayer.Static, CollisionLayer.Keyframe] = false;
			CollisionMatrix[CollisionLayer.Keyframe, CollisionLayer.Keyframe] = false;
			CollisionMatrix[CollisionLayer.Debris, CollisionLayer.Debris] = false;

			// Clearing the whole row also clears this layer's bit in every other row, so the query
			// layer then collides only with the one layer re-enabled.
			CollisionMatrix[CollisionLayer.QueryStatic] = CollisionMask.None;
			CollisionMatrix[CollisionLayer.QueryStatic, CollisionLayer.Static] = true;

			CollisionMatrix[CollisionLayer.QueryDynamic] = CollisionMask.None;
			CollisionMatrix[CollisionLayer.QueryDynamic, CollisionLayer.Dynamic] = true;

			CollisionMatrix[CollisionLayer.Editor] = CollisionMask.None;
			CollisionMatrix[CollisionLayer.EditorOverlay] = CollisionMask.None;
		}

		public CollisionLayer NameToCollisionLayer(string name)
		{
			int index = GameLayers.IndexOf(name);
			if (index != -1)
			{
				// Game layer names win over enum names; e.g. index 1 maps to value 10.
				return (CollisionLayer)(9 + index);
			}

			var parseResult = Enum.TryParse(name, out CollisionLayer result);
			return parseResult ? result : CollisionLayer.None;
		}

		public string CollisionLayerToName(CollisionLayer layer)
		{
			if (layer >= (CollisionLayer)9)
			{
				// An out-of-range index or a null list yields an empty string.
				return GameLayers?.ElementAtOrDefault(layer - (CollisionLayer)9) ?? "";
			}
			return Enum.GetName(typeof(CollisionLayer), layer);
		}

		public CollisionMask NameToCollisionMask(string name)
		{
			// For example, layer value 10 gives mask 1 << 10 = 1024.
			return (CollisionMask)(1 << (int)NameToCollisionLayer(name));
		}
	}
}
