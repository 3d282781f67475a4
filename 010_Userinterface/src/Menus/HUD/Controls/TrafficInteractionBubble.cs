/*
 * Shows a customer emote as a small bubble in the HUD. When the player taps it, it opens into a
 * panel with the customer's picture, name and message, and its buttons accept a task, find a
 * building, claim a reward or make a trade. The constructor or SetData stores the EmoteBubble and
 * anchor, Init builds the collapsed bubble and hides the opened panel, and SetContent fills the
 * text and wires the OK and cancel handlers for the emote type. Open pauses traffic and fades the
 * panel in step by step; Close resumes traffic, and the accept and cancel handlers report the
 * choice through IBubble.Discard. Destroy runs when the control leaves the stage and releases its
 * handlers, tweens and images.
 */
using System;
using System.Linq;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Game.UI;
using Ixtarex.Engine.UI.Sprites;
using System.ComponentModel;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Controls;
using Game.Utils;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Menus.Shop;
using Game.Data;
using Game.Utils.TokenTables;
using Game.Utils.Extensions;
using Game.Components.Gameplay;
using UserInterface.Managers;
using UserInterface.Components.Info;
using Game.Components.PlayerProfile;

namespace UserInterface.Menus.HUD.Controls
{
    /// <summary>
    /// Init and SetContent use the Sprites-category properties below without creating them, so each
    /// must already be set when either method runs.
    /// </summary>
    [UIAsset("Menus/UITemplates/notifications/traffic_bubble.ui")]
    public class TrafficInteractionBubble : Ixtarex.Engine.UI.Controls.ContainerControl
    {
        #region Components
        /// <summary>
        /// Background of the collapsed bubble, created in Init; its width is used to center _ico.
        /// </summary>
        UserInterface.Controls.BitmapBase _bgBubble;
        /// <summary>
        /// Icon on the collapsed bubble; Trade swaps its image and anchoring, and Rewards hides it.
        /// </summary>
        UserInterface.Controls.BitmapBase _ico;

        /// <summary>
        /// Open and Close stop all three of these before starting new ones, so an animation that
        /// has not finished never runs against the next one on the same targets.
        /// </summary>
        Tween _openAnimation;
        TweenSequence _openAnimationSequence;
        Tween _bubbleAnimation;
        #endregion

        #region public variables
        [Category("Sprites")]
        public ContainerControl _bubbleContainer { get; set; }
		[Category("Sprites")]
        public ContainerControl _openedContainer { get; set; }
		[Category("Sprites")]
        public NineSliceSprite _openedBg { get; set; }
		[Category("Sprites")]
        public UserInterface.Controls.BitmapBase _bubblePointer { get; set; }
		[Category("Sprites")]
        public UserInterface.Controls.BitmapBase _customerPicture { get; set; }
		[Category("Sprites")]
        public UserInterface.Controls.TextBase _customerName { get; set; }
		[Category("Sprites")]
        public UserInterface.Controls.TextBase _customerText { get; set; }

		[Category("Sprites")]
        public Widgets.FancyButton _laterButton { get; set; }
		[Category("Sprites")]
        public Widgets.FancyButton _Okbutton { get; set; }
		[Category("Sprites")]
        public Widgets.FancyButton _cancelButton { get; set; }
		[Category("Sprites")]
        public ContainerControl _tokenContainer { get; set; }
		[Category("Sprites")]
        public RecipeItem _rewardItem { get; set; }
		[Category("Sprites")]
        public RecipeItem _tradeItem { get; set; }
		[Category("Sprites")]
        public RecipeItem _tokenCost { get; set; }
		[Category("Sprites")]
        public UserInterface.Controls.TextBase _sidePanelTitle { get; set; }

        public Building _building { get; set; }
        /// <summary>
        /// Reads through _bubbleData, so it is only valid while bubble data is set and not yet
        /// cleared by Destroy.
        /// </summary>
        public bool IsTrade { get { return _bubbleData.Emote.Data.Type == Game.Data.Emote.EType.Trade; } }
        #endregion

        #region private variables
        private GameObject _anchor;
        /// <summary>
        /// Set with an "as" cast, so it holds null when the given IBubble is not an EmoteBubble.
        /// </summary>
        private EmoteBubble _bubbleData;
        /// <summary>
        /// Choice passed to IBubble.Discard: OnCancel sets it to false and OnAccept sets it to true
        /// before closing.
        /// </summary>
        private bool _response = false;
        /// <summary>
        /// Guard for Open and Close, so a second Open or Close while already in that state does
        /// nothing and traffic is not paused or resumed twice.
        /// </summary>
        public bool isOpen = false;
        private float _customerPictureScale;

        /// <summary>
        /// Height of every TrafficInterractionToken, read through its static height property.
        /// </summary>
        private const float _icoHeight = 85f;

        /// <summary>
        /// Accept animation; it is killed before a new one starts and again in Destroy.
        /// </summary>
        private TweenSequence bounceOut;
        
        #endregion

        #region properities

        /// <summary>
        /// World position of the bubble; OnTapNotif centers the camera on it.
        /// </summary>
        public Vector3 Position { get { return _bubbleData.Position; } }

        #endregion
        #region private methods

        /// <summary>
        /// Builds nothing; an instance made this way needs SetData before it is shown.
        /// </summary>
        public TrafficInteractionBubble() : base()
        {
        }

        /// <summary>
        /// Init must run before SetContent, because SetContent positions _ico against _bgBubble,
        /// and both are created in Init.
        /// </summary>
        public TrafficInteractionBubble(IBubble bubble, GameObject anchor) : base()
        {
            _bubbleData = bubble as EmoteBubble;
            _anchor = anchor;

            // Hooks teardown to removal from the stage, so handlers and tweens are released when
            // the bubble leaves the display list.
            RemovedFromStage += this.Destroy;

            // Keeps name and message in step with the current language; Destroy removes this
            // subscription.
            Game.GameDll.World.GetLocalization().LanguageChanged += OnLanguageChanged;

            Init();
            SetContent();
        }

        /// <summary>
        /// Runs the same setup as the two-argument constructor, for instances built with the
        /// parameterless one.
        /// </summary>
        public void SetData(IBubble bubble, GameObject anchor)
        {
            _bubbleData	= bubble as EmoteBubble;
			_anchor		= anchor;
            
			RemovedFromStage += Destroy;

            Game.GameDll.World.GetLocalization().LanguageChanged	+= OnLanguageChanged;

            Init();
            SetContent();
        }

        /// <summary>
        /// Reassigns the name and message from bubble data, keeping the current text when the name
        /// is empty or null or the message is empty; after Destroy clears _bubbleData it does
        /// nothing.
        /// </summary>
        void OnLanguageChanged(Culture? from, Culture to)
        {
            if(_bubbleData != null)
            {
                _customerName.Text = _bubbleData.Character.Name != "" && _bubbleData.Character.Name != null ? _bubbleData.Character.Name : _customerName.Text;
                _customerText.Text = _bubbleData.Message != "" ? _bubbleData.Message : _customerText.Text;
            }
        }

        /// <summary>
        /// Configures the bubble for its emote type; for example, a Trade bubble in a 600-wide
        /// token container sets the shared RecipeItem.width to 600 / 3 - 30 = 170.
        /// </summary>
        public void SetContent()
        {
            // Centers the icon horizontally on the background, e.g. a 104-wide background and a
            // 64-wide icon give X = 52 - 32 = 20.
            _ico.X = _bgBubble.Width * 0.5f - _ico.Width * 0.5f;
            _ico.Y = _bgBubble.Y + 30;

            // An empty image path keeps the image from the template.
            _customerPicture.Img    = _bubbleData.Character.HeadImagePath != "" ? _bubbleData.Character.HeadImagePath : _customerPicture.Img;
            _customerPicture.UpdateLayout();

            _customerName.Text      = _bubbleData.Character.Name != "" && _bubbleData.Character.Name != null ? _bubbleData.Character.Name : _customerName.Text;
            _customerText.Text      = _bubbleData.Message != "" ? _bubbleData.Message : _customerText.Text;

            // An emote type not listed here gets no OK or cancel handler.
            switch (_bubbleData.Emote.Data.Type)
            {
                // A task shows no items; OK only accepts.
                case Game.Data.Emote.EType.Task:
                    _tokenContainer.Visible = false;
					
					_Okbutton.TouchTap += OnAccept;
                    break;
                // OK for a Find emote first opens the building's menu and then accepts; a hint
                // building's data takes priority over a placed building instance.
                case Game.Data.Emote.EType.Find:
                    string name = (_bubbleData.Emote.HintBuildingData != null) ? _bubbleData.Emote.HintBuildingData.Name : _bubbleData.Emote.HintBuildingInst.Name;

					_Okbutton.TouchTap += OnFindButtonClicked;

					_tokenContainer.Visible = false;
                    break;
                // A reward bubble hides the icon, relabels OK as claim and shows only the first
                // reward entry, so RewardsTable must hold at least one entry.
                case Game.Data.Emote.EType.Rewards:
                    _ico.Visible = false;
                    _sidePanelTitle.StringID = "menu.REWARDS_BUTTON";

                    _Okbutton.Label.StringID = "menu.CLAIM";
                    _Okbutton.TouchTap += OnAccept;

                    // Static, so this sets the width for every RecipeItem, and it must be set
                    // before SetContent runs on them; e.g. a 500-wide container gives 100.
                    RecipeItem.width = _tokenContainer.AnchorBounds.Width * 0.2f;

                    _rewardItem.Visible = true;
                    _tradeItem.Visible = _tokenCost.Visible = false;

                    _rewardItem.SetContent(_bubbleData.Emote.RewardsTable[0], isReward: true);

                    // A second reward item in notification mode (big amount, no background) goes
                    // into the collapsed bubble, so the reward is visible before the panel opens.
                    var testItem = DisplayObject.Create<RecipeItem>();

                    testItem.SetContent(_bubbleData.Emote.RewardsTable[0], isReward: true, inNotification: true);
                    testItem.X = 2f;

                    testItem.Y = _bgBubble.Y;

                    _bubbleContainer.AddChild(testItem);
                    break;
                // A trade shows a cost item from CostTable[0] and a reward item from
                // RewardsTable[0], so both tables need at least one entry, and both buttons are
                // wired.
                case Game.Data.Emote.EType.Trade:
                    _ico.Img = "Menus/assets/png/newUIAssets/icons/exchange_icon_128px.png";
                    _ico.Width = _ico.Height = 80;
					
					// The exchange icon is anchored to the top right of its parent instead of
					// being centered.
					_ico.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
					_ico.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Right;
					_ico.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Top;
					
					_ico.Padding = new Borders(0, 0, 16, 0);
					
					_bgBubble.Img = "Menus/assets/png/newUIAssets/frames/hud_exchange_bg.png";
					
                    _cancelButton.TouchTap += OnCancel;
                    _Okbutton.TouchTap += OnAccept;

                    _sidePanelTitle.StringID = "menu.TRADE";

                    RecipeItem.width = _tokenContainer.AnchorBounds.Width / 3 - 30;

                    _tokenCost.SetContent(_bubbleData.Emote.CostTable[0]);

                    _rewardItem.Visible = false;
                    _tokenCost.Visible = _tradeItem.Visible = true;
                    _tradeItem.SetContent(_bubbleData.Emote.RewardsTable[0], isReward: true);
                    break;
            }
        }
		
		/// <summary>
		/// Closes the panel and then tells the bubble it was closed, without discarding it.
		/// </summary>
		public void OnClose(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			Close();
			
			if(_bubbleData != null)
                ((IBubble)_bubbleData).Close();
		}

        /// <summary>
        /// Declines immediately: the panel closes and Discard(false) is called with no exit
        /// animation.
        /// </summary>
        private void OnCancel(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            _response = false;
            
            Close();

            if (_bubbleData != null)
                ((IBubble)_bubbleData).Discard(_response);
        }

        /// <summary>
        /// Sets the response to true and closes the panel. It then plays the bounce: the bubble
        /// shrinks from 1 to 0.88 over 160 ms, and after a 160 ms delay it grows to 1.5 while
        /// fading out over 340 ms. Only when that finishes is Discard(true) called.
        /// </summary>
        private void OnAccept(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            _response = true;

            Close();

            // animate out the bubble before discarding it
            if (bounceOut != null) bounceOut.Kill(false);
            bounceOut = new TweenSequence();
            bounceOut.Add(Tween.FromTo(_bubbleContainer, 160, new TweenProperties(null), new { scaleX=1f, scaleY=1f }, new { scaleX=0.88f, scaleY=0.88f }));
            bounceOut.Add(Tween.FromTo(_bubbleContainer, 340, new TweenProperties(null) { Delay = 160 }, new { scaleX=0.88f, scaleY=0.88f, alpha=1 }, new { scaleX=1.5f, scaleY=1.5f, alpha=0 }));
            bounceOut.OnComplete = o => {
                // Checked again here because Destroy may have cleared the data while the animation
                // ran.
                if (_bubbleData != null)
                    ((IBubble)_bubbleData).Discard(_response);
            };
            bounceOut.Play();
        }

        /// <summary>
        /// When the hint is building data, opens the shop on that building's tab and building id.
        /// Otherwise it redirects to the menu of the placed building instance. In both cases it
        /// then accepts.
        /// </summary>
        private void OnFindButtonClicked(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (_bubbleData.Emote.HintBuildingData != null)
            {
                // The menu stack belongs to the root of the stage's display tree.
                var root = DisplayObjectUtilities.GetRoot(Stage);
                var shoparg = new ShopMenuArg()
                {
                    tabID = _bubbleData.Emote.HintBuildingData.MenuTypeID,
                    buildingID = _bubbleData.Emote.HintBuildingData.Id
                };
                root.MenuStack.Push(typeof(ShopMenu), shoparg);
            }
            else
            {
                Utilities.Redirector.Redirect(_bubbleData.Emote.HintBuildingInst.Data.MenuID, _bubbleData.Emote.HintBuildingInst, Stage);
            }
            OnAccept(null, null);
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op for C# events, so every handler that
        /// SetContent or SetOpenContainerVisibility might have added is removed without checking.
        /// </summary>
        public void Destroy(object sender, EventArgs e)
        {
            if (bounceOut != null)
                bounceOut.Kill(false);

            this.TouchTap -= OnTapNotif;
            this.TouchTap -= OnAccept;
			_Okbutton.TouchTap -= OnFindButtonClicked;
			_Okbutton.TouchTap -= OnAccept;
			
			if(_cancelButton != null)
				_cancelButton.TouchTap -= OnCancel;
			
			Game.GameDll.World.GetLocalization().LanguageChanged	-= OnLanguageChanged;
			
			_openAnimation?.Stop();
			_bubbleAnimation?.Stop();
      _openAnimationSequence?.Stop();
			
			// Images under this control are unloaded here, so the bubble is not meant to be shown
			// again after Destroy.
			MenuUtils.UnloadImages(this);
			
			// Clearing the data makes OnLanguageChanged, OnClose, OnCancel and the accept callback
			// skip their bubble calls.
			_bubbleData		= null;
        }

        private void Init()
        {
            // The whole control is 912 by 320; the opened panel is sized to match.
            AnchorBounds = new Rectangle(0, 0, 912, 320 );

            //background
            _bubbleContainer	= new ContainerControl {
				AnchorBounds = new Rectangle(0, 0, 104, 120 ),
				NormalizedPivot = new Vector2(0.5f, 0.5f),
                X = 170,
                Y = 110,
				MouseChildren = false,
				MouseEnabled = false
            };
            AddChild(_bubbleContainer);

            _bgBubble = new UserInterface.Controls.BitmapBase("Menus/assets/png/newUIAssets/frames/hud_claim_bg.png");
            _bubbleContainer.AddChild(_bgBubble);

            _ico = new UserInterface.Controls.BitmapBase("Menus/assets/png/" + UserInterface.Assets.Hud.icon_road);
            _ico.X = _bgBubble.Width * 0.5f - _ico.Width * 0.5f;
            _ico.Y = _bgBubble.Y + 20;
            _bubbleContainer.AddChild(_ico);
			
			// The opened panel starts fully transparent; Open fades it in.
			_openedContainer.AnchorBounds = new Rectangle(0,0, AnchorBounds.Width, AnchorBounds.Height );
			_openedContainer.Alpha = 0f;
			
			// Centers the pointer under the panel, e.g. a 912-wide panel and a 40-wide pointer
			// give X = 456 - 20 = 436.
			_bubblePointer.X = _openedContainer.AnchorBounds.Width * 0.5f - _bubblePointer.Width * 0.5f;
            _bubblePointer.Y = _openedContainer.AnchorBounds.Height + _bubblePointer.Height - 5;
            _bubblePointer.MouseEnabled = false;
			
			_sidePanelTitle.StringID = "menu.TRAFFIC_REQUIREMENTS";
            _sidePanelTitle.MouseEnabled = false;

            _openedBg.MouseEnabled = false;
            // A chained assignment: ScaleX takes ScaleY, and that value is stored in
            // _customerPictureScale.
            _customerPictureScale = _customerPicture.ScaleX = _customerPicture.ScaleY;

            _customerName.Text = "";
            _customerText.Text = "";

			// Offsets the opened panel up and to the left of the control's origin.
			_openedContainer.X = -200;
			_openedContainer.Y = -120f;
			// Hides the panel and arms the first tap handler for the collapsed state.
			SetOpenContainerVisibility(null);
        }

		/// <summary>
		/// Removes itself first so further taps do nothing while the panel is open;
		/// SetOpenContainerVisibility adds it back after Close.
		/// </summary>
		private void OnTapNotif(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			this.TouchTap -= OnTapNotif;
            Open();
            // Re-adds the parent to its own parent; in a Flash-style display list this moves it to
            // the top of the drawing order, so the opened bubble draws above its siblings.
            if (Parent != null && Parent.Parent != null)
            {
                Parent.Parent.AddChild(Parent);
            }

            if (_bubbleData != null)
                ((IBubble)_bubbleData).Open();

            // Assumes the main camera carries an IsoCameraBehavior; the camera is centered on the
            // bubble's world position.
            var cam = Stage.World.MainCamera.GameObject.FindComponent<IsoCameraBehavior>();
            cam.CenterAtPosition(Position, true);
		}

        /// <summary>
        /// Resumes traffic and grows the collapsed bubble back from 0.5 to full size and opacity
        /// over 400 ms, with an offset of 380 ms. The panel scales to 1.25 while fading out, and
        /// its completion hides it and adds the tap handler again.
        /// </summary>
        private void Close()
		{
            if (!isOpen)
                return;
			
			Stage.World.GetTraffic().PauseTraffic(false);

			float dur = 400;

            isOpen = false;
            _bubbleContainer.ScaleX = _bubbleContainer.ScaleY = 0.5f;

			_openAnimation?.Stop();
			_bubbleAnimation?.Stop();
      _openAnimationSequence?.Stop();
			
			_bubbleAnimation = Tween.To(_bubbleContainer, dur, new TweenProperties(new { scaleX = 1f, scaleY = 1f, alpha = 1f }, dur - 20, Back.EaseOut));
			
			_openAnimation = Tween.To(_openedContainer, dur, new TweenProperties(new { scaleX = 1.25f, scaleY = 1.25f, alpha = 0f }, 0, Back.EaseIn){OnComplete = SetOpenContainerVisibility});
        } 

		/// <summary>
		/// Pauses traffic, shrinks and fades the collapsed bubble, and resets every part of the
		/// panel to hidden. It then starts each part at its own offset from the 200 ms base:
		/// background at 200, picture at 600, name at 800, message at 850, pointer at 960, cancel
		/// at 900, and OK and tokens at 1000.
		/// </summary>
		private void Open()
		{
            if (isOpen)
                return;

            Stage.World.GetTraffic().PauseTraffic(true);

			float dur = 200;

            isOpen = true;

			_openAnimation?.Stop();
			_bubbleAnimation?.Stop();
      _openAnimationSequence?.Stop();

			_openedContainer.ScaleX = _openedContainer.ScaleY = 1;
			_openedContainer.Visible = true;
			_openedContainer.Alpha = 0f;
            _openedBg.ScaleX = 0f;
			_bubblePointer.Alpha = 0f;
            // The pointer starts tucked under the panel, and its tween moves it to two pixels
            // above the bottom of the background.
            _bubblePointer.Y = _openedContainer.AnchorBounds.Height - _bubblePointer.Height;
            _customerPicture.Alpha = 0f;
            // The picture is reset to 192 by 192 on every open.
            _customerPicture.Size = new Vector2(192, 192);

            _customerName.Alpha = 0f;
            _customerText.Alpha = 0f;
			
			_bubbleAnimation = Tween.To(_bubbleContainer, dur, new TweenProperties(new { scaleX = 0.5f, scaleY = 0.5f, alpha = 0f }, 0, Back.EaseIn));
			
			_openAnimation = Tween.To(_openedContainer, dur, new TweenProperties(new { alpha = 1f }, dur - 20, Cubic.EaseIn));

			_openAnimationSequence = new TweenSequence();
			_openAnimationSequence.Add(new Tween(_openedBg, dur*1.5f, new TweenProperties(new { scaleX = 1f, scaleY = 1f }, dur, Cubic.EaseOut )));
			_openAnimationSequence.Add(new Tween(_customerPicture, dur, new TweenProperties(new { alpha = 1f }, dur * 3)));
			_openAnimationSequence.Add(new Tween(_bubblePointer, dur*1.5f, new TweenProperties(new { alpha = 1, Y = _openedBg.Size.Y - 2 }, dur * 4.8f, Cubic.EaseInOut)));
            _openAnimationSequence.Add(new Tween(_customerName, dur, new TweenProperties(new { alpha = 1f }, dur * 4)));
            _openAnimationSequence.Add(new Tween(_customerText, dur, new TweenProperties(new { alpha = 1f }, dur * 4 + 50)));
			
			if(_Okbutton != null){
				
				_Okbutton.Alpha = 0f;
				_openAnimationSequence.Add(new Tween(_Okbutton, dur, new TweenProperties(new { alpha = 1f }, dur*5)));
			}
			
			if(_cancelButton != null){
				
				_cancelButton.Alpha = 0f;
				_openAnimationSequence.Add(new Tween(_cancelButton, dur, new TweenProperties(new { alpha = 1f }, dur*5-100)));
			}
			
			var tempType		= _bubbleData.Emote.Data.Type;
			
			// Only trade and reward bubbles show the token container, so only these fade it in.
			if(tempType == Game.Data.Emote.EType.Trade || tempType == Game.Data.Emote.EType.Rewards)
			{
				_tokenContainer.Alpha = 0f;
				_openAnimationSequence.Add(new Tween(_tokenContainer, dur, new TweenProperties(new { alpha = 1f }, dur*5)));
			}
			
			_openAnimationSequence.Play();

            // Refreshes the token container's layout once the item widths from SetContent are in
            // place.
            _tokenContainer.UpdateLayout();
        }

		/// <summary>
		/// Called from Init and as the completion of the close tween. It adds one tap handler each
		/// time: a reward bubble claims on a tap without opening, and every other type opens.
		/// OnTapNotif removes itself when it runs.
		/// </summary>
		private void SetOpenContainerVisibility(object sender)
		{
			_openedContainer.Visible = false;
            if (_bubbleData.Emote.Data.Type == Game.Data.Emote.EType.Rewards)
            {
                TouchTap += OnAccept;
            }
            else
            {
                TouchTap += OnTapNotif;
            }
		}

        /// <summary>
        /// Builds a nine-slice button whose pressed state is the same asset tinted black at 20%.
        /// The label is sized to the button and set as its Label, so its StringID can be changed
        /// later, as SetContent does for the OK button.
        /// </summary>
        private Widgets.FancyButton CreateButton(float width, float height, int fontSize, string text, string asset)
        {
            var assetUp = new NineSliceSprite(asset, width, height, 0, 26, 0, 26);
            var assetDown = new NineSliceSprite(asset, width, height, 0, 26, 0, 26);
			assetDown.Tint(0x000000, 0.2f);

            var button = new Widgets.FancyButton(assetUp.Width, assetUp.Height, assetUp, assetDown, assetUp);

            var label = new UserInterface.Controls.TextBase {
                FontName = "rajdhani_semibold",
				TextColor = 0x3A3532,
                Name = "buttonText",
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Middle,
				FontSize = fontSize,
				Width = button.AnchorBounds.Width,
				Height = button.AnchorBounds.Height,
				StringID = text,
			};

            button.AddChild(label);

            button.Label = label;

            return button;
        }

        /// <summary>
        /// Builds a red nine-slice button with a cancel icon scaled to 70% of the height and
        /// centered. The pressed state repeats it with a dark tint and also serves as the third
        /// state.
        /// </summary>
        private Widgets.FancyButton CreateTrashButton(float width, float height)
        {
            var assetUp = new Sprite();

            var bgUp = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.btn_generique_red, width, height, 0, 26, 0, 26);
            assetUp.AddChild(bgUp);

            var icoUp = new UserInterface.Controls.BitmapBase(UserInterface.Assets.garage.icn_cancel_request);
            icoUp.Height =  height * 0.7f;
            icoUp.ScaleX = icoUp.ScaleY;
            icoUp.X = bgUp.X + bgUp.Width * 0.5f - icoUp.Width * 0.5f;
            icoUp.Y = bgUp.Y + bgUp.Height * 0.5f - icoUp.Height * 0.5f;
            assetUp.AddChild(icoUp);


            var assetDown = new Sprite();

            var bgDown = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.btn_generique_red, width, height, 0, 26, 0, 26);
            assetDown.AddChild(bgDown);


            var icoDown = new UserInterface.Controls.BitmapBase(UserInterface.Assets.garage.icn_cancel_request);
            icoDown.Height = height * 0.7f;
            icoDown.ScaleX = icoUp.ScaleY;
            icoDown.X = bgUp.X + bgUp.Width * 0.5f - icoDown.Width * 0.5f;
            icoDown.Y = bgUp.Y + bgUp.Height * 0.5f - icoDown.Height * 0.5f;
            assetDown.AddChild(icoDown);

            assetDown.Tint(0x000000, 0.2f);

            return new Widgets.FancyButton(assetUp.Width, assetUp.Height, assetUp, assetDown, assetDown, -50f);
        }

        /// <summary>
        /// Builds a button from the find image scaled to the given width with its aspect kept. The
        /// single-line label starts at the button's right edge, is four button-widths wide and is
        /// upper-cased.
        /// </summary>
        public static Widgets.FancyButton CreateFinderButton(float width, string text)
        {
            var assetUp = new UserInterface.Controls.BitmapBase(UserInterface.Assets.common.btn_find);
            assetUp.Width = width;
            assetUp.ScaleY = assetUp.ScaleX;

            var assetDown = new UserInterface.Controls.BitmapBase(UserInterface.Assets.common.btn_find);
            assetDown.Width = width;
            assetDown.ScaleY = assetDown.ScaleX;
            assetDown.Tint(0, 20);

            var button = new Widgets.FancyButton(assetUp.Width, assetUp.Height, assetUp, assetDown, assetDown, 0, new Widgets.FancyButton.TapAnimationParams());

            var label = new Textfield
            {
                FontName = "Raleway_SemiBoldItalic",
                TextColor = 0x3A3532,
                Name = "buttonText",
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                FontSize = 35,
                Width = button.AnchorBounds.Width * 4,
                Height = button.AnchorBounds.Height,
                Multiline = false,
                AntiSpillType = AntiSpillType.None,
                X = button.AnchorBounds.Width,
                Text = text.ToLocalUpper()
            };

            button.AddChild(label);

            return button;
        }
		#endregion

        #region TrafficInterractionToken
        /// <summary>
        /// A token icon with its amount written at the bottom right; the shared static width must
        /// be set before construction, and the height is fixed at _icoHeight.
        /// </summary>
        public class TrafficInterractionToken : Control
        {
            #region public variables

            public static float width { get; set; }

            public static float height { get { return _icoHeight; } }

            public string DisplayName;
            #endregion

            #region private variables
            private UserInterface.Controls.BitmapBase _icoToken;
            private UserInterface.Controls.TextBase tf_label;
            private float _icoMargins = 20f;

            private int _amount;
            #endregion

            #region private methods

            /// <summary>
            /// A null display name leaves DisplayName unset, so no image is loaded.
            /// </summary>
            public TrafficInterractionToken(string displayName = null, int amount = 0) : base()
            {
                if(displayName != null)
                {
                    DisplayName = displayName;
                }

                _amount = amount;

                Init();
            }

            private void Init()
            {
                // Starts at the shared width; when an image is given, the icon is scaled to 85
                // high with its aspect kept, and the bounds shrink to the icon's width.
                AnchorBounds = new Rectangle(0, 0, width, height);

                _icoToken = new UserInterface.Controls.BitmapBase();
                AddChild(_icoToken);
                _icoToken.MouseChildren = _icoToken.MouseEnabled = false;

                if(DisplayName != null)
                {
                    _icoToken.Img = DisplayName;
                    _icoToken.Height = height;
                    _icoToken.ScaleX = _icoToken.ScaleY;
                    AnchorBounds = new Rectangle(0, 0, _icoToken.Width, height);
                }

                // The label covers the whole item and aligns to the bottom right, so the amount
                // sits in the icon's lower corner.
                tf_label                    = new UserInterface.Controls.TextBase();
                tf_label.Width              = AnchorBounds.Width;
                tf_label.Height             = AnchorBounds.Height;
                tf_label.FontSize           = 40;
                tf_label.FontName           = "rajdhani_semibold";
                tf_label.StyleSheet         = Config.TextColors.GetRequirementsStyleSheet();
                tf_label.Align              = TextFormatAlign.Right;
                tf_label.VAlign             = TextFormatVAlign.Bottom;
                tf_label.Multiline          = false;
                tf_label.MouseEnabled       = false;
                tf_label.TextColor          = 0xffffff;
                AddChild(tf_label);

                tf_label.Text               = _amount.ToString();
				tf_label.Filters			= Config.TextColors.BasicShadow;
            }
            #endregion
        }
        #endregion

        #region RecipeItem
        /// <summary>
        /// One token entry from a token table, with its icon, amount and a tooltip; the width is a
        /// static shared by every instance.
        /// </summary>
        [UIAsset("Menus/UITemplates/notifications/recipe_item.ui")]
        public class RecipeItem : Control, IToolTippable
        {
            #region public variables

            public static float width { get; set; }

            public static float height { get { return 80f; } }

            [Category("Sprites")]
            public UserInterface.Controls.BitmapBase IconSprite { get; set; }
            [Category("Sprites")]
            public UserInterface.Controls.TextBase SmallText { get; set; }
            [Category("Sprites")]
            public UserInterface.Controls.TextBase BigText { get; set; }
            [Category("Sprites")]
            public NineSliceSprite BackgroundSprite { get; set; }

            public IToolTipData TooltipData { get; private set; }
            #endregion

            #region private variables
            private ITokenTableEntry    _data;
            #endregion

            #region private methods

            public RecipeItem() : base()
            {
            }


            private void Init()
            {
            }

            /// <summary>
            /// Sends the player to the place where the current entry's token is obtained, using the
            /// stage for navigation.
            /// </summary>
            private void _findButton_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
            {
                UserInterface.Utilities.MenuUtils.RedirectFromToken(_data.Token, Stage);
            }

            /// <summary>
            /// Stores the entry and builds a tooltip with its description. A cost shows owned over
            /// required, e.g. 3 owned of 5 needed gives "3/5"; a reward shows only the amount. In
            /// notification mode only the big text is visible; otherwise the small text and
            /// background are shown.
            /// </summary>
            public void SetContent(Game.Utils.TokenTables.ITokenTableEntry data, bool isReward = false, bool inNotification = false)
            {
                _data                 = data;
                TooltipData 		  = new TokenToolTipData(data.Token);
                TooltipData.ShowDesc  = true;

                IconSprite.Img = data.Token.ProductionWheelIcon;
                IconSprite.Size = new Vector2(72, 72);

                // How many of this token the player owns.
                var coin = InventoryComponent.SafeLoader.Client.GetToken(data.Token.ID);

                if (!isReward)
                {
                    SmallText.Text = coin.ToString() + "/" + data.Amount.ToString();
                }
                else
                {
                    BigText.Text = SmallText.Text = data.Amount.ToString();
                }

                BigText.Visible = inNotification;
                SmallText.Visible = BackgroundSprite.Visible = !inNotification;
            }
            #endregion
        }
        #endregion
    }
}
