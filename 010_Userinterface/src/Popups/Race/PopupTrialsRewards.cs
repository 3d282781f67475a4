/*
 * Builds a dimmed modal window with a scrolling list of race campaigns, one row per campaign.
 * ElementsSetup creates the window and list but sets no row count. Show must come after setup: it
 * takes the campaigns from the popup data and sets the count, and ItemData then fills each row by
 * index. The close button hides the popup.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Menus.HUD;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Data;
using Game.Utils;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups.Race
{
	[Fast]
	public class PopupTrialsRewards : PopupBase
    {
        private RectangleSprite _blocker;
        private TopBarWindow _window;
        private ScrollingList _trialsRewardList;

        private const float _itemsVSpacing = 20;
        private const float _listMargin = 20;

        private List<RaceCampaign> _campaignList;

        public PopupTrialsRewards() : base()
        {
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
			Rectangle viewport = LocalViewport;

            _blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black);
            // Black sprite at 40% opacity covering the viewport behind the window.
            _blocker.Alpha = 0.4f;
            AddChild(_blocker);

            ContainerControl canvas = new ContainerControl();
            // The canvas begins below the HUD top bar and is shortened by its height.
            canvas.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.topBarHeight);
            canvas.X = viewport.X;
            canvas.Y = viewport.Y + HUD.topBarHeight;
            canvas.MouseEnabled = false;
            AddChild(canvas);

            _window = new TopBarWindow("menu.TRIALS_REWARD_POPUP_TITLE".LocString(), TopBarWindow.Style.MediumMenu);
            _window.AnchorReference = AnchorReference.Viewport;
            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.CENTER;
            canvas.AddChild(_window);

            // Static width shared by every row view, set before the list that creates them is
            // constructed.
            PopupTrialsRewardComp.TrialsRewardsView.width = _window.AnchorBounds.Width;
            VerticalLayout listLayout = new VerticalLayout();
            listLayout.VSpacing = _itemsVSpacing;
            listLayout.HAnchor = HorizontalAnchor.CENTER;
            listLayout.VAnchor = VerticalAnchor.TOP;

            // Inner and outer bounds are equal: full content width and the content height less 20.
            Rectangle innerBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _listMargin);
            Rectangle outerBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _listMargin);

            RectangleSprite scrollingListMask = new RectangleSprite(new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Color32.Black, Color32.Black);
            // The mask takes no mouse input itself or through its children.
            scrollingListMask.MouseEnabled = scrollingListMask.MouseChildren = false;

            _trialsRewardList = new ScrollingList(typeof(UserInterface.Popups.Race.PopupTrialsRewardComp.TrialsRewardsView));
			_trialsRewardList.Layout = listLayout;
			_trialsRewardList.InnerBounds = innerBounds;
			_trialsRewardList.OuterBounds = outerBounds;
            _trialsRewardList.Mask = scrollingListMask;

            _trialsRewardList.Y = 20;
            _trialsRewardList.AddChild(scrollingListMask);
            _window.content.AddChild(_trialsRewardList);
            _trialsRewardList.ItemData += ItemData;
            _window.closeButton.TouchTap += OnClose; ;
        }

		/// <summary>
		/// The popup data must hold a List&lt;RaceCampaign&gt;. With any other value the as cast
		/// gives null, and reading Count throws. Setting ItemCount here is what gives the list its
		/// rows.
		/// </summary>
		public override void Show(PopupData data)
		{
			base.Show(data);
            _campaignList = data.Data as List<RaceCampaign>;
            _trialsRewardList.ItemCount = _campaignList.Count;
		}

        /// <summary>
        /// Row i shows campaign i, with no bounds check, so it relies on the count set in Show
        /// matching the list.
        /// </summary>
        private void ItemData(object sender, ListViewItemEventArgs e)
        {

            PopupTrialsRewardComp.TrialsRewardsView itemView = e.DisplayItem as UserInterface.Popups.Race.PopupTrialsRewardComp.TrialsRewardsView;
            itemView.SetContent(_campaignList[e.ItemIndex]);

        }

        /// <summary>
        /// Closing only hides the popup. The campaign list is kept until the next Show replaces it.
        /// </summary>
        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }
    }
}
