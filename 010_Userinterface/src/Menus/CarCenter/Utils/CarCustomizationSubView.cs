/*
 * Provides the base view for the customization sub-view stack. The stack drives it through
 * lifecycle hooks: OnAddedToStack keeps a typed reference to the owning stack, OnFocusIn shows the
 * view and attaches listeners, and OnFocusOut detaches them. Subclasses override the listener and
 * push/pop hooks to add their own behaviour. IsKeepingBelowVisible is read by
 * CarCustomizationSubViewStack to decide whether views under this one stay shown. The IFastAccess
 * members expose the fields by integer token: GetFastToken turns a type-and-name key into a token,
 * and the get/set methods switch on it or pass higher levels to the base class.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Menus.CarCenter.Utils
{
    public class CarCustomizationSubView : ContainerControl, IViewsStackItem<CarCustomizationSubView>, IFastAccess
    {
        public delegate void ToggleHomeButton(bool show);
        /// <summary>
        /// Assigned from outside or through fast-access token 1; it stays null until something sets
        /// it.
        /// </summary>
        public ToggleHomeButton OnToggleHomeButton;
        /// <summary>
        /// Set in OnAddedToStack by an "as" cast, so it is null when the owning stack is not a
        /// CarCustomizationSubViewStack.
        /// </summary>
        public CarCustomizationSubViewStack ViewStack;
        /// <summary>
        /// Name-to-token table shared by every instance and built lazily on the first GetFastToken
        /// call.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        public bool SingleInstance { get; protected set; } = true;
        public bool SingleInstanceOnTop { get; protected set; } = true;
        public bool DisposeOnRemove { get; protected set; } = true;
        /// <summary>
        /// False by default, so when this view is on top, the stack hides every view beneath it.
        /// </summary>
        public bool IsKeepingBelowVisible { get; protected set; } = false;

        public CarCustomizationSubView() : base()
        {
        }

        public override void Dispose()
        {
           MenuUtils.UnloadImages(this);
        }

        /// <summary>
        /// Visible is set back to true here because HideViewsBelow may have hidden this view while
        /// another view sat above it.
        /// </summary>
        public virtual void OnFocusIn(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
            Visible = true;
            AddFocusedListeners();
        }
        /// <summary>
        /// Leaves Visible untouched; whether this view stays shown once something is pushed over it
        /// is decided by the stack's HideViewsBelow.
        /// </summary>
        public virtual void OnFocusOut(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
            RemoveFocusedListeners();
        }

        /// <summary>
        /// Empty in the base; OnFocusIn and OnFocusOut call this and RemoveFocusedListeners as a
        /// pair, so a subclass should undo in one what it did in the other.
        /// </summary>
        protected virtual void AddFocusedListeners()
        {
        }

        protected virtual void RemoveFocusedListeners()
        {
        }

        /// <summary>
        /// No-op in the base; args holds whatever extra values were passed with the push.
        /// </summary>
        public virtual void OnPush(ViewsStackActionArgs<CarCustomizationSubView> actionArgs, params object[] args)
        {
        }

        public virtual void OnPop(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
        }

        public virtual void OnAddedToStack(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
            ViewStack = actionArgs.Stack as CarCustomizationSubViewStack;
        }

        public virtual void OnRemovedFromStack(ViewsStackActionArgs<CarCustomizationSubView> actionArgs)
        {
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Level counts class steps up the hierarchy: 0 means a field declared here, and
            // anything higher is forwarded to the base with the level reduced by one.
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); }
            else
            {
                // Token numbers must match the ones assigned in GetFastToken; a value of the wrong
                // type makes the cast throw.
                switch (token)
                {
                    case 1: OnToggleHomeButton = (ToggleHomeButton)value; break;// OnToggleHomeButton
                    case 2: ViewStack = (CarCustomizationSubViewStack)value; break;// ViewStack
                    case 3: SingleInstance = (bool)value; break;// SingleInstance
                    case 4: SingleInstanceOnTop = (bool)value; break;// SingleInstanceOnTop
                    case 5: DisposeOnRemove = (bool)value; break;// DisposeOnRemove
                    case 6: IsKeepingBelowVisible = (bool)value; break;// IsKeepingBelowVisible
                    // Any token outside 1 to 6 at this level is rejected with FastAccessException.
                    default: throw new FastAccessException(token);
                }
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object returnValue;
            // Uses the same level rule as SetFastValue; bool flags come back boxed as object.
            if (level != 0) { returnValue = base.GetFastValueAtLevel(token, level - 1); }
            else
            {
                switch (token)
                {
                    case 1: returnValue = OnToggleHomeButton; break;// OnToggleHomeButton
                    case 2: returnValue = ViewStack; break;// ViewStack
                    case 3: returnValue = SingleInstance; break;// SingleInstance
                    case 4: returnValue = SingleInstanceOnTop; break;// SingleInstanceOnTop
                    case 5: returnValue = DisposeOnRemove; break;// DisposeOnRemove
                    case 6: returnValue = IsKeepingBelowVisible; break;// IsKeepingBelowVisible
                    default: throw new FastAccessException(token);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so only one thread at a time can
        /// build or read the shared map.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                // The key joins assembly and full type name, so identical field names in other
                // classes get their own tokens.
                const string typeKey = "[UserInterface.dll]UserInterface.Menus.CarCenter.Utils.CarCustomizationSubView";
                __FastAccessMap = new Dictionary<FastTokenKey, int>(6)
                {
                    [new FastTokenKey(typeKey, "OnToggleHomeButton")] = 1,
                    [new FastTokenKey(typeKey, "ViewStack")] = 2,
                    [new FastTokenKey(typeKey, "SingleInstance")] = 3,
                    [new FastTokenKey(typeKey, "SingleInstanceOnTop")] = 4,
                    [new FastTokenKey(typeKey, "DisposeOnRemove")] = 5,
                    [new FastTokenKey(typeKey, "IsKeepingBelowVisible")] = 6,
                };
            }

            int token;
            // A hit puts the level in bits 24 and up, e.g. "ViewStack" at level 1 gives 2 | (1 <<
            // 24) = 16777218; a miss asks ContainerControl with the level raised by one.
            if (__FastAccessMap.TryGetValue(fastTokenKey, out token)) { token |= level << 24; }
            else { token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1); }
            return token;
        }
    }
}
