/*
 * Builds a tabbed panel made of a tab-button bar and a content area whose children pair up by
 * index with the tab toggles. The constructor picks one of three builders from the Layout value,
 * placing the bar on top, at the bottom or down the left side. AddTab adds a toggle and its
 * content to parallel containers, so index i in the toggle group, the bar and the content
 * container refer to the same tab. Toggle changes from the group are routed to ShowContent, which
 * shows one content child and raises onTabChanged.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface.Widgets
{
	class TabsContainer : Control, Ixtarex.Aspects.IFastAccess
	{
		public delegate void OnTabChanged(int tabIndex);
		public OnTabChanged onTabChanged;
		public enum Layout
		{
			TopLeftToRight,
			TopRightToLeft,
			BottomLeftToRight,
			BottomRightToLeft,
			TopLeftToBottom
		}

		public ContainerControl contentContainer { get; private set; }
		public Ixtarex.Engine.UI.Flash.Geom.Rectangle tabContentBounds { get { return contentContainer.AnchorBounds; } }
		public ContainerControl tabBarContainer { get; private set; }

		/// <summary>
		/// Must be set before the Create methods run, because they read it to size and inset
		/// contentContainer.
		/// </summary>
		float _contentMargins;
		ToggleGroup _toggleGroup = new ToggleGroup(false);
		/// <summary>
		/// Either a horizontal or a vertical layout over tabBarContainer, depending on the builder;
		/// it is re-run after tabs are added or hidden.
		/// </summary>
		Ixtarex.Engine.UI.Layout.UILayout _tabBarLayout;

		public TabsContainer(float width, float height, Layout layout, float buttonHeight, float buttonSpacing = 0f, float buttonPadding = 0f, float contentMargins = 0f)
		{
			_contentMargins = contentMargins;

			switch (layout)
			{
				case Layout.TopLeftToRight: CreateTopHTabsContainer(width, height, buttonHeight, buttonSpacing, buttonPadding, Ixtarex.Engine.UI.Layout.HorizontalAnchor.Left); break;
				case Layout.TopRightToLeft: CreateTopHTabsContainer(width, height, buttonHeight, buttonSpacing, buttonPadding, Ixtarex.Engine.UI.Layout.HorizontalAnchor.Right); break;
				case Layout.BottomLeftToRight: CreateBottomHTabsContainer(width, height, buttonHeight, buttonSpacing, buttonPadding, Ixtarex.Engine.UI.Layout.HorizontalAnchor.Left); break;
				case Layout.BottomRightToLeft: CreateBottomHTabsContainer(width, height, buttonHeight, buttonSpacing, buttonPadding, Ixtarex.Engine.UI.Layout.HorizontalAnchor.Right); break;
				case Layout.TopLeftToBottom: CreateVTabsContainer(width, height, buttonHeight, buttonSpacing, buttonPadding); break;
			}

			// Subscribed after the containers are built, so ShowContent always has a content
			// container to work on.
			_toggleGroup.onToggleChanged += OnToggleChanged;
		}

		public int CurrentTab()
		{
			return _toggleGroup.currentIndex;
		}

		public void SelectTab(int index)
		{
			_toggleGroup.SelectToggle(index, true);
		}

		public void SetTabVisible(int index, bool visible)
		{
			// Indexes the bar's children directly, so index must match the order in which tabs
			// were added.
			tabBarContainer.Children[index].Visible = visible;
			_tabBarLayout.UpdateLayout();

			// When the selected tab is hidden, selection moves to the first visible tab; if none
			// is visible, the selection is left unchanged.
			if (!visible && index == CurrentTab())
			{
				for (int i = 0; i < tabBarContainer.NumChildren; i++)
				{
					if (tabBarContainer.Children[i].Visible)
					{
						SelectTab(i);
						break;
					}
				}
			}
		}

		public DisplayObject CurrentTabContent()
		{
			// Relies on content children lining up with toggle indices; this holds only when every
			// tab came through AddTab.
			if (contentContainer.NumChildren == 0)
				return null;
			else
				return contentContainer.Children[_toggleGroup.currentIndex];
		}

		public void AddTab(Toggle tab, DisplayObject content)
		{
			_toggleGroup.AddToggle(tab);
			tabBarContainer.AddChild(tab);

			// The first content added starts visible and later ones start hidden, until a toggle
			// change calls ShowContent.
			content.Visible = contentContainer.NumChildren == 0;
			contentContainer.AddChild(content);

			_tabBarLayout.UpdateLayout();
		}

		void OnToggleChanged(int index)
		{
			ShowContent(index);
		}

		void ShowContent(int index)
		{
			// All pages are hidden before the chosen one is shown, so exactly one content child is
			// left visible.
			foreach (var content in contentContainer.Children)
			{
				content.Visible = false;
			}

			contentContainer.Children[index].Visible = true;

			onTabChanged?.Invoke(index);
		}

		void CreateTopHTabsContainer(float width, float height, float buttonHeight, float buttonSpacing, float buttonPadding, HorizontalAnchor hAnchor)
		{
			AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);

			ContainerControl tabsContentOuter = new ContainerControl();
			tabsContentOuter.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height - buttonHeight);
			tabsContentOuter.Y = buttonHeight;
			AddChild(tabsContentOuter);

			tabBarContainer = new ContainerControl();
			tabBarContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width - buttonPadding * 2, buttonHeight);
			tabBarContainer.X = buttonPadding;
			AddChild(tabBarContainer);

			_tabBarLayout = new HorizontalLayout();
			_tabBarLayout.HSpacing = buttonSpacing;
			// The anchor passed from the Layout value decides whether the buttons pack from the
			// left or from the right edge.
			_tabBarLayout.HAnchor = hAnchor;
			_tabBarLayout.Container = tabBarContainer;

			contentContainer = new ContainerControl();
			contentContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width - _contentMargins * 2, height - buttonHeight - _contentMargins * 2);
			contentContainer.X = contentContainer.Y = _contentMargins;
			tabsContentOuter.AddChild(contentContainer);
		}

		void CreateBottomHTabsContainer(float width, float height, float buttonHeight, float buttonSpacing, float buttonPadding, HorizontalAnchor hAnchor)
		{
			AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);

			ContainerControl tabsContentOuter = new ContainerControl();
			tabsContentOuter.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height - buttonHeight);
			// The outer content area stays at Y 0 here; the bar is moved to the bottom instead.
			AddChild(tabsContentOuter);

			tabBarContainer = new ContainerControl();
			tabBarContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width - buttonPadding * 2, buttonHeight);
			tabBarContainer.X = buttonPadding;
			// With height 300 and buttonHeight 30, the bar sits at Y 270, just below the 270-high
			// content area.
			tabBarContainer.Y = height - buttonHeight;
			AddChild(tabBarContainer);

			_tabBarLayout = new HorizontalLayout();
			_tabBarLayout.HSpacing = buttonSpacing;
			_tabBarLayout.HAnchor = hAnchor;
			_tabBarLayout.Container = tabBarContainer;

			contentContainer = new ContainerControl();
			contentContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width - _contentMargins * 2, height - buttonHeight - _contentMargins * 2);
			contentContainer.X = contentContainer.Y = _contentMargins;
			tabsContentOuter.AddChild(contentContainer);
		}

		void CreateVTabsContainer(float width, float height, float buttonHeight, float buttonSpacing, float buttonPadding)
		{
			AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);

			ContainerControl tabsContentOuter = new ContainerControl();
			// In this layout buttonHeight is the bar's width: a 400-wide control with buttonHeight
			// 60 leaves a 340-wide outer area starting at X 60.
			tabsContentOuter.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width - buttonHeight, height);
			tabsContentOuter.X = buttonHeight;
			AddChild(tabsContentOuter);

			tabBarContainer = new ContainerControl();
			// buttonPadding insets the vertical bar at top and bottom, so a height of 300 with
			// padding 10 gives a 280-high bar at Y 10.
			tabBarContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, buttonHeight, height - buttonPadding * 2);
			tabBarContainer.Y = buttonPadding;
			AddChild(tabBarContainer);

			_tabBarLayout = new VerticalLayout();
			_tabBarLayout.VSpacing = buttonSpacing;
			// Tabs always stack from the top in this layout, whatever the spacing.
			_tabBarLayout.VAnchor = VerticalAnchor.Top;
			_tabBarLayout.Container = tabBarContainer;

			contentContainer = new ContainerControl();
			contentContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width - buttonHeight - _contentMargins * 2, height - _contentMargins * 2);
			contentContainer.X = contentContainer.Y = _contentMargins;
			tabsContentOuter.AddChild(contentContainer);
		}
	}
}
