/*
 * Shows one reward entry: an icon sized from an invisible 96 by 86 reference rectangle, with the
 * entry's amount in large text to the icon's right. The constructor builds the empty layout at
 * once, and SetContent fills and positions it.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;

namespace UserInterface.Menus.Specializations
{
    public class TaskReward : Sprite
    {
        private Sprite bounds;
        private BitmapBase _image;
        private TextBase _text;
        public TaskReward() => Init();
        private void Init()
        {
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0x000000);
            bounds.Graphics.DrawRect(0, 0, 96, 86);
            bounds.Graphics.EndFill();
            // Hidden, so it only supplies the width for the icon and the text field.
            bounds.Visible = false;
            AddChild(bounds);

            _image = new BitmapBase();
            AddChild(_image);

            _text = new TextBase();
            _text.Name = "_text";
            _text.Width = bounds.Width;
            _text.FontName = "rajdhani_semibold";
            _text.Align = TextFormatAlign.Left;
            _text.Text = "BRUH";
            _text.FontSize = 70;
            AddChild(_text);
        }

        public void SetContent(Game.Utils.TokenTables.ITokenTableEntry token)
        {
            // token and its Token must be non-null here.
            _image.Img = token.Token.ProductionWheelIcon;
            _image.Width = bounds.Width - 10;
            // Copying ScaleX keeps the icon's aspect ratio once its width is forced to 86.
            _image.ScaleY = _image.ScaleX;

            _text.Text = token.Amount.ToString();
            _text.X = _image.X + _image.Width + 5;
            // The text's bottom ends 10 below the icon's bottom: with an icon height of 86 and a
            // text height of 60, Y is 36.
            _text.Y = _image.Height - _text.TextHeight + 10;
        }
    }
}
