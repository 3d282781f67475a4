/*
 * Lets any display object reach the views stack of its nearest owning ancestor and run stack
 * operations on it. GetViewsStack walks up the parents until it meets an IViewsStackOwner<T>, the
 * Stage or a root with no parent. Every other method gets its stack through GetViewsStack, so each
 * throws the same exception when no owner is found.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls {
    public static class ViewsStackExtensions {
        public static ViewsStack<T> GetViewsStack<T>(this DisplayObject fromTarget) where T : DisplayObjectContainer{
            ViewsStack<T> stack = null;
            // A container starts the search at itself, so an owner finds its own stack; any other
            // object starts at its parent.
            var container = fromTarget is DisplayObjectContainer ? fromTarget as DisplayObjectContainer : fromTarget.Parent;
            while (!(container is IViewsStackOwner<T>) && !(container is Stage) && container.Parent != null) {
                container = container.Parent;
            }

            if (container is IViewsStackOwner<T>) {
                stack = (container as IViewsStackOwner<T>).ViewsStack;
            }

            // Also reached when the owner's ViewsStack property is null.
            if (stack == null) {
                throw new NullReferenceException(string.Format("No {0} found for {1}, maybe this object is not attached to the stage?", typeof(IViewsStackOwner<T>), fromTarget));
            }
            return stack;
        }

        public static T PushView<T>(this DisplayObject fromTarget, Type type, params object[] param) where T : DisplayObjectContainer{
            var stack = fromTarget.GetViewsStack<T>();
            if (stack == null) {
                return default(T);
            }
            // If the stack is in the middle of an action, the push is queued, and the view is
            // returned before it is on the stack.
            return stack.Push(type, param);
        }

        public static T SwitchView<T>(this DisplayObject fromTarget, Type type, params object[] param) where T : DisplayObjectContainer{
            var stack = fromTarget.GetViewsStack<T>();
            if (stack == null) {
                return default(T);
            }
            return stack.Switch(type, param);
        }

        public static T PopView<T>(this DisplayObject fromTarget) where T : DisplayObjectContainer {
            var stack = fromTarget.GetViewsStack<T>();
            if (stack == null) {
                return default(T);
            }
            // Returns the current top, not the popped view, while a queued pop waits for a running
            // action.
            return stack.Pop();

        }

        public static void PopAllAboveView<T>(this DisplayObject fromTarget, Type type) where T : DisplayObjectContainer{
            // The search uses the last instance of the type. If none is found, nothing is removed.
            fromTarget.GetViewsStack<T>()?.PopAllAbove(type);
        }

        public static void ClearViews<T>(this DisplayObject fromTarget) where T : DisplayObjectContainer{
            fromTarget.GetViewsStack<T>()?.PopAll();
        }
    }
}
