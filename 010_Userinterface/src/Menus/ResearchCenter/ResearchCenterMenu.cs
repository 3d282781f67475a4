/*
 * Builds and runs the research center menu: a framed window with a horizontally scrolling list of
 * ResearchView items and a hint line, drawn over the screen and closed by its close button or a
 * touch outside. Init builds the display tree once, then OnPush reads the MenuParams passed with
 * the push, takes the player progression from the building and rebuilds the list through Refresh.
 * Push and pop each send a Shown or Hidden state to the MenuInteractions bridge, if one is
 * attached. The fields are also read and written by integer token through the IFastAccess members,
 * which pass any other level on to MenuBase.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Progression;
using Game.Utils;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Color32 = Ixtarex.Engine.Color32;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Game.Tutorial;
using Game.Components.Gameplay;
using UserInterface.Bridges;
using Game.Components.PlayerProfile;

namespace UserInterface.Menus.ResearchCenter
{
	/// <summary>
	/// Argument object for pushing the research center menu; OnPush casts e.Param to this type.
	/// </summary>
	public class MenuParams
	{
		/// <summary>
		/// Must be set: OnPush reads its PlayerProgression without a null check.
		/// </summary>
		public BuildingComponent building;
		public string researchId = null;
		public int taskIndex = -1;
	}

	/// <summary>
	/// Its fields are written in Init and OnPush, so Init must have run before OnPush uses
	/// _researchListView.
	/// </summary>
	internal class ResearchCenterMenu : MenuBase, Ixtarex.Aspects.IFastAccess
	{
		#region FastAccess
		/// <summary>
		/// Built lazily by aom and shared by all instances; it maps a (type, member) key to a token
		/// from 1 to 5.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		private Game.Components.PlayerProfile.PlayerProgressionComponent _progression;
		private UserInterface.Widgets.FlatGrey.TopBarWindow _window;
		private Ixtarex.Engine.UI.Controls.ScrollingList _researchListView;
		private UserInterface.Controls.TextBase _hintText;

		/// <summary>
		/// Level 0 addresses this class's own members; a higher level is passed to the base class
		/// with one level less, so each class in the chain strips one level.
		/// </summary>
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}

			switch (token)
			{
				// _interactions is a computed property with no setter, so a write to token 5 is
				// ignored.
				case 5: break;
				case 1: _progression = (Game.Components.PlayerProfile.PlayerProgressionComponent)value; break;
				case 2: _window = (UserInterface.Widgets.FlatGrey.TopBarWindow)value; break;
				case 3: _researchListView = (Ixtarex.Engine.UI.Controls.ScrollingList)value; break;
				case 4: _hintText = (UserInterface.Controls.TextBase)value; break;
				default: throw new global::Ixtarex.Aspects.FastAccessException(token);
			}
		}

		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}

			switch (token)
			{
				case 1: return _progression;
				case 2: return _window;
				case 3: return _researchListView;
				case 4: return _hintText;
				case 5: return _interactions;
				default: throw new global::Ixtarex.Aspects.FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so the map is built only once even
		/// with concurrent callers. A known key returns its token with the level in bits 24 and up:
		/// _window (2) at level 1 gives 2 | 16777216 = 16777218. An unknown key goes to MenuBase
		/// with level + 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int aom(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>()
				{
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ResearchCenter.ResearchCenterMenu", "_progression")] = 1,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ResearchCenter.ResearchCenterMenu", "_window")] = 2,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ResearchCenter.ResearchCenterMenu", "_researchListView")] = 3,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ResearchCenter.ResearchCenterMenu", "_hintText")] = 4,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ResearchCenter.ResearchCenterMenu", "_interactions")] = 5,
				};
			}

			if (!__FastAccessMap.TryGetValue(fastTokenKey, out int value))
			{
				return MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}

			else
			{
				return value | (level << 24);
			}
		}
		#endregion

		/// <summary>
		/// Looked up on every access; it is null while the menu has no Root or no bridge is
		/// registered, and each caller uses ?. for that case.
		/// </summary>
		MenuInteractions _interactions
		{
			get
			{
				return this.Root?.GetBridge<MenuInteractions>();
			}
		}

		const float _hMargins = 52; // (116 - 12) / 2, 12 is scrollbar plus an extra something
		const float _vMargins = 60; // (140 - 20) / 2, 20 is height of top bar plus an extra something

		const float _itemsSpacing = -141; // To make items overlap

		/// <summary>
		/// Keeps the menus below drawn while this one is on top.
		/// </summary>
		public ResearchCenterMenu() : base()
		{
			IsKeepingBelowVisible = true;
			RemovedFromStage += OnRemoved;
		}

		protected override void Init()
		{
			base.Init();

			Rectangle viewport = base.LocalViewport;

			// Covers the whole viewport and is added before contents, so the window sits above it;
			// its alpha is near zero, so it is all but invisible, and its TouchEnd handler closes
			// the menu.
			Ixtarex.Engine.UI.Flash.Display.Sprite blocker = new Ixtarex.Engine.UI.Flash.Display.Sprite();
			this.AddChild(blocker);
			Draw.DrawRectangle(viewport, 0x00000000, blocker);
			blocker.Alpha = 0.00001f;

			// Starts topBarHeight below the viewport top and is that much shorter, so it fills the
			// area under the HUD top bar.
			var contents = new Ixtarex.Engine.UI.Controls.ContainerControl();
			contents.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
			contents.X = viewport.X;
			contents.Y = viewport.Y + HUD.HUD.topBarHeight;
			contents.MouseEnabled = false;
			this.AddChild(contents);

			// Anchoring to parent menu
			var menuSize = MenuUtils.GetMenuSize(viewport, 0f, 0.0f);
			// Sized by MenuUtils from the viewport and centred in contents through its anchors.
			_window = new TopBarWindow(menuSize.X , menuSize.Y, "menu.RESEARCH_CENTER".LocString(), TopBarWindow.Style.LargeMenu, 0f, false, false, "");
			_window.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
			_window.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
			_window.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Center;

			contents.AddChild(_window);

			/////
			/// List of research items
			/////
			ResearchView.height = _window.content.AnchorBounds.Height - 60 * 2; // Content height - vertical margins, so that items would overlap vertically parent view
			// The negative spacing makes each item begin before the previous one ends, so
			// neighbours overlap by 141 units.
			Ixtarex.Engine.UI.Layout.HorizontalLayout layout = new Ixtarex.Engine.UI.Layout.HorizontalLayout();
			layout.HSpacing = _itemsSpacing;
			layout.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Stretch;
			layout.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Stretch;

			// Inner view - items are positioted in it
			Rectangle innerViewport = new Rectangle(
				0,
				0,
				_window.content.AnchorBounds.Width - _hMargins * 2,
				_window.content.AnchorBounds.Height - (_vMargins * 2) );

			// Outer view - Used to imitate outer margins
			Rectangle outerViewport = new Rectangle(
				-_hMargins,
				-_vMargins,
				_window.content.AnchorBounds.Width,
				_window.content.AnchorBounds.Height);

			Ixtarex.Engine.UI.Sprites.RectangleSprite mask = new Ixtarex.Engine.UI.Sprites.RectangleSprite(
				new Rectangle(0,0,_window.content.AnchorBounds.Width,_window.content.AnchorBounds.Height),
				Color32.Black, Color32.Black, 1, -1, -1);
			mask.MouseEnabled = mask.MouseChildren = false;

			// Each list item is created as a ResearchView; the inner bounds are content size minus
			// both margins (content width 1000 gives 896), and the outer bounds start at -52, -60
			// so that scrolling covers the margins.
			_researchListView = new Ixtarex.Engine.UI.Controls.ScrollingList(typeof(ResearchView))
			{
				Layout = layout,
				InnerBounds = innerViewport,
				OuterBounds = outerViewport,
				Mask = mask
			};

			_researchListView.X = _hMargins;
			_researchListView.Y = 55; // Top bar height on menu with bottom tabs, or action bar height without
			_researchListView.AddChild(mask);
			_researchListView.ItemData += OnResearchData;
			_window.content.AddChild(_researchListView);

			_hintText = new UserInterface.Controls.TextBase();
			_hintText.Name = "_hintText";
			_hintText.FontSize = 40;
			_hintText.Width = _window.content.AnchorBounds.Width;
			_hintText.FontName = "rajdhani_semibold";
			_hintText.TextColor = 0xd9e8f2;
			_hintText.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
			_hintText.VAlign =  Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
			_hintText.MouseEnabled = false;
			_hintText.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;

			_hintText.X = 35;
			_hintText.Y = 25;
			_window.content.AddChild(_hintText);
			_hintText.Text = "menu.RESEARCH_CENTER_HINT".LocString();
			/////
			/// Event listeners
			/////

			_window.closeButton.onClick += CloseWindow;
			// A touch ending anywhere on the blocker, that is outside the window, closes the menu
			// just like the close button.
			blocker.TouchEnd += delegate(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
			{
				this.CloseWindow();
			};
		}

		/// <summary>
		/// e.Param must be a MenuParams with a building; otherwise arg or arg.building is null and
		/// the next line throws.
		/// </summary>
		protected override void OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
		{
			base.OnPush(sender, e);

			MenuParams arg = e.Param as MenuParams;

			_progression = arg.building.PlayerProgression;

			// The list is only rebuilt when the building has progression data; otherwise it keeps
			// its current items.
			if (_progression != null)
			{
				Refresh();
			}

			int researchObject = -1;

			if (arg.researchId != string.Empty)
			{
			}

			if (researchObject != -1)
			{
				ScrollIndexIntoView(researchObject);
				OpenSelected(researchObject);
			}

			this._interactions?.StateChanged(MenusTypes.ResearchCenter, MenuInteractions.MenuStates.Shown);
		}

		/// <summary>
		/// Scrollview will calculate the left and right edges of this index
		/// </summary>
		private float RightPosition(int index)
		{
			// Sums index + 1 strides of completedWidth + _itemsSpacing, so it equals
			// LeftPosition(index + 1); with a width of 300, index 2 gives 3 × 159 = 477.
			float right = 0;
			for (int i = 0; i < index + 1; i++)
			{
				right += ResearchView.completedWidth;
				right += _itemsSpacing;
			}
			return right;
		}

		/// <summary>
		/// With a width of 300, index 2 gives 2 × 159 = 318, the x where that item starts.
		/// </summary>
		private float LeftPosition(int index)
		{
			float left = 0;
			for(int i = 0; i < index; i ++)
			{
				left += ResearchView.completedWidth;
				left += _itemsSpacing;
			}
			return left;
		}

		/// <summary>
		/// Moves the list by the least amount that brings the item's span inside InnerBounds; the
		/// right edge is checked first, and the left edge only when the right one fits.
		/// </summary>
		private void ScrollIndexIntoView(int index)
		{
			// When equal, the item is considered out of view
			float rDiff = RightPosition(index) - _researchListView.InnerBounds.Right;
			// Example: right edge 477 against an inner right of 400 gives 77, so Position drops by
			// 77.
			if (rDiff > 0)
			{
				_researchListView.Position -= rDiff;
			}
			else
			{
				// Only reached when the right edge fits; an item starting left of the inner bounds
				// shifts Position up by the gap.
				float lDiff = _researchListView.InnerBounds.Left - LeftPosition(index);
				if (lDiff > 0)
				{
					_researchListView.Position += lDiff;
				}
			}
		}

		/// <summary>
		/// If no ResearchView comes back for that data index, nothing is opened.
		/// </summary>
		private void OpenSelected(int index)
		{
			ResearchView view = _researchListView.GetItemByDataIndex(index) as ResearchView;
			if (view != null)
			{
				view.OpenTaskList();
			}
		}

		protected override void OnPop(object sender, EventArgs e)
		{
			base.OnPop(sender, e);

			this._interactions?.StateChanged(MenusTypes.ResearchCenter, MenuInteractions.MenuStates.Hidden);
		}

		private void OnRemoved(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Position is saved before ItemCount is reset and written back after, so the rebuilt list
		/// keeps its scroll offset.
		/// </summary>
		private void Refresh()
		{
			float scroll = _researchListView.Position;
			this._researchListView.ItemCount = 0;
			_researchListView.Position = scroll;
		}

		private void StartResearch(string researchId)
		{
		}

		private void SpeedUpResearch(string researchId)
		{
		}

		private void ClaimReward(string researchId)
		{
		}

		/// <summary>
		/// Hint takes precedence over AltHint; when a task has neither, the menu stays open and
		/// nothing happens.
		/// </summary>
		private void Find(ITask task)
		{
			// if there's a menu hint
			if (task.Hint != null)
			{
				// save the stage because the next call will pop out this menu
				var stage = this.Stage; 
				// focus on menu
				this.CloseWindow();
				// redirect to menu
				Redirector.Redirect(task.Hint.Data.MenuID, task.Hint, stage); 
				
				return;
			}
			else if (task.AltHint != null)
			{
				// so we point the player to the shop, either through the research center or direcly
				// because we need to close the research center we must first store the menu stack
				var menuStack = this.Root.MenuStack;
				// focus on menu
				this.CloseWindow();
				// go to the shop
				menuStack.Push(typeof(UserInterface.Menus.Shop.ShopMenu), new Menus.Shop.ShopMenuArg { 
					tabID = task.AltHint.MenuTypeID, // we need to specify which tab we want to start with
					buildingID = task.AltHint.Id, // we need to specify which item we want to be focused
				});
			}
		}

		/// <summary>
		/// Used by the close button, the blocker and Find; it pops the top of the stack, which is
		/// taken to be this menu.
		/// </summary>
		private void CloseWindow()
		{
			MenuStack.Pop();
		}

		private void OnResearchData(object sender, Ixtarex.Engine.UI.Controls.ListViewItemEventArgs e)
		{
			var item = e.DisplayItem as ResearchView;
		}
	}
}
