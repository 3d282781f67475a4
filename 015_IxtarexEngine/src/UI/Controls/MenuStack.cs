/*
 * Extends the generic view stack for menus. Its overridden stack hooks give each menu a
 * back-reference to this stack and pass push, pop and focus changes on to the menu. After every
 * stack change it recomputes which lower menus stay visible, then raises StackChanged. The
 * extension methods find the stack by walking up the display tree from any display object to an
 * IMenusStackOwner ancestor, and they return null or do nothing when no such ancestor exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using ActionType = Ixtarex.Engine.UI.Controls.ViewsStackActionArgs<Ixtarex.Engine.UI.Controls.Menu>.ActionType;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Can have 1 or more menus - active one is controlled by its type.
    /// </summary>
    public class MenuStack : ViewsStack<Menu>
    { 
        public static readonly int INVALID_INDEX = -1;

        #region events

        public event MenuStackEventHandler StackChanged;
        public event EventHandler Destroyed;

        #endregion

        #region public properties

        public Menu TargetMenu => currentTarget;

        #endregion

        #region Constructors and destroy

        public MenuStack() : base()
        {
            Change += OnChange;
        }

        /// <summary>
        /// Destroy method.
        /// </summary>
        public void Destroy()
        {
            Change -= OnChange;
            Destroyed?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// A container is registered for the menu type. For debug menu subclasses, reflection data
        /// is also loaded, and any exception from that load is dropped so registration still
        /// completes.
        /// </summary>
        public void RegisterMenuType(Type menuType, Flash.Display.DisplayObjectContainer container)
        {
            RegisterTypeContainer(menuType, container);

            if (menuType.IsSubclassOf(typeof(Diagnostics.DebugMenu)))
            {
                try
                {
                    Diagnostics.ReflectionDebugMenuData.Instance.Load(false);
                }
                catch (Exception)
                { 
                }
            }
        }

        #endregion

        #region Menus stack operations



        public int GetMenuIndexInStack(Type menuType)
        {
            return IndexOf(menuType);
        }

        public Menu GetMenuByType(Type menuType)
        {
            return LastInstanceOf(menuType);
        }


        public T GetMenuByType<T>()
        {
            // Convert.ChangeType returns the value unchanged when it is already a T, and passes
            // null through for reference types when no instance exists.
            return (T)Convert.ChangeType(LastInstanceOf(typeof(T)), typeof(T));
        }


        #endregion

        #region Stack impl
        internal override void ViewAdded(Menu item)
        {
            // The back-reference is set before the base hook runs, and ViewRemoved clears it only
            // after its base hook.
            item.MenuStack = this;
            base.ViewAdded(item);
        }

        internal override void ViewPushed(Menu item, params object[] args)
        {
            base.ViewPushed(item, args);
            // Only the first extra argument becomes the menu's push parameter: Push(type, a, b)
            // hands the menu a, and Push(type) hands it null.
            item.OnMenuStackPush(args.Length > 0 ? args[0] : null);
        }

        internal override void ViewGotFocus(Menu item)
        {
            base.ViewGotFocus(item);

            // A menu that gets focus by a push or switch plays no focus_in animation, since
            // OnMenuStackPush already plays "show". A menu revealed by a pop plays focus_in.
            var isOntop = currentAction == ActionType.Push || currentAction == ActionType.Switch;
            item.OnFocusIn(!isOntop);
        }

        internal override void ViewLostFocus(Menu item)
        {
            base.ViewLostFocus(item);

            // Losing focus never plays the focus_out animation from here.
            item.OnFocusOut(false);

        }

        internal override void ViewPopped(Menu item)
        {
            // The menu's Pop event fires before the base class finishes popping it.
            item.OnMenuStackPop();
            base.ViewPopped(item);
        }


        internal override void ViewRemoved(Menu item)
        {
            base.ViewRemoved(item);

            item.MenuStack = null;
        }


        #endregion

        #region private
        private void OnChange(object sender, ViewsStackActionArgs<Menu> args)
        {
            HideMenusBelow();

            // Actions other than push and pop, such as a switch, are reported as a plain
            // StackChanged. The original action args travel as Param.
            MenuEvent menuEvent = MenuEvent.StackChanged;

            switch (args.Action)
            {
                case ActionType.Push:
                    menuEvent = MenuEvent.Push;
                    break;

                case ActionType.Pop:
                    menuEvent = MenuEvent.Pop;
                    break;
                default:
                    break;
            }

            StackChanged?.Invoke(this, new MenuEventArgs(menuEvent, args) { Action = args.Action });
        }

        /// <summary>
        /// Menus from bottom of stack until top one, are visible only if top one is transparent. 
        /// If top as "isKeepingBelowVisible" then also next one visualized, etc... until "IsKeepingBelowVisible" is found.
        /// </summary>
        void HideMenusBelow()
        {
            // The top menu at Count - 1 is never touched. For a stack [A, B, C] where C keeps
            // lower menus visible and B does not, B stays visible and A is hidden. If the top does
            // not keep lower menus visible, every lower menu is hidden.
            if (Count <= 0) return;

            bool visible = Top.IsKeepingBelowVisible;
            bool foundTransparentMenu = false;

            for (int i = Count - 2; i >= 0; i--)
            {
                this[i].Visible = visible && !foundTransparentMenu;

                if (!this[i].IsKeepingBelowVisible)
                {
                    foundTransparentMenu = true;
                }
            }
        }

        #endregion
    }


    /// <summary>
    /// Extension methods exposing menus stack functionality.
    /// </summary>
    public static class MenusStackExtensions
    {
        public static MenuStack GetMenusStack(this Flash.Display.DisplayObject fromTarget)
        {
            MenuStack ms = null;
            // A non-container starts its search at its parent. A parentless non-container yields
            // null.
            Flash.Display.DisplayObjectContainer cont = (fromTarget is Flash.Display.DisplayObjectContainer) ? (fromTarget as Flash.Display.DisplayObjectContainer) : fromTarget.Parent;

            // The climb stops at a stack owner, at the Stage, or at a root whose Parent is null.
            // Only an owner produces a stack.
            while (cont != null && !(cont is IMenusStackOwner) && !(cont is Flash.Display.Stage) && cont.Parent != null)
            {
                cont = cont.Parent;
            }

            if (cont is IMenusStackOwner)
            {
                ms = (cont as IMenusStackOwner).MenuStack;
            }

            return ms;
        }


        /// <summary>
        /// Push, switch and the pop helpers below all return null, or do nothing, when no stack is
        /// found.
        /// </summary>
        public static Menu PushMenu(this Flash.Display.DisplayObject fromTarget, Type type, params object[] param)
        {
            return GetMenusStack(fromTarget)?.Push(type, param);
        }


        public static Menu SwitchMenu(this Flash.Display.DisplayObject fromTarget, Type type, params object[] param)
        {
           return GetMenusStack(fromTarget)?.Switch(type, param);
        }
        
        
        public static Menu PopMenu(this Flash.Display.DisplayObject fromTarget)
        {
            var ms = GetMenusStack(fromTarget);

            if (ms == null)
                return null;

            return ms.Pop();
        }

        public static void PopAllAboveMenu(this Flash.Display.DisplayObject fromTarget, Type type)
        {
            GetMenusStack(fromTarget)?.PopAllAbove(type);
        }

        public static void ClearMenus(this Flash.Display.DisplayObject fromTarget)
        {
            GetMenusStack(fromTarget)?.PopAll();
        }

    }
}
