/*
 * Event argument types for debug elements: a bare base, a show or hide flag, and an element
 * description with its kind, action and name. The created-element form adds text, a position, and
 * an optional object to follow, value source and HUD text interface.
 */
using Ixtarex.Engine;
using System;
using Ixtarex.Util;
namespace Game.Components.DebugUtilities
{
    public class DgMEventArgs : EventArgs
    {
    }
    public class DgMEventShowArgs : DgMEventArgs
    {
        /// <summary>
        /// The true default never survives, since the only constructor always assigns show.
        /// </summary>
        public bool Show { get; private set; } = true;
        public DgMEventShowArgs(bool show)
        {
            Show = show;
        }

    }
    public class DgMObjectEventArgs : DgMEventArgs
    {
        /// <summary>
        /// Kind, action and name are set once by the constructor, and the private setters keep them
        /// fixed from outside.
        /// </summary>
        public DebugComponent.TypeElement TypeElement { get; private set; }
        public DebugComponent.TypeAction TypeAction { get; private set; }
        public string Name { get; private set; }

        public DgMObjectEventArgs(DebugComponent.TypeElement typeElement, DebugComponent.TypeAction typeAction, string name)
        {
            TypeElement = typeElement;
            TypeAction = typeAction;
            Name = name;
        }
    }
    public class DgMObjectCreatedEventArgs : DgMObjectEventArgs
    {
        public string Text { get; private set; }
        public Vector3 Position3D { get; private set; }
        public Vector2 Position2D { get; private set; }
        public GameObject GameObjectToFollow { get; private set; }
        public DebugComponent.ValueToUpdate ValueToUpdate { get; private set; }
        /// <summary>
        /// This property is get-only, so only a constructor can set it.
        /// </summary>
        public DebugComponent.IDebugHudText DebugHudText { get; }
        /// <summary>
        /// The three-dimensional form sets Position3D and leaves Position2D at its default value.
        /// </summary>
        public DgMObjectCreatedEventArgs(DebugComponent.TypeElement typeElement, DebugComponent.TypeAction typeAction, string name, string text, Vector3 position, GameObject gameObjectToFollow = null, DebugComponent.ValueToUpdate valueToUpdate = null, DebugComponent.IDebugHudText dbgInterface = null) : base(typeElement, typeAction, name)
        {
            Text = text;
            Position3D = position;
            GameObjectToFollow = gameObjectToFollow;
            ValueToUpdate = valueToUpdate;
            DebugHudText = dbgInterface;
        }
        /// <summary>
        /// The screen-space form sets Position2D, leaves Position3D at its default and always
        /// stores null as the object to follow.
        /// </summary>
        public DgMObjectCreatedEventArgs(DebugComponent.TypeElement typeElement, DebugComponent.TypeAction typeAction, string name, string text, Vector2 position, DebugComponent.ValueToUpdate valueToUpdate = null, DebugComponent.IDebugHudText dbgInterface = null) : base(typeElement, typeAction, name)
        {
            Text = text;
            Position2D = position;
            GameObjectToFollow = null;
            ValueToUpdate = valueToUpdate;
            DebugHudText = dbgInterface;
        }
    }
}
