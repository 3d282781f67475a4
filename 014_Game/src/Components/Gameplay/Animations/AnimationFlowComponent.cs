using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using EventArgs = System.EventArgs;
using Vector4 = Ixtarex.Engine.Vector4;
using IFastAccess = Ixtarex.Aspects.IFastAccess;

namespace Game.Components.Gameplay.Animations
{
    using Game.Utils;
    using Game.Utils.Extensions;
    using Ixtarex.Engine;
    internal partial class AnimationFlowComponent : Component, IFastAccess
    {
        // stock anim name in order
        [FastAccess]
        public List<string> clipList = new List<string>();

        // target anim
        AnimationBinderComponent _animationBinderComponent;

        // current state
        [FastAccess]
        int _currentAnimIndex = 0;

        [FastAccess]
        public object _currentVisualSpeed { get; private set; }

        /// <summary>
        /// Called at the end of flow
        /// </summary>
        public event EventHandler<EventArgs> OnFlowFinished;
        public event EventHandler<EventArgs> OnFlowStarted;

        /// <summary>
        /// Gets the animation binder component once the component has been started, and initializes it.
        /// </summary>
        public override void OnPostStart()
        {
            base.OnPostStart();

            // get animation component
            _animationBinderComponent = GameObject.GetComponent<AnimationBinderComponent>();
            // The binder is parked at time zero with a zero time scale and no looping, so nothing
            // plays until PlayFlow runs.
            _animationBinderComponent.TimeScale = 0f;
            _animationBinderComponent.Loop = false;
            _animationBinderComponent.Time = 0f;
        }

        /// <summary>
        /// Returns the animation length of the flow in ms.
        /// </summary>
        public float CalcAnimationLength()
        {
            // Sums the lengths of every clip in order; gives 0 when the binder is absent.
            float length = 0.0f;
            if (_animationBinderComponent != null)
            {
                for (int i = 0, imax = clipList.Count; i < imax; ++i)
                {
                    var clipName = clipList[i];
                    var clipIndex = _animationBinderComponent.GetClipIndex(clipName);
                    length += _animationBinderComponent.GetClipLength(clipIndex);
                }
            }
            return length;
        }

        /// <summary>
        /// Play the flow.
        /// </summary>
        /// <param name="scale">play speed can be negative if the clips have to be played backward.</param>
        ///<param name="offset">in ms</param>
        public void PlayFlow(float scale = 1, float offset = 0f)
        {
            // Does nothing without a binder or with an empty clip list, and then OnFlowStarted is
            // not raised.
            if (_animationBinderComponent!=null && clipList.Count > 0)
            {
                string clipName = null;

                // find good clip name and rightshift TimeMS by length of skipped clip
                if (offset == 0f)
                {
                    clipName = clipList[0];
                }
                else
                {
                    // Walks the clips and subtracts each full length from offset. With lengths 500
                    // and 800 and an offset of 700, the second clip plays from 200.
                    for (int i = 0, imax = clipList.Count; i < imax; ++i)
                    {
                        var cn = clipList[i];
                        var cIndex = _animationBinderComponent.GetClipIndex(cn);
                        var cLength = _animationBinderComponent.GetClipLength(cIndex);

                        if (offset < cLength)
                        {
                            clipName = cn;
                            _currentAnimIndex = i;
                            break;
                        }
                        else
                        {
                            offset -= cLength;
                        }
                    }
                }

                // default we are at end of last clip
                if(clipName == null)
                {
                    // An offset at or past the total length leaves no clip, so the flow is placed
                    // at the end of the last clip.
                    _currentAnimIndex = clipList.Count-1;
                    _animationBinderComponent.CurrentClipName = clipList[clipList.Count - 1];
                    _animationBinderComponent.TimeMS = _animationBinderComponent.CurrentClipLength;
                }
                else // we are in the middle of a flow
                {
                    _animationBinderComponent.CurrentClipName = clipName;
                    _animationBinderComponent.TimeMS = offset;
                }

                // Looping stays off so that the binder raises "clipEnd" and the flow can finish.
                _animationBinderComponent.Loop = false;
                _animationBinderComponent.TimeScale = scale;
                // A second call adds the handler again without removing it first, so it is
                // attached once per call.
                _animationBinderComponent.EventHandlers += _animationBinderComponent_EventHandlers;
                OnFlowStarted?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// event handler who end flow
        /// </summary>
        private void _animationBinderComponent_EventHandlers(object sender, AnimatorEventArgs e)
        {
            // Only the end of the last clip ends the flow. Earlier clips are switched from
            // OnUpdate before their end is reached.
            if (_animationBinderComponent!=null && _currentAnimIndex == clipList.Count - 1 && e.Name == "clipEnd")
            {
                // event handler is not necessary anymore
                _animationBinderComponent.EventHandlers -= _animationBinderComponent_EventHandlers;

                // stop flow
                _animationBinderComponent.TimeScale = 0f;

                // The index is reset after the finished event is raised, so handlers still see the
                // last index.
                OnFlowFinished?.Invoke(this, new EventArgs());

                // re-initialize
                _currentAnimIndex = 0;
            }
        }


        /// <summary>
        /// Set flow at begin or end instant
        /// </summary>
        public void SetFlowPosition(int index, bool begin = true)
        {
            if (_animationBinderComponent!=null)
            {
                // An out-of-range index keeps the current clip, but the time is still reset to its
                // start or end.
                if (clipList.Count > index)
                {
                    _animationBinderComponent.CurrentClipName = clipList[index];
                }

                // The index is set to 0 whatever index was passed.
                _currentAnimIndex = 0;

                _animationBinderComponent.Loop = false;
                _animationBinderComponent.TimeMS = begin ? 0f : _animationBinderComponent.CurrentClipLength;
                _animationBinderComponent.TimeScale = 0f;
            }
        }


        /// <summary>
        /// Unhooks the handler, rewinds, and raises OnFlowFinished even if no flow was playing.
        /// </summary>
        public void StopFlow()
        {
            if (_animationBinderComponent!=null)
            {
                _animationBinderComponent.EventHandlers -= _animationBinderComponent_EventHandlers;
                _animationBinderComponent.TimeScale = 0f;
                _animationBinderComponent.Time = 0f;
                _currentAnimIndex = 0;
                OnFlowFinished?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Called every frame
        /// </summary>
        public override void OnUpdate()
        {
            // trick to make flow end in more "continuous" appearance
            // give skewered time to current animation to opening new anim
            if (_currentAnimIndex + 1 < clipList.Count && _animationBinderComponent!=null && _animationBinderComponent.CurrentClipName != "")
            {
                // Switches clips ahead of time so the next clip starts without a gap of one frame.
                if (_animationBinderComponent.WillReachEndAnimation(World.DeltaTime.Milliseconds))
                {
                    var clipIndex = _animationBinderComponent.GetClipIndex(_animationBinderComponent.CurrentClipName);
                    var clipLen = _animationBinderComponent.GetClipLength(clipIndex);

                    // The time left in the current clip, scaled by the play speed. The next clip
                    // starts at minus that value so the leftover part of the frame is not lost.
                    var remainingTimeMS = clipLen - _animationBinderComponent.TimeMS;
                    var remainingTimeMSModByScale = remainingTimeMS * _animationBinderComponent.TimeScale;

                    // change desc
                    _currentAnimIndex++;
                    _animationBinderComponent.CurrentClipName = clipList[_currentAnimIndex];

                    // we have to remove the missplayed frame length
                    _animationBinderComponent.TimeMS = -remainingTimeMSModByScale;
                }
            }

            base.OnUpdate();
        }
    }
}
