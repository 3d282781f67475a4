/*
 * Builds and lays out a full-screen popup saying a feature unlocks at a given level. It has a
 * dimming blocker, a masked image band with gradients, a lock icon on a metal circle showing the
 * level, and title and description text. ElementsSetup creates all thirteen children once, with
 * starting text and images. Show then replaces those from the LockedFeatureGameError carried in
 * the popup data. AlignAssets recomputes every position after setup, after Show and whenever
 * bounds are recomputed, because sizes depend on loaded images and measured text heights. Any tap
 * on the stage hides the popup, and the IFastAccess members map numeric tokens to the child
 * fields, passing other levels to PopupBase.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using TextFormatAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign;
using Sprite = Ixtarex.Engine.UI.Flash.Display.Sprite;

namespace UserInterface.Popups
{
    /// <summary>
    /// Popup subclass that also implements IFastAccess; its own field tokens run from 1 to 13, and
    /// names it does not own fall through to PopupBase one level further down.
    /// </summary>
    public class LockedFeaturePopup : PopupBase, IFastAccess
    {
        /// <summary>
        /// Translucent black rectangle covering the viewport; it is added first, so it sits beneath
        /// every other child and dims the screen behind the popup.
        /// </summary>
        private Sprite mc_blocker;
        /// <summary>
        /// Invisible rectangle, as wide as the viewport and 455 high, used only as the layout frame
        /// for the image band; most other children are positioned relative to it.
        /// </summary>
        private Sprite bounds;
        
        private TextBase tf_label;
        private TextBase tf_label_part2;
        private TextBase tf_sub_label;
        
        private BitmapBase mc_image_feature_fg;
        private BitmapBase mc_image_feature_bg;
        /// <summary>
        /// Mask for both feature images, kept at the same position and size as bounds so the images
        /// are clipped to the band.
        /// </summary>
        private Sprite mc_image_mask;
        
        private TextBase tf_label_lock;
        private BitmapBase mc_lock;
        private BitmapBase mc_metal_circle;
        
        private BitmapBase mc_bottom_gradient;
        private BitmapBase mc_top_gradient;

        /// <summary>
        /// Lazily built map from field keys to this class's tokens; it is created inside
        /// GetLockedFeatureFastToken under the type lock.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        
        
        public LockedFeaturePopup()
        {
            Name = "LockedFeaturePopup";
        }
        
        /// <summary>
        /// Runs once from PopupBase.Init when the popup first reaches the stage; base setup runs
        /// first, then children are created back to front, since each AddChild places the new child
        /// above earlier ones.
        /// </summary>
        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            // The viewport is read once here; the blocker and the bounds width are sized from it,
            // and AlignAssets never resizes either one.
            var viewport = LocalViewport;

            mc_blocker = new Sprite();
            mc_blocker.Name = "mc_blocker";
            mc_blocker.Graphics.BeginFill(0x000000);
            mc_blocker.Graphics.DrawRect(0, 0, viewport.Width, viewport.Height);
            mc_blocker.Alpha = 0.3f;
            mc_blocker.Graphics.EndFill();
            AddChild(mc_blocker);
            // The rectangle is drawn at local 0,0 and then moved to the viewport origin, so it
            // covers exactly the viewport even when that origin is not 0,0.
            mc_blocker.X = viewport.X;
            mc_blocker.Y = viewport.Y;
            
            bounds = new Sprite();
            bounds.Name = "bounds";
            bounds.Graphics.BeginFill(0x000000);
            // Only the width follows the viewport; the 455 height is fixed, so the band keeps that
            // height on every screen size.
            bounds.Graphics.DrawRect(0, 0, viewport.Width, 455);
            bounds.Visible = false;
            bounds.Graphics.EndFill();
            AddChild(bounds);

            mc_image_mask = new Sprite();
            mc_image_mask.Name = "mc_image_mask";
            mc_image_mask.Graphics.BeginFill(0x000000);
            // Drawn from bounds before AlignAssets has moved bounds; AlignAssets later sets the
            // mask's position and size to match bounds.
            mc_image_mask.Graphics.DrawRect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            mc_image_mask.Graphics.EndFill();
            AddChild(mc_image_mask);

            mc_image_feature_bg = new BitmapBase();
            mc_image_feature_bg.Name = "mc_image_feature_bg";
            AddChild(mc_image_feature_bg);
            mc_image_feature_bg.Mask = mc_image_mask;

            mc_image_feature_fg = new BitmapBase();
            mc_image_feature_fg.Name = "mc_image_feature_fg";
            AddChild(mc_image_feature_fg);
            mc_image_feature_fg.Mask = mc_image_mask;

            mc_bottom_gradient = new BitmapBase();
            mc_bottom_gradient.Alpha = 0.35f;
            AddChild(mc_bottom_gradient);
            mc_bottom_gradient.Img = shop.scrollgradient;

            mc_top_gradient = new BitmapBase();
            mc_top_gradient.Alpha = 0.35f;
            AddChild(mc_top_gradient);
            mc_top_gradient.Img = shop.scrollgradient;
            // A vertical flip mirrors the gradient about its origin. With that origin placed on
            // the top edge of bounds, it extends upward, while the bottom gradient hangs below the
            // bottom edge.
            mc_top_gradient.ScaleY = -1;
            
            mc_metal_circle = new BitmapBase();
            mc_metal_circle.Name = "mc_metal_circle";
            mc_metal_circle.Img = unlock_popup.circle3D;
            mc_metal_circle.Width = 240f;
            // Width 240 is set first and ScaleY copied from ScaleX, so the circle keeps its aspect
            // ratio.
            mc_metal_circle.ScaleY = mc_metal_circle.ScaleX;
            AddChild(mc_metal_circle);

            mc_lock = new BitmapBase();
            mc_lock.Name = "mc_lock";
            mc_lock.Img = unlock_popup.icon_lockglow;
            AddChild(mc_lock);
            
            Colorize.Tint(mc_lock, 0xF5385F, 85);

            tf_label = new TextBase();
            tf_label.Name = "tf_label";
            tf_label.Width = 480f;
            tf_label.FontName = "rajdhani_semibold";
            tf_label.Align = TextFormatAlign.Left;
            // Starting text only; Show overwrites this and the other three labels from the error
            // data.
            tf_label.Text = "THE RACE IS UNLOCKED";
            tf_label.FontSize = 60;
            tf_label.TextColor = 0xFFFFFF;
            AddChild(tf_label);

            tf_label_part2 = new TextBase();
            tf_label_part2.Name = "tf_label_part2";
            tf_label_part2.Width = 480f;
            tf_label_part2.FontName = "rajdhani_semibold";
            tf_label_part2.Align = TextFormatAlign.Left;
            tf_label_part2.Text = "AT LEVEL";
            tf_label_part2.FontSize = 60;
            tf_label_part2.TextColor = 0xFFFFFF;
            AddChild(tf_label_part2);
            
            tf_sub_label = new TextBase();
            tf_sub_label.Name = "tf_sub_label";
            tf_sub_label.Width = 360f;
            tf_sub_label.FontName = "rajdhani_semibold";
            tf_sub_label.Multiline = true;
            tf_sub_label.Align = TextFormatAlign.Left;
            tf_sub_label.TextColor = 0x62d9ff;
            tf_sub_label.AntiSpillType = AntiSpillType.None;
            tf_sub_label.Text = "Send ships to islands to bring back exotic goods.";
            tf_sub_label.FontSize = 30;
            AddChild(tf_sub_label);
            
            tf_label_lock = new TextBase();
            tf_label_lock.Name = "tf_label_lock";
            // The lock image's Img is already assigned, so its width is known here; matching it
            // lets centered text line up with the icon.
            tf_label_lock.Width = mc_lock.Width;
            tf_label_lock.Align = TextFormatAlign.Center;
            tf_label_lock.Text = "99";
            tf_label_lock.FontName = "rajdhani_semibold";
            tf_label_lock.FontSize = 58;
            tf_label_lock.TextColor = 0xFFFFFF;
            AddChild(tf_label_lock);

            // Positions everything once the children exist; the same layout runs again after Show,
            // because new text and images change the measured sizes.
            AlignAssets();
        }

        /// <summary>
        /// Re-runs the layout before the base computes bounds, so the returned rectangle reflects
        /// current child positions.
        /// </summary>
        public override Rectangle UpdateLocalBounds() {
            AlignAssets();
            return base.UpdateLocalBounds();
        }
        
        /// <summary>
        /// Example with a 1280x720 viewport at 0,0: bounds is 1280x455 at X 0, Y 360 - 227.5 =
        /// 132.5. The 240-wide circle sits at X 161 - 120 - 4 = 37 and Y 132.5 + 227.5 - 120 - 3 =
        /// 237.
        /// </summary>
        private void AlignAssets() {
            var viewport = LocalViewport;
            
            // Centers the band in the viewport; since bounds was drawn as wide as the viewport at
            // setup, X equals viewport.X unless the viewport width has changed since then.
            bounds.X = viewport.X + (viewport.Width * 0.5f) - bounds.Width * 0.5f;
            bounds.Y = viewport.Y + (viewport.Height * 0.5f) - bounds.Height * 0.5f;

            // X is a fixed offset from the popup's local origin, not from viewport.X or bounds.X,
            // so the circle's center stays at X 157 whatever its width.
            mc_metal_circle.X = 161f - mc_metal_circle.Width * 0.5f - 4f;
            mc_metal_circle.Y = bounds.Y + (bounds.Height * 0.5f) - mc_metal_circle.Height * 0.5f - 3f;
            
            // The lock icon is centered on the circle with small fixed nudges left and up. The
            // level number is centered on the icon using its measured TextHeight, then pushed 30
            // down.
            mc_lock.X = mc_metal_circle.X + mc_metal_circle.Width * 0.5f - mc_lock.Width * 0.5f - 7f;
            mc_lock.Y = mc_metal_circle.Y + mc_metal_circle.Height * 0.5f - mc_lock.Height * 0.5f - 10f;
            tf_label_lock.X = mc_lock.X + mc_lock.Width * 0.5f - tf_label_lock.Width * 0.5f + 5f;
            tf_label_lock.Y = mc_lock.Y + (mc_lock.Height * 0.5f) - (tf_label_lock.TextHeight * 0.5f) + 30f;
            
            // The mask tracks bounds exactly, so both feature images are clipped to the band.
            mc_image_mask.X = bounds.X;
            mc_image_mask.Y = bounds.Y;
            mc_image_mask.Width = bounds.Width;
            mc_image_mask.Height = bounds.Height;
            
            mc_bottom_gradient.X = bounds.X;
            mc_bottom_gradient.Width = bounds.Width;
            mc_bottom_gradient.Y = bounds.Y + bounds.Height;
            
            mc_top_gradient.X = bounds.X;
            mc_top_gradient.Width = bounds.Width;
            mc_top_gradient.Y = bounds.Y;
            
            // The text column starts 20 right of the circle's right edge; with the 240-wide circle
            // at X 37, that is X 297.
            tf_label.X = mc_metal_circle.X + mc_metal_circle.Width + 20;
            tf_label.Y = mc_metal_circle.Y + 10;
            
            tf_label_part2.X = mc_metal_circle.X + mc_metal_circle.Width + 20;
            // The second line starts 20 above the first line's measured bottom, so the two large
            // lines sit tightly together.
            tf_label_part2.Y = tf_label.Y + tf_label.TextHeight - 20;
            
            tf_sub_label.X = mc_metal_circle.X + mc_metal_circle.Width + 20;
            // The description is anchored 90 above the circle's bottom, not placed relative to the
            // title text.
            tf_sub_label.Y = mc_metal_circle.Y + mc_metal_circle.Height - 90;
            
            // The background is scaled to the band's width with its aspect ratio kept, then
            // centered, and the mask cuts off any height beyond 455. Example: a 2000x1000 image in
            // a 1280 band gets scale 0.64, height 640, and Y offset (455 - 640) / 2 = -92.5 from
            // bounds.Y.
            mc_image_feature_bg.Width = bounds.Width;
            mc_image_feature_bg.ScaleY = mc_image_feature_bg.ScaleX;
            mc_image_feature_bg.X = bounds.X + bounds.Width * 0.5f - mc_image_feature_bg.Width * 0.5f;
            mc_image_feature_bg.Y = bounds.Y + bounds.Height * 0.5f - mc_image_feature_bg.Height * 0.5f;
            
            // The foreground keeps its own size; it is right-aligned 45 inside the band and
            // vertically centered.
            mc_image_feature_fg.X = bounds.X + bounds.Width - mc_image_feature_fg.Width - 45f;
            mc_image_feature_fg.Y = bounds.Y + bounds.Height * 0.5f - mc_image_feature_fg.Height * 0.5f;
        }

        /// <summary>
        /// Called from PopupBase.Init after ElementsSetup. Base runs first so the RemovedFromStage
        /// hook that later removes this handler is registered.
        /// </summary>
        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();
            // Subscribes on the stage, not on the blocker, so a tap anywhere on screen, including
            // on the popup's own content, closes it.
            Stage.TouchTap += onTapBlocker;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
            // Mirrors AddBaseEventListeners; PopupBase.Destroy calls this when the popup leaves
            // the stage, which drops the stage subscription.
            Stage.TouchTap -= onTapBlocker;
        }

        /// <summary>
        /// base.Show stores the data first. The error carried in data.Data then fills the images
        /// and texts, and the layout is recomputed for the new sizes.
        /// </summary>
        public override void Show(PopupData data)
        {
            base.Show(data);
            LockedFeatureGameError error = data.Data as LockedFeatureGameError;
            
            // Uses the error's image path unless it is empty or equals that one literal string;
            // otherwise falls back to the built-in race background.
            mc_image_feature_bg.Img = ((error.Data.ImagePath != string.Empty) && error.Data.ImagePath != "blih") ? error.Data.ImagePath : unlock_popup.race_background;
            mc_image_feature_fg.Img = ((error.Data.SecondaryImagePath != string.Empty) && error.Data.ImagePath != "blih") ? error.Data.SecondaryImagePath : unlock_popup.race_foreground;
            // Title and message are localization keys resolved here. The level is passed to
            // LocString for the AT_LEVEL line and also shown on its own inside the lock.
            tf_label.Text = error.Title.LocString(false);
            tf_label_part2.Text = "menu.AT_LEVEL".LocString(error.UnlockLevel);
            tf_sub_label.Text = error.Message.LocString(false);
            tf_label_lock.Text = error.UnlockLevel.ToString();
            
            AlignAssets();
        }
        
        private void onTapBlocker(object sender, TouchEventArgs touchEvent)
        {
            // Hide unloads the popup's images, sets the data's Closed result and invokes
            // PopupClose.
            Hide();
        }

        /// <summary>
        /// Sets a child field by token. Level 0 means one of this class's fields; any other level
        /// is passed to the base with one less. Token numbers match those that
        /// GetLockedFeatureFastToken assigns.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        // Each cast throws InvalidCastException if the value has the wrong type.
                        mc_blocker = (Sprite)value;
                        break;
                    case 2:
                        bounds = (Sprite)value;
                        break;
                    case 3:
                        tf_label = (TextBase)value;
                        break;
                    case 4:
                        tf_label_part2 = (TextBase)value;
                        break;
                    case 5:
                        tf_sub_label = (TextBase)value;
                        break;
                    case 6:
                        mc_image_feature_fg = (BitmapBase)value;
                        break;
                    case 7:
                        mc_image_feature_bg = (BitmapBase)value;
                        break;
                    case 8:
                        mc_image_mask = (Sprite)value;
                        break;
                    case 9:
                        tf_label_lock = (TextBase)value;
                        break;
                    case 10:
                        mc_lock = (BitmapBase)value;
                        break;
                    case 11:
                        mc_metal_circle = (BitmapBase)value;
                        break;
                    case 12:
                        mc_bottom_gradient = (BitmapBase)value;
                        break;
                    case 13:
                        mc_top_gradient = (BitmapBase)value;
                        break;
                    // A token outside 1 to 13 at this level throws rather than being ignored.
                    default:
                        throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Read counterpart of SetFastValue, with the same token numbers and the same level
        /// handling.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object value;
            if (level != 0)
            {
                value = base.GetFastValueAtLevel(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        value = mc_blocker;
                        break;
                    case 2:
                        value = bounds;
                        break;
                    case 3:
                        value = tf_label;
                        break;
                    case 4:
                        value = tf_label_part2;
                        break;
                    case 5:
                        value = tf_sub_label;
                        break;
                    case 6:
                        value = mc_image_feature_fg;
                        break;
                    case 7:
                        value = mc_image_feature_bg;
                        break;
                    case 8:
                        value = mc_image_mask;
                        break;
                    case 9:
                        value = tf_label_lock;
                        break;
                    case 10:
                        value = mc_lock;
                        break;
                    case 11:
                        value = mc_metal_circle;
                        break;
                    case 12:
                        value = mc_bottom_gradient;
                        break;
                    case 13:
                        value = mc_top_gradient;
                        break;
                    default:
                        throw new FastAccessException(token);
                }
            }
            return value;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type. The map is built once even when
        /// several threads ask for tokens together, and every lookup is serialized.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetLockedFeatureFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                // Capacity 13 matches the thirteen entries; each key pairs this type's qualified
                // name with a field name.
                __FastAccessMap = new Dictionary<FastTokenKey, int>(13)
                {
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "mc_blocker"),1 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "bounds"),2 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "tf_label"),3 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "tf_label_part2"),4 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "tf_sub_label"),5 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "mc_image_feature_fg"),6 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "mc_image_feature_bg"),7 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "mc_image_mask"),8 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "tf_label_lock"),9 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "mc_lock"),10 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "mc_metal_circle"),11 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "mc_bottom_gradient"),12 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Popups.LockedFeaturePopup", "mc_top_gradient"),13 },
                };
            }
            // Names not found here are looked up in PopupBase with level + 1. Example: the key for
            // PopupBase's data field at level 0 misses here, and PopupBase finds 3 and returns 3 |
            // (1 << 24) = 16777219.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out var value))
            {
                value = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            }
            else
            {
                // The level goes into bits 24 and up while the field index stays in the low bits;
                // tf_label at level 0 stays 3, and at level 2 it becomes 3 | (2 << 24) = 33554435.
                value |= (level << 24);
            }
            return value;
        }
    }
}
