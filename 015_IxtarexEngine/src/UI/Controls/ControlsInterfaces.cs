/*
 * Declares contracts for UI stacks and values. Owners expose a MenuStack or a ViewsStack<T>, and
 * items on a ViewsStack<T> get push, pop, focus and add/remove callbacks, each carrying
 * ViewsStackActionArgs<T>. Value providers expose a value under an id and raise ValueChange. The
 * enums pick list layout, name menu stack events and give scroll directions.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
    public interface IMenusStackOwner
    {
        MenuStack MenuStack { get; }
    }

    /// <summary>
    /// Provides a value identified by an id and notifies when it changes.
    /// </summary>
    public interface IValueProvider
    {
        string ValueID { get; set; }
        object Value { get; set; }
        event ValueChangeDelegate ValueChange;
    }

    public interface IValueProvider<T> : IValueProvider
    {
        /// <summary>
        /// The new modifier hides the object-typed Value, so an implementer supplies both
        /// properties, and callers see the typed one only through IValueProvider&lt;T&gt;.
        /// </summary>
        new T Value { get; set; }
        void SetInitValue(T value);
    }

    /// <summary>
    /// T is constrained to DisplayObjectContainer, so only display containers can be stack items.
    /// </summary>
    public interface IViewsStackItem<T> where T : DisplayObjectContainer
    {
        bool DisposeOnRemove { get; }
        bool SingleInstance { get; }
        bool SingleInstanceOnTop { get; }
        /// <summary>
        /// The params array lets callers pass any number of extra arguments along with a push,
        /// including none.
        /// </summary>
        void OnPush(ViewsStackActionArgs<T> actionArgs, params object[] args);
        void OnFocusIn(ViewsStackActionArgs<T> actionArgs);
        void OnFocusOut(ViewsStackActionArgs<T> actionArgs);
        void OnPop(ViewsStackActionArgs<T> actionArgs);
        void OnAddedToStack(ViewsStackActionArgs<T> actionArgs);
        void OnRemovedFromStack(ViewsStackActionArgs<T> actionArgs);
    }

    public interface IViewsStackOwner<T> where T : DisplayObjectContainer
    {
        ViewsStack<T> ViewsStack { get; }
    }

    public enum ListStrategies
    {
        LeftAligned = 0,
        TopAligned = 1,
        HorizontalCentered = 2
    }

    public enum MenuEvent
    {
        None = 0,
        Push = 1,
        Pop = 2,
        FocusIn = 3,
        FocusOut = 4,
        StackChanged = 5
    }

    public delegate void MenuStackEventHandler(object sender, MenuEventArgs e);

    [Flags]
    public enum ScrollDirections
    {
        /// <summary>
        /// Horizontal has the value 0, so it is also what default(ScrollDirections) yields.
        /// </summary>
        Horizontal = 0,
        Vertical = 1
    }

    public delegate void ValueChangeDelegate(object sender, ValueChangeEventArgs e);

    public delegate void ValueChangeDelegate<T>(object sender, ValueChangeEventArgs<T> e);
}
