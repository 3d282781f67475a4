/*
 * Keeps one building layout, one storable-building inventory and one set of disallowed vehicles
 * for each profile held by the ground component, and keeps that list the same length and index as
 * the ground's profiles. _UpdateProfiles resizes the list and snapshots the live scene into the
 * active entry. _LoadProfiles and _SetProfileIndex hide traffic, change the ground's index, pass
 * the chosen entry to _SetBuildings and show traffic again. The painting methods open and close a
 * ground editing session guarded by _editing. The tracking methods store painting counts in the
 * player's tracking variables and report what changed since the last session.
 */
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.Misc;
using Game.Utils;
using Game.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Game.Attributes;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Util;

namespace Game.Components.Map
{
    [Ixtarex.Engine.ComponentAttribute("Level/", false)]
    public class LayoutComponent : GameComponent, IFastAccess
    {
        #region Layout Wrappers
        /// <summary>
        /// Placement of one movable building: the path of its parent object, its object name, its
        /// data id, its position measured from the PosXPosZ corner of its area, and its rotation
        /// flag.
        /// </summary>
        public class BuildingLayoutState
		{
			public string parentPath;
			public string name;
			public string dataId;
			public Ixtarex.Engine.Vector3 position;
			public bool rotated;

			public BuildingLayoutState() { }

			public BuildingLayoutState(BuildingComponent building)
            {
				parentPath = building.GameObject.Parent.Path;
				name = building.GameObject.Name;
				dataId = building.Data.Id;
				position = building.Area.GetPositionVec(MapComponent.Area.EOrigin.PosXPosZ);
				rotated = building.IsRotated;
			}

			/// <summary>
			/// Builds a whole snapshot just to read its key, so it needs the building's parent,
			/// data and area to be set.
			/// </summary>
			public static string GetUniqueID(BuildingComponent building) => new BuildingLayoutState(building).GetUniqueID();

			/// <summary>
			/// Example: parent "Level/A", name "Shed", data id "b7" gives "Level/A+Shed(b7)".
			/// Buildings that share all three values get the same key.
			/// </summary>
			public string GetUniqueID() => parentPath + "+" + name + "(" + dataId + ")";

			public override string ToString()
            {
				// The stored vector is floored to a map cell for display, and "R" is added when
				// the building is rotated.
				MapComponent.Position position = MapComponent.Vec2Pos(this.position, MapComponent.Position.RoundingMethod.Floor);
				return string.Format("{0} @ {1} {2}", GetUniqueID(), position, rotated ? "R" : string.Empty);
            }
		}

		/// <summary>
		/// One entry per ground profile. The ground field points at the ground component's own
		/// profile object and the other fields belong to this component.
		/// </summary>
		[Serializable]
		public class Profile
        {
			public GroundComponent.Profile ground;
			public System.Collections.Generic.Dictionary<string, BuildingLayoutState> buildingLayout;
			public InventoryContainer buildingInventory;
			/// <summary>
			/// Only whether a car id is present as a key is checked; AllowVehicle always stores the
			/// value 1.
			/// </summary>
			public System.Collections.Generic.Dictionary<string, int> disallowedVehicles;
		}

		/// <summary>
		/// The index picks the active entry of the list and is not range-checked here.
		/// </summary>
		public class Profiles
        {
			public int index;
			public System.Collections.Generic.List<Profile> list = new System.Collections.Generic.List<Profile>();
		}

		#endregion

		#region State variables

		[Ixtarex.Aspects.FastAccess]
		private Profiles _profiles = new Profiles();

		[Ixtarex.Aspects.FastAccess]
		private bool _initialized = false;

		[Ixtarex.Aspects.FastAccess]
		private bool _editing = false;

		[Ixtarex.Aspects.FastAccess]
		private bool _trackInitDone = false;

		#endregion

		#region Debug Variables
		[Ixtarex.Aspects.FastAccess]
		private bool doItOnce = true;

		[Ixtarex.Aspects.FastAccess]
		private DateTime? nextPaint;

		#endregion

		#region Public Types
		public enum EViewMode
        {
			Visible,
			Outline,
			Hidden,
        }
        #endregion

        #region Constructor

        public LayoutComponent()
        {
			ReadinessReq = EReadinessReq.SceneLoaded | EReadinessReq.SynchronizationReady;
		}

		#endregion

		#region Profiles

        [Ixtarex.Aspects.FastAccess]
        public Profile CurrentProfile
		{
			// The List indexer throws when the index is outside the list; use CurrentProfileSafe
			// where that can happen.
			get => _profiles.list[_profiles.index];
		}

		[Ixtarex.Aspects.FastAccess]
		public Profile CurrentProfileSafe
        {
			// Returns null for a negative index or one at or past the count, for example index 2
			// with two profiles.
			get => ((0 > _profiles.index) || (_profiles.index >= _profiles.list.Count))
				? null
				: CurrentProfile;
        }

		[Ixtarex.Aspects.FastAccess]
		public int CurrentProfileIndex
        {
			// Reading goes through _GetProfiles, which resyncs with the ground first, so a read
			// can change the list and overwrite the active entry.
			get => this._GetProfiles().index;
			// Ignored when there is no ground, when the ground rejects the index, or when the
			// index is already active.
			set => this._SetProfileIndex(value);
        }

		[Browsable(false)]
		[TemplateOverride(true)]
		[Ixtarex.Aspects.FastAccess]
		public Profiles __Profiles
        {
			// Reading resyncs with the ground; setting replaces the whole container without
			// touching the ground or the buildings.
			get => _GetProfiles();
			set => _profiles = value;
		}

		[Browsable(true)]
		[Ixtarex.Templates.TemplateIgnore(true)]
		[Ixtarex.Aspects.FastAccessAttribute]
		public string LayoutsSignature
        {
			// Text dump of the ground's current canvasses; empty when there is no ground or no
			// current profile.
			get => _DEV_GetLayouts();
        }

		private void _InitProfiles()
        {
			// Must be set before _UpdateProfiles runs, which does nothing while _initialized is
			// false.
			_initialized = true;
			_UpdateProfiles();
		}

		/// <summary>
		/// Replaces _profiles even when the ground is missing or the component is not ready; in
		/// those cases nothing is pushed to the ground.
		/// </summary>
		private void _LoadProfiles(Profiles profiles)
        {
			if (GameObject.Untemplated)
            {
				// Wait until the level offers enough information
				return;
            }

			_profiles = profiles;

			var ground = this.World.GetGround();
			var traffic = this.World.GetTraffic();
			if ((ground != null) && IsReady)
			{
				traffic?.HideAll(TrafficComponent.EHideType.FlushAll);

				// The ground gets its profiles from the stored entries. The index is then read
				// back from the ground so that both sides hold the index the ground kept.
				ground.Profiles = _profiles.list.Select(p => p.ground).ToList();
				ground.ProfileIndex = _profiles.index;
				this._profiles.index = ground.ProfileIndex;

				// During OnReady _initialized is still false, so the _UpdateProfiles calls here do
				// no work and _InitProfiles resyncs later.
				if (ground.Profiles.Count == _profiles.list.Count)
				{
					// Everything is fine
					_SetBuildings();
				}
				else if (_profiles.index < _profiles.list.Count)
				{
					// We have a ground count mismatch but the index is good.
					_SetBuildings();
					// With a valid index the stored layout is applied first, so the snapshot taken
					// by the resync records the layout that was just applied.
					_UpdateProfiles();
				}
				else
				{
					// We have a ground count mismatch AND a profile index mismatch. Try to fix both.
					_UpdateProfiles();
					// With an invalid index the resync runs first, so the index follows the ground
					// and missing entries are created before buildings are applied.
					_SetBuildings();
				}

				traffic?.ShowAll(true);

				// Tells the level template system that this component's data has changed.
				this.World.GetGlobalComponent<Components.PlayerProfile.LevelTemplateSystem>().Invalidate(this);
			}
		}

		/// <summary>
		/// Example: ground has 3 profiles and the list has 1. Entry 0 gets its ground reference
		/// updated, and two new entries are built from the live scene.
		/// </summary>
		private void _UpdateProfiles()
        {
			if (GameObject.Untemplated)
            {
				// Wait until the level offers enough information
				return;
            }

			var ground = this.World.GetGround();
			if ((ground != null) && _initialized)
			{
				// Make sure the list is exactly the same size as the ground's list
				while (ground.Profiles.Count < _profiles.list.Count) _profiles.list.RemoveAt(_profiles.list.Count - 1);
				// Entries kept after trimming take the ground profile at the same position; null
				// fields are filled from the live scene or with an empty set.
				for (int i = 0, l = _profiles.list.Count; i < l; i++)
				{
					var p = _profiles.list[i];
					p.ground = ground.Profiles[i];
					p.buildingLayout = p.buildingLayout ?? _GetBuildingLayout();
					p.buildingInventory = p.buildingInventory ?? _GetBuildingInventory();
					p.disallowedVehicles = p.disallowedVehicles ?? new System.Collections.Generic.Dictionary<string, int>();
				}
				// Appended entries copy the current scene's layout and inventory, so a new profile
				// starts as the layout shown now.
				while (ground.Profiles.Count > _profiles.list.Count)
				{
					var p = new Profile() { ground = ground.Profiles[_profiles.list.Count], buildingLayout = _GetBuildingLayout(), buildingInventory = _GetBuildingInventory(), disallowedVehicles = new System.Collections.Generic.Dictionary<string, int>() };
					_profiles.list.Add(p);
				}

				// Make sure the index matches the ground's index
				if (_profiles.index != ground.ProfileIndex) _profiles.index = ground.ProfileIndex;

				// If the profiles were de-synchronized, the old values were wrong and the new ones were kept by default
				// We want to tag the profile as modified, particularly its buildings (which could be made active afterwards and brick its buildings)
				if (_profiles.list.Count > _profiles.index)
                {
					// The active entry is always overwritten with the live scene, so after any
					// resync the stored layout matches what is on the map.
					_profiles.list[_profiles.index].buildingLayout = this._GetBuildingLayout();
					_profiles.list[_profiles.index].buildingInventory = this._GetBuildingInventory();
                }
			}
		}

		/// <summary>
		/// Every read through the public accessors pays for a full resync and a building snapshot.
		/// </summary>
		private Profiles _GetProfiles()
        {
			// We need to UpdateProfiles here to deal with the reset button
			// It will force the re-draw that syncs the canvasses and updates the index
			// (based on the ground component)
			_UpdateProfiles();

			return _profiles;
		}

		private void _SetProfileIndex(int index)
        {
			var ground = this.World.GetGround();
			var traffic = this.World.GetTraffic();
			if ((ground != null) && (ground.IsValidProfile(index)) && (ground.ProfileIndex != index))
			{
				// Despawn all vehicles but stay hidden
				traffic?.HideAll(TrafficComponent.EHideType.DespawnVehicles);

				// Change the index
				ground.ProfileIndex = index;
				// Read back from the ground rather than taken from the argument, so both stay
				// equal.
				_profiles.index = ground.ProfileIndex;

				// Update all map buildings
				_SetBuildings();

				// Respawn all vehicles
				traffic?.ShowAll(true);
			}
		}

		#endregion

		#region Building Migration

		/// <summary>
		/// Only buildings that can move are saved and restored; fixed buildings never appear in a
		/// layout.
		/// </summary>
		private IEnumerable<BuildingComponent> _GetBuildings() => Map.GetBuildings(false).Where(b => b.CanMove);

		private System.Collections.Generic.Dictionary<string, BuildingLayoutState> _GetBuildingLayout()
        {
			var layout = new System.Collections.Generic.Dictionary<string, BuildingLayoutState>();
			foreach (var building in _GetBuildings())
            {
				var state = new BuildingLayoutState(building);
				// When two buildings share a key, the one enumerated later wins.
				layout[state.GetUniqueID()] = state;
			}
			return layout;
        }

		/// <summary>
		/// Counts come from this component's Inventory for storable buildings with a token. Zero
		/// counts are left out, and a null Inventory gives an empty container.
		/// </summary>
		private InventoryContainer _GetBuildingInventory()
        {
			var inv = Inventory;
			var result = new InventoryContainer();
			var buildings = Data.Buildings.Table.Where(b => b.Storable && (b.Token != null)).Select(b => b.Token).ToList();
			if (inv != null)
			{
				for (int i = 0, l = buildings.Count; i < l; i++)
				{
					var token = buildings[i];
					var count = inv.GetToken(token);
					if (count > 0) result.Add(token.Id, count);
				}
			}
			return result;
        }

		/// <summary>
		/// The building's layout and name are set only when Map.AddBuilding accepts it at the
		/// stored position.
		/// </summary>
		private void _CreateBuilding(BuildingLayoutState state)
        {
			var parent = World.Root.FindObject(state.parentPath);
			var preview = Map.CreatePreview(state.dataId.ToBuilding(), state.position, parent);
			var building = preview.GetBuilding(GameExt.FindDirection.Leaf);
			if (Map.AddBuilding(building, state.position, true, false))
            {
				building.SetLayout(state.position, state.rotated);
				preview.Name = state.name;
			}
		}

		/// <summary>
		/// Reparents and renames the building so that its key matches the state it was given.
		/// </summary>
		private void _ApplyBuilding(BuildingLayoutState state, BuildingComponent building)
        {
			building.SetLayout(state.position, state.rotated);
			building.GameObject.Parent = World.Root.FindObject(state.parentPath);
			building.GameObject.Name = state.name;
		}

		private void _SetBuildings()
        {
			// Does nothing when the index is at or past the count or the entry is null.
			if (_profiles.index < _profiles.list.Count)
            {
				var profile = _profiles.list[_profiles.index];
				if (profile != null)
				{
					_SetBuildings(profile.buildingLayout, profile.buildingInventory);
				}
			}
        }

		private void _SetBuildings(System.Collections.Generic.Dictionary<string, BuildingLayoutState> targetStates, InventoryContainer targetInventory)
		{
		}

		#endregion

		#region Building View
		/// <summary>
		/// Works on every map building, movable or not; values not listed change nothing.
		/// </summary>
		private void _SetBuildingViewMode(EViewMode mode)
        {
			// Hide / Show all map buildings
			var buildings = this.Map.GetBuildings(false);
			switch (mode)
            {
				case EViewMode.Visible:
					buildings.ForEach(b => b.ShowBuilding());
					break;
				case EViewMode.Hidden:
					buildings.ForEach(b => b.HideBuilding());
					break;
				case EViewMode.Outline:
					buildings.ForEach(b => b.OutlineBuilding());
					break;
            }
        }
		#endregion

		#region Traffic Management
		/// <summary>
		/// A null car counts as allowed. Reads CurrentProfile, so an out-of-range index throws.
		/// </summary>
		public bool IsAllowedVehicle(Data.Cars.Car car)
        {
			return (car == null) || (!CurrentProfile.disallowedVehicles.ContainsKey(car.Id));
		}

		/// <summary>
		/// A null car raises a game error and changes nothing. Allowing removes the key, which does
		/// nothing if it is absent.
		/// </summary>
		public void AllowVehicle(Data.Cars.Car car, bool allowed)
        {
			if (car == null) RaiseGameError(new GameError());
			else
            {
				if (allowed) CurrentProfile.disallowedVehicles.Remove(car.Id);
				else CurrentProfile.disallowedVehicles[car.Id] = 1;

				// Refresh traffic
				var traffic = this.World.GetTraffic();
				// Vehicles are despawned here and ShowAll is not called by this method.
				traffic?.HideAll(TrafficComponent.EHideType.DespawnVehicles);
			}
		}
        #endregion

        #region Painting
        /// <summary>
        /// Calling this while already editing does nothing, so the ground session is never
        /// restarted.
        /// </summary>
        public void StartPainting(bool asDesigner = false)
        {
			if (!_editing)
            {
				_editing = true;

				var ground = this.World.GetGround();
				var traffic = this.World.GetTraffic();
				
				ground?.StartPainting(asDesigner);
				traffic?.HideAll(TrafficComponent.EHideType.DespawnVehicles);
			}
        }

		public void ValidatePainting(bool setAsDefault = false)
        {
			if (_editing)
            {
				var ground = this.World.GetGround();
				var traffic = this.World.GetTraffic();

				// StopPainting(false) keeps the edits, while CancelPainting passes true; only a
				// validated session updates the tutorial tracking.
				ground?.StopPainting(false);
				traffic?.ShowAll(false);

				_SetBuildingViewMode(EViewMode.Visible);

				// Layouts are saved only when setAsDefault is requested.
				if (setAsDefault)
				{
					_DEV_SaveLayouts();
				}
				
				_editing = false;
				_TRACK_Edit();
			}
        }
		public void CancelPainting()
        {
			if (_editing)
            {
				var ground = this.World.GetGround();
				var traffic = this.World.GetTraffic();

				// Restore the old ground layout
				traffic?.HideAll(TrafficComponent.EHideType.FlushAll);
				ground?.StopPainting(true);
				traffic?.ShowAll(true);

				_SetBuildingViewMode(EViewMode.Visible);

				_editing = false;
			}
		}

		/// <summary>
		/// Works whether or not a painting session is open.
		/// </summary>
		public void EnableOutlineMode(bool enabled)
        {
			_SetBuildingViewMode(enabled ? EViewMode.Outline : EViewMode.Visible);
		}
		#endregion

		#region Readiness
		protected override void OnReady()
		{
			base.OnReady();

			// Runs before _InitProfiles, so stored profiles reach the ground without a resync;
			// _InitProfiles then sets _initialized and aligns the list.
			_LoadProfiles(_profiles);

			var ground = this.World.GetGround();
			ground?.Init();

			_InitProfiles();

			var traffic = this.World.GetTraffic();
			traffic?.Init();

			_TRACK_Init(Player, ground, this.World.GetMap());

			// Force update obstruction list to start it off
			PlayerProgression?.UpdateObstructionList();
		}

		protected override void OnUnready()
		{
			// Clearing both before base.OnUnready means the next OnReady loads an empty container;
			// _trackInitDone is not reset, so tracking init runs once per instance.
			_initialized = false;
			_profiles = new Profiles();
			base.OnUnready();
		}
        #endregion

        #region Tracking

		// GroundPainting Tutorial
		const int TrackVar_GP_TUTO_NOT_STARTED = 0;
		/// <summary>
		/// Values of GP_TutoState that _TRACK_GetLastEdit turns into labels.
		/// </summary>
		const int TrackVar_GP_TUTO_STARTED = 1;
		const int TrackVar_GP_TUTO_DONE = 2;

        /// <summary>
        /// Skipped for visited players and when player, ground or map is missing. The first session
        /// creates no event and only stores baselines; later sessions record deltas and menu-use
        /// flags.
        /// </summary>
        private void _TRACK_Init(PlayerProfileComponent player, GroundComponent ground, MapComponent map)
        {
			if (!_trackInitDone && (player != null) && (ground != null) && (map != null) && (VisitedPlayer == false))
			{
				bool isNew = !player.TrackingVars.ContainsKey("GP_Started");
				var ev = isNew ? null : new GameEvent("gameStartedGP");

				// Write stats
				for (int i = 0, l = ground.Profiles.Count; i < l; i++) _TRACK_InitProfile(ev, player, ground.Profiles[i], map, i, isNew);

				// Write usage flags
				ev?.AddParam("gpMenuGroundOpened", player.TrackingVars.SafeGet("GP_MenuLayer0") != 0);
				ev?.AddParam("gpMenuRoadOpened", player.TrackingVars.SafeGet("GP_MenuLayer1") != 0);
				ev?.AddParam("gpMenuTracksOpened", player.TrackingVars.SafeGet("GP_MenuTracks") != 0);
				ev?.AddParam("gpLastEdit", _TRACK_GetLastEdit(player));

				// Send event only when previous values were recorded
				ev?.Record();

				// Record values for future events
				// Values will stay 0 if unchanged since last event
				player.TrackingVars["GP_Started"] = 0;
				player.TrackingVars["GP_MenuLayer0"] = 0;
				player.TrackingVars["GP_MenuLayer1"] = 0;
				player.TrackingVars["GP_MenuTracks"] = 0;

				_trackInitDone = true;
			}
		}

        /// <summary>
        /// Writes one road count, one track count and one count per base ground type for the
        /// profile at profileIndex.
        /// </summary>
        private void _TRACK_InitProfile(GameEvent ev, PlayerProfileComponent player, GroundComponent.Profile profile, MapComponent map, int profileIndex, bool isNew)
        {
			// Get current painting stats
			_TRACK_GetGroundStats(profile, map, out var numRoads, out var numTracks, out var groundCounters);

			// Record differential to report progression
			_TRACK_WriteDeltaParam(ev, player, profileIndex, "NumRoads", "NewRoads", numRoads, isNew);
			_TRACK_WriteDeltaParam(ev, player, profileIndex, "NumTracks", "NewTracks", numTracks, isNew);
			foreach (var kvp in groundCounters)
			{
				var ground = kvp.Key;
				var count = kvp.Value;
				_TRACK_WriteDeltaParam(ev, player, profileIndex, "Num_" + ground.ID, "New_" + ground.ID, count, isNew);
			}
		}
		
		/// <summary>
		/// Missing keys read as 0, and taking the maximum means the stored tutorial state never
		/// goes down.
		/// </summary>
		private void _TRACK_Edit()
        {
			var player = Player;
			if ((player != null) && (VisitedPlayer == false))
            {
				player.TutoVars.TryGetValue("Tut_GroundPaintingTracking", out int tutStep);
				player.TrackingVars.TryGetValue("GP_TutoState", out int last);
				player.SetTrackingVar("GP_TutoState", Math.Max(last, tutStep));
			}
        }
        #endregion

        #region Tracking Interface
		/// <summary>
		/// Layer 0 gives "GP_MenuLayer0"; a null ground gives the suffix 666, which _TRACK_Init
		/// never reads.
		/// </summary>
		public void TRACK_StartPainting(Ground g) => Player?.SetTrackingVar("GP_MenuLayer" + (g?.Layer ?? 666), 1);
		public void TRACK_OpenTrackMenu() => Player?.SetTrackingVar("GP_MenuTracks", 1);
		#endregion


		#region Tracking Internals

		/// <summary>
		/// Any stored value other than 0, 1 or 2 gives "unknown".
		/// </summary>
		private string _TRACK_GetLastEdit(PlayerProfileComponent player)
		{
			if (!player.TrackingVars.TryGetValue("GP_TutoState", out int last)) return ("never");
			else switch (last)
				{
					case TrackVar_GP_TUTO_NOT_STARTED:
						return ("before_tuto");

					case TrackVar_GP_TUTO_STARTED:
						return ("during_tuto");

					case TrackVar_GP_TUTO_DONE:
						return ("after_tuto");
				}
			return ("unknown");
		}

		private void _TRACK_GetGroundStats(GroundComponent.Profile profile, MapComponent map, out int numRoads, out int numTracks, out System.Collections.Generic.Dictionary<Ground, int> groundCounters)
		{
			// Init ground counters
			var counters = new System.Collections.Generic.Dictionary<Ground, int>();
			numRoads = 0;
			// Tracks are counted from the whole map, not from the profile, so every profile
			// reports the same track count.
			numTracks = map.GetBuildings(false).Count(b => b is PathComponent);
			// The out parameter points at the same dictionary that is filled below.
			groundCounters = counters;

			// Loads all painted tiles and adds their bases to ground counters
			Grounds.Table.Where(g => (g.Type == Ground.EType.Ground) && g.IsBaseTile).ForEach(g => counters.Add(g, 0));

			// Count tiles
			foreach (var canvas in profile.Canvasses) foreach (var tile in canvas.CachedTiles)
				{
					// Count roads
					if (tile.Layer1 != null) numRoads++;

					// Count all paints
					if (counters.ContainsKey(tile.Layer0)) counters[tile.Layer0]++;
				}
		}

		/// <summary>
		/// Profile 1 with "NumRoads" and "NewRoads" uses key "GP_1_NumRoads" and parameter
		/// "gp1NewRoads"; with a stored 10 and a value of 14 the parameter is 4.
		/// </summary>
		private void _TRACK_WriteDeltaParam(GameEvent ev, PlayerProfileComponent player, int profileIndex, string tname, string pname, int value, bool isNew)
        {
			tname = $"GP_{profileIndex}_{tname}";
			pname = $"gp{profileIndex}{pname}";
			if (!isNew)
			{
				// A key missing from earlier sessions counts as zero.
				player.TrackingVars.TryGetValue(tname, out int previous);
				ev?.AddParam(pname, value - previous);
			}
			// The current value is always stored, so it becomes the baseline for the next session.
			player.TrackingVars[tname] = value;
		}
		
		#endregion

		#region DEBUG

        private void _DEV_WriteLayouts(TextWriter writer)
        {
			var ground = this.World.GetGround();
			if ((ground != null) && (ground.CurrentProfile != null))
            {
				foreach (var cv in ground.CurrentProfile.Canvasses) cv.DEV_Save(writer);
				// The writer buffers output, so without this flush the reader could see an empty
				// stream.
				writer.Flush();
            }
        }

		private string _DEV_GetLayouts()
		{
			string result = string.Empty;
			using (var stream = new MemoryStream())
			{
				var writer = new StreamWriter(stream);
				var reader = new StreamReader(stream);
				_DEV_WriteLayouts(writer);
				// The stream is rewound so that ReadToEnd starts at the bytes just written.
				stream.Position = 0;
				result = reader.ReadToEnd();
			}
			return result;
		}

		private void _DEV_SaveLayouts()
		{
		}

		private void DEBUG_Paint(int x, int z, GroundComponent.Canvas canvas, Ground ground)
        {
			var pos = canvas.ToPosition(x, z);
			// Paints only where the ground's debug check allows it.
			if (World.GetGround().DEBUG_CanSetGroundAt(ground, pos)) canvas.SetGround(x, z, ground);
		}

        private void DEBUG_TestGround()
		{
            // The first call schedules the run 10 seconds ahead on server time; a later call after
            // that time clears doItOnce, so the test runs once.
            if (!nextPaint.HasValue)
            {
                if (doItOnce) nextPaint = ServerTime.Now.AddSeconds(10);
            }
            else if (nextPaint < ServerTime.Now)
			{
				if (doItOnce)
                {
					doItOnce = false;
					nextPaint = null;

					// Test layout canvas:
					var snow = Grounds.Table.Where(g => g.ID == "ground_neige").FirstOrDefault();
					var sand = Grounds.Table.Where(g => g.ID == "ground_sable").FirstOrDefault();
					var road = Grounds.Table.Where(g => g.ID == "ground_route").FirstOrDefault();
					// If any of the three grounds is missing, nothing is painted and the test does
					// not run again.
					if ((snow != null) && (sand != null) && (road != null))
					{
						// Start painting
						StartPainting();

						// Get active profile canvas
						var canvas = World.GetGround().CurrentProfile?.Canvasses.FirstOrDefault();
						if (canvas != null)
						{
							// Some test pattern
							for (int z = 0, m = canvas.EffectiveDepth; z < m; z++)
							{
								for (int x = 0, n = canvas.EffectiveWidth; x < n; x++)
								{
									// Odd x + z gives snow in the checkerboard, even gives sand.
									bool parity = ((x + z) & 1) != 0;

									if (3 <= z && z <= 5) DEBUG_Paint(x, z, canvas, snow);
									else if (6 <= z && z <= 8) DEBUG_Paint(x, z, canvas, sand);
									else if (6 <= x && x <= 8) DEBUG_Paint(x, z, canvas, sand);
									else if (9 <= z && z <= 11) DEBUG_Paint(x, z, canvas, snow);
									else DEBUG_Paint(x, z, canvas, (parity ? snow : sand));

									// Paints road on every column and row whose low two bits are 3
									// (3, 7, 11, ...), but only in rows below 12, drawn over the
									// paint above.
									if (((x & 3) == 3 || (z & 3) == 3) && (z < 12)) DEBUG_Paint(x, z, canvas, road);
								}
							}
							canvas.ApplyAll();
							// Keeps the test pattern and asks for layouts to be saved.
							ValidatePainting(true);
						}
						else
						{
							CancelPainting();
						}
					}
				}
			}
		}
        #endregion
    }
}
