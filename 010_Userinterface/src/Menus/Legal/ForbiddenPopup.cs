/*
 * Shows a modal legal notice made of a dimmed backdrop, a centred window holding a fixed localised
 * message, and one bottom-bar button for each entry in the GenericPopupData passed to Show. The
 * close button's visibility also comes from that data. Pressing any button runs that entry's
 * callback and then hides the popup.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game.Utils;

namespace UserInterface.Menus.Legal
{
    internal class ForbiddenPopup : Popups.PopupBase
    {
        /// <summary>
        /// The text box is inset by this margin on both sides.
        /// </summary>
        private float _hMargin = 40;
        private float _vMargin = 40;

        private Controls.TextBase _desc;
        private Widgets.FlatGrey.TopBarWindow _window;

        public override void Show(Popups.PopupData data)
        {
            base.Show(data);
            Sprite bg = Utilities.Draw.DrawRectangle(LocalViewport, 0, null);
            bg.Alpha = 0.7f;
            AddChild(bg);

            // Show expects data.Data to be a GenericPopupData; its showCloseButton and buttons
            // fields drive the rest of the setup.
            Popups.Params.GenericPopupData castData = data.Data as Popups.Params.GenericPopupData;
            _window = new Widgets.FlatGrey.TopBarWindow("", Widgets.FlatGrey.TopBarWindow.Style.Popup, 140);
            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.CENTER;
            _window.closeButton.Visible = castData.showCloseButton;
            AddChild(_window);

            _desc = new Controls.TextBase
            {
                Name = "Disclaimer",
                Width = _window.content.AnchorBounds.Width - 2 * _hMargin,
                Height = _window.content.AnchorBounds.Height,
                FontName = "Raleway_SemiBoldItalic",
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.MIDDLE,
                AntiSpillType = AntiSpillType.None,
                TextColor = 0x34424E,
                FontSize = 40,
                Multiline = true,
                X = _hMargin,
                Text = LocStringExtensions.LocString("menu.LEGAL_FORBIDDEN_DECS")
            };
            _window.content.AddChild(_desc);

            foreach (var buttonData in castData.buttons)
            {
                Widgets.FancyButton btn = Utilities.MenuUtils.CreateNineSliceButton(320, 80, buttonData.img, buttonData.name, 40, 0x3A3532, TextFormatAlign.CENTER, null);
                // The foreach variable is a new one on every iteration, so each button's delegate
                // keeps its own entry's callback.
                btn.onClick += delegate () { Click(buttonData.callback); };
                btn.Name = buttonData.labelSFX;
                _window.bottomBar.AddChild(btn);
            }
            HorizontalLayout bottomBarLayout = new HorizontalLayout
            {
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.CENTER,
                HSpacing = 20,
                Container = _window.bottomBar
            };
            // Runs after every button is added, so the whole row gets laid out.
            bottomBarLayout.UpdateLayout();
        }

        private void Click(Action callback)
        {
            // A null callback is skipped, but the popup still hides.
            callback?.Invoke();             
            Hide();
            
        }
    }
}
