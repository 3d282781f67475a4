/*
 * Draws one race tab that shows a car class letter or a number in one of three looks: the plain
 * class display, a locked look with a grey letter on a locked background, or a selected look with
 * a white letter on an enlarged highlight image. Init builds all the children once, from the
 * constructor, stacking the class display, the locked layer, the selected layer and a
 * near-transparent hit zone in that order. SetContent writes the same label into every layer. The
 * Locked and Selected setters then switch which layers are visible.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

using Game.Data.Cars;
using Game.Utils;

using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Controls;

namespace UserInterface.Menus.Racing
{
	public class RaceEntryPointTab : ContainerControl
	{

		private SkewedMask            _hitzone;
		private ContainerControl      _selectedContainer;
		private BitmapBase            _bg;
		private TextBase              _classLetter;
		private ContainerControl      _lockedContainer;
		private BitmapBase            _lockedBg;
		private TextBase              _lockedClassLetter;
		private RaceClassDisplay      _raceClassDisplay;
		private float                 _width;
		private float                 _height;
		private int                   _fontSize;

		public int                    Index;

		private bool                  _locked            = false;

		public bool Locked
		{
			set
			{
				// The locked layer follows the flag, and the selected layer is set again from
				// Selected. Locked and Selected both write the class display's visibility, so
				// whichever setter runs last decides it.
				_locked = value;
				_lockedContainer.Visible = _locked;
				_raceClassDisplay.Visible = !_locked;
				_selectedContainer.Visible = Selected;
			}
			get
			{
				return _locked;
			}
		}

		private bool                  _selected          = false;

		public bool Selected
		{
			set
			{
				// This setter leaves the locked layer alone. A locked tab that becomes selected
				// shows both the locked and the selected layers.
				_selected = value;
				_selectedContainer.Visible = _selected;
				_raceClassDisplay.Visible = !_selected;
			}
			get
			{
				return _selected;
			}
		}

		private CarClass              _data;
		public CarClass Data
		{
			get { return _data; }
		}

		/// <summary>
		/// fontSize sets the size of the class display and of both letter fields. The tab turns off
		/// its own mouse input; children that need none also turn theirs off in Init.
		/// </summary>
		public RaceEntryPointTab(float width, float height, int fontSize = 48)
		{
			_width    = width;
			_height   = height;
			_fontSize = fontSize;

            MouseEnabled      = false;
    
            Init();
		}

        public void SetContent(CarClass data)
        {
            _data = data;
            // A null class shows the localized label from the "menu.ALL_CAPS" key on the class
            // display and the selected letter instead of a class letter.
            if (_data != null)
            {
                _raceClassDisplay.SetClass(_data.ClassLetter);
                _classLetter.Text = _data.ClassLetter;
                _lockedClassLetter.Text = _classLetter.Text;
            }
            else
            {
                _raceClassDisplay.SetClass("menu.ALL_CAPS".LocString());
                _classLetter.Text = "menu.ALL_CAPS".LocString();
            }
        }
        
        public void SetContent(int index)
        {
            // The number is shown as given, but Index is stored one lower. For example,
            // SetContent(3) shows "3" and sets Index to 2.
            Index = index - 1;
            _raceClassDisplay.SetClass(index.ToString());
            _lockedClassLetter.Text = _classLetter.Text = index.ToString();
        }

		private void Init()
		{

			// The letter fields copy their width and height from these bounds, so the bounds must
			// be set before those fields are built.
			AnchorBounds = new Rectangle(0, 0, _width, _height);

            _raceClassDisplay = new RaceClassDisplay(_width, _height, _fontSize);
            _raceClassDisplay.MouseChildren = _raceClassDisplay.MouseEnabled = false;
            AddChild (_raceClassDisplay);
            
            // Starts hidden. Only the Locked setter makes it visible.
            _lockedContainer = new ContainerControl();
            AddChild(_lockedContainer);
            _lockedContainer.MouseChildren = _lockedContainer.MouseEnabled = false;
            _lockedContainer.Visible = false;

            _lockedBg = new BitmapBase();
            _lockedBg.Img = "Menus/assets/png/" + racing.bg_chapter_locked;
            _lockedBg.Width = _width;
            _lockedBg.Height = _height;
            _lockedContainer.AddChild(_lockedBg);
            _lockedBg.MouseChildren = _lockedBg.MouseEnabled = false;

            _lockedClassLetter = new TextBase();
            _lockedClassLetter.Name               = "_classLetter";
            _lockedClassLetter.FontSize           = _fontSize;
            _lockedClassLetter.Width              = AnchorBounds.Width;
            _lockedClassLetter.Height             = AnchorBounds.Height;
            _lockedClassLetter.FontName           = "Raleway_SemiBoldItalic";
            _lockedClassLetter.TextColor          = 0x6c7c90;
            _lockedClassLetter.AntiSpillType      = AntiSpillType.None;
            _lockedClassLetter.Align              = TextFormatAlign.CENTER;
            _lockedClassLetter.VAlign             = TextFormatVAlign.MIDDLE;
            _lockedClassLetter.MouseEnabled       = false;
			_lockedContainer.AddChild(_lockedClassLetter);
            
            _selectedContainer = new ContainerControl();
            AddChild(_selectedContainer);
            _selectedContainer.MouseChildren = _selectedContainer.MouseEnabled = false;
            _selectedContainer.Visible = false;

            _bg = new BitmapBase();
            _bg.Img = "Menus/assets/png/" + common.tab_selected_square;
            // The highlight is scaled well beyond the tab and shifted up and left. For a 100 by 50
            // tab it becomes 250 by about 166.7 and sits at about (-73.3, -58.8), which puts the
            // tab area close to the image's middle.
            _bg.Width = _width / .4f;
            _bg.Height = _height / .3f;
            _bg.X = -(_bg.Width * .293f);
            _bg.Y = -(_bg.Height * .353f);
            _selectedContainer.AddChild(_bg);
            _bg.MouseChildren = _bg.MouseEnabled = false;

            _classLetter = new TextBase();
            _classLetter.Name               = "_classLetter";
            _classLetter.FontSize           = _fontSize;
            _classLetter.Width              = AnchorBounds.Width;
            _classLetter.Height             = AnchorBounds.Height;
            _classLetter.FontName           = "Raleway_SemiBoldItalic";
            _classLetter.TextColor          = 0xffffff;
            _classLetter.AntiSpillType      = AntiSpillType.None;
            _classLetter.Align              = TextFormatAlign.CENTER;
            _classLetter.VAlign             = TextFormatVAlign.MIDDLE;
            _classLetter.MouseEnabled       = false;
            _selectedContainer.AddChild(_classLetter);

            // The hit zone is added last, so it sits above every other child. Its alpha is tiny
            // but not zero.
            _hitzone = new SkewedMask(_width, _height, 11.0f, false);
            _hitzone.Alpha = 0.00001f;
            _hitzone.Name = "TabHitZone";
            AddChild(_hitzone);

		}
    
	}
}
