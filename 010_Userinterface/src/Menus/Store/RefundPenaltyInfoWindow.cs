/*
 * Refund-penalty popup that starts hidden and is opened by Show. It closes when the close button
 * or the dimmed backdrop is tapped. The backdrop and handlers are set up on joining the stage, and
 * the handlers are detached on leaving it.
 */
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using System.ComponentModel;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.Store
{
    [UIAsset("Menus/UITemplates/popup/refund_popup/refund_penalty_info_popup.ui")]
    internal class RefundPenaltyInfoWindow : DisplayObjectContainer
    {
        [Category("Sprites")]
        public IAPButton CloseButton { get; set; }

        private Sprite _blocker;

        public RefundPenaltyInfoWindow()
        {
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;

            Hide();
        }

        public void Show()
        {
            // Visibility and input are switched together so that the hidden popup does not catch
            // touches.
            MouseChildren = MouseEnabled = Visible = true;
        }

        /// <summary>
        /// Matches the touch-event signature so the blocker's TouchTap can call Hide.
        /// </summary>
        private void Hide(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }
        private void Hide()
        {
            MouseChildren = MouseEnabled = Visible = false;
        }

        private void CreateBlocker()
        {
            _blocker = new Sprite();
            // Covers the local viewport so that taps outside the popup content land on the
            // blocker.
            Utilities.Draw.DrawRectangle(LocalViewport, 0u, _blocker);
            _blocker.Alpha = 0.5f;
            // Index 0 places the half-transparent blocker behind every existing child.
            AddChildAt(_blocker, 0);
        }

        private void OnAddedToStage(object sender, System.EventArgs e)
        {
            CreateBlocker();
            if (CloseButton != null) CloseButton.onClick += Hide;
            _blocker.TouchTap += Hide;
        }

        private void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            if (CloseButton != null) CloseButton.onClick -= Hide;
            _blocker.TouchTap -= Hide;
        }
    }
}
