/*
 * Draws a circular on-screen gizmo with confirm, cancel and transform markers, and places it over
 * a 3D point. The constructor lays out the ring image and three children, and raises OnConfirm or
 * OnCancel from the two buttons' clicks. The ring and the transform marker take no mouse input, so
 * callers test touches geometrically with IsInCircle and IsInTransformZone. Both of those convert
 * a screen position into this control's local space first. SetPosition projects a world position
 * through the main camera and centres the gizmo on it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter
{
    public class ProjectorGizmo : Control, IFastAccess
    {
        public event ProjectorGizmo.Confirm OnConfirm;

        public event ProjectorGizmo.Cancel OnCancel;

        /// <summary>
        /// Set once to half the constructor width, the same value IsInCircle compares against while
        /// AnchorBounds is unchanged.
        /// </summary>
        public float Radius { get; private set; }

        public ProjectorGizmo(float width, float height)
        {
            base.AnchorBounds = new Rectangle(0f, 0f, width, height);
            this.Radius = width / 2f;
            ImageSprite imageSprite = new ImageSprite();
            imageSprite.ImageBounds = new Rectangle(0f, 0f, width, height);
            imageSprite.ScaleMode = ScaleMode.NoScale;
            imageSprite.Path = "Menus/assets/png/" + Assets.car_customization.wheel_circle;
            imageSprite.MouseChildren = false;
            imageSprite.MouseEnabled = false;
            base.AddChild(imageSprite);
            FancyButton confirmButton = MenuUtils.CreateBitmapButton(133f, 104f, "Menus/assets/png/" + Assets.car_customization.wheel_check, null, null, 0f, 0f);
            confirmButton.MouseChildren = false;
            confirmButton.Name = "LiveriesColorGizmoConfirmButton";
            confirmButton.X = (width - confirmButton.AnchorBounds.Width) / 2f;
            // Centred horizontally, with the button's middle 20 above the bottom edge. With height
            // 400 and a button whose AnchorBounds height is 104, Y = 400 - 52 - 20 = 328.
            confirmButton.Y = height - confirmButton.AnchorBounds.Height / 2f - 20f;
            // The event is copied to a local before invoking, so a click with no subscriber does
            // nothing.
            confirmButton.onClick += delegate ()
            {
                ProjectorGizmo.Confirm onConfirm = this.OnConfirm;
                if (onConfirm != null)
                {
                    onConfirm();
                }
            };
            base.AddChild(confirmButton);
            FancyButton cancelButton = MenuUtils.CreateBitmapButton(133f, 104f, "Menus/assets/png/" + Assets.car_customization.wheel_cancel, null, null, 0f, 0f);
            cancelButton.MouseChildren = false;
            cancelButton.Name = "LiveriesColorGizmoCancelButton";
            cancelButton.X = -40f;
            // Pushed 40 past the left edge and centred vertically, so the button overhangs the
            // ring.
            cancelButton.Y = height * 0.5f - cancelButton.AnchorBounds.Height * 0.5f;
            cancelButton.onClick += delegate ()
            {
                ProjectorGizmo.Cancel onCancel = this.OnCancel;
                if (onCancel != null)
                {
                    onCancel();
                }
            };
            base.AddChild(cancelButton);
            this._transformZone = new BitmapBase("Menus/assets/png/" + Assets.car_customization.wheel_rotate, false, 50f, 50f);
            this._transformZone.MouseChildren = false;
            this._transformZone.Name = "LiveriesColorGizmoTransformButton";
            // The marker's middle sits 20 inside the right edge. Width 400 and a 50-wide marker
            // give X = 400 - 25 - 20 = 355, spanning 355 to 405, partly outside the circle.
            this._transformZone.X = width - this._transformZone.Width / 2f - 20f;
            this._transformZone.Y = (height - this._transformZone.Height) / 2f;
            this._transformZone.MouseChildren = false;
            // With mouse input off, this marker does not catch touches itself; IsInTransformZone
            // tests its rectangle instead.
            this._transformZone.MouseEnabled = false;
            base.AddChild(this._transformZone);
        }

        /// <summary>
        /// Centre in local coordinates, the same point IsInCircle measures from.
        /// </summary>
        public Vector2 LocalCenter()
        {
            return new Vector2(base.AnchorBounds.Width / 2f, base.AnchorBounds.Height / 2f);
        }

        /// <summary>
        /// Inclusive distance test against half the width. With a 400 by 400 gizmo the centre is
        /// (200,200), and a local point (480,200) is 280 away, so it lies outside.
        /// </summary>
        public bool IsInCircle(Vector2 screenPos)
        {
            Vector2 localPos = base.GlobalToLocal(screenPos);
            Vector2 center = new Vector2(base.AnchorBounds.Width / 2f, base.AnchorBounds.Height / 2f);
            return (localPos - center).Length <= base.AnchorBounds.Width / 2f;
        }

        /// <summary>
        /// Axis-aligned box test with inclusive edges, using the marker's local X, Y, Width and
        /// Height.
        /// </summary>
        public bool IsInTransformZone(Vector2 screenPos)
        {
            Vector2 localPos = base.GlobalToLocal(screenPos);
            return localPos.X >= this._transformZone.X && localPos.X <= this._transformZone.X + this._transformZone.Width && localPos.Y >= this._transformZone.Y && localPos.Y <= this._transformZone.Y + this._transformZone.Height;
        }

        /// <summary>
        /// The gizmo must be on a stage and have a parent, since both are dereferenced. The
        /// half-size offset puts the gizmo's centre, not its top-left corner, on the projected
        /// point.
        /// </summary>
        public void SetPosition(Vector3 worldPos)
        {
            Vector2 position = base.Stage.World.MainCamera.WorldToScreen(worldPos, base.Stage.GlobalViewportSize);
            position = this.Parent.GlobalToLocal(position);
            base.X = position.X - base.AnchorBounds.Width / 2f;
            base.Y = position.Y - base.AnchorBounds.Height / 2f;
        }

        /// <summary>
        /// Uses the same token scheme as LiveryView: level 0 covers this class's tokens 1 to 4, and
        /// higher levels go to the base with the level reduced by one. Assigning token 1 or 2
        /// replaces the whole event delegate, dropping existing subscribers.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            bool forBase = level != 0;
            if (forBase)
            {
                this.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        this.OnConfirm = (ProjectorGizmo.Confirm)value;
                        break;
                    case 2:
                        this.OnCancel = (ProjectorGizmo.Cancel)value;
                        break;
                    case 3:
                        this._transformZone = (BitmapBase)value;
                        break;
                    case 4:
                        this.Radius = (float)value;
                        break;
                    default:
                        throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Returns the event delegates themselves, which are null when nothing is subscribed, and
        /// Radius boxed as a float.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            bool forBase = level != 0;
            object result;
            if (forBase)
            {
                result = this.GetFastValueAtLevel(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        result = this.OnConfirm;
                        break;
                    case 2:
                        result = this.OnCancel;
                        break;
                    case 3:
                        result = this._transformZone;
                        break;
                    case 4:
                        result = this.Radius;
                        break;
                    default:
                        throw new FastAccessException(token);
                }
            }
            return result;
        }

        /// <summary>
        /// Synchronized locks on the type so the map is built only once. Unknown names fall through
        /// to Control one level up, and own tokens get the level shifted into bits 24 and above.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetProjectorGizmoFastToken(FastTokenKey fastTokenKey, int level)
        {
            bool mapMissing = ProjectorGizmo.__FastAccessMap == null;
            if (mapMissing)
            {
                ProjectorGizmo.__FastAccessMap = new Dictionary<FastTokenKey, int>(4)
                {
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.ProjectorGizmo", "OnConfirm"),
                        1
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.ProjectorGizmo", "OnCancel"),
                        2
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.ProjectorGizmo", "_transformZone"),
                        3
                    },
                    {
                        new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.ProjectorGizmo", "Radius"),
                        4
                    }
                };
            }
            int result;
            bool notOwnToken = !ProjectorGizmo.__FastAccessMap.TryGetValue(fastTokenKey, out result);
            if (notOwnToken)
            {
                result = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            else
            {
                result |= level << 24;
            }
            return result;
        }

        private BitmapBase _transformZone;

        /// <summary>
        /// Lazily built token map shared by all gizmos.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public delegate void Confirm();

        public delegate void Cancel();
    }
}
