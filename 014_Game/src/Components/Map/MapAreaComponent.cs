/*
 * Marks a rectangular grid of cells at the game object's world position and keeps it registered
 * with the map while the component is active. Activation, start and post-start call SetActive with
 * the current state, while deactivation and stop pass false. A non-null _area means this component
 * is registered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Components.Map {
	[Component("Map/", false)]
	public class MapAreaComponent : GameComponent, IFastAccess
	{
		#region Enums

		public enum EState
		{
			Available,
			Blocked
		}

		#endregion
		#region Private members

		private MapComponent.Area _area;
		private int _numCellX = 15;
		private int _numCellZ = 10;

		#endregion
		#region Public members

		public MapComponent.Area Area
		{
			get { return _area; }
		}

		public EState State { get; set; }

		public int NumCellX
		{
			get
			{
				return _numCellX;
			}

			set
			{
				// Values below 1 become 1, so 0 or -3 give 1; the size takes effect the next time
				// an area is built.
				_numCellX = Math.Max(1, value);
			}
		}

		public int NumCellZ
		{
			get
			{
				return _numCellZ;
			}

			set
			{
				_numCellZ = Math.Max(1, value);
			}
		}
		
		public bool GroundPainting { get; set; } = true;

		#endregion

		#region Public methods

		public MapAreaComponent()
		{
			this.MarkPropAsOverridden("Enabled", true);
		}

		/// <summary>
		/// Reapplies the template with the world in the context, then rebuilds the area from the
		/// new position and size only if one exists, so an inactive component stays without one.
		/// </summary>
		private void _RestoreAreas()
		{
			if (GameObject.Template != null)
			{
				TemplateContext context = new TemplateContext(true);
				context["World"] = World;
				GameObject.Template?.ApplyTo(GameObject, ApplyOptions.All, context);
				if (_area != null)
				{
					_area = CreateArea();
				}
			}
		}

		internal void SetActive(bool activated)
		{
			if (Map != null)
			{
				// Only real transitions act, keyed on whether _area exists, so repeated calls with
				// the same flag neither register twice nor remove an unregistered area; with no
				// map nothing changes until a later lifecycle call.
				if (activated && _area == null)
				{
					_area = CreateArea();
					Map.AddActiveArea(this);
				}
				else if (!activated && _area != null)
				{
					Map.RemoveActiveArea(this);
					_area = null;
				}
			}
		}
		public MapComponent.Area CreateArea()
		{
			// Each call builds a new Area from the current position, so moving the object later
			// does not move a registered area until it is rebuilt.
			return new MapComponent.Area(GameObject.WorldPosition, NumCellX, NumCellZ, MapComponent.Area.EOrigin.NegXPosZ);
		}

		#endregion
		#region Life Cycle methods

		public override void OnActivate()
		{
			base.OnActivate();
			SetActive(true);
		}

		public override void OnDeactivate()
		{
			SetActive(false);
			base.OnDeactivate();
		}

		// The game object was added to the world
		public override void OnStart()
		{
			base.OnStart();
			_RestoreAreas();
			SetActive(Active);
		}

		// The map is known from its own post start, after every start of the level: an area
		// that starts with the level registers here.
		public override void OnPostStart()
		{
			base.OnPostStart();
			SetActive(Active);
		}

		// The game object will be removed from the world
		public override void OnStop()
		{
			SetActive(false);
			base.OnStop();
		}

		#endregion
		#region Debug methods

		public override string ToString()
		{
			// For example, a registered available 15 by 10 area prints Available - 15×10 - Active.
			return string.Format("{0} - {1}×{2} - {3}", State, NumCellX, NumCellZ, _area != null ? "Active" : "Inactive");
		}
		#endregion

		#region Aspects Members

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Token 4 is the read-only Area, so writing it does nothing; tokens 2 and 3 set cell
		/// counts without the minimum of 1, while 7 and 8 use the clamping setters.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value) { if (level != 0) { base.SetFastValue(token,level-1,value); return; } switch(token) {
			case 4: break;
			case 1: { _area = (MapComponent.Area)value; break; }
			case 2: { _numCellX = (int)value; break; }
			case 3: { _numCellZ = (int)value; break; }
			case 5: { State = (EState)value; break; }
			case 6: { GroundPainting = (Boolean)value; break; }
			case 7: { NumCellX = (int)value; break; }
			case 8: { NumCellZ = (int)value; break; }
			default: throw new FastAccessException(token);
		} }

		object IFastAccess.GetFastValue(int token, int level) { if (level != 0) return base.GetFastValue(token,level-1);  switch(token) {
			case 1: return _area;
			case 2: return _numCellX;
			case 3: return _numCellZ;
			case 4: return Area;
			case 5: return State;
			case 6: return GroundPainting;
			case 7: return NumCellX;
			case 8: return NumCellZ;
			default: throw new FastAccessException(token);
		} }

		/// <summary>
		/// Known keys get the level packed into bits 24 and up; others are resolved by
		/// GameComponent one level deeper.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int GetFastAccessToken(FastTokenKey fastTokenKey, int level) { if (__FastAccessMap==null) __FastAccessMap = new Dictionary<FastTokenKey,int>(8) {
					  {new FastTokenKey("[Game.dll]Game.Components.Map.MapAreaComponent", "_area"), 1},
		{new FastTokenKey("[Game.dll]Game.Components.Map.MapAreaComponent", "_numCellX"), 2},
		{new FastTokenKey("[Game.dll]Game.Components.Map.MapAreaComponent", "_numCellZ"), 3},
		{new FastTokenKey("[Game.dll]Game.Components.Map.MapAreaComponent", "Area"), 4},
		{new FastTokenKey("[Game.dll]Game.Components.Map.MapAreaComponent", "State"), 5},
		{new FastTokenKey("[Game.dll]Game.Components.Map.MapAreaComponent", "GroundPainting"), 6},
		{new FastTokenKey("[Game.dll]Game.Components.Map.MapAreaComponent", "NumCellX"), 7},
		{new FastTokenKey("[Game.dll]Game.Components.Map.MapAreaComponent", "NumCellZ"), 8}
		}; int v; if (!__FastAccessMap.TryGetValue(fastTokenKey,out v)) v = GameComponent.GetFastAccessToken(fastTokenKey,level+1); else v |= level<<24; return v; }

		#endregion
	}
}
