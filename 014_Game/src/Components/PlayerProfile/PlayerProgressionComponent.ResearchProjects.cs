using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Attributes;
using Game.Data.Economy;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;
using Game.Data.Progression;
using Game.Online;
using Game.Progression;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components.PlayerProfile
{
    public partial class PlayerProgressionComponent
    {
        #region Research projects

        /// <summary>
        /// Never stored: GetResearchProjectState derives one of these values from the progress
        /// record, the table data and the server time.
        /// </summary>
        public enum EResearchProjectState
        {
            Locked,
            ReadyToStartResearch,
            InResearch,
            ReadyToClaim,
            Claimed,
        }

        /// <summary>
        /// What the player did with one research project: when its research started and whether
        /// it was claimed. Kept with the profile.
        /// </summary>
        [Serializable]
        public class ResearchProjectProgress
        {
            public string id;
            public DateTime startTime;
            public bool claimed;

            [SerializeIgnore] public string Id => id;
            /// <summary>
            /// A record can exist without its research having begun; only a startTime other than
            /// the default DateTime counts as started.
            /// </summary>
            [SerializeIgnore] public bool Started => startTime != default(DateTime);
            [SerializeIgnore] public bool Claimed => claimed;

            public override string ToString() => $"{id} started={Started} claimed={claimed}";
        }

        /// <summary>
        /// A research project with the state it has for the player at the time of the report.
        /// </summary>
        public class ResearchProjectReport
        {
            internal ResearchProjectReport(ResearchProject project, EResearchProjectState state)
            {
                ResearchProject = project;
                State = state;
            }

            public string Id => ResearchProject.Id;
            public ResearchProject ResearchProject { get; }
            public EResearchProjectState State { get; }
            public bool ReadyToBeClaimed() => State == EResearchProjectState.ReadyToClaim;

            public override string ToString() => $"{Id} {State}";
        }

        public delegate void ResearchProjectHandler(ResearchProjectProgress project);
        public delegate void ResearchProjectsHandler();

        public event ResearchProjectHandler OnResearchProjectChanged;
        public event ResearchProjectsHandler OnResearchProjectsChanged;

        private List<ResearchProjectProgress> _researchProjects = new List<ResearchProjectProgress>();

        [TemplateOverride(true), Browsable(false)]
        public List<ResearchProjectProgress> __ResearchProjects
        {
            get => _researchProjects;
            // The serialized list loses null entries and entries with an empty id, and a null list
            // becomes an empty one, so _researchProjects is never null.
            set => _researchProjects = value?.Where(p => !string.IsNullOrEmpty(p?.id)).ToList() ?? new List<ResearchProjectProgress>();
        }

        /// <summary>
        /// Linear search that returns the first match, so when an id appears twice the later record
        /// is never read.
        /// </summary>
        public ResearchProjectProgress TryGetResearchProjectProgress(string id) => _researchProjects.FirstOrDefault(p => p.id == id);

        /// <summary>
        /// A project is new while it is open to the player and nothing was done with it yet.
        /// </summary>
        public bool IsNewResearchProject(string id)
        {
            var project = Projects.ResearchTable.GetByKey(id)?.Data;
            // Needs a table entry, no progress record at all and open unlock conditions; once any
            // record exists, even an unstarted one, the project is no longer new.
            return project != null && TryGetResearchProjectProgress(id) == null && _IsResearchProjectUnlocked(project);
        }

        /// <summary>
        /// The progress of the project whose todo this is; null when no project uses the todo or
        /// nothing was done with that project yet.
        /// </summary>
        public ResearchProjectProgress FindResearchProjectWithTodo(string todoId)
        {
            var project = Projects.ResearchTable.FirstOrDefault(p => p != null && p.TodoID == todoId);
            return project == null ? null : TryGetResearchProjectProgress(project.Id);
        }

        public EResearchProjectState GetResearchProjectState(ResearchProject project)
        {
            var progress = TryGetResearchProjectProgress(project.Id);
            // Claimed is checked before the lock, so a claimed project stays Claimed even if its
            // unlock conditions stop holding.
            if (progress?.Claimed ?? false)
                return EResearchProjectState.Claimed;
            if (!_IsResearchProjectUnlocked(project))
                return EResearchProjectState.Locked;
            // Covers both a missing record and a record whose startTime is still the default
            // value.
            if (progress == null || !progress.Started)
                return EResearchProjectState.ReadyToStartResearch;
            // Example: started at 10:00:00 with TimeToComplete 3600 gives InResearch until
            // 10:59:59 and ReadyToClaim from 11:00:00 server time, since the comparison is
            // inclusive.
            return progress.startTime.AddSeconds(project.TimeToComplete) <= ServerTime.Now
                ? EResearchProjectState.ReadyToClaim
                : EResearchProjectState.InResearch;
        }

        /// <summary>
        /// The projects of the type, in their table order; locked ones only when asked for.
        /// </summary>
        public static List<ResearchProjectReport> GetResearchProjectReportsWithType(PlayerProgressionComponent progression, ResearchProject.EType type, bool includeLocked)
        {
            var reports = new List<ResearchProjectReport>();
            if (progression == null)
                return reports;

            // Null table rows are skipped; OrderBy is stable, so projects with equal Order keep
            // their table order.
            foreach (var project in Projects.ResearchTable.Where(p => p != null && p.Type == type).OrderBy(p => p.Order))
            {
                var state = progression.GetResearchProjectState(project);
                if (includeLocked || state != EResearchProjectState.Locked)
                    reports.Add(new ResearchProjectReport(project, state));
            }
            return reports;
        }

        /// <summary>
        /// Open when the unlock token and level are reached, the project it follows is claimed and
        /// its todo, if it has one, is completed.
        /// </summary>
        private bool _IsResearchProjectUnlocked(ResearchProject project)
        {
            // First gate: the project's lock state, read against the player's inventory and this
            // component.
            if (!project.LockState(Inventory, this).IsUnlocked())
                return false;
            // A prerequisite with no progress record counts as unclaimed and keeps the project
            // locked.
            if (!string.IsNullOrEmpty(project.UnlockProjectID) && !(TryGetResearchProjectProgress(project.UnlockProjectID)?.Claimed ?? false))
                return false;
            if (!string.IsNullOrEmpty(project.TodoID) && (TryGetTodoInfo(project.TodoID)?.State ?? ETodoState.Completed) != ETodoState.Completed)
                return false;
            return true;
        }

        private void _RaiseResearchProjectChanged(ResearchProjectProgress project)
        {
            OnResearchProjectChanged?.Invoke(project);
            // The per-project event runs first, then the list-wide event.
            OnResearchProjectsChanged?.Invoke();
        }

        #endregion

        #region Todos

        public enum ETodoState
        {
            Locked,
            New,
            NotStarted,
            Started,
            ProgressUpdated,
            Completed,
        }

        public interface ITodo
        {
            Todo Data { get; }
            ETodoState State { get; }
            /// <summary>
            /// The tasks of the todo; null while it is locked.
            /// </summary>
            TodoInfo Progress { get; }
        }

        /// <summary>
        /// The tasks of one todo and their progress. Its tasks track progress once it is unlocked.
        /// </summary>
        [Serializable]
        public class TodoInfo : BaseTaskOwner, ITodo, ITaskOwner, IDisposable
        {
            public string dataId;
            public List<TaskInfo> tasks = new List<TaskInfo>();
            public bool seen;
            public bool claimed;

            private Todo _data;
            private PlayerProgressionComponent _owner;

            /// <summary>
            /// The table row is looked up by dataId once and cached; a failed lookup is not cached
            /// and is retried on the next access.
            /// </summary>
            [SerializeIgnore] public Todo Data => _data ?? (_data = Todos.Table.GetByKey(dataId)?.Data);
            [SerializeIgnore] public IEnumerable<ITask> Tasks => tasks;
            [SerializeIgnore] public bool AllCompleted => tasks.All(t => t.IsCompleted);
            [SerializeIgnore] public GameComponent Context => _owner;
            [SerializeIgnore] public string UniqueID => $"todo_{dataId}";
            [SerializeIgnore] public TodoInfo Progress => State == ETodoState.Locked ? null : this;

            [SerializeIgnore]
            public ETodoState State
            {
                get
                {
                    if (_owner == null || Data == null || !Data.LockState(_owner.Inventory, _owner).IsUnlocked())
                        return ETodoState.Locked;
                    if (AllCompleted)
                        return ETodoState.Completed;
                    if (!seen)
                        return ETodoState.New;
                    if (tasks.Any(t => t.IsCompleted))
                        return ETodoState.ProgressUpdated;
                    // Started means some task is activated but none is completed yet.
                    return tasks.Any(t => t.Activated) ? ETodoState.Started : ETodoState.NotStarted;
                }
            }

            public TodoInfo() { }

            internal void SetInfo(Todo data, PlayerProgressionComponent owner)
            {
                _data = data;
                _owner = owner;
                dataId = data.Id;

                var taskList = data.TaskList.ToList();
                // Tasks are compared by index with the table's task list; saved tasks, and their
                // progress, are kept only when the count and every type match.
                if (tasks.Count != taskList.Count || tasks.Where((t, i) => t.type != taskList[i].Type).Any())
                {
                    tasks.ForEach(t => t.Dispose());
                    // Old tasks are disposed before they are replaced; entries TaskInfo.Create
                    // turns down (null) are dropped.
                    tasks = taskList.Select(TaskInfo.Create).Where(t => t != null).ToList();
                }
                for (int i = 0; i < tasks.Count; ++i)
                    tasks[i].SetInfo(this, taskList[i], i);
            }

            /// <summary>
            /// Tasks run one after the other: only the first one not completed tracks progress.
            /// </summary>
            internal void Activate()
            {
                // Only the first task not yet completed is activated, so tasks make progress in
                // list order.
                if (State != ETodoState.Locked)
                    tasks.FirstOrDefault(t => !t.IsCompleted)?.Activate();
            }

            public void Dispose()
            {
                tasks.ForEach(t => t.Dispose());
                tasks.Clear();
            }

            public void RaiseTaskProgressed(ITask task) => _owner?._RaiseTodoChanged(this);

            public void RaiseTaskCompleted(ITask task)
            {
                // Every task is deactivated before Activate picks the next unfinished one; from
                // this path at most one task stays active.
                tasks.ForEach(t => t.Deactivate());
                Activate();
                _owner?._RaiseTodoChanged(this);
            }

            public void RaiseTaskClaimed(ITask task) => _owner?._RaiseTodoChanged(this);

            protected override IList<TaskInfo> GetTasks() => tasks;

            public override string ToString() => $"{dataId} {State} {tasks.Count(t => t.IsCompleted)}/{tasks.Count}";
        }

        public delegate void TodoHandler(ITodo todo);

        public event TodoHandler OnTodoChanged;

        private List<TodoInfo> _todos = new List<TodoInfo>();

        [TemplateOverride(true), Browsable(false)]
        public List<TodoInfo> __Todos
        {
            get => _todos;
            // Same filter as __ResearchProjects: nulls and empty dataIds are dropped and a null
            // list becomes empty.
            set => _todos = value?.Where(t => !string.IsNullOrEmpty(t?.dataId)).ToList() ?? new List<TodoInfo>();
        }

        /// <summary>
        /// The todo of the table with this id, bound to the player (made on first request); null
        /// for an id the table doesn't hold.
        /// </summary>
        public ITodo TryGetTodoInfo(string todoId)
        {
            // A null or empty id returns null without a table lookup.
            var data = string.IsNullOrEmpty(todoId) ? null : Todos.Table.GetByKey(todoId)?.Data;
            if (data == null)
                return null;

            var todo = _todos.FirstOrDefault(t => t.dataId == todoId);
            if (todo == null)
            {
                todo = new TodoInfo();
                _todos.Add(todo);
            }
            todo.SetInfo(data, this);
            todo.Activate();
            return todo;
        }

        public event Action OnTodosChanged;

        /// <summary>
        /// Every todo of the table, bound to the player, in table order.
        /// </summary>
        public IEnumerable<ITodo> TodoList => Todos.Table.GetKeys().Select(TryGetTodoInfo).Where(t => t != null);

        public void ClearNew(ITodo todo)
        {
            if (todo is TodoInfo info && !info.seen)
            {
                info.seen = true;
                _RaiseTodoChanged(info);
            }
        }

        /// <summary>
        /// Deposits the rewards of a completed task of the todo; the task is claimed once the deposit succeeds.
        /// </summary>
        public RequestResponse CollectTodoTaskRewards(ITodo todo, int taskIndex)
        {
            // Rejects foreign ITodo implementations and any index outside the task list.
            if (!(todo is TodoInfo info) || taskIndex < 0 || taskIndex >= info.tasks.Count) return RespondError();
            var taskInfo = info.tasks[taskIndex];
            // The task must be completed and not yet claimed, and an inventory must exist.
            if (!taskInfo.IsCompleted || taskInfo.IsClaimed || Inventory == null) return RespondError();
            // The returned response only says the deposit was requested; the task is claimed in
            // the callback when success is true, so a failed deposit leaves it claimable.
            Inventory.Deposit(new InventoryComponent.OperationContext(taskInfo.Data.Rewards
                , InventoryComponent.OperationContext.EReason.Achievement, InventoryComponent.OperationContext.EInteraction.OnlyIfError
                , origin: GameObject
                , callback: (success) => { if (success) taskInfo.Claim(); }));
            return new RequestResponse();
        }

        /// <summary>
        /// Deposits the reward table of a completed todo, once.
        /// </summary>
        public RequestResponse CollectTodoRewards(ITodo todo)
        {
            // Requires the Completed state and an unset claimed flag; the callback sets the flag,
            // which blocks later calls.
            if (!(todo is TodoInfo info) || info.State != ETodoState.Completed || info.claimed || Inventory == null) return RespondError();
            Inventory.Deposit(new InventoryComponent.OperationContext(info.Data.RewardTable
                , InventoryComponent.OperationContext.EReason.Achievement, InventoryComponent.OperationContext.EInteraction.OnlyIfError
                , origin: GameObject
                , callback: (success) =>
                {
                    if (success)
                    {
                        info.claimed = true;
                        _RaiseTodoChanged(info);
                    }
                }));
            return new RequestResponse();
        }

        private void _RaiseTodoChanged(TodoInfo todo)
        {
            OnTodoChanged?.Invoke(todo);
            OnTodosChanged?.Invoke();
            var project = FindResearchProjectWithTodo(todo.dataId);
            if (project != null)
                _RaiseResearchProjectChanged(project);
            else
                OnResearchProjectsChanged?.Invoke();
        }

        #endregion
    }
}
