/*
 * Gives callers read access to the car controller's members by integer token instead of by name,
 * through the IFastAccess interface. GetFastValue is the single entry point: a level of zero looks
 * the token up in this class's own switch table, while a higher level passes the lookup to the
 * base class. Each known token maps to exactly one field or property and returns its current value
 * as an object, so nothing is cached between calls. The token numbers act as a fixed contract with
 * callers, so a token only has meaning together with the level it was issued for. An unknown token
 * at level zero ends in an exception rather than a silent null, with the single exception of token
 * 239.
 */
using BezierSolution;
using Game.Components.Gameplay.Camera;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Graphics;
using Game.Components.Graphics._3D;
using Game.Components.Graphics.VFX;
using Game.Components.PlayerProfile;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Ixtarex.Sequences;
using System;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public partial class CarControllerBase : Component, IFastAccess
    {
        #region Functions

        #region FastAccess

        /// <summary>
        /// Resolves a token to a member value, with level choosing how far up the class hierarchy
        /// to look. At level zero the switch below answers directly; above zero this class's table
        /// is skipped entirely and the base class answers. For example, a call with level 2 hands
        /// base.GetFastValueAtLevel a level of 1, and with level 1 the base receives 0. Because the
        /// return type is object, bool, int, float and other value-type members come back boxed.
        /// Callers must unbox to the member's exact type, and each call allocates a new box.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            // Starts as null and is only assigned on the base-class path. A token that breaks out
            // of the switch therefore leaves it null, and null is what the method returns for that
            // token.
            object value = null;
            // Any positive level bypasses the switch. Tokens handled by this class are therefore
            // unreachable at those levels, and the same number can resolve to something else
            // further up the hierarchy.
            if (level > 0)
                value = base.GetFastValueAtLevel(token, level - 1);
            else
            {
                // Each case returns straight out of the method, so no case falls through to
                // another. Changing a case number silently changes which member a caller holding
                // that number receives. Adding a member needs a new, unused number so that
                // existing callers keep their meaning. Numbers only have to be unique within this
                // switch.
                switch (token)
                {
                    // This token leaves the switch with value still null, so the call returns null
                    // without reaching the default case and without throwing. Callers asking for
                    // it get null whatever state the car is in.
                    case 239: break;
                    // The returned value is read when the call happens, so a caller sees a
                    // snapshot. Polling again later is the only way to observe changes. This holds
                    // for every case below.
                    case 1: return CurrentAction;
                    case 2: return _cachedTransform;
                    case 3: return _lateralStartedForce;
                    case 4: return IsInWarningStrip;
                    case 5: return _splineCreatorComponent;
                    case 6: return _speedAtStopped;
                    case 7: return _lastProgress;
                    case 8: return progress;
                    case 9: return _currentPos;
                    case 10: return lastMoveToDo;
                    // Tokens 11 through 17 return the members whose names suggest notifications.
                    // Callers get whatever those members currently hold, which may be null if
                    // nothing is assigned to them.
                    case 11: return OnLapCompleted;
                    case 12: return OnRaceCompleted;
                    case 13: return OnWarningTurnTriggered;
                    case 14: return OnWarningStripTriggered;
                    case 15: return OnActionNeeded;
                    case 16: return OnPerfectTurnFinished;
                    case 17: return OnAFK;
                    // Tokens 18 through 29 return the progress, off-track and collision state.
                    // Several of these share near-identical names that differ only by a digit or
                    // the word Last. Mapping a token by hand needs care to pick the intended
                    // member.
                    case 18: return _onLapCompletedCalled;
                    case 19: return _progressForward;
                    case 20: return _lastProgressForward;
                    case 21: return _progressForwardFarAway3;
                    case 22: return _progressForwardFarAway2;
                    case 23: return _progressForwardFarAway1;
                    case 24: return _ForwardPosFinishRace;
                    case 25: return lastForwardPosProgress;
                    case 26: return _wasOffTrack;
                    case 27: return _stuckOffTrack;
                    case 28: return _playingAudioOfftrack;
                    case 29: return _collidingProgress;
                    case 30: return _debugMeshCmpt;
                    case 31: return _skillComponent;
                    case 32: return _progressDif;
                    case 33: return _distanceDif;
                    case 34: return _moveDif;
                    case 35: return _totalProgressWithAutoPilotActived;
                    // Tokens 62 through 73 cover drift tuning and force-indicator values. Tokens
                    // 132 through 136 return the _default counterparts of several of these, so
                    // callers can compare current tuning with its default.
                    case 36: return DriftingAngleDetection;
                    case 37: return RollAngleDetection;
                    case 38: return _autopilotDisabledAfterStart;
                    case 39: return _countdownFinished;
                    case 40: return _countdownStarted;
                    case 41: return _revvingSoundOn;
                    case 42: return _rpm;
                    case 43: return _rpmFactor;
                    case 44: return _afkTime;
                    case 45: return _forceAutoPilot;
                    case 46: return _vfxManager;
                    case 47: return _raceManager;
                    case 48: return _timeInMilliseconds;
                    case 49: return _totalTimeInMilliseconds;
                    case 50: return _carInfo;
                    case 51: return _accelerationModifier;
                    case 52: return _acceleration;
                    case 53: return _braking;
                    case 54: return _maxSpeed;
                    case 55: return _grip;
                    case 56: return _GPMaxSpeed;
                    case 57: return _GPGrip;
                    case 58: return _previousTargetAverageSpeed;
                    case 59: return _revvingVar;
                    case 60: return _revvingSin;
                    case 61: return _revvingAngle;
                    case 62: return _maxForceDrifting;
                    case 63: return _minForceDrifting;
                    case 64: return _driftDirectionForce;
                    case 65: return _driftFactorTurn;
                    case 66: return _decreaseForceDriftingFactor;
                    case 67: return _increaseForceDriftingFactor;
                    case 68: return initialDriftAngle;
                    case 69: return initialRotationSetted;
                    case 70: return forceReseted;
                    case 71: return _futurForceIndicator1;
                    case 72: return _futurForceIndicator2;
                    case 73: return _futurForceIndicator3;
                    case 74: return _currentLap;
                    // Tokens 75 through 90 return the camera anchors and the references to wheels,
                    // chassis and exhaust effects. These are reference-type members, so the caller
                    // receives the same object the controller holds, not a boxed copy.
                    case 75: return CameraTarget;
                    case 76: return CameraLookAt;
                    case 77: return BehindDir;
                    case 78: return _distanceVfx;
                    case 79: return _vfxCameraTarget;
                    case 80: return FrontWheelsL;
                    case 81: return FrontWheelsR;
                    case 82: return RearWheelsL;
                    case 83: return RearWheelsR;
                    case 84: return Chassis;
                    case 85: return RearWheelLVfx;
                    case 86: return RearWheelRVfx;
                    case 87: return FrontWheelLVfx;
                    case 88: return FrontWheelRVfx;
                    case 89: return ExhaustVFxR;
                    case 90: return ExhaustVFxL;
                    case 91: return CurrentProg;
                    case 92: return _movingForward;
                    case 93: return _angleFrontWithBehindPos;
                    case 94: return _angleFrontWithBehindPosForRotation;
                    case 95: return _currentPercentRoll;
                    case 96: return _percentRoll;
                    case 97: return _angleWay;
                    case 98: return NewRotation;
                    case 99: return _currentPercentTilt;
                    // Tokens 100 through 131 mix race bookkeeping, camera effects, audio and
                    // spline geometry. The spline and position members here may also be reachable
                    // through the similarly named members at tokens 184 through 202 and 266
                    // through 268. The two groups are separate tokens, and nothing in this switch
                    // ties one to the other.
                    case 100: return _raceHistory;
                    case 101: return _carRMPEngine;
                    case 102: return _speedOnScreen;
                    case 103: return _timeOffTheTrack;
                    case 104: return _timeStayingAt0Speed;
                    case 105: return _cameraEffectShake;
                    case 106: return _cameraList;
                    case 107: return _cameraAllEffectList;
                    case 108: return _cameraEffectMagnification;
                    case 109: return _distanceCamVariable;
                    case 110: return _camSmoothing;
                    case 111: return _audioActorComponent;
                    case 112: return _currentAudioContainer;
                    case 113: return _carGoRotated;
                    case 114: return _shadow;
                    case 115: return _rangeOfSpeedGreaterThanStartRange;
                    case 116: return _distanceFromSpline;
                    case 117: return _roadLength;
                    case 118: return _tangentCurrentPoint;
                    case 119: return _tangentForwardPoint;
                    // Tokens 152 through 178 return visual-effect members. The tokens named
                    // Current return whichever trail, skidmark or camera effect is held in those
                    // members at the moment of the call. That may differ from the fixed left/right
                    // members listed just before them.
                    case 120: return _tangentForwardFarAwayPoint;
                    case 121: return _posFarAway1;
                    case 122: return _posFarAway2;
                    case 123: return _posFarAway3;
                    case 124: return _carDebugger;
                    case 125: return _currentRatioForRaceSimulatorResult;
                    case 126: return _currentTotalProgressForPosition;
                    case 127: return _currentTotalProgress;
                    case 128: return _targetIndexFromRaceSimResult;
                    case 129: return InTargetTimeCorrection;
                    case 130: return _pathIndicator;
                    case 131: return _OffRoadTracker;
                    case 132: return _defaultMaxForceDrifting;
                    case 133: return _defaultBraking;
                    case 134: return _defaultGPGrip;
                    case 135: return _defaultGPMaxSpeed;
                    case 136: return _defaultGrip;
                    case 137: return _playerAutoPilotargetTime;
                    case 138: return _newTargetTime;
                    case 139: return _lastPerfectTurnIndex;
                    case 140: return _isInPerfectTurn;
                    case 141: return _perfectTurnSuccess;
                    case 142: return _averageSpeedInPerfectTurn;
                    case 143: return TotalSpeedInPerfectTurn;
                    case 144: return NbSpeedInPerfectTurn;
                    case 145: return NbPerfectTurnSucceeded;
                    case 146: return NbTotalPerfectTurn;
                    case 147: return _driftBone;
                    case 148: return _turnIndex;
                    case 149: return _isInTurn;
                    case 150: return _currentTurn;
                    // From this token on, most names drop the leading underscore. Where such a
                    // member is a property, its getter runs on every lookup, including any
                    // computation it performs. Repeated polling therefore costs as much as calling
                    // the getter directly.
                    case 151: return progressInTurn;
                    case 152: return _vfxTrailOnRoadL;
                    case 153: return _vfxTrailOnRoadR;
                    case 154: return _vfxTrailOnAccelerationL;
                    case 155: return _vfxTrailOnAccelerationR;
                    case 156: return _vfxTSmokeOnStartL;
                    case 157: return _vfxTSmokeOnStartR;
                    case 158: return _vfxTrailOnBorderL;
                    case 159: return _vfxTrailOnBorderR;
                    case 160: return VfxPathSkidmark;
                    case 161: return _vfxSkidmarkL;
                    case 162: return _vfxSkidmarkR;
                    case 163: return _vfxCameraOnRoad;
                    case 164: return _vfxCameraOffRoad;
                    case 165: return _vfxGround;
                    case 166: return _vfxRedBackLightL;
                    case 167: return _vfxRedBackLightR;
                    case 168: return _vfxRedBackLightM;
                    case 169: return _vfxFrontLightR;
                    case 170: return _vfxFrontLightL;
                    case 171: return _vfxGroundLight;
                    case 172: return _vfxRedBackLightTrailL;
                    case 173: return _vfxRedBackLightTrailR;
                    case 174: return _vfxCurrentTrailL;
                    case 175: return _vfxCurrentTrailR;
                    case 176: return _vfxCurrentSkidmarkL;
                    case 177: return _vfxCurrentSkidmarkR;
                    case 178: return _vfxCurrentCamera;
                    case 179: return _magProgression;
                    case 180: return _magConstant;
                    case 181: return _magFactor;
                    case 182: return _usedAutoPilot;
                    case 183: return CachedTransform;
                    case 184: return SplineMiddle;
                    case 185: return TravelModeCurrent;
                    case 186: return SurfaceTypeCurrent;
                    case 187: return Speed;
                    case 188: return CurrentPos;
                    case 189: return Progress;
                    case 190: return LastProgress;
                    case 191: return StartProgress;
                    case 192: return DiffProgressFromFirst;
                    case 193: return MovementLerpModifier;
                    case 194: return RotationLerpModifier;
                    case 195: return LookForward;
                    case 196: return IsGoingForward;
                    case 197: return CurrentTargetPos;
                    case 198: return PointOnSpline;
                    case 199: return DistanceForwardFromTarget;
                    case 200: return ForwardPos;
                    case 201: return DistanceBeforeFromTarget;
                    case 202: return BeforePos;
                    case 203: return ForwardSpeed;
                    case 204: return ProjPoint;
                    case 205: return IsOffTheTrack;
                    case 206: return IsCarDrifting;
                    case 207: return IsCarBraking;
                    // Numbering continues from 238 to 240. A caller asking for 239 gets the null
                    // result from the earlier case, not one of the stat or tuning members around
                    // it.
                    case 208: return IsCarTakeOff;
                    case 209: return IsGoingBackToTheRoad;
                    case 210: return IsCollidingWithPlayer;
                    case 211: return _batchRender;
                    case 212: return _ghostRender;
                    case 213: return _ghostMask;
                    case 214: return TotalProgressWithAutoPilotActived;
                    case 215: return CollidingProgress;
                    case 216: return ShouldUpdate;
                    case 217: return IsPlayer;
                    case 218: return CountdownFinished;
                    case 219: return ForceAutoPilot;
                    case 220: return IsFastForwardUSed;
                    case 221: return IsPlayerControl;
                    case 222: return UseAI;
                    case 223: return IsCarSimulated;
                    case 224: return AccelatingPressed;
                    case 225: return IsAccelating;
                    case 226: return RaceTargetTime;
                    case 227: return TimeInMilliseconds;
                    case 228: return TotalTimeInMilliseconds;
                    case 229: return BestTimeInMilliseconds;
                    case 230: return CarInfo;
                    case 231: return CarId;
                    case 232: return ColorPreset;
                    case 233: return StatMaxSpeed;
                    case 234: return StatAcceleration;
                    case 235: return StatBraking;
                    case 236: return StatGrip;
                    case 237: return StatGripLap2;
                    case 238: return StatMaxForceDrift;
                    case 240: return Acceleration;
                    case 241: return Braking;
                    case 242: return MaxSpeed;
                    case 243: return Grip;
                    case 244: return MaxForceDrifting;
                    case 245: return ForceDrifting;
                    case 246: return DriftDirectionForce;
                    case 247: return DriftDirectionForceRotated;
                    // These two tokens return underscore-prefixed path members in the middle of
                    // the VfxPath range. A caller that expects every token between 273 and 283 to
                    // return a same-style member gets these instead at 279 and 280.
                    case 248: return minimumSpeedOffTheRoad;
                    case 249: return DecreaseForceDriftingFactor;
                    case 250: return IncreaseForceDriftingFactor;
                    case 251: return CurrentPercentOfForce;
                    case 252: return AngleOfTurn;
                    case 253: return ForceDriftingRatio;
                    case 254: return ForceIndicator;
                    case 255: return CurrentLap;
                    case 256: return CarStopped;
                    case 257: return DistanceCameraFollow;
                    case 258: return ShowTargetPointOnSpline;
                    case 259: return ShowTrajectoryOnSpline;
                    // Tokens 255 through 265 return lap, camera-follow distance, display flags and
                    // the engine-sound, tilt and speed-display members. These are read-only from
                    // here, because this method offers no way to write a value back.
                    case 260: return _cheatTrophy;
                    case 261: return TiltAngle;
                    case 262: return CarRMPEngine;
                    case 263: return ShowDebugSound;
                    case 264: return SpeedOnScreen;
                    case 265: return IndexCarStartPos;
                    case 266: return PosFarAway1;
                    case 267: return PosFarAway2;
                    case 268: return PosFarAway3;
                    case 269: return CurrentTotalProgressForPosition;
                    case 270: return CurrentTotalProgress;
                    case 271: return OffRoadTracker;
                    case 272: return AverageSpeedInPerfectTurn;
                    case 273: return VfxPathTrailOnRoad;
                    case 274: return VfxPathTrailOnAcceleration;
                    case 275: return VfxPathSmokeOnStart;
                    case 276: return VfxPathTrailOnBorder;
                    case 277: return VfxPathRedBackLight;
                    case 278: return VfxPathRedBackLightTrail;
                    case 279: return _vfxPathFrontLight;
                    case 280: return _vfxPathGroundLight;
                    case 281: return VfxPathCamera;
                    case 282: return VfxPathCameraOffRoad;
                    case 283: return VfxPathGround;
                    // Reached for any level-zero token outside the listed cases, including zero,
                    // negative numbers and anything above 283. Callers must catch
                    // FastAccessException, or ask only for known tokens, if an unexpected number
                    // should not abort them.
                    default: throw new FastAccessException(token);
                }
            }
            // Reached only on the base-class path or through the token-239 break. It returns
            // either the base class's answer or null.
            return value;
        }


        #endregion

        #endregion
    }
}
