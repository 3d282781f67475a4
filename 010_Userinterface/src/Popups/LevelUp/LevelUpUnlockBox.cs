/*
 * A popup box shows a row of reward or unlock items in a scrolling list inside a titled window,
 * with a footer holding a continue button, either as a level-up recap or as a purchase recap. The
 * constructor only stores the mode and hooks stage events, and the layout is built in Init once
 * the box is added to the stage, so SetContent and StartAnimation need that to have happened. A
 * SetContent overload stores one data source and sets the item count. The list then calls
 * OnItemData for each visible item, which picks a source by a fixed priority. StartAnimation
 * slides the list in from the right while fading it in, then raises OnAnimationDone.
 */
using Game;
using Game.Components;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.PlayerProfile;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups.LevelUp
{
    public class LevelUpUnlockBox : ContainerControl
    {

        public delegate void AnimationDone();
        /// <summary>
        /// Raised from the tween's completion callback, and only when a handler is attached.
        /// </summary>
        public AnimationDone OnAnimationDone;

        public enum RecapBoxMode
        {
            levelUp, IAPRecap
        }

        // PRIVATE VARS
        private RectangleSprite _footerBg;
        private TextBase _rewardsLabel;
        private FancyButton _continueButton;
        private List<PlayerProfileComponent.ILevelUpInfo> _data;
        private TopBarWindow _window;
        private ContainerControl _footerContainer;
        private ScrollingList _unlockList;
        private TextBase _thanksText;
        private Tween _animIn;
        /// <summary>
        /// Height kept free at the bottom of the window content for the footer and subtracted from
        /// the list area.
        /// </summary>
        private static readonly float _footerHeight = 150f;
        /// <summary>
        /// Negative spacing makes neighbouring items overlap by 50 units, and the centering math in
        /// SetContent counts it.
        /// </summary>
        private static readonly float _itemsSpacing = -50f;

        /// <summary>
        /// Each of the next three sources is consulted in OnItemData only when it is non-null.
        /// </summary>
        BaseTokenTable _raceChapterData;
        ITokenTable _tokenList;
        IReadOnlyList<BundleItem> _bundleData;

        RecapBoxMode _recapMode;

        /// <summary>
        /// Reads through _window, so it fails before Init has built the window.
        /// </summary>
        public FancyButton CloseButton
        {
            get
            {
                return _window.closeButton;
            }
        }

        public FancyButton ContinueButton
        {
            get
            {
                return _continueButton;
            }
        }

        public TopBarWindow Window { get { return _window; } }

        /// <summary>
        /// Nothing visual is created here; the fields stay null until AddedToStage runs Init.
        /// </summary>
        public LevelUpUnlockBox(RecapBoxMode recapMode = RecapBoxMode.levelUp)
        {
            _recapMode = recapMode;
            this.AddedToStage += Init;
            this.RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;
            // Drops the stage-wide touch handler added by the SetContent overloads, so the stage
            // stops calling into a box that is gone.
            Stage.CaptureTouchBegin -= OnStopScroll;
        }

        private void Init(object sender, EventArgs e)
        {
            // Unhooked first so the layout is built only once, even if the box is added to a stage
            // again.
            AddedToStage -= Init;
            Rectangle viewPort = this.LocalViewport;

            _window = new TopBarWindow(MenuString.REWARDS.LocString(), TopBarWindow.Style.MediumMenu);
            AddChild(_window);
            // The box takes the window's bounds so its size matches the window.
            AnchorBounds = _window.AnchorBounds;

            _footerContainer = new ContainerControl();
            // The footer spans the full content width and is pinned to the bottom-right of its
            // parent.
            _footerContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeight);
            _footerContainer.AnchorReference = AnchorReference.Parent;
            _footerContainer.HAnchor = HorizontalAnchor.RIGHT;
            _footerContainer.VAnchor = VerticalAnchor.BOTTOM;
            _window.content.AddChild(_footerContainer);

            _footerBg = new RectangleSprite(_footerContainer.AnchorBounds, Color32.Black, Color32.Black);
            _footerBg.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeight);
            _footerBg.Alpha = 0.5f;
            _footerContainer.AddChild(_footerBg);

            _continueButton = MenuUtils.CreateNineSliceButton(320, 80, "Menus/assets/png/" + common.btn_generique_green, MenuString.CONTINUE.LocString(), 40, 0x3A3532);
            _footerContainer.AddChild(_continueButton);

            HorizontalLayout itemLayout = new HorizontalLayout();
            itemLayout.HSpacing = _itemsSpacing;

            itemLayout.HAnchor = HorizontalAnchor.CENTER;
            itemLayout.VAnchor = VerticalAnchor.CENTER;

            Rectangle outerBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width - 45f, _window.content.AnchorBounds.Height - _footerHeight);
            Rectangle innerbounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _footerHeight);

            // The mask covers the content area above the footer so scrolled items are clipped, and
            // it ignores input so touches reach the items.
            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _footerHeight), Color32.Black, Color32.Black);
            mask.MouseEnabled = mask.MouseChildren = false;

            _unlockList = new ScrollingList(typeof(LevelunlockItem))
            {
                Layout = itemLayout,
                InnerBounds = outerBounds,
                OuterBounds = innerbounds,
                Mask = mask
            };
            _unlockList.X = 20;
            // Centres the list vertically in the whole content area: content height 600 and footer
            // 150 give a list height of 450, so Y = 300 - 225 = 75.
            _unlockList.Y = (_window.content.AnchorBounds.Height * 0.5f) - (outerBounds.Height * 0.5f);
            _unlockList.ItemData += this.OnItemData;
            // Kept invisible until StartAnimation fades it in.
            _unlockList.Alpha = 0;


            _unlockList.AddChild(mask);
            _window.content.AddChild(_unlockList);


            // Purchase recap adds a thanks heading at Y 50, hides the close button so Continue is
            // the only exit, retitles the window and pushes the list 90 units lower.
            if (_recapMode == RecapBoxMode.IAPRecap)
            {
                _thanksText = new TextBase
                {
                    Name = "amountBluePrintLabel",
                    FontSize = 70,
                    Width = _window.content.AnchorBounds.Width,
                    Height = 80,
                    AntiSpillType = AntiSpillType.None,
                    FontName = "rajdhani_semibold",
                    TextColor = 0xB6EFFF,
                    Filters = TextColors.LightBlueShadow,
                    Align = TextFormatAlign.CENTER,
                    VAlign = TextFormatVAlign.CENTER,
                    MouseEnabled = false,
                    Text = MenuString.THANKS_FOR_PURCHASE.LocString()
                };
                _thanksText.Y = 50;
                _thanksText.Multiline = false;

                _window.content.AddChild(_thanksText);

                _window.closeButton.Visible = false;
                _window.SetTitle(MenuString.SUCCESSFUL_PURCHASE.LocString());
                _unlockList.Y = (_window.content.AnchorBounds.Height * 0.5f) - (outerBounds.Height * 0.5f) + 90f;

                _window.TopBarBgPath = "Menus/assets/png/" + common.img_title_band_reward;
                // Adding the existing title to the top bar again moves it to the top of the bar's
                // children, above the newly set band background.
                _window.topBar.AddChild(_window.topBar.GetChildByName("title"));
            }

            // Runs after the footer exists, because the button is positioned from the footer
            // background's size.
            AlignAssets();
        }

        public void StartAnimation()
        {
            float posX = _unlockList.X;
            // Starts the list one item width per item to the right: X 20 with 3 items of width 200
            // starts it at 620, and it tweens back to 20.
            _unlockList.X = (_unlockList.X + (_unlockList.ItemCount * LevelunlockItem._Width));
            // Tweens x back to the saved position and alpha to 1 with a quartic ease-out, and
            // hands completion to OnAnimBoxComplete.
            _animIn = Tween.To(_unlockList, 570f, new TweenProperties(new
            {
                x = posX,
                alpha = 1f,
            }, 100f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
            {
                OnComplete = OnAnimBoxComplete
            });
        }

        private void OnAnimBoxComplete(object sender)
        {
            OnAnimationDone?.Invoke();
        }

        public void SetContent(IReadOnlyList<BundleItem> data)
        {
            _bundleData = data;
            // Setting the count makes the list request each item through OnItemData.
            _unlockList.ItemCount = _bundleData.Count;

            // block the scrolling when the item is representing less than 5 items
            if (_bundleData.Count < 5)
            {
                _unlockList.StopMoving();
                // Each touch start anywhere on the stage stops list motion, so a short row stays
                // where it is centred.
                Stage.CaptureTouchBegin += OnStopScroll;
                int itemCount = _unlockList.ItemCount;
                // Centres the row in the content: width 1000 with 3 items of width 200 gives a row
                // of 600 - 100 = 500, so X = 500 - 250 = 250.
                _unlockList.X = (_window.content.AnchorBounds.Width * 0.5f) - (((itemCount * LevelunlockItem._Width) + ((itemCount - 1) * (_unlockList.Layout as HorizontalLayout).HSpacing)) * 0.5f);
            }
        }

        public void SetContent(ITokenTable data)
        {
            _tokenList = data;
            // Same scroll blocking and centering as the bundle overload, fed from a token table.
            _unlockList.ItemCount = data.Count;

            // block the scrolling when the item is representing less than 5 items
            if (data.Count < 5)
            {
                _unlockList.StopMoving();
                Stage.CaptureTouchBegin += OnStopScroll;
                int itemCount = _unlockList.ItemCount;
                _unlockList.X = (_window.content.AnchorBounds.Width * 0.5f) - (((itemCount * LevelunlockItem._Width) + ((itemCount - 1) * (_unlockList.Layout as HorizontalLayout).HSpacing)) * 0.5f);
            }
        }

        public void SetContent(BaseTokenTable data)
        {
            _raceChapterData = data;
            // Same scroll blocking and centering as the bundle overload, fed from a race chapter
            // table.
            _unlockList.ItemCount = data.Count;

            // block the scrolling when the item is representing less than 5 items
            if (data.Count < 5)
            {
                _unlockList.StopMoving();
                Stage.CaptureTouchBegin += OnStopScroll;
                int itemCount = _unlockList.ItemCount;
                _unlockList.X = (_window.content.AnchorBounds.Width * 0.5f) - (((itemCount * LevelunlockItem._Width) + ((itemCount - 1) * (_unlockList.Layout as HorizontalLayout).HSpacing)) * 0.5f);
            }
        }


        private void OnStopScroll(object sender, TouchEventArgs touchEvent)
        {
            _unlockList.StopMoving();
        }

        /// <summary>
        /// Unlike the other overloads, this one neither blocks scrolling nor recentres the row.
        /// </summary>
        public void SetContent(List<PlayerProfileComponent.ILevelUpInfo> data)
        {
            _data = data;
            _unlockList.ItemCount = _data.Count;
        }

        private void OnItemData(object sender, ListViewItemEventArgs e)
        {
            LevelunlockItem item = e.DisplayItem as LevelunlockItem;

            // With level-up data set, an index past its end shows the first entry instead of
            // reading out of range.
            if (_data != null && e.ItemIndex >= _data.Count)
            {
                // The item's async content load is started but not awaited.
                item.SetContent(_data[0]).FireAndForgetTask();
            }
            else
            {

                // Priority is token list, then race chapter table, then bundle, then level-up
                // data, so whichever source was set first in that order wins if several were set.
                if (_tokenList != null)
                {
                    item.SetContent(_tokenList[e.ItemIndex]);
                }
                else if (_raceChapterData != null)
                {
                    item.SetContent(_raceChapterData[e.ItemIndex]);
                }
                else if (_bundleData != null)
                {
                    item.SetContent(_bundleData[e.ItemIndex]);
                }
                else
                {
                    // Reached only when no other source is set, so it relies on _data having been
                    // set.
                    item.SetContent(_data[e.ItemIndex]).FireAndForgetTask();
                }

            }
        }

        private void AlignAssets()
        {
            // Centres the button in the footer: with footer height 150 and button height 80, Y =
            // footer Y + 75 - 40, which is 35 units down.
            _continueButton.X = (_footerBg.Width * 0.5f) - (_continueButton.Width * 0.5f);
            _continueButton.Y = _footerBg.Y + (_footerBg.Height * 0.5f) - (_continueButton.Height * 0.5f);
        }
    }
}
