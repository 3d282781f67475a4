/*
 * Manages the building's upgrades. A SyncDict keyed by upgrade data id holds one UpgradeInfo per
 * upgrade, either private or shared with other buildings of the same data in the world.
 * _InitUpgrades registers the data's upgrades whenever the data changes. Registration subscribes
 * the building to upgrade requests, which pay the cost through the inventory and raise the level.
 * The two atomic upgrade types also push their bonus values onto the building's related tokens.
 */
using Ixtarex.Util;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Components.PlayerProfile;
using System.Threading.Tasks;
using Game.Components.Audio;
using Game.Components.Gameplay.Utils;
using Ixtarex.Aspects;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        #region Public events

        public delegate void UpgradesChangedHandler(BuildingComponent sender);
        public event UpgradesChangedHandler OnUpgradesChanged;

        public delegate void UpgradeChangedHandler(IUpgradeInfo upgrade);
        public event UpgradeChangedHandler OnUpgradeChanged;

        #endregion

        #region Properties/Variables

        protected UpgradeInfo AtomicCashUpgrade { get; private set; }
        protected UpgradeInfo AtomicXPUpgrade { get; private set; }

        /// <summary>
        /// Ids with an upgrade purchase in progress.
        /// </summary>
        private HashSet<string> _currentUpgrades = new HashSet<string>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Hidden upgrades stay in the dictionary but are not listed.
        /// </summary>
        public IEnumerable<IUpgradeInfo> Upgrades => _upgrades.Values.Where(u => u.IsVisible);
        /// <summary>
        /// Saved form: the dictionary converted to snapshots and back.
        /// </summary>
        [Browsable(false)]
        public List<SlimUpgradeInfo> __Upgrades
        {
            get { return _upgrades.ToSlim(); }
            set { _upgrades.FromSlim(value); }
        }

        #endregion

        #region Private and Internals Methods

        /// <summary>
        /// Snapshots are turned back into UpgradeInfo through the same factory as data
        /// registration, so shared upgrades are joined again. Removal clears an item's data, which
        /// unregisters it from its owner.
        /// </summary>
        private void _CtorUpgrades()
        {
            if (_upgrades == null)
            {
                _upgrades = new SyncDict<string, UpgradeInfo, SlimUpgradeInfo>(slimUpgrade => _CreateUpgradeInfo(slimUpgrade.dataId));
                _upgrades.OnItemRemoved += upgrade =>
				{
					upgrade.SetData(null);
				};
            }
        }
        /// <summary>
        /// Leaves every shared owner of the world first, then disposes all infos and empties the
        /// dictionary.
        /// </summary>
        private void _DtorUpgrades()
        {
            _ClearFromSharedUpgrades(World, this);
            _upgrades.Values.ForEach(nfo => nfo.Dispose());
            _upgrades.Clear();
        }
        private void _InitUpgrades()
        {
            var upgradeDataList = Data?.UpgradeTable.Values;
            if (upgradeDataList != null)
            {
                foreach (var upgradeData in upgradeDataList)
                    _RegisterUpgrade(upgradeData);
            }
        }
        /// <summary>
        /// Reuses an existing info for the id, such as one restored from a snapshot, and creates
        /// one only when missing; SetData then updates it.
        /// </summary>
        private void _RegisterUpgrade(Upgrade upgradeData)
        {
            if (upgradeData != null)
            {
                UpgradeInfo upgradeInfo;
                if (!_upgrades.TryGetValue(upgradeData.Id, out upgradeInfo))
                {
                    upgradeInfo = _CreateUpgradeInfo(upgradeData);
                    if (upgradeInfo != null)
                    {
                        _upgrades.Add(upgradeData.Id, upgradeInfo);
                    }
                }
                upgradeInfo?.SetData(upgradeData);
            }
        }
        /// <summary>
        /// The keys are copied first, so removing entries does not disturb the walk.
        /// </summary>
        private void _TrimOrphanedUpgrades()
        {
            var keys = new List<string>(_upgrades.Keys);
            for (int ii = 0, count = keys.Count; ii < count; ++ii)
            {
                var key = keys[ii];
                if (_upgrades[key].IsOrphan)
                {
                    _upgrades.Remove(key);
                }
            }
        }
        private UpgradeInfo _CreateUpgradeInfo(string upgradeDataId)
        {
            var upgradeData = Data?.UpgradeTable.Values.FirstOrDefault(u => (u.Id == upgradeDataId));
            return _CreateUpgradeInfo(upgradeData);
        }
        /// <summary>
        /// Shared upgrades get the world-wide info for this building data and add this building as
        /// a sub-owner. Others get a private info whose data is set afterwards by SetData.
        /// </summary>
        private UpgradeInfo _CreateUpgradeInfo(Upgrade upgradeData)
        {
            if (upgradeData == null)
            {
                return null;
            }
            else if (upgradeData.Shared)
            {
                var sharedUpgradeInfo = GetSharedUpgradeInfo(World, Data, upgradeData, true);
                var ownerList = sharedUpgradeInfo?.Owner as MultiUpgradeOwner;
                ownerList.AddOwner(this);
                return sharedUpgradeInfo;
            }
            else
            {
                return new UpgradeInfo(new OneUpgradeOwner(this));
            }
        }

        private static void _ClearFromSharedUpgrades(Ixtarex.Engine.World world, BuildingComponent owner)
        {
            var sharedList = s_sharedUpgrades.Get(world);
            foreach (var sharedUpgrade in sharedList.Values)
            {
                var ownerList = sharedUpgrade.Owner as MultiUpgradeOwner;
                if (ownerList != null)
                {
                    ownerList.RemoveOwner(owner);
                }
            }
        }
        /// <summary>
        /// A null world, building data or upgrade data gives null. With create, a missing key gets
        /// a new shared info with an empty multi-owner.
        /// </summary>
        protected static UpgradeInfo GetSharedUpgradeInfo(Ixtarex.Engine.World world, Building buildingData, Upgrade upgradeData, bool create)
        {
            UpgradeInfo r = null;
            if (world != null && buildingData != null && upgradeData != null)
            {
                var sharedList = s_sharedUpgrades.Get(world);
                var key = $"{buildingData.Id}_%_{upgradeData.Id}";
                if (!sharedList.TryGetValue(key, out r) && create)
                {
                    sharedList[key] = r = new UpgradeInfo(new MultiUpgradeOwner());
                }
            }
            return r;
        }
        /// <summary>
        /// Uses the first upgrade of the given type in the data's table.
        /// </summary>
        protected static UpgradeInfo GetSharedUpgradeInfo(Ixtarex.Engine.World world, Building buildingData, Upgrade.EType upgradeType, bool create)
        {
            if (buildingData != null)
            {
                var upgradeData = buildingData.UpgradeTable.Values.FirstOrDefault(u => (u.Type == upgradeType));
                if (upgradeData != null)
                    return GetSharedUpgradeInfo(world, buildingData, upgradeData, create);
            }
            return null;
        }

        /// <summary>
        /// __Upgrades is marked overridden only while the dictionary is non-empty.
        /// </summary>
        private void _RaiseUpgradeChanged(UpgradeInfo upgrade, bool raiseGenericToo)
        {
            if (raiseGenericToo)
            {
                OnUpgradesChanged?.Invoke(this);
            }
            MarkPropAsOverridden("__Upgrades", _upgrades.Count > 0);
            OnUpgradeChanged?.Invoke(upgrade);
        }
        /// <summary>
        /// Each registered upgrade routes its Upgrade() call to _OnUpgradeRequest.
        /// </summary>
        protected virtual void UpgradeRegistered(UpgradeInfo upgrade)
        {
            upgrade.OnUpgradeRequest += _OnUpgradeRequest;
            _RegisterGenericUpgrade(upgrade);
        }
        protected virtual void UpgradeUnregistered(UpgradeInfo upgrade)
        {
            upgrade.OnUpgradeRequest -= _OnUpgradeRequest;
        }

        /// <summary>
        /// Fails without an info, when the upgrade cannot level, or without an inventory. Public
        /// upgrades show the withdrawal UI only on error; others always show it. After paying, the
        /// upgrade gains one level, the level template system is invalidated for this building, and
        /// the upgrade is tracked.
        /// </summary>
        private async Task<OpResult> _DoUpgrade(string upgradeId)
        {
            var upgrade = GetUpgradeInfo(upgradeId);
            if (upgrade == null)
                return ReturnFailure(new GameError());
            if (!upgrade.CanUpgrade)
                return ReturnFailure(new GameError());
            if (Inventory == null)
                return ReturnFailure(new GameError());

            var cost = upgrade.UpgradeCost;

            var reason = InventoryComponent.OperationContext.EReason.Building;
            var interaction = (upgrade.Data.Visibility == Upgrade.EVisibility.Public) ? InventoryComponent.OperationContext.EInteraction.OnlyIfError : InventoryComponent.OperationContext.EInteraction.Always;
            var opContext = new InventoryComponent.OperationContext(cost, reason, interaction, origin: GameObject, otherReason: upgrade,
                                                                    tracked: TRACK_IsUpgradeAutoTracked(upgrade), trackName: InventoryComponent.OperationContext.TRACK_BUILDING_UPGRADE);

            var opResult = await Inventory.WithdrawAsync(opContext);
            if (!opResult.IsSuccess)
                return ReturnFailure();

            upgrade.IncLevel(1);
            World.GetGlobalComponent<LevelTemplateSystem>().Invalidate(this);

            TRACK_Upgrade(upgrade, opContext);

            return ReturnSuccess();
        }
        /// <summary>
        /// Stops a second purchase of the same id while the first is awaiting its withdrawal.
        /// </summary>
        private async Task _DoUpgradeSafe(UpgradeInfo upgrade)
        {
            if (!_currentUpgrades.Contains(upgrade.DataId))
            {
                _currentUpgrades.Add(upgrade.DataId);
                await _DoUpgrade(upgrade.DataId);
                _currentUpgrades.Remove(upgrade.DataId);
            }
        }
        /// <summary>
        /// Upgrade requests arrive as event calls, so the purchase runs as a fire-and-forget task.
        /// </summary>
        private void _OnUpgradeRequest(UpgradeInfo upgrade)
        {
            _DoUpgradeSafe(upgrade).FireAndForgetTask();
        }

        /// <summary>
        /// Atomic cash and XP upgrades are stored, and token bonuses are recomputed now and on each
        /// of their level ups.
        /// </summary>
        private void _RegisterGenericUpgrade(UpgradeInfo upgrade)
        {
            switch (upgrade.Data.Type)
            {
                case Upgrade.EType.AtomicCash:    
                    AtomicCashUpgrade = upgrade;
                    AtomicCashUpgrade.OnLevelUp += (u)=>{
                                                           _InitAtomicUpgrades();
                                                       };
                    _InitAtomicUpgrades();    
                    break;
                case Upgrade.EType.AtomicXP:      
                    AtomicXPUpgrade = upgrade;
                    AtomicXPUpgrade.OnLevelUp += (u)=>{
                                                           _InitAtomicUpgrades();
                                                       };
                    _InitAtomicUpgrades();  
                    break;
            }
        }

        /// <summary>
        /// Needs both atomic upgrades with data. Their current level bonus values go into one
        /// TokenBonus applied to every related token, with the cash upgrade passed as the second
        /// argument.
        /// </summary>
        private void _InitAtomicUpgrades()
        {
            if (AtomicCashUpgrade?.Data != null && AtomicXPUpgrade?.Data != null)
            {
                var tokens = GetRelatedTokens();
                var tb = new TokenBonus();
                tb.atomicOrderCash = AtomicCashUpgrade.LevelData.BonusValue;
                tb.atomicOrderXP   = AtomicXPUpgrade.LevelData.BonusValue;

                foreach(Token t in tokens)
                {
                    t.AddBonus(tb, AtomicCashUpgrade);
                }
            }
        }

        #endregion

        #region Factory methods

        protected UpgradeInfo GetUpgradeInfo(string upgradeId)
        {
            UpgradeInfo r;
            if (_upgrades.TryGetValue(upgradeId, out r))
            {
                return r;
            }
            return null;
        }
        /// <summary>
        /// Looks up by the enum name as the key, so it finds only upgrades whose data id equals
        /// that name.
        /// </summary>
        protected UpgradeInfo GetUpgradeInfo(Upgrade.EType type)
        {
            return GetUpgradeInfo(type.ToString());
        }
        public IUpgradeInfo GetUpgrade(Upgrade.EType type) { return GetUpgradeInfo(type); }
        #endregion
    }
}
