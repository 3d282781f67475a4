/*
 * Keeps the player's achievement progress. There is one AchievementInfo per Achievement row, and
 * each holds an ordered list of TaskInfo steps, of which only the first incomplete one is
 * activated. Records are built from the static table at creation, then saved records are merged in
 * through the __Achievements setter, matched by dataId. Once initialized on the main profile, a
 * repeating update re-activates achievements whose group is unlocked. Task callbacks return
 * through the component as three events (task, achievement, whole list), and rewards are deposited
 * through the inventory, with the task marked claimed only when the deposit succeeds.
 */
using Ixtarex.Aspects;
using Game.Attributes;
using System.ComponentModel;
using System.Collections.Generic;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Economy.Extensions;
using Ixtarex.Engine;
using Game.Data.Progression;
using Game.Progression;
using Game.Utils;
using Game.Components;
using Game.Components.Gameplay.Buildings;
using Ixtarex.DeltaDNA;
using Game.Data.Generic;
using Ixtarex.Util;
using Game.Data.Generic.Extensions;
using Game.Utils.Extensions;
using System.Linq;
using Game.Online;
using Game.Utils.TokenTables;

namespace Game.Components.PlayerProfile
{
    public partial class PlayerProgressionComponent
    {
        /// <summary>
        /// Per-achievement record: the public fields dataId, tasks and seen hold its state, while
        /// the properties marked SerializeIgnore are derived from them; SetInfo binds the row and
        /// the owner that task callbacks report to.
        /// </summary>
        [System.Serializable]
        public class AchievementInfo : BaseTaskOwner, IAchievement, ITaskOwner, System.IDisposable
        {
            public string dataId;
            private Achievement _data;
            private PlayerProgressionComponent _owner;
            public List<TaskInfo> tasks = new List<TaskInfo>();
            public bool seen = false;

            [SerializeIgnore]
            public Achievement Data => _data ?? (_data = dataId.ToAchievement());
            [SerializeIgnore]
            public IEnumerable<ITask> Tasks => tasks;
            [SerializeIgnore]
            public ITask ActiveTask
            {
                // Tasks are done in list order, so the first incomplete one is the current step;
                // null once every task is completed.
                get { return tasks.FirstOrDefault(t => !t.IsCompleted); }
            }
            [SerializeIgnore]
            public ITask ClaimableTask
            {
                // Earliest completed but unclaimed task, so pending rewards are claimed in task
                // order one call at a time.
                get { return tasks.FirstOrDefault(t => t.IsCompleted && !t.IsClaimed); }
            }

            [SerializeIgnore]
            public bool AllCompleted { get { return tasks.Count(t => !t.IsCompleted) == 0; } }
            [SerializeIgnore]
            public bool AllClaimed { get { return tasks.Count(t => t.IsClaimed) == tasks.Count; } }
            /// <summary>
            /// True if any task reports itself active.
            /// </summary>
            [SerializeIgnore]
            public bool Activated { get { return tasks.Count(t => t.Activated) > 0; } }
            [SerializeIgnore]
            public bool Seen { get { return seen; } }

            [SerializeIgnore]
            public GameComponent Context { get { return _owner; } }

            [SerializeIgnore]
            public string UniqueID { get { return string.Format("achievement_{0}", _data.Index); } }

            /// <summary>
            /// Leaves _data and _owner unset; SetInfo must run before a task callback reaches
            /// _owner.
            /// </summary>
            public AchievementInfo() { }
            internal AchievementInfo(Achievement data, PlayerProgressionComponent owner)
            {
                SetInfo(data, owner);
            }

            public void Dispose()
            {
                tasks.ForEach(t => t.Dispose());
                tasks.Clear();
            }

            /// <summary>
            /// Compatible means the same count and the same Type at every position; any other
            /// layout makes SetInfo rebuild the tasks and lose their progress.
            /// </summary>
            private bool _IsCompatible(List<Task> taskList)
            {
                if (taskList.Count != tasks.Count)
                    return false;

                for (int i = 0, sz = tasks.Count; i < sz; ++i)
                    if (taskList[i].Type != tasks[i].type)
                        return false;
                return true;
            }
            private void _CreateTasks()
            {
                List<Task> taskList = _data.GetTasks().ToList();
                for (int i = 0, maxI = taskList.Count; i < maxI; ++i)
                {
                    // TaskInfo.Create may return null, and such tasks are skipped, so the list can
                    // be shorter than the row's task list.
                    TaskInfo taskInfo = TaskInfo.Create(taskList[i]);
                    if (taskInfo != null)
                        tasks.Add(taskInfo);
                }
            }
            /// <summary>
            /// Binds to a row and an owner, keeps existing tasks when the layout matches, then
            /// hands each task its owner, its data and its position in the list.
            /// </summary>
            internal void SetInfo(Achievement data, PlayerProgressionComponent owner)
            {
                _data = data;
                _owner = owner;
                // dataId follows the row so _LoadAchievements can later match this record against
                // saved ones.
                dataId = data?.Id;

                List<Task> taskList = _data.GetTasks().ToList();
                if (!_IsCompatible(taskList))
                {
                    tasks.Clear();
                    _CreateTasks();
                }
                for (int i = 0, maxI = tasks.Count; i < maxI; ++i)
                    tasks[i].SetInfo(this, taskList[i], i);
            }
            /// <summary>
            /// seen is always copied; tasks only when the counts match. Each saved TaskInfo is
            /// first updated from the current one through SetFrom and then takes its place in the
            /// list.
            /// </summary>
            internal void LoadFrom(AchievementInfo other)
            {
                seen = other.seen;

                if (other.tasks.Count == tasks.Count)
                    for (int i = 0, maxI = tasks.Count; i < maxI; ++i)
                    {
                        other.tasks[i].SetFrom(tasks[i]);
                        tasks[i] = other.tasks[i];
                    }
            }

            private void _SwitchTask()
            {
                // The value GetLeftover returns for the last completed task is carried to the next
                // step; 0 when no task is completed.
                int leftOver = tasks.LastOrDefault(t => t.IsCompleted)?.GetLeftover() ?? 0;
                // Deactivating every task before Activate leaves the new first incomplete task as
                // the one just activated.
                Deactivate();
                Activate();
                (ActiveTask as TaskInfo)?.SetLeftover(leftOver);
            }

            public void Activate()
            {
                // Only the current step is activated; nothing happens once every task is
                // completed.
                tasks.FirstOrDefault(t => !t.IsCompleted)?.Activate();
            }
            public void Deactivate()
            {
                tasks.ForEach(t => t.Deactivate());
            }
            public void Refresh()
            {
                tasks.ForEach(t => t.Refresh());
            }
            /// <summary>
            /// Events fire from the narrowest scope to the widest: task, achievement, whole list.
            /// </summary>
            public void RaiseTaskProgressed(ITask task)
            {
                _owner._RaiseAchievementTaskChanged(task);
                _owner._RaiseAchievementChanged(this);
                _owner._RaiseAchievementsChanged();
            }
            public void RaiseTaskCompleted(ITask task)
            {
                _owner._RaiseAchievementTaskChanged(task);
                // The switch runs before the achievement events, so listeners already see the next
                // active task.
                _SwitchTask();
                _owner._RaiseAchievementChanged(this);
                _owner._RaiseAchievementsChanged();
            }
            public void RaiseTaskClaimed(ITask task)
            {
                _owner._RaiseAchievementTaskChanged(task);
                _owner._RaiseAchievementChanged(this);
                _owner._RaiseAchievementsChanged();
            }

            #region ITaskOwner implementation
            /// <summary>
            /// Hands BaseTaskOwner the live list rather than a copy.
            /// </summary>
            protected override IList<TaskInfo> GetTasks() { return tasks; }
            #endregion
            /// <summary>
            /// Falls back to a shorter form when the row can't be resolved.
            /// </summary>
            public override string ToString() { return Data == null ? string.Format("Seen={0,5}, Claimable={1}, Tasks={2}", seen, ClaimableTask != null, tasks.Count) : string.Format("Seen={0,5}, Claimable={1}, Tasks={2}, Data={3}.{4}(“{5}”), Group={6}", seen, ClaimableTask != null, tasks.Count, _data.Id, _data.Type, _data.ParamID, _data.Group?.Id); }
        }

        /// <summary>
        /// Read-only view handed out through Achievements and the events; claiming and seen flags
        /// change only through the component's methods.
        /// </summary>
        public interface IAchievement
        {
            Achievement Data { get; }
            IEnumerable<ITask> Tasks { get; }
            ITask ActiveTask { get; }
            ITask ClaimableTask { get; }
            bool AllCompleted { get; }
            bool AllClaimed { get; }
            bool Activated { get; }
            bool Seen { get; }
        }

        public delegate void AchievementHandler(IAchievement achievement);
        public delegate void AchievementTaskHandler(ITask task);
        public delegate void AchievementsHandler();

        /// <summary>
        /// The getter exposes the live list; the setter merges saved records into it through
        /// _LoadAchievements instead of replacing it.
        /// </summary>
        [TemplateOverride(true), Browsable(false)]
        public List<AchievementInfo> __Achievements
        {
            get
            {
                return _achievements;
            }
            set
            {
                _LoadAchievements(value);
            }
        }

        /// <summary>
        /// One record per table row, groups ordered by their Index and rows kept in table order
        /// inside each group. It does nothing when records already exist, and the positional load
        /// in _LoadAchievements relies on this same order.
        /// </summary>
        private void _CreateAchievements()
        {
            if (_achievements.Count == 0)
            {
                var achievementGroups = Game.Data.Economy.Achievements.Table.GroupBy(a => a.Group).OrderBy(g => g.Key.Index);

                foreach (var achievementGroup in achievementGroups)
                {
                    foreach (Achievement achievement in achievementGroup)
                        _achievements.Add(new AchievementInfo(achievement, this));
                }
            }
        }
        private void _LoadAchievements(List<AchievementInfo> achievements)
        {
            // Saved records without dataId can only be matched by position. When their count
            // equals the table size they are bound to rows in the order _CreateAchievements uses;
            // otherwise the whole save is ignored.
            if (achievements.Any(a => a.dataId == null))
            {
                if (achievements.Count == Game.Data.Economy.Achievements.Table.Count)
                {
                    var achievementGroups = Game.Data.Economy.Achievements.Table.GroupBy(a => a.Group).OrderBy(g => g.Key.Index);

                    int index = 0;
                    foreach (var achievementGroup in achievementGroups)
                    {
                        foreach (Achievement data in achievementGroup)
                            achievements[index++].SetInfo(data, this);
                    }
                }
                else
                {
                    return;
                }
            }

            // ToDictionary throws if two saved records share a dataId.
            Dictionary<string, AchievementInfo> achievementsDict = achievements.ToDictionary(a => a.dataId, a => a);

            // Builds the live list first if it is still empty, so there is something to copy into.
            if (_achievements.Count == 0)
                _CreateAchievements();

            // The loop runs over live records: saved records whose dataId has no row are dropped,
            // and rows with no saved record keep their fresh state.
            for (int i = 0, sz = _achievements.Count; i < sz; ++i)
            {
                AchievementInfo oldAchievement = _achievements[i];
                if (achievementsDict.TryGetValue(oldAchievement.dataId, out AchievementInfo savedAchievement))
                    oldAchievement.LoadFrom(savedAchievement);
            }
        }

        private List<AchievementInfo> _achievements = new List<AchievementInfo>();
        /// <summary>
        /// Set by _InitAchievements and cleared in OnUnready; _UpdateAchievements stops
        /// rescheduling while it is false.
        /// </summary>
        private bool _achievInit = false;
        private AchievementsComponent _achievementsCmp;

        /* *** SPECIAL *** */
        public event AchievementsHandler OnAchievementsChanged;
        public event AchievementHandler OnAchievementChanged;
        public event AchievementTaskHandler OnAchievementTaskChanged;

        /// <summary>
        /// Origin for reward deposits and tracking: the GameObject of the scene's
        /// AchievementsComponent when one is found (cached after the first lookup), otherwise this
        /// component's own GameObject.
        /// </summary>
        private GameObject _AchievementsOrigin => (_achievementsCmp ?? (_achievementsCmp = World.Root.FindComponent<AchievementsComponent>()))?.GameObject ?? GameObject;
        public IEnumerable<IAchievement> Achievements => _achievements;


        /* *** PLAYER'S INFORMATION FUNCTIONS *** */

        private void _InitAchievements()
        {
            // Set before the first update pass, which checks it before scheduling the next one.
            _achievInit = true;

            _ActivateAchievements();
            _UpdateAchievements();
        }
        private void _UpdateAchievements()
        {
            // Only the main profile's component keeps polling. Each pass re-activates unlocked
            // groups, so a group unlocked during play starts within one interval of the 1.0 given
            // to ScheduleUpdate.
            if (_achievInit && this == World.GetMainProfileGameObject()?.GetComponent<PlayerProgressionComponent>())
            {
                _ActivateAchievements();
                ScheduleUpdate(1.0, _UpdateAchievements);
            }
        }
        private void _RefreshAchievements()
        {
            for (int i = 0, sz = _achievements.Count; i < sz; ++i)
                _achievements[i].Refresh();
        }

        private void _ActivateAchievements()
        {
            // Grouping lets the unlock check run once per group rather than once per achievement.
            var achievementGroups = _achievements.GroupBy(a => a.Data.Group);
            World world = World;

            foreach (var achievementGroup in achievementGroups)
                if (achievementGroup.Key.IsUnlocked(world))
                {
                    foreach (AchievementInfo achievementInfo in achievementGroup)
                        achievementInfo.Activate();
                }
        }
        private void _DeactivateAchievements()
        {
            _achievements.ForEach(a => a.Deactivate());
        }

        private void _RaiseAchievementsChanged()
        {
            OnAchievementsChanged?.Invoke();
        }
        private void _RaiseAchievementChanged(AchievementInfo achievement)
        {
            OnAchievementChanged?.Invoke(achievement);
        }
        private void _RaiseAchievementTaskChanged(ITask task)
        {
            OnAchievementTaskChanged?.Invoke(task);
        }

        /* *** REWARD COLLECTING *** */

        public RequestResponse CollectAchievementTaskRewards(IAchievement achievement)
        {
            // Fails without detail when the achievement is not one of this component's records.
            if (!(achievement is AchievementInfo achievementInfo)) return RespondError();

            if (!(achievementInfo.ClaimableTask is TaskInfo taskInfo)) return RespondError(new InternalGameError($"Can't find the next claimable task for achievement #{achievementInfo.Data?.Index}({achievementInfo})"));

            if (Inventory == null) return RespondError();

            // Claiming and the change events happen only in the callback on success, so a failed
            // deposit leaves the task claimable.
            InventoryComponent.OperationContext opContext = new InventoryComponent.OperationContext(taskInfo.Data.Rewards
                , InventoryComponent.OperationContext.EReason.Achievement, InventoryComponent.OperationContext.EInteraction.OnlyIfError
                , origin: _AchievementsOrigin
                , callback: (success) =>
                {
                    if (success)
                    {
                        taskInfo.Claim();
                        _RaiseAchievementTaskChanged(taskInfo);
                        _RaiseAchievementsChanged();
                    }
                });
            Inventory.Deposit(opContext);
            // Tracking is recorded right after the deposit call, outside the callback.
            _TRACK_AchievementReward(achievementInfo, taskInfo);

            return new RequestResponse();
        }

        public RequestResponse FlagAchievementAsSeen(AchievementGroup group)
        {
            if (group == null) return RespondError();
            // Locked groups are refused with an error.
            if (!group.IsUnlocked(World))
            {
                return RespondError(new InternalGameError("Cannot set achievement group " + group.Id + " as seen if it is not unlocked."));
            }
            IEnumerable<AchievementInfo> achievements = _achievements.Where(a => a.Data.Group == group);
            // Marks every achievement in the group, including when the call came through the
            // IAchievement overload.
            achievements.ForEach(a => a.seen = true);
            _RaiseAchievementsChanged();
            return new RequestResponse();
        }
        /// <summary>
        /// A null achievement, or a row without a group, reaches the group overload as null and
        /// gets an error.
        /// </summary>
        public RequestResponse FlagAchievementAsSeen(IAchievement achievement) => FlagAchievementAsSeen(achievement?.Data?.Group);

        private void _TRACK_AchievementReward(AchievementInfo achievementInfo, TaskInfo taskInfo)
        {
            GameEvent analyticsEvent = new GameEvent("transaction");
            analyticsEvent
                .AddPlayerProgress(Player)
                .AddTransaction("trade", "achievement", _AchievementsOrigin)
                .AddProduct("productsReceived", taskInfo.Data.RewardTable)
                .AddParam("productsSpent", new Product())
                .AddParam("achievementType", "achievementbuilding")
                .AddParam("achievementID", taskInfo.Data.RewardTableID)
                .AddParam("achievementName", taskInfo.Data.ToString())
                .Record();
        }

        /// <summary>
        /// Writes each record's summary, then its tasks' debug output, to the console.
        /// </summary>
        private void _DEBUG_PrintAchievementUpdate()
        {
            for (int i = 0, sz = _achievements.Count; i < sz; ++i)
            {
                AchievementInfo achievementInfo = _achievements[i];
                System.Console.WriteLine(string.Format("\t<Achievement #{0}> : {1}", i, achievementInfo));
                achievementInfo.DEBUG_PrintConsole();
            }
        }
    }
}
