/*
 * Flies one currency icon from a start point to an end point along a curved path, then removes
 * itself. SetContent converts both points into the parent's space and starts two chained delayed
 * calls. StartAnim then picks a random midpoint off to one side of the start and turns on
 * per-frame Advance. Advance steers the control toward the midpoint first and then toward the end
 * point. On arrival it raises AnimationDone and removes itself from its parent. Init and Destroy
 * run on stage add and remove: they load and unload the particle trail, and they pause and resume
 * any pending delay.
 */
using System;
using Game.Data;
using Ixtarex.VSS;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Utilities;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Components.Info
{
    public class CurrencyVfxSteer : ContainerControl, IFastAccess
    {
        public delegate void OnAnimationDone(CurrencyVfxSteer currencyVfxSteer);

        /// <summary>
        /// Raised once, when the end point is reached, before the control and any midpoint marker
        /// are removed from the parent.
        /// </summary>
        public OnAnimationDone AnimationDone;

        /// <summary>
        /// The speed cap starts at _currentMaxVelocity (50). The speed tween eases it to
        /// _currentMaxVelocityAtLowest (15) on the way out, and it jumps to
        /// _currentMaxVelocityAtPeek (130) for the return leg.
        /// </summary>
        private float _currentMaxVelocityAtPeek = 130;
        private float _currentMaxVelocityAtLowest = 15;
        private float _currentMaxVelocity = 50;
        private float _rangeOfMidPoint = 120;
        private float _trailStartDelay = 120;
        private float _rangeOfEndPoint = 140;
        private float _currentMaxForce = 140;
        private int _posBaseVariation = 75;
        /// <summary>
        /// Phase of the flight: 0 while seeking the midpoint, 1 while seeking the end point.
        /// </summary>
        private int _currentStep = 0;
        private int _index = 0;

        private int _baseDelay = 100;
        private int _maxRangeDelay = 30;
        private int _minRangeDelay = -30;
        private int _baseDistance = 50;
        private float _midPointDistance = 50;
        private float _baseVelocity = 20;
        private float _baseVelocityVariation = 100;
        public int Amount = 0;

        public float CurrentMaxVelocityAtLowest { get => _currentMaxVelocityAtLowest; set => _currentMaxVelocityAtLowest = value; }
        public float CurrentMaxVelocity { get => _currentMaxVelocity; set => _currentMaxVelocity = value; }
        public float CurrentMaxVelocityAtPeek { get => _currentMaxVelocityAtPeek; set => _currentMaxVelocityAtPeek = value; }
        public float RangeOfMidPoint { get => _rangeOfMidPoint; set => _rangeOfMidPoint = value; }
        public float RangeOfEndPoint { get => _rangeOfEndPoint; set => _rangeOfEndPoint = value; }
        public float CurrentMaxForce { get => _currentMaxForce; set => _currentMaxForce = value; }
        public int PosBaseVariation { get => _posBaseVariation; set => _posBaseVariation = value; }
        public int BaseDelay { get => _baseDelay; set => _baseDelay = value; }
        public int MaxRangeDelay { get => _maxRangeDelay; set => _maxRangeDelay = value; }
        public int MinRangeDelay { get => _minRangeDelay; set => _minRangeDelay = value; }
        public int BaseDistance { get => _baseDistance; set => _baseDistance = value; }
        public float BaseVelocity { get => _baseVelocity; set => _baseVelocity = value; }
        public float BaseVelocityVariation { get => _baseVelocityVariation; set => _baseVelocityVariation = value; }
        public float TrailStartDelay { get => _trailStartDelay; set => _trailStartDelay = value; }
        public float MidPointDistance { get => _midPointDistance; set => _midPointDistance = value; }
        /// <summary>
        /// Divides the clamped steering force each frame, so a higher mass turns more slowly; the
        /// constructor sets it to 10.
        /// </summary>
        public float Mass { get => _mass; set => _mass = value; }
        public bool DisplayMidPoint { get => _displayMidPoint; set => _displayMidPoint = value; }

        private VFX _particleTrail;
        private WorldDisplay _vfxHolder;

        private Vector2 _startPosition;
        /// <summary>
        /// The point currently being sought, not where the control is. _position holds the
        /// simulated position that Advance copies into X and Y.
        /// </summary>
        private Vector2 _currentPos;
        private Vector2 _endPosition;
        private Vector3 _steering;
        private Vector3 _position;
        private Vector3 _desired;

        private Vector3 _velocity;
        private float _mass;
        private Vector2 _midPoint;

        private Tween _speedTween;
        private Tween _particleStartDelay;

        private RectangleSprite _midPointDsiplay;
        private bool _displayMidPoint = false;
        private Tween _delay;
        private Random _rn = new Random();
        public Game.Data.Token Token;

        public CurrencyVfxSteer()
        {
            _mass = 10.0f;
            AddedToStage += Init;

            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Parent must already be set, because both points go through Parent.GlobalToLocal. The
        /// control stays hidden until StartAnim runs.
        /// </summary>
        public void SetContent(Token token, int amount, Vector2 startPosition, Vector2 endPosition, int index)
        {
            Token = token;
            Amount = amount;
            _index = index;

            Visible = false;
            Vector2 startPos = Parent.GlobalToLocal(startPosition);
            Vector2 endPos = Parent.GlobalToLocal(endPosition);
            _startPosition = startPos;
            _endPosition = endPos;

            // The first wait is the raw index. StartDelay then schedules the real start.
            _delay = Tween.DelayedCall(index, StartDelay);
        }
        void StartDelay(object sender)
        {
            _delay?.Stop();
            // Each icon waits index times a jittered base, with Random.Next excluding the upper
            // bound. Index 3 with jitter -10 waits 3 * 90 = 270, and index 0 starts at once.
            _delay = Tween.DelayedCall(_index * (_baseDelay + _rn.Next(_minRangeDelay, _maxRangeDelay)), StartAnim);
        }
        void StartAnim(object sender)
        {
            float pointX, pointY;
            // r is 1 to 4, so posRange is 75, 150, 225 or 300.
            int r = _rn.Next(1, 5);
            int posRange = r * _posBaseVariation;
            // Even and odd indexes fan out to opposite sides. Even ones get a random up-left
            // launch velocity, odd ones a down-right one.
            if (_index % 2 == 0)
            {
                _velocity = new Vector3(-_baseVelocity - _baseVelocityVariation * (float)_rn.NextDouble(), -_baseVelocity * 0.5f - _baseVelocityVariation * (float)_rn.NextDouble(), 0.0f);
                // With posRange 150 the midpoint sits 200 left of and 300 above the start.
                pointX = _startPosition.X - (_baseDistance * 2 + posRange) + _midPointDistance;
                pointY = _startPosition.Y - (_baseDistance * 2 + posRange) - _midPointDistance;
            }
            else
            {
                _velocity = new Vector3(_baseVelocity + _baseVelocityVariation * (float)_rn.NextDouble(), _baseVelocity * 0.5f + _baseVelocityVariation * (float)_rn.NextDouble(), 0.0f);
                // With posRange 150 the midpoint sits 300 right of and 150 below the start.
                pointX = _startPosition.X + (_baseDistance * 2 + posRange) + _midPointDistance;
                pointY = _startPosition.Y + (_baseDistance + posRange) - _midPointDistance;
            }
            _midPoint = new Vector2(pointX, pointY);
            
            if (_displayMidPoint)
            {
                // Optional debug marker, a blue 30 by 30 square drawn at the midpoint.
                _midPointDsiplay = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(-15, -15, 30, 30), Color32.Blue, Color32.Blue, 1.0f, -1f, -1f);
                _midPointDsiplay.X = _midPoint.X;
                _midPointDsiplay.Y = _midPoint.Y;
                Parent.AddChild(_midPointDsiplay);
            }
            
            _currentPos = _midPoint;
            _position = new Vector3(_startPosition.X, _startPosition.Y, 0);
            X = _position.X;
            Y = _position.Y;
            NeedsAdvance = true;
            if (_particleTrail != null) _particleTrail.ScaleX = _particleTrail.ScaleY = 0.5f;

            Stage.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("play_sfx_ui_iap_swoosh");
            // The tween animates the public CurrentMaxVelocity property, slowing the outward leg
            // over _trailStartDelay.
            _speedTween = Tween.To(this, _trailStartDelay, new TweenProperties(new { CurrentMaxVelocity = _currentMaxVelocityAtLowest }, 0, Easing.Circular.EaseOut));
            Visible = true;
        }

        void StartTrail(object sender)
        {
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // Steering is rebuilt from zero each frame, so force never carries over between
            // frames.
            _steering *= 0;
            // A slowing radius of 0 means the seek never brakes near the target.
            _steering += Seek(new Vector3(_currentPos.X, _currentPos.Y, 0), 0);
            Truncate(ref _steering, _currentMaxForce);
            // With the defaults the force is clamped to 140 and then divided by mass 10, so the
            // velocity changes by at most 14 per frame.
            _steering *= 1.0f / _mass;
            _velocity += _steering;
            Truncate(ref _velocity, _currentMaxVelocity);
            // The step is applied once per Advance call; dt is not used to scale it.
            _position += _velocity;

            X = _position.X;
            Y = _position.Y;
            NeedsAdvance = true;

            // Getting within _rangeOfMidPoint counts as reaching the midpoint. The range is wide,
            // so the icon curves past the midpoint rather than stopping on it.
            if (_currentStep == 0 && Distance(new Vector2(X, Y), _midPoint) < _rangeOfMidPoint)
            {
                _currentPos = _endPosition;
                // Stopping the tween keeps it from pulling the cap back down after the jump to
                // peak speed.
                _speedTween?.Stop();
                if (_displayMidPoint)
                {
                    _midPointDsiplay.NormalizedPivot = new Vector2(0.5f, 0.5f);
                    _midPointDsiplay.ScaleX = _midPointDsiplay.ScaleY = 1.5f;
                    _speedTween = Tween.To(_midPointDsiplay, 200, new TweenProperties(new { ScaleX = 1f, ScaleY = 1f}, 0, Easing.Circular.EaseOut));
                }
                // The higher cap makes the return leg toward the end point faster than the outward
                // arc.
                _currentMaxVelocity = _currentMaxVelocityAtPeek;
                _currentStep++;
            }
            else if (_currentStep == 1 && Distance(new Vector2(X, Y), _endPosition) < _rangeOfEndPoint)
            {
                // Advancing stops before the callback, so the control is not moved again after
                // completion.
                NeedsAdvance = false;
                AnimationDone?.Invoke(this);
                
                if(Parent != null)
                {
                    if (_displayMidPoint)
                    {
                        Parent.RemoveChild(_midPointDsiplay);                        
                    }

                    Parent.RemoveChild(this);
                }
            }
        }

        /// <summary>
        /// Undoes Init: unloads the trail and disposes the holder. It also stops the speed tween,
        /// which may be the marker's pulse tween.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            if (_particleTrail != null)
            {
                this.UnloadVFX(ref _particleTrail);
            }

            _vfxHolder?.Dispose();
            _speedTween?.Stop();
            // A pending start waits off stage and goes on when the control is added again.
            _delay?.Pause();
        }

        private float Distance(Vector2 a, Vector2 b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        // Truncate any vector so that it's length is never longer than max.
        public void Truncate(ref Vector3 vector, float max)
        {
            // A vector of length 100 with max 50 gets scale 0.5, and shorter vectors are left as
            // they are.
            float scale = max / vector.Length;
            scale = scale < 1 ? scale : 1;
            vector = vector * scale;
        }

        // Steering algorithm to seek the vector target.
        private Vector3 Seek(Vector3 target, float slowingRadius = 0f)
        {
            // _desired is reused as the full-speed velocity pointing at the target.
            _desired = target - _position;
            Vector3 steering;
            var distance = _desired.Length;
            _desired.Normalize();

            if (distance <= slowingRadius)
            {
                _desired *= _currentMaxVelocity * distance / slowingRadius;
            }
            else
            {
                _desired *= _currentMaxVelocity;
            }

            // Steering is the difference between the desired velocity and the current one, so the
            // path bends gradually instead of snapping toward the target.
            steering = _desired - _velocity;

            return steering;
        }

        private void Init(object sender, EventArgs e)
        {
            // The trail goes into a holder that ignores the mouse, so the flying icon never
            // catches input.
            _vfxHolder = new WorldDisplay();
            _vfxHolder.MouseChildren = _vfxHolder.MouseEnabled = false;
            AddChild(_vfxHolder);
            _particleTrail = this.LoadVFX("3d/VFX/ui/ui_iap_collect_trail.tx", VFXManager.ReleaseMode.AUTODESTROY);
            if (_particleTrail != null)
            {
                _vfxHolder.AddChild(_particleTrail);
            }

            // A seed velocity of length about 14.1 stays under the default cap of 50. StartAnim
            // replaces it with a random launch velocity.
            _velocity = new Vector3(10, 10, 0);
            _desired = new Vector3(0, 0, 0);
            _steering = new Vector3(0, 0, 0);
            Truncate(ref _velocity, _currentMaxVelocity);
            // Resumes a delay that Destroy paused, so an icon taken off stage before it started
            // continues once re-added.
            _delay?.Resume();
        }
    }
}
