/*
 * Keeps a production building's work slots and pickup slots as two synced lists of Item objects,
 * each holding a token and an end time on the server clock. Finished work moves into the first
 * empty pickup slot through MoveToPickup. Pickup items leave by being claimed into the inventory
 * or removed by RemoveIf, and after each removal the later slots shift down so the filled slots
 * stay packed at the front. Upgrades add or trim slots, and UpdateWorkState derives Idle, Working
 * or DoneIdle from the slot counts after queue changes. A numbered fast-access scheme maps member
 * names to integer tokens and hands unknown names and nonzero levels to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Attributes;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Productions.Generic
{
    [ScriptableAttribute, Component("Buildings/Productions/", true)]
    public abstract class ItemsComponent : ProductionComponent, IFastAccess
    {
        #region Item
        /// <summary>
        /// Serializable snapshot of one slot; ToSlim returns null instead of an instance for an
        /// empty slot, so gaps travel as nulls.
        /// </summary>
        [Serializable]
        public class SlimItem
        {
            public string tokenId;
            public DateTime endTime;
            public bool autoClaim;

            /// <summary>
            /// A null tokenId prints as an empty string rather than throwing.
            /// </summary>
            public override string ToString() { return tokenId ?? ""; }
        }

        public interface IItem
        {
            int Index { get; }
            Token Token { get; }

            bool IsEmpty { get; }
            bool IsDone { get; }

            DateTime EndTime { get; }
            TimeSpan TotalTime { get; }
            TimeSpan TimeLeft { get; }
        }

        /// <summary>
        /// One slot in either list; Index is fixed at construction, and moving contents between
        /// slots copies data rather than moving Item objects, so Index always matches the slot's
        /// position.
        /// </summary>
        public class Item : IItem, ISyncListItem<SlimItem>
        {
            private ProductionComponent _owner;
            private GameData<Token> _token;

            /// <summary>
            /// Assign and Clear reset the end time to ServerTime.Epoch, so a freshly assigned item
            /// is not started until Start or FromSlim sets a real end time.
            /// </summary>
            private ScrambledDateTime _endTime = new ScrambledDateTime(ServerTime.Epoch);

            public int Index { get; }
            public Token Token { get { return _token?.Data; } }
            public bool IsEmpty { get { return Token == null; } }
            public bool IsStarted { get { return Token != null && EndTime.IsValid(); } }
            /// <summary>
            /// TimeLeft is clamped at zero, so once the end time has passed a started item reports
            /// done and stays done until it is cleared or restarted.
            /// </summary>
            public bool IsDone { get { return IsStarted && TimeLeft <= TimeSpan.Zero; } }
            /// <summary>
            /// Asked of the owner on every read, so the duration follows the owner's current rules
            /// rather than a value stored at start; TotalTime returns the same figure.
            /// </summary>
            public TimeSpan TimeToProduce { get { return _owner.GetTimeToProduce(Token); } }
            public DateTime EndTime { get { return _endTime; } set { _endTime.Value = value; } }
            public TimeSpan TotalTime { get { return TimeToProduce; } }
            /// <summary>
            /// Example: end 10:05 and now 10:00 gives five minutes; at 10:06 it gives zero rather
            /// than a negative span.
            /// </summary>
            public TimeSpan TimeLeft { get { return EndTime > ServerTime.Now ? EndTime - ServerTime.Now : TimeSpan.Zero; } }
            public bool AutoClaim { get; set; } = false;

            internal uint updateId = 0;

            public Item(ProductionComponent owner, int index)
            {
                _owner = owner;
                Index = index;
            }

            /// <summary>
            /// A null tokenId leaves _token null through the null-conditional, which makes the slot
            /// empty.
            /// </summary>
            private void _SetToken(string tokenId)
            {
                _token = tokenId?.ToTokenData();
            }

            public void Assign(string tokenId)
            {
                _SetToken(tokenId);
                EndTime = ServerTime.Epoch;
            }

            /// <summary>
            /// The end time is the start plus the current production time; with no start given the
            /// clock starts now. Example: start 12:00 with a 30-minute production time gives an end
            /// of 12:30.
            /// </summary>
            public void Start(DateTime? startTime = null, bool restart = false)
            {
                if (startTime != null)
                {
                    EndTime = startTime.Value + TimeToProduce;
                }
                else
                {
                    EndTime = ServerTime.Now + TimeToProduce;
                }

            }

            public void Clear()
            {
                _token = null;
                EndTime = ServerTime.Epoch;
                AutoClaim = false;
            }

            /// <summary>
            /// Goes through the slim snapshot, so copying an empty item passes null to FromSlim,
            /// which clears the target.
            /// </summary>
            public void CopyTo(Item other)
            {
                other.Clear();
                other.FromSlim(ToSlim());
            }

            /// <summary>
            /// Used to shift slots down one place after a removal; the source ends up empty.
            /// </summary>
            public void MoveTo(Item other)
            {
                CopyTo(other);
                Clear();
            }

            public SlimItem ToSlim()
            {
                if (IsEmpty)
                {
                    return null;
                }

                return new SlimItem
                {
                    tokenId = Token?.Id,
                    endTime = EndTime,
                    autoClaim = AutoClaim
                };
            }

            /// <summary>
            /// A null snapshot clears the slot, matching ToSlim's use of null for empty slots.
            /// </summary>
            public void FromSlim(SlimItem item)
            {
                if (item != null)
                {
                    _SetToken(item.tokenId);
                    EndTime = item.endTime;
                    AutoClaim = item.autoClaim;
                }
                else
                {
                    Clear();
                }
            }

            public override string ToString()
            {
                return string.Format("{0} - {1}", Index, Token?.Id);
            }
        }
        #endregion

        /// <summary>
        /// The number of Items in each list is the capacity; the non-empty Items are the queued
        /// entries.
        /// </summary>
        protected SyncList<Item, SlimItem> WorkItems { get; private set; }
        protected SyncList<Item, SlimItem> PickupItems { get; private set; }


        /// <summary>
        /// Subclasses override these to have WorkQueue and PickupQueue include empty slots as null
        /// tokens.
        /// </summary>
        protected virtual bool ShowEmptyWorkSlots { get { return false; } }
        protected virtual bool ShowEmptyPickupSlots { get { return false; } }
        /// <summary>
        /// True only when empty pickup slots outnumber occupied work slots, so every queued item
        /// plus one more can land in pickup. Example: three empty pickup slots and two work items
        /// gives true; two and two gives false.
        /// </summary>
        protected bool CanQueueWork { get { return PickupQueueEmptyCount > WorkQueueCount; } }

        public override IEnumerable<Token> WorkQueue { get { return WorkItems.Select(i => i.Token).Where(t => t != null || ShowEmptyWorkSlots); } }
        public override int WorkQueueCount { get { return WorkItems.Count(i => !i.IsEmpty); } }
        public override int WorkQueueCapacity { get { return WorkItems.Count; } }
        public int WorkQueueEmptyCount { get { return WorkItems.Count(i => i.IsEmpty); } }

        public override IEnumerable<Token> PickupQueue { get { return PickupItems.Select(i => i.Token).Where(t => t != null || ShowEmptyPickupSlots); } }
        public override int PickupQueueCount { get { return PickupItems.Count(i => !i.IsEmpty); } }
        public override int PickupQueueCapacity { get { return PickupItems.Count; } }
        public int PickupQueueEmptyCount { get { return PickupItems.Count(i => i.IsEmpty); } }

        /// <summary>
        /// The first slot in list order that holds a token and is not done; an assigned but
        /// unstarted item qualifies, because IsDone needs IsStarted. Null when every slot is empty
        /// or done.
        /// </summary>
        private Item WorkItem
        {
            get { return WorkItems.FirstOrDefault(i => !i.IsEmpty && !i.IsDone); }
        }

        public override Token WorkToken
        {
            get { return WorkItem?.Token; }
        }
        public override TimeSpan WorkTotalTime
        {
            get { return WorkItem?.TotalTime ?? TimeSpan.Zero; }
        }

        public override TimeSpan WorkTimeLeft
        {
            get { return WorkItem?.TimeLeft ?? TimeSpan.Zero; }
        }
        public DateTime WorkEndTime
        {
            // Built from the current time plus TimeLeft, and ServerTime.Epoch when there is no
            // current work item.
            get { return WorkItem != null ? ServerTime.Now + WorkItem.TimeLeft : ServerTime.Epoch; }
        }

        /// <summary>
        /// Hidden from property browsers by Browsable(false); reading produces the slim sync form
        /// of the list, and assigning loads that form back into the existing list.
        /// </summary>
        [Browsable(false), TemplateOverride(true)]
        public SyncListInfo<SlimItem> __WorkItems
        {
            get { return WorkItems.ToSmartSlim(); }
            set { WorkItems.FromSmartSlim(value); }
        }

        [Browsable(false), TemplateOverride(true)]
        public SyncListInfo<SlimItem> __PickupItems
        {
            get { return PickupItems.ToSmartSlim(); }
            set { PickupItems.FromSmartSlim(value); }
        }

        /// <summary>
        /// Each factory gives a new Item the list's current Count as its index, so an appended slot
        /// gets the next position.
        /// </summary>
        protected ItemsComponent(Building.EType type) : base(type)
        {
            WorkItems = new SyncList<Item, SlimItem>(() => new Item(this, WorkItems.Count));
            PickupItems = new SyncList<Item, SlimItem>(() => new Item(this, PickupItems.Count));
        }

        /// <summary>
        /// Moves the item into the first empty pickup slot and returns that slot, or returns null
        /// and leaves the item in place when pickup is full. With tightenWorkList the later work
        /// slots each move down one. Example: work [A, B, C] with A moved gives [B, C, empty].
        /// </summary>
        protected Item MoveToPickup(Item item, bool tightenWorkList)
        {
            var target = PickupItems.FirstOrDefault(i => i.IsEmpty);

            if (target != null)
            {
                item.MoveTo(target);

                if (tightenWorkList)
                {
                    for (int i = item.Index + 1, count = WorkItems.Count; i < count; ++i)
                    {
                        WorkItems[i].MoveTo(WorkItems[i - 1]);
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// DoneIdle covers both a full pickup queue with work still queued and finished items with
        /// no work left. The LevelTemplateSystem entry for this component is invalidated after
        /// every evaluation, whether or not the state changed.
        /// </summary>
        protected virtual void UpdateWorkState()
        {
            if (WorkQueueCount == 0 && PickupQueueCount == 0)
            {
                SetWorkState(EWorkState.Idle);
            }
            else if (WorkQueueCount > 0 && HasRoomInPickupQueue)
            {
                SetWorkState(EWorkState.Working);
            }
            else
            {
                SetWorkState(EWorkState.DoneIdle);
            }

            World.GetGlobalComponent<PlayerProfile.LevelTemplateSystem>().Invalidate(this);
        }

        /// <summary>
        /// Overridable hook; SetNewEndTime and the tutorial helper start items through here so
        /// subclass changes apply to them as well.
        /// </summary>
        protected virtual void StartItem(Item item, DateTime? startTime = null, bool restart = false)
        {
            item.Start(startTime, restart);
        }

        /// <summary>
        /// Clears the slot, then moves each later slot down one, keeping slot 0 as the next item to
        /// pick up. Example: pickup [A, B, C] with B removed gives [A, C, empty].
        /// </summary>
        private void _RemovePickupItem(Item item)
        {
            item.Clear();

            for (int i = item.Index + 1, count = PickupItems.Count; i < count; ++i)
            {
                PickupItems[i].MoveTo(PickupItems[i - 1]);
            }

            RaiseWorkProgress();
            UpdateWorkState();
        }

        /// <summary>
        /// Fills empty pickup slots in order with the token and sets their end time to now, so
        /// TimeLeft is already zero. The quantity goes through SafeLimit with bounds 0 and the
        /// empty-slot count before indexing that array, and the work state is not re-evaluated
        /// here.
        /// </summary>
        protected void AddToPickupQueue(Token token, int quantity = 1)
        {
            var items = PickupItems.Where(i => i.IsEmpty).ToArray();
            quantity = quantity.SafeLimit(0, items.Length);

            for (int i = 0; i < quantity; ++i)
            {
                items[i].Assign(token?.Id);
                items[i].EndTime = ServerTime.Now;
            }
        }

        /// <summary>
        /// Capacity minus filled count equals the empty-slot count. Example: capacity 4 with one
        /// filled requests three.
        /// </summary>
        protected void FillPickupQueue(Token token)
        {
            AddToPickupQueue(token, PickupQueueCapacity - PickupQueueCount);
        }

        /// <summary>
        /// Only slot 0 is checked, since removals keep pickup items packed from the front; an empty
        /// list returns false.
        /// </summary>
        internal bool IsNextPickupAutoClaim()
        {
            return PickupItems.FirstOrDefault()?.AutoClaim ?? false;
        }

        internal void ClearPickupQueue()
        {
            PickupItems.ForEach(i => i.Clear());
            UpdateWorkState();
        }

        /// <summary>
        /// Walks pickup from the end, because each removal shifts only the later slots, which are
        /// already visited, so no item is skipped. The predicate also receives null tokens from
        /// empty slots. Each removed slot adds one of its token to the result, which also merges
        /// whatever the base class removes. A null predicate returns null and removes nothing.
        /// </summary>
        internal override ITokenTable RemoveIf(Predicate<Token> predicate)
        {
            if (predicate != null)
            {
                var removedTokens = new BaseTokenTable();
                var anyTokenRemoved = false;

                for (int i = PickupItems.Count - 1; i >= 0; --i)
                {
                    var item = PickupItems[i];

                    if (predicate(item.Token))
                    {
                        removedTokens.Add(item.Token, 1, false);
                        _RemovePickupItem(item);
                        anyTokenRemoved = true;
                    }
                }

                if (anyTokenRemoved)
                {
                    RaiseWorkProgress();
                    UpdatePickableTokens();
                }

                removedTokens.Add(base.RemoveIf(predicate), false);
                return removedTokens;
            }

            return null;
        }

        /// <summary>
        /// Checks run in order: operational, then powered (auto-claims skip the power check), index
        /// range, done state, and an inventory. Rewards come from GetClaimRewardsFor and are
        /// deposited with the data's RandomRewardID and this GameObject as origin. The slot is
        /// removed and the claim events fire only after the deposit succeeds.
        /// </summary>
        private async Task<RequestResponse> _ClaimToken(int index, bool isAutoClaim)
        {
            if(!IsOperational)
                return RespondError(new NonOperationalGameError(this));

            if(!IsPowered && !isAutoClaim)
                return RespondError(new SimpleGameError("menu.production_no_power"));

            // A negative index, including the default -1, means the front slot, which is the next
            // item to pick up.
            index = (index < 0) ? 0 : index;

            if (!(index < PickupItems.Count))
                return RespondError(new GameError());

            var item = PickupItems[index];
            if(!item.IsDone)
                return RespondError(new GameError());

            if (Inventory == null)
                return RespondError(new GameError());

            var tokenTable = GetClaimRewardsFor(item.Token);

            var opResult = await Inventory.DepositAsync(new InventoryComponent.OperationContext(tokenTable, InventoryComponent.OperationContext.EReason.Production,
                randomDeposit: Data.RandomRewardID,
                origin: GameObject));

            if(!opResult.IsSuccess)
                // Don't remove the item from the list if not successful.
                return base.RespondError();

            // Taken before removal, because _RemovePickupItem clears the slot and its Token would
            // read null afterwards.
            var claimedToken = item.Token;

            _RemovePickupItem(item);

            RaiseTokenClaimed(claimedToken);
            RaiseTokenClaimedConfirmed(claimedToken);

            return new RequestResponse();
        }

        public override void ClaimToken(int index = -1, bool isAutoClaim = false) { TryRun(() => _ClaimToken(index, isAutoClaim)); }

        /// <summary>
        /// For a valid, non-empty work slot, the start is back-computed as end minus production
        /// time and the item is restarted through StartItem, which sets the end again as start plus
        /// production time. Example: end 15:00 and 20 minutes gives start 14:40 and end 15:00.
        /// Out-of-range indexes, including the default -1, reach only the base call.
        /// </summary>
        public override void SetNewEndTime(DateTime endTime, int index = -1)
        {
            base.SetNewEndTime(endTime, index);

            if (0 <= index && index < WorkItems.Count)
            {
                if (WorkItems[index].IsEmpty) return;

                WorkItems[index].EndTime = endTime;
                var startTime = endTime.Add(-WorkItems[index].TimeToProduce);
                StartItem(WorkItems[index], startTime, true);
            }
        }

        /// <summary>
        /// Out-of-range indexes return zero instead of throwing; GetWorkTotalTime follows the same
        /// rule.
        /// </summary>
        public override TimeSpan GetWorkTimeLeft(int index)
        {
            if (0 <= index && index < WorkItems.Count)
            {
                return WorkItems[index].TimeLeft;
            }

            return TimeSpan.Zero;
        }

        public override TimeSpan GetWorkTotalTime(int index)
        {
            if (0 <= index && index < WorkItems.Count)
            {
                return WorkItems[index].TotalTime;
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Each work or pickup queue upgrade adds one empty slot at the end with the next index.
        /// </summary>
        protected override void WorkQueueUpgraded()
        {
            base.WorkQueueUpgraded();
            WorkItems.Add(new Item(this, WorkItems.Count));
        }

        protected override void PickupQueueUpgraded()
        {
            base.PickupQueueUpgraded();
            PickupItems.Add(new Item(this, PickupItems.Count));
        }

        /// <summary>
        /// First grows the list to at least size, then trims from the end down to maxSize, clearing
        /// each slot before removing it. Example: count 2, size 4 and maxSize 3 adds two slots,
        /// then removes one, leaving three.
        /// </summary>
        private void _CapListSize(SyncList<Item, SlimItem> list, int size, int maxSize)
        {
            for (int i = list.Count; i < size; ++i)
            {
                list.Add(new Item(this, i));
            }

            while (list.Count > maxSize)
            {
                list[list.Count - 1].Clear();
                list.RemoveAt(list.Count - 1);
            }
        }

        /// <summary>
        /// Reshapes the matching list to the upgrade's current bonus, capped by its maximum bonus.
        /// </summary>
        protected override void UpgradeRegistered(UpgradeInfo upgrade)
        {
            base.UpgradeRegistered(upgrade);

            switch (upgrade.Data.Type)
            {
                case Upgrade.EType.WorkQueue:
                    _CapListSize(WorkItems, WorkQueueUpgrade.IntBonus, WorkQueueUpgrade.MaxIntBonus);
                    break;
                case Upgrade.EType.PickupQueue:
                    _CapListSize(PickupItems, PickupQueueUpgrade.IntBonus, PickupQueueUpgrade.MaxIntBonus);
                    break;
            }
        }

        /// <summary>
        /// When the front pickup slot is set to auto-claim, the token is not offered as pickable.
        /// </summary>
        protected override void AddPickableToken(Token t)
        {
            if (IsNextPickupAutoClaim()) return;
            base.AddPickableToken(t);
        }

        /// <summary>
        /// Both lists are emptied before the base stop logic runs.
        /// </summary>
        public override void OnStop()
        {
            WorkItems.Clear();
            PickupItems.Clear();

            base.OnStop();
        }

        #region Tutorial Support
        /// <summary>
        /// Assigns the token to the first empty work slot and starts it. With autocomplete the
        /// start is set 99 days back, so any production time under 99 days is already over and the
        /// item is done at once.
        /// </summary>
        public void TUTORIAL_CompleteTokenNow(string tokenId, bool autocomplete = false)
        {
            var item = WorkItems.Where(t => t.IsEmpty).FirstOrDefault();
            item.Assign(tokenId);
            if (autocomplete)
            {
                StartItem(item, ServerTime.Now.AddDays(-99), false);
            } else
            {
                StartItem(item, null, false);
            }
        }
        #endregion

        #region IFastAccess
        /// <summary>
        /// Explicit interface members forward to the protected methods, which hide the base
        /// versions with new.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValue(token, level, value);
        object IFastAccess.GetFastValue(int token, int level) => GetFastValue(token, level);
        /// <summary>
        /// Nonzero levels pass to the base with the level reduced by one. Tokens 3 to 18 are
        /// computed, read-only members, so writes to them are ignored. Tokens 1 and 2 replace the
        /// lists, and 19 and 20 go through the slim setters. Any other token throws
        /// FastAccessException.
        /// </summary>
        protected new void SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.SetFastValue(token, level - 1, value);
            else
                switch (token)
                {
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                        break;
                    case 1:
                        WorkItems = (SyncList<Item, SlimItem>) value;
                        break;
                    case 2:
                        PickupItems = (SyncList<Item, SlimItem>) value;
                        break;
                    case 19:
                        __WorkItems = (SyncListInfo<SlimItem>) value;
                        break;
                    case 20:
                        __PickupItems = (SyncListInfo<SlimItem>) value;
                        break;
                    default:
                        throw new FastAccessException(token);
                }
        }

        /// <summary>
        /// The token numbers here must match both the setter and the map in GetFastAccessToken.
        /// </summary>
        protected new object GetFastValue(int token, int level)
        {
            // A level of 0 means this class's own members; each step up passes the lookup to the
            // base with the level reduced by one.
            return level != 0 ? base.GetFastValue(token, level - 1) : token switch
            {
                1 => WorkItems,
                2 => PickupItems,
                3 => ShowEmptyWorkSlots,
                4 => ShowEmptyPickupSlots,
                5 => CanQueueWork,
                6 => WorkQueue,
                7 => WorkQueueCount,
                8 => WorkQueueCapacity,
                9 => WorkQueueEmptyCount,
                10 => PickupQueue,
                11 => PickupQueueCount,
                12 => PickupQueueCapacity,
                13 => PickupQueueEmptyCount,
                14 => WorkItem,
                15 => WorkToken,
                16 => WorkTotalTime,
                17 => WorkTimeLeft,
                18 => WorkEndTime,
                19 => __WorkItems,
                20 => __PickupItems,
                _ => throw new FastAccessException(token)
            };
        }

        /// <summary>
        /// Built on the first call; the Synchronized attribute on the static method locks on the
        /// type, so concurrent first calls cannot build the map twice.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(20)
                {
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkItems")] = 1,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "PickupItems")] = 2,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "ShowEmptyWorkSlots")] = 3,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "ShowEmptyPickupSlots")] = 4,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "CanQueueWork")] = 5,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkQueue")] = 6,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkQueueCount")] = 7,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkQueueCapacity")] = 8,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkQueueEmptyCount")] = 9,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "PickupQueue")] = 10,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "PickupQueueCount")] = 11,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "PickupQueueCapacity")] = 12,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "PickupQueueEmptyCount")] = 13,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkItem")] = 14,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkToken")] = 15,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkTotalTime")] = 16,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkTimeLeft")] = 17,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "WorkEndTime")] = 18,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "__WorkItems")] = 19,
                    [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Productions.Generic.ItemsComponent",
                        "__PickupItems")] = 20
                };

            int fastToken;
            // Names not found here are looked up in ProductionComponent with the level raised by
            // one. A found token carries the level in bits 24 and up. Example: WorkQueue (6) at
            // level 1 gives 6 | (1 << 24) = 16777222.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastToken))
                fastToken = ProductionComponent.GetFastAccessToken(fastTokenKey, level + 1);
            else
                fastToken |= level << 24;
            return fastToken;
        }
        #endregion
    }
}
