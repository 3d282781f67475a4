/*
 * Draws a floating warning bubble that expands into a wider message panel about an unconnected
 * building. Init builds both layers once: a small red bubble with a broken-road icon that bobs up
 * and down, and a hidden 630 by 150 panel with a marker, a caution icon and a localized label.
 * Tapping the bubble calls Open, which shrinks and fades the bubble and grows the panel in;
 * tapping the panel calls Close, which reverses this and restarts the bobbing. _isOpen guards
 * both, and leaving the stage unhooks the taps and stops the tweens.
 */
using System;
using Game;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Game.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Aspects;
using UserInterface.Managers;
using UserInterface.Controls.CommonMisc;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Assets;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.HUD.Controls
{
    public class MandatoryRoadBubble : ContainerControl, IFastAccess
    {


        BitmapBase _bgBubble;
        BitmapBase _ico;
        ContainerControl _bubbleContainer;
        ContainerControl _openedContainer;
        NineSliceSprite _openedBg;
        TextBase _bubbleOpenLabel;
        BitmapBase _bubblePoint;

        float _yPos = 0;
        bool _isOpen = false;

        Tween _openAnimation;
        Tween _bubbleAnimation;
        Tween _bubbleYoyoAnimation;



        public MandatoryRoadBubble()
        {
            RemovedFromStage += Destroy;
            Init();
        }

        /// <summary>
        /// Undoes the tap subscriptions from Init and stops running tweens; the open and bubble
        /// tweens stay null until the first Open or Close, hence the checks.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            _bubbleContainer.TouchTap -= OnTapBubble;
            _openedContainer.TouchTap -= OnTapNotif;

            if (_openAnimation != null)
            {
                _openAnimation.Stop();
            }

            if (_bubbleAnimation != null)
            {
                _bubbleAnimation.Stop();
            }
            
            if (_bubbleYoyoAnimation != null)
            {
                _bubbleYoyoAnimation.Stop();
            }
        }


        void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 630, 150);
            _bubbleContainer = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, 101, 128)
            };

            // Pivot at the bubble's centre (50.5, 64) makes the scale tweens in Open and Close
            // grow and shrink it about its middle.
            _bubbleContainer.Pivot = new Ixtarex.Engine.Vector2(_bubbleContainer.AnchorBounds.Width * 0.5f, _bubbleContainer.AnchorBounds.Height * 0.5f);
            
            // Centres the bubble in the 630 by 150 bounds: X = 315 - 50.5 = 264.5, Y = 75 - 64 =
            // 11.
            _bubbleContainer.X = AnchorBounds.Width * 0.5f - _bubbleContainer.AnchorBounds.Width * 0.5f;
            _bubbleContainer.Y = AnchorBounds.Height * 0.5f - _bubbleContainer.AnchorBounds.Height * 0.5f;
            AddChild(_bubbleContainer);

            _bgBubble = new BitmapBase("Menus/assets/png/" + notification.notification_red, false, 50, 50);

            _bubbleContainer.AddChild(_bgBubble);

            _ico = new BitmapBase("Menus/assets/png/" + mandatory_roads.icon_broken_road, false, 50, 50);
            _ico.X = _bgBubble.Width * 0.5f - _ico.Width * 0.5f;
            _ico.Y = _bgBubble.Y + 20;
            _bubbleContainer.AddChild(_ico);
            
            _openedContainer = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height)
            };
            
            // The panel pivots about its own centre (315, 75) and starts invisible and transparent
            // until Open shows it.
            _openedContainer.Pivot = new Ixtarex.Engine.Vector2(AnchorBounds.Width * 0.5f, AnchorBounds.Height * 0.5f);
            _openedContainer.Alpha = 0;
            _openedContainer.Visible = false;

            AddChild(_openedContainer);

            _bubblePoint = new BitmapBase("Menus/assets/png/" + common.tooltip_marker, false, 50, 50);
            _bubblePoint.RotationZ = -90;
            _bubblePoint.X = _openedContainer.AnchorBounds.Width * 0.5f - _bubblePoint.Width * 0.5f;
            // The marker is rotated -90 and placed just below the panel's bottom edge, centred
            // horizontally.
            _bubblePoint.Y = _openedContainer.AnchorBounds.Height + _bubblePoint.Height - 5;
            _openedContainer.AddChild(_bubblePoint);

            _openedBg = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, _openedContainer.AnchorBounds.Width, _openedContainer.AnchorBounds.Height, 5, 5, 5, 5);

            _openedContainer.AddChild(_openedBg);

            BitmapBase iconExcl = new BitmapBase()
            {
                Img = common.icon_careful,
            };

            // The icon is sized to the panel height less 30 (120 for a 150-high panel), and ScaleX
            // copies ScaleY to keep its proportions.
            iconExcl.Height = _openedContainer.AnchorBounds.Height - 30;
            iconExcl.ScaleX = iconExcl.ScaleY;

            iconExcl.Y = _openedContainer.AnchorBounds.Height * 0.5f - iconExcl.Height * 0.5f;
            
            _openedContainer.AddChild(iconExcl);

            // The label takes the width to the right of the icon, starting 10 after it and ending
            // 10 before the panel edge.
            _bubbleOpenLabel = new TextBase()
            {
                Name = "_bubbleOpenLabel",
                FontName = "rajdhani_semibold",
                Width = _openedContainer.AnchorBounds.Width - iconExcl.Width - 20,
                Height = _openedContainer.AnchorBounds.Height - 20,
                X = iconExcl.Width + 10,
                Y = 10,
                VAlign = TextFormatVAlign.MIDDLE,
                Align = TextFormatAlign.LEFT,
                TextColor = 0x000000,
                FontSize = 30,
                Multiline = true,
                Text = "menu.BULIDING_NOT_CONNECTED".LocString(),
            };
          
            _openedContainer.AddChild(_bubbleOpenLabel);
            // Centres the panel over the bubble (264.5 + 50.5 - 315 = 0), then lifts it 40 above
            // the control's top.
            _openedContainer.X = _bubbleContainer.X + _bubbleContainer.AnchorBounds.Width * 0.5f - _openedContainer.AnchorBounds.Width * 0.5f;
            _openedContainer.Y = -40;

            // _yPos keeps the bubble's rest Y (11) so Close can snap back to it before restarting
            // the bob.
            _yPos = _bubbleContainer.Y;
            GoUp(null);
            // The pairing is by effect: a tap on the panel runs OnTapBubble, which closes, and a
            // tap on the bubble runs OnTapNotif, which opens.
            _openedContainer.TouchTap += OnTapBubble;
            _bubbleContainer.TouchTap += OnTapNotif;

        }


        void GoUp(object sender)
        {
            // Moves the bubble 10 up from _yPos (11 to 1) over 420 with sine easing; Yoyo is set
            // so it also runs back, giving the idle bob.
            _bubbleYoyoAnimation = Tween.To(_bubbleContainer, 420, new TweenProperties(
                new
                {
                    Y = _yPos - 10,
                }, 0, (Tween.EaseDelegate)Easing.Sine.EaseInOut));

            _bubbleYoyoAnimation.Yoyo = true;
        }

        void OnTapBubble(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        void OnTapNotif(object sender, TouchEventArgs touchEvent)
        {
            Open();
        }
        void Close()
        {
            if (!_isOpen)
            {
                return;
            }

            // Both tweens last 400; the bubble one passes animTime - 20 (380) as the second
            // TweenProperties value while the panel one passes 0.
            int animTime = 400;
            
            _isOpen = false;
            
            // Starting the bubble at half scale gives its grow tween to 1 a fixed start even if
            // Open's shrink was cut short.
            _bubbleContainer.ScaleX = _bubbleContainer.ScaleY = 0.5f;
            
            // Stopping the earlier tweens first keeps a half-finished Open from driving the same
            // properties as the new tweens.
            if (_openAnimation != null)
            {
                _openAnimation.Stop();
            }

            if (_bubbleAnimation != null)
            {
                _bubbleAnimation.Stop();
            }

            // Open froze the bob wherever it was, so the bubble returns to its rest Y before GoUp
            // starts a new bob.
            _bubbleContainer.Y = _yPos;
            GoUp(null);

            _bubbleAnimation = Tween.To(_bubbleContainer, animTime, new TweenProperties(
                new
                {
                    ScaleX = 1f,
                    ScaleY = 1f,
                    Alpha = 1f,
                }, animTime - 20, (Tween.EaseDelegate)Easing.Back.EaseOut));


            // The panel grows past full size to 1.25 while fading out; its OnComplete then hides
            // it.
            _openAnimation = Tween.To(_openedContainer, animTime, new TweenProperties(
                new
                {
                    ScaleX = 1.25f,
                    ScaleY = 1.25f,
                    Alpha = 0f,
                }, 0, (Tween.EaseDelegate)Easing.Back.EaseIn){OnComplete = SetOpenContainerVisibility});
        }
        
        void Open()
        {
            if (_isOpen)
            {
                return;
            }

            int animTime = 400;
            
            // The flag is set before any tween starts, so a repeat tap while opening returns
            // early.
            _isOpen = true;

            if (_openAnimation != null)
            {
                _openAnimation.Stop();
            }

            if (_bubbleAnimation != null)
            {
                _bubbleAnimation.Stop();
            }
            
            _openedContainer.ScaleX = _openedContainer.ScaleY = 0.5f;

            // Freezes the bob so the bubble shrinks in place; Close restarts it.
            if (_bubbleYoyoAnimation != null)
            {
                _bubbleYoyoAnimation.Stop();
            }
            
            // Made visible at zero alpha before the fade-in, undoing SetOpenContainerVisibility
            // from the last Close.
            _openedContainer.Visible = true;
            _openedContainer.Alpha = 0;
            
            _bubbleAnimation = Tween.To(_bubbleContainer, animTime, new TweenProperties(
                new
                {
                    ScaleX = 0.5f,
                    ScaleY = 0.5f,
                    Alpha = 0f,
                }, 0, (Tween.EaseDelegate)Easing.Back.EaseIn));


            // The panel grows from 0.5 to 1 and fades in with elastic easing, passing animTime -
            // 20 as the second value like the bubble tween in Close.
            _openAnimation = Tween.To(_openedContainer, animTime, new TweenProperties(
                new
                {
                    ScaleX = 1f,
                    ScaleY = 1f,
                    Alpha = 1f,
                }, animTime - 20, (Tween.EaseDelegate)Easing.Elastic.EaseOut));

            

        }

        /// <summary>
        /// Runs as the OnComplete of Close's panel tween, leaving the panel hidden until the next
        /// Open.
        /// </summary>
        void SetOpenContainerVisibility(object sender)
        {
            _openedContainer.Visible = false;
        }

    }
}
