/*
 * Runs a clan-wide task competition whose whole state lives in one shared clan field: a board of
 * generated tasks, the tasks members have taken, an archive of finished ones, and the participants
 * with their scores. Every change goes through _SaveOrRetry, which applies a mutation to the local
 * ClanInfo and saves the whole field; when a save fails it reloads the server copy and applies the
 * mutation again. _UpdateAsync drives the round cycle by scheduling itself at the round's start or
 * end and renewing the board when a round ends. The player's own taken task is mirrored into a
 * TaskInfo (__CurrentTask) that tracks progress. _HandleResult runs after each operation to link
 * participants to clan members, refill emptied board slots and raise InfoChanged.
 */
using EngineOnline.Engine;
using Game.Attributes;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Economy.Extensions;
using Game.Data.Extensions;
using Game.Data.Generic.Extensions;
using Game.Data.Progression;
using Game.Data.SemEvents;
using Game.Progression;
using Game.Social;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;


namespace Game.Components.Social
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ClanCompetitionComponent : GameComponent, ITaskOwner
    {
        /// <summary>
        /// Number of save attempts _SaveOrRetry makes, unless it is called with infinite set.
        /// </summary>
        private const int NUM_RETRIES = 3;
        /// <summary>
        /// Key of the clan field that holds the serialized ClanInfo; also the leaderboard id prefix
        /// when the score token yields none.
        /// </summary>
        private const string CLAN_FIELD_NAME = "competition";

        /// <summary>
        /// Returned as ITaskOwner.UniqueID for the player's TaskInfo.
        /// </summary>
        private const string PLAYER_TASK_UNIQUE_ID = "CompetitionPlayerTask";

        #region Static
        /// <summary>
        /// Shared by all instances for choosing difficulties, tasks and tokens, and for drawing
        /// task ratios.
        /// </summary>
        private static readonly System.Random Rng = new System.Random();

        public static readonly SafeLoader<ClanCompetitionComponent> SafeLoader = new SafeLoader<ClanCompetitionComponent>();

        #endregion

        /// <summary>
        /// Passed to ClanInfo.InitFromEvent whenever the info is replaced. That call overwrites the
        /// stored leaderboard id with the event's id, or with null when there is no event, and
        /// GetLeaderboard then builds an id itself.
        /// </summary>
        private CompetitionEvent _semEvent;

        [JsonObject(MemberSerialization.OptIn)]
        public class Participant
        {
            #region Enums
            /// <summary>
            /// Permission bits tested with a mask by CanDelete and CanKick, so one value can hold
            /// both.
            /// </summary>
            [Flags]
            public enum EPermission
            {
                NONE = 0,

                CanDeleteTask = 1 << 0,
                CanKickParticipant = 1 << 1,

                DEFAULT = CanDeleteTask,
            }
            /// <summary>
            /// Pending members join at the next Reset; Pending_Removal members are dropped at the
            /// next renewal.
            /// </summary>
            public enum EState
            {
                Pending,
                Participating,
                Pending_Removal
            }
            #endregion

            #region Service
            /// <summary>
            /// Not saved. _HandleResult fills it from the clan member list on each call, so Name
            /// stays null until then.
            /// </summary>
            internal PlayerInfo Player { get; set; }
            #endregion

            #region Save Data

            [JsonProperty]
            private string _credential;
            [JsonProperty]
            private EState _state;
            [JsonProperty]
            private EPermission _permission;
            [JsonProperty]
            private int _level;
            [JsonProperty]
            private int _score;
            [JsonProperty]
            private int _taskCount;

            #endregion

            internal EState State => _state;
            internal EPermission Permission => _permission;
            internal int Level => _level;

            public string Credential => _credential;
            public string Name => Player?.DisplayName;
            /// <summary>
            /// Also true for Pending_Removal, so a member marked for removal can still pick tasks
            /// until the round renews.
            /// </summary>
            public bool IsParticipating => _state != EState.Pending;
            public bool CanDelete => (Permission & EPermission.CanDeleteTask) == EPermission.CanDeleteTask;
            public bool CanKick => (Permission & EPermission.CanKickParticipant) == EPermission.CanKickParticipant;
            public int Score => _score;
            public int TaskCount => _taskCount;


            /// <summary>
            /// Also used by JSON deserialization; it grants only task deletion, which loaded data
            /// can replace.
            /// </summary>
            public Participant()
            {
                _permission = EPermission.CanDeleteTask;
            }
            /// <summary>
            /// Joining during the pause (isPaused) makes the member take part at once, because the
            /// next round has not started yet. Joining a live round leaves them Pending until Reset
            /// runs at the next renewal.
            /// </summary>
            internal Participant(string credential, bool isPaused, int level) : this()
            {
                _credential = credential;
                _state = (isPaused) ? EState.Participating : EState.Pending;
                RefreshInfo(level);
            }

            internal void RefreshInfo(int level)
            {
                _level = level;
            }

            /// <summary>
            /// Called through HandlePendingPartipants when a new round begins: it clears the
            /// round's score and task count and admits Pending members.
            /// </summary>
            internal void Reset()
            {
                _score = 0;
                _taskCount = 0;

                if (_state == EState.Pending)
                    _state = EState.Participating;
            }
            /// <summary>
            /// Only a Participating member is marked; the entry stays until HandlePendingPartipants
            /// drops it at renewal.
            /// </summary>
            internal void Remove()
            {
                if (_state == EState.Participating)
                    _state = EState.Pending_Removal;
            }
            /// <summary>
            /// Undoes Remove when the member asks to take part again before the renewal.
            /// </summary>
            internal void CancelRemoval()
            {
                if (_state == EState.Pending_Removal)
                    _state = EState.Participating;
            }

            /// <summary>
            /// Adds a completed task's points; ClanInfo.Score sums these across members.
            /// </summary>
            internal void IncScore(int score)
                => _score += score;

            /// <summary>
            /// Counts the tasks this member picked during the round; Reset clears it.
            /// </summary>
            internal void IncTask()
            => _taskCount += 1;

            public override string ToString()
                => string.Format("{0} : {1}", _credential, _state);

        }

        /// <summary>
        /// The whole shared state saved under CLAN_FIELD_NAME: the round end time, participants by
        /// credential, the three task lists, the league and the leaderboard id.
        /// </summary>
        private class ClanInfo : IDisposable
        {
            /// <summary>
            /// Starts at ServerTime.Epoch; _RenewTasks sets it to the end of the next round.
            /// </summary>
            [JsonProperty]
            public DateTime endTime = ServerTime.Epoch;
            [JsonProperty]
            public Dictionary<string, Participant> participants = new Dictionary<string, Participant>();
            [JsonProperty]
            public ClanTasks tasks = new ClanTasks();
            [JsonProperty]
            private string _leaderboardId;
            [JsonProperty]
            private string _leagueId;

            /// <summary>
            /// Cache filled lazily by _GetLeague from _leagueId.
            /// </summary>
            [JsonIgnore]
            private CompetitionLeague _league;

            [JsonIgnore]
            public CompetitionParameters Params => Competitions.Parameters;
            [JsonIgnore]
            public CompetitionLeague League => _GetLeague();
            /// <summary>
            /// Highest participant level, or the default when there are no participants. Task
            /// generation uses it to limit which tokens can be chosen.
            /// </summary>
            [JsonIgnore]
            public int Level => participants.Values.MaxOrDefault(p => p.Level);
            /// <summary>
            /// Clan score submitted to the leaderboard each time a member completes a task.
            /// </summary>
            [JsonIgnore]
            public int Score => participants.Values.Sum(p => p.Score);

            public ClanInfo()
            {
            }
            /// <summary>
            /// Cancels the scheduled update of every task and empties the lists; _SetInfo calls it
            /// on the info being replaced.
            /// </summary>
            public void Dispose()
            {
                ClearAllTasks();
            }

            internal void InitFromEvent(CompetitionEvent ev)
            {
                _SetLeaderboard(ev?.LeaderboardId);
            }

            #region Leaderboard
            private void _SetLeaderboard(string leaderboardId)
            {
                _leaderboardId = leaderboardId;
            }
            /// <summary>
            /// An id set from the event wins. Otherwise the id joins three parts with underscores:
            /// the score token's leaderboard id (or CLAN_FIELD_NAME), the round's end date as
            /// yyyy-MM-dd, and the league id. Each round and league therefore gets its own board.
            /// </summary>
            internal string GetLeaderboard(World w)
            {
                if (string.IsNullOrWhiteSpace(_leaderboardId))
                    return (Params.ScoreToken?.GetLeaderboardID(w) ?? CLAN_FIELD_NAME) + "_" + endTime.ToString("yyyy-MM-dd") + "_" + _leagueId;
                else
                    return _leaderboardId;
            }
            #endregion

            #region League Management
            /// <summary>
            /// Resolves the league from the saved id once, falling back to the first league when
            /// the id does not resolve. It writes the resolved id back so that id is saved.
            /// </summary>
            private CompetitionLeague _GetLeague()
            {
                if (_league == null)
                {
                    _league = _leagueId.ToCompetitionLeague() ?? Competitions.FirstLeague;
                    _leagueId = _league.Id;
                }
                return _league;
            }
            /// <summary>
            /// A null league is ignored, so Promote and Demote leave the league unchanged when
            /// there is no next or previous one.
            /// </summary>
            private void _SetLeague(CompetitionLeague league)
            {
                if (league != null)
                {
                    _league = league;
                    _leagueId = league.Id;
                }
            }

            internal void Promote()
                => _SetLeague(League.Next);
            internal void Demote()
                => _SetLeague(League.Previous);
            #endregion

            #region Participant Management
            /// <summary>
            /// Run at renewal: drops members marked for removal, then resets the rest, which also
            /// admits Pending members.
            /// </summary>
            internal void HandlePendingPartipants()
            {
                participants.RemoveIf(p => p.Value.State == Participant.EState.Pending_Removal);
                participants.Values.ForEach(p => p.Reset());
            }
            #endregion

            #region Task Management
            /// <summary>
            /// Disposing cancels each task's scheduled refill and marks it disposed before the
            /// lists are emptied.
            /// </summary>
            internal void ClearAllTasks()
            {
                tasks.board.ForEach(t => t.Dispose());
                tasks.actives.ForEach(t => t.Dispose());
                tasks.logs.ForEach(t => t.Dispose());

                tasks.board.Clear();
                tasks.actives.Clear();
                tasks.logs.Clear();
            }
            #endregion

            #region Save & Load
            internal Newtonsoft.Json.Linq.JObject Save()
                => Newtonsoft.Json.Linq.JObject.FromObject(this, GameJson.OPT_IN_SERIALIZER);
            /// <summary>
            /// Null JSON yields a fresh ClanInfo, and a null result is replaced as well, so this
            /// never returns null.
            /// </summary>
            internal static ClanInfo Load(Newtonsoft.Json.Linq.JObject json)
                => json?.ToObject<ClanInfo>() ?? new ClanInfo();
            #endregion


        }
        [JsonObject(MemberSerialization.OptIn)]
        private class ClanTasks
        {
            [JsonProperty("offered")]
            public List<ClanTask> board = new List<ClanTask>();
            [JsonProperty("selected")]
            public List<ClanTask> actives = new List<ClanTask>();
            [JsonProperty("archived")]
            public List<ClanTask> logs = new List<ClanTask>();

        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ClanTask
        {
            /// <summary>
            /// Board tasks keep their slot index. Copies in actives get ASSIGNED_INDEX, archived
            /// ones ARCHIVED_INDEX and disposed ones DISPOSED_INDEX.
            /// </summary>
            internal const int UNKNOWN_INDEX = -1;
            internal const int ASSIGNED_INDEX = -2;
            internal const int ARCHIVED_INDEX = -3;
            internal const int DISPOSED_INDEX = -4;

            /// <summary>
            /// Ready tasks can be picked, Taken marks an active copy, Empty marks a board slot
            /// waiting for its cooldown to end, and Archived marks a task in the logs.
            /// </summary>
            public enum EState
            {
                Ready,
                Taken,
                Empty,
                Archived
            }
            public enum EResetReason
            {
                UNKNOWN,
                Deleted,
                Cancelled,
                Completed
            }

            #region Save Data

            [JsonProperty]
            private int _index;
            [JsonProperty]
            private string _dataId;
            [JsonProperty]
            private EState _state;
            /// <summary>
            /// Value from Rng.NextDouble drawn in _GenerateTask; the same value drives duration,
            /// points and quantity.
            /// </summary>
            [JsonProperty]
            private double _ratio;
            /// <summary>
            /// For an Empty slot, the end of its refill cooldown; for a taken task, its deadline;
            /// for an archived task, the time it was archived.
            /// </summary>
            [JsonProperty]
            private DateTime _endTime;
            [JsonProperty]
            private string _owner;
            [JsonProperty]
            private EResetReason _resetReason;

            /// <summary>
            /// These _param fields describe the concrete task and are set by Generate. For random
            /// tasks they stay at their defaults until the task is picked.
            /// </summary>
            [JsonProperty]
            private Game.Data.Progression.Task.EType _paramType;
            /// <summary>
            /// Milliseconds, as returned by _CalcTaskTime.
            /// </summary>
            [JsonProperty]
            private int _paramTime;
            [JsonProperty]
            private string _paramId;
            [JsonProperty]
            private int _paramAmount;
            [JsonProperty]
            private int _paramScore;
            [JsonProperty]
            private int _paramLevel;
            #endregion

            #region Service
            private CompetitionTask _data;

            /// <summary>
            /// Id of the scheduled refill for an Empty slot. SetUpdateID cancels the previous one,
            /// so only one refill is pending per task.
            /// </summary>
            private uint _updateId = 0;
            #endregion

            public CompetitionParameters Params => Competitions.Parameters;

            public int Index => _index;
            public CompetitionTask Data => _GetData();
            public EState State => _state;
            public bool IsAvailable => _state == EState.Ready;
            /// <summary>
            /// Only an owned active copy counts as taken; a picked board slot becomes Empty rather
            /// than Taken.
            /// </summary>
            public bool IsTaken => _state == EState.Taken && _owner != null;
            public bool IsEmpty => _state == EState.Empty;
            /// <summary>
            /// Empty with a cooldown still running; HurryTask renews only such slots.
            /// </summary>
            public bool IsOnCooldown => _state == EState.Empty && _endTime.IsFutur();
            public DateTime EndTime => _endTime;
            public TimeSpan TimeLeft => _endTime.IsValid() ? (_endTime - ServerTime.Now).SmartTime() : TimeSpan.Zero;
            public string Owner => _owner;

            public bool WasDeleted => _resetReason == EResetReason.Deleted;
            public bool WasCancelled => _resetReason == EResetReason.Cancelled;
            public bool WasCompleted => _resetReason == EResetReason.Completed;

            public Game.Data.Progression.Task.EType TaskType => _paramType;
            public TimeSpan TaskTime => TimeSpan.FromMilliseconds(_paramTime);
            public Token TaskToken => TaskType == Game.Data.Progression.Task.EType.CollectToken ? _paramId.ToToken() : null;
            public string TaskImage => TaskToken?.BubbleImagePath ?? Data?.ImagePath;
            public string TaskName => TaskToken?.Name ?? Data?.Name;
            public int TaskScore => _paramScore;
            /// <summary>
            /// The level needed to pick the task is the higher of the token's unlock level and the
            /// task data's unlock level.
            /// </summary>
            public int TaskLevel => Math.Max(_paramLevel, Data?.UnlockLevel ?? 0);

            public ClanTask()
            {
                _index = UNKNOWN_INDEX;
                _endTime = ServerTime.Epoch;
                _resetReason = EResetReason.UNKNOWN;
            }
            internal ClanTask(int index) : this()
            {
                _index = index;
            }

            /// <summary>
            /// Makes a copy through a JSON round trip of the saved fields. Service fields such as
            /// _data and _updateId are not carried over, so the copy resolves its data from _dataId
            /// again and has no scheduled update.
            /// </summary>
            private ClanTask _Clone()
            {
                var json = Newtonsoft.Json.Linq.JObject.FromObject(this, GameJson.OPT_IN_SERIALIZER);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ClanTask>(json.ToCompactString());
            }

            internal void SetUpdateID(uint updateId)
            {
                Scheduler.CancelUpdate(ref _updateId);
                _updateId = updateId;
            }

            public string GetTaskDesc(ClanCompetitionComponent cmp)
                => Data?.DescriptionID.LocString(GetTaskGoal(cmp), TaskName);
            /// <summary>
            /// For a CollectToken task still on the board, the goal scales with the player's
            /// production buildings for that token: each QueueItems building counts one and each
            /// ParallelItems building counts its WorkQueueCapacity. With an amount of 5, one queue
            /// building and one parallel building of capacity 3 give 4 × 5 = 20; with no such
            /// building the goal is 5. Once the task is Taken or Archived, the amount fixed at pick
            /// time is returned.
            /// </summary>
            public int GetTaskGoal(ClanCompetitionComponent cmp)
            {
                if (State == EState.Taken || State == EState.Archived)
                    return _paramAmount;
                else if (_paramType != Game.Data.Progression.Task.EType.CollectToken)
                    return _paramAmount;

                var token = _paramId.ToToken();

                var mapCmp = Components.Map.MapComponent.SafeLoader.GetInst(cmp);
                var productions = mapCmp.GetBuildings(true)
                                        .OfType<Components.Gameplay.Buildings.Productions.Generic.ProductionComponent>()
                                        .Where(b => b.GetRelatedTokens().Contains(token));

                if (productions.Any())
                {
                    int count = 0;
                    count += productions.OfType<Components.Gameplay.Buildings.Productions.Generic.QueueItemsComponent>().Count();
                    count += productions.OfType<Components.Gameplay.Buildings.Productions.Generic.ParallelItemsComponent>().Sum(b => b.WorkQueueCapacity);
                    return count * _paramAmount;
                }
                else
                    return _paramAmount;
            }

            /// <summary>
            /// Lazily resolves the task data from _dataId and writes its id back, so an id that no
            /// longer resolves is cleared.
            /// </summary>
            private CompetitionTask _GetData()
            {
                if (_data == null)
                {
                    _data = _dataId?.ToCompetitionTask();
                    _dataId = _data?.Id;
                }
                return _data;
            }
            private void _SetData(CompetitionTask data)
            {
                _data = data;
                _dataId = data?.Id;
            }
            /// <summary>
            /// Builds the progression task that the player's TaskInfo tracks, with the score as a
            /// reward in the score token.
            /// </summary>
            internal Game.Data.Progression.Task ToTaskData()
            {
                return new Game.Data.Progression.Task(_paramType, _paramId, _paramAmount, new BaseTokenTable(Params.ScoreToken, _paramScore));
            }

            /// <summary>
            /// Duration in milliseconds, from lerping the difficulty range by the task's ratio and
            /// scaling by the cushion. It is then rounded up. TaskTime reads this value as milliseconds.
            /// </summary>
            private int _CalcTaskTime(CompetitionDifficulty diff)
            {
                TimeSpan time = _ratio.Lerp(diff.MinDuration, diff.MaxDuration);
                // For a lerped time of 2 h and a cushion of 1.2: 7,200,000 ms × 1.2 = 8,640,000
                // ms.
                double timeInMS = time.TotalMilliseconds * diff.DurationCushion;
                return (int)System.Math.Ceiling(timeInMS);
            }
            /// <summary>
            /// Picks at random an active token of the parsed type that the primary level token
            /// unlocks at or below the given level. Its production time must fit in the task time
            /// without the cushion. Returns null when no token qualifies.
            /// </summary>
            private string _SelectTokenByType(string type, int level, CompetitionDifficulty diff)
            {
                Token.EType tokenType = type.ParseEnum(Token.EType.UNKNOWN);
                TimeSpan allotedTime = _ratio.Lerp(diff.MinDuration, diff.MaxDuration);
                var available = Tokens.ActiveTokens.Where(t => t.Type == tokenType && t.Recipe.TimeToProduce.TimeSpan <= allotedTime && t.UnlockToken == Token.PrimaryLevelToken && t.UnlockLevel <= level).ToList();
                if (available.Count > 0)
                {
                    int index = Rng.Next(available.Count);
                    return available[index].Id;
                }
                else
                    return null;
            }
            /// <summary>
            /// Finds the count that makes collecting take about the task time. With 2 h (7200 s), a
            /// 600 s recipe and a QtyMultiplier of 0.5: ceil(0.5 × 7200 / 600) = 6. At least 1 is
            /// returned; an unknown token or a recipe longer than the task time gives 999.
            /// </summary>
            private int _CalcTokenAmount(CompetitionDifficulty diff)
            {
                Token tok = _paramId.ToToken();
                if (tok != null)
                {
                    TimeSpan taskTime = _ratio.Lerp(diff.MinDuration, diff.MaxDuration);
                    TimeSpan tokenTime = tok.Recipe.TimeToProduce.TimeSpan;

                    if (taskTime >= tokenTime)
                        return Math.Max(1, (int)System.Math.Ceiling(Data.QtyMultiplier * taskTime.TotalSeconds / tokenTime.TotalSeconds));
                }
                return 999;
            }
            private void _GenerateParams(int level, CompetitionLeague league, CompetitionDifficulty diff)
            {
                switch (Data.TaskType)
                {
                    case Game.Data.Progression.Task.EType.CollectToken: // Most generic type.
                        _paramTime = _CalcTaskTime(diff);
                        _paramId = Data.TaskParamID;
                        _paramAmount = _CalcTokenAmount(diff);
                        _paramLevel = _paramId.ToToken()?.UnlockLevel ?? 0;
                        break;

                    case Game.Data.Progression.Task.EType.CollectTokenByType: // We select a random token based on criterias.
                        // Once a concrete token is chosen, the task is stored as CollectToken, so
                        // later code treats it as a plain collect task.
                        _paramType = Game.Data.Progression.Task.EType.CollectToken;
                        _paramTime = _CalcTaskTime(diff);
                        _paramId = _SelectTokenByType(Data.TaskParamID, level, diff);
                        _paramAmount = _CalcTokenAmount(diff);
                        _paramLevel = _paramId.ToToken()?.UnlockLevel ?? 0;
                        break;

                    default:
                        _paramTime = _CalcTaskTime(diff);
                        _paramId = Data.TaskParamID;
                        // Other task types take their quantity from the difficulty's range, using
                        // the same ratio.
                        _paramAmount = _ratio.LerpI(diff.MinQty, diff.MaxQty);
                        break;
                }
            }

            #region Manager Used
            internal void Dispose()
            {
                _index = DISPOSED_INDEX;
                Scheduler.CancelUpdate(ref _updateId);
            }

            /// <summary>
            /// Resets the slot to a Ready task for new data. Generate fills the params afterwards,
            /// except for random tasks.
            /// </summary>
            internal void SetData(CompetitionTask data, double ratio)
            {
                _state = EState.Ready;
                _ratio = ratio;
                _resetReason = EResetReason.UNKNOWN;
                _SetData(data);
            }
            /// <summary>
            /// One ratio sets points, duration and amount, so they move together within their
            /// ranges.
            /// </summary>
            internal void Generate(int level, CompetitionLeague league)
            {
                CompetitionDifficulty diff = Data.GetDifficulty(league);
                _paramType = Data.TaskType;
                _paramScore = _ratio.LerpI(Data.MinPoints, Data.MaxPoints);
                _paramLevel = 0;
                _GenerateParams(level, league, diff);
            }

            /// <summary>
            /// Turns the board slot into an Empty slot whose cooldown ends at endTime, clearing the
            /// data and every param. _HandleResult then refills the slot at that time.
            /// </summary>
            internal void Delete(DateTime endTime)
            {
                Scheduler.CancelUpdate(ref _updateId);
                _SetData(null);
                _state = EState.Empty;
                _endTime = endTime;
                _owner = null;
                _resetReason = EResetReason.Deleted;
                _paramType = Game.Data.Progression.Task.EType.UNKNOWN;
                _paramTime = 0;
                _paramId = null;
                _paramAmount = 0;
                _paramScore = 0;
                _paramLevel = 0;
            }
            /// <summary>
            /// The clone must be taken before Delete wipes the params. The copy becomes the owner's
            /// active task, with a deadline of now plus TaskTime and a goal fixed from the current
            /// buildings. This slot becomes Empty with a cooldown ending now, so the next
            /// _HandleResult refills it at once.
            /// </summary>
            internal ClanTask Pick(string credential, ClanCompetitionComponent cmp)
            {
                ClanTask newCopy = _Clone();
                newCopy._index = ASSIGNED_INDEX;
                newCopy._state = EState.Taken;
                newCopy._endTime = ServerTime.Now + TaskTime;
                newCopy._owner = credential;
                newCopy._paramAmount = GetTaskGoal(cmp);

                Delete(ServerTime.Now);
                return newCopy;
            }
            /// <summary>
            /// Keeps the data and params so the log still shows the task; the reason feeds
            /// WasCancelled and WasCompleted.
            /// </summary>
            internal void Archive(EResetReason reason)
            {
                _index = ARCHIVED_INDEX;
                _state = EState.Archived;
                _endTime = ServerTime.Now;
                _resetReason = reason;
            }

          
            public override string ToString()
                => string.Format("{0} : {1} ({2})", _index, _dataId, _state);

            #endregion
        }

        /// <summary>
        /// Long-lived wrappers exposed through Tasks, TasksActive and TasksLogged. _UpdateHandles
        /// repoints them at the current tasks instead of replacing them.
        /// </summary>
        public class TaskHandle
        {
            public ClanTask Task { get; internal set; }

            internal TaskHandle() : this(null)
            { }
            internal TaskHandle(ClanTask task)
            {
                Task = task;
            }

            /// <summary>
            /// Converts a handle to the task it currently points at.
            /// </summary>
            public static implicit operator ClanTask(TaskHandle h) => h.Task;
            public override string ToString()
                => Task?.ToString() ?? base.ToString();
        }

        /// <summary>
        /// Round state reported by _GetState; UNKNOWN means there is no info or no valid end time.
        /// </summary>
        public enum EState
        {
            UNKNOWN,
            Paused,
            InProgress
        }

        #region Service Variables
        /// <summary>
        /// The clan field object that _SaveInfo saves as a whole; _LoadInfo replaces it with the
        /// one read from the server.
        /// </summary>
        private Game.Social.GameSocialComponent.ClanField<ClanInfo> _infoField = new Game.Social.GameSocialComponent.ClanField<ClanInfo>() { value = null };
        private List<TaskHandle> _boardHandles = new List<TaskHandle>();
        private List<TaskHandle> _activeHandles = new List<TaskHandle>();
        private List<TaskHandle> _loggedHandles = new List<TaskHandle>();

        private ClanInfo _Info => _infoField?.value;
        #endregion
        #region Read-Only Accessors
        /// <summary>
        /// The social component for this player's FedId.
        /// </summary>
        public Game.Social.GameSocialComponent Social => World.GetSocial().GetUserComponent<Game.Social.GameSocialComponent>(FedId);
        public CompetitionParameters Params => Competitions.Parameters;

        public GameObject BuildingObject => GameObject;
        public bool IsLive => _Info != null;
        public CompetitionLeague League => _Info.League;
        public string Leaderboard => _Info.GetLeaderboard(World);
        public bool IsPaused => _GetState() == EState.Paused;
        /// <summary>
        /// While paused, this is the start of the next round rather than its end.
        /// </summary>
        public DateTime EndTime => IsPaused ? _Info.endTime - Params.Duration : _Info.endTime;
        public IReadOnlyCollection<Participant> Participants => _Info.participants.Values;
        /// <summary>
        /// Our own entry, or null when we are not taking part.
        /// </summary>
        public Participant Us => Participants.FirstOrDefault(t => t.Credential == FedId);
        public IReadOnlyList<TaskHandle> Tasks => _boardHandles;
        public IReadOnlyList<TaskHandle> TasksActive => _activeHandles;
        public IReadOnlyList<TaskHandle> TasksLogged => _loggedHandles;
        public ClanTask OurTask => _Info.tasks.actives.FirstOrDefault(t => t.Owner == FedId);
        public ITask OurTaskInfo => __CurrentTask;
        /// <summary>
        /// OurNumDone counts every log of ours not marked deleted, so cancelled tasks count toward
        /// NumPlayerTasks as well.
        /// </summary>
        public IEnumerable<TaskHandle> OurLogs => TasksLogged.Where(t => t.Task.Owner == FedId);
        public int OurNumDone => OurLogs.Count(t => !t.Task.WasDeleted);

        #endregion

        #region Events
        public delegate void DefaultHandler();

        /// <summary>
        /// These events are static, so each handler hears every instance.
        /// </summary>
        public static event DefaultHandler InfoChanged;

        public delegate void TaskChangedDelegate(ITask t);

        public static event TaskChangedDelegate OurTaskProgressed;
        public static event TaskChangedDelegate OurTaskCompleted;
        public static event TaskChangedDelegate OurTaskClaimed;

        #endregion

        public ClanCompetitionComponent()
        {
            ReadinessReq = EReadinessReq.SceneLoaded | EReadinessReq.SynchronizationReady;
        }

        #region State Management
        /// <summary>
        /// A round lasts Params.Duration and ends at endTime. Before its start the competition is
        /// Paused. From the start on, even after endTime has passed, it is InProgress, which is why
        /// _UpdateAsync checks IsPast first.
        /// </summary>
        private EState _GetState()
        {
            if (_Info == null || !_Info.endTime.IsValid())
                return EState.UNKNOWN;

            DateTime start = _Info.endTime - Params.Duration;
            if (start.IsFutur())
                return EState.Paused;

            return EState.InProgress;
        }

        /// <summary>
        /// Grows the handle list to the task count and points each handle at the task with the same
        /// index. Surplus handles are kept with a null Task. A null task list nulls and removes
        /// every handle.
        /// </summary>
        private static void _UpdateHandles(List<TaskHandle> handles, List<ClanTask> tasks)
        {
            if (tasks != null)
            {
                while (handles.Count < tasks.Count)
                    handles.Add(new TaskHandle());
                for (int i = tasks.Count, cnt = handles.Count; i < cnt; ++i)
                    handles[i].Task = null;
                for (int i = 0, cnt = tasks.Count; i < cnt; ++i)
                    handles[i].Task = tasks[i];
            }
            else
            {
                handles.ForEach(h => h.Task = null);
                handles.Clear();
            }
        }
        private void _UpdateHandles()
        { 
            _UpdateHandles(_boardHandles, _Info?.tasks.board);
            _UpdateHandles(_activeHandles, _Info?.tasks.actives);
            _UpdateHandles(_loggedHandles, _Info?.tasks.logs);
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Disposes the previous info first, which cancels its tasks' scheduled updates, then
        /// installs the new info and repoints the handles.
        /// </summary>
        private void _SetInfo(ClanInfo info)
        {
            _Info?.Dispose();
            _infoField.value = info;
            _Info?.InitFromEvent(_semEvent);
            _UpdateHandles();
        }
        /// <summary>
        /// When jsInfo is null, createIfNull chooses between a fresh ClanInfo and no info at all.
        /// </summary>
        private void _SetInfo(Newtonsoft.Json.Linq.JObject jsInfo, bool createIfNull)
        {
            ClanInfo info = (jsInfo != null || createIfNull) ? ClanInfo.Load(jsInfo) : null;
            _SetInfo(info);
        }
        /// <summary>
        /// Copies our current level into our participant entry, which feeds ClanInfo.Level; the
        /// info is saved only when asked.
        /// </summary>
        private async Task _RefreshPlayerInfo(bool save = false)
        {
            Participant us = Us;
            var player = Player; ;
            if (us != null && player != null)
            {
                us.RefreshInfo(player.Level);

                if (save)
                    await _SaveInfo();
            }
        }

        private async Task _LoadSEMEvent()
        {
            var tleCmp = await GameTleComponent.SafeLoader.GetInstAsync(this, World.CancellationToken);
            var allEvents = tleCmp.GetEvents<EngineOnline.Engine.TimeLimitedEvent>().ToList();
            var events = tleCmp.AllCompetitionEvents.ToList();
        }
        private async Task _LoadInfo()
        {
            var field = await Social.GetClanFieldAsync<ClanInfo>(CLAN_FIELD_NAME) ?? new Game.Social.GameSocialComponent.ClanField<ClanInfo>();
            // The info held so far is the one _SetInfo disposes as the loaded one replaces it.
            var info = field.value;
            field.value = _Info;
            _infoField = field;
            _SetInfo(info);
        }
        /// <summary>
        /// A failed save reloads the server copy, so the caller retries against the latest state.
        /// </summary>
        private async Task<bool> _SaveInfo()
        {
            var result = await Social.SetClanFieldAsync(CLAN_FIELD_NAME, _infoField);
            if (!result)
            {
                await _LoadInfo();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs only for the player's own session on the listed level. Order matters: load the info
        /// and refresh our level first, then let _HandleResult wire up participants and empty
        /// slots, then start the round cycle with _Update. Only after that is the instance released
        /// to SafeLoader waiters. The clan listener is set even without a clan, so joining one
        /// later runs this again.
        /// </summary>
        private async Task _Init()
        {
            if (!VisitedPlayer && World.CurrentLevelPath == "Scenes/templates/actionphase_tycoon.level")
            {
                if (Social.PlayerClan != null)
                {
                    await _LoadSEMEvent();
                    await _LoadInfo();
                    await _RefreshPlayerInfo(true);

                    _HandleResult(OpResult.Success);
                    _Update();

                    SafeLoader.RaiseLoad(this);
                }
                _SetClansEvents();
            }
        }
        /// <summary>
        /// Releases the SafeLoader instance, stops the round cycle and drops the info, which
        /// disposes its tasks; the clan listener stays so a later clan can start things again.
        /// </summary>
        private void _UnInit()
        {
            SafeLoader.ClearInstance(this);
            Scheduler.CancelUpdate(_Update);

            _SetInfo(null);
            _SetClansEvents();
        }
        #endregion

        #region Task Management
        /// <summary>
        /// Needs __CurrentTask. Loads our active task's data into it and keeps it active only until
        /// the task's deadline, when _PauseTask deactivates it.
        /// </summary>
        private void _InitTask()
        {
            if (__CurrentTask != null)
            {
                ClanTask ourTask = OurTask;
                Game.Data.Progression.Task newData = ourTask.ToTaskData();
                __CurrentTask.SetInfo(this, newData, 0);

                if (ourTask.EndTime.IsFutur())
                {
                    __CurrentTask.Activate();
                    ScheduleUpdate(ourTask.EndTime, _PauseTask);
                }
            }
        }
        private void _PauseTask()
        {
            __CurrentTask?.Deactivate();
        }

        /// <summary>
        /// Stops tracking the player's task: cancels the pending pause, deactivates the tracker and
        /// drops it.
        /// </summary>
        private void _UnInitTask(bool clearTask = true)
        {
            Scheduler.CancelUpdate(_PauseTask);
            __CurrentTask?.Deactivate();
            __CurrentTask = null;
        }
        #endregion

        #region Clan Listeners
        /// <summary>
        /// Removing the handler before adding it keeps a single subscription however often this
        /// runs.
        /// </summary>
        private void _SetClansEvents()
        {
            Social.OnClansRefreshed -= _ClansRefresh;
            Social.OnClansRefreshed += _ClansRefresh;
        }
        private void _ClansRefresh()
            => _ClansRefreshAsync().FireAndForgetTask();
        /// <summary>
        /// Joining a clan starts the component and asks to take part automatically. Leaving one
        /// retries the removal without limit, then tears the component down.
        /// </summary>
        private async Task _ClansRefreshAsync()
        {
            if (_Info == null && Social.PlayerClan != null)
            {
                await _Init();
                await _RequestParticipation(true);
            }
            else if (_Info != null && Social.PlayerClan == null)
            {
                await _RequestRemoval(true);
                _UnInit();
            }
        }
        #endregion

        #region Clan Competition Management
        private void _Update()
            => _UpdateAsync().FireAndForgetTask();
        /// <summary>
        /// Every branch reschedules itself. With no valid end time, the board is created and the
        /// next run is at the round's end. After the end, the board is renewed and the next run is
        /// at the new round's start. While paused, the next run is at the start. During a round,
        /// the player's task is tracked and the next run is at the end.
        /// </summary>
        private async Task _UpdateAsync()
        {
            if (!_Info.endTime.IsValid())
            {
                await _HandleResult(_RequestRenewTasks());
                ScheduleUpdate(_Info.endTime, _Update);
            }
            else if (_Info.endTime.IsPast())
            {
                _UnInitTask(true);
                await _HandleResult(_RequestRenewTasks());
                ScheduleUpdate(_Info.endTime - Params.Duration, _Update);
            }
            else if (IsPaused)
            {
                _UnInitTask(true);
                ScheduleUpdate(_Info.endTime - Params.Duration, _Update);
            }
            else
            {
                DEBUG_FixCurrentTask();
                _InitTask();
                ScheduleUpdate(_Info.endTime, _Update);
            }
        }
        #endregion

        #region Server I/O
        /// <summary>
        /// Picks a difficulty for the league, then a task of that difficulty. Random tasks stay
        /// ungenerated; passing allowRandom as false excludes them.
        /// </summary>
        private ClanTask _GenerateTask(int index, bool allowRandom = true)
        {
            var task = new ClanTask(index);
            var diff = _Info.League.SelectDifficulty(Rng);
            var selectedTask = Competitions.TasksTable.Where(t => t.DifficultyID == diff.Id && (allowRandom || !t.IsRandom)).ToList().SelectAs<CompetitionTask>(Rng);
            task.SetData(selectedTask, Rng.NextDouble());
            if (!selectedTask.IsRandom)
                task.Generate(_Info.Level, _Info.League);
            return task;
        }
        /// <summary>
        /// After the first round, the end is set to midnight plus Duration plus PauseDuration, so
        /// the new round begins PauseDuration after midnight. With a 3-day Duration and a 1-day
        /// pause, the round runs from midnight + 1 day to midnight + 4 days. The first round
        /// instead ends Duration after midnight. The board is then refilled with the league's
        /// PoolSize tasks.
        /// </summary>
        private void _RenewTasks()
        {
            _Info.endTime = _Info.endTime.IsValid() ? ServerTime.Now.GetMidnight() + Params.Duration + Params.PauseDuration : ServerTime.Now.GetMidnight() + Params.Duration;

            _Info.HandlePendingPartipants();
            _Info.ClearAllTasks();
            for (int i = 0, cnt = _Info.League.PoolSize; i < cnt; ++i)
                _Info.tasks.board.Add(_GenerateTask(i));
        }
        /// <summary>
        /// Replaces the slot's task with a new one at the same index; returns null for an index
        /// outside the board.
        /// </summary>
        private ClanTask _RenewTask(int taskIndex, bool allowRandom = true)
        {
            if (_Info.tasks.board.TryGet(taskIndex, out var task))
            {
                task.Dispose();
                return _Info.tasks.board[taskIndex] = _GenerateTask(taskIndex, allowRandom);
            }
            else
                return null;
        }

        /// <summary>
        /// SkipCost computes a linear cost from the time left on the task's EndTime; without a task
        /// the cost is empty.
        /// </summary>
        private ITokenTable _GetSkipCostFor(ClanTask task)
        {
            if (task != null)
            {
                TimeSpan remainder = task.EndTime - ServerTime.Now;
                return Params.SkipCost.GetLinearCost(remainder, null, false);
            }
            else
                return BaseTokenTable.Empty;
        }

        /// <summary>
        /// Each overload resolves a board slot by index; the ClanTask and TaskHandle forms pass -1
        /// when given null.
        /// </summary>
        public ITokenTable GetSkipCostFor(int taskIndex)
        {
            _Info.tasks.board.TryGet(taskIndex, out var task);
            return _GetSkipCostFor(task);
        }
        public ITokenTable GetSkipCostFor(ClanTask t) => GetSkipCostFor(t?.Index ?? -1);
        public ITokenTable GetSkipCostFor(TaskHandle h) => GetSkipCostFor(h?.Task);


        private async Task<OpResult> _SaveOrRetry(Func<OpResult> f, Func<OpResult> fallback = null, bool infinite = false, bool refreshInfo = false)
        {
            return await _SaveOrRetry(() => Task.FromResult(f()), fallback, infinite, refreshInfo);
        }
        /// <summary>
        /// Runs the mutation f on the current info. A non-null result ends the call without saving;
        /// checks that fail or need no change use this. A null result saves the whole field:
        /// success returns Success, while failure reloads the server copy, waits 500 ms and runs f
        /// again on the new copy. After NUM_RETRIES failed saves, or int.MaxValue when infinite,
        /// the fallback or a generic error is returned.
        /// </summary>
        private async Task<OpResult> _SaveOrRetry(Func<Task<OpResult>> f, Func<OpResult> fallback = null, bool infinite = false, bool refreshInfo = false)
        {
            if (refreshInfo)
                await _RefreshPlayerInfo();

            for (int i = 0, sz = infinite ? int.MaxValue : NUM_RETRIES; i < sz; ++i)
            {
                var response = await f();
                if (response != null)
                    return response;
                else if (await _SaveInfo())
                    return OpResult.Success;
                else
                    await _LoadInfo();

                await Task.Delay(500);
            }
            return fallback?.Invoke() ?? new OpResult(new SimpleGameError("competition.ERROR_OPERATION_FAILED"));
        }

        /// <summary>
        /// Runs after every operation, whatever its result.
        /// </summary>
        private OpResult _HandleResult(OpResult result)
        {
            foreach (KeyValuePair<string, Participant> kv in _Info.participants)
                kv.Value.Player = Social.PlayerClan.Members.FirstOrDefault(m => m.FedId == kv.Key)?.Player.info;

            // Empty slots whose cooldown has ended are refilled; the others get a refill scheduled
            // at their EndTime.
            foreach (var task in _Info.tasks.board.Where(t => t.State == ClanTask.EState.Empty))
            {
                if (task.EndTime.IsPast())
                {
                    // The request renews the slot before it first yields, changing the board list
                    // while it is being enumerated. Breaking here ends the enumeration after that
                    // change; the remaining slots are handled by the _HandleResult that wraps this
                    // request.
                    _HandleResult(_RequestNewTask(task.Index)).FireAndForgetTask();
                    break;
                }
                else
                    task.SetUpdateID(ScheduleUpdate(task.EndTime, () => _HandleResult(_RequestNewTask(task.Index)).FireAndForgetTask()));
            }

            if (result.Error != null)
                RaiseGameError(result.Error);
            if (result)
                InfoChanged?.Invoke();
            return result;
        }
        private async Task<OpResult> _HandleResult(Task<OpResult> task)
        {
            var result = await task;
            _HandleResult(result);
            return result;
        }
        #endregion

        #region Explicit Request Methods
        /// <summary>
        /// isAuto swaps the localized low-level error for a plain GameError. A member marked for
        /// removal may rejoin, which cancels the removal.
        /// </summary>
        private async Task<OpResult> _RequestParticipation(bool isAuto = false)
        {
            Participant us = Us;
            if (us != null && us.State != Participant.EState.Pending_Removal)
                return new OpResult(new InternalGameError("Player is already participating."));

            var player = Player;
            if (player == null)
                return new OpResult(new GameError());

            if (player.Level < Params.MinLevel)
            {
                if (isAuto)
                    return new OpResult(new GameError());
                else
                    return new OpResult(new SimpleGameError("competition.ERROR_TOO_LOW_LEVEL"));
            }

            var result = await _SaveOrRetry(() =>
            {
                if (us == null)
                    _Info.participants.SafeAdd(FedId, new Participant(FedId, IsPaused, player.Level));
                else
                    us.CancelRemoval();
                return default(OpResult);
            });
            return result;
        }
        /// <summary>
        /// While paused, the entry is removed at once; during a round, it is only marked and then
        /// dropped at renewal. ensure retries without limit.
        /// </summary>
        private async Task<OpResult> _RequestRemoval(bool ensure = false)
        {
            Participant us = Us;
            if (us == null || us.State == Participant.EState.Pending_Removal)
                return new OpResult(new InternalGameError("Player is already removed."));

            var result = await _SaveOrRetry(() =>
            {
                if (IsPaused)  // If competition isn't even live right now, we can't offer to remove, or the intel will be wrong...
                    _Info.participants.Remove(FedId);
                else
                    us.Remove();
                return default(OpResult);
            }, infinite: ensure);
            return result;
        }
        /// <summary>
        /// Needs the kick permission and a credential other than our own. A participant that is not
        /// found is reported without saving.
        /// </summary>
        private async Task<OpResult> _RequestKick(string cred)
        {
            if (string.IsNullOrWhiteSpace(cred))
                return new OpResult(new InternalGameError("Invalid credential '" + cred + "'."));

            Participant us = Us;
            if (us == null || !us.CanKick)
                return new OpResult(new InternalGameError("Player not authorized."));

            if (us.Credential == cred)
                return new OpResult(new InternalGameError("Player cannot kick himself."));

            return await _SaveOrRetry(() =>
            {
                if (!_Info.participants.ContainsKey(cred))
                    return new OpResult(new SimpleGameError("competition.PLAYER_NOT_PARTICIPATING"));
                else
                {
                    _Info.participants.Remove(cred);
                    return null;
                }
            });
        }


        /// <summary>
        /// Each public action comes in a fire-and-forget form and an awaitable form, and both pass
        /// through _HandleResult.
        /// </summary>
        public void StartParticipating() => _HandleResult(_RequestParticipation()).FireAndForgetTask();
        public Task StartParticipatingAsync() => _HandleResult(_RequestParticipation());
        public void StopParticipating() => _HandleResult(_RequestRemoval()).FireAndForgetTask();
        public Task StopParticipatingAsync() => _HandleResult(_RequestRemoval());

        public void KickParticipant(string cred) => _HandleResult(_RequestKick(cred)).FireAndForgetTask();
        public Task KickParticipantAsync(string cred) => _HandleResult(_RequestKick(cred));
        public void KickParticipant(Participant p) => KickParticipant(p?.Credential);
        public Task KickParticipantAsync(Participant p) => KickParticipantAsync(p?.Credential);


        /// <summary>
        /// Clears the local board first. If a reload after a failed save brings a board that
        /// another client already filled, it is accepted without generating a new one.
        /// </summary>
        private async Task<OpResult> _RequestRenewTasks()
        {
            _Info.ClearAllTasks();
            var result = await _SaveOrRetry(() =>
            {
                if (_Info.tasks.board.Count > 0)
                    return OpResult.Success;
                else
                {
                    _RenewTasks();
                    return null;
                }
            });
            return result;
        }
        /// <summary>
        /// Only Empty slots are refilled, and the check runs again on each retry.
        /// </summary>
        private async Task<OpResult> _RequestNewTask(int taskIndex)
        {
            if (!_Info.tasks.board.TryGet(taskIndex, out var task))
                return new OpResult(new InternalGameError(string.Format("Invalid task index {0}.", taskIndex)));

            var result = await _SaveOrRetry(() =>
            {
                if (task.State != ClanTask.EState.Empty)
                    return new OpResult(new InternalGameError("Task is not empty."));
                else
                {
                    _RenewTask(taskIndex);
                    return null;
                }
            });
            return result;
        }
        /// <summary>
        /// Needs the delete permission; the slot then stays Empty for the league's
        /// PoolClearCooldown.
        /// </summary>
        private async Task<OpResult> _RequestDeleteTask(int taskIndex)
        {
            if (!_Info.tasks.board.TryGet(taskIndex, out var task))
                return new OpResult(new InternalGameError(string.Format("Invalid task index {0}.", taskIndex)));

            Participant us = Us;
            if (us == null || !us.CanDelete)
                return new OpResult(new InternalGameError("Player doesn't have the permission."));

            var result = await _SaveOrRetry(() =>
            {
                if (task.IsTaken)
                    return new OpResult(new SimpleGameError("competition.ERROR_TASK_ALREADY_TAKEN"));
                else if (task.State == ClanTask.EState.Empty)
                    return new OpResult(new SimpleGameError("competition.ERROR_TASK_ALREADY_DELETED"));
                else
                {
                    task.Delete(ServerTime.Now + _Info.League.PoolClearCooldown);
                    return null;
                }
            });
            return result;
        }
        /// <summary>
        /// The skip cost is withdrawn before the save; the slot is renewed only if it is still
        /// Empty and on cooldown.
        /// </summary>
        private async Task<OpResult> _RequestHurryTask(int taskIndex)
        {
            if (!_Info.tasks.board.TryGet(taskIndex, out var task))
                return new OpResult(new InternalGameError(string.Format("Invalid task index {0}.", taskIndex)));

            var inventoryCmp = Inventory;
            if (inventoryCmp == null)
                return new OpResult(new GameError());

            var opContext = new InventoryComponent.OperationContext(_GetSkipCostFor(task), InventoryComponent.OperationContext.EReason.ClanCompetition, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, false, null, false, null, true, "", BuildingObject, null, null, true, null, null, null, null, null);

            var opResult = await inventoryCmp.WithdrawAsync(opContext);
            if (!opResult.IsSuccess)
                return OpResult.Failure;

            var result = await _SaveOrRetry(() =>
            {
                if (task.State != ClanTask.EState.Empty)
                    return new OpResult(new InternalGameError("Task is not empty."));
                else if (!task.IsOnCooldown)
                    return new OpResult(new InternalGameError("No cooldowns to skip."));
                else
                {
                    _RenewTask(taskIndex);
                    return null;
                }
            });
            return result;
        }
        /// <summary>
        /// Checks done before saving: we take part (Pending_Removal counts), we are under the
        /// league's NumPlayerTasks, we hold no task, and our level is high enough. Inside the retry
        /// the task is fetched again by index, since a reload replaces the board objects. A random
        /// task is first replaced by a generated one so the picked copy has concrete params.
        /// </summary>
        private async Task<OpResult> _RequestPickTask(int taskIndex)
        {
            if (!_Info.tasks.board.TryGet(taskIndex, out var task))
                return new OpResult(new InternalGameError(string.Format("Invalid task index {0}.", taskIndex)));

            Participant us = Us;
            if (us == null || !us.IsParticipating)
                return new OpResult(new InternalGameError("Player is not participating."));

            if (OurNumDone >= League.NumPlayerTasks)
                return new OpResult(new InternalGameError("Player has reached the maximum number of tasks."));

            if (OurTask != null)
                return new OpResult(new InternalGameError("Player already has a task."));

            if (task.TaskLevel > (Player?.Level ?? 0))
                   return new OpResult(new InternalGameError(string.Format("Task is too high level ({0} vs {1}).", task.TaskLevel, Player.Level)));

            var result = await _SaveOrRetry(() =>
            {
                if (!_Info.tasks.board.TryGet(taskIndex, out task))
                    return new OpResult(new InternalGameError(string.Format("Invalid task index {0}.", taskIndex)));
                else if (task.IsTaken)
                    return new OpResult(new SimpleGameError("competition.ERROR_TASK_ALREADY_TAKEN"));
                else
                {
                    if (task.Data.IsRandom)
                        task = _RenewTask(taskIndex, false);

                    us.IncTask();
                    _Info.tasks.actives.Add(task.Pick(FedId, this));
                    return null;
                }
            });

            // After a successful save, the player's tracker is built from the new active copy and
            // started.
            if (result)
            {
                __CurrentTask = TaskInfo.Create(OurTask.ToTaskData());
                _InitTask();
            }
            return result;
        }
        /// <summary>
        /// The cancelled task moves to the logs and still counts toward OurNumDone.
        /// </summary>
        private async Task<OpResult> _RequestCancelMyTask()
        {
            ClanTask ourTask = OurTask;
            if (ourTask == null)
                return new OpResult(new InternalGameError("Player not on a task."));

            var result = await _SaveOrRetry(() =>
            {
                ourTask.Archive(ClanTask.EResetReason.Cancelled);
                _Info.tasks.actives.Remove(ourTask);
                _Info.tasks.logs.Add(ourTask);

                return default(OpResult);
            }, refreshInfo: true);

            if (result)
                _UnInitTask(true);

            return result;
        }
        /// <summary>
        /// Rewards are deposited, the clan score submitted and the tracker claimed only after the
        /// archive and the score change are saved.
        /// </summary>
        private async Task<OpResult> _RequestCompleteMyTask()
        {
            ClanTask ourTask = OurTask;
            ITask ourInfo = OurTaskInfo;
            if (ourTask == null || ourInfo == null)
                return new OpResult(new InternalGameError("Player not on a task."));

            if (!ourInfo.IsCompleted)
                return new OpResult(new InternalGameError("Player's task not completed."));

            var inventoryCmp = Inventory;
            var socialCmp = Social;
            if (inventoryCmp == null || socialCmp == null)
                return new OpResult(new GameError());

            var opContext = new InventoryComponent.OperationContext(ourInfo.Data.Rewards, InventoryComponent.OperationContext.EReason.ClanCompetition, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, false, null, false, null, false, "", BuildingObject, null, null, true, null, null, null, null, null);

            var result = await _SaveOrRetry(() =>
            {
                ourTask.Archive(ClanTask.EResetReason.Completed);
                _Info.tasks.actives.Remove(ourTask);
                _Info.tasks.logs.Add(ourTask);
                Us.IncScore(ourTask.TaskScore);
                return default(OpResult);
            }, refreshInfo: true);

            if (result)
            {
                inventoryCmp.Deposit(opContext);
                socialCmp.SubmitClanScore(Leaderboard, _Info.Score).FireAndForgetTask();
                __CurrentTask.Claim();
                _UnInitTask(true);
            }
            return result;
        }

        /// <summary>
        /// The ClanTask and TaskHandle forms act on the task's Index, passing -1 when given null.
        /// </summary>
        public void DeleteTask(int taskIndex) => _HandleResult(_RequestDeleteTask(taskIndex)).FireAndForgetTask();
        public Task DeleteTaskAsync(int taskIndex) => _HandleResult(_RequestDeleteTask(taskIndex));
        public void DeleteTask(ClanTask t) => DeleteTask(t?.Index ?? -1);
        public Task DeleteTaskAsync(ClanTask t) => DeleteTaskAsync(t?.Index ?? -1);
        public void DeleteTask(TaskHandle h) => DeleteTask(h?.Task);
        public Task DeleteTaskAsync(TaskHandle h) => DeleteTaskAsync(h?.Task);

        public void HurryTask(int taskIndex) => _HandleResult(_RequestHurryTask(taskIndex)).FireAndForgetTask();
        public Task HurryTaskAsync(int taskIndex) => _HandleResult(_RequestHurryTask(taskIndex));
        public void HurryTask(ClanTask t) => HurryTask(t?.Index ?? -1);
        public Task HurryTaskAsync(ClanTask t) => HurryTaskAsync(t?.Index ?? -1);
        public void HurryTask(TaskHandle h) => HurryTask(h?.Task);
        public Task HurryTaskAsync(TaskHandle h) => HurryTaskAsync(h?.Task);

        public void PickTask(int taskIndex) => _HandleResult(_RequestPickTask(taskIndex)).FireAndForgetTask();
        public Task PickTaskAsync(int taskIndex) => _HandleResult(_RequestPickTask(taskIndex));
        public void PickTask(ClanTask t) => PickTask(t?.Index ?? -1);
        public Task PickTaskAsync(ClanTask t) => PickTaskAsync(t?.Index ?? -1);
        public void PickTask(TaskHandle h) => PickTask(h?.Task);
        public Task PickTaskAsync(TaskHandle h) => PickTaskAsync(h?.Task);

        public void CancelMyTask() => _HandleResult(_RequestCancelMyTask()).FireAndForgetTask();
        public Task CancelMyTaskAsync() => _HandleResult(_RequestCancelMyTask());

        public void CompleteMyTask() => _HandleResult(_RequestCompleteMyTask()).FireAndForgetTask();
        public Task CompleteMyTaskAsync() => _HandleResult(_RequestCompleteMyTask());

        #endregion

        #region Unity Methods
        protected override void OnReady()
        {
            base.OnReady();
            _Init().FireAndForgetTask();
        }

        /// <summary>
        /// Cancels both schedules and the clan listener before dropping the info, which disposes
        /// its tasks.
        /// </summary>
        protected override void OnUnready()
        {
            SafeLoader.ClearInstance(this);
            Scheduler.CancelUpdate(_Update);
            Scheduler.CancelUpdate(_PauseTask);

            _UnInitTask(false);

            if (Social != null)
            {
                Social.OnClansRefreshed -= _ClansRefresh;
            }

            _SetInfo(null);

            _semEvent = null;

            base.OnUnready();
        }
        #endregion

        #region ITaskOwner Implementation
        GameComponent ITaskOwner.Context => this;
        /// <summary>
        /// Every instance reports the same id.
        /// </summary>
        string ITaskOwner.UniqueID => PLAYER_TASK_UNIQUE_ID;
        ITask ITaskOwner.GetPrevious(ITask task) => null;

        void ITaskOwner.RaiseTaskProgressed(ITask task)
        {
            OurTaskProgressed?.Invoke(task);
        }
        void ITaskOwner.RaiseTaskCompleted(ITask task)
        {
            OurTaskCompleted?.Invoke(task);
        }
        void ITaskOwner.RaiseTaskClaimed(ITask task)
        {
            OurTaskClaimed?.Invoke(task);
        }
        #endregion

        /// <summary>
        /// Rebuilds the tracker when we hold an active task but have no tracker, as after
        /// _UnInitTask ran while the task stayed in actives; _UpdateAsync calls it before
        /// _InitTask.
        /// </summary>
        private void DEBUG_FixCurrentTask()
        {
            if (OurTask == null || OurTaskInfo != null)
                return;
            else
                __CurrentTask = TaskInfo.Create(OurTask.ToTaskData());
        }

        [TemplateOverride(true), Browsable(false)]
        public TaskInfo __CurrentTask { get; set; }
    }
}
