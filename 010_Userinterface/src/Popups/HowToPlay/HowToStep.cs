/*
 * Builds one numbered panel of a how-to-play popup: a tinted background, a glowing step picture, a
 * step number badge, a description, a column of reward icons on the right and an optional button.
 * The constructor only stores the size and root, then waits for AddedToStage, when Init creates
 * every child. SetContent must run after that, because the property setters and the per-step
 * methods all write to those children. SetContent stores the chosen step and button flag, then
 * dispatches to one of four SetStep methods that fill the properties, add icons to the side
 * container and adjust positions. Setting StepImagePath re-lays the picture through AlignImage, so
 * any step-specific placement has to come after it.
 */
using Ixtarex.Aspects;
using System;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Assets;
using UserInterface.Managers;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Popups.HowToPlay
{
    public class HowToStep: ContainerControl
    {
        /// <summary>
        /// Number shown in the badge; SetContent sets it from 1 to 4 according to the chosen enum
        /// value.
        /// </summary>
        private int _step;
        private string _stepDesc;
        private string _stepButtonlabel;
        private string _stepImagePath;

        private NineSliceSprite _bg;
        private BitmapBase _imageGlow;
        private BitmapBase _imageStep;
        private TextBase _stepLabel;
        private FancyButton _stepButton;

        //just for the number
        private NineSliceSprite _stepNumberBg;
        private TextBase _stepNumberLabel;

        private ContainerControl _sideContainer;

        /// <summary>
        /// Size passed to the constructor, kept until Init turns it into AnchorBounds, which every
        /// layout calculation reads.
        /// </summary>
        private float _width;
        private float _height;
        private RootManager _root;
        /// <summary>
        /// Records the step last passed to SetContent.
        /// </summary>
        public SpeedControlHowToStep CurrentStep;
        /// <summary>
        /// Read by the SetStep methods to decide whether CreateButton runs before the properties
        /// are filled.
        /// </summary>
        private bool _showButton;

        /// <summary>
        /// Selects which content SetContent builds; the order matches the displayed numbers, with
        /// Garage as 1 and Show as 4.
        /// </summary>
        public enum SpeedControlHowToStep
        {
            Garage,
            DriversLounge,
            Race,
            Show
        }

        public int Step 
        { 
            get
            {
                return _step;
            }
            set
            {
                _step = value;
                // Fails if used before Init, because the badge label only exists once the control
                // has been added to the stage.
                _stepNumberLabel.Text = _step.ToString();
            }
        }
        public string StepDesc
        {
            get
            {
                return _stepDesc;
            }
            set
            {
                _stepDesc = value;
                _stepLabel.Text = value;
            }
        }
        public string StepButtonlabel
        {
            get
            {
                return _stepButtonlabel;
            }
            set
            {
                _stepButtonlabel = value;

                // The button exists only when SetContent asked for one. Its text field is found by
                // the name Label, which CreateNineSliceButton assigns only for non-empty text;
                // CreateButton always passes some.
                if (_stepButton != null)
                    ((_stepButton.additionalContent as DisplayObjectContainer).GetChildByName("Label") as Textfield).Text = value;
            }
        }     
        
        public string StepImagePath
        {
            get
            {
                return _stepImagePath;
            }
            set
            {
                _stepImagePath = value;
                // Clearing first means the assignment below is always a change from empty, even
                // when the same path is set again.
                _imageStep.Img = "";
                _imageStep.Img = _stepImagePath;
                // AlignImage resets size and position, so a caller wanting a different layout must
                // apply it after setting this property.
                AlignImage();
            }
        }

        public HowToStep(float width, float height, RootManager root) : base()
        {
            _width = width;
            _height = height;
            _root = root;
            // Child creation is deferred to Init, so none of the children exist until the control
            // is added to the stage.
            AddedToStage +=new EventHandler(Init); 
        }

        public void SetContent(SpeedControlHowToStep step, bool showButton)
        {
            CurrentStep = step;
            _showButton = showButton;

            // Any other value falls to the default and leaves the panel with Init's placeholder
            // content.
            switch (step)
            {
                case SpeedControlHowToStep.Garage:
                    SetStepGarage();                    
                    break;
                case SpeedControlHowToStep.DriversLounge:
                    SetStepDriversLounge();
                    break;
                case SpeedControlHowToStep.Race:
                    SetStepRace();
                    break;
                case SpeedControlHowToStep.Show:
                    SetStepShow();
                    break;
                default:
                    break;
            }
        }

        private void SetStepGarage()
        {
            // The button is created before StepButtonlabel is set, so the setter finds it and
            // writes the label.
            if (_showButton)
                CreateButton("yes");

            Step = 1;
            StepDesc = "event.garage_step".LocString();
            StepImagePath = shop.shop_atomic_part_orders;
            StepButtonlabel = "buildings.BUILDING_ATOMIC_PART_ORDERS".LocString();

            var gold = new BitmapBase();
            gold.Img = tle.token_ticket_blue;

            // Each ticket is drawn at half size. The three are stacked in a staggered column at X
            // 40, 20 and 0.
            var s = 0.5f;
            gold.ScaleY = gold.ScaleX = s;
            _sideContainer.AddChild(gold);
            gold.X = 40;

            var green = new BitmapBase();
            green.Img = tle.token_ticket_red;

            s = 0.5f;
            green.ScaleY = green.ScaleX = s;
            _sideContainer.AddChild(green);
            // The negative offset makes each ticket overlap the one above by 5 pixels; the helmet
            // step uses +5 to leave a gap instead.
            green.Y = gold.Height - 5;
            green.X = 20;

            var red = new BitmapBase();
            red.Img = tle.token_ticket_yellow;

            s = 0.5f;
            red.ScaleY = red.ScaleX = s;
            _sideContainer.AddChild(red);
            red.Y = green.Y + green.Height - 5;

            // Placed relative to the right edge so the column follows the panel width; with a
            // width of 800 it starts at X 595.
            _sideContainer.X = AnchorBounds.Width - 205;
            _sideContainer.Y = 80;
        }

        private void SetStepDriversLounge()
        {
            if (_showButton)
                CreateButton("yes");

            Step = 2;
            StepDesc = "event.drivers_step".LocString();
            StepImagePath = speed_control.speed_control_helmet_shop;
            StepButtonlabel = "buildings.BUILDING_TRANSFORMER_SPEEDCONTROL_SHOP".LocString();

            var gold = new BitmapBase();
            gold.Img = tle.token_helmet_blue;

            var s = 0.4f;
            gold.ScaleY = gold.ScaleX = s;
            _sideContainer.AddChild(gold);
            gold.X = 40;

            var green = new BitmapBase();
            green.Img = tle.token_helmet_red;

            s = 0.4f;
            green.ScaleY = green.ScaleX = s;
            _sideContainer.AddChild(green);
            green.X = 20;
            green.Y = gold.Height + 5;

            var red = new BitmapBase();
            red.Img = tle.token_helmet_yellow;

            s = 0.4f;
            red.ScaleY = red.ScaleX = s;
            _sideContainer.AddChild(red);
            red.Y = green.Y + green.Height + 5;

            _sideContainer.X = AnchorBounds.Width - 195;
            _sideContainer.Y = 80;

            // Overrides the position AlignImage applied when StepImagePath was set, keeping its
            // size but shifting it 43 pixels right of centre, at Y 45.
            _imageStep.X = AnchorBounds.Width / 2f - _imageStep.Width / 2f + 43f;
            _imageStep.Y = 45;

            // The glow is recentred after every move of the image so that their middles coincide.
            _imageGlow.X = _imageStep.X + _imageStep.Width / 2f - _imageGlow.Width / 2;
            _imageGlow.Y = _imageStep.Y + _imageStep.Height / 2 - _imageGlow.Height / 2;
        }

        private void SetStepRace()
        {
            if (_showButton)
                CreateButton("", 9306108);

            Step = 3;
            StepDesc = "event.race_step".LocString();
            StepImagePath = speed_control.speed_control_billboards;
            StepButtonlabel = "event.race_caps".LocString();
            // The glow takes the same tint as the race button and becomes more opaque than the 0.5
            // that Init gives it.
            Colorize.Tint(_imageGlow, 9306108);
            _imageGlow.Alpha = 0.75f;

            var gold = new BitmapBase();
            gold.Img = tle.img_trophy_gold;
            _sideContainer.AddChild(gold);

           
            _sideContainer.X = AnchorBounds.Width - 195;
            _sideContainer.Y = 20;

            // Wider than the AlignImage default: with a width of 800 the image is 575 wide instead
            // of 525, and ScaleY copies ScaleX to keep the aspect ratio.
            _imageStep.Width = AnchorBounds.Width - 225f;
            _imageStep.ScaleY = _imageStep.ScaleX;
            // For a width of 800: X = 400 - 287.5 + 38 = 150.5.
            _imageStep.X = AnchorBounds.Width / 2f - _imageStep.Width / 2f + 38f;
            _imageStep.Y = 65;

            _imageGlow.X = _imageStep.X + _imageStep.Width / 2f - _imageGlow.Width / 2;
            _imageGlow.Y = _imageStep.Y + _imageStep.Height / 2 - _imageGlow.Height / 2;
        }

        private void SetStepShow()
        {
            // Unlike the race step, this button gets no colour and no icon.
            if (_showButton)
                CreateButton("");

            Step = 4;
            StepDesc = "event.show_step".LocString();
            StepImagePath = speed_control.speed_control_race;
            StepButtonlabel = "menu.REWARDS_BUTTON".LocString();

            var gold = new BitmapBase();
            gold.Img = currencies.icon_gem;
            _sideContainer.AddChild(gold);

            gold.X = 15;

            var keys = new BitmapBase();
            keys.Img = tokens.token_currency_keys;

            // Only the keys icon is scaled. The gem keeps its natural size, and its height sets
            // how far down the keys start.
            keys.ScaleX = keys.ScaleY = 0.3f;
            _sideContainer.AddChild(keys);
            keys.Y = gold.Height + 10;


            _sideContainer.X = AnchorBounds.Width - 165;
            _sideContainer.Y = 80;

            _imageStep.Width = AnchorBounds.Width - 225f;
            _imageStep.ScaleY = _imageStep.ScaleX;
            _imageStep.X = AnchorBounds.Width / 2f - _imageStep.Width / 2f + 33f;
            _imageStep.Y = 65;

            _imageGlow.X = _imageStep.X + _imageStep.Width / 2f - _imageGlow.Width / 2;
            _imageGlow.Y = _imageStep.Y + _imageStep.Height / 2 - _imageGlow.Height / 2;
        }

        /// <summary>
        /// Add containers and backgrounds
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            //base properties
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            //background
            _bg = new NineSliceSprite("Menus/assets/png/" + Assets.achievements.bg_panel, AnchorBounds.Width, AnchorBounds.Height ,0, 185, 0, 185);
            // Children are added in drawing order: background, glow, picture, badge, labels, then
            // side container. The button comes later from CreateButton and so lies above all of
            // them.
            AddChild(_bg);
            Colorize.Tint(_bg, 0, 1.0f);
            _bg.Alpha = 0.5f;

            //img depends on step 
            _imageGlow = new BitmapBase();
            // The glow is added before the step picture so it sits behind it. Its scale is set
            // only here; the SetStep methods and AlignImage only move it.
            AddChild(_imageGlow);
            _imageGlow.Img = Assets.common.radial_gradient;
            _imageGlow.ScaleX = 0.7f;
            _imageGlow.ScaleY = 0.55f;
            Colorize.Tint(_imageGlow, 16553759);
            _imageGlow.Alpha = 0.5f;

            _imageStep = new BitmapBase();
            AddChild(_imageStep);


            //step number bg
            _stepNumberBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.img_skewed, 70, 55, 0, 16, 0, 16);
            AddChild(_stepNumberBg);
            Colorize.Tint(_stepNumberBg, 13858565);
            // The number label at X 163 is laid over this badge; both are 70 wide.
            _stepNumberBg.X = 165;

            //step number label
            _stepNumberLabel = new TextBase();
            _stepNumberLabel.Name = "_stepNumberLabel";
            _stepNumberLabel.FontSize = 55;
            _stepNumberLabel.Width = 70;
            _stepNumberLabel.Height = 45;
            _stepNumberLabel.FontName = "rajdhani_semibold";
            _stepNumberLabel.TextColor = 16777215;
            _stepNumberLabel.Align = TextFormatAlign.RIGHT;
            _stepNumberLabel.VAlign = TextFormatVAlign.CENTER;
            _stepNumberLabel.MouseEnabled = false;
            // Placeholder until the Step setter replaces it.
            _stepNumberLabel.Text = "1";
            AddChild(_stepNumberLabel);

            _stepNumberLabel.X = 163;
            _stepNumberLabel.Y = 5;

            //text
            _stepLabel = new TextBase();
            _stepLabel.Name = "_stepLabel";
            _stepLabel.FontSize = 38;
            // Same width reduction that the Race and Show steps apply to their pictures.
            _stepLabel.Width = AnchorBounds.Width - 225f;
            _stepLabel.Height = 45;
            _stepLabel.FontName = "rajdhani_semibold";
            _stepLabel.TextColor = 16777215;
            _stepLabel.Align = TextFormatAlign.LEFT;
            _stepLabel.VAlign = TextFormatVAlign.TOP;
            _stepLabel.Multiline = true;
            _stepLabel.MouseEnabled = false;
            _stepLabel.AntiSpillType = AntiSpillType.None;
            // Placeholder text, replaced when SetContent sets StepDesc.
            _stepLabel.Text = "THIS IS A LONG ASS TEXT BECAUUUUUUUUU" +
                              " UUUUUUUU UUUUUUUU UUUUUUSE THIS IS";
            AddChild(_stepLabel);

            _stepLabel.X = 115;
            _stepLabel.Y = _bg.Height / 2;           

            //side rewards container
            _sideContainer = new ContainerControl();
            // Created empty here; the SetStep methods add the reward icons and position it.
            AddChild(_sideContainer);

            AlignAssets();
        }

        /// <summary>
        /// The text WHATEV exists only so the named label is created; StepButtonlabel overwrites it
        /// afterwards.
        /// </summary>
        private void CreateButton(string ico, uint color = 0)
        {
            //button            
            _stepButton = CreateNineSliceButton(AnchorBounds.Width - 200, 75, "Menus/assets/png/" + Assets.tle.btn_orange, "WHATEV", 40, ico, color);
            AddChild(_stepButton);           

            // Centres the button on the background, then shifts it 75 pixels left; Y leaves 15
            // pixels below it. For an 800-wide panel the button is 600 wide and sits at X = 400 -
            // 300 - 75 = 25.
            _stepButton.X = (_bg.Width / 2) - _stepButton.Width / 2 - 75;
            _stepButton.Y = _bg.Height - _stepButton.Height - 15;
        }

        private void AlignImage()
        {
            // Default picture layout: 275 narrower than the panel, with height scaled to match,
            // centred with a 20-pixel right shift at Y 15. For a width of 800 it is 525 wide at X
            // = 400 - 262.5 + 20 = 157.5.
            _imageStep.Width = AnchorBounds.Width - 275f;
            _imageStep.ScaleY = _imageStep.ScaleX;
            _imageStep.X = AnchorBounds.Width / 2f - _imageStep.Width / 2f + 20f;
            _imageStep.Y = 15;

            _imageGlow.X = _imageStep.X + _imageStep.Width / 2f - _imageGlow.Width / 2;
            _imageGlow.Y = _imageStep.Y + _imageStep.Height / 2 - _imageGlow.Height / 2;
        }

        private void AlignAssets()
        {
        }

        /// <summary>
        /// Creates a nine-slice button with an optional label and icon.
        /// </summary>
        private FancyButton CreateNineSliceButton(float width, float height, string bg,
                                                  string text, int fontSize = 40, string ico = null, uint buttonColor = 0,
                                                  uint textColor = 3814706, TextFormatAlign textAlign = TextFormatAlign.RIGHT,
                                                  float iconMargins = 30, float textMargins = 0)
        {
            // Both skins share the background path and nine-slice margins of 70; they differ only
            // in tint.
            var skin = new NineSliceSprite(bg, width, height, 0, 70, 0, 70);

            // A colour of 0 is treated as no tint, so the skin keeps its source colours.
            if (buttonColor != 0)
                Colorize.Tint(skin, buttonColor);

            var skinOver = new NineSliceSprite(bg, width, height, 0, 70, 0, 70);

            // Coloured buttons get a fixed alternate tint on the second skin; plain ones get
            // colour 0 at 0.2 strength.
            if (buttonColor != 0)
                Colorize.Tint(skinOver, 7461077);
            else
                Colorize.Tint(skinOver, 0, 0.2f);

            var button = new FancyButton(skin.Width, skin.Height, skin, skinOver, skinOver);

            var label = new TextBase();
            
            // With empty or null text the label is created but never configured or attached.
            if (!string.IsNullOrEmpty(text))
            {
                label.FontName = "rajdhani_semibold";
                label.TextColor = textColor;
                label.Align = textAlign;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.CENTER;
                label.FontSize = fontSize;
                label.X = textMargins;
                // Margins apply on both sides, so the label spans the button width minus twice
                // textMargins.
                label.Width = button.AnchorBounds.Width - textMargins * 2;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.Squeeze;
                label.Text = text;
                button.additionalContent.AddChild(label);
            }
            // The ico string only switches the icon on; the image is always the find icon,
            // whatever value is passed.
            if (ico != "" && ico != null)
            {
                var icon = new BitmapBase(Assets.common.icon_find, false, 50, 50);
                // With the 75-high button from CreateButton and the default margin of 30, the icon
                // is 45 high with its width scaled to match. It is then centred vertically in the
                // button bounds, at 15 when those are 75 high.
                icon.Height = height - iconMargins;
                icon.ScaleX = icon.ScaleY;
                icon.X = 23;
                icon.Y = (button.AnchorBounds.Height - icon.Height) / 2;
                Colorize.Tint(icon, 2961729, 1);
                button.additionalContent.AddChild(icon);
            }

            return button;
        }
    }
}
