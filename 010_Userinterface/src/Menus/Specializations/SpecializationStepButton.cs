/*
 * Draws one selectable step entry in a specializations menu: a dark 150-wide panel with a large
 * centered label and a horizontal separator along its bottom edge. The constructor builds all
 * child graphics through Init, so the Text, Selected and IsLast setters can touch the label and
 * separator right away. Selected and IsLast both drive the separator's visibility, and Selected
 * also sets the panel's opacity. SetContent only stores the progression entry for callers to read
 * back through Data.
 */
using Game.Components.PlayerProfile;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Animations;
using UserInterface.Controls;
using UserInterface.Menus.Specializations;
using Game.Progression;
using Ixtarex.Aspects;
using assets = UserInterface.Assets.specializations;

namespace UserInterface.Menus.Specializations
{
	[Ixtarex.Aspects.FastDataAccess]
	class SpecializationStepButton : Sprite
	{
		/* Fields and properties */

		#region Data

		[FastField]
		private PlayerProgressionComponent.ITodo _data;

		public PlayerProgressionComponent.ITodo Data
		{
			get { return _data; }
		}

		[FastField]
		private bool _isLast = false;

		public bool IsLast
		{
			get { return _isLast; }
			set
			{
				// Setting this to false leaves the separator as it is, so a separator hidden here
				// stays hidden until Selected is set again.
				_isLast = value;
				if (_isLast)
				{
					_separator.Visible = false;
				}
			}
		}

		[FastField]
		private int _index;

		public int Index
		{
			get { return _index; }
			set { _index = value; }
		}

		[FastField]
		private string _text;

		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				_label.Text = _text;
			}
		}

		[FastField]
		private bool _selected = false;

		public bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				// The last step keeps its separator hidden whatever its selection state.
				if (!_isLast)
				{
					_separator.Visible = !_selected;
				}
				if (_selected)
				{
					bounds.Alpha = 1;
				}
				else
				{
					bounds.Alpha = 0.5f;
				}
			}
		}

		#endregion

		#region View

		[FastField]
		private Sprite bounds;

		[FastField]
		private UserInterface.Controls.TextBase _label;

		[FastField]
		private UserInterface.Controls.BitmapBase _separator;
		#endregion

		#region Nitty Gritties

		[FastField]
		private float _height;

		#endregion

		/* Constructor */
		public SpecializationStepButton(float height)
		{
			_height = height;
			Init();
			// With mouse children disabled, the label, panel and separator do not take mouse
			// events of their own, so the button handles clicks as one object.
			MouseChildren = false;
		}

		/* Controls Init */
		private void Init()
		{
			bounds = new Sprite();
			bounds.Graphics.BeginFill(0x150707);
			bounds.Graphics.DrawRect(0,0, 150, _height);
			bounds.Graphics.EndFill();
			AddChild(bounds);

			_label = new UserInterface.Controls.TextBase();
			_label.FontName = "rajdhani_semibold";
			_label.TextColor = 0x000000;
			_label.Name = "_label";
			_label.Width = bounds.Width;
			_label.TextColor = 0xffffff;
			_label.Align = TextFormatAlign.CENTER;
			_label.Text = "X";
			_label.FontSize = 85;
			AddChild(_label);
			// The label is centered vertically, then raised 5 pixels, using the height of the
			// placeholder "X" at size 85. This runs only once, so later Text changes keep this
			// offset.
			_label.Y = bounds.Height * 0.5f - _label.TextHeight * 0.5f - 5;

			_separator = new UserInterface.Controls.BitmapBase();
			_separator.Img = assets.separator_horizontal;
			_separator.Width = 140;
			_separator.Height = 5;
			// Pins the 5-high separator to the bottom edge, so for a height of 100 it sits at Y
			// 95.
			_separator.Y = bounds.Height - _separator.Height;
			AddChild(_separator);
		}

		public void SetContent(PlayerProgressionComponent.ITodo journey)
		{
			_data = journey;
		}
	}
}
