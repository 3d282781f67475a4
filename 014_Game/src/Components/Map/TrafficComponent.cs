/*
 * Runs the city's traffic: one Routes per ground canvas that has a mesh, plus a slot list of
 * vehicles. OnConstantUpdate removes vehicles that asked to despawn and adds at most one new
 * vehicle per TIME_BETWEEN_SPAWN_MSEC until the desired count is reached. Predefined path segments
 * are loaded into each Routes on a worker task after the routes are rebuilt. Entering layout edit
 * mode despawns all vehicles; leaving it shows traffic again and rebuilds the routes when the move
 * or purchase succeeded.
 */
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Map
{
    [Component("Level/", true)]
    [KeepInHeadlessMode(false)]
    public partial class TrafficComponent : GameComponent
    {
		#region Constants

		public const int TIME_BETWEEN_SPAWN_MSEC	= 1500;

		#endregion Constants

		#region Fields

		private Boolean											_initialized				= false;
		private Dictionary<int, Routes>							_groundRoutes				= new Dictionary<int, Routes>();
		/// <summary>
		/// A vehicle's slot index here is also its Index in tile reservation words.
		/// </summary>
		private FixedList<Vehicle>								_vehicles					= new FixedList<Vehicle>();
		private Random											_rng						= new Random();
		/// <summary>
		/// Current background path-loading task; null when none is running.
		/// </summary>
		private CacheTask										_pathsCachingTask			= null;

		private Boolean											_trafficPaused				= false;

		#endregion Fields

		#region Properties

		public	Boolean												IsVisible { get; private set; }             = false;
		/// <summary>
		/// Earliest time at which _SpawnVehicle may add another vehicle.
		/// </summary>
		public  DateTime                                            NextSpawnTime { get; private set; }         = ServerTime.Epoch;
        public Game.Components.PlayerProfile.CustomizationComponent Customization;//! Customization profile of the player

        internal System.Random	Rng
		{
			get { return _rng; }
		}
		internal IList<Vehicle>	Vehicles
		{
			get { return _vehicles; }
		}

		public Int32	NumRoutes
		{
			get { return _groundRoutes.Values.Sum(r => r.NumRoutes); }
		}
		public Int32	DesiredNumVehicles
		{
			get { return _GetDesiredNumVehicles(); }
		}
		[Debug("Debug")] public static Boolean DBG_RemoveTraffic { get; set; } = false;
		[Debug("Debug")] public static Boolean DBG_OriginalTrafficSpeed { get; set; } = false;
		[Debug("Debug")] public static Boolean DBG_SlowMotionTrafficSpeed { get; set; } = false;
		[Debug("Debug")] public static Boolean DBG_AnyCarInTraffic { get; set; } = false;

		#endregion Properties

		#region Methods (Init)

		/// <internal/>
		internal void	Init()
		{
			_initialized	= true;

			CanSave			= false;

			ShowAll(recalcRoutes: true);
		}

		#endregion Methods (Init)

		#region Methods (Private)

		private void	_ClearRoutes()
		{
			// Cancelling waits for a running path load to finish before the routes are disposed.
			// Vehicles are disposed before routes so they can still release their tile
			// reservations.
			_CancelPathsCaching();

			_vehicles.ForEach(v => v?.Dispose());
			_vehicles.Clear();

			_groundRoutes.Values.ForEach(r => r?.Dispose());
			_groundRoutes.Clear();
		}
		private void	_CacheRoutes()
		{
			// Detaches the predefined connections with a mesh update, because disposing a Routes
			// skips that update, then builds one Routes per canvas that has a mesh, keyed by area
			// id.
			_groundRoutes.Values.ForEach(r => r.DetachPredefinedPaths(updateMesh: true));
			_ClearRoutes();

			var ground = World.GetGround();
			if (ground == null)
			{
				return;
			}
			var profile = ground.CurrentProfile;
			if (profile == null)
			{
				return;
			}
			profile.Canvasses.Where(c => c.Mesh != null).ForEach(c => _groundRoutes.Add(c.areaId, new Routes(this, c)));
		}
		private Boolean	_HasRoutesNear(MapComponent.Position p)
		{
			// True when any loaded segment starts or ends next to p, meaning painting at p may
			// change predefined connections.
			var routes = _groundRoutes.Values.Where(r => r.PredefinedPaths != null);
			var hasRoads = routes.Where(r => r.PredefinedPaths.SelectMany(s => s).Any(s => s.StartInfo.neighbourPos.CompareTo(p) == 0 || s.EndInfo.neighbourPos.CompareTo(p) == 0));
			return hasRoads.Any();
		}

		private Int32	_GetDesiredNumVehicles()
		{
			// Ceiling of road tiles divided by NumTilesPerVehicle, capped by MaxVehicles, by
			// Routes.MAX_NUM_VEHICLES and by the player's option when it is set. Example: 100 road
			// tiles at 8 per vehicle gives (100 + 7) / 8 = 13; with MaxVehicles 20 and an option
			// of 10 the result is 10.
			var trafficParams = Data.Misc.Traffics.Params;

			var estimatedNumVehicles = 1;
			if (trafficParams.NumTilesPerVehicle > 0)
			{
				estimatedNumVehicles = (NumRoutes + trafficParams.NumTilesPerVehicle - 1)/trafficParams.NumTilesPerVehicle;
			}
			var desiredNumVehicles = Math.Min(Routes.MAX_NUM_VEHICLES, Math.Min(trafficParams.MaxVehicles, estimatedNumVehicles));

			if (GameOptionComponent.MaxTrafficCars > 0)
			{
				desiredNumVehicles = Math.Min(GameOptionComponent.MaxTrafficCars, desiredNumVehicles);
			}

			return desiredNumVehicles;
		}

		private void	_CancelPathsCaching()
		{
			if (_pathsCachingTask != null)
			{
				_pathsCachingTask.Cancel();
				_pathsCachingTask = null;
			}
		}
		private void	_CachePathsAsync()
		{
			// Loads the segments for each canvas on a worker task; a cancelled token stops the
			// loop before the next canvas is loaded.
			_CancelPathsCaching();

			if (_groundRoutes.Count > 0)
			{
				var task	= _pathsCachingTask	= new CacheTask();
				MoreAsync.FireAndForgetTask(task.Start(ct =>
				{
					foreach (var routes in _groundRoutes.Values)
					{
						var paths	= PathComponent.GetSegmentsForArea(Map, routes.Canvas.Area, ct);
						if (ct.IsCancellationRequested)
						{
							break;
						}
						routes.LoadPredefinedPaths(paths);
					}
					// This runs on a worker thread, so the field is cleared only while it still
					// holds this task.
					System.Threading.Interlocked.CompareExchange(ref _pathsCachingTask, null, task);
				}));
			}
		}
		private void	_CachePathsSync()
		{
			// The same loading, done on the calling thread with the world's token.
			foreach (var routes in _groundRoutes.Values)
			{
				var paths	= PathComponent.GetSegmentsForArea(Map, routes.Canvas.Area, World.CancellationToken);
				routes.LoadPredefinedPaths(paths);
			}
		}
		private void	_CachePaths()
		{
			_CachePathsAsync();
		}
		private void	_CachePathsFor(PathComponent path)
		{
			// Drops the paths of the given component from every canvas. Then, on each canvas whose
			// area contains the component's area, it reloads the segments and appends only the
			// paths belonging to that component.
			if (_groundRoutes.Count > 0)
			{
				foreach (var routes in _groundRoutes.Values)
				{
					routes.ClearPredefinedPathsFor(path);
					if (routes.Canvas.Area.Contains(path.Area))
					{
						var paths = PathComponent.GetSegmentsForArea(Map, routes.Canvas.Area, World.CancellationToken).ToList();
						paths.RemoveAll(l => !l.Any(s => s.Owner == path));
						routes.AddPredefinedPaths(paths);
					}
				}
			}
		}
		private Data.Cars.Car	_SelectCar(Random rng)
		{
			// Candidates are cars visible in traffic that the layout allows and that are either
			// shown even when locked or unlocked for this world; the debug flag accepts every car
			// visible in traffic. Returns null when nothing qualifies.
			var world	= World;
			var disallowedVehicles = world.GetLayout().CurrentProfileSafe?.disallowedVehicles ?? new Dictionary<string, int>();
			var choices = DBG_AnyCarInTraffic ? Data.Cars.Cars.Table.Where(c => c.VisibleInTraffic).ToList() : Data.Cars.Cars.Table.Where(c => c.VisibleInTraffic && !disallowedVehicles.ContainsKey(c.Id) && (c.InTrafficEvenIfLocked || c.Token?.IsUnlocked(world) == true)).ToList();
			if (choices.Count > 0)
			{
				var idx	= rng.Next(choices.Count);
				return choices[idx];
			}
			return null;
		}
		private Routes	_SelectRoutes(Random rng)
		{
			// Picks a canvas in proportion to its road tiles: with 30 and 10, a roll of 35 passes
			// the first canvas (35 >= 30), becomes 5 and selects the second.
			if (_groundRoutes.Count > 0)
			{
				var allRoutes	= _groundRoutes.Values.ToList();
				var numRoutes	= allRoutes.Sum(r => r.NumRoutes);
				if (numRoutes > 0)
				{
					var idx	= rng.Next(numRoutes);
					for (int i = 0, count = allRoutes.Count; i < count; i++)
					{
						if (idx < allRoutes[i].NumRoutes)
						{
							return allRoutes[i];
						}
						idx	-= allRoutes[i].NumRoutes;
					}
				}
			}
			return null;
		}

		private void	_CleanVehicles()
		{
			int	count	= _vehicles.ContainerCount;
			int	i		= 0;
			while (i < count)
			{
				var vehicle	= _vehicles[i];
				if (vehicle != null && vehicle.NeedDespawn == true)
				{
					vehicle.Dispose();
					_vehicles.RemoveAt(i);
				}
				i += 1;
			}
		}
		private Vehicle	_AddVehicle(Data.Cars.Car car)
		{
			// A null placeholder is inserted to obtain the slot index before the vehicle exists,
			// because the vehicle needs that index as its Index. The slot is removed again if the
			// vehicle spawns without valid animations.
			if (DBG_RemoveTraffic == true)
			{
				return null;
			}
			if (_trafficPaused)
			{
				return null;
			}
			if (car == null)
			{
				return null;
			}
			var routes	= _SelectRoutes(_rng);
			var pos		= routes?.FindPosition(_rng);
			if (pos != null)
			{
				var idx		= _vehicles.Insert(null);
				var vehicle	= new Vehicle(this, idx, routes, car);
				vehicle.Spawn(pos);
				if (vehicle.IsValid == false)
				{
					_vehicles.RemoveAt(idx);
					vehicle.Dispose();
					return null;
				}
				_vehicles[idx]	= vehicle;
				return vehicle;
			}
			return null;
		}
		private void	_SpawnVehicle()
		{
			// Adds at most one vehicle per call, and moves the next spawn time forward even when
			// no vehicle could be created.
			if (NextSpawnTime.IsFutur())
			{
				return;
			}
			if (_vehicles.Count >= DesiredNumVehicles)
			{
				return;
			}
			NextSpawnTime	= ServerTime.Now.AddMilliseconds(TIME_BETWEEN_SPAWN_MSEC);
			var car			= _SelectCar(_rng);
			var vehicle		= _AddVehicle(car);
		}

		// predefined paths will remove vehicles because path setup has changed, and they need to stop on the next predefined paths.
        private void _DespawnVehicleOnPaths()
        {
            // Relies on each vehicle's Index matching its slot in _vehicles.
            var vehicles = _vehicles.Where(v => v.HasPredefinedPath);
            foreach (var vehicle in vehicles)
            {
                _vehicles.RemoveAt(vehicle.Index);
                vehicle.Dispose();
            }
        }

        private void _DespawnVehicleOnPath(PathComponent path)
        {
            _DespawnVehicleOnPaths();
        }
        private void    _UpdateVehicleColours()
		{
			_vehicles.ForEach(v => v.UpdateColour());
		}
		private void    _UpdateVehicleColours(string carId)
        {
            _vehicles.Where(v => v.Data.Id == carId).ForEach(v => v.UpdateColour());
		}

		#endregion Methods (Private)

		#region Methods (Internal)

		/// <internal/>
		internal Vehicle	GetVehicle(Int32 index)
		{
			// Out-of-range indexes return null; Routes uses this to look up the other vehicle on a
			// tile.
			if (0 <= index && index < _vehicles.ContainerCount)
			{
				return _vehicles[index];
			}
			return null;
		}

		/// <internal/>
		internal Vehicle	SpawnVehicle(Data.Cars.Car car, Boolean bypassLimit = false)
		{
			// bypassLimit lets callers exceed DesiredNumVehicles; the pause and debug checks in
			// _AddVehicle still apply.
			if (bypassLimit == false && _vehicles.Count >= DesiredNumVehicles)
			{
				return null;
			}

			return _AddVehicle(car);
		}

		/// <internal/>
		public void PauseTraffic(Boolean pause)
		{
			// Pausing also stops new spawns, through the check in _AddVehicle.
			_trafficPaused = pause;
			_vehicles.ForEach(v => v.Pause(pause));
		}

		/// <internal/>
		internal void	HideAll(EHideType type)
		{
			// Three levels: HideVehicles keeps the vehicles, DespawnVehicles disposes them but
			// keeps the routes, and FlushAll also cancels path loading and disposes the routes.
			if (_initialized)
			{
				IsVisible	= false;
				if (type == EHideType.FlushAll)
				{
					_ClearRoutes();
				}
				else if (type == EHideType.DespawnVehicles)
				{
					_vehicles.ForEach(v => v.Dispose());
					_vehicles.Clear();
				}
				else
				{
					_vehicles.ForEach(v => v.Hide());
				}
			}
		}
		/// <internal/>
		internal void	ShowAll(Boolean recalcRoutes = false)
		{
			if (_initialized)
			{
				// recalcRoutes rebuilds the routes and starts path loading, and the rebuild
				// disposes the existing vehicles through _ClearRoutes.
				if (recalcRoutes)
				{
					_CacheRoutes();
					_CachePaths();
				}

				_vehicles.ForEach(v => v.Show());

				IsVisible	= true;
			}
		}
		/// <internal/>
		internal void	RecalcPathsFor(PathComponent path)
		{
			if (_initialized)
			{
				// Vehicles with predefined steps are removed first, because their spliced segments
				// refer to paths that are about to be replaced.
				_DespawnVehicleOnPaths();
				_CachePaths();
			}
		}
		/// <internal/>
		internal void	RecalcWhilePainting(MapComponent.Position p)
		{
			if (_HasRoutesNear(p))
			{
				_CachePaths();
			}
		}

		#endregion Methods (Internal)

		#region Methods (Events)

		private void								_RegisterEditModeEvents()
		{
			var layoutMgmt	= World.GetLayoutManagement();
			if (layoutMgmt != null)
			{
				layoutMgmt.OnEnterEditMode	+= LayoutMgmt_OnEnterEditMode;
				layoutMgmt.OnExitEditMode	+= LayoutMgmt_OnExitEditMode;
			}
		}
		private void								_UnregisterEditModeEvents()
		{
			var layoutMgmt	= World.GetLayoutManagement();
			if (layoutMgmt != null)
			{
				layoutMgmt.OnEnterEditMode	-= LayoutMgmt_OnEnterEditMode;
				layoutMgmt.OnExitEditMode	-= LayoutMgmt_OnExitEditMode;
			}
		}
		private void								LayoutMgmt_OnEnterEditMode(Boolean success)
		{
			// Only a successful entry despawns the vehicles; the routes are kept.
			if (_initialized)
			{
				if (success)
				{
					HideAll(EHideType.DespawnVehicles);
				}
			}
		}
		private void								LayoutMgmt_OnExitEditMode(LayoutManagement.MoveResult result, Data.Building building)
		{
			// Acts only while traffic is hidden. Routes are rebuilt after a successful move or
			// purchase; otherwise the existing routes are shown again.
			if (_initialized && IsVisible == false)
			{
				var success	= result == LayoutManagement.MoveResult.SUCCESS || result == LayoutManagement.MoveResult.PURCHASE_SUCCESS;
				ShowAll(success);
			}
		}

		#endregion Methods (Events)

		#region Methods (Override)

		public override void						OnStart()
		{
			base.OnStart();
			_RegisterEditModeEvents();
            OnSynchronizationReady();
        }
		public override void						OnStop()
		{
			// The path cache and event hooks are cleared before routes and vehicles are flushed.
			PathComponent.ClearCache();
			_UnregisterEditModeEvents();
			HideAll(EHideType.FlushAll);

            if (Customization != null)
                Customization.OnCustomizationsRefreshed -= _UpdateVehicleColours;

            _initialized = false;
			base.OnStop();
		}
		public override void						OnConstantUpdate()
		{
			base.OnConstantUpdate();

			if (_initialized && IsVisible == true)
			{
				_CleanVehicles();
				_SpawnVehicle();
			}
		}

        #endregion Methods (Override)

        /// <summary>
        /// called when customisation data is ready
        /// </summary>
        private void OnSynchronizationReady()
        {
            // In visit mode no customization profile is used; otherwise vehicle colours follow the
            // local player's profile and refresh when it changes.
            var client = EngineOnline.Engine.ClientModeExtension.GetClient(World) as Game.Online.GameClientComponent;
            if (client != null)
            {
                if (client.VisitAI)
                {
                    Customization = null;
                }
                else
                {
                    Customization = World.GetCustomizationProfile(client.CurrentPlayerFedId.Value);
                    if (Customization != null)
                        Customization.OnCustomizationsRefreshed += _UpdateVehicleColours;
                }
            }
        }

		#region Enums

		/// <summary>
		/// Each heading has an axis alias. Its numeric value selects the MOVEMENTS block in
		/// Routes._FindNext, so the order must not change.
		/// </summary>
		public enum EDirection
		{
			NorthWest	= 0,
			NorthEast	= 1,
			SouthWest	= 2,
			SouthEast	= 3,
			COUNT		= 4,

			NegX		= NorthWest,
			NegZ		= NorthEast,
			PosZ		= SouthWest,
			PosX		= SouthEast,
		}

		internal enum EHideType
		{
			HideVehicles,
			DespawnVehicles,
			FlushAll,
		}

		/// <summary>
		/// COUNT is the number of table manoeuvres per heading in MOVEMENTS; SPECIAL lies beyond it
		/// and marks predefined path steps.
		/// </summary>
		public enum EManoeuvre
		{
			Straight	= 0,
			LeftTurn	= 1,
			RightTurn	= 2,
			UTurn		= 3,
			COUNT		= 4,
			SPECIAL		= 5,
		}

		#endregion Enums
    }
}
