/*
 * Shows a centred, upper-cased caption that fades and slides in, then fades out and reports that
 * it has finished. The label is built only after the sprite is added to the stage, so Text and
 * TF_Label hold nothing usable before that. StartAnim chains two tweens, and when the second one
 * completes it calls AnimationOver with this instance so the owner can remove or reuse it.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.VFX;
using Ixtarex.Aspects;
using Game;
using Game.Utils;
using UserInterface.Config;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Media;
using UserInterface.Managers;
using static UserInterface.Utilities.DisplayObjectExtensions;
using UserInterface.Utilities;
using System;

namespace UserInterface.Components.Info
{
    public class AnimatedFloatingText : Sprite
    {
        public delegate void OnAnimationOver(AnimatedFloatingText target);
        /// <summary>
        /// Raised once the fade-out finishes. It is null-checked before the call, so leaving it
        /// unset is allowed.
        /// </summary>
        public OnAnimationOver AnimationOver;
        Tween _textAnimation;
        Textfield tf_label;
        float _yPosition = 0;
        public string Text
        {
            set
            {
                // This throws a null reference if set before Init has run, unless TF_Label was
                // assigned first, because tf_label is created only in ElementsSetup.
                tf_label.Text = value.ToLocalUpper();
            }
        }

        public float YPosition
        {
            get => _yPosition;
            set{_yPosition = value; Y = value;}
        }
        public Textfield TF_Label { get => tf_label; set => tf_label = value; }

        public AnimatedFloatingText() : base()
        {
            AddedToStage += Init;
        }

        private void Init(object sender, System.EventArgs e)
        {
            ElementsSetup();
            
        }
        private void ElementsSetup() 
        {
            Rectangle viewport = LocalViewport;
            tf_label = new Textfield();
            tf_label.Name = "tf_label";
            // Two thirds of the viewport width, for example 1280 for a 1920-wide viewport.
            tf_label.Width = viewport.Width / 1.5f;
            tf_label.AntiSpillType = AntiSpillType.None;
            tf_label.TextColor = TextColors.BasicYellow;
            tf_label.Filters = TextColors.BlueShadow;
            tf_label.FontName = "SairaExtraCondensed-BoldItalic";
            tf_label.Align = TextFormatAlign.CENTER;
            tf_label.FontSize = 80;
            AddChild(tf_label);

            MouseEnabled = MouseChildren = false;
            Y = viewport.Height * 0.10f;
            // Starts invisible at 10% of the viewport height, and StartAnim later supplies X and
            // the fade-in.
            Alpha = 0;
        }
        public void StartAnim()
        {
            // Needs both Parent and Stage, so call it only once the sprite is on the stage.
            // Example: a viewport at X 0 that is 1920 wide and a sprite 1280 wide give a target X
            // of 960 − 640 = 320.
            Rectangle viewport = ((DisplayObject)Parent).GlobalToLocal(Stage.GlobalViewport);
            _textAnimation = Tween.To(this, 700, new TweenProperties(new { X = viewport.X + viewport.Width * 0.5f - Width * 0.5f, Alpha = 1 },
                0.0f, Quartic.EaseOut) { OnComplete = onAnimPart1Complete });
        }
        private void onAnimPart1Complete(object sender)
        {
            _textAnimation = Tween.To(this, 3000, new TweenProperties(new { Alpha = 0.0f}, 0.0f, Quartic.EaseOut) { OnComplete = onAnimPart2Complete });
        }
        private void onAnimPart2Complete(object sender)
        {
            AnimationOver?.Invoke(this);
        }
    }
}
