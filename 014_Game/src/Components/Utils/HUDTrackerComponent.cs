/*
 * Turns HUD touches and menu stack changes into text ids and passes each one to an overridable
 * hook. When the SWF component reports that its root was created, the first stage child that owns
 * a menu stack becomes the tracked root. Its six touch events and its stack's Change event are
 * then subscribed. Every source, CustomEvent included, is formatted by the four-argument OnEvent
 * and handed to OnEvent(ref string). Touch listeners are removed when the root is destroyed, and
 * every subscription is removed when the component is destroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Sequences;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Diagnostics;

namespace Game.Components.Utils
{
    [Scriptable]
    [Component("HUD/HUDTrackerComponent", true)]
    [KeepInHeadlessMode(false)]
    public class HUDTrackerComponent : Ixtarex.Engine.Component
    {
        protected SWFComponent _swfComponent;
        protected DisplayObjectContainer _root;
        protected IMenusStackOwner _menuStackOwner;
        [TemplateIgnore]
        protected MenuStack _menuStack;
        /// <summary>
        /// Matches MenusTracked only through that property's setter; adding to the list returned by
        /// the getter leaves this set unchanged.
        /// </summary>
        [TemplateIgnore] protected HashSet<string> _menusTrackedHS = new HashSet<string>();

        /// <summary>
        /// Only Menu is tagged "M" in the id; every other kind, Custom included, is tagged "T".
        /// </summary>
        public enum MenuEventType
        {
            Touch,
            Menu,
            Custom,
            // The kinds that the user interface reports through CustomEvent; tagged like Custom.
            Action,
            BUTTON,
            BuyWindow,
            CLICK,
            Cancel,
            EnhancedBI,
            MENU_OPEN,
            MenuAction,
            MenuOpen,
            MenuPush,
            Payload,
            Shown,
            SubScreenOpen,
            TAB_CHANGE,
            Tap,
            menu_action,
            menu_close
        }

        /// <summary>
        /// Static, so it affects every instance; it is read only in OnCreate, so setting it later
        /// does not detach a component that is already created.
        /// </summary>
        [Debug("Menus")]
        [Browsable(false)]
        public static bool ForceDisableHUDTrackers { get; set; }

        [TemplateIgnore]
        public bool ShowLog { get; set; } = false;

        [Browsable(false)]
        public MenuStack MenuStack  
        { 
            get { return _menuStack; }
            // Detaches from the old stack before attaching to the new one, so a replaced stack
            // stops reporting and assigning the same stack again leaves a single Change
            // subscription.
            set
            {
                if (_menuStack != null)
                    _menuStack.Change -= OnMenuStackChange;

                _menuStack = value;

                if (_menuStack != null)
                    _menuStack.Change += OnMenuStackChange;            
            }
        }

        private List<string> _menusTracked = new List<string>();
        public List<string> MenusTracked
        {
            get { return _menusTracked; }
            set
            {
                _menusTracked = value;
                _menusTrackedHS = _menusTracked.ToHashSet();
            }
        }

        /// <summary>
        /// If the flag is set or no SWF component is found, nothing is subscribed and the component
        /// does nothing for its whole lifetime.
        /// </summary>
        protected override void OnCreate()
        {
            if (!ForceDisableHUDTrackers)
            {
                _swfComponent = GameExt.GetSWFComponent(World);

                if (_swfComponent != null)
                {
                    _swfComponent.RootCreated += OnHudCreated;
                    _swfComponent.RootDestroyed += OnHudUnLoaded;
                }
            }
        }

        private void OnHudCreated(object sender, EventArgs e)
        {
            RegisterStackAndEvents();
        }

        /// <summary>
        /// Drops the stack subscription first, then the SWF events, then the touch listeners on the
        /// last root found.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_menuStack != null)
                _menuStack.Change -= OnMenuStackChange;

            _menuStack = null;

            if (_swfComponent != null)
            {
                _swfComponent.RootCreated -= OnHudCreated;
                _swfComponent.RootDestroyed -= OnHudUnLoaded;
                RemoveListeners();
            }
        }

        protected virtual void OnHudUnLoaded(object sender, EventArgs e)
        {
            if (_swfComponent != null)
            {             
                RemoveListeners();
            }
        }

        private void RegisterStackAndEvents()
        {
            if (_swfComponent != null)
            {
                // If the first IMenusStackOwner child is not a DisplayObjectContainer, the cast
                // yields null and nothing is registered.
                _root = _swfComponent.Stage.Children.FirstOrDefault(x => x is IMenusStackOwner) as DisplayObjectContainer;

                if (_root != null)
                {
                    _menuStackOwner = _root as IMenusStackOwner;

                    MenuStack = _menuStackOwner?.MenuStack;
                    AddListeners();
                }
            }
        }

        protected virtual void OnEvent(string MenuName, string ElementName, MenuEventType MenuEventType, int MenuEvent)
        {
            // For example, a stack change on menu "Shop" with action value 2 gives "Shop||M|2",
            // and CustomEvent("Shop", "Buy") gives "Shop|Buy|T|0".
            string id = $"{MenuName}|{ElementName}|{(MenuEventType == MenuEventType.Menu ? "M" : "T")}|{MenuEvent}";

            if (ShowLog)
            {
                switch (MenuEventType)
                {
                    case MenuEventType.Menu:
                        ViewsStackActionArgs<Menu>.ActionType type = (ViewsStackActionArgs<Menu>.ActionType)MenuEvent;
                        break;
                    case MenuEventType.Touch:
                        TouchEventArgs.TouchType ttype = (TouchEventArgs.TouchType)MenuEvent;
                        break;
                    case MenuEventType.Custom:
                        break;
                    default:
                        break;
                }
            }

            OnEvent(ref id);
        }

        /// <summary>
        /// Empty hook for subclasses; the id arrives by ref, but the caller does not read it back
        /// afterwards.
        /// </summary>
        protected virtual void OnEvent(ref string MenuTrackedId)
        {
           
        }

        private void AddListeners()
        {
            if (_root != null)
            {
                // Removing before adding means a repeated call, such as a second RootCreated on
                // the same root, leaves one subscription per event.
                _root.TouchBegin -= OnTouchEvent;
                _root.TouchEnd -= OnTouchEvent;
                _root.TouchHold -= OnTouchEvent;
                _root.TouchOut -= OnTouchEvent;
                _root.TouchOver -= OnTouchEvent;
                _root.TouchTap -= OnTouchEvent;

                _root.TouchBegin += OnTouchEvent;
                _root.TouchEnd += OnTouchEvent;
                _root.TouchHold += OnTouchEvent;
                _root.TouchOut += OnTouchEvent;
                _root.TouchOver += OnTouchEvent;
                _root.TouchTap += OnTouchEvent;
            }
        }

        private void RemoveListeners()
        {
            if (_root != null)
            {
                _root.TouchBegin -= OnTouchEvent;
                _root.TouchEnd -= OnTouchEvent;
                _root.TouchHold -= OnTouchEvent;
                _root.TouchOut -= OnTouchEvent;
                _root.TouchOver -= OnTouchEvent;
                _root.TouchTap -= OnTouchEvent;
            }
        }

        private void OnTouchEvent(object sender, TouchEventArgs touchEvent)
        {
            // Touches whose target is not a display object are ignored.
            DisplayObject element = touchEvent.Target as DisplayObject;
            if (element == null)
                return;
            Menu parentMenu = element.GetParentOfType<Menu>();


            string menuName = parentMenu != null ? parentMenu.Name : "";

            // A touch outside any Menu, or inside one with an empty name, is credited to the top
            // of the stack, so MenuStack and its Top must be set by then. For example, a tap on
            // "Play" with no Menu ancestor while "Main" is on top is reported with menu name
            // "Main" and element "Play".
            if  (menuName == "")
            {
                menuName = MenuStack.Top.Name;
            }

            OnEvent(menuName, element.Name, MenuEventType.Touch, (int)touchEvent.Type);
        }

        private void OnMenuStackChange(object sender, ViewsStackActionArgs<Menu> args)
        {       
            // Stack changes carry no element, so the element part of the id is empty.
            OnEvent(args.Target.Name, "", MenuEventType.Menu, (int)args.Action);
        }

        /// <summary>
        /// Sends externally reported events through the same formatting as touches; the defaults
        /// give type Custom and event 0.
        /// </summary>
        public void CustomEvent(string MenuName, string ElementName, MenuEventType MenuEventType = MenuEventType.Custom, int MenuEvent = 0)
        {
            OnEvent(MenuName, ElementName, MenuEventType, MenuEvent);
        }
    }

    /// <summary>
    /// Carries a path, a function name and an argument array that is null when omitted.
    /// </summary>
    public class HUDCMDEventArgs : EventArgs
    {
        public string functionName;
        public string path;
        public object[] paramsOfFunction;

        public HUDCMDEventArgs(string Path, string FunctionName, object[] ParamsOfFunction = null)
        {
            path = Path;
            functionName = FunctionName;
            paramsOfFunction = ParamsOfFunction;
        }
    }
}
