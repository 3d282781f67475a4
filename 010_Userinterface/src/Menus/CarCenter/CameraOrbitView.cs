/*
 * Shows a car through an orbit camera controller sized to the viewport, with a back button that
 * fades out after a delay and returns on the next touch. Init runs when the view is added to the
 * stage and hooks the stage capture-touch handlers; Destroy runs on removal, unhooks them and
 * stops the pending fade. OnPush needs a CameraOrbitViewArgs as args[0], which gives the camera
 * behavior and whether the back button shows. OnFocusIn schedules the fade-out after 3000. The
 * fade-out subscribes a one-shot TouchBegin handler that fades the button back in and schedules
 * the fade again. With AutoRotation on, a Silence timer cleared on touch begin and restarted on
 * touch end lets Advance rotate the camera once it runs out.
 */
using System;
using Game.Components.Gameplay;
using Game.Components.Settings;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Menus.CareerMenu;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Motion;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Assets;

namespace UserInterface.Menus.CarCenter
{
    public class CameraOrbitView : CarDetailView
    {
        [Debug("CarCustom")]
        public static bool AutoRotation { get; set; } = false;

        /// <summary>
        /// Called with false when the back button fades out, and with true on the next touch only
        /// if no CareerCarSelectionView is in the view stack.
        /// </summary>
        public OnToggleCloseButton ToggleCloseButton;

        private OrbitCameraController _cameraController;
        private CameraOrbitViewArgs _data;
        private FancyButton _backButton;
        private Tween _delay;
        private Tween _backButtonAnim;
        private Tween _backButtonDelay;
        public delegate void OnToggleCloseButton(bool shown);
        /// <summary>
        /// Null means no auto-rotation is pending; touch begin clears it and touch end recreates
        /// it.
        /// </summary>
        private Silence _autoRotate;
        private const float _autoRotateDelay = 5f;
        private float _buttonHeight = 93;
        private const float _buttonCloseWidth = 130f;

        public CameraOrbitView()
        {
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            // Stops the delayed fade-out so it cannot run once the view is off the stage.
            _delay?.Stop();
            if (Stage != null)
            {
                Stage.TouchBegin -= OnStartTouchButBetterNotTouch;
                Stage.CaptureTouchBegin -= OnStageTouchBegin;
                Stage.CaptureTouchEnd -= OnStageTouchEnd;
                Stage.CaptureTouchTap -= OnStageTouchTap;
            }
        }

        private void Init(object sender, EventArgs e)
        {
            Rectangle localviewport = LocalViewport;
            AnchorBounds = new Rectangle();

            // Friction, smoothing and mouse wheel factor come from the game options.
            _cameraController = new OrbitCameraController(localviewport.Width, localviewport.Height, GameOptionComponent.OrbitCameraFriction, GameOptionComponent.OrbitCameraSmoothing, GameOptionComponent.MouseWheelFudgeFactor);
            AddChild(_cameraController);

            ContainerControl content = new ContainerControl();
            content.AnchorBounds = new Rectangle(0, 0, _buttonCloseWidth, _buttonHeight);
            AddChild(content);

            _backButton = MenuUtils.CreateBitmapButton(_buttonCloseWidth, _buttonHeight, common.btn_back);
            _backButton.Name = "_backButton";
            _backButton.Y = 15;
            _backButton.TouchTap += OnBack;
            content.AddChild(_backButton);

            // Capture-phase handlers, held from Init until Destroy.
            Stage.CaptureTouchBegin += OnStageTouchBegin;
            Stage.CaptureTouchEnd += OnStageTouchEnd;
            Stage.CaptureTouchTap += OnStageTouchTap;
            // Lets Advance run; Advance sets this again on each call to keep it running.
            NeedsAdvance = true;

            if (AutoRotation)
            {
                _autoRotate = new Silence(TimeSpan.FromSeconds(_autoRotateDelay));
            }
        }

        private void OnBack(object sender, TouchEventArgs touchEvent)
        {
            CarDetailViewStack.Pop();
        }

        public override void OnFocusIn(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
            base.OnFocusIn(actionArgs);

            // Each focus-in schedules a new fade-out, replacing the stored tween.
            _delay = Tween.DelayedCall(3000, FadeTheShitOut);
        }

        private void FadeTheShitOut(object sender)
        {
            // Hooked only once the button starts hiding, so just the first touch afterwards brings
            // it back; that handler unhooks itself.
            Stage.TouchBegin += OnStartTouchButBetterNotTouch;
            // Cancels a pending re-enable so the button does not become tappable while fading out.
            _backButtonDelay?.Stop();
            _backButtonAnim?.Stop();

            _backButtonAnim = Tween.To(_backButton, 420f,
                new TweenProperties(new { Alpha = 0f }, 0, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
                {
                    // Input is disabled only once the 420 fade ends, so the button stays tappable
                    // during the fade.
                    OnComplete = OnFadeOutComplete
                });
            ToggleCloseButton?.Invoke(false);
        }

        private void OnFadeOutComplete(object sender)
        {
            _backButton.MouseChildren = _backButton.MouseEnabled = false;
        }

        private void OnStartTouchButBetterNotTouch(object sender, TouchEventArgs touchEvent)
        {
            Stage.TouchBegin -= OnStartTouchButBetterNotTouch;
            _delay?.Stop();
            _delay = Tween.DelayedCall(3000, FadeTheShitOut);
            _backButtonAnim?.Stop();

            // The close button toggle is sent back only when no CareerCarSelectionView is in the
            // view stack.
            var carReveal = CarDetailViewStack.LastInstanceOf(typeof(CareerCarSelectionView));
            if (carReveal == null)
            {
                ToggleCloseButton?.Invoke(true);
            }
    
            // Input returns 150 after the touch while the 420 alpha tween is still running.
            _backButtonDelay = Tween.DelayedCall(150f, onStartFadeIn);
			_backButtonAnim = Tween.To(_backButton, 420f, new TweenProperties(new {Alpha = 1f}, 0, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
		}
        private void onStartFadeIn(object sender) 
		{
			_backButton.MouseChildren = _backButton.MouseEnabled = true;
		}

        public override void OnPush(ViewsStackActionArgs<CarDetailView> actionArgs, params object[] args)
        {
            base.OnPush(actionArgs, args);
            // args[0] must be a CameraOrbitViewArgs: the next line reads from it.
            _data = (args[0] as CameraOrbitViewArgs);
            _cameraController.OrbitCamera = _data.orbitCameraBehavior;
            // This flag also decides whether a stage tap closes the view (see OnStageTouchTap).
            _backButton.Visible = _data.backButton;
        }

        private void OnStageTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (AutoRotation)
            {
                // Dropping the timer stops auto-rotation while a touch is held.
                _autoRotate = null;
            }
        }

        private void OnStageTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (AutoRotation)
            {
                // Each touch end restarts the 5 second wait before rotating.
                _autoRotate = new Silence(TimeSpan.FromSeconds(_autoRotateDelay));
            }
        }

        private void OnStageTouchTap(object sender, TouchEventArgs touchEvent)
        {
            // With no back button shown, any captured tap pops the view, which is the way out.
            if (!_data.backButton)
            {
                CarDetailViewStack.Pop();
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            NeedsAdvance = true;

            // The checks run in order, so Play is only called when the flag is on and a timer
            // exists.
            if (AutoRotation && _autoRotate != null && _autoRotate.Play(dt, false) == false)
            {
                AutoRotate();
            }
        }
        public void AutoRotate()
        {
            // Fixed step of 1.5 on the first axis per call, which does not depend on dt.
            _data.orbitCameraBehavior.Move(1.5f, 0f);
        }
    }
}
