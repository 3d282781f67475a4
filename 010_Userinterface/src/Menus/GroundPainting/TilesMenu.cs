/*
 * Shows a picker for the ground tiles of one layer. SetContent fills a centred horizontal row with
 * one PaintButton per Ground, adds a delete button for any layer other than 0, selects the first
 * tile and reports it. One tap handler on the row container keeps a single button selected and
 * turns the choice into onTileSelected or onDeleteMode calls. The ok, cancel, back and help
 * buttons forward straight to their own public delegates, and AlignAssets places everything as
 * fractions of the menu and box sizes. The IFastAccess members read and write fields by integer
 * token and pass other levels to the base Control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Data.Misc;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Controls;
using UserInterface.Menus.Buildings;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.GroundPainting
{
	/// <summary>
	/// Callers must call SetContent before the menu is usable: _tiles starts empty, and the layout
	/// and positions are only computed there.
	/// </summary>
	internal class TilesMenu : Control, IFastAccess
	{
		public TilesMenu(float width, float height)
		{
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);
			// The box holds the instruction text and the tile row, and its Bg size drives every
			// position set in AlignAssets.
			this._buttonBox = DisplayObject.Create<EditButtonBox>();
			this._buttonBox.CostBox.Visible = false;
            this._buttonBox.BuildingName.Visible = false;
            this._buttonBox.Instruction.Text = "SELECT A GROUND STYLE TO PAINT";
			base.AddChild(this._buttonBox);
			this._container = new ContainerControl();
			this._container.AnchorBounds = new Rectangle(0f, 0f, width, height);
			this._buttonBox.AddChild(this._container);
			// One handler on the container serves every paint button and the delete button. It
			// finds the tapped button from the event target.
			this._container.TouchTap += this.OnTapButton;
            // _okButton must exist before the help button is made, because CreateButtonState sizes
            // each help state from _okButton.Bg.
            this._okButton = DisplayObject.Create<EditSquareButtonDark>();
			this._okButton.Bg.ImagePath = "Menus/assets/png/" + Assets.edit_mode.btn_green;
			this._okButton.TouchTap += delegate(object sender, TouchEventArgs touchEvent)
			{
				// The delegate is copied to a local so that the null check and the call use the
				// same value.
				TilesMenu.OnOkButton onOkButton = this.onOkButton;
				if (onOkButton != null)
				{
					onOkButton();
				}
			};
			base.AddChild(this._okButton);
            this._cancelButton = DisplayObject.Create<EditSquareButtonPale>();
			this._cancelButton.TouchTap += delegate(object sender, TouchEventArgs touchEvent)
			{
				TilesMenu.OnCancelButton onCancelButton = this.onCancelButton;
				if (onCancelButton != null)
				{
					onCancelButton();
				}
			};
			base.AddChild(this._cancelButton);
			this._backButton = DisplayObject.Create<EditSquareButtonDark>();
			this._backButton.IcoPath = "Menus/assets/png/" + Assets.edit_mode.icon_back;
			this._backButton.Bg.ImagePath = "Menus/assets/png/" + Assets.edit_mode.btn_white;
			this._backButton.TouchTap += delegate(object sender, TouchEventArgs touchEvent)
			{
				TilesMenu.OnBackButton onBackButton = this.onBackButton;
				if (onBackButton != null)
				{
					onBackButton();
				}
			};
			base.AddChild(this._backButton);
			this._helpButton = this.CreateButton(Assets.edit_mode.btn_help_editmode);
			this._helpButton.onClick += delegate()
			{
				TilesMenu.OnHelpButton onHelpButton = this.onHelpButton;
				if (onHelpButton != null)
				{
					onHelpButton();
				}
			};
			base.AddChild(this._helpButton);
			this._layout = new HorizontalLayout();
			// The negative spacing makes neighbouring paint buttons overlap by 60 units.
			this._layout.HSpacing = -60f;
			this._layout.VAnchor = VerticalAnchor.CENTER;
			this._layout.HAnchor = HorizontalAnchor.CENTER;
			this._layout.Container = this._container;
		}

		/// <summary>
		/// The key is the layer id and the value is the list of tiles, in button order. The list
		/// must hold at least one tile, because _buttons[0] below throws on an empty list.
		/// </summary>
		public void SetContent(KeyValuePair<int, List<Ground>> layer)
		{
			// Clears the previous layer's paint buttons and delete button, so repeated calls never
			// stack rows.
			this._container.RemoveAllChildren();
			this._buttons.Clear();
			this._layerId = layer.Key;
			// The list is kept by reference. Index i in _tiles must keep matching index i in
			// _buttons, because taps are turned into tile lookups by button index.
			this._tiles = layer.Value;
			// Only layers 0 and 1 change the instruction text. Any other key keeps whatever text
			// was shown before.
			if (layer.Key == 0)
			{
				this._buttonBox.Instruction.Text = "menu.SELECT_A_GROUND_STYLE".LocString(false);
			}
			else if (layer.Key == 1)
			{
				this._buttonBox.Instruction.Text = "menu.SELECT_A_ROAD_STYLE".LocString(false);
			}
			foreach (Ground ground in layer.Value)
			{
				PaintButton paintButton = DisplayObject.Create<PaintButton>();
				// With MouseChildren off, a tap on the icon reports the PaintButton itself as the
				// target, which OnTapButton relies on.
				paintButton.MouseChildren = false;
				this._container.AddChild(paintButton);
				paintButton.IcoPath = ground.IconPath;
				this._buttons.Add(paintButton);
				paintButton.Selected = false;
			}
			
			// The delete button is appended after the tiles and is kept out of _buttons, so tile
			// indices stay aligned with _tiles.
			if (layer.Key != 0)
			{
				this._deleteButton = DisplayObject.Create<PaintButton>();
				this._deleteButton.MouseChildren = false;
				this._deleteButton.IcoPath = "Menus/assets/png/" + Assets.edit_mode.img_delete_road;
				this._deleteButton.Selected = false;
				this._container.AddChild(this._deleteButton);
			}
			else if (this._deleteButton != null)
			{
				// Layer 0 gets no delete button. Clearing the field makes UnSelectAll and
				// OnTapButton stop referring to the button removed above.
				this._deleteButton = null;
			}
			this._layout.UpdateLayout();
			this._buttons[0].Selected = true;
			// Reports the first tile straight away, so the listener starts with the same selection
			// the row shows.
			this.OnToggleChanged(0);
			this.AlignAssets();
		}

		/// <summary>
		/// Lays out the row, then derives every position from the menu width and the box's Bg size,
		/// so it must run after the layout update.
		/// </summary>
		private void AlignAssets()
		{
			this._layout.UpdateLayout();
			this._buttonBox.Instruction.Width = base.AnchorBounds.Width * 0.57f;
			this._buttonBox.Bg.Width = base.AnchorBounds.Width * 0.57f;
			// Centres the box horizontally. For example, a menu width of 1000 gives a Bg width of
			// 570 and X = 500 - 285 = 215.
			this._buttonBox.X = base.AnchorBounds.Width * 0.5f - this._buttonBox.Bg.Width * 0.5f;
			this._container.X = this._buttonBox.Bg.Width * 0.5f - this._container.AnchorBounds.Width * 0.5f;
			// Centres the row in the part of the box below its top 31%, then shifts it by 28.5% of
			// the height. For a Bg height of 200 and a row height of 100: (200 - 62 - 100) * 0.5 +
			// 57 = 76.
			this._container.Y = (this._buttonBox.Bg.Height - this._buttonBox.Bg.Height * 0.31f - this._container.AnchorBounds.Height) * 0.5f + this._buttonBox.Bg.Height * 0.285f;
			this._backButton.X = 35f;
			// Pins the back button to the bottom-left corner, 12 units above the bottom edge.
			this._backButton.Y = base.AnchorBounds.Height - this._backButton.Height - 12f;
			this._okButton.X = this._buttonBox.X + this._buttonBox.Bg.Width * 0.78f;
			this._cancelButton.X = this._buttonBox.X + this._buttonBox.Bg.Width * 0.035f;
			// Cancel at 3.5% and ok at 78% across the box share one Y, at 37% of the box height.
			this._cancelButton.Y = this._okButton.Y = this._buttonBox.Y + this._buttonBox.Bg.Height * 0.37f;
			this._helpButton.X = this._buttonBox.X + this._buttonBox.Bg.Width * 0.94f;
			this._helpButton.Y = this._buttonBox.Y + this._buttonBox.Bg.Height * 0.28f;
		}

		/// <summary>
		/// Builds a three-state button from one image. Pressed and disabled are separate copies
		/// tinted with colour 0 at strengths 30 and 50, so the up state keeps its original look.
		/// </summary>
		private FancyButton CreateButton(string img)
		{
			DisplayObject up = this.CreateButtonState(img);
			DisplayObject pressed = this.CreateButtonState(img);
			Colorize.Tint(pressed, 0U, 30);
			DisplayObject disabled = this.CreateButtonState(img);
			Colorize.Tint(disabled, 0U, 50);
			// The button takes its size from the up state, which is as large as the ok button's
			// background.
			return new FancyButton(up.Width, up.Height, up, pressed, disabled, 0f, null);
		}

		/// <summary>
		/// Each call returns a new container, so tinting one state never changes another.
		/// </summary>
		private DisplayObject CreateButtonState(string img)
		{
			ContainerControl parent = new ContainerControl();
			parent.AnchorBounds = new Rectangle(0f, 0f, this._okButton.Bg.Width, this._okButton.Bg.Height);
			BitmapBase bitmapBase = new BitmapBase(img, false, 50f, 50f);
			bitmapBase.Bitmap.ImageBounds = new Rectangle(0f, 0f, parent.AnchorBounds.Width, parent.AnchorBounds.Height);
			bitmapBase.Bitmap.ScaleMode = ScaleMode.NoScale;
			parent.AddChild(bitmapBase);
			return parent;
		}

		/// <summary>
		/// Any index below the tile count selects that tile. Every other value, including the Count
		/// + 1 sent for the delete button, reports delete mode for the current layer instead.
		/// </summary>
		private void OnToggleChanged(int value)
		{
			if (value < this._tiles.Count)
			{
				TilesMenu.OnTileSelected onTileSelected = this.onTileSelected;
				if (onTileSelected == null)
				{
					return;
				}
				onTileSelected(this._tiles[value]);
				return;
			}
			else
			{
				TilesMenu.OnDeleteMode onDeleteMode = this.onDeleteMode;
				if (onDeleteMode == null)
				{
					return;
				}
				onDeleteMode(this._layerId);
				return;
			}
		}

		/// <summary>
		/// Selection is exclusive: everything is unselected before the tapped button is marked
		/// selected.
		/// </summary>
		private void OnTapButton(object sender, TouchEventArgs touchEvent)
		{
			PaintButton paintButton = touchEvent.Target as PaintButton;
			if (paintButton != null && touchEvent.Target != this._deleteButton)
			{
				this.UnSelectAll();
				paintButton.Selected = true;
				// The button's position in _buttons is also its tile's index in _tiles.
				int value = this._buttons.IndexOf(paintButton);
				this.OnToggleChanged(value);
				return;
			}
			// Taps that hit no PaintButton, such as the container background, change nothing.
			if (paintButton == null)
			{
				return;
			}
			// Past the checks above, the target can only be the delete button.
			this.UnSelectAll();
			this._deleteButton.Selected = true;
			this.OnToggleChanged(this._tiles.Count + 1);
		}

		private void UnSelectAll()
		{
			// Also clears the delete button, which is not kept in _buttons.
			for (int i = 0; i < this._buttons.Count<PaintButton>(); i++)
			{
				PaintButton paintButton = this._buttons.ElementAt(i);
				paintButton.Selected = false;
			}
			if (this._deleteButton != null)
			{
				this._deleteButton.Selected = false;
			}
		}

		/// <summary>
		/// Level 0 addresses this class's fields. Higher levels go one step toward the base class
		/// with the level reduced by one. Tokens 1–17 match the map built in GetFastAccessToken,
		/// and any other token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				this.onBackButton = (TilesMenu.OnBackButton)value;
				return;
			case 2:
				this.onOkButton = (TilesMenu.OnOkButton)value;
				return;
			case 3:
				this.onCancelButton = (TilesMenu.OnCancelButton)value;
				return;
			case 4:
				this.onDeleteMode = (TilesMenu.OnDeleteMode)value;
				return;
			case 5:
				this.onTileSelected = (TilesMenu.OnTileSelected)value;
				return;
			case 6:
				this.onHelpButton = (TilesMenu.OnHelpButton)value;
				return;
			case 7:
				this._container = (ContainerControl)value;
				return;
			case 8:
				this._layout = (HorizontalLayout)value;
				return;
			case 9:
				this._buttonBox = (EditButtonBox)value;
				return;
			case 10:
				this._cancelButton = (EditSquareButtonPale)value;
				return;
			case 11:
				this._okButton = (EditSquareButtonDark)value;
				return;
			case 12:
				this._backButton = (EditSquareButtonDark)value;
				return;
			case 13:
				this._deleteButton = (PaintButton)value;
				return;
			case 14:
				this._helpButton = (FancyButton)value;
				return;
			case 15:
				this._layerId = (int)value;
				return;
			case 16:
				this._tiles = (List<Ground>)value;
				return;
			case 17:
				this._buttons = (List<PaintButton>)value;
				return;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Mirrors SetFastValue: the same tokens and levels, returning the current field value.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return this.onBackButton;
			case 2:
				return this.onOkButton;
			case 3:
				return this.onCancelButton;
			case 4:
				return this.onDeleteMode;
			case 5:
				return this.onTileSelected;
			case 6:
				return this.onHelpButton;
			case 7:
				return this._container;
			case 8:
				return this._layout;
			case 9:
				return this._buttonBox;
			case 10:
				return this._cancelButton;
			case 11:
				return this._okButton;
			case 12:
				return this._backButton;
			case 13:
				return this._deleteButton;
			case 14:
				return this._helpButton;
			case 15:
				return this._layerId;
			case 16:
				return this._tiles;
			case 17:
				return this._buttons;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized, so two threads can't build the map at the same time on first use.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (TilesMenu.__FastAccessMap == null)
			{
				TilesMenu.__FastAccessMap = new Dictionary<FastTokenKey, int>(17)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "onBackButton"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "onOkButton"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "onCancelButton"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "onDeleteMode"),
						4
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "onTileSelected"),
						5
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "onHelpButton"),
						6
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_container"),
						7
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_layout"),
						8
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_buttonBox"),
						9
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_cancelButton"),
						10
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_okButton"),
						11
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_backButton"),
						12
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_deleteButton"),
						13
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_helpButton"),
						14
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_layerId"),
						15
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_tiles"),
						16
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.TilesMenu", "_buttons"),
						17
					}
				};
			}
			int result;
			// A name not found here is looked up one level further toward the base class.
			if (!TilesMenu.__FastAccessMap.TryGetValue(fastTokenKey, out result))
			{
				result = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				// The level is packed above bit 24, with the field token in the low bits. For
				// example, token 5 at level 2 gives 5 | (2 << 24) = 33554437.
				result |= level << 24;
			}
			return result;
		}

		public TilesMenu.OnOkButton onOkButton;

		public TilesMenu.OnCancelButton onCancelButton;

		public TilesMenu.OnBackButton onBackButton;

		public TilesMenu.OnDeleteMode onDeleteMode;

		public TilesMenu.OnTileSelected onTileSelected;

		public TilesMenu.OnHelpButton onHelpButton;

		private ContainerControl _container;

		private HorizontalLayout _layout;

		private EditButtonBox _buttonBox;

		private EditSquareButtonPale _cancelButton;

		private EditSquareButtonDark _okButton;

		private EditSquareButtonDark _backButton;

		/// <summary>
		/// This is null whenever the current layer is 0.
		/// </summary>
		private PaintButton _deleteButton;

		private FancyButton _helpButton;

		private List<Ground> _tiles = new List<Ground>();

		/// <summary>
		/// Key of the last layer passed to SetContent, passed to onDeleteMode when the delete
		/// button is chosen.
		/// </summary>
		private int _layerId;

		private List<PaintButton> _buttons = new List<PaintButton>();
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public delegate void OnOkButton();

		public delegate void OnCancelButton();

		public delegate void OnBackButton();

		/// <summary>
		/// Receives the id of the layer whose tiles are shown.
		/// </summary>
		public delegate void OnDeleteMode(int layer);

		public delegate void OnTileSelected(global::Game.Data.Misc.Ground tile);

		public delegate void OnHelpButton();
	}
}
