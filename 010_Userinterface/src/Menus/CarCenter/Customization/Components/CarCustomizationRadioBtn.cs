/*
 * Defines one radio-style button with a gray background, a text label, a square check box and a
 * check mark that shows while Selected is true. Selected only toggles the check mark and raises
 * nothing, so whoever owns the button decides which one is selected. A tap on an unselected button
 * plays a short scale bump and calls OnBtnSelected; a tap on a selected one does nothing here.
 * Removing the button from the stage detaches both of its handlers.
 */
namespace UserInterface.Menus.CarCenter.Customization.Components
{
    using Ixtarex.Engine.UI.Controls;
    using UserInterface.Controls;
    using Ixtarex.Engine.UI.Sprites;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Display;
    using UserInterface.Components.Generic;
    using Ixtarex.Engine.UI.Flash.Filters;
    using System;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine;
    using Colorize = UserInterface.Utilities.Colorize;
    using HorizontalAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign;
    using Easing = Ixtarex.Engine.UI.Animation.Easing;

    public class CarCustomizationRadioBtn : ContainerControl
    {
        public delegate void OnSelected();
        public OnSelected OnBtnSelected;

        NineSliceSprite _bg;
        TextBase _label;
        SkewedMask _checkBox;
        BitmapBase _checkMark;

        private bool _selected = false;
        /// <summary>
        /// Setting this does not call OnBtnSelected, so code that selects buttons directly does not
        /// trigger the tap path.
        /// </summary>
        public bool Selected { get => _selected;
            set
            {
                _selected = value; 
               _checkMark.Visible = _selected;
            }
        }
        int _index;
        /// <summary>
        /// Read-only from outside; it is set only through SetContent.
        /// </summary>
        public int Index
        {
            get => _index;
        }

        public CarCustomizationRadioBtn()
        {
            Init();
            RemovedFromStage += Destroy;
            Name = "CarCustomizationRadioBtn";
            MouseChildren = false;
        }

        public  void SetContent(string text, int index)
        {
            _label.Text = text;
            // The index is stored as given, so keeping it unique among sibling buttons is up to
            // the caller.
            _index = index;
        }

        private void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;
            TouchTap -= OnTouch;
        }

        private void Init()
        {
            // All sizes and positions below are derived from this 550 by 120 box.
            AnchorBounds = new Rectangle(0, 0, 550, 120);

            _bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_gray, AnchorBounds.Width, AnchorBounds.Height,10,24,13,24);

            // GamePad not interacting fix
            _bg.MouseEnabled = _bg.MouseChildren = false;  
            
            AddChild(_bg);

            _label = new TextBase();
            _label.Width = AnchorBounds.Width * 0.8f;
            _label.Height = AnchorBounds.Height;
            _label.FontName = "rajdhani_semibold";
            _label.TextColor = 0x89E3F3;
            _label.Align = HorizontalAlign.Left;
            _label.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _label.FontSize = 45;
            _label.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            // Placeholder text that stays until SetContent replaces it.
            _label.Text = "STANDARD";
            _label.X = _bg.Width * 0.05f;
            _label.Y = _bg.Y;
            _label.MouseEnabled = false;
            AddChild(_label);

            _checkBox = new SkewedMask(60, 60, 8, false, 0xFFFFFF, false);
            Colorize.Tint(_checkBox, 0x337C8D);

            // GamePad not interacting fix
            _checkBox.MouseEnabled = _checkBox.MouseChildren = false;  
            
            _checkBox.X = AnchorBounds.Width * 0.81f;
            // Centers the box vertically: with a height of 120 and a 60-high box, Y is 30.
            _checkBox.Y = AnchorBounds.Height * 0.5f - _checkBox.Height * 0.5f;
            AddChild(_checkBox);

            _checkMark = new BitmapBase();
            _checkMark.Img = Assets.common.checkmark;
            // The mark is 137.5 wide and scaled uniformly. X 418 and Y -18 place it over the check
            // box and above the button's top edge.
            _checkMark.Width = AnchorBounds.Width * 0.25f;
            _checkMark.ScaleY = _checkMark.ScaleX;
            _checkMark.X =     AnchorBounds.Width * 0.76f;
            _checkMark.Y =   - AnchorBounds.Height * 0.15f;
            _checkMark.Visible = false;
            AddChild(_checkMark);

            // A centered pivot makes Bump grow and shrink the button around its middle instead of
            // its corner.
            NormalizedPivot = new Vector2(0.5f, 0.5f);

            TouchTap += OnTouch;
        }

        private void OnTouch(object sender, TouchEventArgs touchEvent)
        {
            // Skipping selected buttons means a repeated tap neither bumps nor calls OnBtnSelected
            // again.
            if(!Selected)
            {
                Bump();
                OnBtnSelected?.Invoke();
            }
        }

        
        private void Bump()
        {
            ScaleX = ScaleY = 1.2f;
            // The scale jumps to 1.2 and then eases back to 1 over a duration of 420 with a
            // quartic ease-out.
            Tween.To(this, 420, new TweenProperties(new { ScaleX = 1, ScaleY = 1 }, 0, Easing.Quartic.EaseOut));
        }

    }
}
