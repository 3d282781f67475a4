/*
 * Runs a carousel of slides inside a container of fixed size. ResetSlide shows the first slide.
 * Next and Previous step the index and pass the change to Animate, which tweens the outgoing slide
 * away and the incoming slide to the center. With IsPos set, slides only move sideways and toggle
 * Visible; otherwise they also scale and fade through Alpha. Each step first calls KillAnimation,
 * which stops both tweens and snaps the slides to their end state, so fast repeated presses don't
 * stack transitions.
 */
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.Collections.Generic;

namespace UserInterface.Popups.RaceTutorial
{
    public class SlidesManager : ContainerControl
    {
        public delegate void SlideChange(int index);
        /// <summary>
        /// Animate invokes this with the new index when a transition starts, not when it finishes.
        /// </summary>
        public SlideChange OnSlideChange;

        public int Count { get => _slideList.Count; }
        /// <summary>
        /// With three slides this is true only at index 2.
        /// </summary>
        public bool IsAtEnd { get { return (_currentSlideIndex + 1) == Count; } }

        #region Private
        private List<BaseSlide> _slideList = new List<BaseSlide>();

        private Tween _currentSlideAnim;
        private Tween _previousSlideAnim;
        private BaseSlide _currentSlide;
        private BaseSlide _previousSlide;
        private int _currentSlideIndex;
        private float _width;
        private float _height;
        private const float _animSpeed = 469;
        private const float _animScale = 0.55f;

        private enum Direction { Next, Previous }
        #endregion

        #region Public Parameters
        /// <summary>
        /// Cycle wraps past either end instead of clamping, IsPos picks movement-only transitions
        /// over scale and fade, and HasDelay holds back the incoming slide.
        /// </summary>
        public bool Cycle = false;
        public bool HasDelay = true;
        public bool IsPos = false;

        public Tween.EaseDelegate EaseIn = Quartic.EaseIn;
        public Tween.EaseDelegate EaseOut = Quartic.EaseOut;
        #endregion

        #region Constructor
        public SlidesManager(float width, float height) : base()
        {
            AddedToStage += Init;

            _width = width;
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Only empties the list: the slides stay added as children, and the current index and
        /// slide references keep their values.
        /// </summary>
        public void ClearSlide()
        {
            _slideList.Clear();
        }

        /// <summary>
        /// Hides every slide (Visible in position mode, Alpha otherwise), then shows slide 0 and
        /// starts its animation. The list must not be empty, because indexing slide 0 throws an
        /// out-of-range exception.
        /// </summary>
        public void ResetSlide()
        {
            for (int i = 0; i < _slideList.Count; i++)
            {
                if (IsPos)
                {
                    _slideList[i].Visible = false;
                }
                else
                {
                    _slideList[i].Alpha = 0;
                }
            }

            if (IsPos)
            {
                _slideList[0].Visible = true;
            }
            _slideList[0].Alpha = 1;
            _currentSlideIndex = 0;
            _currentSlide = _slideList[0];
            _slideList[0].StartAnim();
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Used to add slides to the controller
        /// <para>You can specify if it should initialise the position</para>
        /// </summary>
        public void AddSlide(BaseSlide slide, bool align = true)
        {
            AddChild(slide);

            if (align)
            {
                // Centering reads AnchorBounds, which matches the constructor's width and height
                // only after Init has run on AddedToStage.
                slide.X = (AnchorBounds.Width * 0.5f) - (slide.AnchorBounds.Width * 0.5f);
                slide.Y = (AnchorBounds.Height * 0.5f) - (slide.AnchorBounds.Height * 0.5f);
            }

            _slideList.Add(slide);
        }

        /// <summary>
        /// Puts both slides of an unfinished transition into their final state.
        /// </summary>
        private void KillAnimation()
        {
            _previousSlideAnim?.Stop();
            _currentSlideAnim?.Stop();

            if (IsPos && _previousSlideAnim != null)
            {
                // In position mode, the outgoing tween is played at its Duration rather than left
                // where Stop halted it.
                _previousSlideAnim.Play(_previousSlideAnim.Duration);
            }

            if (_currentSlide != null)
            {
                _currentSlide.Alpha = 1;
                // These values match the end values of the incoming tween in both modes.
                _currentSlide.X = ((AnchorBounds.Width * 0.5f) - (_currentSlide.AnchorBounds.Width * 0.5f));
                _currentSlide.ScaleX = _currentSlide.ScaleY = 1.0f;
            }

            if (_previousSlide != null)
            {
                if (!IsPos)
                {
                    _previousSlide.Alpha = 0;
                }
            }
        }

        public void Next()
        {
            KillAnimation();

            int prevIndex = _currentSlideIndex;
            // This is cleared so that, if the index doesn't change, the next KillAnimation won't
            // touch a stale outgoing slide.
            _previousSlide = null;
            _currentSlideIndex++;

            // Example with three slides: from index 2 the index becomes 3, then wraps to 0 with
            // Cycle or clamps back to 2 without it. With 2 the index hasn't changed, so no
            // animation runs.
            if (_currentSlideIndex >= _slideList.Count)
            {
                if (Cycle)
                {
                    _currentSlideIndex = 0;
                }
                else
                {
                    _currentSlideIndex = _slideList.Count - 1;
                }
            }

            if (prevIndex != _currentSlideIndex)
            {
                Animate(prevIndex, Direction.Next);
            }
        }

        public void Previous()
        {
            KillAnimation();

            _previousSlide = null;

            int prevIndex = _currentSlideIndex;
            _currentSlideIndex--;

            if (_currentSlideIndex < 0)
            {
                if (Cycle)
                {
                    // A count of zero falls back to index 0, which equals prevIndex, so no
                    // animation runs.
                    if (_slideList.Count != 0)
                    {
                        _currentSlideIndex = _slideList.Count - 1;
                    }
                    else
                    {
                        _currentSlideIndex = 0;
                    }
                }
                else
                {
                    _currentSlideIndex = 0;
                }
            }

            if (prevIndex != _currentSlideIndex)
            {
                Animate(prevIndex, Direction.Previous);
            }
        }

        private void Animate(int previousIndex, Direction direction)
        {
            _previousSlide = _slideList[previousIndex];
            _currentSlide = _slideList[_currentSlideIndex];

            float _slidePos = 0;
            // Going forward, the outgoing slide leaves to the left by its own width while the
            // incoming slide starts at the right edge. Going back, the directions are reversed.
            if (direction == Direction.Next)
            {
                _slidePos = -_previousSlide.Width;
                _currentSlide.X = AnchorBounds.Width;
            }
            else
            {
                _slidePos = AnchorBounds.Width;
                _currentSlide.X = -_currentSlide.AnchorBounds.Width;
            }

            if (!IsPos)
            {
                // The incoming slide starts at 0.55 scale with whatever Alpha it had, which
                // ResetSlide and KillAnimation leave at 0 for slides that aren't on show.
                _currentSlide.ScaleX = _currentSlide.ScaleY = _animScale;
                _currentSlide.Y = (AnchorBounds.Height * 0.5f) - (_currentSlide.AnchorBounds.Height * 0.5f);
            }

            // The outgoing slide's own content animation is stopped before it leaves.
            _previousSlide.StopAnim();

            if (IsPos)
            {
                _previousSlideAnim = Tween.To(_previousSlide, _animSpeed, new TweenProperties(new { X = _slidePos }, 0, EaseIn));
            }
            else 
            {
                _previousSlideAnim = Tween.To(_previousSlide, _animSpeed, new TweenProperties(new { X = 0f, Y = _slidePos, ScaleX = _animScale, ScaleY = _animScale }, 0, EaseIn));
            }

            // 469 × 0.75 = 351.75, so the incoming tween starts while the outgoing tween still has
            // 117.25 left, and the two overlap.
            float _startAnimDelay = _animSpeed * 0.75f;
            if (!HasDelay)
            {
                _startAnimDelay = 0.0f;
            }
            if (IsPos)
            {
                _currentSlide.Visible = true;
                // The slide is made visible before it moves in, and its content animation waits
                // for the tween to finish centering it.
                _currentSlideAnim = Tween.To(_currentSlide, _animSpeed, new TweenProperties(new { X = (AnchorBounds.Width * 0.5f) - (_currentSlide.AnchorBounds.Width * 0.5f) }, _startAnimDelay, EaseOut) { OnComplete = OnCurrentSlideCenter });
            }
            else 
            {
                _currentSlideAnim = Tween.To(_currentSlide, _animSpeed, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f, X = (AnchorBounds.Width * 0.5f) - (_currentSlide.AnchorBounds.Width * 0.5f) }, _startAnimDelay, EaseOut) { OnComplete = OnCurrentSlideCenter });
            }

            OnSlideChange?.Invoke(_currentSlideIndex);
        }

        private void OnCurrentSlideCenter(object sender)
        {
            _currentSlide.StartAnim();
        }

        /// <summary>
        /// Used to initialise the manager
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            // Unsubscribing makes this run only once, even if the container is added to the stage
            // again.
            AddedToStage -= Init;
            AnchorBounds = new Rectangle(0, 0, _width, _height);
        }

        /// <summary>
        /// Unloads the images of every slide
        /// </summary>
        public void UnloadImages()
        {
            // Null entries are skipped, and each slide is passed whole to MenuUtils.UnloadImages.
            for (int i = 0; i < _slideList.Count; i++)
            {
                if (_slideList[i] != null)
                {
                    Utilities.MenuUtils.UnloadImages(_slideList[i]);
                }
            }
        }
        #endregion
    }
}
