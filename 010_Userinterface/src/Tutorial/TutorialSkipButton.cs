/*
 * Builds a translucent placeholder button labelled "Skip Tutorial". While on stage it is anchored
 * bottom-right, and a tap tells its tutorial flow to raise TutorialSkip. The flow only reports the
 * skip, and any reaction is left to the event's listeners. Taps are ignored while a debug menu
 * tops the menu stack.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Menus.Debug;

namespace UserInterface.Tutorial
{
    internal class TutorialSkipButton : ButtonBase
    {
        #region Member Variables

        private string text_;
        public string Text
        {
            get { return text_ ?? (text_ = GetType().Name); }
        }

        internal string Category { get; set; } = string.Empty;
        private const float X_SIZE = 400;
        private const float Y_SIZE = 80;

        private TutorialFlowComponent tutorial;

        #endregion

        public TutorialSkipButton(TutorialFlowComponent tutorialFlow)
        {
            Func<string, BitmapBase> placeholder = asset =>
            {
                var bitmap = new BitmapBase(asset, false, 50, 50);
                // Sized to 400 by 80: a bitmap 100 by 40 gets ScaleX 4 and ScaleY 2, drawn at 40%
                // opacity.
                bitmap.ScaleX = X_SIZE / bitmap.Width;
                bitmap.ScaleY = Y_SIZE / bitmap.Height;
                bitmap.Alpha = 0.4f;
                return bitmap;
            };

            // Fits the label to the given display object's bounds and centres it on both axes with
            // font size 50.
            Action<DisplayObject> applyTempLabelParams = (parent) =>
            {
                Textfield.Width = parent.Width;
                Textfield.Height = parent.Height;
                Textfield.X = parent.X;
                Textfield.Y = parent.Y;
                Textfield.FontSize = 50;
                Textfield.Align = TextFormatAlign.Center;
                Textfield.VAlign = TextFormatVAlign.Center;
            };

            tutorial = tutorialFlow;

            var skipButtonBitmap = placeholder(debug.ProgressBar_Backg);
            mc_content.AddChildAt(placeholder(debug.ProgressBar_Backg), 0);
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
            applyTempLabelParams(skipButtonBitmap);

            // Yields the literal "Skip Tutorial", which also becomes Name and LabelID.
            text_ = nameof(TutorialSkipButton).Replace(nameof(TutorialSkipButton), "Skip Tutorial");
            Name = LabelID = Text;
        }

        private void OnAdded(object sender, EventArgs args)
        {
            // Attached on add and detached in OnRemoved, so only an on-stage button reacts to
            // taps.
            TouchTap += OnTap;
            Visible = true;
            Anchor(HorizontalAnchor.Right, 0);
            Anchor(VerticalAnchor.Bottom, 0);
        }

        private void OnRemoved(object sender, EventArgs args)
        {
            Visible = false;
            TouchTap -= OnTap;
        }

        private void OnTap(object sender, TouchEventArgs touchEvent)
        {
            // A debug menu on top of the stack makes the tap do nothing.
            if (Root?.MenuStack?.Top is DebugMenu)
            {
                return;
            }

            tutorial?.Skip();
        }
    }
}
