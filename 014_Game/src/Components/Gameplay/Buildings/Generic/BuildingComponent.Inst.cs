/*
 * Core of the building component: nested upgrade types, the sibling cache used to browse between
 * similar buildings, map placement (preview versus placed, moving, rotating, slave buildings),
 * visual variants and swaps, the component lifecycle and the fast-access tables. A building is a
 * preview while it has no map owner and is not a slave. Moving or rotating a preview only changes
 * local state, while a placed building asks its MapComponent and raises events only when the map
 * agrees. OnPostStart runs the forced data change, stage planning and variant setup; OnDataChanged
 * reinitialises stages, upgrades and power; OnStop tears down upgrades, visuals and map
 * registration. Fast access maps member names to integer tokens so members can be read or written
 * by number, passing unknown names to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
using static Game.Utils.Extensions.GameExt;
using Token = Game.Data.Token;


namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent : InteractableComponent, IBubbleAnchor, IFastAccess
    {
        #region Public events

        /// <summary>
        /// Plain snapshot of an UpgradeInfo used for saving and syncing, keyed by the upgrade data
        /// id. It carries the raw level, the paths of the external level sources and the XP.
        /// </summary>
        public class SlimUpgradeInfo : ISyncDictSlimItem<string>
        {
            public string dataId;
            public int rawLevel;
            public List<string> extLevels;
            public float xp;

            public string Key => dataId;
            public override string ToString() => dataId ?? "";
        }
        /// <summary>
        /// Runtime state of one upgrade, either for one building or shared by several buildings
        /// through a MultiUpgradeOwner. The level is RawLevel, raised by XP, plus one for each
        /// external level source. All owner notifications go through the IUpgradeOwner.
        /// </summary>
        protected class UpgradeInfo : IUpgradeInfo, ISyncDictItem<string, SlimUpgradeInfo>
        {
            public delegate void UpgradeHandler(UpgradeInfo upgrade);

            /// <summary>
            /// OnUpgradeRequest is raised by Upgrade() and handled by the registered buildings.
            /// OnLevelUp fires for every level gained from XP and on each change of the external
            /// level set.
            /// </summary>
            public event UpgradeHandler OnUpgradeRequest;
            public event UpgradeHandler OnLevelUp;

            /// <summary>
            /// Set the current XP to the given amount, it might trigger level(s) if we cross the required total XP for level(s).
            /// </summary>
            public void SetXP(float xp)
            {
                // XP is not stored while the upgrade cannot level, so a maxed or locked upgrade
                // keeps its old XP.
                if (!CanUpgrade)
                    return;
                XP = Math.Max(0f, xp);

                float reqXP = TotalXP;
                // Levels up as long as XP covers the requirement, carrying the remainder. The
                // requirement is recomputed after each level because it depends on the new level.
                // Example: with a requirement of 100 followed by 150, SetXP(280) gains two levels
                // and leaves 30 XP.
                while (XP >= reqXP)
                {
                    float leftXP = XP - reqXP;
                    ++RawLevel;
                    XP = leftXP;

                    OnLevelUp?.Invoke(this);

                    // CanUpgrade is false at the max level or when the new level's XP requirement
                    // is not above zero. Without this check, a zero requirement would keep XP >=
                    // reqXP true and the loop would not end.
                    if (!CanUpgrade)
                        break;

                    reqXP = TotalXP;
                }
                // The change event fires once per call, even when no level was gained.
                Owner.RaiseUpgradeChanged(this, true);
            }
            public void IncXP(float xp)
            {
                SetXP(xp + XP);
            }
            /// <summary>
            /// Each step sets XP to exactly the current requirement, which gains one level and
            /// leaves 0 XP. XP already gathered is replaced, not added. Example: at 30 of 100 XP,
            /// IncLevel(1) gives the next level with 0 XP.
            /// </summary>
            public void IncLevel(int numLevels = 1)
            {
                for (int ii = 0; ii < numLevels; ++ii)
                {
                    SetXP(TotalXP);
                }
            }

            /// <summary>
            /// External levels come from UpgradeComponents keyed by their path, so adding the same
            /// component twice counts once. Events fire only when the set actually changes.
            /// </summary>
            public void AddExtLevel(UpgradeComponent upCmp)
            {
                if (_extLevels.Add(upCmp.Path))
                {
                    OnLevelUp?.Invoke(this);
                    Owner.RaiseUpgradeChanged(this, true);
                }
            }
            public void RemoveExtLevel(UpgradeComponent upCmp)
            {
                if (_extLevels.Remove(upCmp.Path))
                {
                    OnLevelUp?.Invoke(this);
                    Owner.RaiseUpgradeChanged(this, true);
                }
            }

            public void Upgrade()
            {
                OnUpgradeRequest?.Invoke(this);
            }

            public IEnumerable<IUpgradeLevel> GetLevels() => GetLevelInfos();

            public IUpgradeOwner Owner { get; private set; }
            public string Key => DataId;

            public string DataId { get; private set; }
            public Upgrade Data { get; private set; }

            public int RawLevel { get; private set; }
            /// <summary>
            /// Number of distinct external sources.
            /// </summary>
            public int ExtLevel => _extLevels.Count;
            public int Level => (RawLevel + ExtLevel);
            public int MaxLevel => Data?.MaxLevel ?? 0;
            /// <summary>
            /// Level data matching the combined level; null when the table has no entry for it.
            /// </summary>
            public UpgradeLevel LevelData => Data?.LevelList?.Where(l => l.Level == Level).FirstOrDefault();

            public float XP { get; private set; }
            public float TotalXP => _GetTotalXP();
            public float Bonus => LevelData?.BonusValue ?? 0f;
            public int IntBonus => (int)Bonus;
            public float MaxBonus => (Data?.MaxBonus ?? 0f);
            public int MaxIntBonus => (int)MaxBonus;

            /// <summary>
            /// Localised with the current bonus and level as arguments.
            /// </summary>
            public string Name => Data?.NameID.LocString(Bonus, Level);
            public string Desc => Data?.DescriptionID.LocString(Bonus, Level);

            //Metadata about the state of this upgrade
            public bool IsOrphan => (Data == null);
            /// <summary>
            /// Only public data is visible; an orphan never is.
            /// </summary>
            public bool IsVisible => (!IsOrphan && (Data.Visibility == Game.Data.Upgrade.EVisibility.Public));
            public bool CanUpgrade => _CanUpgrade();
            public ITokenTable UpgradeCost => _GetUpgradeCost();

            private HashSet<string> _extLevels = new HashSet<string>();
            public UpgradeInfo(IUpgradeOwner owner)
            {
                Owner = owner;
            }
            /// <summary>
            /// Starts at the data's StartLevel; SetData then registers the upgrade with the owner.
            /// </summary>
            public UpgradeInfo(IUpgradeOwner owner, Upgrade data) : this(owner)
            {
                RawLevel = data?.StartLevel ?? 0;
                SetData(data);
            }

            /// <summary>
            /// SetData(null) runs first because unregistering needs the owner, which is disposed
            /// right after.
            /// </summary>
            public void Dispose()
            {
                SetData(null);
                Owner?.Dispose();
                OnUpgradeRequest = null;
                OnLevelUp = null;
            }

            /// <summary>
            /// The owner supplies data for DataId; an id its data no longer has leaves the upgrade
            /// an orphan.
            /// </summary>
            private void
            _SetDataFromID()
            {
                SetData(Owner.GetData(DataId));
            }

            /// <summary>
            /// Changing data unregisters from the owner under the old data and registers under the
            /// new one. RawLevel is raised to the new StartLevel if it is below it. Setting the
            /// same data does nothing.
            /// </summary>
            public void SetData(Upgrade data)
            {
                if (data != Data)
                {
                    if (Data != null)
                    {
                        Owner.UpgradeUnregistered(this);
                    }

                    Data = data;
                    DataId = Data?.Id;

                    if (Data != null)
                    {
                        RawLevel = Math.Max(RawLevel, Data.StartLevel);
                        Owner.UpgradeRegistered(this);
                    }

                }
            }

            /// <summary>
            /// Context for the level formulas: the level, the total level across the owner's
            /// upgrades, the data and, optionally, the XP still missing for the next level, floored
            /// at zero.
            /// </summary>
            private ContextualValue _CreateContextualValue(bool withMissingXP = true)
            {
                var totalLevel = Owner.GetTotalLevel();
                var ret = Owner.CreateContextualValue("UpgradeLevel", Level, "UpgradeTotalLevel", totalLevel, "UpgradeData", Data);
                if (withMissingXP)
                {
                    ret.PushContext("MissingXP", Math.Max(0f, TotalXP - XP));
                }
                return ret;
            }

            /// <summary>
            /// The missing-XP entry is left out when computing the requirement, because that entry
            /// reads TotalXP and would recurse back into this method.
            /// </summary>
            private float _GetTotalXP()
            {
                var ld = LevelData;
                if (ld != null)
                {
                    if (!ld.HasXP)
                    {
                        return ld.CalcXP(_CreateContextualValue(false));
                    }
                    return ld.XP;
                }
                return 0f;
            }

            /// <summary>
            /// Needs data, a level below MaxLevel, a positive XP requirement, and a next-level
            /// entry whose unlock value, read from the context, reaches its unlock level. Any
            /// missing piece gives false.
            /// </summary>
            private bool _CanUpgrade()
            {
                if (Data != null && Level < Data.MaxLevel)
                {
                    if (TotalXP > 0f)
                    {
                        var ld = Data.LevelList.Where(l => (l.Level == Level + 1)).FirstOrDefault();
                        if (ld != null)
                        {
                            var context = _CreateContextualValue(true);
                            var unlockValue = context.GetInt(ld.UnlockValue);
                            return unlockValue >= ld.UnlockLevel;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Cost of the current level's cost table, resolved against the upgrade context.
            /// </summary>
            private ITokenTable _GetUpgradeCost()
            {
                return new ResolvedTokenTable(LevelData.CostTable, _CreateContextualValue());
            }

            /// <summary>
            /// Gets the list of levels of this upgrade
            /// </summary>
            public IEnumerable<UpgradeLevelInfo> GetLevelInfos()
            {
                if (Data != null)
                {
                    foreach (var level in Data.LevelList)
                    {
                        yield return new UpgradeLevelInfo(this, level);
                    }
                }
            }

            /// <summary>
            /// Restores state from a snapshot and replaces the external level set, then resolves
            /// Data from the id through the owner. No level events are raised.
            /// </summary>
            public void FromSlim(SlimUpgradeInfo info)
            {
                DataId = info.dataId;
                RawLevel = info.rawLevel;
                _extLevels = new HashSet<string>(info.extLevels);
                XP = info.xp;
                _SetDataFromID();
            }
            /// <summary>
            /// The external levels are copied into a new list, so later changes to the set do not
            /// alter the snapshot.
            /// </summary>
            public SlimUpgradeInfo ToSlim()
            {
                return new SlimUpgradeInfo
                {
                    dataId = DataId,
                    rawLevel = RawLevel,
                    extLevels = new List<string>(_extLevels),
                    xp = XP,
                };
            }

        }

        /// <summary>
        /// Pairs one level entry of an upgrade's data with its UpgradeInfo for display; names are
        /// localised without arguments.
        /// </summary>
        protected class UpgradeLevelInfo : IUpgradeLevel
        {
            public UpgradeInfo Owner { get; }
            public UpgradeLevel Data { get; }

            public string Name => Data?.NameID.LocString();
            public string Desc => Data?.DescriptionID.LocString();

            public UpgradeLevelInfo(UpgradeInfo owner, UpgradeLevel data)
            {
                Owner = owner;
                Data = data;
            }
        }
        /// <summary>
        /// Read view of an upgrade used by UI and event handlers. In UpgradeInfo, Upgrade() only
        /// raises the upgrade request; paying and levelling happen in the building's handler.
        /// </summary>
        public interface IUpgradeInfo
        {
            Upgrade Data { get; }
            int Level { get; }
            int MaxLevel { get; }

            float XP { get; }
            float TotalXP { get; }
            float Bonus { get; }
            float MaxBonus { get; }

            string Name { get; }
            string Desc { get; }

            bool CanUpgrade { get; }
            ITokenTable UpgradeCost { get; }

            void Upgrade();

            IEnumerable<IUpgradeLevel> GetLevels();
        }
        public interface IUpgradeLevel
        {
            UpgradeLevel Data { get; }
            string Name { get; }
            string Desc { get; }
        }

        #endregion

        #region Siblings
        /// <summary>
        /// Builds the sibling list on first use and stores it under every member, so all siblings
        /// share one list instance. Order is the one GetSiblings returns when already ordered, then
        /// the minimum Z bound, then the minimum X bound. _siblingIdx ends up -1 when this building
        /// is not in its own list.
        /// </summary>
        private List<BuildingComponent> _CacheSiblings()
        {
            if (!s_siblings.TryGetValue(this, out var list))
            {
                IEnumerable<BuildingComponent> buildings = GetSiblings();
                // When GetSiblings already returns an ordered sequence, map position only breaks
                // its ties.
                if (buildings is IOrderedEnumerable<BuildingComponent> ordered)
                    buildings = ordered.ThenBy(b => b.Area.MinBounds.z).ThenBy(b => b.Area.MinBounds.x);
                else
                    buildings = buildings.OrderBy(b => b.Area.MinBounds.z).ThenBy(b => b.Area.MinBounds.x);
                list = buildings.ToList();
                s_siblings[this] = list;
                // Set before the loop so the value stays -1 when this building is not among its
                // siblings.
                _siblingIdx = -1;
                for (int ii = 0, count = list.Count; ii < count; ++ii)
                {
                    s_siblings[list[ii]] = list;
                    list[ii]._siblingIdx = ii;
                }
            }
            else if (!_siblingIdx.HasValue || (_siblingIdx.Value != -1 && (_siblingIdx < 0 || _siblingIdx >= list.Count || (this != list[_siblingIdx.Value]))))
            {
                // A cached list can come from a rebuild started by another member. When the stored
                // index is unset or no longer points at this building it is looked up again; an
                // index of -1 stays as is.
                _CacheSiblingIndex(list);
            }
            return list;
        }
        private int _CacheSiblingIndex(List<BuildingComponent> value)
        {
            _siblingIdx = value.IndexOf(this);
            return _siblingIdx.Value;
        }
        /// <summary>
        /// Any reset clears the whole cache for every building, so the next navigation rebuilds it.
        /// </summary>
        protected void ResetSiblings(EResetSiblingsHint hint = EResetSiblingsHint.UNKNOWN)
        {
            _ResetSiblingsOf(this, hint);
        }
        /// <summary>
        /// Common buildings are grouped with all operational common buildings; others with
        /// operational non-common buildings of the same menu type.
        /// </summary>
        protected virtual IEnumerable<BuildingComponent> GetSiblings()
        {//By default, return all operational buildings on the map
            return Data.Type == Building.EType.Common
                ? Map.GetBuildings().Where(b => (b.Data.Type == Building.EType.Common && b.IsOperational))
                : Map.GetBuildings().Where(b => (b.Data.Type != Building.EType.Common && b.Data.MenuTypeID == Data.MenuTypeID && b.IsOperational));
        }
        private static void _ResetSiblingsOf(BuildingComponent b, EResetSiblingsHint hint)
        {
            _ResetAllSiblings();
            b._siblingIdx = null;
        }
        private static void _ResetAllSiblings()
        {
            s_siblings.Clear();
        }
        /// <summary>
        /// Maps each building to the sibling list it belongs to; it is a plain static shared by all
        /// worlds.
        /// </summary>
        private class CachedSiblings : Dictionary<BuildingComponent, List<BuildingComponent>> { }
        private static CachedSiblings s_siblings = new CachedSiblings();
        private int? _siblingIdx = null;
        #endregion

        #region Upgrades

        /// <summary>
        /// Created in the constructor. Its factory rebuilds UpgradeInfo objects from snapshots by
        /// data id.
        /// </summary>
        private SyncDict<string, UpgradeInfo, SlimUpgradeInfo> _upgrades = null; //key is a Data.Upgrade.Id
        /// <summary>
        /// Shared upgrades per world, keyed 'buildingId_%_upgradeId', so all buildings with the
        /// same data in a world use one UpgradeInfo per shared upgrade.
        /// </summary>
        private static readonly SafeStatic<Dictionary<string, UpgradeInfo>> s_sharedUpgrades = new SafeStatic<Dictionary<string, UpgradeInfo>>();

        /// <summary>
        /// Everything an UpgradeInfo needs from its owner: data lookup, total level and context for
        /// formulas, and registration and change notifications.
        /// </summary>
        protected interface IUpgradeOwner : IDisposable
        {
            Upgrade GetData(string upgradeId);
            int GetTotalLevel();
            ContextualValue CreateContextualValue(params object[] args);
            void UpgradeRegistered(UpgradeInfo upgrade);
            void UpgradeUnregistered(UpgradeInfo upgrade);
            void RaiseUpgradeChanged(UpgradeInfo upgrade, bool raiseGenericToo);
        }
        /// <summary>
        /// Owner for an upgrade that belongs to a single building; every call forwards to that
        /// building.
        /// </summary>
        private class OneUpgradeOwner : IUpgradeOwner
        {
            public BuildingComponent Owner { get; private set; }
            public OneUpgradeOwner(BuildingComponent owner)
            {
                Owner = owner;
            }
            public void Dispose()
            {
                Owner = null;
            }
            public Upgrade GetData(string upgradeId)
            {
                // Searches the building's current data, so an id missing from it gives null.
                return Owner.Data?.UpgradeTable.Values?.FirstOrDefault(u => (u.Id == upgradeId));
            }
            /// <summary>
            /// Sums the levels gained above each start level over the building's visible upgrades.
            /// Example: two visible upgrades at levels 3 and 2, both starting at 1, give 3.
            /// </summary>
            public int GetTotalLevel()
            {
                return Owner.Upgrades.Sum(u => (u.Level - u.Data.StartLevel));
            }
            public ContextualValue CreateContextualValue(params object[] args)
            {
                return Owner.CreateContextualValue(args);
            }
            public void UpgradeRegistered(UpgradeInfo upgrade)
            {
                Owner.UpgradeRegistered(upgrade);
            }
            public void UpgradeUnregistered(UpgradeInfo upgrade)
            {
                Owner.UpgradeUnregistered(upgrade);
            }
            public void RaiseUpgradeChanged(UpgradeInfo upgrade, bool raiseGenericToo)
            {
                Owner._RaiseUpgradeChanged(upgrade, raiseGenericToo);
            }
        }
        /// <summary>
        /// Owner for a shared upgrade. Notifications go to every building registered as a
        /// sub-owner, while data, total level and context come from the first one.
        /// </summary>
        private class MultiUpgradeOwner : IUpgradeOwner
        {
            public IEnumerable<BuildingComponent> SubOwners => _subOwners;
            public int SubOwnerCount => _subOwners.Count;
            private List<BuildingComponent> _subOwners = new List<BuildingComponent>();
            private UpgradeInfo _info;
            public MultiUpgradeOwner()
            {
            }
            /// <summary>
            /// Drops the list of buildings; the data stays with the UpgradeInfo.
            /// </summary>
            public void Dispose()
            {
                _subOwners.Clear();
            }
            /// <summary>
            /// Duplicates are ignored. A building joining after the upgrade already has data is
            /// registered at once, so it receives the same subscriptions as earlier sub-owners.
            /// </summary>
            public void AddOwner(BuildingComponent building)
            {
                if (_subOwners.Count(o => (o == building)) == 0)
                {
                    _subOwners.Add(building);
                    if (_info != null)
                    {
                        building.UpgradeRegistered(_info);
                    }
                }
            }
            public void RemoveOwner(BuildingComponent building)
            {
                _subOwners.Remove(building);
            }
            public Upgrade GetData(string upgradeId)
            {
                var building = _subOwners.FirstOrDefault();
                return building?.Data?.UpgradeTable.Values?.FirstOrDefault(u => (u.Id == upgradeId));
            }
            /// <summary>
            /// Counts only the shared upgrades of the first sub-owner; 0 with no sub-owners.
            /// </summary>
            public int GetTotalLevel()
            {
                var building = _subOwners.FirstOrDefault();
                return building?.Upgrades.Where(u => u.Data.Shared).Sum(u => (u.Level - u.Data.StartLevel)) ?? 0;
            }
            /// <summary>
            /// Without sub-owners, a bare context holding only the arguments is used.
            /// </summary>
            public ContextualValue CreateContextualValue(params object[] args)
            {
                return _subOwners.FirstOrDefault()?.CreateContextualValue(args) ?? new ContextualValue(args);
            }
            /// <summary>
            /// Remembers the registered upgrade so AddOwner can register buildings that join later.
            /// </summary>
            public void UpgradeRegistered(UpgradeInfo upgradeInfo)
            {
                _info = upgradeInfo;
                _subOwners.ForEach(o => o.UpgradeRegistered(upgradeInfo));
            }
            public void UpgradeUnregistered(UpgradeInfo upgradeInfo)
            {
                _subOwners.ForEach(o => o.UpgradeUnregistered(upgradeInfo));
                _info = null;
            }
            /// <summary>
            /// Every sub-owner raises its own change events for the shared upgrade.
            /// </summary>
            public void RaiseUpgradeChanged(UpgradeInfo upgradeInfo, bool raiseGenericToo)
            {
                _subOwners.ForEach(o => o._RaiseUpgradeChanged(upgradeInfo, raiseGenericToo));
            }
        }

        #endregion

        #region Hooks

        /// <summary>
        /// Both resolve the same hook and create it if missing, so bubbles get an anchor even when
        /// the template has no such child.
        /// </summary>
        private Ixtarex.Engine.GameObject InfoBubbleObject => GetHook(INFO_BUBBLE_PATH, true);
        public Ixtarex.Engine.GameObject BubbleAnchor => GetHook(INFO_BUBBLE_PATH, true);

        private const string PICKUP_SLOTS_PATH = "PickupSlots";
        private const string INFO_BUBBLE_PATH = "OtherAnchors/InfoBubble";
        #endregion


        #region Visuals

        #region Visual states
        /// <summary>
        /// Template path currently shown in place of the Visual child; null while the default
        /// visual is shown.
        /// </summary>
        string _currentSwapVisual = null;

        #endregion

        #region Visual

        /// <summary>
        /// Tokens to lay out in the pickup slots; subclasses override, the base shows none.
        /// </summary>
        protected virtual IEnumerable<Token> VisualTokens => Enumerable.Empty<Token>();

        /// <summary>
        /// Empty until the pickup slots have been gathered.
        /// </summary>
        protected IEnumerable<PickableTokenSlots> PickableTokenSlots => (_pickupSlots ?? Enumerable.Empty<PickableTokenSlots>());

        /// <summary>
        /// _lastPickupItems is the item list last laid into the slots; _pickupStartIndex is the
        /// slot where OffsetIndex filling starts.
        /// </summary>
        private List<Token> _lastPickupItems = new List<Token>();
        private int _pickupStartIndex = 0;
        private EPickupTransition _pickupTransition = EPickupTransition.OffsetVisual;

        /// <summary>
        /// The property is marked overridden only when it differs from OffsetVisual.
        /// </summary>
        [Browsable(true)]
        [Category("006.Visual")]
        public EPickupTransition PickupVisualType { get => _pickupTransition; set { _pickupTransition = value; MarkPropAsOverridden("PickupVisualType", value != EPickupTransition.OffsetVisual); } }

        /// <summary>
        /// Drops the cached spawner and slot lists so they are gathered again on the next use.
        /// </summary>
        private void _DtorVisuals()
        {
            _producedTokenSpawners = null;
            _pickupSlots = null;
            _lastPickupItems.Clear();
        }

        /// <summary>
        /// Chooses the template from the current stage's sequence event. Derelict and veil events
        /// each have their own template, the four build stages share the construction template, and
        /// any other event restores the default visual.
        /// </summary>
        private void _UpdateVisual()
        {
            switch (Stage.SequenceEvent)
            {
            case "Derelict":
                SwapVisualWith(Data.DerelictTemplatePath);
                break;
            case "BuildStage1":
            case "BuildStage2":
            case "BuildStage3":
            case "BuildStage4":
                SwapVisualWith(Data.ConstructionTemplatePath);
                break;
            case "ShowVeil":
                SwapVisualWith(Data.VeilTemplatePath);
                break;
            default:
                RestoreDefaultVisual();
                break;
            }
        }

        /// <summary>
        /// Sprites go back to their own IsVisible flag rather than all being enabled; spawners,
        /// pickup slots and sub-buildings follow.
        /// </summary>
        internal void ShowBuilding()
        {
            GetSprites().ForEach(s => s.Enabled = s.IsVisible);
            _SetProducedTokenSpawnersVisibility(true);
            _SetPickupSlotsVibility(true);
            SubBuildings.ForEach(b => b.ShowBuilding());
        }
        internal void HideBuilding()
        {
            GetSprites().ForEach(s => s.Enabled = false);
            _SetProducedTokenSpawnersVisibility(false);
            _SetPickupSlotsVibility(false);
            SubBuildings.ForEach(b => b.HideBuilding());
        }

        /// <summary>
        /// For this building's sprites, spawners, slots and sub-buildings, this does the same as
        /// HideBuilding.
        /// </summary>
        internal void OutlineBuilding()
        {
            foreach (var s in GetSprites())
                s.Enabled = false;
            _SetProducedTokenSpawnersVisibility(false);
            _SetPickupSlotsVibility(false);
            SubBuildings.ForEach(b => b.HideBuilding());
        }

        public VisualStateOwnerComponent GetVisualStateOwner()
        {
            return GameObject.FindComponent<VisualStateOwnerComponent>(FindDirection.Leaf);
        }
        [Scriptable]
        public SpriteBaseComponent GetSpriteBaseComponentVisual()
        {
            return GameObject.FindComponents<SpriteBaseComponent>(FindDirection.Leaf).FirstOrDefault();
        }
        public IEnumerable<SpriteBaseComponent> GetSprites()
        {
            return GameObject.FindComponents<SpriteBaseComponent>(FindDirection.Leaf);
        }
        /// <summary>
        /// Copies the render layer of the other building's first sprite to all of this building's
        /// sprites. A null building, or one without sprites, changes nothing.
        /// </summary>
        public void CloneRenderLayerOf(BuildingComponent otherCmp)
        {
            CloneRenderLayerOf(otherCmp?.GetSpriteBaseComponentVisual());
        }
        public void CloneRenderLayerOf(SpriteBaseComponent otherCmp)
        {
            if (otherCmp != null)
            {
                foreach (var cmp in GetSprites())
                {
                    cmp.CurrentRenderLayer = otherCmp.CurrentRenderLayer;
                }
            }
        }

        /// <summary>
        /// Uses the data's grid size, unrotated. Example: a 3 by 2 building turns 'roof_{grid_XxZ}'
        /// into 'roof_3x2'.
        /// </summary>
        [Scriptable]
        public string ReplaceTagWithGridSize(string strToReplace, string tagToReplace = "{grid_XxZ}", string separator = "x")
        {
            int width = (int)NumGridUsedInX;
            int depth = (int)NumGridUsedInZ;

            var strWithSize = $"{width}{separator}{depth}";
            var newStr = strToReplace.Replace(tagToReplace, strWithSize);

            return newStr;
        }

        /// <summary>
        /// A null path restores the default visual, and requesting the visual already shown does
        /// nothing. Otherwise any current swap is removed first, then the Visual child is disabled
        /// and the template is created as an unsaved child named SwapVisual at the building's local
        /// position and rotation. Without a Visual child nothing happens.
        /// </summary>
        [Scriptable]
        public void SwapVisualWith(string txFilename)
        {
            if (txFilename == null)
            {
                RestoreDefaultVisual();
                return;
            }
            if (_currentSwapVisual == null || !string.Equals(_currentSwapVisual, txFilename))
            {
                var swapVisual = GameObject.GetChildByName("SwapVisual", false);
                if (_currentSwapVisual != null || swapVisual != null)
                {
                    RestoreDefaultVisual();
                }
                var visual = GameObject.GetChildByName("Visual", false);
                if (visual != null)
                {
                    visual.Enabled = false;
                    _currentSwapVisual = txFilename;
                    var go = GameObject.CreateFromFile(World, txFilename, GameObject, "SwapVisual", GameObject.LocalPosition, GameObject.LocalRotation);
                    go.CanSave = false;
                }
            }
        }
        /// <summary>
        /// Acts only when a Visual child exists. The SwapVisual children are listed before any is
        /// destroyed, so destroying them does not change the collection being walked.
        /// </summary>
        [Scriptable]
        public void RestoreDefaultVisual()
        {
            var visual = GameObject.GetChildByName("Visual", false);
            if (visual != null)
            {
                visual.Enabled = true;
                var swapVisuals = GameObject.GetChildrenByName("SwapVisual", false).ToList();
                foreach (var swapVisual in swapVisuals)
                {
                    if (swapVisual != null)
                        swapVisual.Destroy();
                }
                _currentSwapVisual = null;
            }
        }

        /// <summary>
        /// A blank texture name falls back to the data's debug texture. The sprite is told about a
        /// material change only when texture or scale differs. Without a sprite, the texture goes
        /// to the DiffuseSampler of the debug visual selector's material.
        /// </summary>
        [Scriptable]
        public void UpdateDebugVisual(string vis, float scale = 1f)
        {
            if (string.IsNullOrWhiteSpace(vis))
            {
                vis = Data?.DebugTex3D;
            }
            if (!string.IsNullOrWhiteSpace(vis))
            {
                var sprite = GetSpriteBaseComponentVisual();
                if (sprite != null)
                {
                    if (sprite.DebugTextureFilename != vis || sprite.Scale != scale)
                    {
                        sprite.RegisterMaterialAndOrTextureChange();
                    }
                    sprite.DebugTextureFilename = vis;
                    sprite.Scale = scale;
                }
                else
                {
                    var debugVis = GameObject.FindComponents<DebugVisualSelectorComponent>(FindDirection.Leaf).FirstOrDefault();
                    var debugVisMaterial = debugVis?.GameObject.FindComponents<MaterialComponent>(FindDirection.Leaf).FirstOrDefault();
                    if (debugVisMaterial != null)
                    {
                        debugVisMaterial.SetPropertyValue("DiffuseSampler", vis);
                    }
                }
            }
        }

        [Scriptable]
        public void ResetDebugVisual()
        {
            var cmp = GetSpriteBaseComponentVisual();
            if (cmp != null)
            {
                cmp.ResetToDefault();
                cmp.RegisterMaterialAndOrTextureChange();
            }
        }

        #endregion Visual

        #endregion Visuals

        #region MetaData

        /// <summary>
        /// Shown as the object path followed by the building id in quotes.
        /// </summary>
        public override string ToString() => Path + "('" + BuildingID + "')";

        #endregion

        #region Editor Only

        /// <summary>
        /// Variant index stored with the object; OnStop resets it to 0.
        /// </summary>
        [Browsable(false)]
        public int __VariantIndex { get; set; } = 0;

        #endregion

        #region Bubbles

        /// <summary>
        /// One slot for each bubble type below COUNT; lower enum values take priority when choosing
        /// the bubble shown.
        /// </summary>
        private Bubble[] _bubbles = new Bubble[(int)EBubbleType.COUNT];
        private EBubbleType _activeBubble = EBubbleType.NONE;
        /// <summary>
        /// Template path of the info bubble currently shown; used to skip re-creating the same
        /// bubble.
        /// </summary>
        private string _latestInfoBubble = null;

        #endregion

        #region User Input

        public BuildingComponent() : this(Building.EType.UNKNOWN)
        {
        }
        /// <summary>
        /// Subclasses pass their building type, which narrows Building_Choices. Readiness waits for
        /// the scene load and synchronization. The building listens to its own rotation to switch
        /// material techniques, and the upgrade dictionary is created here, before any lifecycle
        /// call uses it.
        /// </summary>
        protected BuildingComponent(Building.EType type)
        {
            MarkPropAsOverridden("LocalPosition", true, true, GameObject);
            MarkPropAsOverridden("Enabled", false);
            ReadinessReq = EReadinessReq.SceneLoaded | EReadinessReq.SynchronizationReady;
            _buildingType = type;

            OnRotated += Inst_OnRotated;
            _CtorUpgrades();
        }

        /// <summary>
        /// Checks without reporting the reason.
        /// </summary>
        public bool IsUnlocked => _IsUnlocked(false);

        /// <summary>
        /// Every context from this building carries its data under 'Data', ahead of the caller's
        /// arguments.
        /// </summary>
        public override ContextualValue CreateContextualValue(params object[] args)
        {
            return base.CreateContextualValue("Data", Data, args);
        }

        #endregion

        #region Building Count

        /// <summary>
        /// Active buildings of that id plus copies held in the world inventory as tokens; onlyOnMap
        /// drops the inventory part. Reading creates the counter entry if it did not exist.
        /// </summary>
        public static int GetNumberOfBuildings(Building building, Ixtarex.Engine.World world, bool onlyOnMap = false)
        {
            int count = 0;
            if (building != null)
            {
                var buildingCount = _GetOrAddCount(building.Id, world);
                count += buildingCount.activeCount;
                if (!onlyOnMap)
                {
                    var inventory = InventoryComponent.SafeLoader.GetInst(world);
                    count += inventory?.GetToken(building.Token) ?? 0;
                }

            }
            return count;
        }
        /// <summary>
        /// Takes MaxNumInstances from the best matching progression row for this inventory. A
        /// missing row, or a value of zero or less, means no cap and returns
        /// UNLIMITED_NUMBER_OF_INSTANCES.
        /// </summary>
        public static int GetMaximumNumberOfBuildings( Building building, InventoryComponent inventory)
        {
            int maxCount = building?.ProgressionTable?.SelectBest( inventory, 
                                                                   new ContextualValue(inventory?.Player, "Data", building) )?.MaxNumInstances ?? -1;
            return (maxCount > 0) ? maxCount : UNLIMITED_NUMBER_OF_INSTANCES;
        }

        #endregion

        #region Building Visits

        /// <summary>
        /// OnProgressed is raised through RaiseProgress; OnTimerReduced is raised after the stage
        /// timer is shortened.
        /// </summary>
        public event BuildingHandler OnProgressed;
        public event EventHandler OnTimerReduced;

        /// <summary>
        /// Operational means enabled, not a preview, not a visited player's building, with data, on
        /// an operational stage and unlocked for its own inventory. The interaction overrides
        /// switch between stage handling and normal actions on this value.
        /// </summary>
        [Scriptable]
        public bool IsOperational => Enabled && !IsPreview && !VisitedPlayer && Data != null && Stage.Operational && Data.IsUnlocked(Inventory, null);

        /// <summary>
        /// Raised from _ChangeStage when a created building enters a timed stage.
        /// </summary>
        protected void RaiseProgress()
        {
            OnProgressed?.Invoke(this);
        }

        #endregion

        #region Events

        public delegate void BuildingHandler(BuildingComponent building);

        public static event BuildingHandler OnMovedGlobal;
        public static event BuildingHandler OnAddedToMapGlobal;
        public static event BuildingHandler OnRemovedFromMapGlobal;

        [Scriptable] public event EventHandler OnMoved;
        [Scriptable] public event EventHandler OnRotated;
        [Scriptable] public event EventHandler OnVariantChanged;
        [Scriptable] public event EventHandler OnLayerChanged;
        [Scriptable] public event EventHandler OnAddedToMap;
        [Scriptable] public event EventHandler OnRemovedFromMap;
        public event EventHandler OnMoving;

        public delegate void OnClaimedHandler(BuildingComponent building, bool success);
        public event OnClaimedHandler OnClaimed;

        #endregion

        #region Map Layout

        /// <summary>
        /// The map this building is registered on, set through SetMapOwner; null while it is a
        /// preview.
        /// </summary>
        private MapComponent _map = null;
        public MapComponent Owner => _map;
        /// <summary>
        /// Falls back to the Map property when not registered, so previews can still ask the map
        /// about placement.
        /// </summary>
        public MapComponent SafeMap => _map ?? Map;

        /// <summary>
        /// Width and depth swap when rotated. Example: data 3 wide and 2 deep gives Width 2 and
        /// Depth 3 once rotated. Without data both are 1.
        /// </summary>
        public int Width => (Data != null ? (_rotated ? Data.GridDepth : Data.GridWidth) : 1);
        public int Depth => (Data != null ? (_rotated ? Data.GridWidth : Data.GridDepth) : 1);

        public virtual IEnumerable<BuildingComponent> SubBuildings => Enumerable.Empty<BuildingComponent>();

        public bool IsPreview => (_map == null) && !IsSlave;

        /// <summary>
        /// Corner of the area named PosXPosZ; ValidatePosition and _OnDataChange move the object
        /// there.
        /// </summary>
        public Vector3 Position => _area.GetPositionVec(MapComponent.Area.EOrigin.PosXPosZ);
        /// <summary>
        /// False when the object has no Moveable component.
        /// </summary>
        public bool CanMove => GameObject?.GetComponent<Buildings.Utils.Moveable>()?.CanBeMoved ?? false;
        /// <summary>
        /// A preview can rotate whenever its data allows it; a placed building also needs the map's
        /// permission; a slave cannot rotate.
        /// </summary>
        public bool CanRotate => (Data?.CanBeRotated ?? false) && !IsSlave && (IsPreview || _map.CanRotateBuilding(this));

        public bool HasVariants => Data?.HasVariants ?? false;
        /// <summary>
        /// -1 when the data has no variants.
        /// </summary>
        public int VariantIdx => HasVariants ? __VariantIndex : -1;

        [Scriptable]
        public float NumGridUsedInX => Data.GridWidth;

        [Scriptable]
        public float NumGridUsedInZ => Data.GridDepth;

        public override MapComponent.Area MapArea => Area;
        public bool IsSlave { get => _isSlave; protected set => _SetSlave(value); }
        /// <summary>
        /// Assigning copies the other area into the existing instance instead of replacing the
        /// object.
        /// </summary>
        public virtual MapComponent.Area Area { get => _area; set => _area.FromOther(value); }

        private MapComponent.Area _area = new MapComponent.Area();

        /// <summary>
        /// A value different from the current one calls Rotate, which may refuse, so the flag can
        /// stay unchanged.
        /// </summary>
        [Browsable(true)]
        [Scriptable]
        [Category("003.Building Layout")]
        public bool IsRotated { get => _rotated; set { if (value != _rotated) Rotate(); } }

        private bool _rotated = false;
        private bool _isSlave = false;

        /// <summary>
        /// The overridable hook runs first, then the instance event, then the global one; the
        /// removed, moved, rotated and varied raisers keep the same order.
        /// </summary>
        private void _RaiseAddedToMap()
        {
            AddedToMap();
			OnAddedToMap?.Invoke(this, EventArgs.Empty);
            OnAddedToMapGlobal?.Invoke(this);
        }
        private void _RaiseRemovedFromMap()
        {
            RemovedFromMap();
			OnRemovedFromMap?.Invoke(this, EventArgs.Empty);
            OnRemovedFromMapGlobal?.Invoke(this);
        }

        /// <summary>
        /// Slaves cannot be moved, so every Moveable under the object is disabled while the
        /// building is a slave and re-enabled when it is not.
        /// </summary>
        private void _SetSlave(bool isSlave)
        {
            if (isSlave != _isSlave)
            {
                _isSlave = isSlave;
                GameObject.FindComponents<Buildings.Utils.Moveable>(FindDirection.Leaf).ForEach(m => m.Enabled = !isSlave);
            }
        }
        /// <summary>
        /// Placement changes power, sibling groups and emotes, so each is refreshed on adding.
        /// Removal refreshes power and siblings and stops the emotes.
        /// </summary>
        protected virtual void AddedToMap()
        {
            CheckForPower(true);
            ResetSiblings(EResetSiblingsHint.Additive);
            BroadcastEmote(Stage.Emote);
        }
        protected virtual void RemovedFromMap()
        {
            CheckForPower(true);
            ResetSiblings(EResetSiblingsHint.Subtractive);
            ShutAllEmotes();
        }
        /// <summary>
        /// _map is cleared before the removal notifications run, so handlers already see the
        /// building as off its map. The map count is forced down because _map is null by then. The
        /// area defaults to a fresh one when none is given.
        /// </summary>
        internal void SetMapOwner(MapComponent map, MapComponent.Area area = null)
        {
            if (map != _map)
            {
                if (_map != null)
                {
                    _map = null;
                    _DecrementMapCount(true);
                    _RaiseRemovedFromMap();
                    // Set to 0 here because the decrement above hands the setter a null, which it
                    // ignores.
                    TutorialBuildingIndex = 0;
                }

                _map = map;
                _area = area ?? new MapComponent.Area();

                if (_map != null)
                {
                    _IncrementMapCount(true);
                    _RaiseAddedToMap();
                }
            }
        }
        /// <summary>
        /// Called with the result of a claim; MoveTo's one-shot handler listens to it.
        /// </summary>
        internal void InvokeClaimed(bool success)
        {
            OnClaimed?.Invoke(this, success);
        }
        private void _RaiseMoved()
        {
            Moved();
            OnMoved?.Invoke(this, EventArgs.Empty);
            OnMovedGlobal?.Invoke(this);
        }
        private void _RaiseRotated()
        {
            Rotated();
            OnRotated?.Invoke(this, EventArgs.Empty);
        }
        private void _RaiseVaried()
        {
            Varied();
            OnVariantChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Bubbles are forced to refresh because power or siblings may have changed with the
        /// position.
        /// </summary>
        protected virtual void Moved()
        {
            CheckForPower(true);
            UpdateBubble(true);
            ResetSiblings(EResetSiblingsHint.Ordering);
            BroadcastEmote(Stage.Emote);
        }
        protected virtual void Rotated()
        {
            // Here "isRotated" has been updated already
            CheckForPower(true);
            UpdateBubble(true);

            // Cached hooks get their X/Z swap toggled to follow the rotation.
            _RotateHooks();
            BroadcastEmote(Stage.Emote);
        }
        protected virtual void Varied()
        {
            CheckForPower(true);
            UpdateBubble(true);
            BroadcastEmote(Stage.Emote);
        }
        internal void InvokeLayerChanged()
        {
            OnLayerChanged?.Invoke(this, EventArgs.Empty);
        }
        internal void InvokeMoving()
        {
            OnMoving?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Asks the registered map, or the Map property for previews; false without any map.
        /// </summary>
        public virtual bool CanMoveTo(Ixtarex.Engine.Vector3 v)
        {
            return SafeMap?.CanMoveBuildingTo(this, v) ?? false;
        }
        /// <summary>
        /// One-shot handler: it removes itself on the first claim result and raises the move only
        /// when the claim succeeded.
        /// </summary>
        static void _MoveToHandler(BuildingComponent self, bool success)
        {
            self.OnClaimed -= _MoveToHandler;
            if(success) self._RaiseMoved();
        }
        /// <summary>
        /// For a preview, a non-definitive move only updates the area and reports success. A
        /// definitive move hands the preview to the map and returns false; the move is reported
        /// later from the claim callback if the claim succeeds. A placed building moves only when
        /// the map accepts the position.
        /// </summary>
        public virtual bool MoveTo(Ixtarex.Engine.Vector3 v, bool definitive = false)
        {
            if (IsPreview)
            {
                _area?.MoveTo(v, MapComponent.Area.EOrigin.PosXPosZ);
                if (!definitive)
                {
                    _RaiseMoved();
                    return true;
                }
                OnClaimed += _MoveToHandler;
                Map?.AddPreview(GameObject);
            }
            else
            {
                if (_map.MoveBuildingTo(this, v))
                {
                    _RaiseMoved();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Data that cannot rotate and slaves are refused. A preview toggles its own flag. For a
        /// placed building the map performs the rotation, and the overridden mark is taken after
        /// that call, so it records the state the map left.
        /// </summary>
        public bool Rotate()
        {
            if (!Data.CanBeRotated || IsSlave)
                return false;

            if (IsPreview)
            {
                _rotated = !_rotated;

                _RaiseRotated();

                return true;
            }
            else
            {
                if (_map.RotateBuilding(this))
                {
                    MarkPropAsOverridden("IsRotated", _rotated);
                    _RaiseRotated();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Flips the flag alone, with no events, for callers inside the assembly.
        /// </summary>
        internal void OnRotate()
        {
            _rotated = !_rotated;
        }

        /// <summary>
        /// Position and rotation are applied separately; each raises its event only if the map
        /// accepted that part.
        /// </summary>
        internal void SetLayout(Vector3 pos, bool rotated)
        {
            if(_map.SetBuildingLayoutPosition(this, pos))
            {
                _RaiseMoved();
            }
            if(_map.SetBuildingLayoutRotation(this, rotated))
            {
                _RaiseRotated();
            }
        }

        /// <summary>
        /// Snaps the object's world position to the grid and moves there; on success the object is
        /// put exactly on the area position.
        /// </summary>
        public void ValidatePosition()
        {
            if(MoveTo(MapComponent.Snap(GameObject.WorldPosition)))
            {
                GameObject.WorldPosition = Position;
            }
        }

        #endregion

        #region Variants

        /// <summary>
        /// Applies the saved variant index, and marks it overridden only for buildings that have
        /// variants.
        /// </summary>
        private void _InitVariant()
        {
            MarkPropAsOverridden("__VariantIndex", HasVariants);
            if (HasVariants)
            {
                _SwapVariant(__VariantIndex);
            }
        }
        /// <summary>
        /// Index 0 is skipped, which keeps the current visual.
        /// </summary>
        internal void InitVariant(int variantIndex)
        {
            if (variantIndex > 0 && HasVariants)
            {
                _SwapVariant(variantIndex);
            }
        }

        /// <summary>
        /// Replaces the named child with the child of the same name from newObject, under the same
        /// parent and with the same enabled state. The old child is renamed before Destroy, so
        /// later lookups of the name find the new one. Nothing happens unless both children exist.
        /// </summary>
        private void _SwapSubObject(string name, GameObject newObject)
        {
            var curObject = GameObject?.FindObject(name);
            var newSubObject = newObject?.FindObject(name);
            var curParent = curObject?.Parent;
            if ((curParent != null) && (newSubObject != null))
            {
                var curEnabled = curObject.Enabled;
                curObject.Name = curObject.Name + "_old";
                curObject.Destroy();
                newSubObject.Parent = curParent;
                newSubObject.Enabled = curEnabled;
            }
        }
        /// <summary>
        /// Instantiates the variant template, disabled, under the world root, and moves its Visual
        /// and PathSegments children into this building. Moveables below the template then keep
        /// their root before the rest of the temporary object is destroyed. The index is stored and
        /// the variant event raised even if no child was swapped.
        /// </summary>
        private void _SwapVariant(int index)
        {
            if (Data != null)
            {
                string tplPath = Data.GetVariantTemplatePath(index);
                var tpl = TObject.FromFile(tplPath);
                var go = World.Root.AddGameObject(tpl, options: CreateOptions.Disabled);

                _SwapSubObject("Visual", go);
                _SwapSubObject("PathSegments", go);

                go?.FindAllDecendantsComponents<Buildings.Utils.Moveable>().ForEach(m => m.KeepRoot());
                go?.Destroy();

                __VariantIndex = index;
                _RaiseVaried();
            }
        }
        /// <summary>
        /// Rejects missing data and indexes outside 0 to NumVariants - 1 with a failure result.
        /// </summary>
        public OpResult SetVariant(int index)
        {
            if (Data == null)                    return ReturnFailure("No data for that building.");
            if ((index < 0) || (index >= Data.NumVariants)) return ReturnFailure("Invalid index.");
            _SwapVariant(index);
            return ReturnSuccess();
        }
        /// <summary>
        /// Wraps around: with 3 variants, index 2 goes to 0.
        /// </summary>
        public void IncVariant()
        {
            if (HasVariants)
            {
                int index = __VariantIndex + 1;
                if (index >= Data.NumVariants)
                    index = 0;
                SetVariant(index);
            }
        }
        /// <summary>
        /// Wraps around: index 0 goes to NumVariants - 1.
        /// </summary>
        public void DecVariant()
        {
            if (HasVariants)
            {
                int index = __VariantIndex - 1;
                if (index < 0)
                    index = Data.NumVariants - 1;
                SetVariant(index);
            }
        }

        #endregion

        #region Grid

        /// <summary>
        /// Yields nothing for previews and slaves. Each cell of the footprint reports the map's
        /// state. A cell that holds no building other than this one reports Unoccupied, so the
        /// building's own footprint does not show as blocked. Positions use the NegXPosZ corner.
        /// </summary>
        public IEnumerable<KeyValuePair<Vector3, MapComponent.EAreaState>> GetGridStates()
        {
            if (!IsPreview && !IsSlave)
            {
                foreach (var subArea in Area.GetSubAreas())
                {
                    var areaState = _map.GetAreaState(subArea);
                    if (_map.GetBuildingsInArea(subArea).All(b => b == this))
                    {
                        areaState = MapComponent.EAreaState.Unoccupied;
                    }
                    yield return new KeyValuePair<Vector3, MapComponent.EAreaState>(subArea.GetPositionVec(MapComponent.Area.EOrigin.NegXPosZ), areaState);
                }
            }
        }
        #endregion


        private void Map_OnPathConnected(Game.Components.Map.MapComponent map, BuildingComponent building, IDictionary<MapComponent.EConnection, BuildingComponent> neighbouringBuildings)
        {
            if (building == this)
            {
            }
        }

        #region Trainticket

        /// <summary>
        /// The setter ignores null, so the index can be changed to another value but not cleared.
        /// </summary>
        [Browsable(true)]
        public int? TutorialBuildingIndex
        {
            get => _tutorialIndex;
            protected set
            {
                if(value.HasValue)
                {
                    _tutorialIndex = value;
                }
            }
        }
        private int? _tutorialIndex = null;

        #endregion

        #region Overrides

        /// <summary>
        /// For each material of the mesh, MaterialComponents on sibling objects with the same name
        /// use the inverted technique while rotated and the default one otherwise.
        /// </summary>
        private void Inst_OnRotated(object sender, EventArgs args)
        {
            Ixtarex.Engine.MeshComponent self = GameObject.GetComponent<Ixtarex.Engine.MeshComponent>();
            if (self != null)
            {
                var fam = GameObject?.Parent?.Children
                                     .Select(o => o.GetComponent<Ixtarex.Engine.MaterialComponent>())
                                     .Where(c => c != null);

                foreach(var material in self.Materials)
                {
                    var cmps = fam.Where(c => ((Ixtarex.Engine.Component)c).Name == material.Name);
                    foreach (Ixtarex.Engine.MaterialComponent materialCmp in cmps)
                        materialCmp.Technique = IsRotated ? "default_inverted" : "default";
                }
            }
        }

        #endregion

        public virtual void OnAddNewBuildingResponse(AddNewBuildingResponse response)
        {
        }

        /// <summary>
        /// Reruns the data change with the same id, so cached data and registrations pick up the
        /// reloaded database.
        /// </summary>
        protected override void OnDataReloaded(GameDatabase db)
        {
            base.OnDataReloaded(db);
            _OnDataChange(_buildingId);
        }
        /// <summary>
        /// Runs after each data change: editor stage fields, upgrades for the new data, then power.
        /// </summary>
        protected override void OnDataChanged()
        {
            base.OnDataChanged();

            _InitStage();

            _InitUpgrades();

            CheckForPower();
        }
        /// <summary>
        /// Pickups are refreshed only for the player's own buildings.
        /// </summary>
        protected override void OnReady()
        {
            base.OnReady();
            CheckForPower();
            if (!VisitedPlayer) UpdatePickableTokens();
            UpdateBubble();
        }
        /// <summary>
        /// Bubbles are hidden before the base unready step.
        /// </summary>
        protected override void OnUnready()
        {
            _HideAllBubbles();
            base.OnUnready();
        }
        /// <summary>
        /// Disabled objects skip setup entirely. The forced data change registers counters and map
        /// placement with the playable-area check off. The stage timer is then planned and the
        /// stage change raised, so visuals and emotes match the stored stage. Fast loading also
        /// raises a moving notification and rebuilds the visual. NPC buildings outside the editor
        /// go straight to their first operational stage.
        /// </summary>
        public override void OnPostStart()
        {
            base.OnPostStart();

            if(!GameObject.Enabled)
            {
                return;
            }

            MapComponent.OnPathConnected += Map_OnPathConnected;

            _OnDataChange(_buildingId, true, false);
            _PlanStageUpdate();
            _RaiseStageChanged();

            if (World.CustomLevelArguments?.FastLoad == true)
            {
                InvokeMoving();
                RestoreDefaultVisual();
                _UpdateVisual();
            }
            _InitVariant();

            if (IsNPC && !MainLoop.IsEditor)
                ReadyStage();
        }
        /// <summary>
        /// Cancels any scheduled animation start, stops emotes while the world is running, and
        /// tears down upgrades and visual caches. On a map, fast loading only drops the active
        /// count and the map registration; otherwise the building switches to an empty id through
        /// the forced data change. The variant index resets last.
        /// </summary>
        public override void OnStop()
        {
            MapComponent.OnPathConnected -= Map_OnPathConnected;
            CancelUpdate(_animUpdateId);
            if(World.Started)
            {
                ShutAllEmotes();
            }

            _DtorUpgrades();
            _DtorVisuals();

            if (Map != null)
            {
                if (World.CustomLevelArguments?.FastLoad == true)
                {
                    _DecrementActiveCount(false);
                    _map?.RemoveBuilding(this, false);
                }else
                {
                    _OnDataChange(string.Empty, true);
                }

            }

            base.OnStop();

            __VariantIndex = 0;
        }


        /// <summary>
        /// Forced, so the count happens whatever the Active flag reads at that moment.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            _IncrementActiveCount( true );
        }
        public override void OnDeactivate()
        {
            // Decrements before the base deactivation, mirroring OnActivate.
            _DecrementActiveCount( true );
            base.OnDeactivate();            
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            var info = s_buildingCountInfo.Get(World);

            if (!info.unloadHandlerSet)
            {
                info.unloadHandlerSet = true;
            }
        }

        #region Fast Access

        /// <summary>
        /// Name-to-token table built lazily by GetFastToken; its numbers match the cases in
        /// SetFastValue and GetFastValue.
        /// </summary>
        private static Dictionary<FastTokenKey, int> s_fastTokenMap;

        void IFastAccess.SetFastValue(int token, int level, System.Object value) => SetFastValue(token, level, value);
        System.Object IFastAccess.GetFastValue(int token, int level) => GetFastValue(token, level);
        /// <summary>
        /// level counts how many classes up the member lives: a non-zero level goes to the base
        /// with one less, level 0 is this class. Only writable members have cases, so tokens of
        /// computed members such as IsPowered (44), Position (64) or Stage (79) fall to default and
        /// throw. Tokens 1 to 43 write fields or event fields directly, while property tokens from
        /// 47 up go through the setters and their side effects.
        /// </summary>
        protected new void SetFastValue(int token, int level, System.Object value)
        {
            if (level != 0)
                base.SetFastValue(token, level - 1, value);
            else switch(token)
            {
            case 1: _pendingEmotes = (HashSet<(Emote, string[])>)value; break;
            case 2: _powerOff = (bool)value; break;
            case 3: _siblingIdx = (int?)value; break;
            case 4: _cachedHooks = (Dictionary<string, GameObject>)value; break;
            case 5: _animCmp = (AnimationBinderComponent)value; break;
            case 6: _cineCmp = (CinematicComponent)value; break;
            case 7: _animDelayedAction = (Action)value; break;
            case 8: _animUpdateId = (uint)value; break;
            case 9: _lastClipPlayed = (string)value; break;
            case 10: OnUpgradesChanged = (UpgradesChangedHandler)value; break;
            case 11: OnUpgradeChanged = (UpgradeChangedHandler)value; break;
            case 12: _upgrades = (SyncDict<string, UpgradeInfo, SlimUpgradeInfo>)value; break;
            case 13: _currentUpgrades = (HashSet<string>)value; break;
            case 14: _currentSwapVisual = (string)value; break;
            case 15: _producedTokenSpawners = (List<ProducedTokenSpawner>)value; break;
            case 16: _pickupSlots = (List<PickableTokenSlots>)value; break;
            case 17: _lastPickupItems = (List<Token>)value; break;
            case 18: _pickupStartIndex = (int)value; break;
            case 19: _latestInfoBubble = (string)value; break;
            case 20: _pickupTransition = (EPickupTransition)value; break;
            case 21: _activeBubble = (EBubbleType)value; break;
            case 22: OnMoved = (EventHandler)value; break;
            case 23: OnRotated = (EventHandler)value; break;
            case 24: OnVariantChanged = (EventHandler)value; break;
            case 25: OnLayerChanged = (EventHandler)value; break;
            case 26: OnAddedToMap = (EventHandler)value; break;
            case 27: OnRemovedFromMap = (EventHandler)value; break;
            case 28: OnMoving = (EventHandler)value; break;
            case 29: OnClaimed = (OnClaimedHandler)value; break;
            case 30: _map = (MapComponent)value; break;
            case 31: _area = (MapComponent.Area)value; break;
            case 32: _rotated = (bool)value; break;
            case 33: _isSlave = (bool)value; break;
            case 34: _tutorialIndex = (int?)value; break;
            case 35: OnStageChanged = (EventHandler)value; break;
            case 36: _stageIndex = (int)value; break;
            case 37: _stageStartTime = (ScrambledDateTime)value; break;
            case 38: _buildingType = (Building.EType)value; break;
            case 39: _buildingId = (string)value; break;
            case 40: _building = (GameData<Building>)value; break;
            case 41: _activeCountId = (string)value; break;
            case 42: OnProgressed = (BuildingHandler)value; break;
            case 43: OnTimerReduced = (EventHandler)value; break;
            case 47: Animation = (AnimationBinderComponent)value; break;
            case 48: Cinematic = (CinematicComponent)value; break;
            case 50: AtomicCashUpgrade = (UpgradeInfo)value; break;
            case 51: AtomicXPUpgrade = (UpgradeInfo)value; break;
            case 53: __Upgrades = (List<SlimUpgradeInfo>)value; break;
            case 58: PickupVisualType = (EPickupTransition)value; break;
            case 73: IsSlave = (bool)value; break;
            case 74: Area = (MapComponent.Area)value; break;
            case 75: IsRotated = (bool)value; break;
            case 76: __VariantIndex = (int)value; break;
            case 77: TutorialBuildingIndex = (int?)value; break;
            case 88: StageIndex = (int)value; break;
            case 89: StageStartTime = (DateTime)value; break;
            case 93: BuildingID = (string)value; break;
            case 97: SavedPosition = (Vector3)value; break;
            default: throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Mirror of SetFastValue that also covers read-only properties. Reading a property token
        /// runs its getter, so reading InfoBubbleObject (54) can create the hook.
        /// </summary>
        protected new System.Object GetFastValue(int token, int level)
        {
            System.Object r;
            if (level != 0)
                r = base.GetFastValue(token, level - 1);
            else switch(token)
            {
            case 1: r = _pendingEmotes; break;
            case 2: r = _powerOff; break;
            case 3: r = _siblingIdx; break;
            case 4: r = _cachedHooks; break;
            case 5: r = _animCmp; break;
            case 6: r = _cineCmp; break;
            case 7: r = _animDelayedAction; break;
            case 8: r = _animUpdateId; break;
            case 9: r = _lastClipPlayed; break;
            case 10: r = OnUpgradesChanged; break;
            case 11: r = OnUpgradeChanged; break;
            case 12: r = _upgrades; break;
            case 13: r = _currentUpgrades; break;
            case 14: r = _currentSwapVisual; break;
            case 15: r = _producedTokenSpawners; break;
            case 16: r = _pickupSlots; break;
            case 17: r = _lastPickupItems; break;
            case 18: r = _pickupStartIndex; break;
            case 19: r = _latestInfoBubble; break;
            case 20: r = _pickupTransition; break;
            case 21: r = _activeBubble; break;
            case 22: r = OnMoved; break;
            case 23: r = OnRotated; break;
            case 24: r = OnVariantChanged; break;
            case 25: r = OnLayerChanged; break;
            case 26: r = OnAddedToMap; break;
            case 27: r = OnRemovedFromMap; break;
            case 28: r = OnMoving; break;
            case 29: r = OnClaimed; break;
            case 30: r = _map; break;
            case 31: r = _area; break;
            case 32: r = _rotated; break;
            case 33: r = _isSlave; break;
            case 34: r = _tutorialIndex; break;
            case 35: r = OnStageChanged; break;
            case 36: r = _stageIndex; break;
            case 37: r = _stageStartTime; break;
            case 38: r = _buildingType; break;
            case 39: r = _buildingId; break;
            case 40: r = _building; break;
            case 41: r = _activeCountId; break;
            case 42: r = OnProgressed; break;
            case 43: r = OnTimerReduced; break;
            case 44: r = IsPowered; break;
            case 45: r = RequiresPower; break;
            case 46: r = LastClipPlayed; break;
            case 47: r = Animation; break;
            case 48: r = Cinematic; break;
            case 49: r = AnimClip_Choices; break;
            case 50: r = AtomicCashUpgrade; break;
            case 51: r = AtomicXPUpgrade; break;
            case 52: r = Upgrades; break;
            case 53: r = __Upgrades; break;
            case 54: r = InfoBubbleObject; break;
            case 55: r = BubbleAnchor; break;
            case 56: r = VisualTokens; break;
            case 57: r = PickableTokenSlots; break;
            case 58: r = PickupVisualType; break;
            case 59: r = Owner; break;
            case 60: r = SafeMap; break;
            case 61: r = Width; break;
            case 62: r = Depth; break;
            case 63: r = IsPreview; break;
            case 64: r = Position; break;
            case 65: r = CanMove; break;
            case 66: r = CanRotate; break;
            case 67: r = HasVariants; break;
            case 68: r = VariantIdx; break;
            case 69: r = NumGridUsedInX; break;
            case 70: r = NumGridUsedInZ; break;
            case 71: r = SubBuildings; break;
            case 72: r = MapArea; break;
            case 73: r = IsSlave; break;
            case 74: r = Area; break;
            case 75: r = IsRotated; break;
            case 76: r = __VariantIndex; break;
            case 77: r = TutorialBuildingIndex; break;
            case 78: r = NumStages; break;
            case 79: r = Stage; break;
            case 80: r = StageDelay; break;
            case 81: r = StageDelayTS; break;
            case 82: r = StageEndTime; break;
            case 83: r = StageTimeLeft; break;
            case 84: r = StageLevel; break;
            case 85: r = StageFullTimeLeftPct; break;
            case 86: r = StageFullTimeSpentPct; break;
            case 87: r = StageFullTimeLeft; break;
            case 88: r = StageIndex; break;
            case 89: r = StageStartTime; break;
            case 90: r = TRACK_IsStageSkipAutoTracked; break;
            case 91: r = Data; break;
            case 92: r = IsUnlocked; break;
            case 93: r = BuildingID; break;
            case 94: r = Building_Choices; break;
            case 95: r = Token_Choices; break;
            case 96: r = IsOperational; break;
            case 97: r = SavedPosition; break;
            default: throw new FastAccessException(token);
            }
            return r;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls build the
        /// table once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            // 97 entries, and the dictionary is created with a capacity of 97.
            if (s_fastTokenMap == null) s_fastTokenMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(97)
            {
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_pendingEmotes")] = 1,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_powerOff")] = 2,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_siblingIdx")] = 3,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_cachedHooks")] = 4,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_animCmp")] = 5,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_cineCmp")] = 6,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_animDelayedAction")] = 7,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_animUpdateId")] = 8,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_lastClipPlayed")] = 9,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnUpgradesChanged")] = 10,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnUpgradeChanged")] = 11,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_upgrades")] = 12,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_currentUpgrades")] = 13,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_currentSwapVisual")] = 14,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_producedTokenSpawners")] = 15,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_pickupSlots")] = 16,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_lastPickupItems")] = 17,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_pickupStartIndex")] = 18,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_latestInfoBubble")] = 19,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_pickupTransition")] = 20,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_activeBubble")] = 21,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnMoved")] = 22,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnRotated")] = 23,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnVariantChanged")] = 24,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnLayerChanged")] = 25,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnAddedToMap")] = 26,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnRemovedFromMap")] = 27,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnMoving")] = 28,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnClaimed")] = 29,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_map")] = 30,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_area")] = 31,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_rotated")] = 32,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_isSlave")] = 33,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_tutorialIndex")] = 34,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnStageChanged")] = 35,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_stageIndex")] = 36,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_stageStartTime")] = 37,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_buildingType")] = 38,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_buildingId")] = 39,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_building")] = 40,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "_activeCountId")] = 41,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnProgressed")] = 42,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "OnTimerReduced")] = 43,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "IsPowered")] = 44,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "RequiresPower")] = 45,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "LastClipPlayed")] = 46,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Animation")] = 47,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Cinematic")] = 48,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "AnimClip_Choices")] = 49,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "AtomicCashUpgrade")] = 50,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "AtomicXPUpgrade")] = 51,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Upgrades")] = 52,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "__Upgrades")] = 53,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "InfoBubbleObject")] = 54,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "BubbleAnchor")] = 55,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "VisualTokens")] = 56,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "PickableTokenSlots")] = 57,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "PickupVisualType")] = 58,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Owner")] = 59,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "SafeMap")] = 60,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Width")] = 61,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Depth")] = 62,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "IsPreview")] = 63,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Position")] = 64,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "CanMove")] = 65,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "CanRotate")] = 66,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "HasVariants")] = 67,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "VariantIdx")] = 68,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "NumGridUsedInX")] = 69,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "NumGridUsedInZ")] = 70,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "SubBuildings")] = 71,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "MapArea")] = 72,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "IsSlave")] = 73,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Area")] = 74,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "IsRotated")] = 75,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "__VariantIndex")] = 76,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "TutorialBuildingIndex")] = 77,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "NumStages")] = 78,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Stage")] = 79,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageDelay")] = 80,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageDelayTS")] = 81,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageEndTime")] = 82,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageTimeLeft")] = 83,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageLevel")] = 84,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageFullTimeLeftPct")] = 85,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageFullTimeSpentPct")] = 86,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageFullTimeLeft")] = 87,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageIndex")] = 88,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "StageStartTime")] = 89,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "TRACK_IsStageSkipAutoTracked")] = 90,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Data")] = 91,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "IsUnlocked")] = 92,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "BuildingID")] = 93,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Building_Choices")] = 94,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "Token_Choices")] = 95,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "IsOperational")] = 96,
                [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Generic.BuildingComponent", "SavedPosition")] = 97
            };
            // A name of this class returns its number with the level in bits 24 and above; any
            // other name goes to the base with level + 1. Example: 'BuildingID' asked at level 0
            // gives 93, and at level 2 gives 93 | (2 << 24).
            if (!s_fastTokenMap.TryGetValue(fastTokenKey, out int ret))
                ret = InteractableComponent.GetFastToken(fastTokenKey, level + 1);
            else ret |= level << 24;
            return ret;
        }
        #endregion
    }
}
