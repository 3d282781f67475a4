/*
 * Builds a speech-bubble panel with a rounded, white-tinted, slightly transparent background, a
 * pointer image on its left edge, a single-line title and a multiline body text. The children are
 * created only when the sprite is first added to the stage. SetContent, OnResize and TextHeight
 * therefore need that to have happened first. SetContent fits the background height to both texts
 * and centres the pointer vertically. OnResize applies the stored width to the background and both
 * text fields again.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using System;
using UserInterface.Utilities;

namespace UserInterface.Components.Generic
{
    public class TextBubble : Sprite
    {
        private float _width;
        /// <summary>
        /// Inset of both text fields from the background's left and top edges; it is subtracted
        /// twice from the width, once for each side.
        /// </summary>
        private float _textMargin = 40;
        private NineSliceSprite _textBg;
        private BitmapBase _bubblePoint;
        private TextBase _tfContent;
        private TextBase _tfTitle;

        /// <summary>
        /// Height of the background, which SetContent sizes to hold both texts; it can be read only
        /// after Init has run.
        /// </summary>
        public float TextHeight { get { return _textBg.Height; } }

        public TextBubble(float width)
        {
            _width = width;
            // Building is deferred to the first AddedToStage, and Init unsubscribes itself so the
            // children are built only once.
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;
            float width = _width;

            _textBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg_round, width, 200, 0, 0, 0, 0);
            Colorize.Tint(_textBg, 0xffffff);
            AddChild(_textBg);
            _textBg.Alpha = 0.9f;

            _bubblePoint = new BitmapBase();
            _bubblePoint.Img = Assets.tutorial.pointe;
            AddChild(_bubblePoint);
            // Puts the pointer just left of the background, with its right edge touching the
            // background's left edge.
            _bubblePoint.X = _textBg.X - _bubblePoint.Width;
            _bubblePoint.Alpha = 0.9f;
            _bubblePoint.Y = 125;

            // Init label
            _tfTitle = new TextBase();
            _tfTitle.Name = "tfTitle";
            _tfTitle.Width = width - _textMargin * 2;
            _tfTitle.Height = 250;
            _tfTitle.TextColor = 0x884a0;
            _tfTitle.Multiline = false;
            _tfTitle.FontName = "rajdhani_semibold";
            _tfTitle.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _tfTitle.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            _tfTitle.Text = "Lorem ipsum";
            _tfTitle.FontSize = 35;
            _tfTitle.X = _textMargin;
            _tfTitle.Y = _textMargin;
            AddChild(_tfTitle);

            // Init label
            _tfContent = new TextBase();
            _tfContent.Name = "tfContent";
            _tfContent.Width = width - _textMargin * 2;
            _tfContent.Height = 250;
            _tfContent.TextColor = 0x19191b;
            _tfContent.Multiline = true;
            _tfContent.FontName = "rajdhani_semibold";
            _tfContent.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _tfContent.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            _tfContent.Text = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Aliquam quis ex condimentum, varius nibh vel, aliquam est. Integer laoreet facilisis velit quis ultrices. Maecenas nulla velit, blandit nec massa vitae, ullamcorper tempor nibh. Nunc in tempus nisl, consectetur consectetur nunc. Ut pharetra commodo ex eget tincidunt.";
            _tfContent.FontSize = 30;
            _tfContent.X = _textMargin;
            // Stacks the body directly under the title, using the title's measured text height.
            _tfContent.Y = _tfTitle.Y + _tfTitle.TextHeight;
            AddChild(_tfContent);
        }

        public void SetContent(string title, string text)
        {
            _tfTitle.Text = title;
            _tfContent.Text = text;

            // The background height is the title plus the body plus a margin above and below. For
            // example, 45 + 120 + 40 * 2 = 245, which puts the pointer at Y 122.5.
            _textBg.Height = _tfTitle.TextHeight + _tfContent.TextHeight + _textMargin * 2;
            _bubblePoint.Y = _textBg.Height * 0.5f;
        }

        public void OnResize(float width)
        {
            float w = _width;

            // Background
            _textBg.Width = w;
            _bubblePoint.X = _textBg.X - _bubblePoint.Width;
            // Resets the pointer to its initial Y, so SetContent must run again to centre it.
            _bubblePoint.Y = 125;

            // Label
            _tfTitle.Width = w - _textMargin * 2;

            // Content
            _tfContent.Width = w - _textMargin * 2;
            _tfContent.X = _textMargin;
            _tfContent.Y = _tfTitle.Y + _tfTitle.TextHeight;
        }
    }
}
