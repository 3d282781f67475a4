/*
 * Defines a dirt-track competition task whose goal, duration and points are rolled from a seeded
 * Random, and which counts progress toward a goal within a timed window. Generate picks a
 * difficulty and a task row, then builds a token or order subclass. The base constructor fills
 * League, Difficulty, Data, Ratio, Duration, Points and AvailableTime, and subclasses then set
 * GoalQuantity. Start fixes EndTime; subclasses hook game events in Start or Resume, unhook them
 * in Stop, and report progress through IncreaseQuantity. Every settable property raises
 * PropertyChanged only when its value actually changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Economy.Extensions;
using Game.Data.Generic.Extensions;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Templates;

namespace Game.Components.Social
{
    [FastAccess]
    [DebuggerDisplay("Task : ID={UniqueID}")]
    public abstract class DirtTrackBaseTask : INotifyPropertyChanged
    {
        /// <summary>
        /// Marks "no time set": EndTime keeps it until Start runs, so IsStarted compares against
        /// it. DateTime equality compares ticks only, so the Utc kind does not affect those checks.
        /// </summary>
        public static readonly DateTime NO_END_TIME = new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// oldQuantity is the count before the increase, so handlers can compute the step as
        /// task.CurrentQuantity minus oldQuantity.
        /// </summary>
        public delegate void OnProgressHandler(DirtTrackBaseTask task, int oldQuantity);
        public event OnProgressHandler OnProgress;

        public event EventHandler TaskCompleted;

        #region Properies

        [TemplateIgnore]
        public GameComponent Owner { get; set; }

        string _uniqueID;
        public string UniqueID
        {
            get => _uniqueID;
            set
            {
                if (_uniqueID != value)
                {
                    _uniqueID = value;
                    OnPropertyChanged("UniqueID");
                }
            }
        }

        protected CompetitionLeague League { get; }
        public string LeagueID => League.Id;

        string _dataId;
        /// <summary>
        /// Setting the id also re-resolves Data through ToCompetitionTask, so Name, Desc, ImagePath
        /// and UnlockLevel follow the new id.
        /// </summary>
        public string DataId
        {
            get => _dataId;
            set
            {
                if (_dataId != value)
                {
                    _dataId = value;
                    Data = _dataId.ToCompetitionTask();
                    OnPropertyChanged("DataId");
                }
            }
        }

        protected CompetitionDifficulty Difficulty { get; }

        [TemplateIgnore]
        protected CompetitionTask Data { get; set; }
        protected double Ratio { get; }

        int _duration;
        public int Duration
        {
            get => _duration;
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    OnPropertyChanged("Duration");
                }
            }
        }

        int _points;
        public int Points
        {
            get => _points;
            set
            {
                if (_points != value)
                {
                    _points = value;
                    OnPropertyChanged("Points");
                }
            }
        }

        DateTime _availableTime = NO_END_TIME;
        public DateTime AvailableTime
        {
            get => _availableTime;
            set
            {
                if (_availableTime != value)
                {
                    _availableTime = value;
                    OnPropertyChanged("AvailableTime");
                }
            }
        }

        /// <summary>
        /// Starts at int.MaxValue, so a task whose subclass never sets a goal cannot count as a
        /// success.
        /// </summary>
        int _goalQuantity = int.MaxValue;
        public int GoalQuantity
        {
            get => _goalQuantity;
            set
            {
                if (_goalQuantity != value)
                {
                    _goalQuantity = value;
                    OnPropertyChanged("GoalQuantity");
                }
            }
        }

        DateTime _endTime = NO_END_TIME;
        public DateTime EndTime
        {
            get => _endTime;
            set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    OnPropertyChanged("EndTime");
                }
            }
        }

        int _currentQuantity = 0;
        public int CurrentQuantity
        {
            get => _currentQuantity;
            set
            {
                if (_currentQuantity != value)
                {
                    _currentQuantity = value;
                    OnPropertyChanged("CurrentQuantity");
                }
            }
        }
        #endregion

        #region Procedural Part

        public virtual string Name => Data.Name;

        public virtual string Desc => Data.Desc;

        public virtual string ImagePath => Data.ImagePath;

        public virtual int UnlockLevel => Data.UnlockLevel;

        public bool IsAvailable => AvailableTime <= ServerTime.Now;

        public bool IsStarted => EndTime != NO_END_TIME;

        public bool IsSuccess => CurrentQuantity >= GoalQuantity;

        /// <summary>
        /// A task that has not started never fails, however much time has passed.
        /// </summary>
        public bool IsFailure => IsStarted && !IsSuccess && EndTime < ServerTime.Now;

        #endregion


        /// <summary>
        /// League, Difficulty and Ratio are get-only and are set only by the other constructor, so
        /// here they keep their defaults; Data comes only from the DataId setter.
        /// </summary>
        public DirtTrackBaseTask() { }

        public DirtTrackBaseTask(GameComponent owner, CompetitionLeague league,
                                CompetitionDifficulty difficulty, CompetitionTask data,
                                Random rng, bool available)
        {
            Owner = owner;
            UniqueID = Guid.NewGuid().ToString();

            League = league;
            Difficulty = difficulty;
            Data = data;
            // Writes the field directly, because the DataId setter would look Data up again and
            // raise PropertyChanged during construction.
            _dataId = Data.Id;

            // One NextDouble draw in [0, 1) feeds both the duration and the points, so both are
            // tied to the same roll.
            Ratio = rng.NextDouble();
            Duration = difficulty.CalcDuration(Ratio);
            // This static switch replaces the rolled duration with 30 seconds for every task built
            // while it is on.
            if (DirtTrackComponent.ShortTaskDuration)
            {
                Duration = 30;
            }
            Points = Ratio.LerpI(Data.MinPoints, data.MaxPoints);

            if (available)
            {
                AvailableTime = ServerTime.Now;
            }
            else
            {
                // Availability is delayed by the owner's TASK_DELAY_INTERVAL in seconds; an owner
                // that is not a DirtTrackComponent gets no delay.
                AvailableTime = ServerTime.Now.AddSeconds((Owner as DirtTrackComponent)?.TASK_DELAY_INTERVAL ?? 0);
            }
        }


        /// <summary>
        /// Clamps progress to the goal and fires OnProgress and then TaskCompleted. For example,
        /// with a goal of 5 and a count of 4, an increment of 3 stores 5, reports old quantity 4,
        /// and completes the task. After that, IsSuccess makes every later call a no-op, so
        /// TaskCompleted fires once.
        /// </summary>
        protected void IncreaseQuantity(int increment)
        {
            if (IsFailure || IsSuccess)
            {
                // ignore tokens that complete after the time expired
            }
            else
            {
                // A zero or negative increment changes nothing and raises no OnProgress.
                if (increment > 0 && CurrentQuantity < GoalQuantity)
                {
                    var oldQuantity = CurrentQuantity;
                    CurrentQuantity = Math.Min(GoalQuantity, CurrentQuantity + increment);
                    OnProgress?.Invoke(this, oldQuantity);
                }

                if (CurrentQuantity == GoalQuantity)
                {
                    // default for EventArgs is null, so handlers receive no arguments object.
                    TaskCompleted?.Invoke(this, default);
                }
            }
        }

        public virtual void Start()
        {
            // Duration is read as seconds. Calling Start again moves the deadline forward from the
            // current time.
            EndTime = ServerTime.Now.AddSeconds(Duration);
        }

        /// <summary>
        /// Resume and Stop do nothing here; subclasses override them to attach and detach their
        /// event listeners.
        /// </summary>
        public virtual void Resume() { }

        public virtual void Stop() { }


        public static DirtTrackBaseTask Generate(GameComponent owner, int seed,
                                CompetitionLeague league, bool available, bool allowRandom = true)
        {
            // A fixed seed gives the same difficulty, row, Ratio and rolls for the same tables, so
            // a task can be rebuilt from its seed.
            var rnd = new Random(seed);
            var difficulty = league.SelectDifficulty(rnd);
            // Rows of type Random are filtered out only when allowRandom is false.
            var data = Competition.TasksTable.Where(t => t.DifficultyID == difficulty.Id &&
                                                        (allowRandom || t.Type != ECompetitionTaskType.Random))
                                                .SelectAs(rnd);
            // Returns null when no row matches. It also returns null for a selected type with no
            // case below, such as a Random row.
            if (data != default)
            {
                switch (data.Type)
                {
                    case ECompetitionTaskType.AssignableToken:
                    case ECompetitionTaskType.TransformedToken:
                        return new DirtTrackTokenTask(owner, league, difficulty, data, rnd, available);

                    case ECompetitionTaskType.AtomicOrder:
                        return new DirtTrackOrderTask(owner, league, difficulty, data, rnd, available);
                }
            }
            return default;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }  // DirtTrackBaseTask

}  // namespace Game.Components.Social
