/*
 * Drives a brand tower's visuals from player progression. Once the progression component has
 * loaded, it collects the cars of the make named by MakeID and takes the lowest unlock level among
 * them. It adds that level to a static list shared by every brand building. Level-ups and
 * car-state changes then recompute a Locked, Available or Active state. That state switches child
 * objects on or off through VisualEnableOnBrandBuildingState masks and sets how many tiles the
 * tileable sprite shows. A single "coming soon" visual is shared statically and handed to
 * whichever building holds the next unlock level above the player's level.
 */
namespace Game.Components.Gameplay.Buildings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Game.Components.Graphics._2D;
    using Game.Components.PlayerProfile;
    using Game.Data.Cars;
    using Game.Data.Cars.Cells;
    using Game.Utils;
    using Game.Utils.Extensions;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Templates;
    using Ixtarex.Util;
    using static Game.Components.PlayerProfile.PlayerProgressionComponent;

    [KeepInHeadlessMode(false)]
    [Component("Buildings/", false)]
    public class BrandBuildingComponent : GameComponent, IFastAccess
    {
        /// <summary>
        /// Loaded once by the first instance that starts while the shared static slot is empty.
        /// </summary>
        private const string NEXT_UNLOCK_VISUAL_FILENAME = "Sprites/Buildings/Stages/brand_tower_coming_soon/tycoon_building_brand_tower_coming_soon.tx";

        /// <summary>
        /// The values are flags so that one VisualEnableOnBrandBuildingState can list several
        /// states. RefreshCurrentState only ever assigns a single value.
        /// </summary>
        [Flags]
        public enum EBrandBuildingState
        {
            Default   = 0,
            Locked    = 1 << 0,
            Available = 1 << 1,
            Active    = 1 << 2,
        }

        public string MakeID { get; set; } = null;
        private CarMakeCell      _carMakeCell   = null;
        private CarMake          _carMake       = null;
        /// <summary>
        /// Both counts read the cached list, which stays empty until the CacheData callback fills
        /// it, so they are 0 before that.
        /// </summary>
        public int TotalUnlockedCars { get => CachedBrandCars.Where(x => x.IsUnlocked).Count(); }
        public int TotalCars { get => CachedBrandCars.Count; }
        [TemplateIgnore(true)]
        public EBrandBuildingState CurrentState { get; set; } = EBrandBuildingState.Default;
        [TemplateIgnore(true)]
        public int BrandUnlockLevel { get; set; } = int.MaxValue;

        private List<ICarInfo> CachedBrandCars { get; set; } = new List<ICarInfo>();

        private TileableSpriteComponent _tileSpriteCmp = null;

        private List<VisualEnableOnBrandBuildingState> _cachedBrandEnabler = new List<VisualEnableOnBrandBuildingState>();
        /// <summary>
        /// One instance is shared by all brand buildings, and its Parent shows which building
        /// currently holds it.
        /// </summary>
        private static GameObject NextUnlockVisual = null;

        /// <summary>
        /// Each instance whose CacheData callback builds its cell adds its unlock level here once,
        /// int.MaxValue included.
        /// </summary>
        private static List<int> AllBrandsUnlockLevels = new List<int>();

        private static List<SpriteGenericComponent> NextUnlockVisualSprites = new List<SpriteGenericComponent>();

        protected override void OnCreate()
        {
            // Only enablers that exist when the object is created are switched later by
            // RefreshBrandStateVisual.
            _cachedBrandEnabler = GameObject.FindComponents<VisualEnableOnBrandBuildingState>().ToList();
            _tileSpriteCmp = GameObject.FindComponents<TileableSpriteComponent>().FirstOrDefault();

            // Without a tileable sprite, CacheData never runs, so no subscriptions, unlock level
            // or state are set up.
            if (_tileSpriteCmp != null)
            {
                CacheData();
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            // Only the building that holds the shared visual clears the static reference and
            // sprite list, so a later OnStart creates a fresh one.
            if (NextUnlockVisual != null && NextUnlockVisual.Parent == GameObject)
            {
                NextUnlockVisual = null;
                NextUnlockVisualSprites.Clear();
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            
            if (NextUnlockVisual == null)
            {
                NextUnlockVisual = GameObject.AddGameObjectFromFile(NEXT_UNLOCK_VISUAL_FILENAME, "BrandTowerComingSoon");
                NextUnlockVisualSprites = NextUnlockVisual.FindComponents<SpriteGenericComponent>().ToList();
                // The visual stays hidden until RefreshNextBrandUnlock moves it to the building
                // with the next unlock level.
                NextUnlockVisual.Enabled = false;
            }
        }

        public int GetNextBrandUnlockLevel(int currentLevel)
        {
            // Levels at or below the current level are mapped to int.MaxValue so the minimum picks
            // the first level above it. For example, with levels {5, 10, int.MaxValue} and current
            // level 5, the result is 10. If no level is higher, the result is int.MaxValue.
            return AllBrandsUnlockLevels.Min(x => x <= currentLevel ? int.MaxValue : x);
        }

        protected override void OnDestroy()
        {
            base.OnStop();
            _cachedBrandEnabler.Clear();
            _tileSpriteCmp = null;

            if (PlayerProgression != null)
            {
                PlayerProgression.OnCarInfoStateChanged -= OnCarInfoStateChanged;
                PlayerProgression.Player.OnPlayerLeveledUp -= OnPlayerLevelUp;
            }
        }

        public void OnPlayerLevelUp(int previousLevel, int newLevel)
        {
            // Only Locked buildings react here. The state visual is redrawn once the new level
            // reaches BrandUnlockLevel.
            if (CurrentState == EBrandBuildingState.Locked)
            {
                RefreshNextBrandUnlock();
                if (newLevel >= BrandUnlockLevel)
                {
                    RefreshBrandStateVisual();
                }
            }
        }

        public override void OnPostStart()
        {
            if (_carMake != null)
            {
                RefreshBrandProgressVisual();
            }
        }

        public void RefreshBrandProgressVisual()
        {
            if (_tileSpriteCmp == null)
            {
                return;
            }

            // When the make has no cars, a random tile count in [0, NumTiles) is shown. Otherwise
            // one tile is shown per unlocked car, so 3 unlocked cars give 3 active tiles.
            if (TotalCars <= 0)
            {
                var r = new System.Random();
                int start = r.Next(0, _tileSpriteCmp.NumTiles); // we generate a random start to display.
                _tileSpriteCmp.NumTilesActive = start;
            }
            else
            {
                _tileSpriteCmp.NumTilesActive = TotalUnlockedCars;
            }
            
            // This also recomputes CurrentState, which RefreshNextBrandUnlock callers and enablers
            // rely on.
            RefreshBrandStateVisual();
            _tileSpriteCmp.RefreshVisual();
        }

        private void RefreshBrandStateVisual()
        {
            RefreshCurrentState();
            foreach (var visualState in _cachedBrandEnabler)
            {
                // The mask is tested with a bitwise AND, so an enabler marked Available|Active
                // shows in either state.
                visualState.GameObject.Enabled = (visualState.ActiveInState & CurrentState) != 0;
            }
        }

        private void OnCarInfoStateChanged(ICarInfo carInfo)
        {
            if (carInfo.Data.CarMake == _carMake)
            {
                RefreshBrandProgressVisual();
            }
        }

        private void RefreshNextBrandUnlock()
        {
            var currentLevel = PlayerProgression.Player.Level;
            int nextBrandLockLevel = GetNextBrandUnlockLevel(currentLevel);

            // This building takes the shared visual when it owns the next unlock level and is not
            // already its parent. For example, at player level 7 with levels {5, 10, 12}, the
            // building at 10 takes it. If no higher level exists, the visual is hidden instead.
            if (nextBrandLockLevel == BrandUnlockLevel && NextUnlockVisual != null && NextUnlockVisual.Parent != GameObject)
            {
                NextUnlockVisual.Parent = GameObject;
                NextUnlockVisual.Enabled = true;

                foreach (var x in NextUnlockVisualSprites)
                {
                    x.OnMoveAndOrResizeInternal();
                }
            }
            else if (nextBrandLockLevel == int.MaxValue && NextUnlockVisual != null)
            {
                NextUnlockVisual.Enabled = false;
            }
        }

        private void RefreshCurrentState()
        {
            if (PlayerProgression != null)
            {
                // Without progression loaded, the previous state is kept.
                CurrentState = EBrandBuildingState.Locked;
                var level = PlayerProgression.Player.Level;
                if (level >= BrandUnlockLevel)
                {
                    // An unlocked brand with no unlocked car is Available, and one with at least
                    // one unlocked car is Active.
                    CurrentState = TotalUnlockedCars == 0 ? EBrandBuildingState.Available : EBrandBuildingState.Active;
                }
            }
        }

        private void CacheData()
        {
            if (string.IsNullOrEmpty(MakeID) == false)
            {
                // Work is deferred until the progression component has loaded, because
                // PlayerProgression must be usable for the car lookup and the subscriptions.
                PlayerProgressionComponent.SafeLoader.OnLoad(this, (progCmp) =>
                {
                    progCmp.OnCarInfoStateChanged  += OnCarInfoStateChanged;
                    progCmp.Player.OnPlayerLeveledUp += OnPlayerLevelUp;

                    // The guard keeps the cell, the cached list and the static unlock entry from
                    // being built twice if the callback fires again.
                    if (_carMakeCell == null)
                    {
                        _carMakeCell = new CarMakeCell(MakeID);
                        _carMake = _carMakeCell?.Data;
                        CachedBrandCars = PlayerProgression.CarInfos.Where(ci => ci.Data.CarMake == _carMake).ToList(); //Cant do it right at the start. PlayerProgression must be valid.
                        // Cars without a Token count as int.MaxValue, so they never lower the
                        // unlock level.
                        BrandUnlockLevel = CachedBrandCars.Count > 0 ? CachedBrandCars.Min(x => x.Data.Token?.UnlockLevel ?? int.MaxValue) : int.MaxValue;
                        AllBrandsUnlockLevels.Add(BrandUnlockLevel);
                        // The progress visual is refreshed first so CurrentState is set before the
                        // coming-soon visual is placed.
                        RefreshBrandProgressVisual();
                        RefreshNextBrandUnlock();
                    }
                });
            }
        }
    }
}
