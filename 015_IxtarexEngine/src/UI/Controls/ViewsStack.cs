using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Controls {
    /// <summary>
    /// Represents a collection of ordered objects and the methods with which they can be accessed
    /// Contrary to a C# Stack, it allows elements to be accessed by their index and implements IEnumerable interface.
    /// Additionally, it supports Push() and Pop() from the middle of the Stack.
    /// </summary>
    /// <seealso cref="ViewsStackExtensions"/>
    /// <typeparam name="T">Type of item to be managed by the stack</typeparam>
    public class ViewsStack<T> : IEnumerable<T>, IEnumerable, ICollection<T>, IReadOnlyCollection<T>, IList<T>, IReadOnlyList<T> where T : DisplayObjectContainer {
        /// <summary>
        /// Callback invoked when Stack is updated
        /// </summary>
        /// <param name="sender">Instance from which the event originates</param>
        /// <param name="args">Event data associated with the change, available during callback invocation</param>
        public delegate void ChangeHandler(object sender, ViewsStackActionArgs<T> args);

        /// <summary>
        /// Event data associated with the change, available during callback invocation
        /// </summary>
        internal ViewsStackActionArgs<T>.ActionType currentAction;
        /// <summary>
        /// currentAction, currentTarget and currentArgs stay set while lifecycle callbacks and
        /// Change run; any action other than None makes a new stack call get queued instead of run.
        /// </summary>
        internal T currentTarget;
        private object[] currentArgs
        ;

        /// <summary>
        /// Callback invoked when Stack is updated
        /// </summary>
        public ChangeHandler Change;

        /// <summary>
        /// The DisplayObjectContainer default target for views.
        /// </summary>
        public DisplayObjectContainer DefaultContainer { get; set; }
        /// <summary>
        /// Index 0 is the bottom of the stack and the last index is the top, which holds focus.
        /// </summary>
        internal List<T> stack = new List<T>();
        private Dictionary<Type, DisplayObjectContainer> containerByType = new Dictionary<Type, DisplayObjectContainer>();

        /// <summary>
        /// The last item in the collection, 
        /// <see cref="Bottom"/>
        /// </summary>
        public T Top
        {
            get
            {
                if (stack.Count <= 0)
                {
                    return default(T);
                }
                return stack.ElementAt(stack.Count - 1);
            }
        }

        /// <summary>
        /// The first item in the collection,
        /// <see cref="Top"/>
        /// </summary>
        public T Bottom
        {
            get
            {
                if (stack.Count <= 0)
                {
                    return default(T);
                }
                return stack.ElementAt(0);
            }
        }

        /// <summary>
        /// Amount of items in the collection
        /// </summary>
        public int Count => stack.Count;

        /// <summary>
        /// Whether the collection is read-only, always false
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Access an item by its position in the stack
        /// <param name="index">Position of the item</param>
        /// </summary>
        public T this[int index]
        {
            get { return stack[index]; }
            set { stack[index] = value; }
        }

        /// <summary>
        /// Actions requested from inside callbacks are kept here and run one at a time, after the
        /// running action has cleared its arguments.
        /// </summary>
        private Queue<StackAction> actionQueue = new Queue<StackAction>();

        /// <summary>
        /// Insert object on top of the Stack
        /// <param name="item">Item to be pushed</param>
        /// <param name="args">Any amount of custom parameters to be sent</param>
        /// <returns>T</returns>
        /// </summary>
        public T Push(T item, params object[] args) {
            // The request is queued before any single-instance check, so those checks run only
            // when the queued push is actually replayed.
            if (currentAction != ViewsStackActionArgs<T>.ActionType.None) { /// Not natural calls should be delayed to respect method execution order
                actionQueue.Enqueue(new StackAction {
                    ActionType = ViewsStackActionArgs<T>.ActionType.Push,
                    ViewType = item.GetType(),
                    View = item,
                    Params = args
                });
                return item;
            }

            // Only the outermost call owns the action arguments; a nested call, such as one made
            // through Insert, leaves the caller's action and target untouched.
            bool updateActionArgsFlag = currentAction == ViewsStackActionArgs<T>.ActionType.None && currentTarget == null;
            T focusedItem = Top;

            // With an empty stack there is no focusedItem to compare against, so the
            // single-instance rules apply only once the stack holds at least one item.
            if (item is IViewsStackItem<T> && stack.Count > 0) {
                if (((IViewsStackItem<T>)item).SingleInstance) {
                    var lastItemOfType = LastInstanceOf(item.GetType());
                    if (lastItemOfType != null) {
                        // SingleInstance returns the existing view of the same exact type, and the
                        // new instance is neither added nor notified.
                        return lastItemOfType;
                    }
                } else if (((IViewsStackItem<T>)item).SingleInstanceOnTop) {
                    // SingleInstanceOnTop only blocks a duplicate of the same type when that type
                    // is on top; deeper copies are allowed.
                    if (item.GetType().Equals(focusedItem.GetType())) {
                        return focusedItem;
                    }
                }
            }

            if (updateActionArgsFlag) {
                currentAction = ViewsStackActionArgs<T>.ActionType.Push;
                currentTarget = item;
                currentArgs = args;
            }

            // The item is on the stack and in its container before any callback runs, so callbacks
            // already see it as Top.
            stack.Add(item);
            GetContainer(item)?.AddChild(item);

            ViewAdded(item);

            // The order is: the old top loses focus, then the new item receives OnPush, then it
            // receives focus, and Change is raised last.
            if (focusedItem != null) {
                ViewLostFocus(focusedItem);
            }
            ViewPushed(item, args);
            ViewGotFocus(item);
            Change?.Invoke(this, GetActionArgs());

            if (updateActionArgsFlag) {
                ClearActionArgs();
            }

            // Each finished action runs one queued action; the replayed action then runs the next
            // one, so the queue drains as a chain.
            StackActionsDequeue();
            return item;
        }

        /// <summary>
        /// Insert object on top of the Stack
        /// <param name="type">Item to be pushed</param>
        /// <param name="args">Any amount of custom parameters to be sent</param>
        /// <returns>T</returns>
        /// </summary>
        public T Push(Type type, params object[] args) {
            T view = Instantiate(type, args);
            return Push(view, args);
        }

        /// <summary>
        /// Insert object on top of the Stack
        /// <param name="type">Item to be pushed</param>
        /// <param name="param">Custom parameter to be sent</param>
        /// </summary>
        public void Push(Type type, object param) {
            // A null param leads to a push with no arguments, not to a one-element array that
            // holds null.
            if (param != null) {
                Push(type, new object[] { param });
            } else {
                Push(type);
            }
        }

        /// <summary>
        /// Insert object on top of the Stack, and remove any item previously on top
        /// <param name="item">Item to be pushed on top</param>
        /// <param name="args">Any amount of custom parameters to be sent</param>
        /// <returns>T</returns>
        /// </summary>
        public T Switch(T item, params object[] args) {
            T caller = Top;
            // Switching to the view already on top does nothing and raises no callbacks.
            if (caller == item) {
                return caller;
            }

            // Unlike Push, this check ignores SingleInstanceOnTop.
            if (item is IViewsStackItem<T> && stack.Count > 0 && ((IViewsStackItem<T>)item).SingleInstance) {
                var lastItemOfType = LastInstanceOf(item.GetType());
                if (lastItemOfType != null) {
                    return lastItemOfType;
                }
            }

            if (currentAction != ViewsStackActionArgs<T>.ActionType.None) { /// Not natural calls should be delayed to respect method execution order
                actionQueue.Enqueue(new StackAction {
                    ActionType = ViewsStackActionArgs<T>.ActionType.Switch,
                    ViewType = item.GetType(),
                    View = item,
                    Params = args
                });
                return item;
            }

            // The old top is taken off the list only when the switch runs, so a queued switch
            // leaves it in place until it is replayed.
            if (!stack.Remove(caller)) {
                // On an empty stack, Top is null and the remove fails, so Switch returns default
                // and adds nothing.
                return default(T);
            }
            currentAction = ViewsStackActionArgs<T>.ActionType.Switch;
            currentTarget = item;
            currentArgs = args;

            // The new item is added before the old top's callbacks run, so OnPop and
            // OnRemovedFromStage on the old top already see the new item as Top.
            stack.Add(item);
            GetContainer(item)?.AddChild(item);

            ViewLostFocus(caller);
            ViewPopped(caller);
            ViewRemoved(caller);
            DisposeOf(caller);

            ViewPushed(item, args);
            ViewGotFocus(item);
            Change?.Invoke(this, GetActionArgs());
            ClearActionArgs();

            StackActionsDequeue();
            return item;
        }

        /// <summary>
        /// Insert object on top of the Stack, and remove any item previously on top
        /// <param name="type">Item to be pushed on top</param>
        /// <param name="args">Any amount of custom parameters to be sent</param>
        /// <returns>T</returns>
        /// </summary>
        public T Switch(Type type, params object[] args) {
            T view = Instantiate(type, args);
            return Switch(view, args);
        }

        /// <summary>
        /// Insert object on top of the Stack, and remove any item previously on top
        /// <param name="type">Item to be pushed on top</param>
        /// <returns>T</returns>
        /// </summary>
        public T Switch(Type type) {
            T view = Instantiate(type);
            return Switch(view);
        }

        /// <summary>
        /// Take the last item off the stack
        /// </summary>
        public T Pop() {
            if (stack.Count <= 0) {
                return default(T);
            }

            if (currentAction != ViewsStackActionArgs<T>.ActionType.None) { /// Not natural calls should be delayed to respect method execution order
                actionQueue.Enqueue(new StackAction {
                    ActionType = ViewsStackActionArgs<T>.ActionType.Pop,
                });
                // A queued pop returns the current Top, which may not be the item the queued pop
                // later removes.
                return Top;
            }

            T item = Top;
            // Remove sees the item as Top and fires OnFocusOut, OnPop, OnRemovedFromStack and
            // Change; the new top then gets focus.
            Remove(item);

            StackActionsDequeue();
            return item;
        }

        /// <summary>
        /// Remove all items above the given item
        /// <param name="item">Item from where to start removal of all views</param>
        /// </summary>
        public void PopAllAbove(T item) {
            // A null item on an empty stack returns here; a null item on a non-empty stack reaches
            // IndexOf, which returns -1.
            if (Count == 0 || item == Top) {
                return;
            }

            int itemIndex = IndexOf(item);

            if (itemIndex == -1) {
                return;
            }

            if (currentAction != ViewsStackActionArgs<T>.ActionType.None) { /// Not natural calls should be delayed to respect method execution order
                actionQueue.Enqueue(new StackAction {
                    ActionType = ViewsStackActionArgs<T>.ActionType.PopAllAbove,
                    ViewType = item.GetType(),
                    View = item
                });
                return;
            }
            currentAction = ViewsStackActionArgs<T>.ActionType.PopAllAbove;
            currentTarget = item;
            currentArgs = null;

            // Only the top view loses focus; views in the middle get pop and remove callbacks but
            // no focus change.
            T caller = Top;
            ViewLostFocus(caller);

            // Items are removed from top to bottom, down to but not including itemIndex. For
            // example, with 5 items and itemIndex 1, indices 4, 3 and 2 are removed.
            for (int i = Count - 1; i > itemIndex; --i) {
                var removedItem = this[i];
                
                stack.Remove(removedItem);

                ViewPopped(removedItem);
                ViewRemoved(removedItem);
                DisposeOf(removedItem);
            }

            // After the loop, the target item is Top again and gets focus back.
            caller = Top;
            ViewGotFocus(caller);
            Change?.Invoke(this, GetActionArgs());
            ClearActionArgs();
            StackActionsDequeue();
        }
        /// <summary>
        /// Remove all items above the last instance of the given type
        /// <param name="type">Type of the item from where to start removal</param>
        /// </summary>
        public void PopAllAbove(Type type) {
            var item = LastInstanceOf(type);
            PopAllAbove(item);
        }
        /// <summary>
        /// Remove all items from the stack
        /// </summary>
        public void PopAll() {
            if (currentAction != ViewsStackActionArgs<T>.ActionType.None) { /// Not natural calls should be delayed to respect method execution order
                actionQueue.Enqueue(new StackAction {
                    ActionType = ViewsStackActionArgs<T>.ActionType.PopAll,
                });
                return;
            }
            currentAction = ViewsStackActionArgs<T>.ActionType.PopAll;
            currentTarget = Top;
            currentArgs = null;

            // An empty stack still sets and clears the action arguments, so queued actions run
            // even when there is nothing to pop.
            if (Count == 0) {
                ClearActionArgs();
                StackActionsDequeue();
                return;
            }

            T caller = Top;
            ViewLostFocus(caller);
            for (int i = Count - 1; i > -1; --i) {
                var item = this[i];
                stack.Remove(item);
                ViewPopped(item);
                ViewRemoved(item);
                DisposeOf(item);
            }
            // The loop has already emptied the list; this Clear only confirms it.
            stack.Clear();
            Change?.Invoke(this, GetActionArgs());
            ClearActionArgs();
            StackActionsDequeue();
        }

        /// <summary>
        /// Remove the first item from the stack and return it
        /// </summary>
        public T Shift() {
            T item = Bottom;
            // Shift and Unshift set the action arguments without checking for an action in
            // progress, so they are never queued and overwrite the current action's arguments.
            currentAction = ViewsStackActionArgs<T>.ActionType.Shift;
            currentTarget = item;
            currentArgs = null;
            // Remove sees currentAction already set, so it neither clears the arguments nor runs
            // queued actions here.
            Remove(item);
            ClearActionArgs();
            StackActionsDequeue();
            return item;
        }

        /// <summary>
        /// Insert an item at the beginning of the stack
        /// <param name="item">Item to be inserted at beginning of Stack</param>
        /// </summary>
        public T Unshift(T item, params object[] args) {
            if (item is IViewsStackItem<T> && ((IViewsStackItem<T>)item).SingleInstance) {
                var lastItemOfType = LastInstanceOf(item.GetType());
                if (lastItemOfType != null) {
                    return lastItemOfType;
                }
            }

            currentAction = ViewsStackActionArgs<T>.ActionType.Unshift;
            currentTarget = item;
            currentArgs = args;
            // Insert at index 0 on an empty stack goes through Push, because 0 >= Count.
            Insert(0, item, args);
            ClearActionArgs();
            StackActionsDequeue();
            return item;
        }

        /// <summary>
        /// Insert an item at the beginning of the stack
        /// <param name="type">Item to be inserted at beginning of Stack</param>
        /// </summary>
        public T Unshift(Type type, params object[] args) {
            T view = Instantiate(type, args);
            return Unshift(view, args);
        }

        /// <summary>
        /// Register a container for a given item type
        /// <param name="type">Type of the items to be added to the container</param>
        /// <param name="container">Container where to add the item</param>
        /// </summary>
        public void RegisterTypeContainer(Type type, DisplayObjectContainer container) {
            containerByType[type] = container;
        }

        /// <summary>
        /// Try to find last instance of a given type
        /// <param name="type">Type to search in stack</param>
        /// <returns>Last instance of type, if found, else null</returns>
        /// </summary>
        public T LastInstanceOf(Type type) {
            // The type must match exactly; instances of subclasses are not found.
            return stack.FindLast(new Predicate<T>(instance => instance.GetType().Equals(type)));
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            return stack.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Query if the stack contains a given item
        /// <param name="item">Item to search in stack</param>
        /// <returns>True if item found</returns>
        /// </summary>
        public bool Contains(T item) {
            return stack.Contains(item);
        }

        /// <summary>
        /// Query if the stack contains a given type
        /// <param name="type">Type to search in stack</param>
        /// <returns>True if type found</returns>
        /// </summary>
        public bool Contains(Type type) {
            return (Count > 0 && LastInstanceOf(type) != null);
        }

        /// <summary>
        /// Query if the stack contains a given value
        /// <param name="value">Value to search in the stack</param>
        /// <returns>True if value found</returns>
        /// </summary>
        public bool Contains(object value) {
            // Contains(object) and IndexOf(object) use the default equality of the items, while
            // LastInstanceOf compares types.
            return ((IEnumerable<object>)stack).Contains(value);
        }

        /// <summary>
        /// Search the stack for an item with the same reference, and return its index if any
        /// <param name="item">Item to search in the stack</param>
        /// <returns>The index of the first occurrence of an item equal to the item, if found; otherwise, -1</returns>
        /// </summary>
        public int IndexOf(T item) {
            return stack.IndexOf(item);
        }

        /// <summary>
        /// Search the stack for a given type, and return its index if any
        /// <param name="type">Type to search in the stack</param>
        /// <returns>The index of the first occurrence of an item equal to the item, if found; otherwise, -1</returns>
        /// </summary>
        public int IndexOf(Type type) {
            if (stack.Count > 0) {
                var lastItemOfType = LastInstanceOf(type);
                // This returns the index of the last instance of the type, not the first as the
                // summary states.
                return IndexOf(lastItemOfType);
            }
            return -1;
        }

        /// <summary>
        /// Search the stack for a given value, and return its index if any
        /// <param name="value">Value to search in the stack</param>
        /// <returns>The index of the first occurrence of an item equal to the item, if found; otherwise, -1</returns>
        /// </summary>
        public int IndexOf(object value) {
            return MoreLinq.IndexOf((IEnumerable<object>)stack, value);
        }

        /// <summary>
        /// Copies the stack to a compatible one-dimensional array, starting at a specified index of the target array
        /// <param name="array">One-dimensional array that is the destination of the elements copied from Stack Must have zero-based indexing</param>
        /// <param name="arrayIndex">Zero-based index in array at which copying starts</param>
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex) {
            stack.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Copies the stack to a compatible one-dimensional array, starting at a specified index of the target array
        /// <param name="array">One-dimensional array that is the destination of the elements copied from Stack Must have zero-based indexing</param>
        /// <param name="index">Zero-based index in array at which copying starts</param>
        /// </summary>
        public void CopyTo(Array array, int index) {
            // The cast throws for any array that is not a T[].
            stack.CopyTo((T[])array, index);
        }

        /// <summary>
        /// Add a new item to the stack
        /// <param name="item">Item to add</param>
        /// </summary>
        public void Add(T item) {
            Push(item);
        }

        /// <summary>
        /// Add a new item to the stack
        /// <param name="type">Type of the item to add</param>
        /// </summary>
        public void Add(Type type) {
            Push(type);
        }

        /// <summary>
        /// Add a new item to the stack
        /// <param name="value">Item to add</param>
        /// <returns>The position where item was inserted</returns>
        /// </summary>
        public int Add(object value) {
            Add((T)value);
            // The returned index is that of the first occurrence; after a SingleInstance push it
            // may be the existing item's index.
            return IndexOf(value);
        }

        /// <summary>
        /// Insert an item into the stack
        /// <param name="index">Position where the item should be inserted</param>
        /// <param name="item">Item to add</param>
        /// </summary>
        public void Insert(int index, T item) {
            // Insert does not check whether an action is in progress, so calls made during
            // callbacks run immediately instead of being queued.
            bool updateActionArgsFlag = currentAction == ViewsStackActionArgs<T>.ActionType.None && currentTarget == null;

            // Any index at or past the end falls through to Push, with its focus callbacks. For
            // example, with 3 items, Insert(7, x) pushes x on top.
            if (index >= Count) {
                Push(item);
                return;
            }

            if (updateActionArgsFlag) {
                currentAction = ViewsStackActionArgs<T>.ActionType.Insert;
                currentTarget = item;
                currentArgs = null;
            }

            stack.Insert(index, item);
            var container = GetContainer(item);
            // The display index is capped at the container's child count. Stack positions and
            // child positions can differ when the container holds other children or is shared by
            // view types.
            int safeIndex = Math.Min(index, container.NumChildren);
            // An inserted view never changes focus, even though it receives OnAddedToStack.
            container?.AddChildAt(item, safeIndex);

            ViewAdded(item);
            Change?.Invoke(this, GetActionArgs());

            if (updateActionArgsFlag) {
                ClearActionArgs();
            }
        }

        /// <summary>
        /// Insert an item into the stack
        /// <param name="index">Position where the item should be inserted</param>
        /// <param name="item">Item to add</param>
        /// <param name="args">Any amount of custom parameters to be sent</param>
        /// </summary>
        public void Insert(int index, T item, params object[] args) {
            bool updateActionArgsFlag = currentAction == ViewsStackActionArgs<T>.ActionType.None && currentTarget == null;

            if (index >= Count) {
                Push(item, args);
                return;
            }

            if (updateActionArgsFlag) {
                currentAction = ViewsStackActionArgs<T>.ActionType.Insert;
                currentTarget = item;
                currentArgs = args;
            }

            // This overload adds the view to the display list before adding it to the stack; the
            // other Insert overload does it in the opposite order.
            var container = GetContainer(item);
            int safeIndex = Math.Min(index, container.NumChildren);
            container?.AddChildAt(item, safeIndex);

            stack.Insert(index, item);
            ViewAdded(item);
            Change?.Invoke(this, GetActionArgs());

            if (updateActionArgsFlag) {
                ClearActionArgs();
            }
        }

        /// <summary>
        /// Insert an item into the stack
        /// <param name="index">Position where the item should be inserted</param>
        /// <param name="type">Item to be added</param>
        /// <param name="args">Any amount of custom parameters to be sent</param>
        /// </summary>
        public void Insert(int index, Type type, params object[] args) {
            T view = Instantiate(type, args);
            Insert(index, view, args);
        }

        /// <summary>
        /// Insert an item into the stack
        /// <param name="index">Position where the item should be inserted</param>
        /// <param name="value">Value to add to the stack</param>
        /// </summary>
        public void Insert(int index, object value) {
            Insert(index, (T)value);
        }

        /// <summary>
        /// Remove an item from the stack
        /// <param name="item">Item to remove</param>
        /// <returns>Wheter or not item was found and removed from stack</returns>
        /// </summary>
        public bool Remove(T item) {
            // isOnTop must be read before the list changes; after removal, Top is a different
            // item.
            bool isOnTop = item == Top;
            bool wasRemoved = stack.Remove(item);
            bool updateActionArgsFlag = currentAction == ViewsStackActionArgs<T>.ActionType.None && currentTarget == null;

            if (!wasRemoved) {
                return false;
            }

            // Only removing the top view counts as a Pop with focus and OnPop callbacks; removing
            // a lower view raises only OnRemovedFromStack.
            if (isOnTop) {
                if (updateActionArgsFlag) {
                    currentAction = ViewsStackActionArgs<T>.ActionType.Pop;
                    currentTarget = item;
                    currentArgs = null;
                }
                ViewLostFocus(item);
                ViewPopped(item);
            } else {
                if (updateActionArgsFlag) {
                    currentAction = ViewsStackActionArgs<T>.ActionType.Remove;
                    currentTarget = item;
                    currentArgs = null;
                }
            }

            ViewRemoved(item);
            DisposeOf(item);

            if (isOnTop && Count > 0) {
                var caller = Top;
                ViewGotFocus(caller);
            }
            Change?.Invoke(this, GetActionArgs());

            // Queued actions are run only by the outermost action, once its arguments are cleared.
            if (updateActionArgsFlag) {
                ClearActionArgs();
                StackActionsDequeue();
            }
            return wasRemoved;
        }

        /// <summary>
        /// Remove the first occurence of items of this type from the stack
        /// <param name="type">Type to remove</param>
        /// </summary>
        public void Remove(Type type) {
            // Despite the summary, IndexOf(Type) gives the last instance of the type, so that is
            // the one removed.
            int index = IndexOf(type);
            if (index > -1) {
                RemoveAt(index);
            }
        }

        /// <summary>
        /// Remove the first instance of item with this value from the stack
        /// <param name="value">Item value to remove</param>
        /// </summary>
        public void Remove(object value) {
            Remove((T)value);
        }

        /// <summary>
        /// Remove the first instance of item at the specified index from the stack
        /// <param name="index">Position where the item should be removed from</param>
        /// </summary>
        public void RemoveAt(int index) {
            var item = stack[index];
            Remove(item);
        }

        /// <summary>
        /// Remove all instances from the stack. Equivalent to PopAll()
        /// </summary>
        public void Clear() {
            PopAll();
        }

        private T Instantiate(Type type, params object[] args) {

            // args are not used in creating the view; they are only passed to OnPush and to the
            // Change event.
            return (T)DisplayObject.Create(type);
        }

        /// <summary>
        /// A new args object is built for each callback, so each callback sees the state of the
        /// action at that moment.
        /// </summary>
        private ViewsStackActionArgs<T> GetActionArgs() {
            return new ViewsStackActionArgs<T> {
                Action = currentAction,
                Target = currentTarget,
                Args = currentArgs,
                Stack = this
            };
        }

        private void ClearActionArgs() {
            currentAction = ViewsStackActionArgs<T>.ActionType.None;
            currentTarget = null;
            currentArgs = null;
        }

        /// <summary>
        /// Only one action is taken per call; the rest run as the chain continues through that
        /// action's own call to this method.
        /// </summary>
        private StackAction StackActionsDequeue() {
            if (actionQueue.Count <= 0) {
                return default(StackAction);
            }

            StackAction action = actionQueue.Dequeue();
            switch (action.ActionType) {
                case ViewsStackActionArgs<T>.ActionType.Push:
                    // A queued item takes priority over its type; ViewType is only used when no
                    // instance was queued.
                    if (action.View != null) {
                        Push(action.View, action.Params);
                    } else {
                        Push(action.ViewType, action.Params);
                    }
                    break;
                case ViewsStackActionArgs<T>.ActionType.Switch:
                    if (action.View != null) {
                        Switch(action.View, action.Params);
                    } else {
                        Switch(action.ViewType, action.Params);
                    }
                    break;
                case ViewsStackActionArgs<T>.ActionType.Pop:
                    Pop();
                    break;
                case ViewsStackActionArgs<T>.ActionType.PopAllAbove:
                    if (action.View != null) {
                        PopAllAbove(action.View);
                    } else {
                        PopAllAbove(action.ViewType);
                    }
                    break;
                case ViewsStackActionArgs<T>.ActionType.PopAll:
                    PopAll();
                    break;
            }
            return action;
        }

        internal virtual DisplayObjectContainer GetContainer(Type type) {
            DisplayObjectContainer container;
            if (containerByType.TryGetValue(type, out container)) {
                return container;
            }
            if (DefaultContainer == null) {
                // There is no fallback: an unregistered type with no DefaultContainer throws
                // before the view is attached.
                throw new NullReferenceException(string.Format("No Default container specified for ViewsStack {0}", this));
            }

            return DefaultContainer;
        }

        internal virtual DisplayObjectContainer GetContainer(T item) {
            return GetContainer(item.GetType());
        }

        internal virtual void ViewAdded(T item) {
            if (item is IViewsStackItem<T>) {
                ((IViewsStackItem<T>)item).OnAddedToStack(GetActionArgs());
            }
        }

        internal virtual void ViewPushed(T item, params object[] args) {
            if (item is IViewsStackItem<T>) {
                ((IViewsStackItem<T>)item).OnPush(GetActionArgs(), args);
            }
        }

        internal virtual void ViewGotFocus(T item) {
            if (item is IViewsStackItem<T>) {
                ((IViewsStackItem<T>)item).OnFocusIn(GetActionArgs());
            }
        }

        internal virtual void ViewLostFocus(T item) {
            if (item is IViewsStackItem<T>) {
                ((IViewsStackItem<T>)item).OnFocusOut(GetActionArgs());
            }
        }

        internal virtual void ViewPopped(T item) {
            if (item is IViewsStackItem<T>) {
                ((IViewsStackItem<T>)item).OnPop(GetActionArgs());
            }
        }

        internal virtual void ViewRemoved(T item) {
            if (item is IViewsStackItem<T>) {
                ((IViewsStackItem<T>)item).OnRemovedFromStack(GetActionArgs());
            }
        }

        private void DisposeOf(T item) {
            // Views that are not IViewsStackItem, or that do not set DisposeOnRemove, stay
            // attached to their parent after removal.
            if (item is IViewsStackItem<T> && ((IViewsStackItem<T>)item).DisposeOnRemove) {
                item.Parent?.RemoveChild(item);
                if (item is IDisposable) {
                    ((IDisposable)item).Dispose();
                }
            }
        }

        private struct StackAction {
            public ViewsStackActionArgs<T>.ActionType ActionType;
            public T View;
            public Type ViewType;
            public object[] Params;
        }

        /// <summary>
        /// Insert an item on top of the Stack.
        /// Equivalent to stack.Push(T).
        /// </summary>
        /// <seealso cref="Push(T)"/>
        public static ViewsStack<T> operator +(ViewsStack<T> stack, T item) {
            stack.Push(item);
            return stack;
        }

        /// <summary>
        /// Insert an item of a given type on top of the Stack.
        /// Equivalent to stack.Push(Type).
        /// </summary>
        /// <seealso cref="Push(Type)"/>
        public static ViewsStack<T> operator +(ViewsStack<T> stack, Type type) {
            stack.Push(type);
            return stack;
        }

        /// <summary>
        /// Remove a given item from the stack.
        /// Equivalent to stack.Remove(T).
        /// </summary>
        /// <seealso cref="Remove(T)"/>
        public static ViewsStack<T> operator -(ViewsStack<T> stack, T item) {
            stack.Remove(item);
            return stack;
        }

        /// <summary>
        /// Remove the first occurence of items of the given type from the stack.
        /// Equivalent to stack.Remove(Type).
        /// </summary>
        /// <seealso cref="Remove(Type)"/>
        public static ViewsStack<T> operator -(ViewsStack<T> stack, Type type) {
            stack.Remove(type);
            return stack;
        }
    }

    /// <summary>
    /// Event arguments that can be retrieved from ViewsStack.Change event in eventual callback.
    /// </summary>
    /// <typeparam name="T">Type of item managed by the stack</typeparam>
    public class ViewsStackActionArgs<T> : EventArgs where T : DisplayObjectContainer {

        /// <summary>
        /// Available Views Stack actions.
        /// </summary>
        public enum ActionType {
            None,
            Push,
            Switch,
            Insert,
            Pop,
            PopAll,
            PopAllAbove,
            Remove,
            Shift,
            Unshift
        }

        /// <summary>
        /// The action that triggered the change
        /// </summary>
        public ActionType Action { get; set; }

        /// <summary>
        /// The action target of the action
        /// </summary>
        public T Target { get; set; }

        /// <summary>
        /// Additional arguments that were passed along the action
        /// </summary>
        public object[] Args { get; set; }

        /// <summary>
        /// The ViewsStack that triggered the change
        /// </summary>
        public ViewsStack<T> Stack { get; set; }

        public override string ToString() {
            // Target is null for a PopAll on an empty stack, so this throws in that case.
            return "Action:" + Action.ToString() + ",Target:" + Target.ToString() + ",Stack:" + Stack.ToString() + ",(" + base.ToString() + ")";
        }
    }
}
