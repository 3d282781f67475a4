/*
 * Shows one inbox message as a panel with a dimmed background, a title, an expiry line, a
 * scrolling HTML body, up to eight reward slots and one action button. The constructor only stores
 * the size; every child is built in Init once the view is added to the stage, so SetContent,
 * SetRewards and TestCount need Init to have run, and SetRewards and OnButton also need SetContent
 * to have set _data. SetContent fills the text, decides the button's label, visibility and
 * clickability, and fits the scroll pane into the space left above the rewards or button. The
 * button either starts an asynchronous gift claim, whose callback re-renders through SetContent,
 * or follows the message's redirection.
 */
using System;
using System.Collections.Generic;
using EngineOnline.Engine;
using Game;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Controls;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Sprite = Ixtarex.Engine.UI.Flash.Display.Sprite;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Components.Legal;
using DisplayObject = Ixtarex.Engine.UI.Flash.Display.DisplayObject;
using DisplayObjectContainer = Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer;
using Game.Data.Extensions;
using Ixtarex.Aspects;
using Aspects = Ixtarex.Aspects;

namespace UserInterface.Menus.Inbox.Components
{
    /// <summary>
    /// Its anchor bounds are fixed to the width and height given to the constructor, and every
    /// child is positioned relative to them.
    /// </summary>
    internal class InboxMessageDetailView : ContainerControl
    {
        [Aspects.FastAccess]
        public delegate void ForceRefresh();

        /// <summary>
        /// Invoked after a successful claim and before the view re-renders itself, so listeners can
        /// reload their own inbox data.
        /// </summary>
        [Aspects.FastAccess]
        public ForceRefresh OnForceRefresh;

        [Aspects.FastAccess]
        private BitmapBase _bgImage;

        [Aspects.FastAccess]
        private TextBase _title;

        [Aspects.FastAccess]
        private TextBase _desc;

        [Aspects.FastAccess]
        private TextBase _timeLabel;

        [Aspects.FastAccess]
        private ContainerControl _rewardContainer;

        [Aspects.FastAccess]
        private HorizontalLayout _rewardLayout;

        /// <summary>
        /// Always eight slots, created once in Init; SetRewards only toggles their visibility and
        /// content, so a message with more than eight gifts shows only the first eight.
        /// </summary>
        [Aspects.FastAccess]
        private List<InboxRewardDisplay> _rewardList;

        [Aspects.FastAccess]
        private FancyButton _claimButton;

        /// <summary>
        /// Set only by SetContent and read by SetRewards and OnButton, so neither of those works
        /// before a message has been shown.
        /// </summary>
        [Aspects.FastAccess]
        private InboxMessageInstance _data;

        [Aspects.FastAccess]
        private ScrollPane _scrollPane;

        /// <summary>
        /// An invisible filled rectangle whose height sets the pane's visible area; SetContent
        /// changes its height to fit the current layout.
        /// </summary>
        [Aspects.FastAccess]
        private Sprite _scrollPaneBounds;

        [Aspects.FastAccess]
        private ContainerControl _scrollPaneContent;

        [Aspects.FastAccess]
        private Sprite _scrollPaneMask;

        [Aspects.FastAccess]
        private float _width;

        /// <summary>
        /// -1 turns the override off; any other value is the number of reward slots SetRewards
        /// shows, regardless of how many gifts the message has.
        /// </summary>
        [Aspects.FastAccess]
        private int _testCount = -1;

        [Aspects.FastAccess]
        private float _height;

		public InboxMessageDetailView(float width, float height)
		{
            _width = width;
            _height = height;
            AddedToStage += Init;
        }

        /// <summary>
        /// Setting it re-runs SetRewards at once, which reads _data, so a message must already be
        /// shown.
        /// </summary>
        public int TestCount
        {
            get => _testCount;
            set
            {
                _testCount = value;
                SetRewards();
            }
        }

        public void SetContent(InboxMessageInstance data)
        {
            _data = data;

            _title.Text = data.Title;
            if (_data.BackgroundImage != "")
            {
                _bgImage.Img = "Menus/assets/png/" + _data.BackgroundImage;
            }
            else
            {
                _bgImage.Img = "Menus/assets/png/" + tle.img_event_speedcontrol;
            }

            // The height is set to the panel's height and ScaleX is then copied from ScaleY, so
            // the width scales by the same factor and the aspect ratio is kept.
            _bgImage.Height = AnchorBounds.Height;
            _bgImage.ScaleX = _bgImage.ScaleY;
            Colorize.Desaturate(_bgImage);
            Colorize.Tint(_bgImage, 0x232323, 35);
            _bgImage.Alpha = 0.45f;

            // With an empty title a fallback is chosen from the gift's message source; it stays
            // SOURCE_UNKNOWN when there are no gifts or the source is none of the three listed.
            if (data.Title == "")
            {
                string id = "menu.SOURCE_UNKNOWN";
                if (data.HasGifts)
                {
                    switch (data.GiftMessage.MessageSource)
                    {
                    case EMessageSource.HackerRedeem:
                        id = "menu.SOURCE_HACKER_REDEEM";
                        break;
                    case EMessageSource.CustomerCare:
                        id = "menu.SOURCE_CUSTOMER_CARE";
                        break;
                    case EMessageSource.CRM:
                        id = "menu.SOURCE_CRM";
                        break;
                    }
                }

                _title.Text = id.LocString();
            }

            _desc.Height = 35;
            _desc.HtmlText = data.Text;

            // Counts only the message's real gifts and ignores TestCount; this count alone decides
            // the button state below.
            int numRewards = data.HasGifts ? data.GiftMessage.Gifts.Count : 0;
            SetRewards();

            // Reset on every call because an earlier message, or OnButton during a claim, may have
            // left the button hidden or disabled.
            _claimButton.Visible = true;
            _claimButton.interactable = true;
            TextBase text = _claimButton.additionalContent.GetChildByName("Label") as TextBase;
            // Worked cases: with 3 unclaimed gifts the rewards show and the label is CLAIM; with 3
            // claimed gifts and an empty redirection and video the button is hidden, while with a
            // redirection it stays visible as a disabled CLAIMED; with no gifts it reads LEARN
            // MORE.
            if (numRewards == 0 || data.IsClaimed)
            {
                _rewardContainer.Visible = false;
                text.Text = "menu.LEARN_MORE".LocString();
                if (_data.Redirection == "" && _data.Video == "")
                {
                    _claimButton.Visible = false;
                }

                if (numRewards != 0 && data.IsClaimed)
                {
                    text.Text = "menu.CLAIMED".LocString();
                    _claimButton.interactable = false;
                }
                else
                {
                    // Reached only for messages without gifts, where the legal manager can still
                    // hide the learn-more button.
                    LegalManagerComponent legalManagerComponent = Stage.World.GetGlobalComponent<LegalManagerComponent>();
					if (legalManagerComponent.IsForbiddenPersonalInfomation())
					{
						_claimButton.Visible = false;
					}
                }
            }
            else
            {
                _rewardContainer.Visible = true;
                text.Text = "menu.CLAIM".LocString();
            }

            DateTime currentTime = ServerTime.Now;
            TimeSpan diff = TimeSpan.Zero;
            // A positive difference means the message has not expired yet; the label text is still
            // formatted when it has, but then stays hidden.
            diff = data.ExpirationDate - currentTime;
            if (diff.TotalMilliseconds > 0.0)
            {
                _timeLabel.Visible = true;
            }
            else
            {
                _timeLabel.Visible = false;
            }

            _timeLabel.Text = "menu.EXPIRES".LocString(TextUtilities.FormatChatTime(Time.FromMilliseconds((float)diff.TotalMilliseconds)));

            // Each new message starts scrolled to the top.
            _scrollPane.PositionRatioY = 0;

            // The pane runs from 20 below the expiry label to 20 above the lowest visible element.
            // With an 800 high panel, top is 77 + 30 + 20 = 127; with rewards showing at Y 535,
            // bottom is 800 - 535 + 20 = 285, giving 388. With only the button at Y 705 it would
            // be 558. When neither is visible the previous height is kept.
            if (_claimButton.Visible || _rewardContainer.Visible)
            {
                DisplayObject btm = (_rewardContainer.Visible) ? _rewardContainer : _claimButton;
                float top = _timeLabel.Y + _timeLabel.Height + 20;
                float bottom = AnchorBounds.Height - btm.Y + 20;
                float ht = AnchorBounds.Height - top - bottom;
                _scrollPaneBounds.Height = ht;
                _scrollPaneMask.Height = ht;
                _scrollPane.Bounds = _scrollPaneBounds;
            }
        }

        /// <summary>
        /// Slot i is shown when i is below the gift count with the test override off, or below
        /// TestCount with it on. For example, TestCount 5 with 2 gifts fills slots 0 and 1 with the
        /// real gifts, repeats gift 0 in slots 2 to 4 and hides 5 to 7.
        /// </summary>
        private void SetRewards()
        {
            //* rewards
            int numRewards = _data.HasGifts ? _data.GiftMessage.Gifts.Count : 0;
            for (int i = 0; i < _rewardList.Count; i++)
            {
                InboxRewardDisplay reward = _rewardList[i];

                if ((i < numRewards && _testCount == -1) || (_testCount != -1 && i < _testCount))
                {
                    reward.Visible = true;
                    if (i < _data.GiftMessage.Gifts.Count)
                    {
                        reward.SetContent(_data.GiftMessage.Gifts[i].TokenId.ToToken(),
                            _data.GiftMessage.Gifts[i].Quantity);
                    }
                    else
                    {
                        reward.SetContent(_data.GiftMessage.Gifts[0].TokenId.ToToken(), //test
                            _data.GiftMessage.Gifts[0].Quantity);
                    }
                }
                else
                {
                    reward.Visible = false;
                }
            }

            // Automatic spacing is used only for more than five real gifts; otherwise the fixed
            // negative spacing from Init applies.
            _rewardLayout.AutoHSpacing = (numRewards > 5) && _testCount == -1;
            _rewardLayout.UpdateLayout();
        }

        /// <summary>
        /// The order of construction matters: the expiry label is placed before CreateScrollPane
        /// reads its position, and the claim button is placed before the reward container, whose Y
        /// is derived from the button's Y.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            _bgImage = new BitmapBase();
            _bgImage.Img = "Menus/assets/png/" + tle.img_event_speedcontrol;
            _bgImage.Height = AnchorBounds.Height;
            _bgImage.ScaleX = _bgImage.ScaleY;
            Colorize.Desaturate(_bgImage);
            Colorize.Tint(_bgImage, 0x232323, 35);
            _bgImage.Alpha = 0.45f;
            AddChild(_bgImage);

            // The background is scaled by height only and can come out wider than the panel, so
            // this rectangle clips it to the panel's bounds.
            RectangleSprite mask = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1f);
            AddChild(mask);
            _bgImage.Mask = mask;

            //* header
            _title = new TextBase();
            _title.Name = "_message";
            _title.Width = AnchorBounds.Width;
            _title.Height = 50;
            _title.FontName = "rajdhani_semibold";
            _title.Align = TextFormatAlign.Center;
            _title.VAlign = TextFormatVAlign.Middle;
            _title.TextColor = 0xFFFFFF;
            _title.FontSize = 40;
            _title.Multiline = false;
            _title.MouseEnabled = false;
            _title.Y = 25;
            _title.AntiSpillType = AntiSpillType.None;
            AddChild(_title);

            _timeLabel = new TextBase();
            _timeLabel.Name = "_timeLabel";
            _timeLabel.Width = 300;
            _timeLabel.Height = 30;
            _timeLabel.FontName = "rajdhani_semibold";
            _timeLabel.Align = TextFormatAlign.Center;
            _timeLabel.VAlign = TextFormatVAlign.Middle;
            _timeLabel.TextColor = 0x94969A;
            _timeLabel.FontSize = 26;
            _timeLabel.AntiSpillType = AntiSpillType.None;
            _timeLabel.Multiline = false;
            _timeLabel.MouseEnabled = false;
            _timeLabel.Text = "EXPIRES: 30 DAYS";
            AddChild(_timeLabel);

            // Centered horizontally: half the panel's width minus half of the fixed 300 label
            // width.
            _timeLabel.X = AnchorBounds.Width * 0.5f - (_timeLabel.Width * 0.5f);
            _timeLabel.Y = _title.Y + _title.Height + 2;

            // The body is 50 narrower than the panel and sits at X 25 inside the content, leaving
            // 25 on each side; the pane itself gets 10 more than that.
            float scrollPaneWidth = AnchorBounds.Width - 50;

            CreateScrollPane(scrollPaneWidth + 10);

            //* CLAIM
            _claimButton = MenuUtils.CreateNineSliceButton(300, 75, "Menus/assets/png/" + common.btn_generique_green, "menu.CLAIM".LocString());
            AddChild(_claimButton);

            // The button is anchored 20 above the panel's bottom edge, and the reward block is
            // stacked above it.
            _claimButton.Y = AnchorBounds.Height - _claimButton.Height - 20;
            _claimButton.X = AnchorBounds.Width * 0.5f - (_claimButton.Width * 0.5f);
            _claimButton.onClick += OnButton;

            _desc = new TextBase();
            _desc.Name = "_message";
            _desc.Width = scrollPaneWidth;
            _desc.Height = 35;
            _desc.FontName = "rajdhani_semibold";
            _desc.Align = TextFormatAlign.Center;
            _desc.VAlign = TextFormatVAlign.Top;
            _desc.TextColor = 0xFFFFFF;
            _desc.FontSize = 30;
            _desc.AntiSpillType = AntiSpillType.None;
            _desc.Multiline = true;
            _desc.MouseEnabled = false;
            _desc.X = 25;
            _desc.StyleSheet = TextColors.GetInboxStyleSheet(35, 40, 42);

            _scrollPaneContent.AddChild(_desc);
            _scrollPane.ScrollHorizontally = false;
            _scrollPane.ScrollVertically = true;

            _rewardContainer = new ContainerControl();
            _rewardContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width - 30, 150f);
            AddChild(_rewardContainer);
            _rewardContainer.X = 20f;
            // The 150 high reward block ends 20 above the button, and SetContent uses that gap
            // when it sizes the scroll pane.
            _rewardContainer.Y = _claimButton.Y - _rewardContainer.AnchorBounds.Height - 20;

            //* REWARDS
            TextBase rewardLabel = new TextBase();
            rewardLabel.Name = "rewardLabel";
            rewardLabel.Width = _rewardContainer.AnchorBounds.Width;
            rewardLabel.Height = 35;
            rewardLabel.FontName = "rajdhani_semibold";
            rewardLabel.Align = TextFormatAlign.Center;
            rewardLabel.VAlign = TextFormatVAlign.Middle;
            rewardLabel.TextColor = 0x9FFEA3;
            rewardLabel.FontSize = 30;
            rewardLabel.AntiSpillType = AntiSpillType.None;
            rewardLabel.Multiline = false;
            rewardLabel.MouseEnabled = false;
            rewardLabel.Text = "menu.YOUR_REWARDS".LocString();
            _rewardContainer.AddChild(rewardLabel);

            // An inner container, placed below the heading label, holds the slots so that the
            // horizontal layout arranges only the slots.
            ContainerControl rewardContainer = new ContainerControl();
            rewardContainer.AnchorBounds = new Rectangle(0, 0, _rewardContainer.AnchorBounds.Width, _rewardContainer.AnchorBounds.Height);
            rewardContainer.Y = rewardLabel.Height;
            _rewardContainer.AddChild(rewardContainer);
            _rewardList = new List<InboxRewardDisplay>();
            for (int i = 0; i < 8; i++)
            {
                InboxRewardDisplay reward = new InboxRewardDisplay();
                _rewardList.Add(reward);

                rewardContainer.AddChild(reward);
            }

            _rewardLayout = new HorizontalLayout();
            _rewardLayout.HAnchor = HorizontalAnchor.Center;
            _rewardLayout.VAnchor = VerticalAnchor.Middle;
            // The negative spacing makes neighbouring slots overlap by 15.
            _rewardLayout.HSpacing = -15;
            _rewardLayout.Container = rewardContainer;
        }

        /// <summary>
        /// Messages with gifts go to the claim; otherwise a redirection of a known type is handled
        /// inside the game, and any other redirection opens the browser, preferring the video
        /// address when there is one.
        /// </summary>
        private void OnButton()
        {
            if (_data.GiftMessage != null && _data.HasGifts)
            {
                // The button is disabled before the asynchronous claim starts so that repeated
                // clicks cannot send a second claim while the first is still pending.
                _claimButton.interactable = false;
                MoreAsync.FireAndForgetTask(Stage.World.GetInboxProfile().ClaimGifts(_data.ID, OnClaim));
            }
            else
            {
                if (!string.IsNullOrEmpty(_data.Redirection))
                {
                    RedirectData redirect = new RedirectData(_data.Redirection);
                    if(redirect.IsValidType)
                        UserInterface.Utilities.Redirector.Redirect(redirect);
                    else
                    EngineOnline.Engine.BrowserExtensions.GetBrowser(Stage.World).OpenUrl(_data.Video == "" ? _data.Redirection : _data.Video, true);
                }
            }
        }

        /// <summary>
        /// On success, listeners are told to refresh first; the view re-renders itself only while
        /// it is still on a stage and an inbox menu is on the menu stack, because the asynchronous
        /// claim may finish after the menu has closed.
        /// </summary>
        private void OnClaim(bool success, InboxMessageInstance message)
        {
            if (success)
            {
                OnForceRefresh?.Invoke();
                if (Stage != null)
                {
                    RootManager rootMgr = DisplayObjectUtilities.GetRoot(Stage);
                    if (rootMgr != null)
                    {
                        if(rootMgr.MenuStack.GetMenuByType(typeof(InboxMenu)) != null)
                        {
                            SetContent(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The pane starts 20 below the expiry label and reaches the panel's bottom edge. With an
        /// 800 high panel and scrollpaneY of 127, the bounds and the mask are both 673 high until
        /// SetContent shrinks them. The content container added here is where Init puts the body
        /// text.
        /// </summary>
        private void CreateScrollPane(float width)
        {
            float scrollpaneY = _timeLabel.Y + _timeLabel.Height + 20; //* y within container

            _scrollPane = new ScrollPane();
            AddChild(_scrollPane);

            // Create the scroll pane bounds
            _scrollPaneBounds = new Sprite();
            _scrollPaneBounds.Graphics.BeginFill(0);
            _scrollPaneBounds.Graphics.DrawRect(0, 0, width, AnchorBounds.Height - scrollpaneY);
            _scrollPaneBounds.Graphics.EndFill();
            // Alpha 0 keeps the rectangle invisible while it still defines the pane's area.
            _scrollPaneBounds.Alpha = 0;
            _scrollPaneBounds.Name = "bounds";
            _scrollPane.AddChild(_scrollPaneBounds);
            _scrollPane.Bounds = _scrollPaneBounds;

            // Create the scroll pane content
            _scrollPaneContent = new ContainerControl();
            _scrollPaneContent.Name = "content";
            _scrollPane.AddChild(_scrollPaneContent);
            _scrollPane.Content = _scrollPaneContent;
            _scrollPane.ScrollHorizontally = false;
            _scrollPane.Y = scrollpaneY;

            // Create the scroll pane mask
            _scrollPaneMask = new Sprite();
            _scrollPaneMask.Graphics.BeginFill(0);
            // The mask is 5 wider than the bounds, so content at the pane's right edge is not cut
            // off early.
            _scrollPaneMask.Graphics.DrawRect(0, 0, width + 5, AnchorBounds.Height - scrollpaneY);
            _scrollPaneMask.Graphics.EndFill();
            _scrollPaneMask.Name = "scrollPaneMask";
            // The mask is a child of the pane, so it sits at the pane's origin to line up with the
            // pane's visible area.
            _scrollPaneMask.Y = 0;

            _scrollPane.AddChild(_scrollPaneMask);
            _scrollPane.Mask = _scrollPaneMask;
        }

    }
}
