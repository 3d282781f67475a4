/*
 * Shows a turn warning icon for a distance of 25, 50, 75 or 100, fading in and hiding on its own
 * after a fixed delay. The icon is created in the stage-added handler, so Distance must only be
 * set after the control has been added to the stage. Show and Hide share the visibility flag and
 * the two tweens: each stops the other's pending tweens, so a manual Hide cancels the scheduled
 * one and the last call wins.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Assets;
using UserInterface.Controls;

namespace UserInterface.Components.Racing
{
    public class TurnWarning : ContainerControl
    {
        public int _distance;

        private BitmapBase _turnIco;

        private bool _isShown;

        private Tween _showTween;

        private Tween _hideDelay;

        public int Distance
        {
            get => _distance;
            set
            {
                _distance = value;
                _turnIco.Img = "";
                // Any other distance leaves the image empty, hiding the icon without hiding the
                // control.
                switch (_distance)
                {
                    case 25:
                        _turnIco.Img = speed_control.warning_25;
                        break;
                    case 50:
                        _turnIco.Img = speed_control.warning_50;
                        break;
                    case 75:
                        _turnIco.Img = speed_control.warning_75;
                        break;
                    case 100:
                        _turnIco.Img = speed_control.warning_100;
                        break;
                    default:
                        break;
                }
            }
        }

        public bool IsShown => _isShown;

        public TurnWarning()
        {
            _isShown = false;
            AddedToStage += Init;
            MouseEnabled = MouseChildren = false;
        }

        public void Show()
        {
            // Calling Show while already shown does nothing, so it does not restart the 1150
            // auto-hide delay, which counts from the start of the 350 fade-in.
            if (!_isShown)
            {
                _isShown = true;
                Visible = true;
                Alpha = 0.00001f;
                _showTween?.Stop();
                _hideDelay?.Stop();
                _showTween = Tween.To(this, 350f, new TweenProperties(new
                {
                    alpha = 1f
                }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut), null);
                _hideDelay = Tween.DelayedCall(1150, Hide);
            }
        }

        public void Hide(object sender = null)
        {
            if (_isShown)
            {
                _isShown = false;
                _hideDelay?.Stop();
                _showTween?.Stop();
                _showTween = Tween.To(this, 350f, new TweenProperties(new
                {
                    alpha = 0f
                }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
                {
                    // Visibility is turned off only once the fade-out completes; a Show in the
                    // meantime stops this tween, so OnHidden does not run.
                    OnComplete = OnHidden
                }, null);
            }
        }

        private void OnHidden(object sender)
        {
            Visible = false;
        }

        private void Init(object sender, System.EventArgs e)
        {
            Visible = false;
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, 244f, 250f);
            _turnIco = new BitmapBase();
            _turnIco.Img = speed_control.warning_25;
            AddChild(_turnIco);
            // Centres the icon horizontally in the 244-wide bounds, using its width after the 25
            // image is assigned.
            _turnIco.X = AnchorBounds.Width * 0.5f - _turnIco.Width * 0.5f;
            _turnIco.Y = 0f;
        }
    }
}
