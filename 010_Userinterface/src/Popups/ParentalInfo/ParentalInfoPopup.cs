/*
 * Shows a full-screen popup with a localized parental-information text inside a vertically
 * scrolling, masked area of a top-bar window, and hides itself when that window's close button is
 * clicked. ElementsSetup builds the view in order: a dimmed backdrop, a container sized below the
 * HUD top bar, the window, then the scroll pane, and only then the text, which goes into the
 * pane's content container. The text key depends on whether the legal component reports an in-app
 * purchase limit and on the platform. The fast-access region maps the five field names to integer
 * tokens, reads or writes those fields by token, and passes other levels on to PopupBase.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups.ParentalInfo
{
	class ParentalInfoPopup : PopupBase, IFastAccess
	{
		ScrollPane _scrollPane;
		TopBarWindow _window;
		ContainerControl _scrollPaneContent;
		Sprite _scrollPaneBouds;
		TextBase _desc;

		/// <summary>
		/// Horizontal inset on each side of the text: the text width subtracts it twice, so a
		/// content width of 1000 gives a text 880 wide starting at X 60.
		/// </summary>
		const float _hMargin = 60;
		/// <summary>
		/// Vertical margin: the pane sits at Y 60 and its bounds and mask are the content height
		/// minus 120, which leaves equal gaps above and below.
		/// </summary>
		const float _vMargin = 60;

		#region IFastAccess implementation

		/// <summary>
		/// Built lazily on the first token lookup and shared by all instances.
		/// </summary>
		static Dictionary<FastTokenKey, int> __FastAccessMap;
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level addresses a field of an ancestor class, so it is decremented and
			// handed to the base until it reaches 0 at the owning class.
			if( level!=0 ) { base.SetFastValueAtLevel(token, level-1, value); return; }
			switch(token)
			{
			case 1: _scrollPane=(ScrollPane)value; return;
			case 2: _window=(TopBarWindow)value; return;
			case 3: _scrollPaneContent=(ContainerControl)value; return;
			case 4: _scrollPaneBouds=(Sprite)value; return;
			case 5: _desc=(TextBase)value; return;
			default: throw new FastAccessException(token);
			}
		}
		object IFastAccess.GetFastValue(int token, int level)
		{
			if( level!=0 ) return base.GetFastValueAtLevel(token, level-1);
			switch(token)
			{
			case 1: return _scrollPane;
			case 2: return _window;
			case 3: return _scrollPaneContent;
			case 4: return _scrollPaneBouds;
			case 5: return _desc;
			default: throw new FastAccessException(token);
			}
		}
		/// <summary>
		/// On a static method, Synchronized locks on the type, so two threads cannot race while
		/// creating and reading the lazy map.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetParentalInfoPopupFastToken(FastTokenKey fastTokenKey, int level)
		{
			if( __FastAccessMap==null ) __FastAccessMap=new Dictionary<FastTokenKey, int>(5){
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.ParentalInfo.ParentalInfoPopup","_scrollPane")]=1,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.ParentalInfo.ParentalInfoPopup","_window")]=2,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.ParentalInfo.ParentalInfoPopup","_scrollPaneContent")]=3,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.ParentalInfo.ParentalInfoPopup","_scrollPaneBouds")]=4,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.ParentalInfo.ParentalInfoPopup","_desc")]=5,
			};
			int _token;
			// Names not found here are resolved by PopupBase with level+1. Found tokens carry the
			// level from bit 24 up, e.g. _window at level 1 gives 2 | 1<<24 = 16777218.
			if( !__FastAccessMap.TryGetValue(fastTokenKey, out _token) ) _token=PopupBase.GetPopupBaseFastToken(fastTokenKey,level+1);
			else _token|=level<<24;
			return _token;
		}

		#endregion

		public override void Show()
		{
			base.Show();
		}

		protected override void ElementsSetup()
		{
			base.ElementsSetup();
			Rectangle bounds = base.LocalViewport;

			Sprite bg = Draw.DrawRectangle(base.LocalViewport);
			// At 0.7 alpha the full-viewport rectangle dims whatever lies behind the popup.
			bg.Alpha = 0.7f;
			AddChild(bg);

			var mainContainer = new ContainerControl();
			// The height leaves out the HUD top bar, and the same amount is given as padding, so
			// the centered window stays clear of the bar.
			mainContainer.AnchorBounds = new Rectangle(0, 0, bounds.Width, bounds.Height - HUD.topBarHeight);
			mainContainer.AnchorReference = AnchorReference.Parent;
			mainContainer.HAnchor = HorizontalAnchor.CENTER;
			mainContainer.VAnchor = VerticalAnchor.CENTER;
			mainContainer.Padding = new Borders(HUD.topBarHeight, 0, 0, 0);
			AddChild(mainContainer);

			_window = new TopBarWindow(LocStringExtensions.LocString("menu.PARENTAL_INFO_LABEL", false), TopBarWindow.Style.LargeMenu, 0);
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.CENTER;
			_window.VAnchor = VerticalAnchor.CENTER;
			mainContainer.AddChild(_window);

			// Must run before _desc is built: _desc is added to _scrollPaneContent, which stays
			// null until this call.
			CreateScrollContent();

			_desc = new TextBase() {
				Name = "parentalinfo",
				Width = _window.content.AnchorBounds.Width - _hMargin*2,
				FontName = "rajdhani_semibold",
				TextColor = 0xB8F1FF,
				Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER,
				AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None,
				FontSize = 40,
				Multiline = true,
				X = _hMargin,
			};
			_scrollPaneContent.AddChild(_desc);
			_desc.Text = GetParentalInfoText();

		}

		private void CreateScrollContent()
		{
			_scrollPane = new ScrollPane();
			_scrollPane.Y = _vMargin;
			_window.content.AddChild(_scrollPane);

			// This rectangle is invisible because its alpha is 0; its size defines the scrollable
			// viewport the pane uses as Bounds.
			_scrollPaneBouds = new Sprite();
			_scrollPaneBouds.Graphics.BeginFill(0x000000);
			_scrollPaneBouds.Graphics.DrawRect(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height-_vMargin*2);
			_scrollPaneBouds.Graphics.EndFill();
			_scrollPaneBouds.Name = "bounds";
			_scrollPaneBouds.Alpha = 0;
			_scrollPane.AddChild(_scrollPaneBouds);
			_scrollPane.Bounds = _scrollPaneBouds;

			_scrollPaneContent = new ContainerControl();
			_scrollPaneContent.Name = "content";
			_scrollPane.AddChild(_scrollPaneContent);
			_scrollPane.Content = _scrollPaneContent as Sprite;
			// The pane scrolls only vertically, which fits a fixed-width, multiline text.
			_scrollPane.ScrollHorizontally = false;

			// The mask has the same size as the bounds, so content scrolled outside the viewport
			// is clipped.
			Sprite _scrollMask = new Sprite();
			_scrollMask.Graphics.BeginFill(0x000000);
			_scrollMask.Graphics.DrawRect(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height-_vMargin*2);
			_scrollMask.Graphics.EndFill();
			// The mask sits at the pane's origin, as the pane itself is already at _vMargin, so the
			// clip area matches the bounds rectangle.
			_scrollMask.Y = 0;
			_scrollMask.Name = "scrollPaneMask";
			_scrollPane.AddChild(_scrollMask);
			_scrollPane.Mask = _scrollMask;
		}
		protected override void AddBaseEventListeners()
		{
			base.AddBaseEventListeners();
			// The listener added here is removed in RemoveBaseEventListeners, so the handler count
			// stays balanced across show and hide cycles.
			_window.closeButton.onClick += CloseWindow;
		}

		protected override void RemoveBaseEventListeners()
		{
			base.RemoveBaseEventListeners();
			_window.closeButton.onClick -= CloseWindow;
		}

		private void CloseWindow()
		{
			Hide();
		}

		/// <summary>
		/// Picks one of eight localization keys. The IAP-limit set is used only when the legal
		/// component exists and reports the limit; a missing component falls back to the plain set.
		/// Platforms other than Win32, Android and iOS get the generic key. For example, Android
		/// without the limit returns the text for menu.PARENT_INFO_COMMON_ANDROID.
		/// </summary>
		string GetParentalInfoText()
		{
			string tempLocStr = "";

			Game.Components.Legal.LegalManagerComponent legal = Stage.World.GetGlobalComponent<Game.Components.Legal.LegalManagerComponent>();
			if(legal != null && legal.IsDisPlayIAPLimitation())
			{
				if(GameApplication.Instance.PlatformId == PlatformId.Win32)
				{
					tempLocStr = LocStringExtensions.LocString("menu.PARENT_INFO_COMMON_WITH_IAP_LIMIT_WINDOWS", false);
				}
				else if (GameApplication.Instance.PlatformId == PlatformId.Android)
				{
					tempLocStr = LocStringExtensions.LocString("menu.PARENT_INFO_COMMON_WITH_IAP_LIMIT_ANDROID", false);
				}
				else if (GameApplication.Instance.PlatformId == PlatformId.iOS)
				{
					tempLocStr = LocStringExtensions.LocString("menu.PARENT_INFO_COMMON_WITH_IAP_LIMIT_IOS", false);
				}
				else
				{
					tempLocStr = LocStringExtensions.LocString("menu.PARENT_INFO_COMMON_WITH_IAP_LIMIT", false);
				}
			}
			else
			{
				if(GameApplication.Instance.PlatformId == PlatformId.Win32)
				{
					tempLocStr = LocStringExtensions.LocString("menu.PARENT_INFO_COMMON_WINDOWS", false);
				}
				else if (GameApplication.Instance.PlatformId == PlatformId.iOS)
				{
					tempLocStr = LocStringExtensions.LocString("menu.PARENT_INFO_COMMON_IOS", false);
				}
				else if (GameApplication.Instance.PlatformId == PlatformId.Android)
				{
					tempLocStr = LocStringExtensions.LocString("menu.PARENT_INFO_COMMON_ANDROID", false);
				}
				else
				{
					tempLocStr = LocStringExtensions.LocString("menu.PARENT_INFO_COMMON", false);
				}
			}

			return tempLocStr;
		}
	}
}
