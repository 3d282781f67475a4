/*
 * Shows a four-step how-to popup for the active speed-control event, with a close button and a
 * centred "got it" button that both hide it. ElementsSetup builds the fixed window, background,
 * step container and button once. Each Show builds four new HowToStep tiles, and Hide unsubscribes
 * and removes them again, so every show starts from an empty list. When the popup data allows
 * buttons, tapping a tile hides the popup and sends the player to the tile's destination. The
 * destinations are a token redirect, a race for the active event, or the event's rewards menu.
 */
using Game.Utils;
using System.Collections.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Color = UserInterface.Utilities.Colorize;

namespace UserInterface.Popups.HowToPlay
{
    public class PopupHowToPlaySpeedControl : PopupBase
    {
        /// <summary>
        /// These are the tiles currently on screen. The list is filled in Show and emptied in Hide.
        /// </summary>
        private List<HowToStep> _stepList;
        private ContainerControl _stepContainer;
        private TopBarWindow _window;
        private FancyButton _buttonGotIt;

        /// <summary>
        /// This reads the event manager's active event anew on every access, so the race and
        /// rewards redirects use whatever event is active at tap time.
        /// </summary>
        private Game.Components.Gameplay.MiniGames.Events.EventComponent _currentEvent => Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client.ActiveEvent;

        public PopupHowToPlaySpeedControl() : base()
        {

        }


        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            var viewport = LocalViewport;
            
            // The window takes its size from MenuUtils for the current viewport, and the
            // background bitmap and tile sizes are derived from that window.
            var windowSize = MenuUtils.GetMenuSize(viewport, 0f, 0f);
            _window = new TopBarWindow(
                windowSize.X,
                windowSize.Y,
                LocStringExtensions.LocString("event.EVENT_SPEEDCONTROL_HOWTOPLAY_TITLE", false),
                TopBarWindow.Style.LargeMenu,
                0, false, false, ""        
            )
            {
                HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center,
                VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Center,
                VPadding = Menus.HUD.HUD.topBarHeight - 60f,
            };
            AddChild(_window);

            var bitmapBg = new BitmapBase();
            bitmapBg.Img = Assets.tle.bg_calendar;
            bitmapBg.Height = windowSize.Y;
            bitmapBg.Y = -60f;
            _window.content.AddChild(bitmapBg);
            
            _stepList = new List<HowToStep>();
            _stepContainer = new ContainerControl();
            _window.content.AddChild(_stepContainer);

            // The button has no icon and a zero colour, so CreateNineSliceButton darkens its
            // pressed skin instead of tinting it.
            _buttonGotIt = CreateNineSliceButton(
                275, 75, "Menus/assets/png/" + Assets.tle.btn_orange, LocStringExtensions.LocString("event.GOT_IT", false), 40, "", 0, 3814706, Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center, 30);
            _window.content.AddChild(_buttonGotIt);

            // This centres the button horizontally and leaves 20 between its bottom and the
            // content's bottom.
            _buttonGotIt.X = _window.content.AnchorBounds.Width * 0.5f - _buttonGotIt.Width * 0.5f;
            _buttonGotIt.Y = _window.content.AnchorBounds.Height - _buttonGotIt.Height - 20;
        }

        private void OnRedirect(object sender, TouchEventArgs touchEvent)
        {
            // Without buttons the tiles are display only, and a tap changes nothing.
            if(!data.showButtons) return;
            
            Game.Data.Token token;
            // The stage is saved before Hide, so the redirect calls still get the stage the popup
            // was on.
            var currentStage = Stage;
            Hide();
            switch ((touchEvent.CurrentTarget as HowToStep).CurrentStep)
            {   
                // Each case follows the step kind the tapped tile was given in Show.
                case HowToStep.SpeedControlHowToStep.Garage:
                    token = Game.Data.Extensions.TokenExtensions.ToToken(Config.Constants.TICKET);
                    MenuUtils.RedirectFromToken(token, currentStage, false);
                    break;

                case HowToStep.SpeedControlHowToStep.DriversLounge:
                    token = Game.Data.Extensions.TokenExtensions.ToToken(Config.Constants.HELMET);
                    MenuUtils.RedirectFromToken(token, currentStage, false);
                    break;

                case HowToStep.SpeedControlHowToStep.Race:
                    // All menus above the HUD are closed before the race starts.
                    Root.MenuStack.PopAllAbove(typeof(Menus.HUD.HUD));
                    
                    Redirector.GotoRace(_currentEvent, currentStage);
                    break;

                case HowToStep.SpeedControlHowToStep.Show:
                    GotoRewards();
                    break;
            }
        }

        private void GotoRewards()
        {
            Root.MenuStack.Push(typeof(Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu), _currentEvent);
        }

        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();
            // The close button and the "got it" button share OnClose. RemoveBaseEventListeners
            // must detach the same pair.
            _window.closeButton.TouchTap += OnClose;
            _buttonGotIt.TouchTap += OnClose;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
            _window.closeButton.TouchTap -= OnClose;
            _buttonGotIt.TouchTap -= OnClose;
        }

        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }

        public override void Hide()
        {
            // Each tile's handler is detached before it is removed. Without this step and the
            // Clear, the next Show would add four more tiles and keep the old ones alive.
            _stepList.ForEach(s => { s.TouchTap -= OnRedirect; _stepContainer.RemoveChild(s); });
            _stepList.Clear();
            base.Hide();
        }

        public override void Show(PopupData data)
        {
            base.Show(data);
            
            var showButtons = data.showButtons;
            int gap = 165;
            // The tiles overlap by the gap, so four widths minus three gaps fill the content width
            // less 30. For a width of 1800, itemWidth = (1770 + 495) / 4 = 566.25.
            var itemWidth = (_window.content.AnchorBounds.Width-30 + gap * 3) / 4;
            var itemHeight = _window.content.AnchorBounds.Height - 175;


            // The loop index fixes the order Garage, DriversLounge, Race, Show from left to right.
            for (int i = 0; i < 4; ++i)
            {
                var step = new HowToStep(itemWidth, itemHeight, Root);
                
                _stepContainer.AddChild(step);
                switch (i)
                {
                    case 0:
                        step.SetContent(HowToStep.SpeedControlHowToStep.Garage, showButtons);
                        break;
                    case 1:
                        step.SetContent(HowToStep.SpeedControlHowToStep.DriversLounge, showButtons);
                        break;
                    case 2:
                        step.SetContent(HowToStep.SpeedControlHowToStep.Race, showButtons);
                        break;
                    case 3:
                        step.SetContent(HowToStep.SpeedControlHowToStep.Show, showButtons);
                        break;
                }
                // Each tile starts one width-minus-gap further right. In the 1800 example, the
                // tiles start at 0, 401.25, 802.5 and 1203.75, so the last one ends at 1770.
                step.X = (i * (step.AnchorBounds.Width-gap));
                step.TouchTap += OnRedirect;
                _stepList.Add(step);
                
            }

            // X = 15 leaves the 15 on each side that was subtracted in the width formula. Y = 75
            // together with itemHeight (content height - 175) keeps the tiles clear of the bottom
            // button.
            _stepContainer.X = 15;
            _stepContainer.Y = 75;
        }

        private FancyButton CreateNineSliceButton(
            float width, float height, string bg, string text, int fontSize = 40, string ico = null, uint buttonColor = 0, 
            uint textColor = 3814706, TextFormatAlign textAlign = TextFormatAlign.Center, float iconMargins = 30, float textMargins = 0)
        {
            // The normal and pressed skins are two separate nine-slice sprites, so tinting one
            // leaves the other unchanged.
            var normalSkin = new Ixtarex.Engine.UI.Sprites.NineSliceSprite(bg, width, height, 0, 70, 0, 70);
            if (buttonColor != 0)
            {
                Color.Tint(normalSkin, buttonColor);
            }
            // The pressed skin gets a fixed tint when a button colour is given, and otherwise a
            // tint of 0 at 0.2 over the plain art.
            var tapSkin = new Ixtarex.Engine.UI.Sprites.NineSliceSprite(bg, width, height, 0, 70, 0, 70);
            if (buttonColor != 0)
            {
                Color.Tint(tapSkin, 7461077);
            }
            else
            {
                Color.Tint(tapSkin, 0u, 0.2f);
            }
            // The pressed skin is passed for both of the last two states.
            var fancyButton = new FancyButton(normalSkin.Width, normalSkin.Height, normalSkin, tapSkin, tapSkin);
            
            var txt = new TextBase();

            // A label is added only for non-empty text. It spans the button width minus
            // textMargins on both sides and is centred vertically.
            if (!string.IsNullOrEmpty(text))
            {
                txt.FontName = "rajdhani_semibold";
                txt.TextColor = textColor;
                txt.Align = textAlign;
                txt.Name = "Label";
                txt.VAlign = TextFormatVAlign.Center;
                txt.FontSize = fontSize;
                txt.X = textMargins;
                txt.Width = fancyButton.AnchorBounds.Width - (textMargins * 2);
                txt.Height = fancyButton.AnchorBounds.Height;
                txt.AntiSpillType = AntiSpillType.None;
                txt.Text = text;
                fancyButton.additionalContent.AddChild(txt);
            }

            // An icon is added only for a non-empty ico.
            if( ico != "" && ico != null)
            {
                var bitmap = new BitmapBase(Assets.common.icon_find, false, 50, 50);
                bitmap.Height = height - iconMargins;
                // Copying ScaleY into ScaleX keeps the icon's proportions after its height is set.
                bitmap.ScaleX = bitmap.ScaleY;
                bitmap.X = 23;
                // With height 75 and iconMargins 30, the icon is 45 high and sits at Y = (75 - 45)
                // / 2 = 15.
                bitmap.Y = (fancyButton.AnchorBounds.Height - bitmap.Height) / 2;
                Color.Tint(bitmap, 0x2D3141);
                fancyButton.additionalContent.AddChild(bitmap);

            }

            return fancyButton;

        }
    }
}
