/*
 * Builds a dimmed modal window with a scrolling list of racing milestones, one row per milestone
 * taken from the racing progression when the elements are set up. ElementsSetup reads the
 * milestone list once and sizes the list from it. OnTrophiesData fills each row and marks the
 * current milestone. OnTapItem claims a claimable milestone, re-reads the list and marks only the
 * tapped row as claimed. The close button hides the popup.
 */
using System;
using System.Collections.Generic;
using Game.Data;
using Game.Components.Gameplay.MiniGames.racing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Menus.HUD;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups.Race
{
	[Fast]
	internal class PopupCareerRewards : PopupBase
    {
        /// <summary>
        /// Vertical gap between milestone rows.
        /// </summary>
        private const float _itemsVSpacing = 30;
        /// <summary>
        /// Subtracted from the window content height to get the list's inner and outer height.
        /// </summary>
        private const float _listMargin = 40;

        private RectangleSprite _blocker;
        private TopBarWindow _window;
        private ScrollingList _trophiesRewardList;

        private List<RacingProgression.MilestoneData> _milestonesList;
        private RacingProgression _racingProgression;

        public PopupCareerRewards() : base()
        {
        }

		/// <summary>
		/// Every child is built here and the handlers are attached before the row count is set, so
		/// the milestone list must already hold the data the rows will read.
		/// </summary>
		protected override void ElementsSetup()
		{
			base.ElementsSetup();

            Rectangle viewport = LocalViewport;
            _racingProgression = Stage.World.GetRacingProgression();

            // Half-transparent black sprite covering the whole viewport behind the window.
            _blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black);
            _blocker.Alpha = 0.5f;
            AddChild(_blocker);

            ContainerControl canvas = new ContainerControl();
            // The canvas starts below the HUD top bar and is that much shorter than the viewport,
            // so the centred window sits in the space under the bar.
            canvas.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.topBarHeight);
            canvas.X = viewport.X;
            canvas.Y = viewport.Y + HUD.topBarHeight;
            canvas.MouseEnabled = false;
            AddChild(canvas);

            _window = new TopBarWindow("menu.TROPHIES_REWARD_POPUP_TITLE".LocString(), TopBarWindow.Style.MediumMenu);
            _window.AnchorReference = AnchorReference.Viewport;
            _window.HAnchor = HorizontalAnchor.CENTER;
			_window.VAnchor = VerticalAnchor.CENTER;
            canvas.AddChild(_window);

			// Static width shared by every row view, set before the list that creates those views
			// is constructed.
			PopupCareerRewardComp.CareerRewardsView.width = _window.AnchorBounds.Width;
            VerticalLayout listLayout = new VerticalLayout();
            listLayout.VSpacing = _itemsVSpacing;
            listLayout.HAnchor = HorizontalAnchor.CENTER;
            listLayout.VAnchor = VerticalAnchor.TOP;

            // Inner and outer bounds are the same size: full content width and the content height
            // less 40.
            Rectangle innerBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _listMargin);
            Rectangle outerBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _listMargin);

            RectangleSprite scrollingListMask = new RectangleSprite(new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Color32.Black, Color32.Black);
            RectangleSprite blocker = new RectangleSprite(new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Color32.Black, Color32.Black);
            // This sprite is almost fully transparent and is inserted at index 0 at the end of
            // setup, so it lies beneath every other child of the list.
            blocker.Alpha = 0.00001f;
            // The mask takes no mouse input itself or through its children.
            scrollingListMask.MouseEnabled = scrollingListMask.MouseChildren = false;

            _trophiesRewardList = new ScrollingList(typeof(UserInterface.Popups.Race.PopupCareerRewardComp.CareerRewardsView));
			_trophiesRewardList.Layout = listLayout;
			_trophiesRewardList.InnerBounds = innerBounds;
			_trophiesRewardList.OuterBounds = outerBounds;
            _trophiesRewardList.Mask = scrollingListMask;

            _milestonesList = _racingProgression.GetMilestones();

            _trophiesRewardList.Y = 20;
            _trophiesRewardList.AddChild(scrollingListMask);
            _window.content.AddChild(_trophiesRewardList);
            _trophiesRewardList.ItemData += OnTrophiesData;
            _trophiesRewardList.ItemTap += OnTapItem;
            _window.closeButton.TouchTap += OnClose; ;

            // One row per milestone, counted from the list read just above.
            _trophiesRewardList.ItemCount = _milestonesList.Count;

            _trophiesRewardList.AddChildAt(blocker, 0);
        }
        /// <summary>
        /// A tap claims only a row that reports itself claimable, sending a single milestone id.
        /// The milestone list is then re-read so later row fills see the new states. Only the
        /// tapped row is switched to claimed here.
        /// </summary>
        private void OnTapItem(object sender, ListViewItemEventArgs e)
        {
            PopupCareerRewardComp.CareerRewardsView itemView = e.DisplayItem as UserInterface.Popups.Race.PopupCareerRewardComp.CareerRewardsView;
            if (itemView.IsClaimable)
            {
                List<string> availableRewardsIds = new List<string>();
                // The id is read from the list as it stood before this claim, using the tapped
                // row's index.
                availableRewardsIds.Add(_milestonesList[e.ItemIndex].Id);
                _racingProgression.ClaimMilestoneReward(availableRewardsIds);
                _milestonesList = _racingProgression.GetMilestones();
                itemView.SetClaimed();
            }
        }
        /// <summary>
        /// Fills a row with its milestone and the current trophy count, then decides whether it is
        /// the current milestone. That is a locked milestone that is either first or follows a
        /// claimed or available one. For example, with states Claimed, Available, Locked, Locked,
        /// only the third row is marked, because the fourth follows a locked one.
        /// </summary>
        private void OnTrophiesData(object sender, ListViewItemEventArgs e)
        {
            PopupCareerRewardComp.CareerRewardsView itemView = e.DisplayItem as UserInterface.Popups.Race.PopupCareerRewardComp.CareerRewardsView;
            
            // Falls back to the first milestone when the index is past the end, and the row is
            // then read as that first milestone; this needs at least one milestone.
            int index = e.ItemIndex;
            if (index < _milestonesList.Count)
            {
                itemView.SetContent(_milestonesList[index], _racingProgression.GetNbTrophies());
            }
            else
            {
                index = 0;
                itemView.SetContent(_milestonesList[0], _racingProgression.GetNbTrophies());
            }
            // The mark is cleared first, so a row shows it only when the checks below set it
            // again.
            itemView.SetAsCurrentMilestone(false);

            if (_milestonesList[index].State == RacingProgression.MilestoneData.MilestoneState.Locked)
            {
                // A locked first milestone has no predecessor and is always marked current.
                if ((index - 1) < 0)
                {
                    itemView.SetAsCurrentMilestone(true);
                }
                else
                {
                    if ((_milestonesList[index - 1].State == RacingProgression.MilestoneData.MilestoneState.Claimed)
                        || (_milestonesList[index - 1].State == RacingProgression.MilestoneData.MilestoneState.Available))
                    {
                        itemView.SetAsCurrentMilestone(true);
                    }
                }
			}
        }

        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }
    }
}
