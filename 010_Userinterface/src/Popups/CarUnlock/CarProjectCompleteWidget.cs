/*
 * Slides a card in from the right, pulses an additive green glow around its blueprint panel, then
 * slides it back out while fading and reports the end. The constructor builds the display tree
 * once. StartAnimation shifts the widget right and tweens it to PosX, and the completion of that
 * tween starts the chained glow bursts. A delayed call timed from StartAnimation starts the exit
 * tween on its own schedule, and the exit's completion raises OnAnimDone.
 */
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Config;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;

namespace UserInterface.Popups.CarUnlock
{
    public class CarProjectCompleteWidget : ContainerControl
    {
        public delegate void OnAnimDoneEvent();
        /// <summary>
        /// Raised by AnimDone when the exit tween completes; skipped if nothing is assigned.
        /// </summary>
        public OnAnimDoneEvent OnAnimDone;

        /// <summary>
        /// Resting X that the entry tween ends on; the exit tween also measures from it, so set it
        /// before StartAnimation.
        /// </summary>
        public float PosX = 0;
        
        private BitmapBase _bg;
        private BitmapBase _carImage;
        private BitmapBase _bluePrintBg;
        private TextBase _projectName;
        private Sprite _outerGlowContainer;
        private NineSliceSprite _outerGlow;

        private Rectangle _blueprintSize;
        private float _carMargin = 10;

        private Tween _animX;
        private Tween _glowAnim;
        /// <summary>
        /// Never reset, so only the first StartAnimation gets bursts: the call on arrival makes it
        /// 1 and 2, each starting a burst, and at 3 the chain stops.
        /// </summary>
        private int _glowIncrement = 0;


        public CarProjectCompleteWidget()
        {
            Init();
        }

        public void StartAnimation()
        {
            // Moves relative to the current X, not PosX; with Width 500 the widget starts 800
            // further right.
            X += Width + 300;

            _animX = Tween.To(this, 420f, new TweenProperties(new { x = PosX }, 0, Easing.Circular.EaseOut) { OnComplete = GlowExplode });

            // Timed from the start, so the exit begins 1080 ms after the 420 ms entry ends, even
            // if a glow burst is still running.
            Tween.DelayedCall(1500f, HideAnim);
        }

        private void GlowExplode(object sender)
        {
            // Snaps scale and alpha back so every burst starts from the same full-size, opaque
            // state.
            ResetGlow();
            _glowIncrement++;
            
            if (_glowIncrement < 3)
            {
                _glowAnim = Tween.To(_outerGlowContainer, 250f, new TweenProperties(new { scaleX = 1.3f, scaleY = 1.3f, alpha = 0f }, 0, Easing.Circular.EaseOut)
                                                                    { OnComplete = GlowExplode });
            }
        }

        private void HideAnim(object sender)
        {
            // Ends Width + 300 past PosX while fading.
            _animX = Tween.To(this, 420f, new TweenProperties(new { x = PosX + Width + 300, alpha = 0f }, 0, Easing.Circular.EaseOut) { OnComplete = AnimDone });
        }

        private void ResetGlow()
        {
            _outerGlowContainer.ScaleX = _outerGlowContainer.ScaleY = 1f;
            _outerGlowContainer.Alpha = 1f;
        }

        private void AnimDone(object sender)
        {
            if (OnAnimDone != null)
            {
                OnAnimDone();
            }
        }

        private void ScaleAndPlaceCarImage()
        {
            _carImage.Width = _blueprintSize.Width - _carMargin * 2;
            // Copying ScaleX keeps the aspect ratio; with width 245 and margin 10 the image is 225
            // wide.
            _carImage.ScaleY = _carImage.ScaleX;

            _carImage.X = _bluePrintBg.X + _bluePrintBg.Width * 0.5f - _carImage.Width * 0.5f;
            _carImage.Y = _bluePrintBg.Y + _bluePrintBg.Height * 0.5f - _carImage.Height * 0.5f;
        }

        private void Init()
        {
            _bg = new BitmapBase();
            _bg.Img = Assets.notification.bg_notification_slot;
            AddChild(_bg);
            _bg.X = 80;

            // Width spans the background plus its 80 offset; height is fixed at 300.
            AnchorBounds = new Rectangle(0, 0, _bg.X + _bg.Width, 300);

            _blueprintSize = new Rectangle(0, 0, 245, 180);

            _outerGlowContainer = new Sprite();
            AddChild(_outerGlowContainer);

            // Ten pixels larger than the blueprint, giving 255 by 190.
            _outerGlow = new NineSliceSprite("Menus/assets/png/" + Assets.collection.img_box_green, _blueprintSize.Width + 10, _blueprintSize.Height + 10, 0, 0, 0, 0);
            _outerGlow.BlendMode = BlendMode.Add;
            // Centring on the container origin makes scaling grow the glow evenly about its
            // middle.
            _outerGlow.X = -_outerGlow.Width * 0.5f;
            _outerGlow.Y = -_outerGlow.Height * 0.5f;
            _outerGlowContainer.AddChild(_outerGlow);

            _bluePrintBg = new BitmapBase();
            _bluePrintBg.Img = Assets.collection.bg_blueprint;
            _bluePrintBg.Width = _blueprintSize.Width;
            _bluePrintBg.Height = _blueprintSize.Height;
            AddChild(_bluePrintBg);
            _bluePrintBg.X = 5;
            _bluePrintBg.Y = 65;

            // Works out to (127.5, 155), so the glow spans 0–255 by 60–250 and overhangs the
            // blueprint (5–250 by 65–245) by 5 on every side.
            _outerGlowContainer.X = _outerGlow.Width * 0.5f;
            _outerGlowContainer.Y = _bluePrintBg.Y - 5 + _outerGlow.Height * 0.5f;



            // Added after the blueprint so it draws on top of it; no image is assigned here.
            _carImage = new BitmapBase();
            AddChild(_carImage);

            _projectName = new TextBase();
            _projectName.Width = _bg.Width - 50;
            _projectName.FontName = "Raleway_SemiBoldItalic";
            _projectName.Align = TextFormatAlign.LEFT;
            _projectName.VAlign = TextFormatVAlign.MIDDLE;
            _projectName.AntiSpillType = AntiSpillType.None;
            _projectName.TextColor = TextColors.BasicWhite;
            _projectName.FontSize = 40;
            _projectName.MouseEnabled = false;
            _projectName.Text = "THIS IS TEXT";
            _projectName.X = _bg.X + 20;
            _projectName.Y = 10;
            AddChild(_projectName);
        }
    }
}
