using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Data.Misc;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;

namespace Game.Components.Map
{
    /// <summary>
    /// The painted ground of the map: for each profile, one canvas of tiles per map area open to
    /// ground painting. A tile holds a terrain ground (layer 0) and may hold a road (layer 1) with
    /// its links to the neighbouring roads. Roads linked to the edge of their canvas, where the
    /// city's road network comes in, carry power.
    /// </summary>
    [Component("Level/", false)]
    public partial class GroundComponent : GameComponent
    {
        public static readonly SafeLoader<GroundComponent> SafeLoader = new SafeLoader<GroundComponent>();

        public delegate void GroundChangedHandler(GroundComponent cmp);

        /// <summary>
        /// Raised after tiles change (a paint, an erase, the end of a painting session or a profile
        /// switch).
        /// </summary>
        public static event GroundChangedHandler OnGroundChanged;

        private List<Profile> _profiles = new List<Profile>();
        private int _profileIndex;
        private bool _painting;
        private bool _asDesigner;
        private Dictionary<Canvas, ushort[]> _paintingBackup;

        #region Grounds

        public IList<Ground> Layer0Grounds => Grounds.Table.Where(g => g.Layer == 0 && g.IsEditable).ToList();
        public IList<Ground> Layer1Grounds => Grounds.Table.Where(g => g.Layer == 1 && g.IsEditable).ToList();

        #endregion

        #region Profiles

        public List<Profile> Profiles
        {
            get => _profiles;
            set
            {
                _profiles = value?.Where(p => p != null).ToList() ?? new List<Profile>();
                _Bind();
                ProfileIndex = _profileIndex;
            }
        }

        /// <summary>
        /// Kept within the profile list: an index past either end is clamped.
        /// </summary>
        public int ProfileIndex
        {
            get => _profileIndex;
            set
            {
                var index = Math.Max(0, Math.Min(value, _profiles.Count - 1));
                if (index != _profileIndex)
                {
                    _profileIndex = index;
                    _RaiseChanged();
                }
            }
        }

        public bool IsValidProfile(int index) => index >= 0 && index < _profiles.Count;

        public Profile CurrentProfile => IsValidProfile(_profileIndex) ? _profiles[_profileIndex] : null;

        public bool IsCurrentValid => CurrentProfile != null && CurrentProfile.Canvasses.Count > 0;

        /// <summary>
        /// Makes one profile per GroundParameters.NumProfiles and, in each, one canvas per active
        /// map area open to painting. Canvasses that stood already (loaded with the layout) keep
        /// their tiles; new ones take the level's fixed tiles or the default layout of their area.
        /// </summary>
        public void Init()
        {
            var areas = Map?.ActiveAreas.Where(a => a.GroundPainting && a.Area != null).Select(a => a.Area).ToList() ?? new List<MapComponent.Area>();
            var numProfiles = Math.Max(1, GroundParameters.NumProfiles);

            while (_profiles.Count < numProfiles)
                _profiles.Add(new Profile());

            foreach (var profile in _profiles)
            {
                var canvasses = new List<Canvas>();
                foreach (var area in areas)
                {
                    var id = area.GetUniqueID();
                    var canvas = profile.Canvasses.FirstOrDefault(c => c.areaId == id) ?? new Canvas { areaId = id };
                    canvas.Bind(this, area);
                    if (canvas.layerInfo2 == null || canvas.layerInfo2.Length != area.Width * area.Depth)
                    {
                        canvas.layerInfo2 = new ushort[area.Width * area.Depth];
                        var fixedCanvas = FixedCanvasComponent.Get(canvas);
                        if (fixedCanvas != null)
                            fixedCanvas.Load(canvas);
                        else
                            GroundLayout.Load(id, canvas.layerInfo2);
                        canvas.Invalidate();
                    }
                    canvasses.Add(canvas);
                }
                profile.Canvasses = canvasses;
            }

            _profileIndex = Math.Max(0, Math.Min(_profileIndex, _profiles.Count - 1));
            _RaiseChanged();
        }

        private void _Bind()
        {
            var areas = Map?.ActiveAreas.Where(a => a.Area != null).Select(a => a.Area).ToList();
            foreach (var canvas in _profiles.SelectMany(p => p.Canvasses))
                canvas.Bind(this, areas?.FirstOrDefault(a => a.GetUniqueID() == canvas.areaId) ?? canvas.Area);
        }

        #endregion

        #region Rules

        /// <summary>
        /// Buildings stay off roads unless they decorate roads, and off water unless they are
        /// built on water. Cells outside every canvas raise no objection.
        /// </summary>
        public bool CanBuildAt(Building buildingData, MapComponent.Area area)
        {
            var profile = CurrentProfile;
            if (profile == null || area == null)
                return true;

            foreach (var cell in area.GetSubAreas())
            {
                var pos = cell.GetPosition(MapComponent.Area.EOrigin.PosXPosZ);
                var canvas = profile.GetCanvasForPosition(pos);
                if (canvas == null)
                    continue;

                var tile = canvas.LoadTile(pos);
                if (tile.Layer1 != null && !(buildingData?.RoadDecoration ?? false))
                    return false;
                if ((tile.Layer0?.IsWater ?? false) && !(buildingData?.BuildOnWater ?? false))
                    return false;
            }
            return true;
        }

        public bool DEBUG_CanSetGroundAt(Ground ground, MapComponent.Position pos) => _CanSetGroundAt(ground, CurrentProfile?.GetCanvasForPosition(pos), pos);

        /// <summary>
        /// The tile must lie in a canvas. The master edit tile is for designers only, and roads
        /// go only on cells where no building other than a road decoration stands.
        /// </summary>
        private bool _CanSetGroundAt(Ground ground, Canvas canvas, MapComponent.Position pos)
        {
            if (ground == null || canvas == null || !canvas.IsValid(pos))
                return false;
            if (ground.IsMasterEdit && !_asDesigner)
                return false;
            if (ground.Layer >= 1)
            {
                var buildings = Map?.GetBuildingsInArea(new MapComponent.Area(pos));
                if (buildings != null && buildings.Any(b => !(b.Data?.RoadDecoration ?? false)))
                    return false;
            }
            return true;
        }

        #endregion

        #region Painting

        /// <summary>
        /// Keeps a copy of the current profile's tiles, so that StopPainting(true) can put them
        /// back.
        /// </summary>
        public void StartPainting(bool asDesigner = false)
        {
            _painting = true;
            _asDesigner = asDesigner;
            _paintingBackup = CurrentProfile?.Canvasses.ToDictionary(c => c, c => (ushort[])c.layerInfo2?.Clone());
        }

        /// <summary>
        /// With cancel, the tiles go back to what they were when painting started; otherwise the
        /// painted tiles are kept, and written to the level's fixed canvas where there is one.
        /// </summary>
        public void StopPainting(bool cancel)
        {
            if (!_painting)
                return;

            if (cancel && _paintingBackup != null)
            {
                foreach (var kvp in _paintingBackup)
                {
                    kvp.Key.layerInfo2 = kvp.Value;
                    kvp.Key.Invalidate();
                }
            }
            else
            {
                foreach (var canvas in CurrentProfile?.Canvasses ?? Enumerable.Empty<Canvas>())
                    FixedCanvasComponent.Get(canvas)?.Save(canvas);
            }

            _painting = false;
            _asDesigner = false;
            _paintingBackup = null;
            _RaiseChanged();
        }

        /// <summary>
        /// Puts the ground on the tile under the position, on the ground's own layer. Returns
        /// false when the tile can't take it.
        /// </summary>
        public bool PaintLayer(Vector3 position, Ground ground)
        {
            if (!_TryGetTile(position, out var canvas, out int x, out int z) || !_CanSetGroundAt(ground, canvas, canvas.ToPosition(x, z)))
                return false;

            canvas.SetGround(x, z, ground);
            _RaiseChanged();
            return true;
        }

        /// <summary>
        /// Paints as part of a stroke: the history, made on the first call, remembers the last
        /// tile painted, and a tile painted next to it is linked to it, so a dragged stroke of
        /// road becomes one connected road.
        /// </summary>
        public bool PaintHistory(ref History history, Vector3 position, Ground ground)
        {
            history = history ?? new History(this, ground);
            if (history.Ground != null)
                ground = history.Ground;

            if (!_TryGetTile(position, out var canvas, out int x, out int z))
                return false;
            if (history.Canvas == canvas && history.X == x && history.Z == z)
                return true;
            if (!_CanSetGroundAt(ground, canvas, canvas.ToPosition(x, z)))
                return false;

            canvas.SetGround(x, z, ground);
            if (ground.Layer >= 1 && history.Canvas == canvas && Math.Abs(history.X - x) + Math.Abs(history.Z - z) == 1)
                canvas.Link(history.X, history.Z, x, z, true);

            history.Record(canvas, x, z);
            _RaiseChanged();
            return true;
        }

        /// <summary>
        /// Takes the road off the tile under the position, with its links. True when there was a
        /// road to take off.
        /// </summary>
        public bool EraseLayer1(Vector3 position)
        {
            if (!_TryGetTile(position, out var canvas, out int x, out int z) || canvas.LoadTile(x, z).Layer1 == null)
                return false;

            canvas.ClearLayer1(x, z);
            _RaiseChanged();
            return true;
        }

        private bool _TryGetTile(Vector3 position, out Canvas canvas, out int x, out int z)
        {
            var pos = MapComponent.Vec2Pos(position, MapComponent.Position.RoundingMethod.Floor);
            // The floor gives the cell's lower corner; tiles are known by their upper corner.
            var cellPos = new MapComponent.Position(pos.x + 1, pos.y, pos.z + 1);
            canvas = CurrentProfile?.GetCanvasForPosition(cellPos);
            x = z = -1;
            if (canvas == null)
                return false;
            canvas.ToCoords(cellPos, out x, out z);
            return canvas.IsValid(x, z);
        }

        #endregion

        private void _RaiseChanged()
        {
            OnGroundChanged?.Invoke(this);
            if (World != null)
                BuildingComponent.CheckForPower(World);
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
            SafeLoader.RaiseLoad(this);
        }

        public override void OnStop()
        {
            SafeLoader.ClearInstance(this);
            foreach (var canvas in _profiles.SelectMany(p => p.Canvasses))
                canvas.DestroyMesh();
            base.OnStop();
        }
    }
}
