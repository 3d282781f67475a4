/*
 * Shows what an event hands back as compensation: the tokens it removed and the coins it added,
 * with a Collect button. Init builds the layout once. OnPush then reads the EventComponent passed
 * in, keeps only the removed tokens worth listing and sums the added coins. Setting the list's
 * ItemCount makes the list ask OnTokenData to fill each item from _tokens. StartAnim slides the
 * list in with input off until the tween ends, and Collect calls the event's CollectCompensations
 * before popping the menu. CompensationItemView is a square tile with an icon, an "x" amount and a
 * token tooltip, and its static height also sizes the list's outer bounds.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Data;
using Game.Utils;
using System.Collections.Generic;
using UserInterface.Assets;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.PlayerProfile;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.SpecialEvents
{
    class CollectCompensationsMenu : MenuBase
    {
        const int _columns = 3;
        /// <summary>
        /// The negative value brings neighbouring items 50 units closer on both axes.
        /// </summary>
        const float _itemSpacing = -50;
        /// <summary>
        /// Height of the bottom strip. It places the footer, is taken off the list area's height
        /// and centres the Collect button.
        /// </summary>
        const float _footer = 140;

        EventComponent _currentEvent;
        TopBarWindow _window;
        /// <summary>
        /// Holds the list's data, indexed by list item index. OnPush replaces it on each push.
        /// </summary>
        List<KeyValuePair<Token, int>> _tokens = new List<KeyValuePair<Token, int>>() ;
        ScrollingList _listView;

        TextWithIcon _coins;
        Tween _listAnim;

        public CollectCompensationsMenu() : base()
        {
            // With the back button off, the Collect button is this menu's own way to close.
            IsKeepingBelowVisible = true;
            EnableBackButton = false;
        }
        
        protected override void Init()
        {
            base.Init();

            var localSize = LocalViewport;

            var background = new Sprite();
            AddChild(background);
            Draw.DrawRectangle(localSize, 0x152E43, background);
            background.Alpha = 0.5f;

            var container = new ContainerControl();
            // The container starts below the HUD top bar, and its height drops by the same amount
            // so it fills the rest of the viewport.
            container.AnchorBounds = new Rectangle(0, 0, localSize.Width, localSize.Height - HUD.HUD.topBarHeight);
            container.X = localSize.X;
            container.Y = localSize.Y + HUD.HUD.topBarHeight;
            container.MouseEnabled = false;
            AddChild(container);

            var size = MenuUtils.GetMenuSize(localSize, 275);

            _window = new TopBarWindow("event.EVENT_COLLECT_COMPENSATIONS_TITLE".LocString(),
                                       TopBarWindow.Style.MediumMenu);
            _window.AnchorReference = AnchorReference.Viewport;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;

            _window.closeButton.Visible = false;
            container.AddChild(_window);

            var footer = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, _window.content.AnchorBounds.Width, _footer, 5.0f, 5.0f, 5.0f, 5.0f);
            footer.Tint(0x232632 ,100 );
            // Puts the footer flush with the bottom of the window content.
            footer.Y = _window.content.AnchorBounds.Height - _footer;
            footer.Alpha = 0.5f;
            _window.content.AddChild(footer);

            var listArea = new ContainerControl();
            // The list area leaves a 100-unit row above the footer for the conversion text. For
            // example, content 800 high gives a list 0–560, text 560–660 and footer 660–800.
            listArea.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _footer - 100.0f);
            listArea.X = (_window.content.AnchorBounds.Width - listArea.AnchorBounds.Width)/ 2;
            _window.content.AddChild(listArea);

            var layout = new HorizontalLayout();
            layout.VSpacing = _itemSpacing;
            layout.HSpacing = _itemSpacing;
            layout.HAnchor = HorizontalAnchor.Right;
            layout.VAnchor = VerticalAnchor.Center;
            var innerBounds = new Rectangle(0, 0, listArea.AnchorBounds.Width, listArea.AnchorBounds.Height);
            // Reaches one item height (220) above the top and below the bottom. With size.Y 500,
            // that gives Y -220 and height 940.
            var outerBounds = new Rectangle(0, -CompensationItemView.height, listArea.AnchorBounds.Width, size.Y + (CompensationItemView.height * 2));

            var listAreaMask = new RectangleSprite(
                new Rectangle(0, 0, listArea.AnchorBounds.Width, listArea.AnchorBounds.Height), Color32.Black, Color32.Black);
            listAreaMask.MouseEnabled = listAreaMask.MouseChildren = false;

            _listView = new ScrollingList(typeof(LevelunlockItem))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds
            };
            // Clips drawn items to the list area's rectangle.
            _listView.Mask = listAreaMask;
            _listView.AddChild(listAreaMask);
            // The list raises ItemData for each item that needs content.
            _listView.ItemData += OnTokenData;

            listArea.AddChild(_listView);

            var txt = new Textfield();
            // The text is right-aligned in the left half, and _coins starts 20 units past its
            // right edge, so label and amount meet near the centre.
            txt.Width = _window.content.AnchorBounds.Width / 2;
            txt.Height = 100;
            txt.Y = listArea.Y + listArea.AnchorBounds.Height;
            txt.FontSize = 51;
            txt.FontName = "rajdhani_semibold";
            txt.TextColor = 0xffffff;
            txt.AntiSpillType = AntiSpillType.None;
            txt.Align = TextFormatAlign.Right;
            txt.VAlign = TextFormatVAlign.Middle;
            txt.Text = "event.EVENT_TOKENS_CONVERSION".LocString();
            _window.content.AddChild(txt);

            _coins = new TextWithIcon(_window.content.AnchorBounds.Width / 2 - 20, 100, "rajdhani_semibold", 51, "Menus/assets/png/newUIAssets/icons/coin_icon_64.png", 60, 5, TextFormatAlign.Left, TextFormatVAlign.Middle);
            _coins.X = txt.X + txt.Width + 20;
            _coins.Y = listArea.Y + listArea.AnchorBounds.Height;
            _window.content.AddChild(_coins);

            var collectBtn = MenuUtils.CreateNineSliceButton(390, 80, "Menus/assets/png/" + common.btn_generique_green, "event.EVENT_COLLECT_COMPENSATIONS_BUTTON".LocString(),
                51, 0x3A3532, TextFormatAlign.Center, icon: null);
            collectBtn.X = (_window.content.AnchorBounds.Width - collectBtn.AnchorBounds.Width) / 2;
            // Centres the button in the footer. With footer 140 and button 80, it sits 30 units
            // above the bottom and 30 below the footer's top.
            collectBtn.Y = _window.content.AnchorBounds.Height - collectBtn.AnchorBounds.Height - (_footer - collectBtn.AnchorBounds.Height)/2;
            collectBtn.onClick += Collect;
            _window.content.AddChild(collectBtn);
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // Param is expected to carry the event whose compensations are shown.
            _currentEvent = e.Param as EventComponent;
            // With no removed compensations there is nothing to list, so the menu pops itself at
            // once.
            if (_currentEvent.RemovedCompensations == null)
            {
                MenuStack.Pop();
                return;
            }
            _tokens = new List<KeyValuePair<Token, int>>();
            foreach (var t in _currentEvent.RemovedCompensations)
            {
                // Skips entries with no amount and tokens whose default price isn't positive.
                if (t.Amount > 0 && t.Token.DefaultPrice > 0)
                {
                    _tokens.Add(new KeyValuePair<Token, int>( t.Token, t.Amount ));
                }
            }

            // The coin total sums every added compensation, apart from the token filter above. For
            // example, amounts 30 and 20 show 50.
            int coinsAmmount = 0;
            foreach (var t in _currentEvent.AddedCompensations)
            {
                coinsAmmount += t.Amount;
            }

            _coins.SetIcon("Menus/assets/png/newUIAssets/icons/coin_icon_64.png");
            _coins.SetText(coinsAmmount.ToString(), 2000);
            // This must follow the rebuild of _tokens, because the list reads from it through
            // OnTokenData.
            _listView.ItemCount = _tokens.Count;

            StartAnim();
        }

        void StartAnim()
        { 
            var duration = 420;
            
            // Keeps the resting X so the tween can return the list to it.
            var ox = _listView.X;

            // Stops clicks and scrolling during the slide. OnAnimComplete turns them back on.
            _listView.MouseEnabled = _listView.MouseChildren = false;

            _listView.Alpha = 0;
            // The list starts transparent and 500 units to the right, then eases back in with a
            // circular ease-out.
            _listView.X += 500;

            _listAnim = Tween.To(_listView, duration, new TweenProperties(
                new
                {
                    Alpha = 1f,
                    X = ox
                },
                0,
                Easing.Circular.EaseOut)
            {
                OnComplete = OnAnimComplete
            });
        }

        void OnAnimComplete(object sender)
        {
            _listView.MouseEnabled = _listView.MouseChildren = true;
        }

        void OnTokenData(object sender, ListViewItemEventArgs e)
        {
            // e.ItemIndex is below ItemCount, which was set from _tokens.Count.
            var content = _tokens[e.ItemIndex];
            var item = e.DisplayItem as LevelunlockItem;
            // Items that aren't LevelunlockItem are left unfilled.
            if (item != null)
            {
                item.SetContent(content.Key, content.Value);
            }
        }

        void Collect()
        {
            // Collection happens before the pop, so the event has been updated by the time the
            // menu closes.
            _currentEvent.CollectCompensations();
            MenuStack.Pop();
        }
    }

    class CompensationItemView : Control, IToolTippable
    {
        const float _width = 220;
        const float _height = 220;

        /// <summary>
        /// Static, so layout code can use the tile size without an instance.
        /// </summary>
        public static float width { get => _width; }
        public static float height { get => _height; }

        const float _iconMargins = 40;

        BitmapBase _icon;
        Textfield _amount;

        /// <summary>
        /// Null until SetContent builds it from the token.
        /// </summary>
        public IToolTipData TooltipData
        {
            get;
            private set;
        }

        public CompensationItemView()
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            var background = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, width, height, 0, 0, 0, 0);
            background.Tint(0x283140);
            AddChild(background);

            _icon = new BitmapBase();
            _icon.Y = _iconMargins;
            AddChild(_icon);

            _amount = new Textfield();
            // The field is 20 units smaller than the background and starts at its top-left. Right
            // and bottom alignment then leave a 20-unit inset at the bottom-right corner.
            _amount.Width = background.Width - 20;
            _amount.Height = background.Height - 20;
            _amount.X = background.X;
            _amount.Y = background.Y;

            _amount.FontSize = 45;
            _amount.FontName = "rajdhani_semibold";
            _amount.TextColor = 0xffffff;
            _amount.AntiSpillType = AntiSpillType.None;
            _amount.Align = TextFormatAlign.Right;
            _amount.VAlign = TextFormatVAlign.Bottom;
            AddChild(_amount);
        }

        public void SetContent(Token token, int amount)
        {
            _icon.Img = token.ProductionWheelIcon;
            // Icon height is 220 − 2×40 = 140. Copying ScaleY to ScaleX keeps the aspect ratio,
            // and X centres the icon using its scaled width.
            _icon.Height = height - _iconMargins * 2;
            _icon.ScaleX = _icon.ScaleY;
            _icon.X = (width - _icon.Width) / 2;

            TooltipData = new TokenToolTipData(token);

            // An amount of 5 shows as "x5".
            _amount.Text = "x" + amount.ToString();
        }
    }
}
