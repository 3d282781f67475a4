/*
 * A text input whose background and text field stretch to the width of the local viewport. The
 * resize runs when the control is added to the stage. UpdatePosition sets padding equal to the
 * on-screen keyboard height, converted into viewport units.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using UserInterface.Controls;
using UserInterface.Utilities;
using System.ComponentModel;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Components.Generic
{
    [UIAsset("Menus/UITemplates/components/full_width_text_input.ui")]
    public class FullWidthTextInput : ContainerControl
    {
        [Category("Sprites")]
        public NineSliceSprite TextFieldBackground
        {
            get;
            set;
        }

        [Category("Sprites")]
        public Textfield TextField
        {
            get;
            set;
        }

        public FullWidthTextInput()
        {
            // Sizing waits until the control is added to the stage, where LocalViewport gives the
            // width to fit.
            AddedToStage += OnAddedToStage;
        }

        private void OnAddedToStage(object sender, System.EventArgs e)
        {
            Resize();
        }

        private void Resize()
        {
            if (TextFieldBackground != null)
            {
                // With a viewport 720 wide, the background becomes 672 and the text field 622.
                TextFieldBackground.Width = LocalViewport.Width - 48f;

                if (TextField != null)
                {
                    TextField.Width = TextFieldBackground.Width - 50f;
                    // The hit area is rebuilt to match the new width, so taps across the widened
                    // field register.
                    TextField.HitRect = new Rectangle(0f, 0f, TextField.Width, TextField.Height);
                }
            }
        }

        /// <summary>
        /// Moves the image and text on screen to adjust to the keyboard layout
        /// </summary>
        /// <param name="e">Keyboard event details</param>
        public void UpdatePosition(KeyboardEventArgs e)
        {
            // Converts the keyboard height from screen pixels to viewport units: 600 of a 2400
            // screen, with a viewport 1280 high, gives 320.
            float _KeyboardHeight = (e.KeyboardHeight * LocalViewport.Height) / e.ScreenHeight;
            // Only the third side of the padding is non-zero, and it is set to the converted
            // keyboard height.
            Padding = new Borders(0, 0, _KeyboardHeight, 0);
        }
    }
}
