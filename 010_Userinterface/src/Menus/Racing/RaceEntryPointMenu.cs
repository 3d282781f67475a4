/*
 * Builds the racing campaign menu. A window centered below the HUD top bar holds a trials button
 * and a series button, and a footer of car class tabs sits under them. Init lays out the controls
 * and subscribes the tap handlers. Choosing a tab stores its car class in _tabInfo and passes it
 * to both buttons. Tapping a button pushes the matching selection menu with that car class, so a
 * tab selection should set _tabInfo before any tap.
 */
using System.Collections.Generic;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing
{
	public class RaceEntryPointMenu : MenuBase, IFastAccess
	{
		#region Public methods

		public RaceEntryPointMenu ()
		{
		}

		#endregion

		#region Protected methods

		protected override void Init ()
		{
			base.Init ();

			Rectangle windowRect = LocalViewport;

			// The sprite covers the whole viewport but is almost fully transparent. It is added
			// before the other children.
			_blocker = new RectangleSprite (windowRect, Color32.Black, Color32.Black, 1.0f, -1.0f, -1.0f);
			_blocker.Alpha = 0.000001f;
			_blocker.Name = "blocker";
			AddChild (_blocker);

			ContainerControl centerContainer = new ContainerControl ();
			// The container fills the viewport minus the HUD top bar. Its height shrinks by
			// topBarHeight and its Y moves down by the same amount, so the window centers in the
			// space left.
			centerContainer.AnchorBounds = new Rectangle (0, 0, windowRect.Width, windowRect.Height - HUD.HUD.topBarHeight);
			centerContainer.X = windowRect.X;
			centerContainer.Y = windowRect.Y + HUD.HUD.topBarHeight;
			centerContainer.MouseEnabled = false;
			centerContainer.Name = "CenterContainer";
			AddChild (centerContainer);

			Vector2 windowSize = MenuUtils.GetMenuSize(windowRect);

			_window = new TopBarWindow(windowSize.X, windowSize.Y, "menu.RACING_CAMPAIGN".LocString (), TopBarWindow.Style.LargeMenu);
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.CENTER;
			_window.VAnchor = VerticalAnchor.MIDDLE;
			_window.Name = "window";
			centerContainer.AddChild (_window);
			_window.content.Name = "WindowContent";

			// The trials button sits 40 from the content's left edge. Its start button opens the
			// trials flow.
			_trialsButton = new RaceEntryButton("STREET TRIALS", ChapterType.Trials);
			_trialsButton.Name = "TrialsButton";
			_trialsButton.X = 40;
			_trialsButton.Y = 25;
			_trialsButton.StartButton.TouchTap += OnTapRaceTrials;
			_window.content.AddChild (_trialsButton);

			
			_seriessButton = new RaceEntryButton ("STREET SERIES",ChapterType.Series);
			_seriessButton.Name = "SeriessButton ";
			// This right-aligns the series button with a 40 margin, taking the width from the
			// trials button. With a content width of 1000 and a button width of 400, X is 1000 -
			// 400 - 40 = 560.
			_seriessButton.X = _window.content.AnchorBounds.Width - _trialsButton.AnchorBounds.Width - 40;
			_seriessButton.Y = 25;
			_seriessButton.StartButton.TouchTap += OnTapRaceSeries;
			_window.content.AddChild (_seriessButton);

			CreateFooter();

		}

		private void OnTapRaceSeries (object sender, TouchEventArgs touchEvent)
		{
			// The argument carries the campaign type and the car class that OnTabSelected last
			// stored, for the pushed menu to read.
			TrialsMenuArg arg = new TrialsMenuArg ();
			arg.CampaignType = ChapterType.Series;
			arg.CarClassID = _tabInfo.CarClassID;
			MenuStack.Push(typeof(SeriesSelectionMenu), arg);
		}

		private void OnTapRaceTrials (object sender, TouchEventArgs touchEvent)
		{
			TrialsMenuArg arg = new TrialsMenuArg ();
			arg.CampaignType = ChapterType.Trials;
			arg.CarClassID = _tabInfo.CarClassID;
			MenuStack.Push(typeof(TrialsSelectionMenu), arg);
		}

		private void CreateFooter()
		{
			_footer = new ContainerControl ();
			// The footer spans the full content width and is _footerHeight tall, anchored to the
			// bottom center of the window content.
			_footer.AnchorBounds = new Rectangle (0, 0, _window.content.AnchorBounds.Width, _footerHeight);
			_footer.AnchorReference = AnchorReference.Parent;
			_footer.HAnchor = HorizontalAnchor.CENTER;
			_footer.VAnchor = VerticalAnchor.BOTTOM;
			_footer.Padding = new Borders(0.0f, 0.0f, 20.0f, 0.0f);
			_window.content.AddChild (_footer);

			RectangleSprite footerBg = new RectangleSprite(_footer.AnchorBounds, Color32.Black, Color32.Black, 1.0f, -1.0f, -1.0f);
			footerBg.Alpha = 0.75f;
			footerBg.Name = "darkFooterBg";
			_footer.AddChild(footerBg);

			// The tabs are 40 narrower than the content and start at X 20, which leaves 20 of
			// margin on each side.
			_tabsContainer = new CarClassTabsContainer (_window.content.AnchorBounds.Width - 40, _footerHeight, 20.0f, false);
			_tabsContainer.TabSelected += OnTabSelected;
			_tabsContainer.X = 20;
			_footer.AddChild (_tabsContainer);
		}

		private void OnTabSelected(int index,  Game.Data.Cars.CarClass carClass)
		{
			_selectedTab = index;
			// The stored class drives both the button display and the arguments built in the tap
			// handlers.
			_tabInfo = carClass;
			SetCampaignButtonInfo ();
		}

		private void SetCampaignButtonInfo()
		{			
			// Both buttons get the same class, so they always show matching information.
			_trialsButton.UpdateCarClass (_tabInfo);		
			_seriessButton.UpdateCarClass (_tabInfo);

		}

		protected override void RegisterBaseListeners ()
		{
			base.RegisterBaseListeners ();
			// The subscription here and the removal in UnregisterBaseListeners must stay paired,
			// or OnClose could run more than once per tap.
			_window.closeButton.TouchTap += OnClose;
		}

		protected override void UnregisterBaseListeners ()
		{
			base.UnregisterBaseListeners ();
			_window.closeButton.TouchTap -= OnClose;
		}

		#endregion

		#region Overriden

		protected override void OnPush (object sender, MenuEventArgs e)
		{
			base.OnPush (sender, e);	
			// Every push asks for tab 0, then refreshes the buttons with whatever _tabInfo holds
			// at that point.
			_tabsContainer.SelectTab (0);
			SetCampaignButtonInfo ();
		}

		#endregion

		#region Event handlers

		private void OnClose (object sender, TouchEventArgs touchEvent)
		{
			// Popping removes this menu and returns to the one beneath it on the stack.
			MenuStack.Pop();
		}

		#endregion

		#region Attribut members

		private RectangleSprite _blocker;
		private TopBarWindow _window;
		private ContainerControl _footer;
		private CarClassTabsContainer _tabsContainer;
		private int _selectedTab = -1;
		/// <summary>
		/// This height is shared by the footer, its background sprite and the tab container.
		/// </summary>
		private const float _footerHeight = 80;
		private List<RaceChapter> _raceChapters = new List<RaceChapter>();
		private Game.Data.Cars.CarClass _tabInfo;
		private RaceEntryButton _seriessButton;
		private RaceEntryButton _trialsButton;

		#endregion
	}
}
