/*
 * Shows a half-transparent black blocker over the viewport with a rotating tyre spinner anchored
 * to the bottom-right corner, plus a logo in the full variant. It starts hidden and builds its
 * children on its first AddedToStage, sizing the blocker from LocalViewport at that moment. Show
 * and Hide switch visibility together with NeedsAdvance, which drives Advance to turn the spinner
 * each frame. Update moves the anchor point and recomputes the layout.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;

namespace UserInterface.Components.Generic
{
    public class LoadingScreen
        : ContainerControl
    {
        private float _rotationIncrement = 4;

        private RectangleSprite _blocker;
        private BitmapBase _spinnerAsset;
        private BitmapBase _logoAssset;
        private RectangleSprite _spinnerAssetMask;

        private Tween _rotateAnim;
        private bool _isFull = false;
        private ContainerControl _loaderContainer;

        public LoadingScreen(bool isFull = false)
        {
            _isFull = isFull;
            AddedToStage += Init;
            Visible = false;
        }

        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;

            var vpRect = LocalViewport;
            AnchorBounds = new Rectangle(vpRect.X, vpRect.Y, vpRect.Width, vpRect.Height);

            _blocker = new RectangleSprite(vpRect, Color32.Black, Color32.Black, 1f, -1f, -1f);
            _blocker.Alpha = 0.5f;
            _blocker.HAnchor = HorizontalAnchor.Center;
            _blocker.VAnchor = VerticalAnchor.Center;
            AddChild(_blocker);

            _loaderContainer = new ContainerControl();
            // The full variant uses a wider box to fit the logo, and both variants share a height
            // of 145.
            if (_isFull)
            {
                _loaderContainer.AnchorBounds = new Rectangle(0, 0, 311, 145);
            }
            else
            {
                _loaderContainer.AnchorBounds = new Rectangle(0, 0, 140, 145);
            }
            AddChild(_loaderContainer);

            _spinnerAsset = new BitmapBase();
            _spinnerAsset.Img = "Menus/assets/png/" + UserInterface.Assets.common.tyre_loading;
            _spinnerAsset.NormalizedPivot = new Vector2(0.5f, 0.5f);
            _spinnerAsset.X = _loaderContainer.AnchorBounds.Width * 0.5f - _spinnerAsset.Width * 0.5f;
            _loaderContainer.AddChild(_spinnerAsset);

            _logoAssset = new BitmapBase();
            _logoAssset.Img = "Menus/assets/png/" + UserInterface.Assets.common.logo_loading;
            _loaderContainer.AddChild(_logoAssset);
            _logoAssset.X = _loaderContainer.AnchorBounds.Width * 0.5f - _logoAssset.Width * 0.5f;
            _logoAssset.Y = _loaderContainer.AnchorBounds.Height - _logoAssset.Height;
            // The logo sits bottom-centred in the box and is visible only in the full variant.
            _logoAssset.Visible = _isFull;

            if (_isFull)
            {
                _spinnerAssetMask = new RectangleSprite(new Rectangle(0, 0, _loaderContainer.Width, 66), Color32.Black, Color32.Black, 1f, -1f, -1f);
                _loaderContainer.AddChild(_spinnerAssetMask);

                // In the full variant the spinner is clipped to a 66-pixel strip as wide as the
                // box. The mask and the spinner share a Y of 5 so the clip lines up.
                _spinnerAsset.Mask = _spinnerAssetMask;

                _spinnerAssetMask.Y = _spinnerAsset.Y = 5;
            }
            else
            {
                // Otherwise the spinner is centred vertically in the 145-high box.
                _spinnerAsset.Y = _loaderContainer.AnchorBounds.Height * 0.5f - _spinnerAsset.Height * 0.5f;
            }

            _loaderContainer.AnchorReference = AnchorReference.Parent;
            _loaderContainer.HAnchor = HorizontalAnchor.Right;
            _loaderContainer.VAnchor = VerticalAnchor.Bottom;
            // Anchors the box to the parent's bottom-right corner, offset by the nonzero padding
            // values.
            _loaderContainer.Padding = new Borders(0, 64, 64, 0);
        }

        public void Show()
        {
            StartAnimation();
            Visible = true;
        }

        private void StartAnimation()
        {
            NeedsAdvance = true;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // NeedsAdvance is set again on every call, so the spinner keeps turning by 4 per call
            // until Hide clears it through StopAnimation.
            NeedsAdvance = true;
            _spinnerAsset.RotationZ += _rotationIncrement;
        }

        public void Hide()
        {
            StopAnimation();
            Visible = false;
        }

        private void StopAnimation()
        {
            NeedsAdvance = false;
        }

        public void Update(float newX, float newY)
        {
            // Both rectangles become zero-size anchors at the given point before the layout is
            // recomputed.
            AnchorBounds = new Rectangle(newX, newY, 0f, 0f);
            _loaderContainer.AnchorBounds = new Rectangle(newX, newY, 0f, 0f);
            UpdateLayout();
        }
    }
}
