/*
 * Builds a rounded white popup window out of a background rectangle, a content container and a top
 * bar holding a title, a styled description and a close button, all laid out from the width and
 * height given to the constructor. The text setters and Resize adjust that layout afterwards;
 * UpdateTopBarPositions recomputes the top bar height from the measured text, so it must run after
 * any text change. The IFastAccess members and GetWhitePopupFastToken map member names to integer
 * tokens and read or write the matching fields by token, passing unknown tokens or deeper levels
 * to the Control base.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Widgets.FlatGrey
{
	internal class WhitePopup : Control, IFastAccess
	{
		private Textfield _title;

		private TextBase _desc;

		private NineSliceSprite _shadow;

		private RectangleSprite _bg;

		private const float _defaultWidth = 1660f;

		private const float _defaultHeight = 920f;

		private const float _shadowDistance = 15f;

		private const float _margins = 10f;

		/// <summary>
		/// Shared lazily built name-to-token table, filled on the first GetWhitePopupFastToken
		/// call.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Set to 20% of the height in CreateWindow; Resize does not update it.
		/// </summary>
		private float _topBarHeight = 80f;

		public FancyButton closeButton { get; private set; }

		public ContainerControl content { get; private set; }

		public ContainerControl topBar { get; private set; }

		public Textfield title => _title;

		public TextBase desc => _desc;

		public float topBarHeight => _topBarHeight;

		public WhitePopup(string title)
		{
			CreateWindow(_defaultWidth, _defaultHeight, title);
		}

		public WhitePopup(float width, float height, string title)
		{
			CreateWindow(width, height, title);
		}

		/// <summary>
		/// Upper-cases the title with ToLocalUpper, resets its box to a quarter of the top bar
		/// height, then relays out the top bar.
		/// </summary>
		public void SetTitle(string title)
		{
			_title.Height = _topBarHeight / 4f;
			_title.Text = title.ToLocalUpper();
			UpdateTopBarPositions();
		}

		/// <summary>
		/// Stores the description text as given, unlike SetTitle, which upper-cases it; the
		/// attached style sheet defines an "event_color" style for it.
		/// </summary>
		public void SetDesc(string desc)
		{
			_desc.Height = _topBarHeight / 4f;
			_desc.Text = desc;
			UpdateTopBarPositions();
		}

		/// <summary>
		/// Resizes the window, background and both containers, keeping the top bar's current
		/// height, and pins the close button to the top-right corner: with width 1000 and a 50-wide
		/// button, X = 1000 - 50 - 10 = 940.
		/// </summary>
		public void Resize(float width, float height)
		{
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);
			_bg.Width = width;
			_bg.Height = height;
			topBar.AnchorBounds = new Rectangle(0f, 0f, width, topBar.AnchorBounds.Height);
			// The content area keeps its origin at 0,0 and only its height shrinks by the top bar
			// height.
			content.AnchorBounds = new Rectangle(0f, 0f, width, height - topBar.AnchorBounds.Height);
			closeButton.X = width - closeButton.AnchorBounds.Width - _margins;
			closeButton.Y = _margins;
		}

		/// <summary>
		/// Stacks the description right under the title's measured text and sizes the top bar to
		/// fit both: title Y 20, title text 40 high and description 24 high give a bar 84 high. The
		/// bar's width is left as it was.
		/// </summary>
		public void UpdateTopBarPositions()
		{
			_title.Text = _title.Text;
			_desc.Text = _desc.Text;
			_desc.Y = _title.Y + _title.TextHeight;
			topBar.AnchorBounds = new Rectangle(0f, 0f, topBar.AnchorBounds.Width, _title.Y + _title.TextHeight + _desc.TextHeight);
		}

		/// <summary>
		/// Shared by both constructors. With the default 920 height the top bar starts at 184 high
		/// and the title box at 46.
		/// </summary>
		private void CreateWindow(float width, float height, string title)
		{
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);
			_topBarHeight = height * 0.2f;
			_bg = new RectangleSprite(new Rectangle(0f, 0f, width, height), new Color32(0, 0, 0, 0), new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue), 0f, 32f, 32f);
			_bg.MouseEnabled = (_bg.MouseChildren = false);
			AddChild(_bg);
			content = new ContainerControl();
			content.AnchorBounds = new Rectangle(0f, 0f, width, height);
			content.MouseEnabled = false;
			AddChild(content);
			topBar = new ContainerControl();
			topBar.AnchorBounds = new Rectangle(0f, 0f, width, _topBarHeight);
			topBar.MouseEnabled = false;
			AddChild(topBar);
			_title = new Textfield();
			// X of 10 with a width of width - 20 leaves a 10-unit gap on each side.
			_title.X = 10f;
			_title.Y = 20f;
			_title.Width = width - 20f;
			_title.Height = _topBarHeight / 4f;
			_title.FontName = "SairaExtraCondensed-SemiBoldItalic";
			_title.VAlign = TextFormatVAlign.Middle;
			_title.Align = TextFormatAlign.Left;
			_title.TextColor = 1846886u;
			_title.FontSize = 40;
			_title.AntiSpillType = AntiSpillType.None;
			_title.Multiline = true;
			_title.Leading = -5;
			_title.Text = title;
			_title.MouseEnabled = false;
			topBar.AddChild(_title);
			StyleSheet style = new StyleSheet();
			TextFormat format = default(TextFormat);
			format.Color = 16754201u;
			format.FontSize = 40;
			format.Valign = TextFormatVAlign.Middle;
			style.SetStyle("event_color", format);
			_desc = new TextBase();
			_desc.FontName = "rajdhani_semibold";
			_desc.TextColor = 1846886u;
			_desc.StyleSheet = style;
			_desc.X = _title.X - 4f;
			// Initial overlap of 15 units under the title box; UpdateTopBarPositions later moves
			// the description to the title's measured text height.
			_desc.Y = _title.Y + _title.Height - 15f;
			_desc.Width = width - 10f;
			_desc.Height = _title.Height;
			_desc.Align = TextFormatAlign.Left;
			_desc.VAlign = TextFormatVAlign.Middle;
			_desc.AntiSpillType = AntiSpillType.None;
			_desc.FontSize = 24;
			_desc.Text = "";
			_desc.Multiline = true;
			_desc.MouseEnabled = false;
			topBar.AddChild(_desc);
			BitmapBase bitmapBase = new BitmapBase("Menus/assets/png/" + Assets.common.btn_close, async: false, 50f, 50f);
			// A second copy of the close image is tinted and passed as the button's last two
			// images, while the untinted copy is the first.
			BitmapBase bitmapBase2 = new BitmapBase("Menus/assets/png/" + Assets.common.btn_close, async: false, 50f, 50f);
			Colorize.Tint(bitmapBase2, 12525120u, 50);
			closeButton = new FancyButton(bitmapBase.Width, bitmapBase.Height, bitmapBase, bitmapBase2, bitmapBase2);
			closeButton.X = width - bitmapBase.Width - _margins;
			closeButton.Y = _margins;
			topBar.AddChild(closeButton);
		}

		/// <summary>
		/// Level 0 writes this class's fields; higher levels go to the base with the level reduced
		/// by one. Tokens 9 to 11 are the read-only properties, so writes to them are ignored; any
		/// other unknown token throws FastAccessException.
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
			case 9:
			case 10:
			case 11:
				break;
			case 1:
				_title = (Textfield)value;
				break;
			case 2:
				_desc = (TextBase)value;
				break;
			case 3:
				_shadow = (NineSliceSprite)value;
				break;
			case 4:
				_bg = (RectangleSprite)value;
				break;
			case 5:
				_topBarHeight = (float)value;
				break;
			case 6:
				closeButton = (FancyButton)value;
				break;
			case 7:
				content = (ContainerControl)value;
				break;
			case 8:
				topBar = (ContainerControl)value;
				break;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Mirrors SetFastValue; tokens 9 to 11 return the title, desc and topBarHeight properties,
		/// which return the same values as tokens 1, 2 and 5.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			object result;
			if (level != 0)
			{
				result = base.GetFastValueAtLevel(token, level - 1);
			}
			else
			{
				switch (token)
				{
				case 1:
					result = _title;
					break;
				case 2:
					result = _desc;
					break;
				case 3:
					result = _shadow;
					break;
				case 4:
					result = _bg;
					break;
				case 5:
					result = _topBarHeight;
					break;
				case 6:
					result = closeButton;
					break;
				case 7:
					result = content;
					break;
				case 8:
					result = topBar;
					break;
				case 9:
					result = title;
					break;
				case 10:
					result = desc;
					break;
				case 11:
					result = topBarHeight;
					break;
				default:
					throw new FastAccessException(token);
				}
			}
			return result;
		}

		/// <summary>
		/// Synchronized so the lazy creation of the shared map happens under a lock on the type.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetWhitePopupFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (WhitePopup.__FastAccessMap == null)
			{
				WhitePopup.__FastAccessMap = new Dictionary<FastTokenKey, int>(11)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "_title"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "_desc"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "_shadow"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "_bg"),
						4
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "_topBarHeight"),
						5
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "closeButton"),
						6
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "content"),
						7
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "topBar"),
						8
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "title"),
						9
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "desc"),
						10
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.WhitePopup", "topBarHeight"),
						11
					}
				};
			}
			int result;
			if (!WhitePopup.__FastAccessMap.TryGetValue(fastTokenKey, out result))
			{
				// Names not declared here are looked up one level further up, through the Control
				// base.
				result = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
				return result;
			}
			// The level is packed above bit 24, so name "_desc" at level 1 yields 2 | (1 << 24) =
			// 16777218.
			result |= level << 24;
			return result;
		}
	}
}
