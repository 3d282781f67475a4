/*
 * Builds a fixed-size research-project side panel containing a background, a race-class badge,
 * localized title and requirements labels, a hidden time-left text, three action buttons and four
 * recipe items in a grid. The constructor stores the size and then calls Init, which creates every
 * child in a fixed order and positions most of them from AnchorBounds. The upgrade, skip and claim
 * buttons all share the same bottom-centre position and are exposed through read-only properties.
 * Each recipe item reports pay taps through its PayTapped event to OnPayTapped, carrying the index
 * it was given at creation.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Menus.Racing;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter.ResearchProjectDetailComponents
{
    [FastAccess]
    public class ReseachProjectRightPanel: ContainerControl
    {
        /// <summary>
        /// Created once in Init. All three buttons get the same X and Y, and nothing in this class
        /// shows or hides any of them.
        /// </summary>
        FancyButton _btnStartUnlock, _skipButton, _claimButton;

        public FancyButton BtnStartUnlock {get{ return _btnStartUnlock;}}
        public FancyButton SkipButton {get{ return _skipButton;}}
        public FancyButton ClaimButton {get{ return _claimButton;}}

        BitmapBase _bg;

        /// <summary>
        /// Sets the width of all three nine-slice sprites in the upgrade button. It matches the 475
        /// passed for the skip and claim buttons, so the three overlapping buttons are the same
        /// width.
        /// </summary>
        private float _buttonLevelUpWidth = 475;

        /// <summary>
        /// _buttonTime is created inside CreateButtonUpgrade rather than directly in Init, so it
        /// exists only after that call.
        /// </summary>
        TextBase _stageName, _requirementsLabel, _timeLeft, _buttonTime;

        /// <summary>
        /// Filled through out parameters by MenuUtils.CreateSkipButton, not constructed here.
        /// </summary>
        TextWithIcon _payAmount;
        Textfield _free;
        /// <summary>
        /// Created in CreateButtonUpgrade and placed to the left of _buttonTime using that text's
        /// measured width.
        /// </summary>
        BitmapBase _timeIcon;

        RaceClassDisplay _raceClassDisplay;

        ContainerControl _recipeContainer;
        GridLayout _recipeContainerLayout;
        /// <summary>
        /// Holds exactly four items with Index values 0 to 3, in the order they were added to
        /// _recipeContainer.
        /// </summary>
        List<ResearchRecipeItem> _recipeList;

        CarMake _carMake;

        /// <summary>
        /// Must be set before Init runs, because Init sizes AnchorBounds and the background from
        /// them.
        /// </summary>
        float _width, _height;

        public ReseachProjectRightPanel(float width, float height)
        {
            _width = width;
            _height = height;

            // Runs last, so the layout below sees the width and height stored above.
            Init();
        }

        void ForceRefresh()
        {

        }

        void RefreshTimer()
        {

        }

        void RefreshRewards()
        {

        }
          
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            NeedsAdvance = false;

        }

        void RefreshRecipe(bool allPayed = false)
        {

        }

        void Init()
        {
            // Set before any child is created, because the label widths and every button position
            // read AnchorBounds.
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            _bg = new BitmapBase();
            _bg.Img = garage.bg_requirement;
            _bg.Width = _width;
            _bg.Height = _height;

            AddChild(_bg);

            _raceClassDisplay = new RaceClassDisplay(110, 100, 35);
            _raceClassDisplay.X = 205;
            _raceClassDisplay.Y = 60;
            AddChild(_raceClassDisplay);
            // The badge starts at class "1" and nothing else in this class changes it.
            _raceClassDisplay.SetClass("1");

            _stageName = new TextBase();
            _stageName.Name = "_stageName";
            _stageName.FontSize = 30;
            _stageName.Width = 300;
            _stageName.FontName = "Raleway_SemiBoldItalic";
            _stageName.TextColor = 0xD9E9F6;
            _stageName.Align = TextFormatAlign.LEFT;
            _stageName.VAlign = TextFormatVAlign.Baseline;
            _stageName.Multiline = true;
            _stageName.X = 320;
            _stageName.Y = 75;
            _stageName.MouseEnabled = false;
            _stageName.AntiSpillType = AntiSpillType.None;
            _stageName.Text = "menu.INITAL_DESIGN_STAGE".LocString();

            AddChild(_stageName);

            _requirementsLabel = new TextBase();
            _requirementsLabel.Name = "_requirementsLabel";
            _requirementsLabel.FontSize = 30;
            _requirementsLabel.Width = AnchorBounds.Width;
            _requirementsLabel.FontName = "rajdhani_semibold";
            _requirementsLabel.TextColor = 0xD9E9F6;
            _requirementsLabel.Align = TextFormatAlign.LEFT;
            _requirementsLabel.VAlign = TextFormatVAlign.Baseline;
            _requirementsLabel.MouseEnabled = false;
            _requirementsLabel.Text = global::Game.Utils.LocStringExtensions.LocString("menu.GARAGE_REQUIREMENTS");
            _requirementsLabel.AntiSpillType = AntiSpillType.None;
            _requirementsLabel.X = 185;
            _requirementsLabel.Y = 230;
            AddChild(_requirementsLabel);

            _timeLeft = new TextBase();
            _timeLeft.Name = "_timeLeft";
            _timeLeft.FontSize = 30;
            _timeLeft.Width = AnchorBounds.Width;
            _timeLeft.FontName = "rajdhani_semibold";
            _timeLeft.TextColor = 0xD9E9F6;
            _timeLeft.Align = TextFormatAlign.CENTER;
            _timeLeft.VAlign = TextFormatVAlign.Baseline;
            _timeLeft.MouseEnabled = false;
            _timeLeft.Text = "BADADADADA ITS THE ONE AND ONLY DRE";
            _timeLeft.AntiSpillType = AntiSpillType.None;

            // Hidden at creation; its Y is set further down, once the skip button's position is
            // known.
            _timeLeft.Visible = false;

            AddChild(_timeLeft);

            _btnStartUnlock = CreateButtonUpgrade();
            _btnStartUnlock.Name = "_btnUpgrade";
            // Centres the button horizontally and sets its bottom 80 units above the panel's
            // bottom edge. For example, with a panel width of 1000 and a button width of 475, X =
            // 500 - 237.5 = 262.5.
            _btnStartUnlock.X = AnchorBounds.Width * .5f - _btnStartUnlock.AnchorBounds.Width * .5f;
            _btnStartUnlock.Y = AnchorBounds.Height - _btnStartUnlock.AnchorBounds.Height - 80;

            AddChild(_btnStartUnlock);

            // Also returns the pay-amount display and the free-text field through out parameters,
            // which are stored in _payAmount and _free.
            _skipButton = MenuUtils.CreateSkipButton(475, 75, out _payAmount, out _free);

            AddChild(_skipButton);

            // Uses the same centring and bottom offset as the upgrade button, so the two occupy
            // the same slot.
            _skipButton.X = AnchorBounds.Width * .5f - _skipButton.AnchorBounds.Width * .5f;
            _skipButton.Y = AnchorBounds.Height - _skipButton.AnchorBounds.Height - 80;
            // Places the time-left text 15 units above the skip button's top. This must run after
            // the skip button's Y is set, and it uses the text height of whatever text the field
            // holds at this moment.
            _timeLeft.Y = _skipButton.Y - _timeLeft.TextHeight - 15;

            _claimButton = MenuUtils.CreateDefaultNineSliceButton(475, 75, "menu.CLAIM_RESEARCH_BUTTON".LocString());

            AddChild(_claimButton);

            _claimButton.X = AnchorBounds.Width * .5f - _claimButton.AnchorBounds.Width * .5f;
            // Same slot again, so all three buttons overlap.
            _claimButton.Y = AnchorBounds.Height - _claimButton.AnchorBounds.Height - 80;

            CreateRecipeContainer();
        }

        void CreateRecipeContainer()
        {
            _recipeContainer = new ContainerControl();
            // A 500 by 400 box anchored to the bottom-right corner of this panel, not to its
            // top-left.
            _recipeContainer.AnchorBounds = new Rectangle(0, 0, 500, 400);
            _recipeContainer.AnchorReference = AnchorReference.Parent;
            _recipeContainer.VAnchor = VerticalAnchor.BOTTOM;
            _recipeContainer.HAnchor = HorizontalAnchor.RIGHT;
            _recipeContainer.Padding = new Borders(300,0,0,120);
            AddChild(_recipeContainer);

            _recipeList = new List<ResearchRecipeItem>();
            for (int i = 0; i<4; i++)
            {
                ResearchRecipeItem item = new ResearchRecipeItem();
                // Subscribed before Index is assigned; the handler receives the index as an int
                // argument.
                item.PayTapped += OnPayTapped;
                item.Index = i;
                _recipeList.Add(item);
                _recipeContainer.AddChild(item);
            }

            _recipeContainerLayout = new GridLayout();
            _recipeContainerLayout.VAnchor = VerticalAnchor.BOTTOM;
            _recipeContainerLayout.HAnchor = HorizontalAnchor.RIGHT;
            _recipeContainerLayout.CellHeight = 0.7f;
            _recipeContainerLayout.CellWidth = 0.5f;
            // All four items were added before the layout is given the container, so the single
            // UpdateLayout call below positions every one of them.
            _recipeContainerLayout.Container = _recipeContainer;
            _recipeContainerLayout.UpdateLayout();
        }

        void OnPayTapped(int index)
        {

        }

        FancyButton CreateButtonUpgrade()
        {
            float btnheight = 75;

            // All three states use the same image, size and slice margins (0, 26, 0, 26). The
            // pressed state is only tinted black at 0.2, while the disabled state is desaturated
            // and then tinted the same way.
            var defaultBg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, _buttonLevelUpWidth, btnheight, 0, 26, 0, 26);
            var tapBg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, _buttonLevelUpWidth, btnheight, 0, 26, 0, 26);

            var disabledBg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, _buttonLevelUpWidth, btnheight, 0, 26, 0, 26);
            disabledBg.Desaturate();
            disabledBg.Tint(0x000000, 0.2f);
            tapBg.Tint(0x000000, 0.2f);


            // The button's size comes from the default sprite, so later positions use
            // ret.AnchorBounds instead of the raw constants.
            var ret = new FancyButton(defaultBg.Width, defaultBg.Height, defaultBg, tapBg, disabledBg);

            var buttonText = new Textfield();
            buttonText.FontName = "rajdhani_semibold";
            buttonText.TextColor = 0x3A3532;
            buttonText.Name = "buttonText";
            buttonText.Align = TextFormatAlign.LEFT;
            buttonText.VAlign = TextFormatVAlign.Baseline;

            buttonText.FontSize = 40;
            // The label is left-aligned and starts 30 units in. The time text below is
            // right-aligned with X = -20, so for a button width W its right edge sits at W - 40.
            buttonText.Width = ret.AnchorBounds.Width - 20;
            buttonText.Height = ret.AnchorBounds.Height;
            buttonText.AntiSpillType = AntiSpillType.Squeeze;
            buttonText.HtmlText = "menu.UPGRADE_CAPS".LocString();
            buttonText.X = 30;
            ret.additionalContent.AddChild(buttonText);

            _buttonTime = new TextBase();
            _buttonTime.FontName = "rajdhani_semibold";
            _buttonTime.TextColor = 0x3A3532;
            _buttonTime.Name = "_buttonTime";
            _buttonTime.Align = TextFormatAlign.RIGHT;
            _buttonTime.VAlign = TextFormatVAlign.Baseline;
            _buttonTime.FontSize = 40;
            _buttonTime.Width = ret.AnchorBounds.Width - 20;
            _buttonTime.Height = ret.AnchorBounds.Height;
            _buttonTime.AntiSpillType = AntiSpillType.Squeeze;
            // Sets the initial text, whose TextWidth is read once at 260 to position the icon.
            _buttonTime.HtmlText = "4h20m";
            _buttonTime.X = -20;
            ret.additionalContent.AddChild(_buttonTime);

            _timeIcon = new BitmapBase();
            _timeIcon.Img = "Menus/assets/png/" + UserInterface.Assets.common.icn_timer;
            // 75 - 40 gives an icon height of 35.
            _timeIcon.Height = btnheight - 40;
            // Puts the icon 60 units plus the time text's width to the left of the button's right
            // edge, so it sits just left of the right-aligned time.
            _timeIcon.X = ret.AnchorBounds.Width - _timeIcon.Width - _buttonTime.TextWidth - 60;
            _timeIcon.Y = 20;
            // Copies the vertical scale set by Height, so the icon keeps its proportions instead
            // of being stretched.
            _timeIcon.ScaleX =_timeIcon.ScaleY;
            // Tints the icon fully black to match the dark button text.
            _timeIcon.Tint(0x000000, 1);
            ret.additionalContent.AddChild(_timeIcon);

            return ret;
        }

    }

}
