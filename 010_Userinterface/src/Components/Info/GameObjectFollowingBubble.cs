/*
 * Shows an image above a GameObject's "Root" child and keeps it there by repositioning every frame
 * through Advance and on camera property changes. A 6500 ms timer then hides it. Hide raises
 * AnimationDone, detaches the bubble from its parent and stops updates.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface.Controls;
using Timer = Ixtarex.Engine.UI.Flash.Display.Timer;

namespace UserInterface.Components.Info
{
    public class GameObjectFollowingBubble : Sprite
    {
        public delegate void OnAnimationDone(GameObjectFollowingBubble bubble);

        /// <summary>
        /// Raised from Hide, whether Hide is reached through the timer or a failed positioning.
        /// </summary>
        public OnAnimationDone AnimationDone;

        private BitmapBase _point;
        private GameObject _gameObject;
        private Timer _goAwayTimer;

        public GameObjectFollowingBubble()
        {
            Visible = false;
            AddedToStage += Init;
            NeedsAdvance = true;
        }

        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;
            ElementsSetup();
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            Visible = false;
            if (Stage != null && Stage.World.MainCamera != null)
            {
                Stage.World.MainCamera.PropertyChanged -= CameraChange;
            }
            RemovedFromStage -= Destroy;
        }

        private void ElementsSetup()
        {
            _point = new BitmapBase();
            AddChild(_point);

            // Lifetime of the bubble once Show starts the timer.
            _goAwayTimer = new Timer(6500);
        }

        /// <summary>
        /// Must be called after the bubble is on the stage, because _point is created in Init. If
        /// Stage is null, SetPosition calls Hide and the method returns before the timer starts.
        /// </summary>
        public void Show(string text, GameObject gameObject)
        {
            // If no "Root" child is found, _gameObject is null and the next SetPosition hides the
            // bubble.
            _gameObject = gameObject.GetChildByName("Root", true);
            _point.Img = text;
            ResizeImage();
            SetPosition();
            if (Stage == null)
            {
                return;
            }
            Visible = true;
            Stage.World.MainCamera.PropertyChanged += CameraChange;
            _goAwayTimer.Tick += OnHide;
            _goAwayTimer.Start();
        }

        private void ResizeImage()
        {
            // Copying ScaleX into ScaleY keeps the image proportional at a width of 85.
            _point.Width = 85;
            _point.ScaleY = _point.ScaleX;
        }

        /// <summary>
        /// Unsubscribes and stops, so the hide fires only once per Show.
        /// </summary>
        private void OnHide(object sender, EventArgs e)
        {
            _goAwayTimer.Tick -= OnHide;
            _goAwayTimer.Stop();
            Hide();
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            NeedsAdvance = true;
            SetPosition();
        }

        /// <summary>
        /// AnimationDone is raised before the bubble is removed, so handlers still see it attached
        /// to its parent.
        /// </summary>
        public void Hide()
        {
            AnimationDone?.Invoke(this);
            if (Parent != null)
            {
                Parent.RemoveChild(this);
            }
            NeedsAdvance = false;
            Visible = false;
            if (Stage != null)
            {
                Stage.World.MainCamera.PropertyChanged -= CameraChange;
            }
        }

        /// <summary>
        /// Places the image 45 left of and 125 above the projected point. Losing the stage or the
        /// target hides and removes the bubble.
        /// </summary>
        private void SetPosition()
        {
            if (Stage != null && _gameObject != null)
            {
                Vector2 point = Stage.World.MainCamera.WorldToScreen(_gameObject.WorldPosition, Stage.GlobalViewportSize);
                point = Parent.GlobalToLocal(point);

                X = point.X - 45;
                Y = point.Y - 125;
            }
            else
            {
                Hide();
            }
        }
        /// <summary>
        /// Skipped while invisible so that hidden bubbles are not repositioned.
        /// </summary>
        private void CameraChange(Component sender, string propertyName)
        {
            if (Visible)
            {
                SetPosition();
            }
        }
    }
}
