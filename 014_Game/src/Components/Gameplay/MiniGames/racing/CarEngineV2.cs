/*
 * Simulates a racing mini-game car engine: it turns throttle and brake ticks into speed, gear, RPM
 * and shift-quality feedback. InitEngine must run first. It builds the per-gear speed thresholds
 * in SpeedTransition, the rounded MaxRPM and DiffAccCurve, and stores the RaceManager that later
 * calls sample curves from. Each tick calls Accelerate or Decelerate, which change Speed, derive
 * RPM through UpdateRPM and, in automatic mode, call ChangeGear. ChangeGear grades manual shifts
 * against RangeRPMToShiftTonextGear and raises OnGearShifted. GetGearState, UpdateBoostAcc and
 * ReturnAccFactor all read that shared shift state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public class CarEngineV2
    {
        public float Acceleration;
        public float MaxAcceleration;

        public class ShiftGearEventArgs : EventArgs
        {
            public GearState gearState;
            public bool      upShift;

            public ShiftGearEventArgs(GearState gearState, bool upShift)
            {
                this.gearState = gearState;
                this.upShift   = upShift;
            }
        }

        /// <summary>
        /// Zone values are single bits, and BadState is 16 | 32 = 48; the methods below assign
        /// single values and compare them with ==, never testing bits.
        /// </summary>
        [Flags]
        public enum GearState
        {
            Invalid                = 0,
            NormalState            = 1,
            GoodShiftUpZone        = 2,
            GreatShiftUpZone       = 4,
            BadShiftZone           = 8,
            UnderSpeedNeedGearDown = 16,
            OverSpeedNeedGearUp    = 32,
            BadState               = UnderSpeedNeedGearDown | OverSpeedNeedGearUp
        }

        /// <summary>
        /// Gear 0 is neutral; ChangeGear accepts values from 0 to MaxGear.
        /// </summary>
        public int CurrentGear { get; private set; } = 0;

        public float RPM { get; private set; } = 0;
        private float _newRPM = 0;

        public float Speed { get; private set; } = 0;
        public float MaxSpeed { get; private set; } = 0;
        public float RealSpeed { get; private set; } = 0;

        public int MaxGear { get; private set; } = 6;

        public float MaxRPM { get; set; } = 15000f;

        /// <summary>
        /// GetRPM adds half of this (500) as an idle offset, and neutral RPM wobbles around the
        /// full value.
        /// </summary>
        private float _neutralMaxRpm = 1000f;

        private float _RPMModifier               = 0f;
        private bool  _RPMModifierApplied        = false;
        /// <summary>
        /// Fractions of the speed gap between two gear thresholds: the good zone starts 30% below a
        /// threshold and the perfect zone ends 20% above it.
        /// </summary>
        private float _rangeSpeedToBeGood        = 0.3f;
        private float _rangeSpeedToBePerfect     = 0.2f;
        private float _sinusDtSpeed              = 0;
        private float _sinusDtRPM                = 0;
        private float _currentTimeOffDeceleration = 0;
        private float _totalTimeOfDeceleration   = 3f;

        private bool   _maxSpeedReach = false;
        private bool   _maxRPMReach   = false;
        /// <summary>
        /// Accelerate, Decelerate and UpdateRPM integrate with this fixed step, not with the dt
        /// they receive.
        /// </summary>
        private float _fixedDt      = 0.05f;
        public  bool initialized = false;

        private float _accBoost = 0f;

        /// <summary>
        /// Indexed by gear; index 0 is neutral with ratio 0, so each table covers gears 1 to 6.
        /// </summary>
        private List<float> _tranmissionRatio1   = new List<float>() {0, 4.85f, 2.04f, 1.28f, 0.95f, 0.76f, 0.69f};
        private List<float> _tranmissionRatio2   = new List<float>() {0, 4.11f, 2.315f, 1.542f, 1.179f, 1f, 0.846f};
        private List<float> _tranmissionRatio3   = new List<float>() {0, 3.21f, 2.015f, 1.342f, 1.109f, 0.9f, 0.78f};
        private List<float> _tranmissionRatio4   = new List<float>() {0, 2.875f, 1.773f, 1.267f, 1f, 0.833f, 0.711f};

        /// <summary>
        /// -1 means no AI speed cap is set.
        /// </summary>
        public float ModifiedSpeed =>
            _aIMaxSpeed != -1 ?
                _aIMaxSpeed :
                Speed;

        public float CurrentSpeedRatio => MaxSpeed > 0 ? Speed / MaxSpeed : 0;
        public float AccBoost          => _accBoost;

        /// <summary>
        /// Chosen on first access and cached in _currentTransmissionRatio. With _mingear 3 and
        /// _maxgear 6, MaxGear 4 picks table 2, 5 picks table 3 and 6 or more picks table 4. A
        /// later MaxGear change does not reselect the table.
        /// </summary>
        public List<float> CurrentTransmissionRatio =>
            _currentTransmissionRatio ??
            (_currentTransmissionRatio = MaxGear <= _mingear
                                             ? _tranmissionRatio1
                                             : (MaxGear > _mingear && MaxGear < _maxgear - 1
                                                    ? _tranmissionRatio2
                                                    : (MaxGear >= _maxgear - 1 && MaxGear < _maxgear
                                                           ? _tranmissionRatio3
                                                           : _tranmissionRatio4)));

        public List<float> SpeedTransition         = new List<float>();
        /// <summary>
        /// After UpdateRangeRPMToShiftTonextGear this holds three RPMs: good-zone start, perfect
        /// threshold, perfect-zone end. It stays empty in top gear and in automatic neutral.
        /// </summary>
        public List<float> RangeRPMToShiftTonextGear = new List<float>();
        public float       AxleRatio         = 3.154f;
        public float       CurrentAxleRatio  = 3.154f;
        private float       _lastAxleRatio     = 3.154f;
        public float       TireDiameter      = 26.3f;

        private RaceManager                    _raceManager;

        public EventHandler<ShiftGearEventArgs> OnGearShifted;
        /// <summary>
        /// Acceleration factor per gear, falling as gears rise; DiffAccCurve[i] holds AccCurve[i] -
        /// AccCurve[i+1].
        /// </summary>
        public List<float> AccCurve     = new List<float>() {1f, 0.675f, 0.5f, 0.425f, 0.375f, 0.145f, 0.07f};
        public List<float> DiffAccCurve = new List<float>();

        public  List<float> _currentTransmissionRatio = null;
        private int          _maxgear                 = 6;
        private int          _mingear                 = 3;

        private float _minSpeedOfRange = 0;
        private float _maxSpeedOfRange = 0;

        private int   gearPosition    = 0;
        private bool  _automatic      = true;
        private bool  _isDownGrading  = false;

        private GearState _lastGearStateChanged = GearState.NormalState;
        public  float     AIAcc                => _aIAcc;
        public  GearState LastGearStateChanged => _lastGearStateChanged;

        private float                                             MaxRPMNotRound;
        /// <summary>
        /// -1 means no AI override for this value.
        /// </summary>
        private float                                             _aIMaxSpeed = -1;
        private float                                             _aIAcc      = -1;
        private PlayerProgressionComponent.CarInfo                _carInfo;
        /// <summary>
        /// State for GetLoad's filter; a previous RPM of -1 marks the first sample.
        /// </summary>
        private float m_previousRpm = -1f;
        private float m_loadFilterOutput = 0f;
        private float m_rpmTime = 0f;
        private float m_previousRpmTime = 0f;
        private float m_engineLoad = VS_LOAD_CENTER_POINT;
        private float m_previousLoad = VS_LOAD_CENTER_POINT;
        private const float VS_LOAD_SCALE_FACTOR = 1400.0f;
        private const float VS_LOAD_LOWER_LIMIT = 0.0f;
        private const float VS_LOAD_CENTER_POINT = 0.5f;
        private const float VS_LOAD_UPPER_LIMIT = 1.0f;



        /// <summary>
        /// Builds speed thresholds as MaxSpeed * i^0.85 / MaxGear^0.85. For 4 gears this gives [0,
        /// 0.308, 0.555, 0.783] times MaxSpeed, one entry per gear's lower bound. MaxRPM rounds up
        /// past the next thousand plus 500: a raw 7234 becomes 7234 + 1000 - 234 + 500 = 8500.
        /// GetRPM still clamps with the old MaxRPM while that raw value is computed.
        /// </summary>
        public void InitEngine(float  maxSpeed,
                               float  maxAcceleration,
                               ref PlayerProgressionComponent.CarInfo carInfo,
                               RaceManager raceManager,
                               bool automatic)
        {
            _carInfo = carInfo;
            _automatic = automatic;
            // RealSpeed is the displayed top speed; GetRPM and the screen-speed methods rescale
            // simulation speed by RealSpeed / MaxSpeed.
            RealSpeed  = carInfo.Stats.TopSpeed;
            MaxAcceleration = maxAcceleration * 2.3f;
            MaxSpeed        = maxSpeed;
            _raceManager     = raceManager;
            SpeedTransition.Clear();
            DiffAccCurve.Clear();
        
            SpeedTransition.Add(0);
            float speedFactor = 0.85f;

            // At least 4 gears; 4 is used when the car has no data.
            MaxGear = GameMath.Max(carInfo.Data?.MaxGear ?? 4, 4);

            MaxRPM = MaxRPMNotRound = GameMath.Ceil(GetRPM(maxSpeed, MaxGear, AxleRatio));
            MaxRPM = MaxRPM + 1000 - MaxRPM % 1000f + 500;

            float speedPowFactorSum = GameMath.Pow(MaxGear, speedFactor);

            for (int i = 1; i < MaxGear; i++)
            {
                SpeedTransition.Add(MaxSpeed * (GameMath.Pow(i, speedFactor) / speedPowFactorSum));
            }

            for (int i = 0; i < AccCurve.Count - 1; i++)
            {
                DiffAccCurve.Add(AccCurve[i] - AccCurve[i + 1]);
            }

            UpdateRangeRPMToShiftTonextGear();

            initialized = true;
            string speedtransitionStr = String.Empty;
            SpeedTransition.ForEach(st => { speedtransitionStr += st + "|";});

        }

        public void SetAIMaxSpeed(float aiMaxSpeed)
        {
            _aIMaxSpeed = aiMaxSpeed;
        }

        public void SetAIAcc(float aiAcc)
        {
            _aIAcc = aiAcc;
        }

        /// <summary>
        /// Returns 1 in neutral or at standstill. Otherwise it places Speed in the gear's band,
        /// from SpeedTransition[g-1] to SpeedTransition[g], or up to MaxSpeed in top gear. Inside
        /// the band the factor blends from AccCurve[g] toward AccCurve[g-1] by the sampled curve.
        /// In gear 2 a sample of 0.5 gives 0.5 + 0.175 * 0.5 = 0.5875.
        /// </summary>
        public float ReturnAccFactor(int currentGear, float Speed)
        {
            if (currentGear != 0 && Speed != 0)
            {
                _minSpeedOfRange = currentGear != 0 && currentGear <= MaxGear ? SpeedTransition[currentGear-1] : currentGear == 0 ? 0 : SpeedTransition[currentGear];
                _maxSpeedOfRange = currentGear != 0 && currentGear <  MaxGear ? SpeedTransition[currentGear] : currentGear == 0 ? SpeedTransition[currentGear] : MaxSpeed; 

                float diffSpeed = _maxSpeedOfRange - _minSpeedOfRange;
                float relativeSpeed = (Speed - _minSpeedOfRange) / diffSpeed;
            
                // 1 means below the band, -1 above it and 0 inside. GetGearState reads the stored
                // value later.
                gearPosition = relativeSpeed < 0 ? 1 : relativeSpeed > 1 ? -1 : 0;
                float sampleAccCurve = _raceManager.AccCurve.Evaluate(relativeSpeed);
            
                float accFactor = 0;
                if (_automatic)
                {
                    // Automatic: the blend inside the band, no acceleration above it, and half of
                    // the next gear's factor below it.
                    accFactor = gearPosition == 0 ? GameMath.Clamp(AccCurve[currentGear] + DiffAccCurve[currentGear-1] * sampleAccCurve, 0.0f, 1.0f) : gearPosition == -1 ? 0 : AccCurve[currentGear < MaxGear ? currentGear+1 : MaxGear] * 0.5f;
                }
                else
                {
                    // Manual: only the in-band case after a great shift escapes the final * 0.5,
                    // and it gets a +0.1 sample bonus. Below the band, a shift that was not graded
                    // good gets half the next gear's factor; a good one falls through to half the
                    // blend.
                    accFactor = gearPosition == 0 && _lastGearStateChanged == GearState.GreatShiftUpZone ? GameMath.Clamp(AccCurve[currentGear] + DiffAccCurve[currentGear-1] * (sampleAccCurve+0.1f), 0.0f, 1.0f) : (gearPosition == -1 ? 0 : _lastGearStateChanged != GearState.GoodShiftUpZone && gearPosition != 0 ? AccCurve[currentGear < MaxGear ? currentGear+1 : MaxGear] : GameMath.Clamp(AccCurve[currentGear] + DiffAccCurve[currentGear-1] * sampleAccCurve, 0.0f, 1.0f)) * 0.5f;
                }

                return accFactor;
            }
            else
            {
                return 1.0f;
            }
        }

        /// <summary>
        /// Manual neutral is treated as gear 1, so the first shift already has zones. The perfect
        /// threshold is the RPM at SpeedTransition[g], where the next band starts. Example:
        /// thresholds at 0.555 and 0.783 of MaxSpeed give gear 2 a 0.228 gap, so the good zone
        /// starts at 0.487 and the perfect zone ends at 0.601, each converted with gear 2's ratio.
        /// </summary>
        public void UpdateRangeRPMToShiftTonextGear()
        {
            RangeRPMToShiftTonextGear.Clear();
            int currentGear = !_automatic && CurrentGear == 0 ? 1 : CurrentGear;

            if (currentGear != 0 && currentGear != MaxGear)
            {
                float percetPerfectRange = GetRPM(SpeedTransition[currentGear], currentGear, AxleRatio);
            
                // The gap is measured to the next threshold, or to MaxSpeed when leaving the
                // second-highest gear.
                float rangeSpeedBetweenGears = currentGear != 0 && currentGear < MaxGear-1 ? SpeedTransition[currentGear+1] - SpeedTransition[currentGear] : currentGear == 0 ? SpeedTransition[currentGear] : MaxSpeed - SpeedTransition[currentGear]; 

                float rangeOfSpeedToBePerfect = GetRPM(SpeedTransition[currentGear] + rangeSpeedBetweenGears * _rangeSpeedToBePerfect, currentGear, AxleRatio);
                float rangeOfSpeedToBeGood    = GetRPM(SpeedTransition[currentGear] - rangeSpeedBetweenGears * _rangeSpeedToBeGood, currentGear, AxleRatio);

                RangeRPMToShiftTonextGear.Add(rangeOfSpeedToBeGood);                    // 0
                RangeRPMToShiftTonextGear.Add(percetPerfectRange);                      // 1
                RangeRPMToShiftTonextGear.Add(rangeOfSpeedToBePerfect);                 // 2
            }
        }

        /// <summary>
        /// Repeats InitEngine's threshold and MaxRPM setup with exponent 0.87 and no 2.3
        /// acceleration scale. It then clamps gear, acceleration and RPM to the new limits. It
        /// reads the car info stored by InitEngine and does not rebuild the shift ranges.
        /// </summary>
        public void AdjustSpeed(float maxSpeed, float maxAcceleration)
        {
            MaxAcceleration = maxAcceleration;
            MaxSpeed        = maxSpeed;
            SpeedTransition.Clear();
            DiffAccCurve.Clear();
        
            SpeedTransition.Add(0);
            float speedFactor = 0.87f;

            MaxGear = GameMath.Max(_carInfo.Data?.MaxGear ?? 4, 4);

            MaxRPM = MaxRPMNotRound =  GameMath.Ceil(GetRPM(maxSpeed, MaxGear, AxleRatio));
            MaxRPM = MaxRPM + 1000 - MaxRPM % 1000f + 500;

            float speedPowFactorSum = GameMath.Pow(MaxGear, speedFactor);

            for (int i = 1; i < MaxGear; i++)
            {
                SpeedTransition.Add(MaxSpeed * (GameMath.Pow(i, speedFactor) / speedPowFactorSum));
            }

            for (int i = 0; i < AccCurve.Count - 1; i++)
            {
                DiffAccCurve.Add(AccCurve[i] - AccCurve[i + 1]);
            }

            CurrentGear  = GameMath.Min(CurrentGear, MaxGear);
            Acceleration = GameMath.Min(Acceleration, MaxAcceleration);
            RPM          = GameMath.Min(RPM, MaxRPM);
        }

    
        public void SetSpeed(float speed)
        {
            Speed = speed;
        }

        public float GetSpeed(float rpm, int gear)
        {
            // Inverts the core of GetRPM without its idle offset or display rescaling, dividing by
            // the chosen gear's ratio.
            return rpm * TireDiameter / AxleRatio / CurrentTransmissionRatio[gear] / 336.13f;
        }

        public float GetScreenSpeed(float speed)
        {
            return speed / MaxSpeed * RealSpeed;
        }

        /// <summary>
        /// At the top of the band, unless downshifting, the shown speed hovers at _maxSpeedOfRange
        /// plus a 0.5 sine bump. The bump sits above the band top in lower gears and below it in
        /// top gear, since the sine phase stays near 0 to π.
        /// </summary>
        public float GetSpeedOnScreen(float speed)
        {
            if (_maxSpeedReach && !_isDownGrading)
            {
                float sinusAmplitude = CurrentGear != MaxGear ? 0.5f : -0.5f;
                speed = _maxSpeedOfRange + (float)GetSinusVariation(_fixedDt, ref _sinusDtSpeed, sinusAmplitude, 5.0f);
            }
            return speed / MaxSpeed * RealSpeed;
        }

        /// <summary>
        /// Scales speed to display units, multiplies by axle and gear ratios, divides by tire
        /// diameter and adds the 500 idle offset. The result is clamped to 0..110% of MaxRPM, so
        /// gear 0 always yields 500.
        /// </summary>
        public float GetRPM(float speed, int gear, float axleRatio)
        {
            return GameMath.Clamp(axleRatio * ( speed / MaxSpeed * RealSpeed ) * CurrentTransmissionRatio[gear] * 336.13f / TireDiameter + _neutralMaxRpm/2.0f, 0f, MaxRPM * 1.10f);
        }
    
        /// <summary>
        /// Out-of-range gears are ignored. Manual upshifts are graded by RPM against the zones of
        /// the gear being left. A downshift while faster than the new gear's upper threshold sets
        /// _isDownGrading, which Accelerate uses to drag speed down. Automatic shifts leave the
        /// last grade unchanged, and the event reports upShift as true unless downgrading.
        /// </summary>
        public void ChangeGear(int newGear, bool allowUserShiftBoost = false)
        {
            if(newGear < 0 ||  newGear > MaxGear) return;
            _isDownGrading = false;

            if (!_automatic)
            {
                if (CurrentGear < newGear && RangeRPMToShiftTonextGear != null && RangeRPMToShiftTonextGear.Any())
                {
                    if (RPM >= RangeRPMToShiftTonextGear[0] && RPM < RangeRPMToShiftTonextGear[1])
                    {
                        _lastGearStateChanged = GearState.GoodShiftUpZone;
                    }
                    else if (RPM >= RangeRPMToShiftTonextGear[1] && RPM < RangeRPMToShiftTonextGear[2])
                    {
                        _lastGearStateChanged = GearState.GreatShiftUpZone;
                    }
                    else
                    {
                        _lastGearStateChanged = GearState.BadShiftZone;                    
                    }
                
                }
                else if (newGear < CurrentGear && Speed > SpeedTransition[newGear])
                {
                    _lastGearStateChanged = GearState.OverSpeedNeedGearUp;
                    _isDownGrading = true;
                }
                else
                {
                    _lastGearStateChanged = GearState.NormalState;
                }
            }

            float boostBonus = 0;

            float ratio = CurrentTransmissionRatio[newGear] / CurrentTransmissionRatio[CurrentGear] + boostBonus;

            // Undoes any axle-ratio creep that Accelerate applied at the band top.
            CurrentAxleRatio = AxleRatio;
            CurrentGear = newGear;
            // Must follow the gear update so the zones describe the new gear's next shift.
            UpdateRangeRPMToShiftTonextGear();

            OnGearShifted?.Invoke(this, new ShiftGearEventArgs(LastGearStateChanged, !_isDownGrading));
        }

        /// <summary>
        /// Boost gains 0.15 per second in the great zone and 0.10 in the good zone, and loses 0.10
        /// per second elsewhere, clamped to 0..1. Two seconds in the great zone from 0 gives 0.3.
        /// </summary>
        public void UpdateBoostAcc(float dt)
        {
            _accBoost = GetGearState() == GearState.GreatShiftUpZone ? _accBoost + (dt * 0.15f) : (GetGearState() == GearState.GoodShiftUpZone ? _accBoost + (dt * 0.10f) : _accBoost - ( dt * 0.10f) );
            _accBoost = GameMath.Clamp(_accBoost, 0, 1);
        }

        public void Accelerate(float dt, bool automatic)
        {
            _automatic = automatic;
            _currentTimeOffDeceleration = 0.0f;
            Acceleration = MaxAcceleration * (!RaceManager.RC_Debug_stableAcc ? ReturnAccFactor(CurrentGear, Speed) : 1);
            // Boost adds at most 10% and only in first gear.
            Acceleration = _accBoost != 0 && CurrentGear == 1 ? Acceleration * (1 + (_accBoost / 10.0f)) : Acceleration;

            // AI acceleration replaces everything computed above.
            if (_aIAcc != -1 && !RaceManager.Rc_Cheat_DisableReplayAcc)
            {
                Acceleration = _aIAcc;
            }

            Speed += Acceleration * _fixedDt;
            if (_aIMaxSpeed == -1)
            {
                Speed = GameMath.Clamp(Speed, 0.0f, !RaceManager.RC_Debug_stableAcc ? MaxSpeed : 20);
            }
            else
            {
                Speed = GameMath.Clamp(Speed, 0.0f, !RaceManager.RC_Debug_stableAcc ? _aIMaxSpeed : 20);
            }

            // After an over-speed manual downshift, each tick moves speed 30% toward 90% of the
            // gear's threshold. At 100 with threshold 80 it becomes 100 + 0.3 * (72 - 100) = 91.6.
            if (CurrentGear != MaxGear && Speed > SpeedTransition[CurrentGear] && _isDownGrading)
            {
                Speed = GameMath.Lerp(Speed, SpeedTransition[CurrentGear] * 0.9f, 0.3f);
            }
            else
            {
                _isDownGrading = false;
            }

            _maxSpeedReach = false;
            // _maxSpeedOfRange comes from the latest ReturnAccFactor call. Once speed reaches it,
            // the axle ratio creeps up by 0.05 * AccCurve[g] per tick so RPM keeps climbing while
            // speed is capped. At MaxRPM it oscillates slightly below the last ratio instead.
            if (CurrentGear  != 0 && (Speed >= _maxSpeedOfRange || (CurrentGear == MaxGear && Speed >= _maxSpeedOfRange * 0.995f) ))
            {
                float ratioToSinusDiff = -(AxleRatio * 0.005f);
                _maxSpeedReach = true;
                _maxRPMReach   = RPM >= MaxRPM;
                if (!_maxRPMReach)
                {
                    CurrentAxleRatio = _lastAxleRatio = CurrentAxleRatio + ( _fixedDt * AccCurve[CurrentGear] );
                }
                else
                {
                    CurrentAxleRatio = _lastAxleRatio + (float) GetSinusVariation(_fixedDt, ref _sinusDtRPM, ratioToSinusDiff, 10f);
                }
            }
            else
            {
                _maxRPMReach = false;
            }

            UpdateRPM(automatic, _fixedDt);

            if (automatic)
            {
                // Leaves neutral as soon as the car moves, and otherwise upshifts once RPM reaches
                // the perfect threshold.
                if( (CurrentGear == 0 && Speed > 0) || (RangeRPMToShiftTonextGear != null && RangeRPMToShiftTonextGear.Any() && RPM >= RangeRPMToShiftTonextGear[1]) )
                {
                    ChangeGear(CurrentGear + 1);
                }
            }
        }

        public void Decelerate(float dt, float deceleration, float minSpeed, bool automatic)
        {
            _automatic = automatic;
            _maxSpeedReach = false;
            // In manual neutral the car stops at once.
            if (CurrentGear == 0 && !automatic)
            {
                Speed = 0;
                UpdateRPM(false, _fixedDt);
                return;
            }

            _currentTimeOffDeceleration += _fixedDt;
            {
                // Braking strength follows the race manager's curve over 3 seconds of continuous
                // braking; Accelerate resets the timer.
                float value = deceleration * _raceManager.BrakingCurve.Evaluate(GameMath.Clamp(_currentTimeOffDeceleration / _totalTimeOfDeceleration, 0, 1));
                Speed -= value * _fixedDt;
                Speed = Math.Max(Speed, minSpeed);
            }
            UpdateRPM(automatic, _fixedDt);

            if (automatic)
            {
                // Downshifts when speed falls to the current gear's lower bound, so gear 1 drops
                // to neutral only at speed 0.
                if (CurrentGear != 0 && Speed <= SpeedTransition[CurrentGear-1])
                {
                    ChangeGear(CurrentGear - 1);
                }
            }
        }

        public void IncreaseRPM()
        {
            _RPMModifierApplied = true;
        }

        public void StopIncreaseRPM()
        {
            _RPMModifierApplied = false;
        }

        /// <summary>
        /// The phase resets to 0 once it reaches π, so the result is mostly sin of 0..π times the
        /// amplitude, one-sided. At speed 5 and dt 0.05 the phase advances 0.25 rad, about 13 calls
        /// per half cycle.
        /// </summary>
        public float GetSinusVariation(float dt, ref float currentDt, float amplitude = 20, float speed = 0.1f)
        {
            currentDt = currentDt < GameMath.PI ? currentDt : 0;
            currentDt = currentDt + dt * speed;
            return GameMath.Sin(Angle.FromRadians(currentDt)) * amplitude;
        }

        /// <summary>
        /// The phase is kept in turns and wraps at 1, giving a full two-sided sine.
        /// </summary>
        public float GetSinusVariation2(float dt, ref float currentDt, float amplitude = 20, float speed = 0.1f)
        {
            currentDt = (currentDt + dt * speed) % 1.0f;
            return GameMath.Sin(Angle.FromDegrees(currentDt * 360.0f)) * amplitude;
        }

        /// <summary>
        /// In gear, RPM moves 80% of the way toward GetRPM at the current axle ratio each call. In
        /// neutral the target is 1000 plus a wobble of up to 100 plus a rev modifier.
        /// </summary>
        private void UpdateRPM(bool automatic, float dt)
        {
            if (CurrentGear != 0)
            {
                _RPMModifier = 0;
                _newRPM = GetRPM(Speed, CurrentGear, CurrentAxleRatio);
                RPM = _newRPM != RPM ? GameMath.Lerp(RPM, _newRPM, 0.8f) : RPM;
            }
            else
            {
                if (!_RPMModifierApplied)
                {
                    // The modifier changes by a quarter of MaxRPM per second of fixed step. With
                    // MaxRPM 8500 that is 106.25 per tick, reaching the 7500 cap in about 71
                    // ticks.
                    _RPMModifier -= _fixedDt * MaxRPM * 0.25f;
                    _RPMModifier = GameMath.Max(_RPMModifier, 0);
                }
                else
                {
                    _RPMModifier += _fixedDt * MaxRPM * 0.25f;
                    _RPMModifier = GameMath.Min(MaxRPM - _neutralMaxRpm, _RPMModifier);
                }
                _newRPM =  _neutralMaxRpm + (float)GetSinusVariation(dt, ref _sinusDtRPM, 100, 10) + _RPMModifier;
                RPM = _newRPM != RPM ? GameMath.Lerp(RPM, _newRPM, 0.95f) : RPM;
            }
        }

        /// <summary>
        /// Below the good-zone start, or with no zones, the state stays NormalState. Speed below
        /// the gear's band overrides everything with UnderSpeedNeedGearDown, unless the last shift
        /// was graded good.
        /// </summary>
        public GearState GetGearState()
        {
            GearState state = GearState.NormalState;

            if (RangeRPMToShiftTonextGear != null && RangeRPMToShiftTonextGear.Any())
            {
                if (RPM >= RangeRPMToShiftTonextGear[0] && RPM < RangeRPMToShiftTonextGear[1])
                {
                    state = GearState.GoodShiftUpZone;
                }
                else if (RPM >= RangeRPMToShiftTonextGear[1] && RPM < RangeRPMToShiftTonextGear[2])
                {

                    state = GearState.GreatShiftUpZone;
                }
                else if (RPM >= RangeRPMToShiftTonextGear[2])
                {
                    state = GearState.OverSpeedNeedGearUp;
                }
            }

            if (_lastGearStateChanged != GearState.GoodShiftUpZone && gearPosition == 1)
            {
                state = GearState.UnderSpeedNeedGearDown;
            }

            return state;
        }

        /// <summary>
        /// The RPM change per second, divided by LoadScale, feeds a leaky accumulator damped by
        /// LoadSmooth, centered at 0.5 and clamped to 0..1. With LoadSmooth 0.5, a prior output of
        /// 0 and a change of 0.2 per second, the load is 0.6. The first call returns 0.5, and it
        /// returns 0 without a race manager.
        /// </summary>
        public float GetLoad()
        {
            if (_raceManager != null)
            {
                m_rpmTime = _raceManager.World.TotalTime.Seconds;
                if (m_previousRpm != -1.00f)
                {
                    float deltaTime = _raceManager.World.ConstantDeltaTime.Seconds;
                    float rpmChange = RPM - m_previousRpm;
                    float rpmChangePerSec = rpmChange / GameMath.Max((_raceManager.LoadScale * deltaTime), 0.001f);
                    m_loadFilterOutput = _raceManager.LoadSmooth * (m_loadFilterOutput + rpmChangePerSec);
                    m_engineLoad = 0.5f + m_loadFilterOutput;

                    if (m_engineLoad < 0.0f)
                    {
                        m_engineLoad = 0.0f;
                    } 
                    else if (m_engineLoad > 1.0f) 
                    {
                        m_engineLoad = 1.0f;
                    }
                }
                else
                {
                    m_engineLoad = 0.5f;
                }
                m_previousLoad = m_engineLoad;
                m_previousRpm = RPM;
                m_previousRpmTime = m_rpmTime;
                return m_engineLoad;
            }
            return 0;
        }
    }
}
