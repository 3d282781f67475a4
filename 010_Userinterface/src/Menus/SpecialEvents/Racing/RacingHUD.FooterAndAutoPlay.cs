/*
 * Builds the racing HUD's bottom footer, its top time box and its auto-play panel, and handles the
 * auto-play toggle. CreateFooter and CreateTimeBox build hidden containers whose text fields all
 * start with the same localized placeholder. CreateAutoPlayBox puts two race toggles on the pop-up
 * layer, sets their starting state from its arguments and attaches OnAutoPlayToggle and
 * OnAutoPlaySpeedToggle to their change events. It also creates the ButtonInAnim objects that
 * PlayShowAutoButtonAnim starts, so it must run first. OnAutoPlayToggle passes the new state to
 * the player's car controller and the racing progression, syncs the speed toggle, can skip the
 * tap-to-start prompt, and hides or shows the HUD.
 */
using System.Linq;
using Ixtarex.Aspects;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.VSS;
using Ixtarex.Logs;
using Ixtarex.Engine.Input;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Animations;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.Racing;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Newtonsoft.Json.Linq;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase, IFastAccess
    {
        /// <summary>
        /// The footer is stretched across the viewport bottom, but positions inside it are worked
        /// out from its 1040-wide anchor bounds, so centred items use 1040 * 0.5 minus half their
        /// own width.
        /// </summary>
        private void CreateFooter()
        {
            _footer = new ContainerControl();
            _footer.AnchorBounds = new Rectangle(0, 0, 1040, 200);
            _footer.AnchorReference = AnchorReference.Viewport;
            _footer.HAnchor = HorizontalAnchor.Stretch;
            _footer.VAnchor = VerticalAnchor.Bottom;
            // Only on Android does the footer get a padding value of 14.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
                _footer.Padding = new Borders(0, 0, 14, 0);

            // With mouse handling off for the footer and its children, the HUD takes no mouse
            // events.
            _footer.MouseChildren = _footer.MouseEnabled = false;

            AddChild(_footer);

            BitmapBase footerBackground = new BitmapBase();
            footerBackground.Img = "Menus/assets/png/" + racing.board_bottom;
            footerBackground.Width = _footer.AnchorBounds.Width;
            // Setting Width changes the horizontal scale, so copying it to ScaleY keeps the
            // background's aspect ratio.
            footerBackground.ScaleY = footerBackground.ScaleX;
            footerBackground.Alpha = 0.8f;
            _footer.AddChild(footerBackground);

            ContainerControl footerContainer = new ContainerControl();
            footerContainer.AnchorBounds = new Rectangle(0, 0, 1032, 80);
            footerContainer.Padding = new Borders(0, 0, 24, 0);
            footerContainer.AnchorReference = AnchorReference.Viewport;
            footerContainer.HAnchor = HorizontalAnchor.Stretch;
            footerContainer.VAnchor = VerticalAnchor.Bottom;
            _footer.AddChild(footerContainer);

            // Defines a "bigText" style at size 64 for the position and lap labels, so text using
            // that style can render larger than their base size of 40.
            StyleSheet smallTextStyle = new StyleSheet();
            TextFormat smallTextFormat = new TextFormat();
            smallTextFormat.FontSize = 64;
            smallTextStyle.SetStyle("bigText", smallTextFormat);
            
            _positionlabel = new TextBase();
            _positionlabel.Name = "_positionlabel";
            _positionlabel.Width = 284;
            _positionlabel.Height = 80;
            _positionlabel.FontName = "SairaExtraCondensed-BoldItalic";
            _positionlabel.TextColor = 0xEAECF6u;
            _positionlabel.Align = TextFormatAlign.Left;
            _positionlabel.VAlign = TextFormatVAlign.Top;
            _positionlabel.AntiSpillType = AntiSpillType.Squeeze;
            _positionlabel.MouseEnabled = false;
            _positionlabel.Multiline = false;
            _positionlabel.Text = "menu.AUTO".LocString();
            _positionlabel.FontSize = 40;
            _positionlabel.StyleSheet = smallTextStyle;
            _positionlabel.X = 64;
            _positionlabel.Filters = TextColors.BlackShadowRace;
            footerContainer.AddChild(_positionlabel);

            _speedValue = new TextBase();
            _speedValue.Name = "_speedValue";
            _speedValue.Width = 300;
            _speedValue.Height = 104;
            _speedValue.FontName = "SairaExtraCondensed-BoldItalic";
            _speedValue.TextColor = 0xEAECF6u;
            _speedValue.Align = TextFormatAlign.Center;
            _speedValue.VAlign = TextFormatVAlign.Bottom;
            _speedValue.MouseEnabled = false;
            _speedValue.Multiline = false;
            _speedValue.Text = "menu.AUTO".LocString();
            _speedValue.FontSize = 104;
            _speedValue.Filters = TextColors.BlackShadowRace;


            // The speed value gets its own container so the shake animation can move the
            // container. Centring uses the 300-wide field: 1040 * 0.5 - 300 * 0.5 = 370.
            ContainerControl container = new ContainerControl();
            _footer.AddChild(container);

            container.X = _footer.AnchorBounds.Width * .5f - _speedValue.Width * .5f;
            container.Y = 32;
            container.AddChild(_speedValue);

            
            // The shake targets the container, not the text, so anything in that container shakes
            // with the speed value on both axes.
            _autoShake = new ShakeAnim(container, 10, 10, 1, ShakeAnim.ShakeType.XY);
            AddChild(_autoShake);

            
            _speedLabel = new TextBase();
            _speedLabel.Name = "_speedLabel";
            _speedLabel.Width = 200;
            _speedLabel.Height = 40;
            _speedLabel.FontName = "SairaExtraCondensed-BoldItalic";
            _speedLabel.TextColor = 0xEAECF6u;
            _speedLabel.Align = TextFormatAlign.Center;
            _speedLabel.VAlign = TextFormatVAlign.Center;
            _speedLabel.MouseEnabled = false;
            _speedLabel.Multiline = false;
            _speedLabel.Text = "menu.AUTO".LocString();
            _speedLabel.FontSize = 40;
            // Centres the 200-wide label at 520 - 100 = 420. Its Y is 80 - 40 + 10 = 50, which
            // lets it sit 10 below the container's 80-high bounds.
            _speedLabel.X = _footer.AnchorBounds.Width * .5f - _speedLabel.Width * .5f;
            _speedLabel.Filters = TextColors.BlackShadowRace;
            _speedLabel.Y = footerContainer.AnchorBounds.Height - _speedLabel.Height + 10;
            footerContainer.AddChild(_speedLabel);
            
            _lapValue = new TextBase();
            _lapValue.Name = "_lapValue";
            _lapValue.Width = 284;
            _lapValue.Height = 80;
            _lapValue.FontName = "SairaExtraCondensed-BoldItalic";
            _lapValue.TextColor = 0xEAECF6u;
            _lapValue.Align = TextFormatAlign.Right;
            _lapValue.VAlign = TextFormatVAlign.Top;
            _lapValue.MouseEnabled = false;
            _lapValue.Multiline = false;
            _lapValue.Text = "menu.AUTO".LocString();
            _lapValue.FontSize = 40;
            _lapValue.Filters = TextColors.BlackShadowRace;
            // Right-aligns the lap field with the same 64 margin that the position label has on
            // the left: 1040 - 284 - 64 = 692.
            _lapValue.X = _footer.AnchorBounds.Width - _lapValue.Width - 64;
            _lapValue.StyleSheet = smallTextStyle;
            footerContainer.AddChild(_lapValue);


            // The footer stays hidden until other code makes it visible.
            _footer.Visible = false;
        }

        /// <summary>
        /// Builds a 400x112 box anchored to the top of the viewport, with a background stretched to
        /// its bounds and one large text label; it starts hidden.
        /// </summary>
        private void CreateTimeBox()
        {
            _timeBox = new ContainerControl();
            _timeBox.AnchorBounds = new Rectangle(0, 0, 400, 112);
            _timeBox.AnchorReference = AnchorReference.Viewport;
            _timeBox.HAnchor = HorizontalAnchor.Stretch;
            _timeBox.VAnchor = VerticalAnchor.Top;
            _timeBox.Padding = new Borders();
            _timeBox.MouseEnabled = _timeBox.MouseChildren = false;

            AddChild(_timeBox);
            _timeBox.Visible = false;

            BitmapBase timeBoxBackground = new BitmapBase();
            timeBoxBackground.Img = "Menus/assets/png/" + racing.board_top;
            timeBoxBackground.Width = _timeBox.AnchorBounds.Width;
            timeBoxBackground.Height = _timeBox.AnchorBounds.Height;
            timeBoxBackground.Alpha = 0.8f;
            _timeBox.AddChild(timeBoxBackground);
            
            _labelContainer = new ContainerControl();
            _labelContainer.AnchorBounds = new Rectangle(0, 0, 400, 112);
            _labelContainer.MouseEnabled = _labelContainer.MouseChildren = false;
            _timeBox.AddChild(_labelContainer);

            // A normalized pivot of (0.5, 0.5) puts the pivot at the label container's centre, so
            // transforms on it act around its middle rather than its top-left corner.
            _labelContainer.NormalizedPivot = new Vector2(0.5f, 0.5f);

            _timeBoxLabel = new TextBase();
            _timeBoxLabel.Name = "_speedValue";
            // The label is 30 narrower than the box and is offset by 15, which leaves 15 on each
            // side (400 - 30 = 370 wide). Squeeze keeps long text within that width.
            _timeBoxLabel.Width = _timeBox.AnchorBounds.Width - 30;
            _timeBoxLabel.Height = _timeBox.AnchorBounds.Height;
            _timeBoxLabel.FontName = "SairaExtraCondensed-BoldItalic";
            _timeBoxLabel.TextColor = 0xEAECF6u;
            _timeBoxLabel.Align = TextFormatAlign.Center;
            _timeBoxLabel.VAlign = TextFormatVAlign.Bottom;
            _timeBoxLabel.MouseEnabled = false;
            _timeBoxLabel.Multiline = false;
            _timeBoxLabel.Text = "menu.AUTO".LocString();
            _timeBoxLabel.FontSize = 72;

            _timeBoxLabel.X = 15;
            _timeBoxLabel.AntiSpillType = AntiSpillType.Squeeze;
            _timeBoxLabel.Filters = TextColors.BlackShadowRace;
            _labelContainer.AddChild(_timeBoxLabel);
        }

        /// <summary>
        /// Needs CreateAutoPlayBox to have run, because it uses the label and both ButtonInAnim
        /// objects built there. The label is reset to transparent and then fades in over 300 ms
        /// after a delay of 150 * 2 + 120 = 420 ms. The speed button's animation starts with 150
        /// and the auto button's with 0.
        /// </summary>
        private void PlayShowAutoButtonAnim()
        {
            _autoBoxLabel.Alpha = 0;
            int delayMs = 150 * 2 + 120;
            _autoBoxLabelAnim = Tween.To(_autoBoxLabel, delayMs, new TweenProperties(new
            {
                Alpha = 1.0f,
            }, 300, Easing.Quartic.EaseOut));


            _autoModeSpeedButtonAnim.StartAnim(150);
            _autoModeButtonAnim.StartAnim(0);
        }
        /// <summary>
        /// The panel is added to Root.LayerPopUps, not to this menu, and is anchored to the top
        /// right of the viewport. It starts hidden.
        /// </summary>
        private void CreateAutoPlayBox(bool autoActive, bool speedActive)
        {
            _autoplayBox = new ContainerControl();
            _autoplayBox.AnchorBounds = new Rectangle(0, 0, 416, 136);
            Root.LayerPopUps.AddChild(_autoplayBox);
            _autoplayBox.Visible = false;
            _autoplayBox.AnchorReference = AnchorReference.Viewport;
            _autoplayBox.HAnchor = HorizontalAnchor.Right;
            _autoplayBox.VAnchor = VerticalAnchor.Top;
            _autoplayBox.Padding = new Borders(48, 48, 0, 0);

            
            _autoBoxLabel = new TextBase();
            _autoBoxLabel.Name = "_speedValue";
            _autoBoxLabel.Width = 300;
            _autoBoxLabel.Height = _autoplayBox.AnchorBounds.Height;
            _autoBoxLabel.FontName = "SairaExtraCondensed-BoldItalic";
            _autoBoxLabel.TextColor = 0xEAECF6u;
            _autoBoxLabel.Align = TextFormatAlign.Left;
            _autoBoxLabel.VAlign = TextFormatVAlign.Bottom;
            _autoBoxLabel.MouseEnabled = false;
            _autoBoxLabel.Multiline = false;
            _autoBoxLabel.Text = "race.AUTO".LocString();
            _autoBoxLabel.FontSize = 40;
            _autoplayBox.AddChild(_autoBoxLabel);


            // The speed toggle is shown only when _canSpeedUp is true; its visibility is set again
            // at the end of the method.
            _autoModeSpeedButton = MenuUtils.CreateRaceToggle();
            _autoModeSpeedButton.onValueChanged += OnAutoPlaySpeedToggle;
            _autoplayBox.AddChild(_autoModeSpeedButton);

            _autoModeSpeedButton.AnchorReference = AnchorReference.Viewport;
            _autoModeSpeedButton.HAnchor = HorizontalAnchor.Right;
            _autoModeSpeedButton.VAnchor = VerticalAnchor.Stretch;
            _autoModeSpeedButton.Visible = _canSpeedUp;

            _autoModeSpeedButtonAnim = new ButtonInAnim(_autoModeSpeedButton);
            
            _autoModeSpeedButtonLabel = new TextBase();
            _autoModeSpeedButtonLabel.Name = "_autoModeSpeedButtonLabel";
            _autoModeSpeedButtonLabel.Width = _autoModeSpeedButton.AnchorBounds.Width;
            _autoModeSpeedButtonLabel.Height = _autoModeSpeedButton.AnchorBounds.Height;
            _autoModeSpeedButtonLabel.FontName = "SairaExtraCondensed-BoldItalic";
            _autoModeSpeedButtonLabel.TextColor = 0xEAECF6u;
            _autoModeSpeedButtonLabel.Align = TextFormatAlign.Center;
            _autoModeSpeedButtonLabel.VAlign = TextFormatVAlign.Bottom;
            _autoModeSpeedButtonLabel.MouseEnabled = false;
            _autoModeSpeedButtonLabel.Multiline = false;
            _autoModeSpeedButtonLabel.Text = "x1";
            _autoModeSpeedButtonLabel.FontSize = 72;

            _autoModeSpeedButton.AdditionalVisualContainer.AddChild(_autoModeSpeedButtonLabel);

            _autoModeButton = MenuUtils.CreateRaceToggle();
            _autoplayBox.AddChild(_autoModeButton);
            _autoModeButton.onValueChanged += OnAutoPlayToggle;

            _autoModeButton.AnchorReference = AnchorReference.Viewport;
            _autoModeButton.HAnchor = HorizontalAnchor.Right;
            _autoModeButton.VAnchor = VerticalAnchor.Stretch;
            _autoModeButton.Padding = new Borders(0, 32 + _autoModeSpeedButton.AnchorBounds.Width, 0, 0);

            _autoModeButton.isOn = autoActive;

            _autoModeButtonAnim = new ButtonInAnim(_autoModeButton);

            // The speed toggle takes speedActive only when auto mode starts on; otherwise it keeps
            // the state CreateRaceToggle gave it.
            if (autoActive)
            {
                _autoModeSpeedButton.isOn = speedActive;
            }

            UpdateSpeedLabel();

            BitmapBase buttonVisual = new BitmapBase();
            buttonVisual.Img = "Menus/assets/png/" + UserInterface.Assets.racing.auto_icon;
            buttonVisual.X = _autoModeButton.AnchorBounds.Width * .5f - buttonVisual.Width * .5f;
            buttonVisual.Y = _autoModeButton.AnchorBounds.Height * .5f - buttonVisual.Height * .5f;
            _autoModeButton.AdditionalVisualContainer.AddChild(buttonVisual);

            // Puts the label 32 to the left of the auto button. Because it uses TextWidth, longer
            // localized text reaches further left.
            _autoBoxLabel.X = _autoModeButton.X - _autoBoxLabel.TextWidth - 32;

            _autoModeSpeedButton.Visible = _canSpeedUp;
            // With the speed button hidden, the panel's right padding shrinks by the auto button's
            // right padding, 48 - (32 + speed button width). The auto button then takes the place
            // the speed button would have had.
            if (!_canSpeedUp)
            {
                _autoplayBox.Padding = new Borders(48, 48 - _autoModeButton.Padding.Right, 0, 0);
            }
        }
        
        private void OnAutoPlayToggle(bool isOn)
        {
            // Plays a speed-up or speed-down sound that matches the new state; nothing plays when
            // there is no audio component.
            _audioGlobalActorComponent?.StartAction(isOn ? "Race_speed_up" : "Race_speed_down");

            _autoModeButtonAnim?.StopAnim();


            // Finds the first active RaceManager in the world and gets its player car. If any step
            // in the chain is null, car is null and the whole car and progression block is
            // skipped, including _autopilotActivated.
            var car = GameApplication.Instance?.World?.EnumerateActiveComponents<RaceManager>()?.FirstOrDefault()?.GetPlayerCarController();

            if (car != null)
            {
                car.ForceAutoPilot = isOn;
                _autopilotActivated = isOn;

                RacingProgression rc = GameApplication.Instance.World.GetRacingProgression();
                if (rc != null)
                {


                    // The progression records the autopilot state. Turning auto on restores the
                    // speed toggle from the progression's EnableAutoPilotSpeedUp (false when that
                    // is null); turning it off always clears the speed toggle.
                    rc.SetAutpilot(isOn);
                    _autoModeSpeedButtonAnim?.StopAnim();
                    if (isOn)
                    {
                        _autoModeSpeedButton.isOn = (rc?.EnableAutoPilotSpeedUp) ?? false;
                    }
                    else
                    {
                        _autoModeSpeedButton.isOn = false;
                    }

                }
            }

            // In the tap-to-start phase, turning auto on stops _tapMeDelayedAuto and calls the
            // prompt's continue handler, so no tap is needed; turning it off only stops
            // _tapMeDelayedAuto.
            if (_raceManager != null && (_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingTapToStart))
            {
                if (isOn)
                {
                    _tapMeDelayedAuto?.Stop();
                    _tapMe.OnTapToContinue();
                }
                else
                {
                    _tapMeDelayedAuto?.Stop();
                }
            }

            // These two calls run even when no car was found. The HUD is hidden when auto mode is
            // on and shown when it is off.
            UpdateSpeedLabel();
            HideHud(isOn);

        }
    }
}
