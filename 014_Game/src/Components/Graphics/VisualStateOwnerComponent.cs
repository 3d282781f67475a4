/*
 * Holds an object's set of visual filter flags and reports each change to its listeners through a
 * delegate. The Set, Reset and SetOfType methods combine flags into the current set. Setting or
 * resetting exactly TutorialHighlight also raises the static OnTutorialHighlight event. The
 * component is marked as not saved.
 */
using Ixtarex.Engine;
using System;

namespace Game.Components.Graphics
{
    [KeepInHeadlessMode(false)]
    public class VisualStateOwnerComponent : Ixtarex.Engine.Component
    {
        public delegate void OnTutorialHighlightDelegate(VisualStateOwnerComponent visualState, bool enable);
        public static event OnTutorialHighlightDelegate OnTutorialHighlight;

        /// <summary>
        /// Single-bit flags can be combined, while TransitionStates and AllWorkStates are
        /// ready-made masks over the WS_ bits.
        /// </summary>
        [Flags]
        public enum VisualFilter
        {
            None                    = 0,
            TutorialHighlight       = 1 << 0,
            MenuHighlight           = 1 << 1,
            EditMode                = 1 << 2,
            WS_Idle                 = 1 << 3,
            WS_Working              = 1 << 4,
            WS_DoneIdle             = 1 << 5,
            WS_StartWorking         = 1 << 6,
            WS_EndWorking           = 1 << 7,
            WS_DoneToIdle           = 1 << 8,
            RecipeDragOver          = 1 << 9,
            TransitionStates        = WS_StartWorking | WS_EndWorking | WS_DoneToIdle,
            AllWorkStates           = WS_Idle | WS_Working | WS_DoneIdle | WS_StartWorking | WS_EndWorking | WS_DoneToIdle
        }

        public VisualStateOwnerComponent()
        {
            CanSave = false;
        }

        public delegate void OnActiveVisualFilterChanged(VisualFilter prev, VisualFilter current);
        /// <summary>
        /// This is a public multicast field, so listeners attach with += and detach with -=.
        /// </summary>
        public OnActiveVisualFilterChanged OnActiveVisualFilterHandler;

        private VisualFilter _activeVisualFilter;
        public VisualFilter CurrentActiveVisualFilters
        {
            get
            {
                return _activeVisualFilter;
            }
            set
            {
                VisualFilter prev = _activeVisualFilter;

                if (prev != value)
                {
                    // Listeners run before the new value is stored. During the callback,
                    // CurrentActiveVisualFilters still returns the old set, so listeners must use
                    // the current argument.
                    OnActiveVisualFilterHandler?.Invoke(prev, value);
                }
                _activeVisualFilter = value;
            }
        }

        public void ChangeVisualFilter(VisualFilter filter, bool isEnabling)
        {
            if (isEnabling)
            {
                SetVisualFilter(filter);
            }
            else
            {
                ResetVisualFilter(filter);
            }
        }

        /// <summary>
        /// For example, with type AllWorkStates, filter WS_Working and current EditMode|WS_Idle,
        /// the result is EditMode|WS_Working.
        /// </summary>
        public void SetVisualFilterOfType(VisualFilter filter, VisualFilter type)
        {
            // remove any other filters of same type as filter
            VisualFilter activeFilters = CurrentActiveVisualFilters & ~type;
            activeFilters |= filter;
            CurrentActiveVisualFilters = activeFilters;
        }

        public void SetVisualFilter(VisualFilter filter)
        {
            VisualFilter activeFilters = CurrentActiveVisualFilters | filter;
            CurrentActiveVisualFilters = activeFilters;
            // The event fires only for exactly TutorialHighlight, not for a mask containing it. It
            // fires even when the bit was already set.
            if (filter == VisualFilter.TutorialHighlight)
            {
                OnTutorialHighlight?.Invoke(this, true);
            }
        }

        public void ResetVisualFilter(VisualFilter filter)
        {
            VisualFilter activeFilters = CurrentActiveVisualFilters & ~filter;
            CurrentActiveVisualFilters = activeFilters;
            if (filter == VisualFilter.TutorialHighlight)
            {
                OnTutorialHighlight?.Invoke(this, false);
            }
        }
    }//!class
}//!
