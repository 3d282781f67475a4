/*
 * Provides the base view for the car detail view stack and mirrors the customization sub-view. The
 * stack calls its hooks: OnAddedToStack stores the owning stack, OnFocusIn shows the view and
 * attaches listeners, and OnFocusOut detaches them. IsKeepingBelowVisible tells CarDetailViewStack
 * whether views under this one stay shown. IsCustomizationUnlocked lets subclasses check whether
 * the body shop building on the current map is operational. The IFastAccess members read and write
 * the fields by integer token, passing higher levels to ContainerControl.
 */
using Game.Components.Gameplay.Buildings.Generic;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Menus.CarCenter.Utils
{
    public class CarDetailView : ContainerControl, IViewsStackItem<CarDetailView>, IFastAccess
    {
        /// <summary>
        /// Set in OnAddedToStack by an "as" cast; it is null if the owning stack is of another
        /// type.
        /// </summary>
        public CarDetailViewStack CarDetailViewStack;
        /// <summary>
        /// Lazily built token table shared by all instances of this class.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        public bool SingleInstance { get; protected set; } = true;
        public bool SingleInstanceOnTop { get; protected set; } = true;
        public bool DisposeOnRemove { get; protected set; } = true;
        /// <summary>
        /// False by default, so the stack hides everything beneath this view while it is on top.
        /// </summary>
        public bool IsKeepingBelowVisible { get; protected set; } = false;

        public CarDetailView() : base()
        {
        }

        public override void Dispose()
        {
            // Unloads images held under this control through MenuUtils.
            MenuUtils.UnloadImages(this);
        }

        /// <summary>
        /// Returns true only when the current map holds a building with id menu_bodyshop_building
        /// and that building is operational.
        /// </summary>
        protected bool IsCustomizationUnlocked()
        {
            // With no map, the null-conditional yields null and an empty sequence is used instead,
            // so the method returns false rather than throwing.
            IEnumerable<BuildingComponent> buildings = Stage.World.GetMap()?.GetBuildings(true) ?? Enumerable.Empty<BuildingComponent>();
            // Only the first building with a matching id is checked; any later duplicates are
            // ignored.
            BuildingComponent bodyShopBuilding = buildings.Where((b) => b.BuildingID == "menu_bodyshop_building").FirstOrDefault();
            if (bodyShopBuilding == null) { return false; }

            if (!bodyShopBuilding.IsOperational) { return false; }

            return true;
        }

        /// <summary>
        /// Visible is restored here because HideViewsBelow may have hidden this view while it sat
        /// under another.
        /// </summary>
        public virtual void OnFocusIn(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
            Visible = true;
            AddFocusedListeners();
        }
        /// <summary>
        /// Visibility is left alone; the stack decides it when a new view comes on top.
        /// </summary>
        public virtual void OnFocusOut(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
            RemoveFocusedListeners();
        }

        /// <summary>
        /// Virtual, so subclasses can override these methods to attach and detach their listeners.
        /// </summary>
        protected virtual void AddFocusedListeners()
        {
        }

        protected virtual void RemoveFocusedListeners()
        {
        }
        /// <summary>
        /// No-op in the base; args carries extra values passed with the push.
        /// </summary>
        public virtual void OnPush(ViewsStackActionArgs<CarDetailView> actionArgs, params object[] args)
        {
        }

        public virtual void OnPop(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
        }

        public virtual void OnAddedToStack(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
            // Keeps the owning stack so subclasses can push or pop sibling views through it.
            this.CarDetailViewStack = actionArgs.Stack as CarDetailViewStack;
        }

        public virtual void OnRemovedFromStack(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Level 0 targets fields declared here; higher levels go to the base with the level
            // reduced by one.
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); }
            else
            {
                // Tokens 1 to 5 must match GetFastToken's table; a value of the wrong type fails
                // the cast.
                switch (token)
                {
                    case 1: this.CarDetailViewStack = (CarDetailViewStack)value; break;// CarDetailViewStack
                    case 2: SingleInstance = (bool)value; break;// SingleInstance
                    case 3: SingleInstanceOnTop = (bool)value; break;// SingleInstanceOnTop
                    case 4: DisposeOnRemove = (bool)value; break;// DisposeOnRemove
                    case 5: IsKeepingBelowVisible = (bool)value; break;// IsKeepingBelowVisible
                    // Unknown tokens at this level throw FastAccessException.
                    default: throw new FastAccessException(token);
                }
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object returnValue;
            // Same level forwarding as SetFastValue; bool values are returned boxed.
            if (level != 0) { returnValue = base.GetFastValueAtLevel(token, level - 1); }
            else
            {
                switch (token)
                {
                    case 1: returnValue = this.CarDetailViewStack; break;// CarDetailViewStack
                    case 2: returnValue = SingleInstance; break;// SingleInstance
                    case 3: returnValue = SingleInstanceOnTop; break;// SingleInstanceOnTop
                    case 4: returnValue = DisposeOnRemove; break;// DisposeOnRemove
                    case 5: returnValue = IsKeepingBelowVisible; break;// IsKeepingBelowVisible
                    default: throw new FastAccessException(token);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// The synchronized static method locks on the type, so building the shared map cannot race
        /// between threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                // The key is made of assembly plus full type name, so tokens are scoped to this
                // class.
                const string typeKey = "[UserInterface.dll]UserInterface.Menus.CarCenter.Utils.CarDetailView";
                __FastAccessMap = new Dictionary<FastTokenKey, int>(5)
                {
                    [new FastTokenKey(typeKey, "CarDetailViewStack")] = 1,
                    [new FastTokenKey(typeKey, "SingleInstance")] = 2,
                    [new FastTokenKey(typeKey, "SingleInstanceOnTop")] = 3,
                    [new FastTokenKey(typeKey, "DisposeOnRemove")] = 4,
                    [new FastTokenKey(typeKey, "IsKeepingBelowVisible")] = 5,
                };
            }

            int token;
            // A hit adds the level in bits 24 and up, e.g. "SingleInstance" at level 0 stays 2; a
            // miss asks ContainerControl with the level raised by one.
            if (__FastAccessMap.TryGetValue(fastTokenKey, out token)) { token |= level << 24; }
            else { token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1); }
            return token;
        }
    }
}
