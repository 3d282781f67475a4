/*
 * Shows one inbox message as a panel with a dimmed background picture, a title, an expiry label, a
 * tappable image and a vertically scrolling description. The constructor only records the panel
 * size. The child controls are built in Init when the view is first added to the stage, so
 * SetContent must run after that because it writes straight into those children. SetContent fills
 * the children from an InboxMessageInstance and starts the image load, and OnDoneLoading places
 * the image once loading finishes. Tapping the image opens the message's video link, or its
 * redirection link when the video is empty.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using UserInterface.Assets;
using System;
using Game;
using Game.Utils;

namespace UserInterface.Menus.Inbox.Components
{
    public class InboxMessageWithVideoView : ContainerControl, IFastAccess
    {
        UserInterface.Controls.BitmapBase _bgImage;
        UserInterface.Controls.TextBase _title;
        UserInterface.Controls.TextBase _desc;

        // rewards
        UserInterface.Controls.TextBase _timeLabel;
        ContainerControl _rewardContainer;
        VerticalLayout _rewardLayout;
        ImageLoader _imageLoader;
        /// <summary>
        /// Image width in pixels, used both for the loader's rectangle and for centering the image
        /// in OnDoneLoading.
        /// </summary>
        int _imageWidth = 700;

        // data
        InboxMessageInstance _data;
        ScrollPane _scrollPane;
        Sprite _scrollPaneBounds;
        ContainerControl _scrollPaneContent;

        private float _width;
        private float _height;

        public InboxMessageWithVideoView(float width, float height)
        {
            _width = width;
            _height = height;

            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Destroy removes its own subscription, which is why Init subscribes it again when an
        /// already built view is re-added. It also drops a pending image-load handler.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;
            _imageLoader.DoneLoading -= OnDoneLoading;
        }

        /// <summary>
        /// Only toggles visibility, so the children and subscriptions stay in place and the view
        /// can be shown again with new content.
        /// </summary>
        public override void Hide()
        {
            Visible = false;
        }

        public void SetContent(InboxMessageInstance data)
        {
            _data = data;
            _title.Text = data.Title;

            // Clears the description and restores its initial 35 px height before the new text
            // goes in, so the height from the previous message is not carried over.
            _desc.Text = "";
            _desc.Height = 35f;
            _desc.Text = data.Text;

            // The handler is attached before ImagePath is set so the completion is not missed.
            // OnDoneLoading detaches it again, making it one-shot per load.
            _imageLoader.DoneLoading += OnDoneLoading;
            _imageLoader.ImagePath = data.Image;

            // set background image
            if (_data.BackgroundImage != "")
            {
                _bgImage.Img = "Menus/assets/png/" + _data.BackgroundImage;
            }
            else
            {
                _bgImage.Img = "Menus/assets/png/" + UserInterface.Assets.tle.img_event_speedcontrol;
            }
            
            // Gives the newly assigned picture the same desaturate, tint and 0.45 alpha treatment
            // as in Init.
            UserInterface.Utilities.Colorize.Desaturate(_bgImage);
            UserInterface.Utilities.Colorize.Tint(_bgImage, 0x232323, 35);
            _bgImage.Alpha = 0.45f;

            var serverTime = Game.Utils.ServerTime.Now;
            var diffTime = TimeSpan.Zero; //fake value

            // Time left until expiry. For example, an expiration two hours after server time gives
            // 7,200,000 ms, and the label is shown.
            diffTime = data.ExpirationDate - serverTime;

            // A zero or negative remainder hides the label. The text below is still formatted from
            // that value.
            if (diffTime.TotalMilliseconds > 0)
            {
                _timeLabel.Visible = true;
            }
            else
            {
                _timeLabel.Visible = false;
            }

            _timeLabel.Text = "menu.EXPIRES".LocString(UserInterface.Utilities.TextUtilities.FormatChatTime(Time.FromMilliseconds((float)diffTime.TotalMilliseconds)));

            // Scrolls the description back to the top for the new message.
            _scrollPane.PositionRatioY = 0f;           
        }

        /// <summary>
        /// Centers the loaded image horizontally and fixes it at Y 125. For a panel 800 wide, X =
        /// 400 - 350 = 50.
        /// </summary>
        void OnDoneLoading(object sender, ImageLoadingResult result)
        {
            _imageLoader.DoneLoading -= OnDoneLoading;
            _imageLoader.X = AnchorBounds.Width * 0.5f - _imageWidth * 0.5f;
            _imageLoader.Y = 125;
        }

        /// <summary>
        /// A non-null background means the children were already built on an earlier stage add. In
        /// that case only the Destroy subscription that Destroy removed is restored.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            if (_bgImage != null)
            {
                RemovedFromStage += Destroy;
                return;
            }

            // All later layout derives from these bounds, built from the constructor's width and
            // height.
            AnchorBounds = new Rectangle(0f, 0f, _width,_height);

            _bgImage = new UserInterface.Controls.BitmapBase();
            _bgImage.Img = "Menus/assets/png/" + UserInterface.Assets.tle.img_event_speedcontrol;
            // Fits the picture to the panel height and copies ScaleY to ScaleX so the aspect ratio
            // is kept.
            _bgImage.Height = AnchorBounds.Height;
            _bgImage.ScaleX = _bgImage.ScaleY;
            UserInterface.Utilities.Colorize.Desaturate(_bgImage);
            UserInterface.Utilities.Colorize.Tint(_bgImage, 0x232323, 35);
            _bgImage.Alpha = 0.45f;
            AddChild(_bgImage);

            // A panel-sized rectangle used as the background's mask clips the picture to the
            // panel.
            var mask = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1.0f);
            AddChild(mask);
            _bgImage.Mask = mask;

            _title = new UserInterface.Controls.TextBase
            {
                Name = "_title",
                Width = AnchorBounds.Width,
                Height = 70,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                TextColor = 0xFFFFFF,
                FontSize = 50,
                Multiline = false,
                MouseEnabled = false,
                Y = 15,
                AntiSpillType = AntiSpillType.None,        
        };
        
            AddChild(_title);

            // Created with an empty path. SetContent supplies the real image later.
            _imageLoader = new ImageLoader("", new Rectangle(0, 0, _imageWidth, 232));
            _imageLoader.TouchTap += OnTapImage;
            AddChild(_imageLoader);

            // Must run before the description is created, since the description is added to the
            // scroll pane's content container.
            CreateScrollPane(AnchorBounds.Width - 40);

            _desc = new UserInterface.Controls.TextBase
            {
                Name = "_desc",
                Width = AnchorBounds.Width - 50,
                Height = 35,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Top,
                TextColor = 0xFFFFFF,
                FontSize = 30,
                AntiSpillType = AntiSpillType.ReduceFont,
                Multiline = true, 
                MouseEnabled = false,
                X = 25,
                StyleSheet = UserInterface.Config.TextColors.GetInboxStyleSheet(35, 40, 42)
        };

            _scrollPaneContent.AddChild(_desc);

            _scrollPane.ScrollHorizontally = false;
            _scrollPane.ScrollVertically = true;
            // Y 395 matches the top of the scroll mask, which CreateScrollPane places at 435 - 40.
            _scrollPane.Y = 395;

            _timeLabel = new UserInterface.Controls.TextBase
            {
                Name = "_timeLabel",
                Width = 300,
                Height = 30,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                TextColor = 0x94969A,
                FontSize = 26,
                AntiSpillType = AntiSpillType.None,
                Multiline = false,
                MouseEnabled = false,
                Text = "EXPIRES: 30 DAYS"
            };

            AddChild(_timeLabel);
            // Centers the label and tucks it 5 px under the title's bottom edge. For a panel 800
            // wide, X = 400 - 150 = 250, and Y = 15 + 70 - 5 = 80.
            _timeLabel.X = AnchorBounds.Width * 0.5f - _timeLabel.Width * 0.5f;
            _timeLabel.Y = _title.Y + _title.Height-5;
        }

        /// <summary>
        /// Builds the scroll pane from an invisible bounds rectangle that sets the viewport and a
        /// content container. The mask starts 40 px above 435 and is 40 px taller than the bounds,
        /// so it reaches the panel bottom. For a panel 1000 high, the bounds are 565 high and the
        /// mask is 605 high at Y 395.
        /// </summary>
        void CreateScrollPane(float width)
        {
            _scrollPane = new ScrollPane();
            AddChild(_scrollPane);

            var currentHeight = 435;

            _scrollPaneBounds = new Sprite();
            _scrollPaneBounds.Graphics.BeginFill(0x000000);
            _scrollPaneBounds.Graphics.DrawRect(0, 0, width, AnchorBounds.Height - currentHeight);
            _scrollPaneBounds.Graphics.EndFill();
            _scrollPaneBounds.Alpha = 0;
            _scrollPaneBounds.Name = "bounds";
            _scrollPane.AddChild(_scrollPaneBounds);
            _scrollPane.Bounds = _scrollPaneBounds;

            _scrollPaneContent = new ContainerControl();
            _scrollPaneContent.Name = "content";
            _scrollPane.AddChild(_scrollPaneContent);
            _scrollPane.Content = _scrollPaneContent;
            _scrollPane.ScrollHorizontally = false;

            var mask = new Sprite();
            mask.Graphics.BeginFill(0x000000);
            mask.Graphics.DrawRect(0, 0, width, AnchorBounds.Height - currentHeight + 40);
            mask.Graphics.EndFill();
            mask.Name = "scrollPaneMask";
            mask.Y = currentHeight - 40;
            AddChild(mask);
            _scrollPane.Mask = mask;
        }

        /// <summary>
        /// An empty Video string falls back to the Redirection link.
        /// </summary>
        void OnTapImage(object sender, TouchEventArgs touchEvent)
        {
            EngineOnline.Engine.BrowserExtensions.GetBrowser(Stage.World).OpenUrl(_data.Video == "" ? _data.Redirection : _data.Video, true);
        }
    }
}
