/*
 * Tracks whether a building that needs power touches a powered tile, and shows or clears the
 * power-off bubble. CheckForPower walks the one-cell strips around the footprint and stops at the
 * first cell that is powered or lies off the ground canvas. The world-level overload reruns the
 * check for every building on the map. Buildings that do not need power, are not ready or belong
 * to a visited player count as powered.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Components.Gameplay.Emotes;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.Generic.Extensions;
using Game.Data.SemEvents;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using Game.Components.Graphics.VFX;
using Game.Components.Graphics._2D;
using Game.Utils.TokenTables;
using Game.Components.Util;
using Game.Components.Graphics;
using Game.Components.CRM;
using Game.Components.Audio;

namespace Game.Components.Gameplay.Buildings.Generic
{
	[Scriptable]
	[ComponentAttribute("Buildings/", true)]
	public abstract partial class BuildingComponent : InteractableComponent, IBubbleAnchor, IFastAccess
	{
		/// <summary>
		/// Emotes waiting for the emote manager to load; null when nothing is queued.
		/// </summary>
		private HashSet<(Emote Emote, string[] Args)> _pendingEmotes;
		private bool _powerOff;

		/// <summary>
		/// Gets whether power is on.
		/// </summary>
		public bool IsPowered => !_powerOff;

		/// <summary>
		/// Gets whether contact with a power source is required to function.
		/// </summary>
		public bool RequiresPower => Data?.NeedPower ?? false;

		/// <summary>
		/// isMoved sends the bubble again even when power was already off.
		/// </summary>
		private void _SetPowerOff(bool isMoved)
		{
			if (!_powerOff || isMoved)
			{
				_powerOff = true;
				_SetBubble(EBubbleType.PowerOff, Bubble.CreateMissingPower(), false);
			}
		}
		private void _SetPowerOn()
		{
			if (_powerOff)
			{
				_powerOff = false;
				_SetBubble(EBubbleType.PowerOff, null, false);
			}
		}

		/// <summary>
		/// Four strips one cell wide along the sides of the footprint, without the diagonal
		/// corners, returned as positions at the PosXPosZ origin.
		/// </summary>
		private IEnumerable<MapComponent.Position> _GetPowerCheckTilePositions()
		{
			var area = Area;
			var horDepth = new MapComponent.Area(area.MinBounds.x - 1, area.MinBounds.y, area.MinBounds.z, area.MinBounds.x, area.MaxBounds.y, area.MaxBounds.z);
			var horWidth = new MapComponent.Area(area.MaxBounds.x, area.MinBounds.y, area.MinBounds.z, area.MaxBounds.x + 1, area.MaxBounds.y, area.MaxBounds.z);
			var verWidth = new MapComponent.Area(area.MinBounds.x, area.MinBounds.y, area.MinBounds.z - 1, area.MaxBounds.x, area.MaxBounds.y, area.MinBounds.z);
			var verDepth = new MapComponent.Area(area.MinBounds.x, area.MinBounds.y, area.MaxBounds.z, area.MaxBounds.x, area.MaxBounds.y, area.MaxBounds.z + 1);
			var positions = horDepth.GetSubAreas().Concat(horWidth.GetSubAreas()).Concat(verWidth.GetSubAreas()).Concat(verDepth.GetSubAreas()).
																							Select(a => a.GetPosition(MapComponent.Area.EOrigin.PosXPosZ));
			return positions;
		}

		internal static void CheckForPower(Ixtarex.Engine.World w)
		{
			if (w == null)
				return;
			var map = w.GetMap();
			if (map == null)
				return;
			map.GetBuildings().ForEach(b => b.CheckForPower());
		}
		internal void CheckForPower(bool isMoved = false)
		{
			if (RequiresPower && IsReady && !VisitedPlayer)
			{
				var ground = World.GetGround();
				var profile = ground?.CurrentProfile;

				if (profile != null)
				{
					var tilesPos = _GetPowerCheckTilePositions();
					bool powerFound = false;
					foreach (var pos in tilesPos)
					{
						var canvas = profile.GetCanvasForPosition(pos);
						// A cell with no canvas, or outside it, counts as powered, so buildings at
						// the canvas edge are not flagged.
						if (canvas == null || !canvas.IsValid(pos))
						{
							powerFound = true;
							break;
						}

						var tile = canvas.LoadTile(pos);
						if (tile.IsPowered)
						{
							powerFound = true;
							break;
						}
					}
					if (powerFound)
						_SetPowerOn();
					else
						_SetPowerOff(isMoved);
				}

			}
			else
			{
				_SetPowerOn();
			}
		}
	}
}
