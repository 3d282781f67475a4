/*
 * Shows one assembly-part slot as a fixed 135×125 icon with a full-size checkmark image over it.
 * The checkmark starts hidden and is shown or hidden only through IsCompleted. The icon path and
 * part value are set once in the constructor, and no other member changes them.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using UserInterface.Assets;

namespace UserInterface.Menus.CarCenter.ResearchProjectDetailComponents
{
    public class ResearchAssemblyPart : ContainerControl
    {
        private BitmapBase _completedBg = null;
        private BitmapBase _bg = null;
        private string _iconPath;

        public Game.Components.PlayerProfile.PlayerProgressionComponent.EAssemblyPart AssemblyPart;

        private bool _isCompleted = false;
        /// <summary>
        /// The setter shows or hides the checkmark layer. The icon underneath stays visible, so a
        /// completed part shows both images. It depends on Init having created _completedBg, which
        /// the constructor ensures.
        /// </summary>
        public bool IsCompleted
        {
            get => this._isCompleted;

            set
            {
                this._isCompleted = value;
                this._completedBg.Visible = this._isCompleted;
            }
        }

        public ResearchAssemblyPart(string iconPath, Game.Components.PlayerProfile.PlayerProgressionComponent.EAssemblyPart part)
        {
            this.AssemblyPart = part;
            this._iconPath = iconPath;
            this.Init();
        }

        private void Init()
        {
            // Both images are sized from these bounds, so changing them here resizes the whole
            // slot.
            this.AnchorBounds = new Rectangle(0,0, 135, 125);

            this._bg = new BitmapBase();
            this._bg.Img = this._iconPath;
            this._bg.Width = this.AnchorBounds.Width;
            this._bg.Height = this.AnchorBounds.Height;
            this.AddChild(_bg);

            // Added after the icon, so it comes later in the child list than _bg.
            this._completedBg = new BitmapBase();
            this._completedBg.Img = common.bg_checkmark;
            this._completedBg.Width = this.AnchorBounds.Width;
            this._completedBg.Height = this.AnchorBounds.Height;
            this.AddChild(_completedBg);
            
            // Hidden at creation; a new slot reads as not completed until IsCompleted is set to
            // true.
            this._completedBg.Visible = false;
        }
    }
}
