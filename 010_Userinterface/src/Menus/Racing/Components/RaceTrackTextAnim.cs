/*
 * Shows a short race popup text that rises and fades in, drifts upward while holding, then fades
 * out and hides itself. StartAnim picks the text and colour from an action-text preset (also
 * firing its sound), from the raw string in green, or from an override colour, then chains three
 * tween phases through AnimPart2, OnStartFadeOut and AnimComplete. Init builds the label once when
 * the control reaches the stage, and removal from the stage stops any running tweens.
 */
using System;
using System.Linq;
using Game.Data.Racing;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.VSS;
using UserInterface.Config;
using UserInterface.Controls;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Racing.Components
{
    public class RaceTrackTextAnim : ContainerControl
    {
        public delegate void BumpTime();

        public BumpTime OnBumpTime;

        /// <summary>
        /// Created in Init, so StartAnim needs the control to have been added to the stage first.
        /// </summary>
        private TextBase _turnQualifierLabel;

        private Tween _textAnim;

        private Tween _textAnimAlpha;

        /// <summary>
        /// Target Y of the current movement tween, recomputed from the viewport at each phase.
        /// </summary>
        private float _centerY;

        private float _durationAppear = 100;

        private float _durationStay = 900;

        private float _durationDisappear = 540;

        public RaceTrackTextAnim()
        {
            MouseEnabled = MouseChildren = false;
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        public void StartAnim(string textAnim = "", bool isVerbatim = false, Color32? OverrideColor = null, float durationStay = -1)
        {
            // -1 is a sentinel: any other value, including 0, is used as given, and omitting it
            // resets the hold time to 900 rather than keeping the previous call's value.
            _durationStay = durationStay != -1 ? durationStay : 900;
            var viewport = LocalViewport;
            if (!OverrideColor.HasValue)
            {
                if (!isVerbatim)
                {
                    // The same string is both the preset Id and the suffix of the sound event
                    // name. If no preset matches, the label keeps its previous text and colour but
                    // the animation still plays.
                    var actionTextPreset = ActionTextPresets.Table.Where(atp => atp.Id == textAnim).FirstOrDefault();
                    if (actionTextPreset != null)
                    {
                        AudioGlobalActorComponent audioComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
                        audioComponent.StartAction("Play_sfx_" + textAnim);
                        _turnQualifierLabel.Text = actionTextPreset.LocalizationID.LocString();
                        // The preset colour is stored without a leading '#', so one is prepended
                        // before parsing.
                        Color32.TryParseHex("#" + actionTextPreset.MenuColor, out Color32 color);
                        _turnQualifierLabel.TextColor32 = color;
                    }
                }
                else
                {
                    // Default action text color
                    _turnQualifierLabel.TextColor = 0x79F970;
                    _turnQualifierLabel.Text = textAnim;
                }
            }
            else
            {
                _turnQualifierLabel.TextColor32 = OverrideColor.Value;
                _turnQualifierLabel.Text = textAnim;
            }

            _turnQualifierLabel.Filters = TextColors.BlackShadowRace;

            Visible = true;

            // Stop previous animations if any
            _textAnim?.Stop();
            // Stopping both tweens lets a new call restart mid-animation; the pending delayed
            // fade-out call is held in _textAnimAlpha, so it is cancelled too.
            _textAnimAlpha?.Stop();

            // The label starts 65 units below its first target (Y+344 to Y+279) and fades from 0
            // to 1 alpha over _durationAppear.
            _turnQualifierLabel.Y = viewport.Y + 344;
            _turnQualifierLabel.Alpha = 0.0f;

            _centerY = viewport.Y + 279;
            _textAnim = Tween.To(_turnQualifierLabel, _durationAppear, new TweenProperties(new { Y = _centerY, Alpha = 1f }, 0f, Easing.Linear.EaseNone)
            {
                OnComplete = AnimPart2,
            });
        }

        private void AnimPart2(object? sender)
        {
            var viewport = LocalViewport;
            _centerY = viewport.Y + 144;
            _textAnim = Tween.To(_turnQualifierLabel, _durationStay, new TweenProperties(new { Y = _centerY }, 0f, Easing.Linear.EaseNone));
            // The fade starts 260 after the drift begins. With the defaults, it ends at 260 + 540
            // = 800, so the label is hidden before the 900-long drift finishes.
            _textAnimAlpha = Tween.DelayedCall(260f, OnStartFadeOut);
        }

        private void OnStartFadeOut(object? sender)
        {
            _textAnimAlpha = Tween.To(_turnQualifierLabel, _durationDisappear, new TweenProperties(new { Alpha = 0f }, 0f, Easing.Linear.EaseNone)
            {
                OnComplete = AnimComplete,
            });
        }

        private void AnimComplete(object? sender)
        {
            // Only reached when the fade completes; a new StartAnim sets Visible back to true.
            Visible = false;
        }

        private void Destroy(object? sender, EventArgs e)
        {
            // This handler stays subscribed, unlike Init, so tweens are stopped on every removal.
            _textAnim?.Stop();
            _textAnimAlpha?.Stop();
        }

        private void Init(object? sender, EventArgs e)
        {
            // Unsubscribing keeps the label from being created again if the control is re-added.
            AddedToStage -= Init;
            Visible = false;
            var viewport = LocalViewport;

            var height = 150;
            AnchorBounds = new Rectangle(0, 0, viewport.Width, height);

            _turnQualifierLabel = new TextBase
            {
                Name = "_turnQualifierLabel",
                FontSize = 144,
                Width = AnchorBounds.Width,
                Height = height,
                AntiSpillType = AntiSpillType.None,
                FontName = "SairaExtraCondensed-BoldItalic",
                TextColor = 0xB8F1FF, // fallback
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.MIDDLE,
                Filters = TextColors.BlueShadow,
                MouseEnabled = false,
                Text = "event.PERFECT".LocString(),
                Multiline = false,
            };

            AddChild(_turnQualifierLabel);
            // The label is as wide as the viewport and starts at its X, so centred text spans the
            // full screen width.
            _turnQualifierLabel.X = viewport.X;
        }

        public override void Show()
        {
            base.Show();
        }
    }
}
