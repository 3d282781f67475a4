/*
 * Ground tile definitions for a tile grid. A base tile may have variant rows that point back to it
 * through BaseTileID, and SelectTile picks among a base tile and its variants by weight from a
 * seed, caching the pool on the base tile. Tile ids come from each base tile's position within its
 * layer. The void tile is found once by type and then cached.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Data.Generic.Extensions;
using Game.Data.Misc.Cells;
using Game.Utils;
using Game.Utils.Extensions;

namespace Game.Data.Misc
{
	public class Ground : IdData
	{
		#region Static

		private static Ground s_voidTile = null;

		/// <summary>
		/// Cached on first success; if no Void row exists, the table is searched again on each
		/// access.
		/// </summary>
		public static Ground VoidTile => s_voidTile ?? (s_voidTile = Grounds.Table.FirstOrDefault(g => g.Type == EType.Void));

		#endregion

		public enum EType
		{
			Ground,
			Road,
			Void,
		}

		public enum EPermission
		{
			None,
			Default,
			Road,
			Water,
		}

		/// <summary>
		/// The layers a ground is painted on (Layer): paving is the base layer, roads go above it.
		/// </summary>
		public static class GroundLayer
		{
			public const int PAVING = 0;
		}

		#region Data

		// GROUND

		public EType Type { get; set; }
		public int Layer { get; set; }
		public int Priority { get; set; }
		public bool Vehicles { get; set; }

		/// <summary>
		/// Set on variants; a null base marks this row as a base tile.
		/// </summary>
		public GroundCell BaseTileID { get; set; }
		public string  IconPath            { get; set; } = string.Empty;
		public EPermission Permission      { get; set; } = EPermission.None;
		public ColourCell ColourTint       { get; set; } = new ColourCell();
		public string OnDriveVfxPath       { get; set; } = string.Empty;
		public string OnBuildVfxPath       { get; set; } = string.Empty;

		public int Weight { get; set; }
		public GroundCell ShoreTileID { get; set; }
		public int TrafficWeight { get; set; }
		/// <summary>
		/// Both coordinates default to -1, which leaves the tile inactive until they are set.
		/// </summary>
		public int TileX { get; set; } = -1;
		public int TileY { get; set; } = -1;
		public bool ApplyEpsilon { get; set; } = true;

		public Ground BaseTile => BaseTileID?.Data;                          // Base tile
		/// <summary>
		/// Falls back to the tile itself when no shore tile is named.
		/// </summary>
		public Ground ShoreTile => ShoreTileID?.Data ?? this; // Shore tile

		public bool IsVoid          => this == VoidTile;
		public bool IsWater         => Permission == EPermission.Water;
		public bool IsMasterEdit    => IsVoid;
		public bool IsEditable      => IsBaseTile && !string.IsNullOrWhiteSpace(IconPath);

		#endregion

		private int? _layerIndex;

		private int _GetLayerIndex()
		{
			if (_layerIndex == null)
			{
				// Numbers every base tile in one pass, ordered by Layer then Index and counted
				// from 0 within each layer: layers 0, 0, 1 give indices 0, 1, 0.
				var tiles = Grounds.Table.Where(g => g.IsBaseTile).OrderBy(g => g.Layer).ThenBy(g => g.Index).ToList();

				// Starting from int.MinValue makes the first tile open a new layer group.
				for (int li = 0, layer = int.MinValue, i = 0, c = tiles.Count; i < c; ++i)
				{
					var tile = tiles[i];
					if (tile.Layer == layer)
						tile._layerIndex = li++;
					else
					{
						layer = tile.Layer;
						li = 0;
						tile._layerIndex = li++;
					}
				}
			}

			return _layerIndex.Value;
		}

		public int LayerIndex => _GetLayerIndex();
		/// <summary>
		/// Variants share their base tile's id. Layer-0 tiles use LayerIndex and other layers add
		/// 1, so the first tile of layer 2 gets 1.
		/// </summary>
		public int TileID => BaseTile?.TileID ?? (Layer == 0 ? LayerIndex : LayerIndex + 1);

		/// <summary>
		/// A zero weight stays active; only a negative weight or an unset coordinate deactivates
		/// the tile.
		/// </summary>
		public bool IsActive => TileX >= 0 && TileY >= 0 && !(Weight < 0);
		public bool AllowVehicles => Vehicles && !(TrafficWeight < 0);

		public bool IsBaseTile => BaseTile == null;

		// ----------------

		#region Variants

		private List<Ground> _tiles;
		private int _tilesTotalWeight;

		public IList<Ground> EquivTiles => _tiles ?? _CacheTiles();

		private IList<Ground> _CacheTiles()
		{
			// An active tile with positive weight joins its active, positive-weight variants in
			// the pool.
			if (IsActive && Weight > 0)
			{
				_tiles = Grounds.Table.Where(p => p.BaseTile == this && p.IsActive && p.Weight > 0).ToList();
				_tiles.Add(this);
				_tilesTotalWeight = _tiles.Sum(t => t.Weight);
			}
			else
			{
				// Otherwise the active variants are taken. If any has positive weight, only those
				// stay; if none does, the zero-weight ones stay, plus this tile when it is active,
				// and the total is 0.
				_tiles = Grounds.Table.Where(p => p.BaseTile == this && p.IsActive).ToList();
				_tilesTotalWeight = _tiles.Sum(t => t.Weight);

				if (_tilesTotalWeight > 0)
				{
					_tiles = _tiles.Where(t => t.Weight > 0).ToList();
					_tilesTotalWeight = _tiles.Sum(t => t.Weight);
				}
				else if (IsActive)
					_tiles.Add(this);
			}

			return _tiles;
		}

		public Ground SelectTile(int seed)
		{
			var baseTile = BaseTile ?? this;
			// Reading EquivTiles first fills _tilesTotalWeight on the base tile, which the checks
			// below depend on.
			var tiles = baseTile.EquivTiles;

			if (tiles.Count == 0)
				return baseTile;

			if (tiles.Count == 1)
				return tiles[0];

			// A zero total means every pooled tile has weight 0, so the pick is uniform by index.
			if (baseTile._tilesTotalWeight == 0)
			{
				var i = new FastRandom(seed).Next(tiles.Count);
				return tiles[i];
			}

			// Weights 3 and 1 give a total of 4; a draw of 3 passes the first (3-3=0) and returns
			// the second.
			var total = new FastRandom(seed).Next(baseTile._tilesTotalWeight);
			for (int i = 0, c = tiles.Count; i < c; ++i)
			{
				if (total < tiles[i].Weight)
				{
					return tiles[i];
				}

				total -= tiles[i].Weight;
			}

			return baseTile ?? this;
		}

		#endregion

		public override string ToString() => $"Ground : {ID} ({Id})";
	}
}
