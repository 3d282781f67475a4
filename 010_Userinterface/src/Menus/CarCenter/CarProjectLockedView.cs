/*
 * Builds the view shown for a car that is not yet available: the car name, its make logo, an
 * unlock-level line, a keys counter, a start-research button, a claim button, a
 * research-in-progress panel and a horizontal row for task items. The constructor creates every
 * child once and keeps them in fields. SetContent refills the text and images for one car and
 * re-registers the claim button with MenuInteractions for tutorial highlighting. Show and Hide
 * toggle visibility, and Advance runs one pass after SetContent when the research panel was
 * visible, hiding the claim button and that panel. Task rows invoke onFind with their task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Generic;
using Game.Progression;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using UserInterface.Bridges;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Assets = UserInterface.Assets;

namespace UserInterface.Menus.CarCenter
{
    internal class CarProjectLockedView : Control
    {
        public delegate void OnFind(ITask task);

        public delegate void OnStartResearch(string project);

        public delegate void OnSpeedUpResearch(string project);

        public delegate void OnClaim(string project);

        /// <summary>
        /// Public callback fields that the owner assigns; onFind is invoked by the find button of
        /// each task row built in CreateTask.
        /// </summary>
        public OnFind onFind;
        public OnStartResearch onStartResearch;
        public OnSpeedUpResearch onSpeedUpResearch;
        public OnClaim onClaim;

        /// <summary>
        /// The data passed to the most recent SetContent call; it stays null until the first call.
        /// </summary>
        public PlayerProgressionComponent.ICarInfo newData { get; private set; }

        private Textfield _carName;
        private BitmapBase _makeImg;
        private Textfield _reachLevel;

        private CurrencyButton _keysDisplay;
        private Sprite _gradientBox;

        private ContainerControl _tasksContainer;
        private HorizontalLayout _layout;

        private FancyButton _startResearchButton;

        private TextWithIcon _timeToComplete;

        private FancyButton _claimButton;

        private TextWithIcon _claimCost;

        private ContainerControl _researchingPanel;

        private Textfield _timeleft;

        private FancyButton _speedUpButton;

        private TextWithIcon _payAmount;

        private Textfield _free;

        private MenuInteractions _menuInteractions;

        /// <summary>
        /// Layout constants for the task row: three slots per row, each 130 high, with an 80-wide
        /// gap between slots. _itemsSpacing doubles as the speed-up button height, and
        /// _itemsPadding as the find button height.
        /// </summary>
        private const int _maxItems = 3;
        private const float _margins = 10;
        private const float _itemHeight = 130;
        private const float _itemsPadding = 100;
        private const float _itemsSpacing = 80;

        /// <summary>
        /// Every child is created and positioned here, in view coordinates derived from width and
        /// height. CreateResearchingPanel and CreateStartButton also assign fields (_speedUpButton,
        /// _payAmount, _free, _timeToComplete), so they must run here before any other method uses
        /// those fields.
        /// </summary>
        public CarProjectLockedView(float width, float height, MenuInteractions interactions)
        {
            _menuInteractions = interactions;
            AnchorBounds = new Rectangle(0, 0, width, height);

            #region gradient
            _gradientBox = new Sprite();
            _gradientBox.Graphics.BeginFill(0x00000000);
            _gradientBox.Graphics.DrawRect(0, 0, AnchorBounds.Width, 420);
            _gradientBox.Graphics.EndFill();
            _gradientBox.MouseEnabled = _gradientBox.MouseChildren = false;
            _gradientBox.Y = AnchorBounds.Y + AnchorBounds.Height;
            // Puts the box's bottom edge on the view's bottom edge, using the drawn 420-high
            // rectangle; with a height of 1080 the box's Y is 660.
            _gradientBox.Y = AnchorBounds.Y + AnchorBounds.Height - _gradientBox.Height;
            AddChild(_gradientBox);

            var shadus = new BitmapBase();
            // A fade image turned a quarter turn so that it runs across the box. Its length is set
            // to the view width plus 200, and X of -100 shifts it so that the extra length
            // overhangs the box's sides.
            shadus.Img = Assets.common.bg_title_fade;
            shadus.RotationZ = -90;
            shadus.Width = 200;
            shadus.Height = AnchorBounds.Width + 200;
            shadus.X = -100;
            shadus.Y = 5;
            shadus.MouseEnabled = shadus.MouseChildren = false;
            _gradientBox.AddChild(shadus);
            #endregion

            #region start research button
            _startResearchButton = CreateStartButton(250, 90);
            _startResearchButton.Name = nameof(_startResearchButton);
            // Centred horizontally and placed 60 above the view's bottom edge.
            _startResearchButton.X = (width - _startResearchButton.AnchorBounds.Width) / 2;
            _startResearchButton.Y = height - _startResearchButton.AnchorBounds.Height - 60;
            _startResearchButton.onClick += OnStartResearchButton;
            _startResearchButton.interactable = false;
            AddChild(_startResearchButton);

            _claimButton = MenuUtils.CreatePayButton(250, 90, out _claimCost, Assets.tokens.token_currency_keys);
            _claimButton.Name = nameof(_claimButton);
            _claimButton.X = (width - _claimButton.AnchorBounds.Width) / 2;
            _claimButton.Y = height - _claimButton.AnchorBounds.Height - 110; //110 to be over gradient
            _claimButton.onClick += OnClaimButton;
            AddChild(_claimButton);
            #endregion

            #region researching panel
            _researchingPanel = CreateResearchingPanel(width, 280);
            // The panel sits 30 above the bottom edge; its own children are stacked upward from
            // its bottom inside CreateResearchingPanel.
            _researchingPanel.Y = height - _researchingPanel.AnchorBounds.Height - 30;
            AddChild(_researchingPanel);
            #endregion

            #region tasks container
            _tasksContainer = new ContainerControl();
            // The row is the view width minus 220 wide, and X of 110 centres it. For width 1920
            // the row is 1700 wide and spans 110 to 1810.
            _tasksContainer.AnchorBounds = new Rectangle(0, 0, width - (_margins * 2) - 200, _itemHeight);
            _tasksContainer.X = 110;
            _tasksContainer.Y = height - _itemHeight - 90;
            AddChild(_tasksContainer);

            // The horizontal layout arranges whatever is added to _tasksContainer and centres the
            // row both ways inside it.
            _layout = new HorizontalLayout();
            _layout.VAnchor = VerticalAnchor.MIDDLE;
            _layout.HAnchor = HorizontalAnchor.CENTER;
            _layout.Container = _tasksContainer;
            #endregion

            #region car name
            _carName = new Textfield();
            _carName.X = _margins;
            // The car name is placed relative to the task row, 200 above it, so moving the row
            // moves the title as well.
            _carName.Y = _tasksContainer.Y - 200;
            _carName.Height = 60;
            _carName.Width = width - (_margins * 2);
            _carName.FontName = "Raleway_SemiBoldItalic"; 
            _carName.Align = TextFormatAlign.CENTER;
            _carName.VAlign = TextFormatVAlign.BOTTOM;
            _carName.AntiSpillType = AntiSpillType.ReduceFont;
            _carName.TextColor = 0xB8F1FF;
            _carName.FontSize = 70;

            AddChild(_carName);
            #endregion

            #region reach level
            _reachLevel = new Textfield();
            _reachLevel.X = _margins;
            // Placed 50 below the bottom of the car name field.
            _reachLevel.Y = _carName.Y + _carName.Height + 50;
            _reachLevel.Height = 50;
            _reachLevel.Width = width - (_margins * 2);
            _reachLevel.FontName = "rajdhani_semibold"; 
            _reachLevel.Align = TextFormatAlign.CENTER;
            _reachLevel.VAlign = TextFormatVAlign.BOTTOM;
            _reachLevel.AntiSpillType = AntiSpillType.None;
            _reachLevel.TextColor = 0xB8F1FF;
            _reachLevel.FontSize = 45;
            _reachLevel.MouseEnabled = false;

            AddChild(_reachLevel);

            var glow = new GlowFilter(new Ixtarex.Engine.Color32(0x64, 0x82, 0xD9, 0xFF), 6, 6);
            glow.BlurX = glow.BlurY = 20;
            glow.Strength = 2;

            _reachLevel.Filters = new[] {glow};
            #endregion

            _makeImg = new BitmapBase();
            _makeImg.Name = nameof(_makeImg);
            _makeImg.MouseEnabled = _makeImg.MouseChildren = false;
            AddChild(_makeImg);

            // The keys counter is anchored to the parent's top-right corner and offset by its
            // padding, so it does not depend on the width or height passed in.
            _keysDisplay = new CurrencyButton(290, 90, Constants.CURRENCYID_KEYS);
            _keysDisplay.Name = "btn_keys";
            _keysDisplay.AnchorReference = AnchorReference.Parent;
            _keysDisplay.HAnchor = HorizontalAnchor.RIGHT;
            _keysDisplay.VAnchor = VerticalAnchor.TOP;
            _keysDisplay.Padding = new Borders(25, 655, 0f, 0);
            AddChild(_keysDisplay);
        }

        /// <summary>
        /// Drops the MenuInteractions reference before the base disposal. After this, SetContent
        /// would fail on its unguarded Highlight call.
        /// </summary>
        public override void Dispose()
        {
            _menuInteractions = null;
            base.Dispose();
        }
        
        /// <summary>
        /// Call this each time a different car is displayed. When car is null, the title falls back
        /// to the data id and the make logo keeps its previous image. The unlock-level line is
        /// filled only when isLocked is true and is cleared otherwise. keysAmount updates the
        /// counter, and hasHighlight decides whether the claim button gets the tutorial highlight.
        /// </summary>
        public void SetContent(PlayerProgressionComponent.ICarInfo data, Car car, int keysAmount, bool hasHighlight, bool isLocked = false)
        {
            newData = data;
            
            _keysDisplay.Visible = true;
            _keysDisplay.CurrencyValue = keysAmount;

            _carName.Text = car != null ? ((NamedData)car.Token).Name.ToLocalUpper() : newData.Data.Id.ToLocalUpper();
            if(isLocked)
                _reachLevel.Text = string.Format("menu.CAR_RESEARCH_UNLOCKS_AT_LEVEL".LocString(), newData.Data.Token.UnlockLevel.ToString());
            else
                _reachLevel.Text = "";
           
            
            List<ContainerControl> registeredTutoControlCars = new List<ContainerControl>();
            
            _claimButton.Visible = false;
            _startResearchButton.Visible = false;
            // Clears task rows left from the previous car so they do not pile up across calls.
            _tasksContainer.RemoveAllChildren();
            // Requests one Advance pass only when the research panel is currently shown; Advance
            // then hides it.
            NeedsAdvance = _researchingPanel.Visible;

            if (car != null)
            {
                var make = car.CarMake;
                _makeImg.Img = make.Img;
                // The logo's width is fixed at 425, and copying ScaleX to ScaleY keeps its aspect
                // ratio. It is then centred on the car name's midpoint and set 25 above the name
                // field's top.
                _makeImg.Width = 425;
                _makeImg.ScaleY = _makeImg.ScaleX;
                _makeImg.X = _carName.X + _carName.Width * 0.5f - _makeImg.Width*0.5f;
                _makeImg.Y = _carName.Y - _makeImg.Height - 25;
            }
            
            // Removes any earlier tutorial highlight from the claim button before the
            // registrations are rebuilt, so a highlight from a previous car does not carry over
            // when hasHighlight is false. This call has no null guard, unlike the calls after it.
            _menuInteractions.Highlight(_claimButton,false,HighlightPriority.prio_tutorial,false);
            // Both tutorial registrations are cleared and then registered again, so tutorial
            // lookups see only the controls from this call.
            _menuInteractions?.ClearRegisteredControl(MenusTypes.TYPE_CAR_PROJECT_CLAIM_BUTTON);
            _menuInteractions?.ClearRegisteredControl(MenusTypes.TYPE_CAR_PROJECT_CARS);
            
            _menuInteractions?.RegisterControl(MenusTypes.TYPE_CAR_PROJECT_CARS, registeredTutoControlCars.ToArray());
            _menuInteractions?.RegisterControl(MenusTypes.TYPE_CAR_PROJECT_CLAIM_BUTTON, _claimButton);
            
            if(hasHighlight)
                _menuInteractions.Highlight(_claimButton,true,HighlightPriority.prio_tutorial,false);
        }

        /// <summary>
        /// Plays the locked-car presentation audio event when the world has a global audio
        /// component. When it has none, the view is shown without sound.
        /// </summary>
        public void Show()
        {
            Visible = true;

            var audioActor = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            if(audioActor != null)
            {
                audioActor.StartAction("Play_AE_locked_car_presentation");
            }
        }

        public void Hide()
        {
            // Unregisters the claim button so the tutorial cannot target it while the view is
            // hidden.
            _menuInteractions?.ClearRegisteredControl(MenusTypes.TYPE_CAR_PROJECT_CLAIM_BUTTON);
            Visible = false;
        }

        /// <summary>
        /// Runs the base update first, then resets NeedsAdvance so that this pass happens only once
        /// per SetContent request.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            NeedsAdvance = false;

            _claimButton.Visible = false;
            _researchingPanel.Visible = false;
            _researchingPanel.Visible = false;
        }

        private void OnStartResearchButton()
        {
        }
        
        private void OnSpeedUpButton()
        {
        }
        
        private void OnClaimButton()
        {
        }

        /// <summary>
        /// Builds one task slot whose width is a third of the row after two gaps are removed: for a
        /// 1700-wide row, (1700 - 160) / 3 ≈ 513. The find button sits at X 0, and both text lines
        /// start at X 120, just past the 120-wide button. The car argument must be non-null because
        /// its name is read.
        /// </summary>
        private ContainerControl CreateTask(ITask task, Car car)
        {
            var container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, (_tasksContainer.AnchorBounds.Width - _itemsSpacing * (_maxItems-1)) / (_maxItems), _itemHeight);
            
            var message = new Textfield();
            message.Height = _itemHeight;
            message.Y = 15;
            message.Width = container.AnchorBounds.Width;
            message.FontName = "rajdhani_semibold"; 
            message.Align = TextFormatAlign.LEFT;
            message.VAlign = TextFormatVAlign.TOP;
            message.AntiSpillType = AntiSpillType.None;
            message.TextColor = 0xFFFFFF;
            message.FontSize = 40;
            message.Text = task.Message;
            message.X = 120;
            container.AddChild(message);
            
            var carName = new Textfield();
            carName.Height = _itemHeight;
            carName.Width = container.AnchorBounds.Width;
            carName.FontName = "Raleway_SemiBoldItalic"; 
            carName.Align = TextFormatAlign.LEFT;
            carName.VAlign = TextFormatVAlign.MIDDLE;
            carName.AntiSpillType = AntiSpillType.None;
            carName.TextColor = 0xffffff;
            carName.FontSize = 35;
            carName.X = 120;
            // With Y at -30, the car name sits above the message line, which starts at Y 15.
            carName.Y = -30;
            carName.Text = car.Name.ToLocalUpper();
            container.AddChild(carName);

            // A completed task shows a check mark at the slot's right edge instead of a find
            // button. At height 90 in a 130-high slot, its Y is (130 - 90) / 2 = 20.
            if (task.IsCompleted)
            {
                var checkIcon = new BitmapBase(Assets.specializations.icn_completed, false, 50, 50);
                checkIcon.Height = 90;
                checkIcon.ScaleX = checkIcon.ScaleY;
                checkIcon.X = container.AnchorBounds.Width - checkIcon.Width;
                checkIcon.Y = (container.AnchorBounds.Height - checkIcon.Height) / 2;
                container.AddChild(checkIcon);
            }
            else
            {
                var findButton = CreateFindButton();
                findButton.X = 0;
                findButton.Y = (container.AnchorBounds.Height - findButton.AnchorBounds.Height) / 2;
                // The lambda captures this task, so each slot reports its own task to onFind.
                findButton.onClick += () => onFind?.Invoke(task);
                container.AddChild(findButton);
            }
            
            return container;
        }

        private FancyButton CreateFindButton()
        {
            // The button is 120 by 100, and the icon is centred on (60, 50), the button's
            // midpoint. Setting Height to 60 and then copying ScaleY to ScaleX keeps the icon's
            // aspect ratio.
            var button = MenuUtils.CreateNineSliceButton(120, _itemsPadding, "Menus/assets/png/" + Assets.common.btn_generique_blue);
            
            var icon = new BitmapBase();
            icon.Img = Assets.common.icon_find;
            icon.Height = 60;
            icon.ScaleX = icon.ScaleY;
            icon.X = 60 - icon.Width * 0.5f;
            icon.Y = 50 - icon.Height * 0.5f;
            Colorize.Tint(icon, 0xFFFFFF, 100);
            icon.MouseChildren = icon.MouseEnabled = false;

            
            button.additionalContent.AddChild(icon);
            
            return button;
        }

        /// <summary>
        /// Each separator is exactly _itemsSpacing wide, so it fills one of the gaps that
        /// CreateTask leaves between slots. The 4-wide bar is centred in it: (80 - 4) / 2 = 38.
        /// </summary>
        private ContainerControl CreateSeparator()
        {
            var separator = new ContainerControl();
            separator.AnchorBounds = new Rectangle(0, 0, _itemsSpacing, _itemHeight);

            var bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, 4, separator.AnchorBounds.Height);
            Colorize.Tint(bg, 0x3E4E56);
            bg.X = (separator.AnchorBounds.Width - bg.Width) / 2;
            
            separator.AddChild(bg);

            return separator;
        }

        /// <summary>
        /// The children are stacked upward from the panel's bottom. For height 280 and an 80-high
        /// skip button, the button's Y is 280 - 80 - 30 = 170, the time-left field's Y is 170 - 50
        /// - 20 = 100, and the label's Y is 100 - 35 = 65.
        /// </summary>
        private ContainerControl CreateResearchingPanel(float width, float height)
        {
            var panel = new ContainerControl();
            panel.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(panel);
            
            #region speedup

            // The out parameters assign _payAmount and _free from the skip button's parts.
            _speedUpButton = MenuUtils.CreateSkipButton(360, _itemsSpacing, out _payAmount, out _free,10, 60, 50);
            _speedUpButton.X = (width - _speedUpButton.AnchorBounds.Width) / 2;
            _speedUpButton.Y = height - _speedUpButton.AnchorBounds.Height - 30;
            _speedUpButton.onClick += OnSpeedUpButton;
            panel.AddChild(_speedUpButton);
            #endregion
            
            #region time left

            _timeleft = new Textfield();
            _timeleft.X = _margins;
            _timeleft.Height = 50;
            _timeleft.Y = _speedUpButton.Y - _timeleft.Height - 20;
            _timeleft.Width = width - (_margins * 2);
            _timeleft.FontName = "rajdhani_semibold"; 
            _timeleft.Align = TextFormatAlign.CENTER;
            _timeleft.VAlign = TextFormatVAlign.BOTTOM;
            _timeleft.AntiSpillType = AntiSpillType.None;
            _timeleft.TextColor = 0xFFFFFF;
            _timeleft.FontSize = 45;
            panel.AddChild(_timeleft);
            
            #endregion
            
            #region research in progress label

            var researchInProgressLabel = new Textfield();
            researchInProgressLabel.X = _margins;
            researchInProgressLabel.Height = 35;
            researchInProgressLabel.Y = _timeleft.Y - researchInProgressLabel.Height;
            researchInProgressLabel.Width = width - (_margins * 2);
            researchInProgressLabel.FontName = "rajdhani_semibold"; 
            researchInProgressLabel.Align = TextFormatAlign.CENTER;
            researchInProgressLabel.VAlign = TextFormatVAlign.BOTTOM;
            researchInProgressLabel.AntiSpillType = AntiSpillType.None;
            researchInProgressLabel.TextColor = 0xC9D1D5;
            researchInProgressLabel.FontSize = 35;
            researchInProgressLabel.Text = "menu.RESEARCH_ENDS_IN_TITLE".LocString();

            panel.AddChild(researchInProgressLabel);
            #endregion

            return panel;
        }

        private FancyButton CreateStartButton(float width, float height)
        {
            // Two identical nine-slice backgrounds are built, and the second is tinted. The tinted
            // copy is passed for both remaining state slots of the FancyButton.
            var bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, width, height, 8, 8, 8, 8);
            var bgh = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, width, height, 8, 8, 8, 8);
            Colorize.Tint(bgh, 0x000000, 20);
            
            var button = new FancyButton(
                bg.Width,
                bg.Height,
                bg,
                bgh,
                bgh);
            
            var start = new Textfield();  
            start.Width = width;
            start.Height = 45;
            start.FontName = "rajdhani_semibold";
            start.TextColor = 0x2D3141;
            start.Align = TextFormatAlign.CENTER;
            start.VAlign = TextFormatVAlign.MIDDLE;
            start.FontSize = 40;
            start.AntiSpillType = AntiSpillType.None;
            start.Text = "menu.START_RESEARCH_BUTTON".LocString();
            button.AddChild(start);

            // The timer line fills the space left under the 45-high label, minus 5. For a 90-high
            // button that is 40, starting at Y 45.
            _timeToComplete = new TextWithIcon(width, height - start.Height - 5, "rajdhani_semibold", 40, Assets.common.icn_timer, 45, _margins, TextFormatAlign.CENTER, TextFormatVAlign.BOTTOM, true);
            _timeToComplete.Y = start.Y + start.Height;
            _timeToComplete.SetTextColor(0x2D3141);
            _timeToComplete.SetIconColor(0x2D3141);
            button.AddChild(_timeToComplete);
            
            return button;
        }
    }
}
