using System.Collections.Generic;
using System.Linq;
using Game.Components.PlayerProfile;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Display;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using FlatGray = UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.Specializations
{
	[FastAccess]
	class SpecializationsMenu : MenuBase
	{
		List<SpecializationSummary> _specializations = new List<SpecializationSummary>();
		/// <summary>
		/// Data index of the expanded card, or -1 when none is expanded; _selectedItem and the
		/// AnimatedWidth setter both resolve the card from this value.
		/// </summary>
		int _selected = -1;
		List<Ixtarex.Engine.UI.Animation.Tween> _tweens = new List<Ixtarex.Engine.UI.Animation.Tween>();
		/// <summary>
		/// Current width of the selected card, seeded in Init with the collapsed width of 400.
		/// </summary>
		float _animatedWidth;
		/// <summary>
		/// Index picked in OnPush from the menu arguments, kept until OnMoveEnd selects it.
		/// </summary>
		int _preselectedSpec = -1;
		/// <summary>
		/// Index of the last completed entry that opened a reward popup, so OnTodosChanged does not
		/// reopen a popup for that same entry on later changes.
		/// </summary>
		int _indexOfJustCollected = -1;
		
		PlayerProgressionComponent _progression;
		InventoryBridge _inventory;
		FlatGray.TopBarWindow _window;
		ScrollView _specializationsView;
		SpecializationDetails _details;
		ScrollingList _listView;
		List<PlayerProgressionComponent.ITodo> _specializationsData;
		Ixtarex.Engine.UI.Animation.Tween _selectedItemTweenExpand;
		Ixtarex.Engine.UI.Animation.Tween _selectedItemTweenRetract;
		const float _margins = 100f;
		const float _itemsSpacing = 10f;
		const float _itemAspectRatio = 0.6f;

		/// <summary>
		/// Tween target: each step resizes the selected card and asks the list to lay out again,
		/// which moves the neighbouring cards with it.
		/// </summary>
		public float AnimatedWidth
		{
			get { return this._animatedWidth; }
			set 
			{
				// With no selected card the value is dropped, so the getter keeps returning the
				// previous width.
				if (this._selectedItem != null)
				{
					this._animatedWidth = value;
					this._selectedItem.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, this._animatedWidth, this._selectedItem.AnchorBounds.Height);
					this._listView.UpdateItemSize(this._selectedItem);
				}
			}
		}

		/// <summary>
		/// Null when the menu has no Root, so every use goes through ?. calls.
		/// </summary>
		MenuInteractions _interactions { get { return this.Root?.GetBridge<MenuInteractions>(); } }

		public SpecializationsMenu()
			: base()
		{
			IsKeepingBelowVisible = true;
		}

		protected override void Init()
		{
			base.Init();
			var viewport = this.LocalViewport;
			// Full-viewport sprite, invisible at near-zero alpha, that closes the menu when tapped
			// outside the window (wired at the end of Init).
			var closeBtn = new Ixtarex.Engine.UI.Flash.Display.Sprite();
			this.AddChild(closeBtn);
			Utilities.Draw.DrawRectangle(viewport, 0x000000, closeBtn);
			closeBtn.Alpha = 0.00001f;
			var contentView = new ContainerControl();
			// The content area starts below the HUD top bar and is shortened by the bar's height.
			contentView.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, viewport.Width, viewport.Height - UserInterface.Menus.HUD.HUD.topBarHeight);
			contentView.X = viewport.X;
			contentView.Y = viewport.Y + UserInterface.Menus.HUD.HUD.topBarHeight;
			contentView.MouseEnabled = false;
			this.AddChild(contentView);

			var size = MenuUtils.GetMenuSize(viewport, 0f, 0f);
			_window = new FlatGray.TopBarWindow(size.X, size.Y, "menu.RESEARCH_CENTER".LocString(), FlatGray.TopBarWindow.Style.LargeMenu, 0f);
			_window.AnchorReference = AnchorReference.SafeArea;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Center;
			_window.closeButton.onClick += CloseWindow;
			contentView.AddChild(_window);

			BitmapBase panelBg = new BitmapBase(Assets.common.panel_bg);
			panelBg.Width = _window.content.AnchorBounds.Width;
			panelBg.Height = _window.content.AnchorBounds.Height;
			Colorize.Tint(panelBg, 0x04151e, 100);
			_window.content.AddChild(panelBg);
			
			// Width handed to the details panel; a selected card grows by the details panel's
			// width.
			float width = 1045f;
			_specializationsView = new ScrollView(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - 40f);
			_specializationsView.scrollVertically = false;
			_window.content.AddChild(_specializationsView);

			var specHeight = _window.content.AnchorBounds.Height - 40f;
			_details = new SpecializationDetails(width, specHeight);
			_details.Visible = false;
			_window.content.AddChild(_details);

			// Cards fill the content height minus 40, matching the scroll view above.
			SpecializationSummary.ItemHeight = _window.content.AnchorBounds.Height - 40f;
			SpecializationSummary.ItemWidth = _animatedWidth = 400f;
			var innerBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, _window.content.AnchorBounds.Width, SpecializationSummary.ItemHeight);
			_listView = new ScrollingList(typeof(SpecializationSummary));
			_window.content.AddChild(_listView);
			// Cards are laid out left to right, 10 apart and vertically centred.
			_listView.Layout = new HorizontalLayout()
			{
				HSpacing = _itemsSpacing,
				VSpacing = 0f,
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Middle,
			};
			_listView.InnerBounds = innerBounds;
			_listView.OuterBounds = _listView.LocalViewport;

			// Black rectangle used as a mask so cards scrolled past the content edges are clipped.
			var rectSprite = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1.0f, -1, -1);
			rectSprite.MouseEnabled = rectSprite.MouseChildren = false;
			_listView.Mask = rectSprite;
			_listView.AddChild(rectSprite);
			_listView.ItemDistance += OnDistance;
			_listView.MoveBegin += _listView_MoveBegin;

			var specView = new ContainerControl();
			specView.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _specializationsView.AnchorBounds.Width, _specializationsView.AnchorBounds.Height);
			_specializationsView.SetContent(specView);

			closeBtn.TouchTap += (object sender, TouchEventArgs touchEvent) => { CloseWindow(); };
			AlignAssets();
		}

		/// <summary>
		/// Any drag of the list first snaps a running expand or retract to its end width.
		/// </summary>
		private void _listView_MoveBegin(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
		{
			KillAnimation();
		}

		private void OnDistance(DisplayObject displayItem, float distanceRatio, float distancePixels, float moveOffset)
		{
		}

		/// <summary>
		/// Centres the scroll view and list vertically in the window content; the list is offset by
		/// one item spacing from the left edge.
		/// </summary>
		void AlignAssets()
		{
			_specializationsView.X = 0;
			_specializationsView.Y = (_window.content.AnchorBounds.Height - _specializationsView.AnchorBounds.Height) / 2;
			_listView.X = _itemsSpacing;
			_listView.Y = (_window.content.AnchorBounds.Height - SpecializationSummary.ItemHeight) / 2;
		}

		protected override void RegisterBaseListeners()
		{
			base.RegisterBaseListeners();
			// The list raises ItemData whenever it fills a display item for a data index;
			// OnSpecData answers it.
			_listView.ItemData += OnSpecData;
			_listView.TouchTap += OnItemTouchTap;
		}

		/// <summary>
		/// Only taps whose target sits directly inside a summary card count, and locked entries
		/// ignore them. Tapping the already selected card collapses it through
		/// SelectSpecialization.
		/// </summary>
		void OnItemTouchTap(object sender, TouchEventArgs touchEvent)
		{
			if (!((touchEvent.Target as InteractiveObject).Parent is SpecializationSummary))
				return;

			SpecializationSummary item;
			if ((touchEvent.Target as InteractiveObject).Parent is SpecializationSummary)
				item = (touchEvent.Target as InteractiveObject).Parent as SpecializationSummary;
			else if (touchEvent.Target is SpecializationSummary)
				item = touchEvent.Target as SpecializationSummary;
			else
				return;

			if (item.data.State != PlayerProgressionComponent.ETodoState.Locked)
				SelectSpecialization(item.Index);
		}

		void OnItemTap(object sender, ListViewItemEventArgs e)
		{
			var item = e.DisplayItem as SpecializationSummary;
			if (item.data.State != PlayerProgressionComponent.ETodoState.Locked)
				SelectSpecialization(item.Index);
		}

		protected override void UnregisterBaseListeners()
		{
			base.UnregisterBaseListeners();
			_listView.ItemData -= OnSpecData;
			_listView.TouchTap -= OnItemTouchTap;
			this.Root.PopupManager.CurrentPopupClose -= OnPopupClose;
		}

		void CloseWindow()
		{
			MenuStack.Pop();
		}

		/// <summary>
		/// e.Param must be a SpecializationsMenuArgs. Refresh runs before the preselection so the
		/// list already holds its items.
		/// </summary>
		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
			_inventory = this.Root.GetBridge<InventoryBridge>();
			
			var args = e.Param as SpecializationsMenuArgs;
			_progression = args.building.PlayerProgression;
			_progression.OnTodosChanged += OnTodosChanged;
			int spec = -1;
			Refresh();
			_interactions?.StateChanged(MenusTypes.SpecializationsPanel, MenuInteractions.MenuStates.Shown);
			// Picks the first unlocked entry whose data id matches; locked or unmatched ids leave
			// spec at -1 and nothing is preselected.
			if (args.dataId != string.Empty)
			{
				var newList = _progression.TodoList.ToList();
				for (int i = 0; i < newList.Count; i++)
				{
					var item = newList[i];
					if (item.Data.Id == args.dataId && item.State != PlayerProgressionComponent.ETodoState.Locked)
					{
						spec = i;
						break;
					}
				}
			}
			if (spec != -1)
			{
				_preselectedSpec = spec;
				// Setting Value scrolls the list; the selection itself waits for OnMoveEnd, after
				// the scroll ends.
				_listView.Value = spec;
				_listView.MoveEnd += OnMoveEnd;
			}
		}

		private void OnMoveEnd(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
		{
			// Unsubscribes first, so only the first scroll end after a push selects the
			// preselected entry.
			_listView.MoveEnd -= OnMoveEnd;
			SelectSpecialization(_preselectedSpec);
		}

		void OnTodosChanged()
		{
			_specializationsData = _progression.TodoList.ToList();
			if (_selectedItem != null)
			{
				_selectedItem.SetContent(_specializationsData.ElementAt(_selectedItem.Index));
				_details.SetContent(_selectedItem.data, CollectReward, CollectTaskReward);
			}
			// Opens at most one reward popup per call, for the first completed entry other than
			// the last one shown. Example: entry 2 completes while _indexOfJustCollected is -1, so
			// a popup opens for 2; a later change while 2 is still completed skips it.
			for (int i = 0; i < _progression.TodoList.Count(); i++)
			{
				var item = _progression.TodoList.ElementAt(i);
				if (item.State == PlayerProgressionComponent.ETodoState.Completed && i != _indexOfJustCollected)
				{
					_indexOfJustCollected = i;
					var popupArgs = new PopupSpecRewardArgs();
					popupArgs.Progression = _progression;
					this.Root.PopupManager.CurrentPopupClose += OnPopupClose;
					this.Root.PopupManager.ShowPopup(new PopupData(typeof(PopupSpecRewards), popupArgs));
					break;
				}
			}			
		}

		/// <summary>
		/// One-shot handler. After the popup closes, the card and details are refreshed, and the
		/// card snaps back to its collapsed width with the selection cleared.
		/// </summary>
		private void OnPopupClose(PopupEventArgs e)
		{
			this.Root.PopupManager.CurrentPopupClose -= OnPopupClose;
			_details.Visible = false;
			if (_selectedItem != null)
			{
				_selectedItem.SetContent(_specializationsData.ElementAt(_selectedItem.Index));
				_details.SetContent(_selectedItem.data, CollectReward, CollectTaskReward);
			}
			CollapseSelected();
		}

		protected override void OnPop(object sender, EventArgs e)
		{
			// Unsubscribes so a popped menu no longer reacts to progression changes.
			_progression.OnTodosChanged -= OnTodosChanged;

			_interactions?.ClearRegisteredControl(MenusTypes.SpecializationItemDurationBoost);
			_interactions?.StateChanged(MenusTypes.SpecializationsPanel, MenuInteractions.MenuStates.Hidden);
			base.OnPop(sender, e);
		}

		/// <summary>
		/// Reloads the data and item count; the list then calls OnSpecData for each displayed item.
		/// </summary>
		void Refresh()
		{
			_interactions?.ClearRegisteredControl(MenusTypes.SpecializationsPanelTap);
			_specializationsData = _progression.TodoList.ToList();
			_listView.ItemCount = _specializationsData.Count();
			if (_selected != -1)
			{
				// _selected is cleared before the call, so the same index is not read as a second
				// tap (which would retract it). The card reopens at full width without a tween.
				var idx = _selected;
				_selected = -1;
				SelectSpecializationImediate(idx);
			}
			else
			{
				SelectSpecializationImediate(-1);
			}
			// Registers the view-rewards button of every currently displayed card with the menu
			// interactions.
			_interactions?.RegisterControl<FancyButton>(MenusTypes.SpecializationsPanelTap, _listView.GetDisplayedItems().Select(X => (X as SpecializationSummary).ViewRewardsButton).ToArray());
		}

		/// <summary>
		/// The list reuses display items, so every fill sets the index, width and selection state
		/// from scratch.
		/// </summary>
		void OnSpecData(object sender, ListViewItemEventArgs e)
		{
			if (e == null)
				return;
			var item = e.DisplayItem as SpecializationSummary;
			item.Index = e.ItemIndex;

			if (_selected == item.Index)
			{
				item.Selected = true;
				// Selected width is ItemWidth plus the details width, for example 400 plus the
				// panel's width. The details panel is inserted at child index 0, behind the card's
				// own content.
				item.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, SpecializationSummary.ItemWidth + _details.AnchorBounds.Width, item.AnchorBounds.Height);
				_listView.UpdateItemSize(item);
				item.AddChildAt(_details, 0);
				_details.Visible = true;
			}
			else
			{
				item.Selected = false;
				// A recycled card that held the details but is no longer selected hides them.
				if (_details.IsChildOf(item))
				{
					_details.Visible = false;
				}
				item.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, SpecializationSummary.ItemWidth, item.AnchorBounds.Height);
				_listView.UpdateItemSize(item);
			}

			item.SetContent(_specializationsData.ElementAt(e.ItemIndex));
		}

		void OnTapSpecialization(object sender, TouchEventArgs touchEvent)
		{
			var item = touchEvent.CurrentTarget as SpecializationSummary;
			if(item.data.State != PlayerProgressionComponent.ETodoState.Locked)
				SelectSpecialization(item.Index);
		}

		/// <summary>
		/// Opens a card at full width with no tween; only retracting the current card is animated.
		/// </summary>
		void SelectSpecializationImediate(int index)
		{
			KillAnimation();
			_details.Visible = false;
			// With -1 or the already selected index, nothing new opens. Passing the same index
			// retracts it with an animation, and _selected is cleared when the retract finishes
			// or is stopped.
			if (index == -1 || _selected == index)
			{
				// With -1, nothing happens beyond hiding the details.
				if (_selected != -1 && index != -1)
				{
					_listView.Value = _selected;
					_selectedItemTweenRetract = Ixtarex.Engine.UI.Animation.Tween.To(this,
					420f,
					new Ixtarex.Engine.UI.Animation.TweenProperties(
						new { AnimatedWidth = SpecializationSummary.ItemWidth },
						0f,
						new Ixtarex.Engine.UI.Animation.Tween.EaseDelegate(Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut))
					{
						OnComplete = new Action<object>(onAnimComplete)
					});
					this._interactions?.StateChanged(MenusTypes.SpecializationsPanelTap, MenuInteractions.MenuStates.Hidden);
				}
			}
			else
			{
				if (_selectedItem != null)
				{
					CollapseSelected();
				}

				_selected = index;
				_details.Visible = true;
				var item = _listView.GetItemByDataIndex(_selected) as SpecializationSummary;
				// Seeded from the card's current width, then overwritten below by the full width
				// in a single step.
				_animatedWidth = item.AnchorBounds.Width;
				_listView.Value = _selected;
				item.Selected = true;
				_details.SetContent(item.data, CollectReward, CollectTaskReward);
				_details.X = SpecializationSummary.ItemWidth;
				item.AddChildAt(_details, 0);
				AnimatedWidth = SpecializationSummary.ItemWidth + _details.AnchorBounds.Width;
			}
		}

		/// <summary>
		/// Animated counterpart used for taps and preselection. Choosing the current index falls
		/// through to the immediate path, which retracts the card.
		/// </summary>
		void SelectSpecialization(int index)
		{
			KillAnimation();
			if (_selected == index)
			{
				SelectSpecializationImediate(index);
				return;
			}

			_details.Visible = false;
			if (index == -1)
			{
				_selected = -1;
			}
			else
			{
				if (_selectedItem != null)
				{
					CollapseSelected();
				}
				_selected = index;
				_details.Visible = true;
				var item = _listView.GetItemByDataIndex(_selected) as SpecializationSummary;
				// The expand tween starts from the card's current width rather than from a fixed
				// value.
				_animatedWidth = item.AnchorBounds.Width;
				_listView.Value = _selected;
				if (item.data.State == PlayerProgressionComponent.ETodoState.New)
				{
					// Viewing an entry marked New clears that mark in the progression component.
					_progression.ClearNew(item.data);
				}
				item.Selected = true;
				_details.SetContent(item.data, CollectReward, CollectTaskReward);
				_interactions?.StateChanged(MenusTypes.SpecializationsPanelTap, MenuInteractions.MenuStates.Shown);
				_details.X = SpecializationSummary.ItemWidth;
				item.AddChildAt(_details, 0);
				// Tweens AnimatedWidth over 420 with quartic ease-out from the current width to
				// ItemWidth plus the details width.
				_selectedItemTweenExpand = Ixtarex.Engine.UI.Animation.Tween.To(this,
					420f,
					new Ixtarex.Engine.UI.Animation.TweenProperties(
						new { AnimatedWidth = SpecializationSummary.ItemWidth + _details.AnchorBounds.Width },
						0f,
						new Ixtarex.Engine.UI.Animation.Tween.EaseDelegate(Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)));
			}
		}

		/// <summary>
		/// Runs when the retract tween finishes, ending the selection.
		/// </summary>
		void onAnimComplete(object sender)
		{
			_selected = -1;
		}

		/// <summary>
		/// Stopping a tween snaps the card to that tween's target width, so no card stays
		/// half-sized. A stopped retract also clears _selected, as its completion would have.
		/// </summary>
		void KillAnimation()
		{
			if (_selectedItemTweenExpand != null)
			{
				_selectedItemTweenExpand.Stop();
				AnimatedWidth = SpecializationSummary.ItemWidth + _details.AnchorBounds.Width;
				_selectedItemTweenExpand = null;
			}
			if (_selectedItemTweenRetract != null)
			{
				_selectedItemTweenRetract.Stop();
				AnimatedWidth = SpecializationSummary.ItemWidth;
				_selectedItemTweenRetract = null;
				_selected = -1;
			}
		}

		/// <summary>
		/// The width is set before _selected is cleared, because the AnimatedWidth setter finds the
		/// card through _selected.
		/// </summary>
		void CollapseSelected()
		{
			if (_selectedItem == null)
				return;

			AnimatedWidth = SpecializationSummary.ItemWidth;
			_selected = -1;
		}

		void CollectTaskReward(PlayerProgressionComponent.ITodo data, int taskIndex)
		{
			_progression.CollectTodoTaskRewards(data, taskIndex);
		}

		/// <summary>
		/// Only completed entries hand their rewards to the progression component; other states are
		/// ignored.
		/// </summary>
		void CollectReward(PlayerProgressionComponent.ITodo data)
		{
			if (data.State == PlayerProgressionComponent.ETodoState.Completed)
				_progression.CollectTodoRewards(data);
		}

		/// <summary>
		/// Resolved from the list on every access, so it is null when _selected is -1 or the lookup
		/// yields no SpecializationSummary.
		/// </summary>
		SpecializationSummary _selectedItem { get { return _listView.GetItemByDataIndex(_selected) as SpecializationSummary; } }
	}
}
