/*
 * Shows the requirements of one garage order, a green action button with a pulsing glow and a red
 * trash button, and, when built as a truck order, a countdown box with a skip button. The
 * constructor only stores size and mode; all child controls are built in Init when the sprite is
 * added to the stage, so SetContent, SetTitle, SetButtonText and SetCooldownMode must be called
 * after that. SetContent stores the order and drives the glow and button states. SetCooldownMode
 * starts a timer that polls the building's remaining shared cooldown and skip cost until it runs
 * out, then raises OnSkipTimer. Removal from the stage unregisters the action button and stops the
 * glow tween and the timer.
 */
#pragma warning disable CS3021

using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Widgets;
using UserInterface.Controls;
using UserInterface.Bridges;
using UserInterface.Utilities;
using UserInterface.Assets;
using System;
using Ixtarex.Aspects;
using System.Linq;
using Ixtarex.Util;
using static Game.Utils.LocStringExtensions;
using Game;
using Game.Tutorial;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Garage
{
    public class GarageDetailWIndow : Sprite
    {
        /// <summary>
        /// Resolved again on every access from the current Stage, so it yields null while the
        /// window is not on the stage; _interactions inherits that null through the
        /// null-conditional call.
        /// </summary>
        private RootAction _root => DisplayObjectUtilities.GetRoot(Stage) as RootAction;
        private MenuInteractions _interactions => _root?.GetBridge<MenuInteractions>();

        public delegate void SkipTimer();

        /// <summary>
        /// Raised when the polled cooldown reaches zero and again after a skip request finishes.
        /// </summary>
        public SkipTimer OnSkipTimer;

        /// <summary>
        /// Invisible filled rectangle of the constructor's width and height; layout code reads its
        /// size as the panel's reference frame.
        /// </summary>
        public Sprite bounds;
        private ContainerControl _timeContainer;
        private TextBase _labelRequirements;
        private TextBase _timeLeft;
        private TextBase _timeLabel;
        private TextWithIcon _payAmount;
        private Textfield _free;
        private FancyButton _skipButton;
        private FancyButton _buttonRepair;
        private NineSliceSprite _buttonGlow;
        private Tween _buttonGlowAnim;
        private FancyButton _buttonTrash;
        private GarageRecipeBox _recipeBox;

        /// <summary>
        /// The order currently shown; null until SetContent runs. OnOk, CancelOrder and CanComplete
        /// read it without a null check, while OnCancel checks it.
        /// </summary>
        private OrderComponent.IOrder _data;
        private float _height;
        private float _width;
        private bool _isTruckOrder;
        private Timer _timer;

        public delegate void OnCancelOrder(string data);
        /// <summary>
        /// Receives the Id of the order character's car, or null when that character has no car.
        /// </summary>
        public OnCancelOrder onCancelOrder;
        
        private Textfield _buttonText;
        private AtomicComponent _building;
        
        /// <summary>
        /// Building is deferred to the AddedToStage event because Init needs the stage to reach the
        /// root and its MenuInteractions bridge.
        /// </summary>
        public GarageDetailWIndow(float width, float height, bool isTruckOrder = false)
        {
            _height = height;
            _width = width;
            _isTruckOrder = isTruckOrder;
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Undoes Init's registration and stops the glow and timer so no tick or tween keeps
        /// touching the removed controls.
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            _interactions?.ClearRegisteredControl(MenusTypes.GarageDetail);
            _buttonGlowAnim?.Stop();
            _buttonGlowAnim = null;
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// In cooldown mode the time box replaces the action button and glow; otherwise the
        /// reverse. The timer is created once and reused. Detaching OnTimerRefresh before attaching
        /// it keeps exactly one subscription even when this is called repeatedly. _timeContainer
        /// exists only when the window was built as a truck order.
        /// </summary>
        public void SetCooldownMode(bool isCooldown, AtomicComponent building = null)
        {
            _building = building;
            _timeContainer.Visible = isCooldown;
            _buttonGlow.Visible = !isCooldown;
            _buttonRepair.Visible = !isCooldown;
            if (!isCooldown && _timer != null)
            {
                _timer.Stop();
            }
            else if (isCooldown)
            {
                if (_timer == null)
                {
                    _timer = new Timer(16);
                }
                _timer.Start();
                _timer.Tick -= OnTimerRefresh;
                _timer.Tick += OnTimerRefresh;
            }
        }

        /// <summary>
        /// Each tick asks the building for the time until it can fulfill again. For example, if 90
        /// minutes remain, the label and skip cost refresh. Once the value is zero or negative,
        /// polling stops and OnSkipTimer fires. If no building was passed, the timer simply stops.
        /// </summary>
        private void OnTimerRefresh(object sender, EventArgs e)
        {
            if (_building != null)
            {
                var timeLeft = _building.GetTimeBeforeNextFulfill();
                if (timeLeft.IsNegOrZero())
                {
                    KillTimer();
                    OnSkipTimer?.Invoke();
                }
                else
                {
                    SetTime(timeLeft);
                    UpdateSkipCost(_building.GetSharedCooldownSkipCost());
                }
            }
            else
            {
                KillTimer();
            }
        }

        /// <summary>
        /// Stops and unsubscribes but keeps the instance, so SetCooldownMode can start it again and
        /// re-attach the handler.
        /// </summary>
        private void KillTimer()
        {
            if (_timer != null)
            {
                _timer.Tick -= OnTimerRefresh;
                _timer.Stop();
            }
        }

        private void SetTime(TimeSpan timeRemaining)
        {
            _timeLeft.Text = Utilities.TextUtilities.LocalizedFormatTime(timeRemaining);
        }

        /// <summary>
        /// Only the first entry of the cost table is shown. An amount of 50 shows "50" on the pay
        /// label, an amount of 0 shows the free label, and a null or empty table hides both.
        /// </summary>
        private void UpdateSkipCost(Game.Utils.TokenTables.ITokenTable skipCost)
        {
            _payAmount.Visible = false;
            _free.Visible = false;
            if (skipCost == null || skipCost.Count == 0)
            {
                return;
            }

            if (skipCost.ElementAt(0).Amount > 0)
            {
                _payAmount.Visible = true;
                _payAmount.SetText(skipCost.ElementAt(0).Amount.ToString(), 2000f);
            }
            else
            {
                _free.Visible = true;
            }
        }

        /// <summary>
        /// Writes interactable only when it changes. Disabling also stops the glow and makes it
        /// fully transparent; enabling does not restart the glow, which SetContent handles.
        /// </summary>
        public void UpdateRepairButton(bool enabled)
        {
            if (enabled != _buttonRepair.interactable)
            {
                _buttonRepair.interactable = enabled;
            }

            if (!enabled)
            {
                _buttonGlowAnim?.Stop();
                _buttonGlow.Alpha = 0;
            }
        }

        /// <summary>
        /// Outside truck mode, tutorial orders hide the trash button. The action button is enabled
        /// only if the order's owner is an AtomicComponent whose shared cooldown end time is at or
        /// before ServerTime.Now. For example, an end 30 seconds ahead gives TotalSeconds 30 and
        /// disables it. An owner of any other type also leaves it disabled.
        /// </summary>
        public void SetContent(OrderComponent.IOrder data)
        {
            _data = data;
            _recipeBox.Visible = true;
            if (!_isTruckOrder)
            {
                _buttonTrash.Visible = !_data.IsTutorial;
            }
            else
            {
                _buttonTrash.Visible = true;
            }
            
            _recipeBox.SetContent(data.Recipe);
            
            _buttonGlowAnim?.Stop();
            // A completable order starts the glow at full alpha and fades it out over 1050; the
            // completion handler then starts the 420-long ping-pong loop below.
            if (CanComplete())
            {
                _buttonGlow.Alpha = 1;
                _buttonGlowAnim = Tween.To(_buttonGlow, 1050f, new TweenProperties(new { Alpha = 0f }, 0, Easing.Circular.EaseOut) {OnComplete = OnFadeOutComplete});
            }
            
            // by default can't send truck if order is consumerOrder
            UpdateRepairButton(_data.Owner is AtomicComponent order && (order.__SharedCooldown - ServerTime.Now).TotalSeconds <= 0);

            _buttonGlow.Visible = CanComplete();
        }

        /// <summary>
        /// The saved value holds the action button's previous state. Both buttons are locked only
        /// for the duration of the owner's CancelOrder call; afterwards trash is re-enabled
        /// unconditionally and the action button gets its old state back.
        /// </summary>
        public void CancelOrder()
        {
            bool wasCancelInteractible = _buttonRepair.interactable;
            _buttonTrash.interactable = _buttonRepair.interactable = false;
            _data.Owner.CancelOrder(_data);
            _buttonTrash.interactable = true;
            _buttonRepair.interactable = wasCancelInteractible;
        }

        public void SetTitle(string title)
        {
            _labelRequirements.Text = title;
        }

        /// <summary>
        /// _buttonText is the action button's Label, taken in Init, so this replaces the caption
        /// set there and accepts HTML markup.
        /// </summary>
        public void SetButtonText(string text)
        {
            _buttonText.HtmlText = text;
        }

        /// <summary>
        /// OnFadeInComplete and OnFadeOutComplete chain into each other, so the glow keeps pulsing
        /// until the tween stored in _buttonGlowAnim is stopped.
        /// </summary>
        private void OnFadeInComplete(object sender)
        {
            _buttonGlowAnim = Tween.To(_buttonGlow, 420f, new TweenProperties(new { Alpha = 0f }, 0, Easing.Quartic.EaseOut) {OnComplete = OnFadeOutComplete});
        }

        private void OnFadeOutComplete(object sender)
        {
            _buttonGlowAnim = Tween.To(_buttonGlow, 420f, new TweenProperties(new { Alpha = 1f }, 0, Easing.Quartic.EaseOut) {OnComplete = OnFadeInComplete});
        }

        /// <summary>
        /// True only for an order in the Completed state where every recipe entry is covered by the
        /// player's inventory. For example, an entry needing 3 of a token while 2 are held yields
        /// false. The loop does not stop early, but the result is the same.
        /// </summary>
        private bool CanComplete()
        {
            if (_data.State != OrderComponent.EOrderState.Completed)
            {
                return false;
            }
            bool canFulfill = true;
            for (int i = 0; i < _data.Recipe.Count; i++)
            {
                var tableEntry = _data.Recipe.ElementAt(i);
                int tokenAmount = GameDll.World.GetInventoryProfile().GetToken(tableEntry.Token.ID);
                if (tableEntry.Amount > tokenAmount)
                {
                    canFulfill = false;
                }
            }

            return canFulfill;
        }

        /// <summary>
        /// Order matters here: bounds is created first because later sizing reads its width and
        /// height, and the glow is added before the action button so it draws behind it.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0);
            bounds.Graphics.DrawRect(0, 0, _width, _height);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            AddChild(bounds);

            _labelRequirements = new TextBase
            {
                Name = "labelRequirements",
                Width = bounds.Width - 25,
                TextColor = 0xB8F1FF,
                FontName = "Raleway_SemiBoldItalic",
                Align = TextFormatAlign.Left,
                Text = "menu.GARAGE_REQUIREMENTS".LocString(),
                FontSize = 40
            };
            
            AddChild(_labelRequirements);
            // The recipe box is built with the interactions bridge, which is null if the root
            // could not be found.
            _recipeBox = new GarageRecipeBox(_interactions);
            AddChild(_recipeBox);

            _buttonGlow = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_glow, 526, 147, 60, 75, 60, 75);
            AddChild(_buttonGlow);
            _buttonGlow.Visible = false;
            
            // The caption depends on the mode: a send label for truck orders and a service label
            // otherwise.
            string buttonText = _isTruckOrder ? "menu.SEND_OUT".LocString(): "menu.GARAGE_SERVICE".LocString();
            _buttonRepair = MenuUtils.CreateNineSliceButton(475, 95, "Menus/assets/png/" + common.btn_generique_green, buttonText);
            _buttonRepair.TouchTap += OnOk;
            _buttonRepair.Name = "buttonRepair";
            _buttonText = _buttonRepair.Label;
            AddChild(_buttonRepair);
            // Registered under GarageDetail so the menu interactions can address this button;
            // Destroy clears that registration.
            _interactions?.RegisterControl(MenusTypes.GarageDetail, _buttonRepair);

            _buttonTrash = CreateTrashButton();
            _buttonTrash.ScaleX = _buttonTrash.ScaleY = 1.15f;
            _buttonTrash.onClick += OnCancel;
            _buttonTrash.MouseChildren = false;
            AddChild(_buttonTrash);
            
            // Only truck orders get the countdown box, so _timeContainer, _timeLeft and
            // _skipButton stay null otherwise.
            if (_isTruckOrder)
            {
                CreateTimeBox();
            }

            AlignAssets();
        }

        /// <summary>
        /// The container spans the full panel width and is 180 tall, so its X works out to 0. Its Y
        /// is the panel height minus 270; for a height of 800 that gives 530. The label and the
        /// remaining-time text each take half the width, with the time placed 10 to the right of
        /// the label.
        /// </summary>
        private void CreateTimeBox()
        {
            _timeContainer = new ContainerControl();
            _timeContainer.AnchorBounds = new Rectangle(0, 0, bounds.Width, 180);
            _timeContainer.X = bounds.Width - _timeContainer.AnchorBounds.Width;
            _timeContainer.Y = bounds.Height - _timeContainer.AnchorBounds.Height * 1.5f ;
            _timeContainer.HitShapeVisible = true;
            AddChild(_timeContainer);
            
            _timeLabel = new TextBase
            {
                Name = "_timeLabel",
                Width = _timeContainer.AnchorBounds.Width / 2,
                Height = 138,
                TextColor = 0xB8F1FF,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Bottom,
                Text = "menu.TRUCK_COME_BACK".LocString(),
                FontSize = 40
            };
            _timeContainer.AddChild(_timeLabel);
                
            _timeLeft = new TextBase
            {
                Name = "_timeLeft",
                Width = _timeContainer.AnchorBounds.Width / 2,
                Height = _timeLabel.Height,
                TextColor = 0xB8F1FF,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Bottom,
                Text = "00H 00M",
                FontSize = 50
            };
            _timeLeft.X = _timeLabel.X + _timeLabel.Width + 10;
            _timeContainer.AddChild(_timeLeft);

            _timeLeft.Y = _timeLabel.Y = _timeLabel.Height * 0.25f;
            
            // Besides returning the button, this fills _payAmount and _free, which UpdateSkipCost
            // later toggles.
            _skipButton = MenuUtils.CreateSkipButton(475, 95, out _payAmount, out _free);
            _skipButton.X = 70;
            _skipButton.Y = _timeLeft.Height;
            _skipButton.onClick = Skip;
            _timeContainer.AddChild(_skipButton);
        }

        /// <summary>
        /// Runs the asynchronous skip without awaiting it, so the tap handler returns at once.
        /// </summary>
        private void Skip()
        {
            MoreAsync.FireAndForgetTask(_Skip());
        }
        
        /// <summary>
        /// The skip button is locked while the request is pending. ConfigureAwait(true) resumes on
        /// the captured context before touching the controls. OnSkipTimer is then raised so the
        /// owner can refresh. Without a building nothing happens.
        /// </summary>
        private async System.Threading.Tasks.Task _Skip()
        {
            if (_building != null)
            {
                _skipButton.interactable = false;
                await _building.SkipSharedCooldown().ConfigureAwait(true);
                if (_skipButton != null)
                {
                    _skipButton.interactable = true;
                }
                OnSkipTimer?.Invoke();
            }
        }

        /// <summary>
        /// A locked action button shows the busy message instead of acting. When the order can be
        /// fulfilled, both buttons are locked and the menu state switches to Service. The
        /// completion callback restores trash to its earlier state and re-enables the action
        /// button. Otherwise a missing-resources message is shown.
        /// </summary>
        private void OnOk(object sender, TouchEventArgs touchEvent)
        {
            if (_buttonRepair.interactable)
            {
                if (_data.CanFulfill())
                {
                    bool wasCancelInteractible = _buttonTrash.interactable;
                    _buttonTrash.interactable = _buttonRepair.interactable = false;
                    _interactions?.StateChanged(MenusTypes.Garage, MenuInteractions.MenuStates.Service);
                    _data.Owner.FulfillOrder(_data, () =>
                    {
                        _buttonTrash.interactable = wasCancelInteractible;
                        _buttonRepair.interactable = true;
                    });
                }
                else
                {
                    _root.FloatingText.SendFloatingText("menu.GARAGE_MISSING_RESSOURCES".LocString());
                }
            }
            else
            {
                _root.FloatingText.SendFloatingText("menu.MECHANICS_BUSY".LocString());
            }
        }

        /// <summary>
        /// Cancellation itself is left to the onCancelOrder subscriber. When CanCancel is false,
        /// the same missing-resources text as OnOk is shown.
        /// </summary>
        private void OnCancel()
        {
            if (_data != null)
            {
                if (_data.CanCancel())
                {
                    onCancelOrder?.Invoke(_data.Character.Car?.Id);
                }
                else
                {
                    _root.FloatingText.SendFloatingText("menu.GARAGE_MISSING_RESSOURCES".LocString());
                }
            }
        }

        /// <summary>
        /// Positions are measured up from the bottom of bounds, and truck orders sit closer to it.
        /// For example, with a height of 800 and a button bottom edge of 95, a non-truck action
        /// button lands at 800 - 95 - 84 = 621. The glow is always placed 20 above the action
        /// button.
        /// </summary>
        private void AlignAssets()
        {
            _labelRequirements.X = 95;
            _labelRequirements.Y = 25;
            if (!_isTruckOrder)
            {
                _recipeBox.X = 20;
                _recipeBox.Y = _labelRequirements.Y + _labelRequirements.TextHeight + 45;
                
                _buttonRepair.X = 70;
                _buttonRepair.Y = bounds.Y + bounds.Height - _buttonRepair.LocalBounds.Max.Y - 84;
                
                _buttonTrash.X = -65;
                _buttonTrash.Y = bounds.Y + bounds.Height - _buttonTrash.LocalBounds.Max.Y - 85;
            }
            else
            {
                _recipeBox.X = 30;
                _recipeBox.Y = _labelRequirements.Y + _labelRequirements.TextHeight + 20;
                
                _buttonRepair.X = 70;
                _buttonRepair.Y = bounds.Y + bounds.Height - _buttonRepair.LocalBounds.Max.Y - 39;
                
                _buttonTrash.X = -65;
                _buttonTrash.Y = bounds.Y + bounds.Height - _buttonTrash.LocalBounds.Max.Y - 40;
            }

            
            _buttonGlow.X = 50;
            _buttonGlow.Y = _buttonRepair.Y - 20;
        }

        /// <summary>
        /// Uses the same offsets as AlignAssets but takes the bottom from the given height instead
        /// of bounds, which is not resized here.
        /// </summary>
        public void OnResize(float width, float height)
        {
            _labelRequirements.X = 95;
            _labelRequirements.Y = 25;
            if (!_isTruckOrder)
            {
                _recipeBox.X = 20;
                _recipeBox.Y = _labelRequirements.Y + _labelRequirements.TextHeight + 45;
        
                _buttonRepair.X = 70;
                _buttonRepair.Y = height- _buttonRepair.LocalBounds.Max.Y - 84;
        
                _buttonTrash.X = -65;
                _buttonTrash.Y = height - _buttonTrash.LocalBounds.Max.Y - 85;
            }
            else
            {
                _recipeBox.X = 30;
                _recipeBox.Y = _labelRequirements.Y + _labelRequirements.TextHeight + 20;
                
                _buttonRepair.X = 70;
                _buttonRepair.Y = height - _buttonRepair.LocalBounds.Max.Y - 39;
                
                _buttonTrash.X = -65;
                _buttonTrash.Y = height - _buttonTrash.LocalBounds.Max.Y - 40;
            }

            
            _buttonGlow.X = 50;
            _buttonGlow.Y = _buttonRepair.Y - 20;
        }
        
        
        /// <summary>
        /// Builds two identical red nine-slice backgrounds with a cancel icon centred on them. For
        /// a 124-wide background and a 50-wide icon, the icon sits at X 37. The second copy is
        /// darkened and passed as both of the later states.
        /// </summary>
        private FancyButton CreateTrashButton()
        {
            #region RedTrash
            // red button (passive) bg 
            Sprite passiveSprite = new Sprite();
            // Each state needs its own sprite instances because a display object can only belong
            // to one parent.
            NineSliceSprite passiveSpriteBg = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_red, 124, 80, 0, 26, 0, 26);
            passiveSprite.AddChild(passiveSpriteBg);

            // red button (passive) icon
            BitmapBase passiveSpriteIcon = new BitmapBase(garage.icn_cancel_request, false, 50, 50);
            passiveSpriteIcon.X = passiveSpriteBg.X + passiveSpriteBg.Width * 0.5f - passiveSpriteIcon.Width * 0.5f;
            passiveSpriteIcon.Y = passiveSpriteBg.Y + passiveSpriteBg.Height * 0.5f - passiveSpriteIcon.Height * 0.5f;
            passiveSprite.AddChild(passiveSpriteIcon);

            // red button (hover) bg 
            Sprite overSprite = new Sprite();
            NineSliceSprite overSpriteBg = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_red, 124, 80, 0, 26, 0, 26);
            overSprite.AddChild(overSpriteBg);

            // red button (hover) icon
            BitmapBase overSpriteIcon = new BitmapBase(garage.icn_cancel_request, false, 50, 50);
            overSpriteIcon.X = passiveSpriteBg.X + passiveSpriteBg.Width * 0.5f - overSpriteIcon.Width * 0.5f;
            overSpriteIcon.Y = passiveSpriteBg.Y + passiveSpriteBg.Height * 0.5f - overSpriteIcon.Height * 0.5f;
            overSprite.AddChild(overSpriteIcon);

            Colorize.Tint(overSprite, 0, 0.2f);

            return new FancyButton(passiveSprite.Width, passiveSprite.Height, passiveSprite, overSprite, overSprite, -50);
            #endregion
        }

        /// <summary>
        /// Uses the garage service bitmap for both states, darkening the second one, and overlays a
        /// bottom-aligned caption the size of the button's anchor bounds.
        /// </summary>
        private FancyButton CreateButton(string text)
        {
            BitmapBase passiveGraph = new BitmapBase(garage.btn_service, false, 50, 50);
            BitmapBase overGraph = new BitmapBase(garage.btn_service, false, 50, 50);
            Colorize.Tint(overGraph, 0, 0.2f);

            FancyButton btn = new FancyButton(passiveGraph.Width, passiveGraph.Height, passiveGraph, overGraph, overGraph, 0);
            
            // Action text
            var btnText = new TextBase
            {
                FontName = "rajdhani_semibold",
                TextColor = 0x070F30,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                FontSize = 45,
                Width = btn.AnchorBounds.Width,
                Height = btn.AnchorBounds.Height,
                Text = text,
                Y = -5
            };
            btn.AddChild(btnText);
            
            return btn;
        }

        /// <summary>
        /// Simple button creator utility function 
        /// </summary>
        private FancyButton CreateNineSliceButton(float width, float height, string bg, string text, int fontSize = 40,
            uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Center, string icon = null, float iconMargins = 0, float textMargins = 0)
        {
            // create a normal button
            NineSliceSprite passiveSprite = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);

            // The second background is tinted to serve as the hover and pressed look. As a side
            // effect this helper overwrites the _buttonText field.
            NineSliceSprite overSprite = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            Colorize.Tint(overSprite, 0, 0.2f);
            FancyButton btn = new FancyButton(passiveSprite.Width, passiveSprite.Height, passiveSprite, overSprite, overSprite, 0, new FancyButton.TapAnimationParams());
            
            // add text       
            _buttonText = new Textfield();
            // Text is styled and added only when non-empty, but the icon branch below still
            // repositions _buttonText either way.
            if (!string.IsNullOrEmpty(text))
            {
                _buttonText.FontName = "rajdhani_semibold";
                _buttonText.TextColor = textColor;
                _buttonText.Align = textAlign;
                _buttonText.Name = "Label";
                _buttonText.VAlign = TextFormatVAlign.Bottom;
                _buttonText.FontSize = fontSize;
                _buttonText.X = textMargins;
                _buttonText.Width = btn.AnchorBounds.Width - textMargins*2;
                _buttonText.Height = btn.AnchorBounds.Height;
                _buttonText.AntiSpillType = AntiSpillType.Squeeze;
                _buttonText.HtmlText = text;
                btn.additionalContent.AddChild(_buttonText);
            }

            // The icon is sized to the button height minus both margins and scaled uniformly. It
            // is centred when there is no text, otherwise placed at X 20, and the text then starts
            // right after it. For example, with a width of 475 and a 60-wide icon, the text X is
            // 80 and its width is 395, or 335 when centred.
            if (icon != null)
            {
                BitmapBase btnIcon = new BitmapBase(icon, false, 50, 50);
                btnIcon.Height = height - iconMargins * 2;
                btnIcon.ScaleX = btnIcon.ScaleY;
                btnIcon.X = string.IsNullOrEmpty(text) ? (width - btnIcon.Width) / 2 : 20;
                btnIcon.Y = (height - btnIcon.Height) / 2;
                btn.additionalContent.AddChild(btnIcon);

                _buttonText.X = btnIcon.X + btnIcon.Width;
                _buttonText.Width = width - _buttonText.X;
                if(textAlign == TextFormatAlign.Center)
                    _buttonText.Width -= btnIcon.Width;
            }

            return btn;

        }
        
    }

}
