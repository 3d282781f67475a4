/*
 * Draws a two-layer checkbox: a background bitmap, with a checked-state bitmap on top whose
 * visibility mirrors Checked.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;

namespace UserInterface.Components.Generic
{
    public class CheckBox
        : ContainerControl
    {
        private bool _checked = false;
        private BitmapBase _bg;
        private BitmapBase _checkedAsset;
        private string _bgPath;
        private string _checkedAssetPath;

        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
                _checkedAsset.Visible = _checked;
            }
        }

        public BitmapBase Bg => _bg;
        public BitmapBase CheckedAsset => _checkedAsset;

        public CheckBox(string bgPath, string checkedAssetPath)
        {
            _bgPath = bgPath;
            _checkedAssetPath = checkedAssetPath;
            // Children are created in the constructor, so Checked and the bitmap accessors work
            // before the control is on stage.
            Init();
        }

        private void Init()
        {
            _bg = new BitmapBase();
            _bg.Img = _bgPath;
            AddChild(_bg);

            _checkedAsset = new BitmapBase();
            _checkedAsset.Img = _checkedAssetPath;
            _checkedAsset.Visible = false;
            // Added after the background so it draws over it. It starts hidden to match the false
            // default of Checked.
            AddChild(_checkedAsset);
        }
    }
}
