/*
 * Builds a modal alert prompt from a PromptData: a partly see-through backdrop over the whole
 * local viewport, a centred popup window with the title, an optional close button, a fixed warning
 * icon, an optional subtitle, an optional HTML description and one button per ButtonData. Show
 * calls base.Show first, so the data property is filled before anything is built. Each button
 * sends its click to Click, which runs the button's callback and then, if the data asks for it,
 * calls Hide. The close button calls Hide directly. Hide unloads the prompt's images and notifies
 * PromptClose listeners.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Draw = UserInterface.Utilities.Draw;
using Ixtarex.Engine;

namespace UserInterface.Prompts
{
    class AlertPrompt : PromptBase
    {
        /// <summary>
        /// Created fresh on each Show. Later steps add the icon, texts and buttons to its content
        /// and bottomBar containers.
        /// </summary>
        TopBarWindow _window;
        /// <summary>
        /// Horizontal inset for the subtitle and description: it is used as their X and subtracted
        /// twice from their width.
        /// </summary>
        const float _hMargins = 50f;
        const float _vMargins = 50f;
        /// <summary>
        /// Passed to the TopBarWindow constructor as the height of the footer area that holds the
        /// buttons.
        /// </summary>
        const float _footerHeight = 140f;
        const float _iconSize = 130f;

        public override void Show(PromptData data)
        {
            base.Show(data);
            // The backdrop rectangle is the prompt's own viewport, so it covers everything behind
            // the window.
            Rectangle rect = LocalViewport;
            Ixtarex.Engine.UI.Flash.Display.Sprite bg = new Ixtarex.Engine.UI.Flash.Display.Sprite();
            AddChild(bg);
            Draw.DrawRectangle(rect, 0x152e43, bg);
            // Set after drawing, so the whole filled rectangle is drawn at 70% opacity.
            bg.Alpha = 0.7f;

            _window = new TopBarWindow(data.title, TopBarWindow.Style.Popup, _footerHeight)
            {
                HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER,
                VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.MIDDLE
            };

            _window.closeButton.Visible = data.showCloseButton;
            // Hide is attached even when the button is hidden by the line above, so making it
            // visible later still closes the prompt.
            _window.closeButton.onClick += Hide;
            AddChild(_window);

            if (!data.closeButtonHasAnim)
            {
                // Clearing TapClip is the only change made when closeButtonHasAnim is false. The
                // button is still shown and still wired.
                _window.closeButton.TapClip = null;
            }

            // Add icon in content area
            BitmapBase icon = new BitmapBase(UserInterface.Assets.common.icon_careful);
            icon.Width = _iconSize;
            icon.Height = _iconSize;
            _window.content.AddChild(icon);

            if (!string.IsNullOrEmpty(data.subtitle))
            {
                Textfield subtitleText = new Textfield();
                subtitleText.FontName = "rajdhani_semibold";
                subtitleText.TextColor = 0xff0000;
                subtitleText.X = _hMargins;
                // With a content width of 600, the text spans 500 starting at X 50, which leaves
                // 50 on each side.
                subtitleText.Width = _window.content.AnchorBounds.Width - (_hMargins * 2f);
                subtitleText.Height = 60f;
                subtitleText.Align = TextFormatAlign.CENTER;
                subtitleText.VAlign = TextFormatVAlign.BOTTOM;
                subtitleText.AntiSpillType = AntiSpillType.None;
                subtitleText.FontSize = 40;
                subtitleText.Multiline = true;
                subtitleText.Text = data.subtitle;
                _window.content.AddChild(subtitleText);
            }

            // Declared outside the if block so the height check below can tell whether a
            // description was added.
            Textfield descText = null;
            if (!string.IsNullOrEmpty(data.desc))
            {
                descText = new Textfield();
                descText.FontName = "rajdhani_semibold";
                descText.TextColor = 0x34424e;
                descText.StyleSheet = TextColors.GetAlertPromptStyleSheet();
                descText.X = _hMargins;
                descText.Width = _window.content.AnchorBounds.Width - (_hMargins * 2f);
                descText.Height = 100f;
                descText.Align = TextFormatAlign.CENTER;
                descText.VAlign = TextFormatVAlign.BOTTOM;
                descText.AntiSpillType = AntiSpillType.None;
                descText.FontSize = 35;
                descText.Multiline = true;
                descText.HtmlText = data.desc;
                _window.content.AddChild(descText);
            }

            // Update window height here to take full notif display
            if (descText != null && _window.content.AnchorBounds.Height < descText.TextHeight)
            {
                _window.WindowHeight = descText.TextHeight + 440;
            }

            // Align content
            var content_layout = new VerticalLayout()
            {
                HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER,
                VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.MIDDLE,
                Container = _window.content,
            };
            // Lays out the children already in the content area, in the order they were added: the
            // icon, then the subtitle and description when present.
            content_layout.UpdateLayout();

            // With an empty button list the bottom bar stays empty, and only the close button, if
            // shown, can dismiss the prompt.
            foreach (PromptData.ButtonData buttonData in data.buttons)
            {
                float bg_width = 320f;
                float bg_height = 80f;
                string img = buttonData.img;
                string name = buttonData.name;
                int textSize = 40;
                int textColor = 0x3a3532;
                TextFormatAlign textAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
                float imgMargins = 0;

                // Every button has the same 320 by 80 size and text style. Only the image, label,
                // text margin and animation flag come from the ButtonData.
                FancyButton btn =
                    MenuUtils.CreateNineSliceButton(
                        bg_width,
                        bg_height,
                        img,
                        name,
                        textSize,
                        (uint)textColor,
                        textAlign,
                        null,
                        imgMargins,
                        buttonData.textMargin,
                        20,
                        false,
                        buttonData.hasAnimation,
                        "",
                        "rajdhani_semibold",
                        0);

                // The lambda captures this iteration's buttonData, since C# creates a new foreach
                // variable for each pass, so each button runs its own callback.
                btn.onClick += () =>
                {
                    Click(buttonData.callback, data.callHideOnButtonClick);
                };
                _window.bottomBar.AddChild(btn);
            }

            var footer_layout = new HorizontalLayout()
            {
                HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER,
                VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.MIDDLE,
                HSpacing = 20f,
                Container = _window.bottomBar,
            };
            // Runs after all buttons are added, so every button is spaced 20 apart and centred as
            // one row.
            footer_layout.UpdateLayout();
        }

        /// <summary>
        /// A null callback is skipped. When callHide is false the prompt stays open after the
        /// callback runs.
        /// </summary>
        void Click(Action callback, bool callHide)
        {
            if (callback != null)
            {
                callback();
            }
            if (callHide)
            {
                Hide();
            }
        }

    }
}
