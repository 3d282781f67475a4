/*
 * Tracks the player's daily quests, with one DailyQuestInfo per DailyQuest row, each wrapping a
 * single TaskInfo. Records are built from the table at creation and merged with saved ones by
 * dataId through the __DailyQuests setter. On the main profile, _UpdateDailyQuests reschedules
 * itself for the next server midnight, and each _RaiseDailyQuestsChanged call resets all quests
 * once TimeUpdated lies on an earlier server day. Rewards are deposited through the inventory,
 * with Token.SCToken amounts scaled per profile, and when AllClaimed reads true after a claim the
 * full-completion reward is paid as well.
 */
using Ixtarex.Aspects;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Cheats;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Economy.Extensions;
using Game.Data.Progression;
using Ixtarex.Engine;
using Game.Progression;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Attributes;
using Ixtarex.Util;
using Ixtarex.DeltaDNA;
using Game.Online;
using Game.Utils.TokenTables;

namespace Game.Components.PlayerProfile
{
    public partial class PlayerProgressionComponent
    {
        /// <summary>
        /// Daily quest record: the public fields dataId and task hold its state, while the row and
        /// the owner are bound through SetInfo.
        /// </summary>
        [Serializable]
        public class DailyQuestInfo : BaseTaskOwner, IDailyQuest, ITaskOwner, IDisposable
        {
            public string dataId;
            public TaskInfo task;

            private DailyQuest _data;
            private PlayerProgressionComponent _owner;

            [SerializeIgnore]
            public DailyQuest Data => _data ?? (_data = dataId.ToDailyQuest());

            [SerializeIgnore]
            public ITask Task => task;

            [SerializeIgnore]
            public GameComponent Context { get { return _owner; } }

            [SerializeIgnore]
            public string UniqueID { get { return string.Format("dailyQuest_{0}", _data.Index); } }
            public DailyQuestInfo() { }
            internal DailyQuestInfo(DailyQuest data, PlayerProgressionComponent owner)
            {
                SetInfo(data, owner);
            }

            public void Dispose()
            {
                task.Dispose();
            }

            /// <summary>
            /// A null row task, a missing current task or a Type change all count as incompatible
            /// and make SetInfo create a new task.
            /// </summary>
            private bool _IsCompatible(Task newTask)
            {
                if (newTask == null)
                {
                    return false;
                }
                if (task == null)
                {
                    return false;
                }
                if (newTask.Type != task.type)
                {
                    return false;
                }
                return true;
            }

            private void _CreateTask()
            {
                // If Create returns null, task keeps its previous value.
                TaskInfo createdTask = TaskInfo.Create(_data.GetTask());
                if (createdTask != null)
                {
                    task = createdTask;
                }
            }

            internal void SetInfo(DailyQuest data, PlayerProgressionComponent owner)
            {
                _data = data;
                _owner = owner;
                dataId = data?.Id;

                // The existing task, and with it its progress, survives only when its Type matches
                // the row's task.
                if (!_IsCompatible(_data.GetTask()))
                {
                    _CreateTask();
                }

                // Position 0, since a daily quest has exactly one task.
                task.SetInfo(this, _data.GetTask(), 0);
            }
            internal void LoadFrom(DailyQuestInfo other)
            {
                // The saved task is adopted only when both tasks exist and their types match;
                // otherwise the fresh task stays and the saved progress is not used.
                if (other.task != null && task != null && other.task.type == task.type)
                {
                    other.task.SetFrom(task);
                    task = other.task;
                }
            }

            public void Activate()
            {
                task.Activate();
            }
            public void Deactivate()
            {
                task.Deactivate();
            }
            public void Refresh()
            {
                task.Refresh();
            }

            public void RaiseTaskProgressed(ITask task)
            {
                _owner._RaiseDailyQuestTaskChanged(task);
                _owner._RaiseDailyQuestChanged(this);
                _owner._RaiseDailyQuestsChanged();
            }
            public void RaiseTaskCompleted(ITask task)
            {
                _owner._RaiseDailyQuestTaskChanged(task);
                _owner._RaiseDailyQuestChanged(this);
                _owner._RaiseDailyQuestsChanged();
            }
            public void RaiseTaskClaimed(ITask task)
            {
                _owner._RaiseDailyQuestTaskChanged(task);
                _owner._RaiseDailyQuestChanged(this);
                _owner._RaiseDailyQuestsChanged();
            }
            /// <summary>
            /// Exposes the component's scaling to whoever holds the quest record.
            /// </summary>
            public int GetTokenAmountScaled(Token token, int amount)
            {
                return _owner.GetTokenAmountScaled(token, amount);
            }

            /// <summary>
            /// Builds a new one-element list on each call, so changes to that list don't reach the
            /// record.
            /// </summary>
            protected override IList<TaskInfo> GetTasks() { return new List<TaskInfo> { task }; }
        }

        public interface IDailyQuest
        {
            DailyQuest Data { get; }
            ITask Task { get; }
        }

        public delegate void DailyQuestHandler(IDailyQuest dailyQuest);
        public delegate void DailyQuestTaskHandler(ITask task);
        public delegate void DailyQuestsHandler();

        /// <summary>
        /// The getter returns the live container; the setter merges saved quests into it through
        /// _LoadDailyQuests.
        /// </summary>
        [TemplateOverride(true), Browsable(false)]
        public DailyQuestInfos __DailyQuests
        {
            get
            {
                return _dailyQuests;
            }
            set
            {
                _LoadDailyQuests(value);
            }
        }

        /// <summary>
        /// True when date is before the start of the current server day. now is tomorrow's
        /// midnight, so only earlier days leave a gap above one day: on the 10th, a date of the 9th
        /// at 23:00 gives 25 hours (new day), while the 10th at 01:00 gives 23 hours (same day).
        /// </summary>
        private bool IsNewDay(DateTime date)
        {
            DateTime now = (ServerTime.Now.Date + _day).Date; // Now - No cheats
            return (now - date > _day);
        }

        /// <summary>
        /// Adds one record per row in table order only when none exist, but re-reads the
        /// full-completion reward from the first FullCompletionRewards row on every call; with no
        /// row the previous value stays.
        /// </summary>
        private void _CreateDailyQuests()
        {
            if (_dailyQuests.QuestList.Count == 0)
            {
                foreach (DailyQuest dailyQuest in Game.Data.Economy.DailyQuests.Table)
                {
                    _dailyQuests.QuestList.Add(new DailyQuestInfo(dailyQuest, this));
                }
            }

            FullCompletionReward fcReward = FullCompletionRewards.Table?.FirstOrDefault();
            if (fcReward != null)
            {
                _dailyQuests.FullCompletionReward = fcReward.RewardTable1;
            }
        }
        private void _LoadDailyQuests(DailyQuestInfos dailyQuests)
        {
            // Saved quests without dataId are bound to the table rows by position, which needs
            // equal counts; otherwise the whole save is ignored.
            if (dailyQuests.QuestList.Any(a => a.dataId == null))
            {
                if (dailyQuests.QuestList.Count == Game.Data.Economy.DailyQuests.Table.Count)
                {
                    int index = 0; // Setting up _data for saved Quests
                    foreach (DailyQuest data in Game.Data.Economy.DailyQuests.Table)
                    {
                        dailyQuests.QuestList[index++].SetInfo(data, this);
                    }
                }
                else
                {
                    return;
                }
            }

            // Throws if two saved quests share a dataId.
            Dictionary<string, DailyQuestInfo> dailyQuestsDict = dailyQuests.QuestList.ToDictionary(a => a.dataId, a => a);

            if (_dailyQuests.QuestList.Count == 0)
            {
                _CreateDailyQuests();
            }

            // The loop runs over live records: saved quests without a row are dropped, and new
            // rows keep their fresh state.
            for (int i = 0, sz = _dailyQuests.QuestList.Count; i < sz; ++i)
            {
                DailyQuestInfo oldQuest = _dailyQuests.QuestList[i];
                if (dailyQuestsDict.TryGetValue(oldQuest.dataId, out DailyQuestInfo savedQuest))
                {
                    oldQuest.LoadFrom(savedQuest);
                }
            }
        }

        /// <summary>
        /// One day, used both to reach the next server midnight and as the threshold in IsNewDay.
        /// </summary>
        private TimeSpan _day = new TimeSpan(1, 0, 0, 0);
        private DailyQuestInfos _dailyQuests = new DailyQuestInfos();
        /// <summary>
        /// Set by _InitDailyQuests and cleared in OnUnready; _UpdateDailyQuests only reschedules
        /// while it is true.
        /// </summary>
        private bool _dailyInit = false;

        /* *** GETTERS *** */
        public DateTime TimeUpdated { get; set; }
        public IEnumerable<IDailyQuest> DailyQuests => _dailyQuests.QuestList;

        /* *** SPECIAL *** */
        public event DailyQuestsHandler OnDailyQuestsChanged;
        public event DailyQuestHandler OnDailyQuestChanged;
        public event DailyQuestTaskHandler OnDailyQuestTaskChanged;

        /* *** PLAYER'S INFORMATION FUNCTIONS *** */

        private void _InitDailyQuests()
        {
            // Set before the first update pass so that pass schedules the next one.
            _dailyInit = true;

            _ActivateDailyQuests();
            _UpdateDailyQuests();
        }

        private void _UpdateDailyQuests()
        {
            if (_dailyInit && this == World.GetMainProfileGameObject()?.GetComponent<PlayerProgressionComponent>())
            {
                // Raising runs any daily reset and stamps TimeUpdated with the current time, which
                // the delay below relies on.
                _RaiseDailyQuestsChanged();

                DateTime now = (ServerTime.Now.Date + _day).Date;  // Now - No cheats
                // The delay runs from TimeUpdated, just set to now, to the next server midnight:
                // at 22:00 the next pass comes 2 hours later, and its raise call sees a new day
                // and resets the quests.
                ScheduleUpdate(now.Date - TimeUpdated, _UpdateDailyQuests);     // Next update at end of the day
            }
        }
        public void _ActivateDailyQuests()
        {
            // Every quest is activated; there is no group unlock check as there is for
            // achievements.
            _dailyQuests.QuestList.ForEach(q => q.Activate());
        }
        public void _DeactivateDailyQuests()
        {
            _dailyQuests.QuestList.ForEach(q => q.Deactivate());
        }

        public void _RaiseDailyQuestsChanged()
        {
            // Daily reset: quest 0 starts completed with a counter of 1, and every other quest
            // starts at 0 and not completed; all are unclaimed and activated again. For a task
            // that is not IDailyTask the counter write throws, the empty catch swallows it, and
            // that counter stays as it was.
            if (IsNewDay(TimeUpdated))
            {
                for (int i = 0; i < _dailyQuests.QuestList.Count; ++i)
                {
                    try
                    {
                        (_dailyQuests.QuestList[i].task as IDailyTask).Counter = i == 0 ? 1 : 0;
                    }
                    catch { }
                    _dailyQuests.QuestList[i].task.claimed = false;
                    _dailyQuests.QuestList[i].task.completed = (i == 0);
                    _dailyQuests.QuestList[i].task.Activate();
                }
            }
            // TimeUpdated is stamped after listeners run, so during the event they still see the
            // previous value.
            OnDailyQuestsChanged?.Invoke();
            TimeUpdated = ServerTime.Now;
        }
        private void _RaiseDailyQuestChanged(DailyQuestInfo dailyQuest, bool andSync = true)
        {
            OnDailyQuestChanged?.Invoke(dailyQuest);
        }
        private void _RaiseDailyQuestTaskChanged(ITask task)
        {
            OnDailyQuestTaskChanged?.Invoke(task);
        }

        /* *** REWARD COLLECTING *** */

        public RequestResponse CollectDailyQuestTaskRewards(IDailyQuest quest)
        {
            if (quest == null) return RespondError();

            // The live record is found by the row's Index, not by reference, so the index must
            // fall inside the list.
            int index = quest.Data.Index;
            if (index < 0 || index > _dailyQuests.QuestList.Count - 1)
            {
                return RespondError();
            }

            DailyQuestInfo dailyQuestInfo = _dailyQuests.QuestList[index];

            if (!(dailyQuestInfo.Task is TaskInfo taskInfo)) return RespondError(new InternalGameError($"Can't find the claimable task for dailyQuest ({dailyQuestInfo})"));

            // Only a completed, unclaimed task pays out.
            if (!taskInfo.completed || taskInfo.claimed) return RespondError();

            if (Inventory == null) return RespondError();

            // Only the first entry of the row's reward table is paid, with its amount passed
            // through GetTokenAmountScaled.
            BaseTokenTable table = new BaseTokenTable(taskInfo.Data.RewardTable[0].Token, GetTokenAmountScaled(taskInfo.Data.RewardTable[0].Token, taskInfo.Data.RewardTable[0].Amount));
            InventoryComponent.OperationContext opContext = new InventoryComponent.OperationContext(table
                , InventoryComponent.OperationContext.EReason.DailyQuest, InventoryComponent.OperationContext.EInteraction.OnlyIfError
                , callback: (success) =>
                {
                    if (success)
                    {
                        taskInfo.Claim();
                        _RaiseDailyQuestTaskChanged(taskInfo);
                        _RaiseDailyQuestsChanged();
                    }
                });
            Inventory.Deposit(opContext);
            // AllClaimed is checked right after the deposit call; if it already reads true, the
            // full-completion reward is deposited too.
            if (__DailyQuests.AllClaimed) // get the last reward by claiming full completion.
            {
                ClaimFullReward(taskInfo);
            }
            // Tracking uses the row's unscaled reward table and runs outside the deposit callback.
            _TRACK_DailyQuestReward(dailyQuestInfo, taskInfo.Data.RewardTable);
            return new RequestResponse();
        }

        /// <summary>
        /// Deposits the container's FullCompletionReward; the tracking event is recorded before the
        /// deposit call, whatever its outcome.
        /// </summary>
        public void ClaimFullReward(TaskInfo taskInfo)
        {
            InventoryComponent.OperationContext opContext = new InventoryComponent.OperationContext(__DailyQuests.FullCompletionReward
                , InventoryComponent.OperationContext.EReason.DailyQuestFullCompletion, InventoryComponent.OperationContext.EInteraction.OnlyIfError
                , callback: (success) =>
                {
                    if (success)
                    {
                        _RaiseDailyQuestsChanged();
                    }
                });

            _TRACK_DailyQuestReward(null, __DailyQuests.FullCompletionReward);
            Inventory.Deposit(opContext);
        }

        private void _TRACK_DailyQuestReward(DailyQuestInfo questInfo, TokenTable rewardTable)
        {
            GameEvent analyticsEvent = new GameEvent("transaction");
            analyticsEvent
                .AddPlayerProgress(Player)
                .AddTransaction("trade", "dailyQuest", "dailyQuestMenu")
                .AddProduct("productsReceived", rewardTable)
                .AddParam("productsSpent", new Product())
                .AddParam("transactionName", "dailyQuest")
                .AddParam("objectName", questInfo != null ? questInfo.Data.NameID : "fullCompletionReward")
                .Record();
        }

        /// <summary>
        /// Only Token.SCToken amounts are scaled, by dividing by the profile's SCScaling and
        /// rounding: 100 at a scaling of 1.5 gives 66.67, rounded to 67. A missing profile, or a
        /// scaling at or below 0, uses 1 and leaves the amount as it is.
        /// </summary>
        public int GetTokenAmountScaled(Token token, int amount)
        {
            if (token == Token.SCToken)
            {
                float ppScale = World.GetPlayerProfile(FedId).Progression?.SCScaling ?? 1.0f;
                ppScale = ppScale <= 0.0f ? 1.0f : ppScale;
                return (int)Math.Round((float)amount / ppScale);
            }
            return amount;
        }
        /// <summary>
        /// Debug action: setting TimeUpdated to the earliest DateTime makes IsNewDay true, so the
        /// raise call runs the daily reset at once.
        /// </summary>
        [Ixtarex.Engine.UI.Diagnostics.Debug("DailyQuests")]
        public static void ResetDailyQuests()
        {
            // Acts on the progression reached through the scene's ProfileCheatComponent; does
            // nothing when there is none.
            PlayerProgressionComponent modder = Game.GameDll.World.Root.FindComponent<ProfileCheatComponent>()?.PlayerProgression;
            if (modder != null)
            {
                modder.TimeUpdated = new DateTime(1, 1, 1);
                modder._RaiseDailyQuestsChanged();
            }
        }

        /// <summary>
        /// Debug action: sets each counter to its TotalAmount and marks every quest completed and
        /// unclaimed, without raising change events.
        /// </summary>
        [Ixtarex.Engine.UI.Diagnostics.Debug("DailyQuests")]
        public static void CompleteAllDailyQuests()
        {
            PlayerProgressionComponent modder = Game.GameDll.World.Root.FindComponent<ProfileCheatComponent>()?.PlayerProgression;
            if (modder == null)
                return;
            for (int i = 0; i < modder._dailyQuests.QuestList.Count; ++i)
            {
                try
                {
                    IDailyTask thisTask = modder._dailyQuests.QuestList[i].task as IDailyTask;
                    thisTask.Counter = modder._dailyQuests.QuestList[i].Task.TotalAmount;
                }
                catch { }
                modder._dailyQuests.QuestList[i].task.claimed = false;
                modder._dailyQuests.QuestList[i].task.completed = true;
            }
        }
    }
}
