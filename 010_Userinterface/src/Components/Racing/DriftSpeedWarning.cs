/*
 * Shows a full-screen red vignette as a short warning flash that fades away by itself. Init builds
 * the vignette bitmap at the local viewport's size once the control is on stage. Show cancels any
 * running fade or pending hide, sets opacity to 0.5 and schedules Hide after a 600 delay. Calling
 * Show again inside that delay restarts the timer, so the flash stays up while calls keep coming.
 * Hide then fades Alpha to 0 over 750 with a quartic ease-out.
 */
#region

using UserInterface.Assets;
using UserInterface.Controls;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using EventArgs = System.EventArgs;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

#endregion

namespace UserInterface.Components.Racing {
    public class DriftSpeedWarning : ContainerControl {
        private BitmapBase _redScreen;
        private Tween _showAnim;
        private Tween _delayedHide;

        public DriftSpeedWarning() {
            AddedToStage += Init;
            // Both flags are off so the overlay never takes pointer input from the controls
            // beneath it.
            MouseEnabled = MouseChildren = false;
        }

        private void Init(object sender, EventArgs e) {
            Rectangle viewport = LocalViewport;
            _redScreen = new BitmapBase();
            _redScreen.Img = speed_control.CheapVignette;
            _redScreen.X = viewport.X;
            _redScreen.Y = viewport.Y;
            _redScreen.Width = viewport.Width;
            _redScreen.Height = viewport.Height;
            AddChild(_redScreen);
            Alpha = 0.00001f;
        }

        public void Show() {
            // Both tweens are stopped first: a fade still running from an earlier Hide would
            // otherwise keep lowering Alpha after it is set to 0.5.
            _showAnim?.Stop();
            _delayedHide?.Stop();
            Alpha = 0.5f;

            _delayedHide = Tween.DelayedCall(600, OnDelayHide);
        }

        private void OnDelayHide(object sender) {
            Hide();
        }

        public void Hide() {
            // Stopping the pending delayed call keeps it from firing and restarting the fade after
            // an explicit Hide.
            _delayedHide?.Stop();
            _showAnim?.Stop();

            _showAnim = Tween.To(this, 750, new TweenProperties(new {Alpha = 0f}, 0, Easing.Quartic.EaseOut));
        }
    }
}
