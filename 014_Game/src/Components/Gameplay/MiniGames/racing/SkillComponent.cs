/*
 * Keeps a rolling racing skill score built from the player's recent race results. Each accepted
 * race gets a per-event score: the AI time scaled by track difficulty is divided by the player
 * time, raised to a table exponent, multiplied by the maximum level and clamped between the
 * table's minimum and maximum. The global score is the integer mean of the queued per-event
 * scores. On start, tuning values are read from the first SkillRatings row, and then the queue is
 * rebuilt from the serialized list. Accepted races are appended to the queue and copied back to
 * that list for persistence.
 */
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;

using Game.Data;
using Game.Data.Racing;
using Game.Data.Cars;
using Game.Utils;

using Game.Components.PlayerProfile;
using Track = Game.Data.Track;

namespace Game.Components.Gameplay.MiniGames.racing
{
    [Component( "MiniGames/Racing" )]
    public class SkillComponent : GameComponent, IFastAccess
    {
        #region Inner class : Races infos

        [System.Serializable]
        public class RaceInfos
        {
            [Serialize]
            public float playerTime;
            [Serialize]
            public float AITime;
            [Serialize]
            public PlayerProgressionComponent.CarInfo playerCar;
            [Serialize]
            public string chapter;
            [Serialize]
            public string race;
            [Serialize]
            public int perEventScore;
            [Serialize]
            public RacingProgression.RacingMode racingMode;

            private float _trackDifficulty = 0.0f;

            public RaceInfos() { }
            public RaceInfos( float playerTime, float AITime, PlayerProgressionComponent.CarInfo playerCar, string chapter, string race, RacingProgression.RacingMode racingMode )
            {
                this.playerTime = playerTime;
                this.AITime = AITime;
                this.playerCar = playerCar;
                this.chapter = chapter;
                this.race = race;
                this.racingMode = racingMode;
            }

            /// <summary>
            /// Worked example: AITime 60, difficulty 1.0, playerTime 50, exponent 2 and max 1000
            /// give (60/50)^2 = 1.44, then 1440, which is clamped to 1000. When the chapter, race
            /// or track is not found, _trackDifficulty keeps its current value, which is 0 on a new
            /// instance. That makes the base 0, so a positive exponent yields the minimum level.
            /// </summary>
            public void ComputePerEvent( SkillComponent skill )
            {
                var raceData = RaceChapters.Table.GetByKey( this.chapter )?.Data?.RaceList?.Where( ( Race r ) => r.Id == this.race ).FirstOrDefault();
                if ( raceData != null )
                {
                    var trackData = Tracks.Table.Where( ( Track t ) => t.TrackID == raceData?.Track.TrackID ).FirstOrDefault();
                    if ( trackData != null )
                    {
                        this._trackDifficulty = trackData.TrackDifficulty;
                    }
                }

                this.perEventScore = GameMath.Clamp( ( int ) ( System.Math.Pow( ( AITime * this._trackDifficulty ) / playerTime, skill._skillLevelexponent ) * skill._maxSkillLevel ), skill._minSkillLevel, skill._maxSkillLevel );
            }
        }
        #endregion

        #region Properties

        [Debug( "Profile" )]
        public static bool OverrideSkillScore { get; set; } = false;

        [System.ComponentModel.Browsable( false )]
        public List<RaceInfos> __ListRace { get; set; }

        /// <summary>
        /// This is how far the score sits below the maximum, as a fraction. For example, max 1000
        /// and score 750 give 0.25. With the override on, SkillOverride replaces the computed
        /// score.
        /// </summary>
        public float SkillOffsetPercentage { get => OverrideSkillScore ? (float)(_maxSkillLevel - SkillOverride) / _maxSkillLevel : _skillOffsetPercentage; }

        public float Time { get; set; }
        #endregion

        #region variables
        private int _queueSize;
        private int _maxSkillLevel;
        private int _minSkillLevel;
        private int _skillLevelexponent;
        private float _afk;
        private float _autoDriveIgnoreValue;
        private int _defaultValue;
        private int _autoDriveSkillScoreValue;

        private Queue<RaceInfos> _queuedRaces;
        public int skillScore;
        public int previousSkillScore;

        private float _skillOffsetPercentage;
        public float AfkPauseTime;

        [Debug( "Profile" )]
        [DebugRange( 0, 999, 250, 1 )]
        public static float SkillOverride { get; set; } = 0;

        public static readonly SafeLoader<SkillComponent> SafeLoader = new SafeLoader<SkillComponent>();
        #endregion

        #region compute
        /// <summary>
        /// The total is divided as an integer, so scores of 700 and 801 average to 750. A null or
        /// empty queue leaves both scores unchanged. The old score is kept in previousSkillScore
        /// before it is overwritten.
        /// </summary>
        public void ComputeGlobalScore()
        {
            if ( _queuedRaces != null && _queuedRaces.Count > 0 )
            {
                int bufferScore = 0;
                foreach ( var race in _queuedRaces )
                    bufferScore += race.perEventScore;
                previousSkillScore = skillScore;
                skillScore = bufferScore / _queuedRaces.Count;
                _skillOffsetPercentage = ( float )( _maxSkillLevel - skillScore ) / _maxSkillLevel;
            }
        }
        #endregion

        #region Start & init
        public SkillComponent()
        {
            ReadinessReq = EReadinessReq.SceneLoaded | EReadinessReq.SynchronizationReady;
        }

        public override void OnStart()
        {
            base.OnStart();
            SkillComponent.SafeLoader.RaiseLoad(this);
            InitSkill();
        }

        public void InitSkill()
        {
            InitSkillParamFromTable();

            InitQueue();
        }

        /// <summary>
        /// If the table has no rows, every tuning field keeps its current value, which is zero on a
        /// new instance. InitQueue must run after this, because its trimming uses _queueSize.
        /// </summary>
        private void InitSkillParamFromTable()
        {
            var SkillRatingsTable = Game.Data.Racing.SkillRatings.Table.FirstOrDefault();

            if ( SkillRatingsTable != null )
            {
                _queueSize = SkillRatingsTable.EventListLength;
                _maxSkillLevel = SkillRatingsTable.MaxSkillLevel;
                _minSkillLevel = SkillRatingsTable.MinSkillLevel;
                _skillLevelexponent = SkillRatingsTable.SkillLevelExponent;
                _defaultValue = SkillRatingsTable.StartingSkillLevel;
                _afk = SkillRatingsTable.IgnoreAfkMultiplier;
                _autoDriveIgnoreValue = SkillRatingsTable.AutoDriveIgnoreValue;
                _autoDriveSkillScoreValue = SkillRatingsTable.AutoDriveSkillScoreValue;
                AfkPauseTime = SkillRatingsTable.AfkPauseTime;
            }
        }

        private void InitQueue()
        {
            _queuedRaces = new Queue<RaceInfos>();

            if(__ListRace == null)
                 __ListRace = new List<RaceInfos>();

            
            bool saveQueue = false;
            // Only the newest _queueSize saved entries are loaded. For example, 7 saved entries
            // with a size of 5 start at index 2. With fewer entries than the size, loading starts
            // at 0.
            for ( var i = (this.__ListRace.Count - this._queueSize >= 0) ? (this.__ListRace.Count - this._queueSize) : 0; i < this.__ListRace.Count; i++ )
            {
                // A saved placeholder whose car data is missing is replaced by a fresh default
                // race. The list is then rewritten after the loop.
                if ( this.__ListRace[i].chapter == "defaultRace" && this.__ListRace[i].playerCar.Data == null )
                {
                    AddDefaultRace();
                    saveQueue = true;

                    continue;
                }

                _queuedRaces.Enqueue( this.__ListRace[i] );
            }

            // This gives a new or emptied profile one entry at the table's starting skill level.
            // Without it, the score would not be recomputed from that value.
            if ( this._queuedRaces.Count == 0 )
            {
                AddDefaultRace();
            }

            // The list is rewritten only when a placeholder was replaced. The fallback default
            // added just above is not saved here.
            if ( saveQueue )
                SaveQueueToList();

            this.ComputeGlobalScore();
        }
        #endregion

        #region Raceevent management

        #region Add new race
        /// <summary>
        /// A race is accepted only if it meets all of these: its data exists and affects the global
        /// rating; auto-drive was off, or its ratio was below the ignore value; the same object is
        /// not already queued; and the player time is under AITime times the AFK multiplier. For
        /// example, AI 60 and a multiplier of 2 need a player time below 120.
        /// </summary>
        public void AddRaceInfo( RaceInfos raceInfos, bool isUsingAutoDrive, float autoDriveRatio )
        {
            var raceData = RaceChapters.Table.GetByKey( raceInfos.chapter )?.Data?.RaceList?.Where( ( Race r ) => r.Id == raceInfos.race ).FirstOrDefault();

            if ( raceData != null
                && raceData.AffectGlobalSkillRating
                && ( !isUsingAutoDrive || ( isUsingAutoDrive && autoDriveRatio < _autoDriveIgnoreValue ) )
                && !_queuedRaces.Contains( raceInfos )
                && raceInfos.playerTime < raceInfos.AITime * _afk )
            {
                // Once the queue holds _queueSize entries, the oldest is dropped first, so the
                // size never grows past that limit.
                if ( _queuedRaces.Count > _queueSize - 1 )
                    _queuedRaces.Dequeue();

                raceInfos.ComputePerEvent( this );

                _queuedRaces.Enqueue( raceInfos );
                ComputeGlobalScore();
                SaveQueueToList();
            }
        }

        /// <summary>
        /// This placeholder uses the first car in the table and the starting skill level as its
        /// score. It is queued but not saved to the list here.
        /// </summary>
        public void AddDefaultRace()
        {
            RaceInfos defaultRace = new RaceInfos(0.0f, 0.0f, new PlayerProgressionComponent.CarInfo(null, Game.Data.Cars.Cars.Table.FirstOrDefault()), "defaultRace", "defaultRace", RacingProgression.RacingMode.Faceoff);

            defaultRace.perEventScore = _defaultValue;
            this._queuedRaces.Enqueue(defaultRace);
            this.ComputeGlobalScore();
        }

        #endregion

        public override void OnStop()
        {
            // Both the loader cleanup and base.OnStop run only when PlayerProgression is set.
            if ( PlayerProgression != null )
            {
                SkillComponent.SafeLoader.ClearInstance( this );
                base.OnStop();
            }
        }

        public void SaveQueueToList()
        {
            // The stored list follows queue order, oldest first, so the trimming in InitQueue
            // keeps the newest entries.
            this.__ListRace = this._queuedRaces.ToList();
        }

        #endregion

        #region AI time
        /// <summary>
        /// With no race, the defaults 0.3 and 1.0 apply, so SimTime 100 gives (100 + 30) * 1.0 =
        /// 130. Otherwise the result is SimTime * (1 + AutoDriveSkillOffset) * TrackDifficulty.
        /// </summary>
        public float GetAutoPilotOffsetTime(float SimTime, Race race)
        {
            float AIOffset = race != null ? race.AutoDriveSkillOffset : 0.3f;
            float trackDifficulty = race != null ? race.Track.TrackDifficulty : 1.0f;
            float offset = AIOffset * SimTime;
            return (SimTime + offset) * trackDifficulty;
        }
        #endregion
    }
}
