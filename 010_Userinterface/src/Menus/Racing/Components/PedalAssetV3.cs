/*
 * Builds and animates a pedal button for the racing menu: a pulsing border image sits behind a
 * fadable group that holds the button background, a pedal icon and a localized label. The children
 * are created only when the control is added to the stage, and the tweens are stopped when it is
 * removed, so methods that touch the images must not run before it has been added. SetIsUp
 * switches between a looping idle pulse with full-opacity content and a single outward pulse with
 * the content dimmed. SetAnimHighLigth swings a green tint back and forth. AnimateIn and
 * AnimateOut slide the control through its Padding while fading it.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Controls;
using Game.Utils;
using UserInterface.Controls;
using System;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing.Components
{
    public class PedalAssetV3 : ContainerControl
    {
        /// <summary>
        /// Chooses which side of Padding the Distance offset goes into; AnimateIn makes the same
        /// choice.
        /// </summary>
        public enum AnchorPos
        {
            Left, Right
        }

        private float _tintAmount = 0;

		/// <summary>
		/// Setting this applies Colorize.Tint with a fixed color and the new amount to both the
		/// pulse border and the background, so tweening this property drives the highlight. It uses
		/// images built in Init.
		/// </summary>
		public float TintAmount
		{
			get { return _tintAmount; }
            set 
            { 
                _tintAmount = value;
                Colorize.Tint(_assetPulse, 0x79F970u, _tintAmount);
                Colorize.Tint(_assetBg, 0x79F970u, _tintAmount);
            }
		}

        private float _distance;

		/// <summary>
		/// Writes the offset into one side of Padding: the fourth Borders argument for Left, the
		/// second for Right. Once Init has set the 392-wide bounds, -392 pushes the control out by
		/// its full width; AnimateOut tweens to that value and AnimateIn tweens back to
		/// _baseDistance.
		/// </summary>
		public float Distance
		{
			get { return this._distance; }
			set 
            { 
                _distance = value;
                if (_anchorPos == AnchorPos.Left)
                {
                    Padding = new Borders(0, 0, 0, _distance);
                }
                else
                {
                    Padding = new Borders(0, _distance, 0, 0);
                }
            }
		}
        
        /// <summary>
        /// Groups the background and the label group, so SetIsUp can dim them together while the
        /// pulse border outside it keeps its own alpha.
        /// </summary>
        ContainerControl _fadableContent;
        ContainerControl _labelIcoContainer;
        TextBase _label;
        BitmapBase _assetBg;
        BitmapBase _assetPedal;
        BitmapBase _assetPulse;

        /// <summary>
        /// KillAllAnim stops these state tweens before each new state starts; _colorAnim and
        /// _animIn are left running, so a state change does not interrupt the highlight or a slide.
        /// </summary>
        Tween _animBg;
        Tween _animPedal;
        Tween _animPulseAlpha;
        Tween _animPulse;
        Tween _colorAnim;
        Tween _colorAnimBg;

        Tween _animIn;

        /// <summary>
        /// Base pulse scale: the idle loop shrinks from 1.41 (1.11 + 0.3) to 0.92, while the
        /// outward pulse grows from 1.11 to 1.41.
        /// </summary>
        float _pulseOScale = 1.11f;
        AnchorPos _anchorPos;

        /// <summary>
        /// When set, images are mirrored with a negative ScaleX, and every pulse scale tween keeps
        /// that sign.
        /// </summary>
        bool _flipped = false;

        /// <summary>
        /// Starts true to match the idle loop that Init starts.
        /// </summary>
        public bool IsUp { get; private set; } = true;
        public bool IsHighLigthed { get; private set; } = false;

        float _baseDistance;
        /// <summary>
        /// Only stores the options and hooks the stage events; the child images are built later in
        /// Init.
        /// </summary>
        public PedalAssetV3(bool flipped = false, AnchorPos anchorPos = AnchorPos.Left)
        {
            _flipped = flipped;
            _anchorPos = anchorPos;
            _baseDistance = 0;
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Stops the state tweens plus the highlight and slide tweens when the control leaves the
        /// stage.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            KillAllAnim();
            _colorAnimBg?.Stop();
            _colorAnim?.Stop();
            _animIn?.Stop();
        }

        void KillAllAnim()
        {
            _animBg?.Stop();
            _animPulse?.Stop();
            _animPulseAlpha?.Stop();
        }

        public void AnimateIn()
        {
            // Made visible first because AnimateOut hides the control when it finishes.
            Visible = true;
            var duration = 534;
            if (_anchorPos == AnchorPos.Left)
            {
                // Puts the control a full width off its anchored side and fully transparent before
                // the tween brings Distance back to _baseDistance and Alpha to 1 over 534 ms.
                Padding = new Borders(0, 0, 0, -AnchorBounds.Width);
            }
            else
            {
                Padding = new Borders(0, -AnchorBounds.Width, 0, 0);
            }
            Alpha = 0;
            // Stopped first so an unfinished AnimateOut tween does not keep driving Distance and
            // Alpha against this one.
            _animIn?.Stop();
            _animIn = Tween.To(this, duration, new TweenProperties(new { Distance = _baseDistance, Alpha = 1 }, 0, Quartic.EaseOut));
        }

        public void AnimateOut()
        {
            var duration = 534;
            _animIn?.Stop();
            // Slides out by the full width while fading, then OnAnimOutComplete hides the control.
            _animIn = Tween.To(this, duration, new TweenProperties(new { Distance = -AnchorBounds.Width, Alpha = 0f }, 0, Quartic.EaseOut) { OnComplete = OnAnimOutComplete });
        }
        void OnAnimOutComplete(object sender)
        {
            Visible = false;
        }
       
        public void SetAnimHighLigth(bool on)
        {
            IsHighLigthed = on;
            if (on)
            {
                TintAmount = 0;
                _colorAnim?.Stop();
                // Yoyo and Loop make the tint swing from 0 to 1 and back repeatedly, 1000 ms per
                // direction.
                _colorAnim = Tween.To(this, 1000, new TweenProperties( new { TintAmount = 1f }));
                _colorAnim.Yoyo = true;
                _colorAnim.Loop = true;
            }
            else
            {
                _colorAnim?.Stop();
                // The pulse's alpha is saved and put back around the clear, so the running pulse
                // fade keeps its current opacity.
                float _prevAlpha = _assetPulse.Alpha;
                Colorize.ClearColorTransform(_assetPulse);
                _assetPulse.Alpha = _prevAlpha;
                Colorize.ClearColorTransform(_assetBg);             
            }
        }
        
        /// <summary>
        /// True restarts the idle loop and fades the content to full opacity; false sends one pulse
        /// outward and dims the content to 0.24. Both fades take 1000 ms.
        /// </summary>
        public void SetIsUp(bool isUp)
        {
            IsUp = isUp;
            var animTime = 1000;
            KillAllAnim();
            if (isUp)
            {
                OnStartIdleAnimation();
                _animBg = Tween.To(_fadableContent, animTime, new TweenProperties(new { Alpha = 1f }, 0, Quartic.EaseOut));             
            }
            else
            {
                SendPusleAway();
                _animBg = Tween.To(_fadableContent, animTime, new TweenProperties(new { Alpha = 0.24f }, 50, Quartic.EaseOut));
            }
        }

        /// <summary>
        /// One idle cycle: the pulse fades in from 0 to 1 over 300 ms, then AnimIdlePart2 fades it
        /// out over 700 ms, so the 1000 ms cycle matches the shrink from 1.41 to 0.92. The optional
        /// sender lets the method act both as a direct call and as an OnComplete callback.
        /// </summary>
        void OnStartIdleAnimation(object sender = null)
        {
            var animTime = 1000;
            KillAllAnim();
            _assetPulse.Alpha = 0;
            if (_flipped)
            {
                _assetPulse.ScaleX = -_pulseOScale - 0.3f;
                _assetPulse.ScaleY = _pulseOScale + 0.3f;
                _animPulse = Tween.To(_assetPulse, animTime, new TweenProperties(new { ScaleX = -0.92f, ScaleY = 0.92f }, 0, Cubic.EaseInOut));
            }
            else
            {
                _assetPulse.ScaleX = _assetPulse.ScaleY = _pulseOScale + 0.3f;
                _animPulse = Tween.To(_assetPulse, animTime, new TweenProperties(new { ScaleX = 0.92f, ScaleY = 0.92f }, 0, Cubic.EaseInOut));
            }
            _animPulseAlpha = Tween.To(_assetPulse, 300, new TweenProperties(new { Alpha = 1f }, 0, Cubic.EaseInOut));
            _animPulseAlpha.OnComplete = AnimIdlePart2;
        }

        /// <summary>
        /// Both branches fade alpha only, so flipping changes nothing here; the fade's completion
        /// calls OnStartIdleAnimation, which restarts the cycle.
        /// </summary>
        void AnimIdlePart2(object sender)
        {
            var animTime = 700;
            
            if (_flipped)
            {
                _animPulse = Tween.To(_assetPulse, animTime, new TweenProperties(new { Alpha = 0f }, 0, Cubic.EaseInOut));
            }
            else
            {
                _animPulse = Tween.To(_assetPulse, animTime, new TweenProperties(new { Alpha = 0f }, 0, Cubic.EaseInOut));
            }
            _animPulse.OnComplete = OnStartIdleAnimation;
        }
        
        /// <summary>
        /// Same outward pulse as SendPusleAway, but Loop makes it repeat from scale 1.11 and alpha
        /// 0.72 every 1000 ms.
        /// </summary>
        void OnStartPulse(object sender = null)
        {
            var animTime = 1000;
            KillAllAnim();
            _assetPulse.Visible = true;
            _assetPulse.Alpha = 0.72f;
            if (_flipped)
            {
                _assetPulse.ScaleX = -_pulseOScale;
                _assetPulse.ScaleY = _pulseOScale;
                _animPulse = Tween.To(_assetPulse, animTime, new TweenProperties(new { ScaleX = -_pulseOScale - 0.3f, ScaleY = _pulseOScale + 0.3f, Alpha = 0f }, 0, Quartic.EaseOut));
            }
            else
            {
                _assetPulse.ScaleX = _assetPulse.ScaleY = _pulseOScale;
                _animPulse = Tween.To(_assetPulse, animTime, new TweenProperties(new { ScaleX = _pulseOScale + 0.3f, ScaleY = _pulseOScale + 0.3f, Alpha = 0f }, 0, Quartic.EaseOut));
            }
            _animPulse.Loop = true;
        }
        
        /// <summary>
        /// A single outward pulse: from scale 1.11 at alpha 0.72 it grows to 1.41 while fading to 0
        /// over 1000 ms, then stops.
        /// </summary>
        void SendPusleAway()
        {
            var animTime = 1000;
            KillAllAnim();
            _assetPulse.Visible = true;
            _assetPulse.Alpha = 0.72f;
            if (_flipped)
            {
                _assetPulse.ScaleX = -_pulseOScale;
                _assetPulse.ScaleY = _pulseOScale;
                _animPulse = Tween.To(_assetPulse, animTime, new TweenProperties(new { ScaleX = -_pulseOScale - 0.3f, ScaleY = _pulseOScale + 0.3f, Alpha = 0f }, 0, Quartic.EaseOut));
            }
            else
            {
                _assetPulse.ScaleX = _assetPulse.ScaleY = _pulseOScale;
                _animPulse = Tween.To(_assetPulse, animTime, new TweenProperties(new { ScaleX = _pulseOScale + 0.3f, ScaleY = _pulseOScale + 0.3f, Alpha = 0f }, 0, Quartic.EaseOut));
            }
        }

        // Fim Animation

        /**
         * Inits the object.
         */
        void Init(object sender, EventArgs e)
        {
            // Fixes the control at 392 by 552; all child positions below are derived from these
            // bounds.
            AnchorBounds = new Rectangle(0, 0, 392, 552);
                      
            _assetPulse = new BitmapBase();
            _assetPulse.Img = "Menus/assets/png/" + Assets.racing.border_pedal_button;
            _assetPulse.Alpha = 0.72f;
            AddChild(_assetPulse);
            _assetPulse.ScaleX = _assetPulse.ScaleY = _pulseOScale;
            // Centers the pulse border with a small offset; when flipped, the 0.45 factor and the
            // smaller offset shift its X to account for the mirrored image.
            _assetPulse.X = AnchorBounds.Width * 0.5f - _assetPulse.Width * 0.5f + 10f;
            _assetPulse.Y = AnchorBounds.Height * 0.5f - _assetPulse.Height * 0.5f + 5f;
            if (_flipped)
            {
                _assetPulse.ScaleX = -_assetPulse.ScaleX;
                _assetPulse.X = AnchorBounds.Width * 0.5f - _assetPulse.Width * 0.45f + 5f;
            }
            // Centered pivot so the scale tweens grow and shrink the pulse around its middle.
            _assetPulse.NormalizedPivot = new Vector2(0.5f, 0.5f);
                       
            _fadableContent = new ContainerControl();
            _fadableContent.AnchorBounds = AnchorBounds;
            AddChild(_fadableContent);

            _assetBg = new BitmapBase();
            _assetBg.Img = "Menus/assets/png/" + Assets.racing.pedal_button;
            // Sized to the bounds, so X = 196 - 196 = 0 and Y = 276 - 276 = 0; when flipped, X =
            // 196 - 0.45 * 392 = 19.6.
            _assetBg.Width = AnchorBounds.Width;
            _assetBg.Height = AnchorBounds.Height;
            _fadableContent.AddChild(_assetBg);
            _assetBg.X = AnchorBounds.Width * 0.5f - _assetBg.Width * 0.5f;
            _assetBg.Y = AnchorBounds.Height * 0.5f - _assetBg.Height * 0.5f;
            if (_flipped)
            {
                _assetBg.ScaleX = -_assetBg.ScaleX;
                _assetBg.X = AnchorBounds.Width * 0.5f - _assetBg.Width * 0.45f;
            }
            _assetBg.NormalizedPivot = new Vector2(0.5f, 0.5f);
                      
            _labelIcoContainer = new ContainerControl();
            // A 290 by 230 group anchored to the horizontal center and bottom of _fadableContent.
            _labelIcoContainer.AnchorBounds = new Rectangle(0,0,290,230);
            _fadableContent.AddChild(_labelIcoContainer);
            _labelIcoContainer.AnchorReference = AnchorReference.Parent;
            _labelIcoContainer.HAnchor = HorizontalAnchor.CENTER;
            _labelIcoContainer.VAnchor = VerticalAnchor.BOTTOM;

            _assetPedal = new BitmapBase();
            _assetPedal.Img = "Menus/assets/png/" + Assets.racing.gas_pedalA;
            _labelIcoContainer.AddChild(_assetPedal);
            // Centers the pedal icon in the 290-wide group: 145 minus half the icon's width.
            _assetPedal.X = _labelIcoContainer.AnchorBounds.Width * 0.5f - _assetPedal.Width * 0.5f;
            _assetPedal.NormalizedPivot = new Vector2(0.5f, 0.5f);

            _label = new TextBase();
            _label.Name = "_label";
            _label.Width = _labelIcoContainer.AnchorBounds.Width;
            _label.Height = 56;
            _label.FontName = "SairaExtraCondensed-BoldItalic";
            _label.TextColor = 0xFFFFFF;
            _label.Align = TextFormatAlign.Center;
            _label.VAlign = TextFormatVAlign.Bottom;
            _label.MouseEnabled = false;
            _label.Multiline = false;
            _label.Text = "menu.ACCELERATE".LocString();
            _label.FontSize = 56;
            // Puts the label at the bottom of the group: 230 - 56 = 174.
            _label.Y = _labelIcoContainer.AnchorBounds.Height - _label.Height;
            _label.Filters = Config.TextColors.BlackShadowRace;
            _label.AntiSpillType = AntiSpillType.None;
            _labelIcoContainer.AddChild(_label);

            // Starts the idle loop, which matches the initial IsUp value of true.
            OnStartIdleAnimation();
        }
    }
}
