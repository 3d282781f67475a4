/*
 * Gives tutorial scripts events about a building's menu. Write-only bool properties such as
 * Opened, Selected, Preview and Collected raise one of two events by the value written and store
 * nothing. Registered and Deregistered track each MenusTypes value in a dictionary and raise their
 * events, with logging, only when the stored state changes. TimeUntilOperational reads the
 * remaining stage time from the BuildingComponent on the same object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Menus.Debug;
using static Game.Menus.Debug.TutorialCheatComponent;

using Game.Utils.Extensions;
using Game.Components.Gameplay.Buildings.Generic;

namespace Game.Tutorial.Menu
{
    [Scriptable, KeepInHeadlessMode(false), Component("Menus/Buildings/InteractionEvents")]
    public class BuildingInteractionEventsComponent : TutorialDependancy, IFastAccess
    {
        /// <summary>
        /// Filled with every MenusTypes value set to false, so the indexer lookups in
        /// IsControlRegistered always find a key.
        /// </summary>
        private Dictionary<MenusTypes, bool> registeredControls = InitializedDict();
        private static Dictionary<MenusTypes, bool> InitializedDict() => Enum.GetValues(typeof(MenusTypes)).Cast<MenusTypes>().ToDictionary(e => e, k => false);

        [Scriptable]
        public bool IsPreview => World.GetLayoutManagement()?.Preview ?? false;

        [Scriptable]
        public event EventHandler MenuOpened;
        [Scriptable]
        public event EventHandler MenuClosed;

        public bool Opened
        {
            set
            {
                // Writing true twice raises MenuOpened twice, since no state is kept; events get
                // null event arguments.
                if (value)
                    MenuOpened?.Invoke(this, null);
                else
                    MenuClosed?.Invoke(this, null);
            }
        }

        [Scriptable]
        public event EventHandler OnSelected;
        [Scriptable]
        public event EventHandler OnDeselected;

        public bool Selected
        {
            set
            {
                if (value)
                    OnSelected?.Invoke(this, null);
                else
                    OnDeselected?.Invoke(this, null);
            }
        }

        [Scriptable]
        public event EventHandler OnStartPreview;
        [Scriptable]
        public event EventHandler OnFinishPreview;
        public bool Preview
        {
            set
            {
                if (value)
                    OnStartPreview?.Invoke(this, null);
                else
                    OnFinishPreview?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Looked up again on each access, so TimeUntilOperational may query the component up to
        /// three times.
        /// </summary>
        private BuildingComponent Building => GetComponent<BuildingComponent>();
        [Scriptable]
        public int TimeUntilOperational
        {
            get
            {
                // Returns 0 when there is no building or it is already operational; the fractional
                // part from the stage time is discarded.
                if (Building != null && !Building.IsOperational)
                {
                    Building.GetRemainingStageTimeSec(true, out var seconds, out var fraction);
                    return seconds;
                }
                return 0;
            }
        }

        public class MenuControlArgs : EventArgs
        {
            public MenusTypes item;
            public MenusTypes ControlType => item;

            public MenuControlArgs(MenusTypes type)
            {
                item = type;
            }

            /// <summary>
            /// Lets the Registered and Deregistered setters pass a MenusTypes value straight to the
            /// event invocation.
            /// </summary>
            public static implicit operator MenuControlArgs(MenusTypes type)
            {
                return new MenuControlArgs(type);
            }
        }

        [Scriptable]
        public event EventHandler<MenuControlArgs> ControlRegistered;
        [Scriptable]
        public event EventHandler<MenuControlArgs> ControlDeregistered;

        [Scriptable]
        public event EventHandler TokenCollected;
        [Scriptable]
        public event EventHandler TokenCrafted;

        public bool IsControlRegistered(MenusTypes type)
        {
            // Logs on every query, including those made inside the Registered and Deregistered
            // setters.
            TutorialCheatComponent.Print(TutorialLogLevels.Info, $"{GetCaller("IsControlRegistered")} {type} registered={registeredControls[type]}", true);
            return registeredControls[type];
        }

        public bool Collected
        {
            set
            {
                if (value)
                    TokenCollected?.Invoke(this, null);
                else
                    TokenCrafted?.Invoke(this, null);
            }
        }

        public MenusTypes Registered
        {
            set
            {
                // Writing a type that is already registered does nothing and raises no event.
                if (!IsControlRegistered(value))
                {
                    TutorialCheatComponent.Print( TutorialLogLevels.Info,  GetCaller("Registered") + " REGISTERED " + value.ToString(), true);
                    registeredControls[value] = true;
                    ControlRegistered?.Invoke(this, value);
                }
            }
        }

        public MenusTypes Deregistered
        {
            set
            {
                if (IsControlRegistered(value))
                {
                    registeredControls[value] = false;
                    ControlDeregistered?.Invoke(this, value);
                    // Here the log is written after the event fires, while Registered logs before
                    // marking and raising.
                    TutorialCheatComponent.Print(TutorialLogLevels.Info, GetCaller("Deregistered") + " DeREGISTERED " + value.ToString(), true);
                }
            }
        }

    }
}
