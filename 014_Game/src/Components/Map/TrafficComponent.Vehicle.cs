/*
 * Drives one traffic car by chaining animation clips, one clip per route step. Spawn builds the
 * visual, asks Routes for a path and loads the animation binder. From then on, each clipEnd event
 * pops the finished step, picks and plays the next clip in _NextAnimInternal and checks emotes,
 * while clipStart snaps the root onto the new step. Each step is entered as occupied and the step
 * after it as reserved through Routes, and the step left behind is released only after the next
 * one is accepted. Repeated refusals lead to re-routing and finally to NeedDespawn, which
 * TrafficComponent acts on; CacheTask runs background work with a cancellation token.
 */
using Game.Components.DebugUtilities;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Emotes;
using Game.Components.Graphics._3D;
using Game.Components.Graphics.VFX;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Misc;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Map
{
    public partial class TrafficComponent : GameComponent
    {
		#region Class Cache

		/// <summary>
		/// Runs one action on a thread-pool task with its own cancellation token. Cancel signals
		/// the token and then blocks until the action returns, because the action only stops at the
		/// points where it checks the token. After Cancel the source is null, so Start does nothing
		/// from then on.
		/// </summary>
		private class CacheTask
		{
			#region Properties
			public System.Threading.CancellationToken CancelToken { get { return _cancelSource.Token; } }
			#endregion Properties
			public CacheTask()
			{
				_cancelSource = new System.Threading.CancellationTokenSource();
				_stopwatch = new System.Diagnostics.Stopwatch();
			}
			#region methods
			public async System.Threading.Tasks.Task Start(Action<System.Threading.CancellationToken> a)
			{
				if(_cancelSource != null && a != null)
				{					
					_stopwatch.Restart();
					_task = System.Threading.Tasks.Task.Factory.StartNew(() => a.Invoke(CancelToken));
					await _task;
					_stopwatch.Stop();
				}
			}
			public void Cancel()
			{
				if (_cancelSource != null)
				{
					_cancelSource.Cancel();
					//we can wait until we get our result. Task cannot really be cancelled in most situation.
					_task.Wait();
					_cancelSource.Dispose();
					_task.Dispose();
					_cancelSource = null;
					_task = null;
				}
			}			
			#endregion methods	
			#region Fields
			System.Threading.Tasks.Task _task;
			System.Threading.CancellationTokenSource _cancelSource;
			System.Diagnostics.Stopwatch _stopwatch;
			#endregion Fields
		}		

		#endregion Class Cache

		#region Class Vehicle

		/// <summary>
		/// Index is the slot TrafficComponent assigned, and it is the value Routes writes into tile
		/// reservation words.
		/// </summary>
		public class Vehicle : IDisposable, DebugComponent.IDebugHudText
        {
			#region Enum PathStep

			private enum	EPathStep
			{
				Normal,
				MustStop,
				Failed
			}

			#endregion Enum PathStep

			#region Constants

			private const string	VISUAL_CONTAINER	= "TrafficCars";

			// animation names
			private const string	CLIP_IDLE					= "idle";
			private const string	CLIP_FORWARD_ACCEL			= "forward_stop_to_constant";
			private const string	CLIP_FORWARD_NORMAL			= "forward_constant";
			private const string	CLIP_FORWARD_DECEL			= "forward_constant_to_stop";
			private const string	CLIP_FORWARD_ONE			= "forward_stop_to_stop";
			private const string	CLIP_LEFT_ACCEL				= "leftturn_stop_to_constant";
			private const string	CLIP_LEFT_NORMAL			= "leftturn_constant";
			private const string	CLIP_LEFT_DECEL				= "leftturn_constant_to_stop";
			private const string	CLIP_RIGHT_ACCEL			= "rightturn_stop_to_constant";
			private const string	CLIP_RIGHT_NORMAL			= "rightturn_constant";
			private const string	CLIP_RIGHT_DECEL			= "rightturn_constant_to_stop";
			private const string	CLIP_UTURN_ACCEL			= "uturn_left_stop_to_constant";
			private const string	CLIP_UTURN_ONE				= "uturn_left_stop_to_stop";

			private const Single	TILE_SIZE					= 0.5f;

			private const Single	TILE_OFFSET					= 0.15f; // have to make a better offset calculation...

			/// <summary>
			/// Seconds before _NextAnim retries after a refused step. With MAX_PATH_FAILS at 40,
			/// the first re-route comes after 41 retries, roughly two seconds.
			/// </summary>
			private const double	ANIM_RETRY_DELAY			= 0.05;

			/// <summary>
			/// _FailPath re-routes after more than MAX_PATH_FAILS refusals in a row; once the
			/// number of re-routes exceeds MAX_FAILS, the vehicle reports NeedDespawn.
			/// </summary>
			private const Int32		MAX_PATH_FAILS				= 40;
			private const Int32		MAX_FAILS					= 5;

			/// <summary>
			/// Root rotations for the four headings, applied in _UpdateRoot.
			/// </summary>
			private static readonly Quaternion	ROT_NONE	= Quaternion.FromAngleAxis(Angle.FromDegrees(000), Vector3.Up);
			private static readonly Quaternion	ROT_LEFT	= Quaternion.FromAngleAxis(Angle.FromDegrees(090), Vector3.Up);
			private static readonly Quaternion	ROT_RIGHT	= Quaternion.FromAngleAxis(Angle.FromDegrees(-90), Vector3.Up);
			private static readonly Quaternion	ROT_UTURN	= Quaternion.FromAngleAxis(Angle.FromDegrees(180), Vector3.Up);

			#endregion Constants

			#region Fields

			private TrafficComponent owner;
			private Int32				_index;
			private Routes				_routes				= null;
			private Car					_data				= null;
			private Single				_topSpeed			= 0f;

			private GameObject			_root				= null;
			private GameObject			_visual				= null;
			private AnimationBinderComponent	_animCmp		= null;
			private GameObject			_frontLeftWheel		= null;
			private GameObject			_frontRightWheel	= null;
			private GameObject			_rearWheels			= null;

			private VehicleLodBatchingComponent  _frontLeftWheelComponent = null;
			private VehicleLodBatchingComponent  _frontRightWheelComponent = null;
			private VehicleLodBatchingComponent  _rearWheelsComponent = null;

			private GameObject			_emoteObj			= null;
			private GameObject			_lRearWheelVfx = null;
			private GameObject			_rRearWheelVfx	= null;
			private GameObject			_emoteVfx		= null;

			/// <summary>
			/// _desiredSpeed is recomputed in _CalcAnimSpeed; _speedLimit is written by the
			/// EnterPath call for the reserved step.
			/// </summary>
			private Single				_desiredSpeed		= 0f;
			private Single				_speedLimit			= 0f;
			private Routes.Path			_path				= null;
			/// <summary>
			/// The step just popped by _NextPath; _ValidatePath releases it once the next step has
			/// been entered.
			/// </summary>
			private Routes.PathVec		_oldPathVec			= null;

			/// <summary>
			/// _numFails counts refused steps since the last accepted one; _numTotalFails counts
			/// re-routes and drives NeedDespawn.
			/// </summary>
			private Int32				_numFails			= 0;
			private Int32				_numTotalFails		= 0;

			/// <summary>
			/// Each pause source has its own flag; _CalcAnimSpeed checks them in priority order:
			/// global, bubble, emote.
			/// </summary>
			private Boolean				_pausedByEmote		= false;
			private Boolean				_pausedByBubble		= false;
			private Boolean				_pausedGlobally		= false;

			private Character			_character			= null;

			private ColorCustomizationComponent _colour		= null;

			private EmoteManagerComponent.EmoteInfo _emote = null;
            private EmoteFlavour _emoteFlavour = null;

            private DateTime _nextEmote;

			/// <summary>
			/// _waited makes a vehicle stopped at a crossroad pause once before entering.
			/// _wasStopped tells whether the last clip ended at rest, which selects between
			/// accelerating and constant clips.
			/// </summary>
			private Boolean				_waited				= true;
			private Boolean				_wasStopped			= true;
			private Single				_speedModifier		= 1f;

			/// <summary>
			/// Wheel spin state for the batched wheel meshes; _NextAnim updates it only when it may
			/// have changed.
			/// </summary>
			private Boolean          _wheelSpinningStopped = true;
			private Boolean          _wheelSpinningStopping = false;
			private Boolean          _wheelSpinningStarting = false;

			private Boolean 			_findEmote 			= true;
			#endregion Fields

			#region Static Members

			private static String[]		ANIM_FILES	= new String[] { "3d/Animations/Tycoon_Cars/Car_behaviors_anim.bdae" };

			#endregion Static Members

			#region Properties

			private TrafficParameters			_Params
			{
				get { return Traffics.Params; }
			}
			private ColorCustomizationComponent	_Colour
			{
				get { return _colour ?? (_colour = _visual.FindComponent<ColorCustomizationComponent>(GameExt.FindDirection.Leaf)); }
			}
			private EmoteManagerComponent		_EmoteMgr
			{
				get { return EmoteManagerComponent.SafeLoader.GetInst(owner); }
			}

			internal TrafficComponent			Owner
			{
				get { return owner; }
			}

			internal Single	CurrentSpeed
			{
				// With an animation binder, the live time scale is the speed; without one, it
				// falls back to the last desired speed capped by the limit.
				get { return _animCmp?.TimeScale ?? Math.Min(_desiredSpeed, _speedLimit); }
			}
			internal Routes.Path	Path
			{
				get { return _path; }
			}

			internal Character	Character
			{
				get { return _character ?? _GetCharacter(); }
			}
			
			public Int32	Index
			{
				get { return _index; }
			}
			public Car	Data
			{
				get { return _data; }
			}
			public Boolean	IsSpawned
			{
				get { return _visual != null; }
			}
			public Boolean	IsValid
			{
				// A vehicle whose binder is missing or has no clips is not valid, and _AddVehicle
				// discards such a vehicle right after Spawn.
				get { return _animCmp != null; }
			}
			public Boolean IsPaused
			{
				get { return _animCmp == null || _animCmp.TimeScale <= 0f; }
			}
			public GameObject Visual
			{
				get { return _visual; }
			}
			public MapComponent.Position	ListenerPosition
			{
				get { return _GetListenerPosition(); }
			}
			public GameObject EmoteBubbleAnchor{
				get{ return _emoteObj ?? _visual ?? _root;}
			}
			public Boolean HasEmote{
				get{ return _emote != null; }
			}
            public IEmote Emote
            {
                get
                {
                    return _emote;
                }
            }
            
            public Boolean IsAutoEmoteEnabled{
				get{ return _findEmote;}
			}
			public Boolean	NeedDespawn
			{
				// Becomes true after repeated failed re-routing or through _AutoFail;
				// TrafficComponent disposes such vehicles in its update.
				get { return _numTotalFails > MAX_FAILS; }
			}
			public Boolean	HasPath
			{
				get { return _path != null && _path.Count > 0; }
			}
			public Boolean	IsOnPredefinedPath
			{
				get { return HasPath ? _path.First.IsPredefined : false; }
			}
			public Boolean	HasPredefinedPath
			{
				// True when any remaining step belongs to a predefined path; TrafficComponent uses
				// this to despawn vehicles before paths are reloaded.
				get { return HasPath ? _path.Vecs.Count(s => s.IsPredefined == true) > 0 : false; }
			}
			//Fields
			Object _mutex = new object();
			#endregion Properties
			#region Constructors
			public Vehicle(TrafficComponent owner, Int32 index, Routes routes, Car data)
			{
				this.owner				= owner;
				this._index				= index;
				this._routes			= routes;
				this._data				= data;
				this._topSpeed			= this._data.TrafficSpeed;
			}
			#endregion Constructors

			#region Methods
			/// <summary>
			/// Releases route reservations and destroys the visual under the same lock that the
			/// animation events take, so no clip event can run in between.
			/// </summary>
			public void	Dispose()
			{
				lock (_mutex)
				{
					this._DisposePath();
					if (IsSpawned)
					{
						Despawn();
					}
				}
				this._routes		= null;
				this._data			= null;
				this._path			= null;
				this._character		= null;
				this._colour		= null;
			}
			#region private
			/// <summary>
			/// Keeps all traffic visuals under one unsaved container below the world root, creating
			/// it on first use.
			/// </summary>
			private GameObject	_GetVisualParent()
			{
				var folder		= owner.World.Root.GetChildByName(VISUAL_CONTAINER, false);
				if (folder == null)
				{
					folder		= owner.World.Root.AddGameObject((TObject)null, VISUAL_CONTAINER);
					folder.CanSave	= false;
				}
				return folder;
			}
			/// <summary>
			/// Jumps straight past MAX_FAILS, so NeedDespawn becomes true at once.
			/// </summary>
			private void	_AutoFail()
			{
				this._numTotalFails	= MAX_FAILS + 1;
			}
			/// <summary>
			/// Reuses an existing binder or adds one loaded with ANIM_FILES; baking is requested
			/// only for more than one file. A ClipCount of -1 means the clips are not loaded yet,
			/// so setup waits for OnLoaded; a count of 0 drops the binder, which leaves IsValid
			/// false.
			/// </summary>
			private void	_LoadAnim()
			{
				if (_visual != null)
				{
					_animCmp	= _visual.GetComponent<AnimationBinderComponent>();
					 if (_animCmp == null)
					{
						_animCmp					= _visual.AddComponent<AnimationBinderComponent>();
						if (_animCmp != null)
						{
							_animCmp.Filenames		= new List<String>(ANIM_FILES);
							if (ANIM_FILES.Length > 1)
							{
								_animCmp.ForcedBaseBakedName = "CarTraffic/baked_anim";
								_animCmp.Bake();
							}
						}
					}
					if (_animCmp != null)
					{
						if (_animCmp.ClipCount == -1)
						{
							_animCmp.OnLoaded	+= _AnimLoaded;
						}
						else if (_animCmp.ClipCount > 0)
						{
							_AnimLoaded(true);
						}
						else
						{
							_animCmp			= null;
						}
					}
				}
			}
			/// <summary>
			/// Starts with TimeScale 0 and no looping: each clip plays once and its clipEnd event
			/// triggers the next step, while _PlayAnim sets the real rate through _CalcAnimSpeed.
			/// </summary>
			private void	_AnimLoaded(Boolean loaded)
			{
				_animCmp.OnLoaded		-= _AnimLoaded;
				_animCmp.EventHandlers	+= _AnimEvent;
				_animCmp.Loop			= false;
				_animCmp.TimeScale		= 0f;
				_NextAnim();
			}
			private void	_UnloadAnim()
			{
				if (_animCmp != null)
				{
					_animCmp.OnLoaded		-= _AnimLoaded;
					_animCmp.EventHandlers	-= _AnimEvent;
				}
			}

			private void	_IncSpeed()
			{
				_Params.IncProgressiveSpeed(ref _speedModifier);
			}
			private void	_DecSpeed()
			{
				_Params.DecProgressiveSpeed(ref _speedModifier);
			}
			/// <summary>
			/// Runs the step logic, then refreshes the wheel meshes when the wheels were stopped,
			/// are about to start, or the stopped state changed. Wheels spin while moving, and also
			/// during a clip that starts from rest.
			/// </summary>
			private void _NextAnim()
			{
				var changed = _NextAnimInternal();
				if(_wheelSpinningStopped || _wheelSpinningStarting || changed)
				{
					_wheelSpinningStopped = false;
					if (_frontLeftWheelComponent != null)
					{
						var setting = _frontLeftWheelComponent.CategorySetting as VehicleLodBatchingComponent.CategorySettingWheel_cl;
						setting.Spin = !_wasStopped || _wheelSpinningStarting;
						_frontLeftWheelComponent.TransferMesh();
					}
					if (_frontRightWheelComponent != null)
					{
						var setting = _frontRightWheelComponent.CategorySetting as VehicleLodBatchingComponent.CategorySettingWheel_cl;
						setting.Spin = !_wasStopped || _wheelSpinningStarting;
						_frontRightWheelComponent.TransferMesh();
					}
					if (_rearWheelsComponent != null)
					{
						var setting = _rearWheelsComponent.CategorySetting as VehicleLodBatchingComponent.CategorySettingWheel_cl;
						setting.Spin = !_wasStopped || _wheelSpinningStarting;
						_rearWheelsComponent.TransferMesh();
					}

					_wheelSpinningStarting = false;
				}
			}
			/// <summary>
			/// Plans the clip for the step at the head of the path. A vehicle stopped at a
			/// crossroad first waits a random delay. It must then enter First as occupied, where a
			/// refusal counts as a failure and retries shortly, and it tries to reserve Second. A
			/// refused reservation (resFail) means the clip has to end at rest. Returns whether the
			/// stopped state changed or the wheels are starting.
			/// </summary>
			private Boolean _NextAnimInternal()
			{
				var	cached	= _wasStopped;
				if (HasPath == true)
				{
					var	v1	= _path.First;
					var v2	= _path.Second;
					var resFail	= false;
					// Example: MinStopDelay 0.5 s, MaxStopDelay 1.5 s and a roll of 0.25 give a
					// wait of 0.75 s. _waited lets the rescheduled call pass this check, and it is
					// reset just below.
					if (_wasStopped && _waited == false && v1.IsCrossroad == true)
					{
						var	min	= _Params.MinStopDelay.TimeSpan.TotalSeconds;
						var	max	= _Params.MaxStopDelay.TimeSpan.TotalSeconds;
						var	del	= (max - min) * owner.Rng.NextDouble() + min;
						owner.ScheduleUpdate(del, _NextAnim);
						_waited		= true;
						if (_wheelSpinningStopping)
						{
							_wheelSpinningStopped	= true;
							_wheelSpinningStopping	= false;
							return true;
						}
						_wheelSpinningStopping	= false;
						return false;
					}
					_waited	= false;
					_wheelSpinningStopping	= false;
					// The current step must be occupied before any clip plays; a refusal leaves
					// the vehicle where it is and retries after ANIM_RETRY_DELAY.
					if (_routes.EnterPath(this, v1, false) == false)
					{
						_FailPath();
						owner.ScheduleUpdate(ANIM_RETRY_DELAY, _NextAnim);
						return false;
					}
					// resFail means the vehicle may not drive on into Second when this clip ends,
					// so the clip chosen below must finish at rest or not start.
					if (_routes.EnterPath(this, v2, true, out _speedLimit) == false && v2.IsPredefined == false)
					{
						resFail	= true;
					}
					switch (v1.man)
					{
						case EManoeuvre.Straight:
							// A straight step followed by another straight one picks among four
							// clips: stop-to-stop when starting from rest into a refused step,
							// accelerate from rest, decelerate before a refused step, or cruise.
							if (v2.man == EManoeuvre.Straight)
							{
								if (_wasStopped && resFail)
								{
									_PlayAnim(CLIP_FORWARD_ONE);
									_wheelSpinningStopping	= true;
									_wheelSpinningStarting	= true;
								}
								else if (_wasStopped)
								{
									_IncSpeed();
									_PlayAnim(CLIP_FORWARD_ACCEL);
									_wasStopped	= false;
								}
								else if (resFail)
								{
									_DecSpeed();
									_PlayAnim(CLIP_FORWARD_DECEL);
									_wasStopped	= true;
									_wheelSpinningStopping	= true;
									_wheelSpinningStarting	= true;
								}
								else
								{
									_IncSpeed();
									_PlayAnim(CLIP_FORWARD_NORMAL);
								}
							}
							else
							{
								// A straight step followed by a turn always ends at rest, so a
								// turn starts from a standstill.
								if (_wasStopped)
								{
									_PlayAnim(CLIP_FORWARD_ONE);
									_wheelSpinningStopping	= true;
									_wheelSpinningStarting	= true;
								}
								else
								{
									_DecSpeed();
									_PlayAnim(CLIP_FORWARD_DECEL);
									_wasStopped	= true;
									_wheelSpinningStopping	= true;
									_wheelSpinningStarting	= true;
								}
							}
							break;
						case EManoeuvre.LeftTurn:
							// A turn never starts into a refused reservation: the step counts as
							// failed and is retried while the vehicle stays on its current step.
							if (resFail)
							{
								_FailPath();
								owner.ScheduleUpdate(ANIM_RETRY_DELAY, _NextAnim);
								_wheelSpinningStopping	= true;
								return true;
							}
							else
							{
								if (_wasStopped)
								{
									_PlayAnim(CLIP_LEFT_ACCEL);
								}
								else
								{
									_PlayAnim(CLIP_LEFT_NORMAL);
								}
								_IncSpeed();
								_wasStopped	= false;
							}
							break;
						case EManoeuvre.RightTurn:
							if (resFail)
							{
								_FailPath();
								owner.ScheduleUpdate(ANIM_RETRY_DELAY, _NextAnim);
								_wheelSpinningStopping	= true;
								return true;
							}
							else
							{
								if (_wasStopped)
								{
									_PlayAnim(CLIP_RIGHT_ACCEL);
								}
								else
								{
									_PlayAnim(CLIP_RIGHT_NORMAL);
								}
								_IncSpeed();
								_wasStopped	= false;
							}
							break;
						case EManoeuvre.UTurn:
							// A U-turn is still played when the next step is refused, using the
							// clip that ends at rest.
							if (resFail)
							{
								_PlayAnim(CLIP_UTURN_ONE);
								_wasStopped	= true;
								_wheelSpinningStopping	= true;
								_wheelSpinningStarting	= true;
							}
							else
							{
								_PlayAnim(CLIP_UTURN_ACCEL);
								_IncSpeed();
								_wasStopped	= false;
							}
							break;
						// Steps of a predefined path play the clip named by their segment, falling
						// back to idle.
						case EManoeuvre.SPECIAL:
							_IncSpeed();
							_PlayAnim(v1.GetAltClipName());
							_wasStopped	= false;
							break;
					}
					// Reached only when a clip was started: releases the step left behind and
					// resets the failure counters.
					_ValidatePath();
				}
				return cached != _wasStopped || _wheelSpinningStarting;
			}

			/// <summary>
			/// Carries any overshoot of the finished clip into the new one: at TimeMS 1030 with a
			/// 1000 ms clip, the new clip starts at 30 ms; a clip not yet finished gives a start at
			/// 0.
			/// </summary>
			private void	_PlayAnim(String clipName)
			{
				var	time	= _animCmp.TimeMS;
				var	dur		= _animCmp.CurrentClipLength;
				var	rem		= Math.Max(0, time - dur);

				_animCmp.CurrentClipName	= clipName;
				_animCmp.TimeMS				= rem;

				_CalcAnimSpeed();
			}

			/// <summary>
			/// Sets the playback rate from the highest-priority source: global pause, bubble speed,
			/// emote speed (a negative value means unset), the debug speeds, and finally zoom *
			/// _speedModifier * _topSpeed capped by _speedLimit. For zoom 0.8, modifier 1 and top
			/// speed 1.5 the product is 1.2, and a limit of 1 caps it to 1.
			/// </summary>
			private void	_CalcAnimSpeed()
			{
				if (_animCmp == null)
				{
					return;
				}

				if (_pausedGlobally)
				{
					_animCmp.TimeScale	= 0f;
				}
				else if (_pausedByBubble == true && _emoteFlavour != null && _emoteFlavour.GetBubbleSpeed() >= 0f)
				{
					_animCmp.TimeScale	= _emoteFlavour.GetBubbleSpeed();
				}
				else if (_pausedByEmote == true && _emoteFlavour != null && _emoteFlavour.GetTrafficSpeed() >= 0f)
				{
					_animCmp.TimeScale	= _emoteFlavour.GetTrafficSpeed();
				}
				else if (DBG_OriginalTrafficSpeed == true)
				{
					_animCmp.TimeScale	= 1f;
				}
				else if (DBG_SlowMotionTrafficSpeed == true)
				{
					_animCmp.TimeScale	= 0.1f;
				}
				else
				{
					var mainCam		= owner.World?.MainCamera;
					var cameraBeh	= (mainCam != null ? mainCam.GameObject.Components.OfType<BaseCameraBehavior>().FirstOrDefault(b => b.Enabled) : null);

					var	zoom		= 1f;
					if (mainCam != null && cameraBeh != null)
					{
						zoom	= _Params.CalcZoom(mainCam.Magnification, cameraBeh.MagnificationMin, cameraBeh.MagnificationMax);
					}

					_desiredSpeed		= zoom * _speedModifier * _topSpeed;
					_animCmp.TimeScale	= Math.Min(_desiredSpeed, _speedLimit);
				}
			}

			private void	_AnimEvent(object sender, AnimatorEventArgs e)
			{
				// Runs under _mutex so Dispose cannot tear the route down in the middle of a step.
				// At clip end the path is advanced first, so _NextAnim plans from the new head.
				lock (_mutex)
				{
					if (e.Name == "clipEnd")
					{
						_NextPath();
						_NextAnim();
						_NextEmote();
					}
					else if (e.Name == "clipStart")
					{
						_UpdateRoot();
					}
				}
			}

			private void	_EmotePause()
			{
				_pausedByEmote	= true;
				_CalcAnimSpeed();
			}
			private void	_EmoteResume()
			{
				_pausedByEmote	= false;
				_CalcAnimSpeed();
			}

			internal void	BubblePause()
			{
				_pausedByBubble	= true;
				_CalcAnimSpeed();
			}
			internal void	BubbleResume()
			{
				_pausedByBubble	= false;
				_CalcAnimSpeed();
			}

			internal void	Pause(Boolean pause)
			{
				_pausedGlobally	= pause;
				_CalcAnimSpeed();
			}

			/// <summary>
			/// Places the root on the tile of the current step, rotated to its heading and shifted
			/// within the tile by heading. The visual's local transform is reset so the clip
			/// animates relative to the root.
			/// </summary>
			private void	_UpdateRoot()
			{
				var	v	= _path.First;

				var	pos	= v.ToVec();
				switch (v.dir)
				{
					case EDirection.NorthEast:	_root.WorldRotation = ROT_NONE;	pos.X -= TILE_OFFSET;			break;
					case EDirection.NorthWest:	_root.WorldRotation = ROT_LEFT;	pos.Z -= 0.35f; break;
					case EDirection.SouthEast:	_root.WorldRotation = ROT_RIGHT;pos.X -= 0.5f;	pos.Z -= TILE_OFFSET; break;
					case EDirection.SouthWest:	_root.WorldRotation = ROT_UTURN;pos.X -= 0.35f; pos.Z -= 0.5f; break;
				}
				_root.WorldPosition		= pos;
				_visual.LocalPosition	= Vector3.Zero;
				_visual.LocalRotation	= Quaternion.Identity;
			}
			internal void	UpdateColour()
			{
				_Colour?.UpdateBatchedColor(_data.Id, owner.Customization);
			}
			/// <summary>
			/// Leaves _path null and marks the vehicle for despawn when the canvas is gone or the
			/// ground is not valid; Spawn checks for the null path and stops there.
			/// </summary>
			private void	_CalcPath(MapComponent.Position p)
			{
				if (_routes.Canvas == null) // in case the vehicle takes too long to calculate initial position
				{
					_AutoFail();
				}
				else if (owner.World.GetGround().IsCurrentValid == false)
				{
					_AutoFail();
				}
				else
				{
					_path				= _routes.CalcPath(p);
					_path.Reserve(this);
					_DEBUG_PrintPath(_path);
				}
			}
			/// <summary>
			/// Frees the predefined segments held by the old route, builds a new route from its
			/// head, and reserves the new segments.
			/// </summary>
			private void	_CalcPath()
			{
				_path.Free();
				_path				= _routes.CalcPath(_path);
				_path.Reserve(this);
				_DEBUG_PrintPath(_path);
			}

			/// <summary>
			/// Keeps the popped step so _ValidatePath can release it. When only one step is left,
			/// the route is rebuilt so that Second exists for the next planning step.
			/// </summary>
			private void	_NextPath()
			{
				_oldPathVec			= _path.First;
				_path.Pop();
				if (_path.Count == 1)
				{
					_CalcPath();
				}
			}
			/// <summary>
			/// The first re-route comes after 41 refusals. _numFails is then set to 20, so each
			/// later re-route needs another 21 refusals. The reservation on Second is released
			/// before re-routing. Once _numTotalFails passes MAX_FAILS, no more re-routes happen
			/// and NeedDespawn turns true.
			/// </summary>
			private void	_FailPath()
			{
				if (++_numFails > MAX_PATH_FAILS)
				{
					if (++_numTotalFails <= MAX_FAILS)
					{
						_routes.ExitPath(this, _path.Second);
						_CalcPath();
						_numFails		= 20;
					}
				}
			}

			/// <summary>
			/// isDisposing skips the wheel VFX, which reads the current path step.
			/// </summary>
			private void	_ValidatePath(Boolean isDisposing = false)
			{
				if (isDisposing == false)
				{
					_ShowWheelVFX(_path.First.coords.TileInfo,_oldPathVec?.coords.TileInfo);
				}
				if(_oldPathVec != null)
				{
					_routes.ExitPath(this, _oldPathVec);
					_oldPathVec	= null;
				}
				_numFails			= 0;
				_numTotalFails		= 0;
			}
			/// <summary>
			/// Releases every step this vehicle may hold (the one left behind, the current one and
			/// the reserved one) and frees any predefined segments in the route.
			/// </summary>
			private void	_DisposePath()
			{
				_ValidatePath(isDisposing: true);
				if (_path == null)
				{
					return;
				}
				_routes.ExitPath(this, _path.First);
				_routes.ExitPath(this, _path.Second);
				_path.Free();
				_path = null;
			}

			private void	_HideAllVFX()
			{
				var	vfxMgr	= owner.World.GetGlobalComponent<VFXManager>();
				if (vfxMgr != null)
				{
					vfxMgr.UnSpawn(ref _lRearWheelVfx);
					vfxMgr.UnSpawn(ref _rRearWheelVfx);
					vfxMgr.UnSpawn(ref _emoteVfx);
				}
				_lRearWheelVfx = null;
				_rRearWheelVfx = null;
				_emoteVfx = null;
			}
			/// <summary>
			/// Respawns the rear-wheel effects when the tile's driving effect changes or the left
			/// effect is missing or disabled; a tile without an effect path only removes them.
			/// </summary>
			private void	_ShowWheelVFX(GroundComponent.TileInfo newTile, GroundComponent.TileInfo oldTile)
			{
				var newPath	= newTile?.Layer1?.OnDriveVfxPath;
				var oldPath = oldTile?.Layer1?.OnDriveVfxPath;
				if(newPath != oldPath || _lRearWheelVfx?.Enabled != true)
				{
					var	vfxMgr	= owner.World.GetGlobalComponent<VFXManager>();
					if (vfxMgr != null)
					{
						if (_lRearWheelVfx != null && _rRearWheelVfx != null)
						{
							vfxMgr.UnSpawn(ref _lRearWheelVfx);
							vfxMgr.UnSpawn(ref _rRearWheelVfx);
						}
						if (!String.IsNullOrEmpty(newPath)){
							_lRearWheelVfx = vfxMgr.SpawnVFXOnObject(_rearWheels, newPath, loop: true, offset: new Vector3(0.0836921f, 0, 0), destroyOption: VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, options: CreateOptions.CDIsLocalEnabled);
							_rRearWheelVfx = vfxMgr.SpawnVFXOnObject(_rearWheels, newPath, loop: true, offset: new Vector3(-0.0836921f, 0, 0), destroyOption: VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, options: CreateOptions.CDIsLocalEnabled);
						}
					}
				}
			}
			private void	_ShowEmoteVFX(String vfxPath){
				var	vfxMgr	= owner.World.GetGlobalComponent<VFXManager>();
				if (vfxMgr != null)
				{
					if (_emoteVfx != null)
					{
						vfxMgr.UnSpawn(ref _emoteVfx);
					}
					if (!String.IsNullOrWhiteSpace(vfxPath))
					{
						_emoteVfx = vfxMgr.SpawnVFXOnObject(this._visual, vfxPath, loop: true, offset: new Vector3(), destroyOption: VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd, options: CreateOptions.CDIsLocalEnabled);
					}
				}
			}

			/// <summary>
			/// Picks, once, a random enabled character tied to this car, or the default character
			/// when there is none.
			/// </summary>
			private Character	_GetCharacter()
			{
				if (_character == null)
				{
					var list = Characters.Table.Where(c => c.Car == _data && c.IsEnabled).ToList();
					if (list.Count > 1)
					{
						_character	= list[owner.Rng.Next(list.Count)];
					}
					else if (list.Count == 1)
					{
						_character	= list[0];
					}
					else
					{
						_character	= Character.Default;
					}
				}
				return _character;
			}

			private MapComponent.Position	_GetListenerPosition()
			{
				if (HasPath)
				{
					return _path.First.ToPos();
				}
				return MapComponent.Vec2Pos(this.EmoteBubbleAnchor.WorldPosition, MapComponent.Position.RoundingMethod.Floor);
			}

			/// <summary>
			/// Runs only while auto emotes are on. A held emote is handed back once the vehicle's
			/// position no longer satisfies it; otherwise a new emote is requested when the
			/// cooldown has passed. Both branches restart the cooldown.
			/// </summary>
			private void	_NextEmote()
			{
				if(_findEmote)
				{
					if (_emote != null)
					{
						if (_emote.SatisfyPosition(ListenerPosition) == false)
						{
							_EmoteMgr?.ReturnEmote(this);
							SetEmote(null);
							_nextEmote	= ServerTime.Now.Add(Game.Data.Emotes.Params.VehicleCooldown.TimeSpan);
						}
					}
					else if (_nextEmote.IsFutur() == false)
					{
						_EmoteMgr?.FindEmote(this);
						_nextEmote	= ServerTime.Now.Add(Game.Data.Emotes.Params.VehicleCooldown.TimeSpan);
					}
				}
			}
			private void	_ClearEmote()
			{
				if (_emote != null)
				{
					_EmoteMgr?.ReturnEmote(this);
					SetEmote(null);
				}
			}
			#endregion private
			#region internal
			internal void SetAutoEmote(Boolean e) =>
				_findEmote = e;

			internal void EnableAutoEmote() =>
			  _findEmote = true;

			internal void DisableAutoEmote() =>
				_findEmote = false;


			/// <summary>
			/// Only two transitions happen: clearing a held emote, or setting one when none is
			/// held. A new emote passed while one is held, or null while none is held, changes
			/// nothing, and nothing happens without an anchor object.
			/// </summary>
			internal void	SetEmote(EmoteManagerComponent.EmoteInfo emote)
			{
				if (EmoteBubbleAnchor != null)
				{
					if (emote == null && _emote != null)
					{
						_emote = null;
                        _emoteFlavour = null;

						BubbleManager.SetBubble(EmoteBubbleAnchor, null);
						_ShowEmoteVFX(null);
						_EmoteResume();
					}
					else if (emote != null && _emote == null)
					{
						_emote = emote;
                        _emoteFlavour = emote.Data.GetFlavour(this, emote.GetBroadcaster());
						_EmotePause();
						_ShowEmoteVFX(_emoteFlavour.GetIdleVFXPath());
						BubbleManager.SetBubble(EmoteBubbleAnchor, new EmoteBubble(this, _emote, _emoteFlavour));
					}
				}
			}
			internal void	FocusEmote()
			{
				// Requires a held emote, since it reads _emoteFlavour.
				String open = _emoteFlavour.GetOpenVFXPath();
				if(!String.IsNullOrWhiteSpace(open)){
					_ShowEmoteVFX(open);
				}
			}
			internal void	ConsumeEmote(Boolean result)
			{
				_EmoteMgr?.ConsumeEmote(this, result);
				SetEmote(null);
			}
			#endregion internal
			#region public
			public void	Spawn(MapComponent.Position p)
			{
				// Clears any previous visual and route first, so Spawn can be called again on the
				// same vehicle. The route starts at p, and the first _NextPath pops that spawn
				// step, so the root is placed on the step after it.
				Despawn();
				_DisposePath();
				var tobject	= TObject.FromFile(_data.TrafficModelPath, null);
				_root		= _GetVisualParent().AddGameObject((TObject)null, $"TrafficCar_{Index}", options: CreateOptions.CDIsEditorCreated);
				_visual	= _root.AddGameObject(tobject, null, MapComponent.Pos2Vec(p));

				_frontLeftWheel		= _visual.FindObject("Root/Drift_CTRL/Front_Left_Wheel_CTRL/wheel_L");
				_frontRightWheel	= _visual.FindObject("Root/Drift_CTRL/Front_Right_Wheel_CTRL/wheel_R");
				_rearWheels			= _visual.FindObject("Root/Drift_CTRL/wheel_rear");

				if (_frontLeftWheel != null)
					_frontLeftWheelComponent = _frontLeftWheel.FindComponents<VehicleLodBatchingComponent>(GameExt.FindDirection.Leaf).Where(c => c.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.Wheel).FirstOrDefault();
				if (_frontRightWheel != null)
					_frontRightWheelComponent = _frontRightWheel.FindComponents<VehicleLodBatchingComponent>(GameExt.FindDirection.Leaf).Where(c => c.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.Wheel).FirstOrDefault();
				if (_rearWheels != null)
					_rearWheelsComponent = _rearWheels.FindComponents<VehicleLodBatchingComponent>(GameExt.FindDirection.Leaf).Where(c => c.BatchCategory == VehicleLodBatchingManager.BatchCategory_e.Wheel).FirstOrDefault();

				// Falls back to the model root when the model has no dedicated bubble anchor.
				_emoteObj = _visual.FindObject("Root/Drift_CTRL/InfoBubble") ?? _visual.FindObject("Root");

				_root.CanSave	= false;
				_CalcPath(p);
				if (_path == null)
				{
					return;
				}
				_NextPath();
				_UpdateRoot();
				_LoadAnim();
				UpdateColour();
				_DEBUG_StartDebug();
			}
			private void Despawn()
			{
				// The emote is cleared before the visual is destroyed, because clearing uses the
				// bubble anchor, which points into the visual.
				_DEBUG_StopDebug();
				_HideAllVFX();
				_ClearEmote();
				_UnloadAnim();
				_root?.Destroy();
				_root		= null;
				_visual		= null;
				_animCmp	= null;

				_frontLeftWheel	= null;
				_frontRightWheel	= null;
				_rearWheels	= null;
				_frontLeftWheelComponent = null;
				_frontRightWheelComponent = null;
				_rearWheelsComponent = null;

				_emoteObj	= null;
			}

			public void	Show()
			{
				if (_visual != null)
				{
					_visual.Enabled = true;
				}
				_DEBUG_StartDebug();
			}
			public void	Hide()
			{
				_DEBUG_StopDebug();
				if (_visual != null)
				{
					_visual.Enabled = false;
				}
			}

            public override String ToString() => $"Idx={Index}, Car={_data?.Id}";

			#endregion public
			#endregion Methods

			#region Debug
			String _DEBUG_Name { get { return $"traffic_vehicle_{Index}"; } }

			String DebugComponent.IDebugHudText.DEBUG_Text { get => _DEBUG_HudText(); }

			private String _DEBUG_HudText()
			{
				return $"{Index}";
			}

			private void _DEBUG_StartDebug()
			{
			}
			private void _DEBUG_StopDebug()
			{
			}
			private String _DEBUG_OnScreenDisplay()
			{
				var	visual	= _visual.FindObject("Root") ?? _visual;
				var	wfp		= $"Root=<{_root.WorldPosition.X}, {_root.WorldPosition.Z}>";
				var	wvc		= $"Visual=<{visual.WorldPosition.X}, {visual.WorldPosition.Z}>";
				return $"Traffic Anim : {_animCmp.CurrentClipName} @ {_animCmp.TimeScale}x - Pos : {wfp} & {wvc}";
			}

			private static void _DEBUG_PrintPath(Routes.Path p)
			{
			}
			#endregion Debug
		}

		#endregion Class Vehicle
	}
}
