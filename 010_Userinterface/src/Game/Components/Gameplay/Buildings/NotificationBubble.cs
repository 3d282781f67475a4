/*
 * Keeps a screen-space bubble over a world GameObject by projecting its position through the main
 * camera on each Update call and placing the control at that spot. Visuals come either from
 * supplied content or from a frame, tinted circle and icon picked by BubbleType in SetDisplay, and
 * SetContent reuses an existing bubble for new content. Update shrinks the content away with
 * PopOut when the projected point leaves the viewport inset by 50, and PopIn brings it back when
 * the point returns. A looping bounce moves ContentContainer's Y, except for Tutorial and Sleeping
 * types. The tweens and bounceTween fields are shared by these paths, and each new start kills the
 * sequence it replaces.
 */
using System;
using System.ComponentModel;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace Game.Components.Gameplay.Buildings
{
    /// <summary>
    /// Both constructors use ContentContainer, CircleFrame and Icon without creating them, so these
    /// must already be set when a constructor body runs.
    /// </summary>
    [UIAsset("Menus/UITemplates/notifications/notification_bubble.ui")]
    public class NotificationBubble : Control
    {
        //the game object anchor 
        public GameObject anchor { get; private set; }
        public bool isTutorial { get; private set; }
        public bool isTrafficInteraction { get; private set; }
        /// <summary>
        /// Null when the bubble draws its own frame and icon; type checks on this value select the
        /// positioning rule in Update and the per-frame work in Advance.
        /// </summary>
        public DisplayObject _content { get; private set; }

        [Category("Sprites")]
        public Control ContentContainer { get; set; }
        [Category("Sprites")]
        public DisplayObject Frame { get; set; }
        [Category("Sprites")]
        public UserInterface.Controls.BitmapBase CircleFrame { get; set; }
        [Category("Sprites")]
        public UserInterface.Controls.BitmapBase Icon { get; set; }

        /// <summary>
        /// World-space offset added to the anchor's position, except for MandatoryRoadBubble and
        /// SleepingBuildingBubble content, where Update projects it on its own as an absolute world
        /// point.
        /// </summary>
        private Vector3 _offset;
        /// <summary>
        /// Holds the current pop-in or pop-out scale sequence; PopIn and PopOut both kill it before
        /// building a new one, so the two animations never run together.
        /// </summary>
        private TweenSequence tweens;
        private TweenSequence bounceTween;

        /// <summary>
        /// Baseline for the bounce; it is never changed here, so the bounce always runs between 0
        /// and -24.
        /// </summary>
        private float originalY = 0f;
        /// <summary>
        /// True from the start of PopOut until OnPopComplete or PopIn clears it; it stops Update
        /// from restarting PopOut on every frame while the content is still shrinking.
        /// </summary>
        private bool poppingOut = false;
        private BubbleType bubbleType;

        public NotificationBubble()
            : base()
        {
        }

        /// <summary>
        /// Frame must be non-null by the AnchorBounds line: it is either the supplied content or
        /// the frame that SetDisplay creates. isEvent only matters on the SetDisplay path.
        /// </summary>
        public NotificationBubble(GameObject anchor, Vector3 offset, BubbleType type, DisplayObject content = null, bool isEvent = false, bool isTutorial = false, bool mouseEnabled = false)
        {
            bubbleType = type;
            this.anchor = anchor;
            _content = content;

            if (content != null)
            {
                // Supplied content takes the place of the frame, and the built-in circle and icon
                // are hidden because they are not used.
                Frame = content;

                CircleFrame.Visible = false;
                Icon.Visible = false;

                ContentContainer.AddChild(Frame);
            }
            else
            {
                SetDisplay(type, isEvent);
            }

            _offset = offset;
            this.isTutorial = isTutorial;
            // Sized after Frame is chosen; Update uses it to align the bubble. For a 50x50 frame,
            // X = screen x - 25 and Y = screen y - 50, so the bubble's bottom centre sits on the
            // projected point.
            AnchorBounds = new Rectangle(0f, 0f, Frame.Width, Frame.Height);
            MouseChildren = mouseEnabled;

            // Traffic content needs Advance to run each frame so that Update keeps repositioning
            // it.
            if (_content is UserInterface.Menus.HUD.Controls.TrafficInteractionBubble)
            {
                NeedsAdvance = true;
                isTrafficInteraction = true;
            }
            else
            {
                isTrafficInteraction = false;
            }

            NormalizedPivot = new Vector2(0.5f, 0.5f);
        }

        /// <summary>
        /// Tears down traffic content, any running pop tween and the bounce tween.
        /// </summary>
        public void Destroy()
        {
            // Lets the traffic bubble tear itself down before both tween sequences are killed.
            if (_content is UserInterface.Menus.HUD.Controls.TrafficInteractionBubble t)
            {
                t.Destroy(null, null);
            }

            tweens?.Kill(false);
            bounceTween?.Kill(false);
        }

        public void CloseTrafficInteractionBubble()
        {
            // Acts only on an open traffic bubble. The restarted bounce resumes because Update
            // only kills it while the bubble is open.
            if (_content is UserInterface.Menus.HUD.Controls.TrafficInteractionBubble t && t.isOpen)
            {
                t.OnClose(null, null);
                Bounce();
            }
        }

        /// <summary>
        /// Reconfigures an existing bubble in place. Clearing ContentContainer first detaches the
        /// previous frame, circle and icon, and the branches below then attach only what the new
        /// content needs.
        /// </summary>
        public void SetContent(GameObject anchor, Vector3 offset, BubbleType type, DisplayObject content = null, bool isEvent = false, bool isTutorial = false, bool mouseEnabled = false)
        {
            bubbleType = type;
            _offset = offset;
            this.anchor = anchor;
            this.isTutorial = isTutorial;
            _content = content;
            MouseChildren = mouseEnabled;

            ContentContainer.RemoveAllChildren();

            if (content != null)
            {
                // The old Frame is hidden and removed from this control before the supplied
                // content replaces it.
                Frame.Visible = false;
                CircleFrame.Visible = false;
                Icon.Visible = false;

                RemoveChild(Frame);
                Frame = content;
                ContentContainer.AddChild(Frame);

                Bounce();
            }
            else
            {
                // Shown again in case earlier content hid them; SetDisplay hides them once more
                // for the Tutorial type.
                CircleFrame.Visible = true;
                Icon.Visible = true;
                SetDisplay(type, isEvent);
            }

            if (_content is UserInterface.Menus.HUD.Controls.TrafficInteractionBubble)
            {
                NeedsAdvance = true;
                isTrafficInteraction = true;
            }
            else
            {
                isTrafficInteraction = false;
            }
            // Recomputed because Frame may have changed; the bottom-centre pivot matches the one
            // SetDisplay sets.
            AnchorBounds = new Rectangle(0f, 0f, Frame.Width, Frame.Height);
            ContentContainer.NormalizedPivot = new Vector2(0.5f, 1f);
        }

        /// <summary>
        /// Tutorial uses a TutorialArrow and hides the circle and icon; every other type gets a new
        /// 50x50 background bitmap. The switch sets the icon image and circle tint, and types it
        /// does not list, such as Tutorial and Sleeping, leave Icon unchanged.
        /// </summary>
        private void SetDisplay(BubbleType type, bool isEvent = false)
        {
            if (type == BubbleType.Tutorial)
            {
                Frame = new UserInterface.Menus.HUD.Controls.TutorialArrow();
                CircleFrame.Visible = false;
                Icon.Visible = false;
            }
            else
            {
                Frame = new UserInterface.Controls.BitmapBase("Menus/assets/png/newUIAssets/frames/hud_notification_bg.png", false, 50f, 50f);
            }

            switch (type)
            {
                case BubbleType.Ads:
                    Icon.Img = "Menus/assets/png/newUIAssets/icons/ads_icon.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0x2D59CA);
                    break;
                case BubbleType.Achievement:
                    Icon.Img = "Menus/assets/png/newUIAssets/icons/star_icon.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0xF69100);
                    break;
                case BubbleType.Car:
                    Icon.Img = "Menus/assets/png/newUIAssets/icons/car_icon.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0x2D59CA);
                    break;
                case BubbleType.Complete:
                    Icon.Img = "Menus/assets/png/newUIAssets/icons/check_icon.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0x4FBD57);
                    break;
                case BubbleType.Fuel:
                    Icon.Img = "Menus/assets/png/tokens/token_currency_event_faceoff_fuel.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0xB3DAFF);
                    break;
                case BubbleType.Market:
                    Icon.Img = "Menus/assets/png/newUIAssets/icons/coin_icon_32.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0x2D8BCD);
                    break;
                case BubbleType.New:
                    Icon.Img = "Menus/assets/png/newUIAssets/icons/exclamation_icon.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0x4A85E7);
                    break;
                case BubbleType.Race:
                    Icon.Img = "Menus/assets/png/newUIAssets/icons/flag_icon.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0x813E7F);
                    break;
                case BubbleType.Upgrade:
                    Icon.Img = "Menus/assets/png/newUIAssets/icons/upgrade_icon.png";
                    UserInterface.Utilities.Colorize.Tint(CircleFrame, 0x3D7954);
                    break;
            }

            // Event styling tints the frame, turns the circle white and clears the icon's tint. It
            // then darkens the icon, except for Market and Fuel, whose icons keep their own
            // colours.
            if (isEvent && type != BubbleType.Tutorial)
            {
                UserInterface.Utilities.Colorize.Tint(Frame, 0x19F2FF);
                UserInterface.Utilities.Colorize.Tint(CircleFrame, 0xFFFFFF);

                UserInterface.Utilities.Colorize.ClearColorTransform(Icon);

                if (type != BubbleType.Market &&
                    type != BubbleType.Fuel)
                {
                    UserInterface.Utilities.Colorize.Tint(Icon, 0x111D3F);
                }
            }

            // Children are added in this order: Frame first, then CircleFrame, then Icon. Icon is
            // forced to 40x40 whatever the image size.
            if (Frame != null)
            {
                ContentContainer.AddChild(Frame);
            }

            if (CircleFrame != null)
            {
                ContentContainer.AddChild(CircleFrame);
            }

            if (Icon != null)
            {
                Icon.Size = new Vector2(40f, 40f);
                ContentContainer.AddChild(Icon);
            }

            // A bottom-centre pivot means the pop scale tweens act around the bubble's base.
            ContentContainer.NormalizedPivot = new Vector2(0.5f, 1f);

            Bounce();
        }

        /// <summary>
        /// Only traffic content does work here. While the bubble is hidden it turns NeedsAdvance
        /// off and returns; SetContent or the constructor turns it back on for traffic content.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            if (_content is UserInterface.Menus.HUD.Controls.TrafficInteractionBubble)
            {
                if (!Visible)
                {
                    NeedsAdvance = false;
                    return;
                }
                else
                {
                    NeedsAdvance = true;
                }

                Update(Visible);
            }
        }

        /// <summary>
        /// Projection and popping need a Stage with a main camera. Without one, only the VFX toggle
        /// and tutorial-arrow steps at the end run.
        /// </summary>
        public void Update(bool isVisible)
        {
            if (Visible != isVisible)
                Visible = isVisible;

            if (Stage != null && Stage.World.MainCamera != null)
            {
                Vector2 position;
                if (Frame is UserInterface.Menus.HUD.Controls.TrafficInteractionBubble)
                {
                    // Traffic bubbles ignore _offset and use fixed nudges. For bounds 120x70, X =
                    // x - 40 + 70 = x + 30 and Y = y - 40 - 15 = y - 55.
                    position = Stage.World.MainCamera.WorldToScreen(anchor.WorldPosition, Stage.GlobalViewportSize);

                    Vector2 localPosition = Parent.GlobalToLocal(position);
                    X = localPosition.X - AnchorBounds.Width / 3f + 70f;
                    Y = localPosition.Y - AnchorBounds.Height / 1.75f - 15f;

                    // An open traffic bubble stays still: the bounce is killed on every frame
                    // while it is open.
                    if ((Frame as UserInterface.Menus.HUD.Controls.TrafficInteractionBubble).isOpen)
                    {
                        bounceTween?.Kill(false);
                    }
                }
                else
                {
                    if (_content is UserInterface.Menus.HUD.Controls.MandatoryRoadBubble || _content is UserInterface.Menus.HUD.Controls.SleepingBuildingBubble)
                    {
                        position = Stage.World.MainCamera.WorldToScreen(_offset, Stage.GlobalViewportSize);
                    }
                    else
                    {
                        position = Stage.World.MainCamera.WorldToScreen(anchor.WorldPosition + _offset, Stage.GlobalViewportSize);
                    }

                    Vector2 localPosition = Parent.GlobalToLocal(position);
                    X = localPosition.X - AnchorBounds.Width / 2f;
                    Y = localPosition.Y - AnchorBounds.Height;
                }

                // The test rectangle is the viewport inset by 50 on each side, so 0,0,1280,720
                // becomes 50,50,1180,620. The test uses the global screen point, not the local
                // one.
                int padding = 50;
                Rectangle viewportPadding = new Rectangle(
                    Stage.GlobalViewport.X + padding,
                    Stage.GlobalViewport.Y + padding,
                    Stage.GlobalViewport.Width - padding * 2,
                    Stage.GlobalViewport.Height - padding * 2
                    );

                // Pop-out starts only when the content is shown and not already shrinking. While
                // it shrinks, ContentContainer is still visible, so PopIn cannot fire until
                // OnPopComplete hides it.
                if (ContentContainer.Visible && !poppingOut)
                {
                    if (!viewportPadding.ContainsPoint(position))
                    {
                        PopOut();
                    }
                }
                else
                {
                    if (viewportPadding.ContainsPoint(position) && !ContentContainer.Visible)
                    {
                        PopIn();
                    }
                }
            }

            // Uses the requested visibility, not the popped state, so the effects can run while
            // the content is popped out.
            if (Frame is UserInterface.Menus.HUD.Controls.SleepingBuildingBubble)
            {
                (Frame as UserInterface.Menus.HUD.Controls.SleepingBuildingBubble).ToggleVFX(isVisible);
            }

            // The text bubble points at this control's position plus the arrow's BounceContainer
            // offset, so it follows the arrow's motion.
            if (Frame is UserInterface.Menus.HUD.Controls.TutorialArrow)
            {
                UserInterface.Managers.RootManager root = UserInterface.Utilities.DisplayObjectUtilities.GetRoot(this);
                if (root != null && root.TextBubble != null)
                {
                    var bounceContainer = ((Frame as UserInterface.Menus.HUD.Controls.TutorialArrow).BounceContainer);
                    UserInterface.Utilities.DisplayObjectUtilities.GetRoot(this).TextBubble.SetTutorialArrowPosition(new Vector2(this.X + bounceContainer.X, this.Y + bounceContainer.Y));
                }
            }
        }

        /// <summary>
        /// Four steps of 100 each, offset by delays of 0, 100, 200 and 300. Scale goes from its
        /// current value to 1, then to 1.1, then to 0.98, then back to 1, for 400 in total.
        /// </summary>
        private void PopIn()
        {
            ContentContainer.Visible = true;

            tweens?.Kill(false);

            // Clearing the flag here means a pop-out that was interrupted cannot leave Update
            // believing it is still shrinking.
            poppingOut = false;

            int time = 100;
            tweens = new TweenSequence();

            tweens.Add(Tween.FromTo(
                ContentContainer,
                time,
                new TweenProperties { Ease = Easing.Linear.EaseNone },
                new { X = ContentContainer.ScaleX, Y = ContentContainer.ScaleY },
                new { X = 1f, Y = 1f }));

            tweens.Add(Tween.FromTo(
                ContentContainer,
                time,
                new TweenProperties { Ease = Easing.Linear.EaseNone, Delay = time },
                new { X = 1f, Y = 1f },
                new { X = 1.1f, Y = 1.1f }));

            tweens.Add(Tween.FromTo(
                ContentContainer,
                time,
                new TweenProperties { Ease = Easing.Linear.EaseNone, Delay = time * 2 },
                new { X = 1.1f, Y = 1.1f },
                new { X = 0.98f, Y = 0.98f }));

            tweens.Add(Tween.FromTo(
                ContentContainer,
                time,
                new TweenProperties { Ease = Easing.Linear.EaseNone, Delay = time * 3 },
                new { X = 0.98f, Y = 0.98f },
                new { X = 1f, Y = 1f }));

            tweens.Play();

            // Restarts the bounce that PopOut killed.
            Bounce();
        }

        /// <summary>
        /// X scale grows from its current value to 1.1 over 200 while Y jumps straight to 1.1.
        /// After a 200 delay both shrink to 0.001 over 100, and OnPopComplete then hides the
        /// container.
        /// </summary>
        private void PopOut()
        {
            tweens?.Kill(false);
            bounceTween?.Kill(false);

            poppingOut = true;

            int time = 100;
            tweens = new TweenSequence();

            tweens.Add(Tween.FromTo(
                ContentContainer,
                time * 2,
                new TweenProperties { Ease = Easing.Linear.EaseNone },
                new { X = ContentContainer.ScaleX, Y = 1.1f },
                new { X = 1.1f, Y = 1.1f }));

            TweenProperties tp = new TweenProperties { Ease = Easing.Linear.EaseNone, Delay = time * 2 };
            tp.OnComplete = OnPopComplete;

            tweens.Add(Tween.FromTo(
                ContentContainer,
                time,
                tp,
                new { X = 1.1f, Y = 1.1f },
                new { X = 0.001f, Y = 0.001f }));

            tweens.Play();
        }

        /// <summary>
        /// The bubble rises 24 over 760 with cubic ease-out, then falls back over 740 starting at
        /// 760. The loop period is 1500, and any earlier bounce is killed first so two never stack.
        /// </summary>
        private void Bounce()
        {
            if (bubbleType != BubbleType.Tutorial &&
                bubbleType != BubbleType.Sleeping)
            {
                bounceTween?.Kill(false);

                bounceTween = new TweenSequence();

                bounceTween.Add(Tween.FromTo(
                    ContentContainer,
                    760f,
                    new TweenProperties { Ease = Easing.Cubic.EaseOut },
                    new { Y = originalY },
                    new { Y = originalY - 24f }));

                bounceTween.Add(Tween.FromTo(
                    ContentContainer,
                    740f,
                    new TweenProperties { Delay = 760f, Ease = Easing.Cubic.EaseIn },
                    new { Y = originalY - 24f },
                    new { Y = originalY }));

                bounceTween.Loop = true;
                bounceTween.Play();
            }
        }

        /// <summary>
        /// Runs when the shrink step finishes. Hiding the container lets Update's else branch call
        /// PopIn once the point is back inside the inset viewport.
        /// </summary>
        private void OnPopComplete(object sender)
        {
            ContentContainer.Visible = false;
            poppingOut = false;
        }
    }
}
