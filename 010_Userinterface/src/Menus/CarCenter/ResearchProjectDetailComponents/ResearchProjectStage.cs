/*
 * Shows one numbered research stage as a 135×125 tile. It has two backgrounds of the same size and
 * a centred text label on top. IsCompleted switches between the two backgrounds so that only one
 * is visible at a time. Label reads and writes the text of the centred label.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using UserInterface.Assets;

namespace UserInterface.Menus.CarCenter.ResearchProjectDetailComponents
{
    public class ResearchProjectStage : ContainerControl
    {
        private BitmapBase _completedBg = null;
        private BitmapBase _bg = null;
        private TextBase _label = null;

        /// <summary>
        /// Both the getter and the setter go straight to the TextBase made in Init, so this
        /// property only works after construction.
        /// </summary>
        public string Label
        {
            get => this._label.Text;
            set
            {
                this._label.Text = value;
            }
        }

        private bool _isCompleted = false;
        /// <summary>
        /// Unlike ResearchAssemblyPart, this setter swaps the two backgrounds instead of adding an
        /// overlay. For example, true shows the selected background and hides the plain one, and
        /// false does the reverse.
        /// </summary>
        public bool IsCompleted
        {
            get => this._isCompleted;

            set
            {
                this._isCompleted = value;
                this._completedBg.Visible = this._isCompleted;
                this._bg.Visible = !this._isCompleted;
            }
        }

        public ResearchProjectStage()
        {
            this.Init();
        }

        private void Init()
        {
            this.AnchorBounds = new Rectangle(0,0, 135, 125);

            this._bg = new BitmapBase();
            this._bg.Img = garage.bg_cars_not_selected;
            this._bg.Width = this.AnchorBounds.Width;
            this._bg.Height = this.AnchorBounds.Height;
            this.AddChild(_bg);

            this._completedBg = new BitmapBase();
            this._completedBg.Img = garage.bg_cars_selected;
            this._completedBg.Width = this.AnchorBounds.Width;
            this._completedBg.Height = this.AnchorBounds.Height;
            this.AddChild(_completedBg);
            
            // Only the plain background is visible at first. This matches _isCompleted starting as
            // false.
            this._completedBg.Visible = false;

            // The label is added last, so it is placed after both backgrounds. It fills the whole
            // tile, which centres the number both ways.
            this._label = new TextBase();
            this._label.Name = "_label";
            this._label.FontSize = 30;
            this._label.Width = this.AnchorBounds.Width;
            this._label.Height = this.AnchorBounds.Height;
            this._label.FontName = "Raleway_SemiBoldItalic";
            this._label.TextColor = 0xD9E9F6;
            this._label.Align = TextFormatAlign.Center;
            this._label.VAlign = TextFormatVAlign.Center;      
            // Keeps the label from taking mouse input over the tile.
            this._label.MouseEnabled = false;
            // This is placeholder text until a caller sets Label.
            this._label.Text = "1";
            
            this.AddChild(this._label);
        }
    }
}
