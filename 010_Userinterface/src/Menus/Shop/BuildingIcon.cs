/*
 * Lets a shop thumbnail image be dragged out of its list and put back. The constructor records the
 * container the icon starts in. Grab moves the icon into another container at the same screen
 * spot, swaps in the draggable image and doubles its scale. Move then follows the touch relative
 * to where Grab started, so Grab must run first. Release puts the icon back in the recorded
 * container at (0,0) with the small image and normal scale.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using static UserInterface.Utilities.ShopUtils;

namespace UserInterface.Menus.Shop
{
    class BuildingIcon
    {
        public Control icon { get; private set; }
        public ShopItemReport data { get; private set; }
        public DisplayObjectContainer parent { get; private set; }
        public Vector2 iconOrigin { get; private set; }
        public Vector2 touchOrigin { get; private set; }

        public BuildingIcon(Control icon, ShopItemReport data)
        {
            this.icon = icon;
            this.data = data;
            this.parent = icon.Parent;
        }

        public void Grab(DisplayObjectContainer newParent, Vector2 touchStagePos)
        {
            // Converts the icon's position through global space into the new parent's coordinates,
            // so the icon does not jump when reparented.
            var iconOriginGlobal = parent.LocalToGlobal(new Vector2(icon.X, icon.Y));
            iconOrigin = newParent.GlobalToLocal(iconOriginGlobal);
            touchOrigin = newParent.GlobalToLocal(icon.Stage.LocalToGlobal(touchStagePos));

            //put the image to draggable size and place it over the category slider;
            (icon as ImageLoaderBase).FullImagePath = data.building.DraggableShopImagePath;
            icon.Parent.RemoveChild(icon);
            newParent.AddChild(icon);
            icon.X = iconOrigin.X;
            icon.Y = iconOrigin.Y;
            icon.ScaleX = 2.0f;
            icon.ScaleY = 2.0f;
        }

        public void Release()
        {
            icon.Parent.RemoveChild(icon);
            parent.AddChild(icon);
            //put the image to small size again so it will seat correctly in category slider;
            (icon as ImageLoaderBase).FullImagePath = data.building.ShopImagePath;
            icon.X = 0;
            icon.Y = 0;
            icon.ScaleX = 1.0f;
            icon.ScaleY = 1.0f;
        }
        public void Move(Vector2 touchStagePos)
        {
            // The icon's parent is now the Grab target, so localTouch shares touchOrigin's
            // coordinates; e.g. iconOrigin (100,50) and a touch moved by (20,-5) place the icon at
            // (120,45).
            var localTouch = icon.Parent.GlobalToLocal(icon.Stage.LocalToGlobal(touchStagePos));
            var delta = localTouch - touchOrigin;
            icon.X = iconOrigin.X + delta.X;
            icon.Y = iconOrigin.Y + delta.Y;
        }
    }
}
