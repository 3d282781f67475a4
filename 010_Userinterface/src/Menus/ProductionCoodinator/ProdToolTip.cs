/*
 * Shows a speech-bubble tooltip for a production token, built once by Init and refilled by
 * SetContent each time a token is shown. SetContent fills the name, production time, building text
 * or description, and up to four recipe items, then resizes the background, shadow and pointer to
 * fit. SetPos reads the size that SetContent leaves in AnchorBounds, so it belongs after
 * SetContent; it places the bubble above a ProdCoordinatorToken and keeps it inside the parent's
 * viewport. Tapping the find button raises OnRedirect and then redirects to the token last passed
 * to SetContent.
 */
using System;
using System.Collections.Generic;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Widgets;
using Game.Data;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Filters;

namespace UserInterface.Menus.ProductionCoodinator
{
    public class ProdToolTip : ContainerControl
    {
        public delegate void Redirect();
        /// <summary>
        /// Called from OnTouchFind just before the redirect, so listeners can react first, for
        /// example by closing the tooltip.
        /// </summary>
        public Redirect OnRedirect;

        private NineSliceSprite _bg;
        private NineSliceSprite _shadow;
        private BitmapBase _point;
        private FancyButton _findButton;
        private TextBase _tokenName;
        private TextBase _buildingName;
        private TextBase _toolDesc;
        private BitmapBase _timeIcon;
        private TextBase _timeLabel;
        private HorizontalLayout _recipeLayout;
        private ContainerControl _recipeContainer;
        private ContainerControl _header;
        private List<ProdRecipeItem> _recipeList;

        /// <summary>
        /// Token last given to SetContent; OnTouchFind redirects to it, so a tap before any
        /// SetContent has nothing set here.
        /// </summary>
        private Token _data;

        private const float _shadowDistance = 15;
        /// <summary>
        /// Height used when the token has recipe items; without recipes SetContent uses 175.
        /// </summary>
        private const float _bubbleWithRecipeHeight = 370;
        /// <summary>
        /// Besides the gap between bubble and token, this also sets the recipe spacing and the
        /// timer icon's requested size.
        /// </summary>
        private const float _toolDescMargin = 50;
        /// <summary>
        /// Both the nine-slice insets of the shadow and how much larger the shadow is than the
        /// background.
        /// </summary>
        private const float _toolDescHMargin = 30;

        public ProdToolTip()
        {
            Init();
        }

        public void SetPos(ProdCoordinatorToken item)
        {
            // Moves the token's position into this tooltip's parent space, so X and Y below are in
            // the same coordinates as the bubble; both parents must be DisplayObjects.
            Ixtarex.Engine.Vector2 SceneCoordinates = (item.Parent as DisplayObject).LocalToGlobal(new Ixtarex.Engine.Vector2(item.X, item.Y));
            SceneCoordinates = (Parent as DisplayObject).GlobalToLocal(SceneCoordinates);
            // Centers the bubble over the token: token at X 100 and 200 wide gives 100 + 100 -
            // 352.5 = -152.5 for the 705-wide bubble.
            this.X = SceneCoordinates.X + (item.AnchorBounds.Width * 0.5f) - (this.AnchorBounds.Width * 0.5f); //Center it
            // Puts the bubble's bottom 50 units above the token's top.
            this.Y = SceneCoordinates.Y - this.AnchorBounds.Height - _toolDescMargin;

            // Pointer X is relative to the bubble, so subtracting X keeps it aimed at the token's
            // center.
            _point.X = SceneCoordinates.X + (item.AnchorBounds.Width * 0.5f) - _point.Width * 0.5f - X; //Center it

            // Clamped at the left edge; the pointer is recomputed because X moved while the token
            // did not.
            if (this.X < (Parent as DisplayObject).LocalViewport.X)
            {
                this.X = (Parent as DisplayObject).LocalViewport.X;
                _point.X = SceneCoordinates.X + (item.AnchorBounds.Width * 0.5f) - _point.Width * 0.5f - X; //Center it
            }
            else if (this.X + this.AnchorBounds.Width > (Parent as DisplayObject).LocalViewport.X + (Parent as DisplayObject).LocalViewport.Width)
            {
                // Clamped at the right edge so the whole width stays visible; the pointer again
                // follows the token's center.
                this.X = (Parent as DisplayObject).LocalViewport.X + (Parent as DisplayObject).LocalViewport.Width - this.AnchorBounds.Width;
                _point.X = SceneCoordinates.X + (item.AnchorBounds.Width * 0.5f) - _point.Width * 0.5f - X; //Center it
            }
        }

        public void SetContent(Token data)
        {
            _data = data;

            TimeSpan time = _data.GetTimeToProduce(Stage.World);
            // Default name width used when no production time is shown.
            _tokenName.Width = _header.AnchorBounds.Width - (_findButton.X + _findButton.Width) - 165;

            // A zero production time hides the timer icon and label.
            if (time.TotalMilliseconds != 0)
            {
                _timeLabel.Visible = true;
                _timeIcon.Visible = true;
                _timeLabel.Text = TextUtilities.FormatTime(time);
                // Right-aligns the timer: 705 minus icon width minus label text width minus 25.
                _timeIcon.X = (AnchorBounds.Width - _timeIcon.Width - _timeLabel.TextWidth - 25);
                // Works out to _timeIcon.X minus _tokenName.X, so the name stops where the timer
                // icon starts.
                _tokenName.Width = _header.AnchorBounds.Width - _tokenName.X - (_header.AnchorBounds.Width - _timeIcon.X);
            }
            else
            {
                _timeLabel.Visible = false;
                _timeIcon.Visible = false;
            }


            _tokenName.Text = _data.Name.ToLocalUpper();
            // Fills the recipe items before the height is chosen from the recipe count.
            RefreshRecipe();

            if (_data.Recipe.TokenList.Count == 0)
                AnchorBounds = new Rectangle(0, 0, 705, 175);
            else
                AnchorBounds = new Rectangle(0, 0, 705, _bubbleWithRecipeHeight);

            // Tips show a full description and no find button; other tokens show the find button
            // with a building line under the name.
            if (data.FilterType == Token.EFilterType.Tips)
            {
                _tokenName.X = 25;
                _buildingName.X = 20;
                _findButton.Visible = false;
                _buildingName.Visible = false;
                _toolDesc.Visible = true;
                _toolDesc.Text = _data.Desc;
                // Height grows with the description: 35 + 95 + 50 + text height + 40, so text 100
                // high gives 320.
                AnchorBounds = new Rectangle(0, 0, 705, _header.Y + _header.AnchorBounds.Height + _toolDescMargin + _toolDesc.TextHeight + 40);
            }
            else
            {
                _findButton.Visible = true;
                _buildingName.X = _findButton.X + _findButton.Width - 5;
                _tokenName.X = _findButton.X + _findButton.Width;

                _buildingName.Text = _data.Desc;
                _buildingName.Visible = true;
                _toolDesc.Visible = false;
                // Adds the building text height minus 40 to the base height: 370 with text 60 high
                // gives 390.
                AnchorBounds = new Rectangle(0, 0, 705, AnchorBounds.Height + _buildingName.TextHeight - 40);
                // Keeps the recipe row 40 above the bottom: 390 - 200 - 40 = 150.
                _recipeContainer.Y = (AnchorBounds.Height - _recipeContainer.AnchorBounds.Height) - 40;
            }

            _bg.Width = AnchorBounds.Width;
            _bg.Height = AnchorBounds.Height;

            // With the shadow at -15, 30 extra units make it stick out 15 on every side of the
            // background.
            _shadow.Width = AnchorBounds.Width + _toolDescHMargin;
            _shadow.Height = AnchorBounds.Height + _toolDescHMargin;

            // Keeps the pointer at the bubble's new bottom edge.
            _point.Y = AnchorBounds.Height - 10;
        }

        private void RefreshRecipe()
        {
            // Reuses the four fixed items: those with a matching recipe token are shown, the rest
            // hidden; tokens past the fourth are not shown.
            for (int i = 0; i < _recipeList.Count; i++)
            {
                if (_data.Recipe.TokenList.Count > i)
                {
                    _recipeList[i].Visible = true;
                    _recipeList[i].SetContent(_data.Recipe.TokenList[i]);
                }
                else
                {
                    _recipeList[i].Visible = false;
                }

            }
            // Re-centers only the visible items after their count changed.
            _recipeLayout.UpdateLayout();
        }

        private void Init()
        {
            // Starting size equals the with-recipe layout until SetContent resizes it.
            AnchorBounds = new Rectangle(0, 0, 705, _bubbleWithRecipeHeight);

            // Added first so it draws under the pointer and background.
            _shadow = new NineSliceSprite("Menus/assets/png/" + common.panel_bg_round_shadow, AnchorBounds.Width + _toolDescHMargin, AnchorBounds.Height + _toolDescHMargin, _toolDescHMargin, _toolDescHMargin, _toolDescHMargin, _toolDescHMargin);
            _shadow.X = -_shadowDistance;
            _shadow.Y = -_shadowDistance;
            _shadow.MouseEnabled = false;
            AddChild(_shadow);

            _point = new BitmapBase();
            _point.Img = "Menus/assets/png/" + common.tooltip_marker;
            _point.RotationX = 270;
            _point.X = AnchorBounds.Width * 0.5f - _point.Width * 0.5f;
            // Same bottom-edge placement that SetContent later updates.
            _point.Y = _bubbleWithRecipeHeight - 10;
            AddChild(_point);

            _bg = new NineSliceSprite("Menus/assets/png/" + common.panel_bg_round, AnchorBounds.Width, AnchorBounds.Height,
                _shadowDistance, _shadowDistance, _shadowDistance, _shadowDistance);
            _bg.MouseEnabled = _bg.MouseChildren = false;
            AddChild(_bg);



            // Header holds the find button, name, time and text lines; its Y of 35 is also used in
            // the tips height.
            _header = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, 680, 95),
                X = 5,
                Y = 35
            };
            AddChild(_header);

            _findButton = MenuUtils.CreateFinderButton(105);
            _findButton.Y = 5;
            _findButton.TouchTap += OnTouchFind;
            _header.AddChild(_findButton);

            // The "test" text is replaced by SetContent; the width matches the no-time case there.
            _tokenName = new TextBase()
            {
                Name = "_tokenName",
                FontSize = 35,
                Height = 40,
                Width = _header.AnchorBounds.Width - (_findButton.X + _findButton.Width) - 165,
                FontName = "Raleway_SemiBoldItalic",
                TextColor = 0x00B8FE,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
                AntiSpillType = AntiSpillType.None,
                Text = "test",
                X = _findButton.X + _findButton.Width,
                Y = _findButton.Y + 5
            };
            _header.AddChild(_tokenName);


            _timeLabel = new TextBase()
            {
                Name = "_timeLabel",
                FontSize = 40,
                Height = 40,
                Width = AnchorBounds.Width - _shadowDistance,
                FontName = "rajdhani_semibold",
                TextColor = 0x00BCF2,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
                Text = "test",
                Y = _findButton.Y + 5
            };
            _header.AddChild(_timeLabel);

            _timeIcon = new BitmapBase(common.icn_timer, false, _toolDescMargin, _toolDescMargin);
            _timeIcon.Height = 40;
            _timeIcon.Y = _timeLabel.Y;
            // Copies the vertical scale to the horizontal one so the 40-high icon is not
            // stretched.
            _timeIcon.ScaleX = _timeIcon.ScaleY;
            Colorize.Tint(_timeIcon, 0x00BCF2, 1f);
            _header.AddChild(_timeIcon);

            // Shared by the building and description texts so an "event_color" style in the
            // token's Desc renders in orange.
            StyleSheet _styleSheet = new StyleSheet();
            TextFormat _styleFormat = default(TextFormat);
            _styleFormat.Color = 0xFFA519;
            _styleSheet.SetStyle("event_color", _styleFormat);

            // Placed just under the token name's text and slightly left of it.
            _buildingName = new TextBase()
            {
                Name = "_buildingName",
                FontSize = 30,
                Height = 75,
                AntiSpillType = AntiSpillType.None,
                Width = AnchorBounds.Width - (_findButton.X + _findButton.Width),
                FontName = "rajdhani_semibold",
                TextColor = 0x343343,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Top,
                MouseEnabled = false,
                Multiline = true,
                Text = "test",
                StyleSheet = _styleSheet,
                X = _findButton.X + _findButton.Width - 5,
                Y = _tokenName.Y + _tokenName.TextHeight - 8
            };
            _header.AddChild(_buildingName);

            // Spans the bubble width minus a 30 margin on each side.
            _toolDesc = new TextBase()
            {
                Name = "_toolDesc",
                FontSize = 35,
                Height = 75,
                StyleSheet = _styleSheet,
                AntiSpillType = AntiSpillType.None,
                Width = AnchorBounds.Width - _toolDescHMargin * 2,
                FontName = "rajdhani_semibold",
                TextColor = 0x343343,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Top,
                MouseEnabled = false,
                Multiline = true,
                Text = "test",
                X = _toolDescHMargin,
                Y = _tokenName.Y + _tokenName.TextHeight + 10
            };
            _header.AddChild(_toolDesc);

            CreateRecipeContainer();
        }

        private void CreateRecipeContainer()
        {
            _recipeLayout = new HorizontalLayout();
            _recipeLayout.HSpacing = _toolDescMargin;
            _recipeLayout.HAnchor = HorizontalAnchor.Center;
            _recipeLayout.VAnchor = VerticalAnchor.Center;

            _recipeContainer = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 200)
            };
            // With the initial height: 370 - 200 - 40 = 130.
            _recipeContainer.Y = (AnchorBounds.Height - _recipeContainer.AnchorBounds.Height) - 40;
            AddChild(_recipeContainer);

            _recipeList = new List<ProdRecipeItem>();
            // A fixed pool of four items, shown or hidden by RefreshRecipe instead of being
            // rebuilt.
            for (int i = 0; i < 4; i++) //4 recipe max at once
            {
                ProdRecipeItem item = new ProdRecipeItem();
                _recipeList.Add(item);
                _recipeContainer.AddChild(item);
            }
            // Gives the layout the container whose children it positions in RefreshRecipe.
            _recipeLayout.Container = _recipeContainer;

        }

        private void OnTouchFind(object sender, TouchEventArgs touchEvent)
        {
            // Stage is read before the callback, so the redirect still gets it if the callback
            // removes the tooltip from the display list.
            var stage = Stage;
            OnRedirect?.Invoke();
            MenuUtils.RedirectFromToken(_data, stage, false);
        }
    }
}
