/*
 * Builds and drives one stat row in the car upgrade screen: a left-aligned stat name, a
 * right-aligned value, a hidden "+N" text and a progress bar with a separate delta fill over a
 * dimmed background strip. Init lays everything out once from a fixed 365x50 anchor box;
 * SetContent is then called to set the value and maximum, either instantly or through a tween. A
 * one-shot VFX is created when the row enters the stage and released when it leaves. SetContent
 * with animation and VFX starts that effect, and a delayed call stops it once the bar tween has
 * ended.
 */
#region using
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.VFX;
using System;
using System.Collections.Generic;
using UserInterface.Controls;
using UserInterface.Widgets;
using Game.Utils.TokenTables;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Utilities;
using Game.Components.PlayerProfile;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using UserInterface.Assets;
using List = System.Collections.Generic.List<object>;
using Dictionary = System.Collections.Generic.Dictionary<string, object>;
using UserInterface.Config;
#endregion
namespace UserInterface.Menus.CarCenter.CarUpgrade
{
    public class StatsEntry : ContainerControl
    {
        int _addedValue;
        /// <summary>
        /// Setting this writes "+value" and positions the text. Both texts are right-aligned and
        /// equally wide, so the widths cancel: with _amount.X = 10 and a TextWidth of 40, X = 10 +
        /// 40 + 10 = 60. This puts the added number just right of the value's right edge.
        /// </summary>
        public int AddedValue
        {
            get { return _addedValue; }
            set
            {
                _addedValue = value;
                _addedAmount.Text = "+" + value;
                _addedAmount.X = _amount.X + _amount.Width - _addedAmount.Width + _addedAmount.TextWidth + 10;
            }
        }
        TextBase _statNameLabel;
        TextBase _amount;
        public TextBase AddedAmount => _addedAmount;
        TextBase _addedAmount;
        MaskedProgressBar _progressBar;
        RectangleSprite _progressBarBg;
        /// <summary>
        /// Each of these three tweens is stopped at the start of SetContent, so an older animation
        /// cannot keep writing to the bar or fire its end callback late.
        /// </summary>
        Tween _progressBarTween;
        Tween _numberAnim;
        Tween _delayedCall;

        private string _label;
        VFX _progressFeedbackVfx;
        WorldDisplay _progressFeedbackVfxHolder;
        ContainerControl _vfxContainer;
        private int _currentValue;
        private int _maxValue;
        private int _minValue;
        private bool _isEvent;

        /// <summary>
        /// Init runs in the constructor, so all children exist before the first SetContent call.
        /// The VFX, however, only exists once the row has been added to the stage.
        /// </summary>
        public StatsEntry(string label, bool isEvent = false)
        {
            _label = label;
            _isEvent = isEvent;

            AddedToStage += OnAddedToStage;
            RemovedFromStage += Destroy;
            Init();
        }

        /// <summary>
        /// This runs on removal from the stage and releases what OnAddedToStage created. The null
        /// checks cover a row that never reached the stage and a VFX that failed to load.
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            if (_progressFeedbackVfx != null)
            {
                this.UnloadVFX(ref _progressFeedbackVfx);
                _progressFeedbackVfx = null;
            }

            if (_progressFeedbackVfxHolder != null)
            {
                _progressFeedbackVfxHolder.Dispose();
            }
        }

        private void OnAddedToStage(object sender, System.EventArgs e)
        {
            _vfxContainer = new ContainerControl();
            AddChild(_vfxContainer);
            // The VFX container is placed at the vertical middle of the bar, so the feedback
            // effect is centred on it.
            _vfxContainer.Y = _progressBar.Y + _progressBar.AnchorBounds.Height * 0.5f;

            _progressFeedbackVfxHolder = new WorldDisplay();
            _progressFeedbackVfxHolder.MouseChildren = _progressFeedbackVfxHolder.MouseEnabled = false;
            _vfxContainer.AddChild(_progressFeedbackVfxHolder);

            // Every later use of the VFX checks for null because this load can return nothing. It
            // starts disabled with a time scale of 0, so it stays frozen and invisible until
            // StartVfxAnim.
            _progressFeedbackVfx =
                this.LoadVFX("3d/VFX/ui/UI_upgrade_statBar_feedback_00.tx", VFXManager.ReleaseMode.DestroyInstance);
            if (_progressFeedbackVfx != null)
            {
                _progressFeedbackVfx.GameObject.Enabled = false;
                _progressFeedbackVfx.AnimatorComponent.TimeScale = 0;
                _progressFeedbackVfx.Loop = false;
                _progressFeedbackVfxHolder.AddChild(_progressFeedbackVfx);
            }
        }

        /// <summary>
        /// Re-enables the effect and resets its time to 0, so each call plays it once from the
        /// start without looping.
        /// </summary>
        void StartVfxAnim()
        {
            if (_progressFeedbackVfx != null)
            {
                _progressFeedbackVfx.GameObject.Enabled = true;
                _progressFeedbackVfx.AnimatorComponent.FakeUpdate(0);
                _progressFeedbackVfx.NeedsAdvance = true;
                _progressFeedbackVfx.Loop = false;
                _progressFeedbackVfx.AnimatorComponent.TimeScale = 1f;
                _progressFeedbackVfx.AnimatorComponent.Time = 0;
            }
        }

        /// <summary>
        /// Value and maxValue set the bar's scale. Only the animated path shows addedValue, by
        /// tweening DeltaValue to value + addedValue. The instant path leaves DeltaValue at 0, and
        /// AddedValue is always reset to 0 here.
        /// </summary>
        public void SetContent(int value, int addedValue, int maxValue, bool animated = false, bool withVfx = false)
        {
            float delay = 420f;

            _amount.Text = "" + value;
            AddedValue = 0;

            _numberAnim?.Stop();
            _progressBarTween?.Stop();
            _delayedCall?.Stop();



            // MaxValue is set before any tween starts, so the tweened CurrentValue and DeltaValue
            // are read against the new maximum.
            this._maxValue = maxValue;
            _progressBar.MaxValue = maxValue;
            _progressBar.DeltaValue = 0; //this is the new added amount

            if (animated)
            {
                if (withVfx)
                {
                    StartVfxAnim();
                }

                // The stop call fires at 420 + 580 = 1000, which is well after the 420-long bar
                // tween ends. This gives the one-shot effect time to finish.
                _delayedCall = Tween.DelayedCall(delay + 580f, KillTheThang);

                _progressBarTween = Tween.To(_progressBar, delay,
                    new TweenProperties(new { CurrentValue = value, DeltaValue = value + addedValue }, 0, Quartic.EaseOut)
                );
            }
            else
            {
                _currentValue = value;
                _progressBar.CurrentValue = value;
            }
        }

        /// <summary>
        /// Freezes and hides the effect again, putting it back in the state OnAddedToStage left it
        /// in.
        /// </summary>
        private void KillTheThang(object sender)
        {
            if (_progressFeedbackVfx != null)
            {
                _progressFeedbackVfx.NeedsAdvance = false;
                _progressFeedbackVfx.GameObject.Enabled = false;
                _progressFeedbackVfx.AnimatorComponent.TimeScale = 0f;
                _progressFeedbackVfx.Loop = false;

            }

        }

        void Init()
        {
            // This has to be set first, because every width and position below is derived from it.
            AnchorBounds = new Rectangle(0, 0, 365, 50);

            _statNameLabel = new TextBase
            {
                Name = "_statNameLabel"
            };
            _statNameLabel.FontSize = 35;
            _statNameLabel.Width = AnchorBounds.Width;
            _statNameLabel.FontName = "rajdhani_semibold";
            if (_isEvent)
            {
                _statNameLabel.TextColor = 16754201; // FFA619
            }
            else
            {
                _statNameLabel.TextColor = 12120575; //B8F1FF
            }
            _statNameLabel.Align = TextFormatAlign.Left;
            _statNameLabel.VAlign = TextFormatVAlign.Middle;
            _statNameLabel.MouseEnabled = false;
            _statNameLabel.Text = _label;
            _statNameLabel.X = -10;
            AddChild(_statNameLabel);


            _amount = new TextBase()
            {
                Name = "_amount"
            };
            _amount.FontSize = 35;
            _amount.Width = AnchorBounds.Width;
            _amount.FontName = "rajdhani_semibold";
            if (_isEvent)
            {
                _amount.TextColor = 16777215; // FFFFFF
            }
            else
            {
                _amount.TextColor = 12120575; // B8F1FF
            }

            _amount.Align = TextFormatAlign.Right;
            _amount.VAlign = TextFormatVAlign.Middle;
            _amount.MouseEnabled = false;
            // "300", "+100" and the bar values 0.5 and 0.75 are placeholders. SetContent
            // overwrites the text, the bar maximum, CurrentValue and DeltaValue.
            _amount.Text = "300";
            _amount.X = 10;
            AddChild(_amount);

            _addedAmount = new TextBase()
            {
                Name = "_addedAmount"
            };
            _addedAmount.FontSize = 35;
            _addedAmount.Width = AnchorBounds.Width ;
            _addedAmount.FontName = "rajdhani_semibold";
            _addedAmount.TextColor = 13631150; // CFFEAE
            _addedAmount.Align = TextFormatAlign.Right;
            _addedAmount.VAlign = TextFormatVAlign.Middle;
            _addedAmount.MouseEnabled = false;
            _addedAmount.Text = "+100";
            _addedAmount.Visible = false;
            AddChild(_addedAmount);



            _progressBarBg = new RectangleSprite(new Rectangle(0, 0, AnchorBounds.Width + 20, 3), Color32.Black,
                Color32.Black);
            _progressBarBg.Alpha = 0.5f;

            AddChild(_progressBarBg);

            // The bar is 20 wider than the row. With a bar anchor width of 385, centring gives
            // 182.5 - 192.5 = -10.
            _progressBar = new MaskedProgressBar(AnchorBounds.Width + 20, 50, "Menus/assets/png/" + upgrade.stat_full,
                "Menus/assets/png/" + upgrade.stat_full);
            _progressBar.Name = "_progressBar";
            AddChild(_progressBar);
            if (_isEvent)
            {
                _progressBar.Fill.Tint(16754201, 100);
            }
            // The delta fill is tinted for every row, while the main fill is tinted only for event
            // rows.
            UserInterface.Utilities.Colorize.Tint(_progressBar.Delta, 12451584);

            _progressBar.CurrentValue = 0.5f;
            _progressBar.DeltaValue = 0.75f;

            // The background and the bar are both centred first. The next assignment then moves
            // only the bar a further 20 left, so the bar is offset from the dark strip, which sits
            // lower at Y 37.
            _progressBarBg.X = _progressBar.X = AnchorBounds.Width * 0.5f - _progressBar.AnchorBounds.Width * 0.5f;

            _progressBar.X = AnchorBounds.Width * 0.5f - _progressBar.AnchorBounds.Width * 0.5f - 20;
            _progressBar.Y = 10;

            _progressBarBg.Y = 37;
        }
    }
}
