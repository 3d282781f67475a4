/*
 * Lets a control be dragged and dropped while it carries an action. Grab moves the icon under a
 * new parent and centers it on the touch. Move follows the touch from there, and Release returns
 * the icon to the parent it had when this object was built. Grab must come before Move, because
 * Move depends on the origins that Grab records.
 */
using Game.Data;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine;
using System.Linq.Expressions;
using Game.Utils;
using UserInterface.Bridges;
using Game.Tutorial;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.Gameplay.Buildings.Productions.Generic;

namespace UserInterface.Menus.Buildings
{
    class RecipeIcon
    {
        public Ixtarex.Engine.UI.Controls.Control         icon { get; private set; }
        public Game.Components.Gameplay.Utils.InteractableComponent.IAction data { get; private set; }
        public DisplayObjectContainer parent { get; private set; }
        public Vector2                 iconOrigin { get; private set; }
        public Vector2                 touchOrigin { get; private set; }

        public RecipeIcon(Ixtarex.Engine.UI.Controls.Control icon, Game.Components.Gameplay.Utils.InteractableComponent.IAction data)
        {
            this.icon = icon;
            this.data = data;
            // The parent is captured only once, so Release goes back here even after repeated
            // grabs.
            parent    = icon.Parent;
        }

        public void Grab(DisplayObjectContainer newParent, Vector2 touchStagePos)
        {
            icon.Parent.RemoveChild(icon);
            newParent.AddChild(icon);
            touchOrigin = newParent.GlobalToLocal(touchStagePos);
            // This centers the icon on the touch; for example, a touch at local (100,80) with a
            // 64x64 icon gives an origin of (68,48).
            iconOrigin  = new Vector2(touchOrigin.X - icon.Width / 2, touchOrigin.Y - icon.Height / 2);
            icon.X      = iconOrigin.X;
            icon.Y      = iconOrigin.Y;
        }

        public void Release()
        {
            icon.Parent.RemoveChild(icon);
            parent.AddChild(icon);
            // The icon lands at a fixed 16,16 offset, not where it was before the grab.
            icon.X = 16;
            icon.Y = 16;
        }

        public void Move(Vector2 touchStagePos)
        {
            // The drag delta uses the same parent space as touchOrigin because Grab already
            // reparented the icon.
            Vector2 move = icon.Parent.GlobalToLocal(touchStagePos) - touchOrigin;
            icon.X = iconOrigin.X + move.X;
            icon.Y = iconOrigin.Y + move.Y;
        }

        public Vector2 IconCenterPos()
        {
            return new Vector2(icon.X + icon.Width / 2, icon.Y + icon.Height / 2);
        }
    }
}
