/*
 * Shows a sleep effect over a building inside a 128 by 128 control, plus a hidden panel with a
 * warning icon and a localized message that can be faded in and out. The constructor builds the
 * display children once. The effect itself is loaded when the control is added to the stage and
 * unloaded when it is removed, and the stage-added handler is re-armed each time so this cycle
 * repeats. Open and Close switch which of the two containers is emphasized, using paired 400 ms
 * tweens, and the _isOpen flag stops either one from running twice in a row.
 */
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using System;
using System.Diagnostics.CodeAnalysis;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Utilities;
using DisplayObject = Ixtarex.Engine.UI.Flash.Display.DisplayObject;
using Label = UserInterface.Controls.TextBase;
using Sprite = Ixtarex.Engine.UI.Flash.Display.Sprite;
using Textfield = Ixtarex.Engine.UI.Flash.Text.Textfield;
using TextFormat = Ixtarex.Engine.UI.Flash.Text.TextFormat;

namespace UserInterface.Menus.HUD.Controls
{
    public class SleepingBuildingBubble : ContainerControl
    {
        /// <summary>
        /// Resting Y of _bubbleContainer. It is captured at the end of Init and written back at the
        /// start of Close, so the bubble's tween always starts from the same height.
        /// </summary>
        private float                 _yPos         = 0f;
        private BitmapBase            _bgBubble;
        private VFX                   _icoVFX;
        private ContainerControl      _bubbleContainer;
        private ContainerControl      _openedContainer;
        private NineSliceSprite       _openedBg;
        private TextBase              _bubbleOpenLabel;
        private BitmapBase            _bubblePoint;
        /// <summary>
        /// True between Open and the next Close. Each of the two methods returns early when the
        /// flag already holds the state it would set.
        /// </summary>
        private bool                  _isOpen = false;
        private Tween                 _openAnimation;
        private Tween                 _bubbleAnimation;
        private Tween                 _bubbleYoyoAnimation;
        /// <summary>
        /// Holder for the effect, parented under _bubbleContainer. Destroy disposes and nulls it,
        /// and ShowVFX rebuilds it on the next stage addition.
        /// </summary>
        private WorldDisplay          mc_ModelsHolder;

        /// <summary>
        /// Init has to run before the control reaches the stage, because ShowVFX and Destroy read
        /// the containers that Init creates.
        /// </summary>
        public SleepingBuildingBubble()
        {
            RemovedFromStage += Destroy;
            Init();
            AddedToStage += ShowVFX;
        }

        // ************************************
        public void  ToggleVFX (bool visible)
        {
            // Requires _icoVFX, which exists only from a stage addition until the next removal.
            // Each branch first checks the current Enabled state, so a repeated call with the same
            // value changes nothing.
            if(visible)
            {
                if (!_icoVFX.GameObject.Enabled)
                {
                    _icoVFX.GameObject.Enabled = true;
                    _icoVFX.NeedsAdvance = true;

                    if(_icoVFX.AnimatorComponent != null)
                    {
                        _icoVFX.AnimatorComponent.FakeUpdate(0);
                        _icoVFX.AnimatorComponent.TimeScale = 1;
                        // Setting TimeScale to 1 and Time to 0 restarts the loop clip from its
                        // beginning each time the effect is shown again.
                        _icoVFX.AnimatorComponent.Time = 0;
                    }
                    _icoVFX.Loop = true;
                }
                
            }
            else
            {
                if (_icoVFX.GameObject.Enabled)
                {
                    _icoVFX.GameObject.Enabled = false;
                    _icoVFX.NeedsAdvance = false;

                    if (_icoVFX.AnimatorComponent != null)
                    {
                        // TimeScale 0 freezes the clip and Time 0 rewinds it, which matches the
                        // paused state ShowVFX sets up on load.
                        _icoVFX.AnimatorComponent.TimeScale = 0;
                        _icoVFX.AnimatorComponent.Time = 0;
                    }
                    _icoVFX.Loop = false;
                }
            }
        }

        // ************************************
        private void ShowVFX(object sender, EventArgs e)
        {
            // Unsubscribes first so the effect loads only once per stay on the stage; Destroy
            // subscribes it again for the next time the bubble is added.
            AddedToStage -= ShowVFX;

            // On the first addition the holder still exists from Init. After Destroy it has been
            // disposed and nulled, so it is rebuilt here.
            if (mc_ModelsHolder == null)
                AddModelsHolder();

            if (_icoVFX == null)
            {
                // The effect is loaded disabled and paused on its loop clip, and it plays only
                // after ToggleVFX(true) enables it.
                _icoVFX = this.LoadVFX("3d/VFX/buildings/fx_building_sleep_00.tx", VFXManager.ReleaseMode.Unload);
                _icoVFX.GameObject.Enabled = false;

                if (_icoVFX.AnimatorComponent != null)
                {
                    _icoVFX.AnimatorComponent.CurrentClipName       = "loop";
                    _icoVFX.AnimatorComponent.TimeScale             = 0;
                    _icoVFX.AnimatorComponent.Time                  = 0;
                }
                _icoVFX.Loop = false;
                // Centered horizontally in the 128-wide container (X = 64) and placed at 1.5 times
                // its height (Y = 192), which is below the container's own bounds.
                _icoVFX.X    = _bubbleContainer.AnchorBounds.Width * 0.5f;
                _icoVFX.Y    = _bubbleContainer.AnchorBounds.Height * 1.5f;

                mc_ModelsHolder.AddChild(_icoVFX);
            }
        }

        // ************************************
        private void Destroy(object sender, EventArgs e)
        {

            if (_icoVFX != null)
            {
                this.UnloadVFX(ref _icoVFX);
            }

            // The field is nulled so that the next ShowVFX loads a fresh effect.
            _icoVFX = null;

            mc_ModelsHolder?.Dispose();
            mc_ModelsHolder = null;
            // Removing the handler before adding it keeps exactly one ShowVFX subscription, even
            // if one was still attached, so the next stage addition reloads the effect.
            AddedToStage -= ShowVFX;
            AddedToStage += ShowVFX;

            _bubbleContainer.TouchTap  -= OnTapBubble;
            _openedContainer.TouchTap  -= OnTapNotif;

            // Stopping the tweens keeps them from driving the containers after the control has
            // left the stage.
            _openAnimation?.Stop();
            _bubbleAnimation?.Stop();
            _bubbleYoyoAnimation?.Stop();
        }

        // ************************************
        private void AddModelsHolder()
        {
            // Not interactive, like its parent container, so touches are not taken by the effect.
            mc_ModelsHolder = new WorldDisplay()
            {
                Name          = "mc_vfxHolder",
                MouseChildren = false,
                MouseEnabled  = false,
            };
            _bubbleContainer.AddChild(mc_ModelsHolder);
        }

        // ************************************
        private void Init()
        {
            // All layout below is derived from these 128 by 128 bounds. The opened panel copies
            // them and pivots on its center (64, 64), so its scale tweens grow from the middle.
            AnchorBounds = new Rectangle(0, 0, 128, 128);

            _bubbleContainer = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, 128, 128),
                MouseChildren = false,
                MouseEnabled = false
            };
            AddChild(_bubbleContainer);

            AddModelsHolder();

            // Prepare opened container
            _openedContainer = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height),
                Pivot        = new Vector2(AnchorBounds.Width * 0.5f, AnchorBounds.Height * 0.5f),
                Alpha        = 0,
                MouseChildren = false,
                MouseEnabled  = false,
            };
            AddChild(_openedContainer);

            //  Tool tip marker
            _bubblePoint = new BitmapBase("Menus/assets/png/" + Assets.common.tooltip_marker, false, 50f, 50f);
            // The marker is turned by -90 and centered horizontally under the panel: X = 64 -
            // width/2 and Y = 128 + its height - 5.
            _bubblePoint.RotationZ = -90;
            _bubblePoint.X         = _openedContainer.AnchorBounds.Width * 0.5f - _bubblePoint.Width * 0.5f;
            _bubblePoint.Y         = _openedContainer.AnchorBounds.Height + _bubblePoint.Height - 5;
            _openedContainer.AddChild(_bubblePoint);
            // Tool tip body
            _openedBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, _openedContainer.AnchorBounds.Width, _openedContainer.AnchorBounds.Height, 5, 5, 5, 5);
            _openedContainer.AddChild(_openedBg);

            // Building icon
            BitmapBase buildingIcon = new BitmapBase()
            {
                Img = Assets.common.icon_careful,
            };
            // The icon's height becomes 128 - 30 = 98, and ScaleX copies the resulting ScaleY so
            // the image keeps its proportions. The icon is then centered vertically.
            buildingIcon.Height = _openedContainer.AnchorBounds.Height - 30;
            buildingIcon.ScaleX = buildingIcon.ScaleY;
            buildingIcon.Y      = _openedContainer.AnchorBounds.Height * 0.5f - buildingIcon.Height * 0.5f;
            _openedContainer.AddChild(buildingIcon);

            // Bubble label
            _bubbleOpenLabel = new TextBase
            {
                Name      = "_bubbleOpenLabel",
                FontName  = "rajdhani_semibold",
                Width     = _openedContainer.AnchorBounds.Width - buildingIcon.Width - 20,
                Height    = _openedContainer.AnchorBounds.Height - 20,
                X         = buildingIcon.Width + 10,
                Y         = 10,
                VAlign    = TextFormatVAlign.TOP,
                Align     = TextFormatAlign.LEFT,
                TextColor = 0,
                FontSize  = 30,
                Multiline = true,
                Text      = "menu.BULIDING_PRODUCTION_NULL".LocString()
            };

            // The label sits 10 past the icon's right edge, with a 10 inset at top and bottom. Its
            // width is the panel width minus the icon width minus 20, so it fills the space the
            // icon leaves.
            _openedContainer.AddChild(_bubbleOpenLabel);

            // Prepare notif
            _yPos = _bubbleContainer.Y;
            GoUp(null);
        }

        // ************************************
        private void GoUp(object sender)
        {
        }

        // ************************************
        private void OnTapBubble(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        // *************************************
        private void OnTapNotif(object sender, TouchEventArgs touchEvent)
        {
            Open();
        }

        // ************************************
        private void Close()
        {
            if (!_isOpen)
            {
                return;
            }

            int time     = 400; // 0.4s
            _isOpen      = false;
            // The bubble is set to half size and moved back to _yPos before its tween starts. This
            // way the grow-back always begins from the same state, even if an Open tween was cut
            // off midway.
            _bubbleContainer.ScaleX = _bubbleContainer.ScaleY = 0.5f;

            // The running tweens are stopped first so an unfinished Open does not compete with the
            // new targets.
            _openAnimation?.Stop();
            _bubbleAnimation?.Stop();

            _bubbleContainer.Y = _yPos;
            GoUp(null);

            _bubbleAnimation = Tween.To(_bubbleContainer, time, new TweenProperties(new { ScaleX = 1.0f, ScaleY = 1.0f, Y = 1.0f }, time - 20, Back.EaseOut));
            // The panel grows to 1.25 while fading to 0. It is made invisible only when this tween
            // completes, so it stays drawn during the fade.
            _openAnimation = Tween.To(_openedContainer, time, new TweenProperties(new { ScaleX = 1.25f, ScaleY = 1.25f, Alpha = 0.0f }, 0, Back.EaseIn) { OnComplete = SetOpenContainerVisibility });
        }

        // ************************************
        private void Open()
        {
            if (_isOpen)
            {
                return;
            }

            var time    = 400;
            _isOpen     = true;

            _openAnimation?.Stop();
            _bubbleAnimation?.Stop();

            // The panel restarts from half size, visible but transparent, whatever state the last
            // Close left it in. That includes Visible set to false by SetOpenContainerVisibility.
            _openedContainer.ScaleX = _openedContainer.ScaleY = 0.5f;
            _bubbleYoyoAnimation?.Stop();

            _openedContainer.Visible       = true;
            _openedContainer.Alpha         = 0;

            // This mirrors Close: the bubble shrinks to 0.5 with Back.EaseIn, while the panel
            // scales to 1 and fades in with Elastic.EaseOut.
            _bubbleAnimation    = Tween.To(_bubbleContainer, time, new TweenProperties(new { ScaleX = 0.5f, ScaleY = 0.5f, Y = 0.0f }, 0, Back.EaseIn));
            _openAnimation      = Tween.To(_openedContainer, time, new TweenProperties(new { ScaleX = 1f, ScaleY = 1f, Alpha = 1.0f }, time - 20, Elastic.EaseOut));
        }
        

        // ************************************
        private void SetOpenContainerVisibility(object sender)
        {
            // Runs as the OnComplete of Close's fade-out, so the transparent panel stops being
            // drawn until Open shows it again.
            _openedContainer.Visible = false;
        }
    }
}
