/*
 * Shows a modal popup that dims the screen and centers a 980 by 582 panel. The panel holds a
 * description taken from the popup data and a single button whose click exits the application.
 * Show builds every child, wires the button and then tells the game client to ignore connection
 * errors, so RestartApplication can only be reached after Show has run.
 */
using EngineOnline.Engine;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game;
using UserInterface.Controls;
using UserInterface.Popups;
using UserInterface.Widgets;
using UserInterface.Utilities;
using Game.Online;
using Game.Utils;

namespace UserInterface.Menus.Social.GooglePlays
{
    class RequireRestartMenu : PopupBase
    {
        private Sprite _blocker;
        private ContainerControl _mainContainer;
        private NineSliceSprite _bg;
        private TextBase _requireDesc;
        private FancyButton _exitGame;

        public override void Show(PopupData data)
        {
            base.Show();
            Rectangle viewport = LocalViewport;
            _blocker = new Sprite();
            AddChild(_blocker);
            // The dimming layer covers the whole local viewport at 80% alpha, and its own mouse
            // events are turned off.
            Draw.DrawRectangle(viewport, 0x152e43, _blocker);
            _blocker.Alpha = 0.8f;
            _blocker.MouseEnabled = false;
            _mainContainer = new ContainerControl();
            _mainContainer.AnchorBounds = new Rectangle(0f, 0f, 980f, 582f);
            _mainContainer.VAnchor = VerticalAnchor.CENTER;
            _mainContainer.HAnchor = HorizontalAnchor.CENTER;
            AddChild(_mainContainer);

            _bg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.bg_popup_small, _mainContainer.AnchorBounds.Width, _mainContainer.AnchorBounds.Height, 10f, 10f, 10f, 10f);
            _mainContainer.AddChild(_bg);

			_requireDesc = new TextBase();
			_requireDesc.FontName = "Raleway_SemiBoldItalic";
			_requireDesc.TextColor = 0x3A3532;
			// The width is 980 - 120 = 860, and with X at 60 this leaves a 60-pixel margin on both
			// sides; the height is 0.7 × 582 = 407.4.
			_requireDesc.Width = _mainContainer.AnchorBounds.Width - 120f;
			_requireDesc.Height = _mainContainer.AnchorBounds.Height * 0.7f;
			_requireDesc.X = 60f;
			_requireDesc.Align = TextFormatAlign.CENTER;
			_requireDesc.VAlign = TextFormatVAlign.MIDDLE;
			_requireDesc.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
			_requireDesc.FontSize = 45;
			_requireDesc.Multiline = true;

			// A null or empty desc leaves the text unset, but data itself must be non-null because
			// desc is read from it.
			if (!string.IsNullOrEmpty(data.desc))
			{
			    _requireDesc.Text = data.desc;
			}

			_mainContainer.AddChild(_requireDesc);

            // The label is the REPLAY string on Android and OK on every other platform, while the
            // click action is the same for both.
            _exitGame = MenuUtils.CreateDefaultNineSliceButton(300, 75, PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android ? "menu.REPLAY".LocString() : "menu.OK".LocString());
            _exitGame.HAnchor = HorizontalAnchor.CENTER;
            // If the button's Height is 75, Y = 582 - 112.5 = 469.5, which leaves half a button
            // height of space below it.
            _exitGame.Y = _mainContainer.AnchorBounds.Height - _exitGame.Height * 1.5f;
            _exitGame.onClick += RestartApplication;
            _mainContainer.AddChild(_exitGame);

            (Stage.World.GetClient() as GameClientComponent).IgnoreConnectionError = true;
        }

        /// <summary>
        /// Fetches the global device event dispatcher from the game world and asks it to exit the
        /// application, passing true.
        /// </summary>
        private void RestartApplication()
        {
            Ixtarex.Engine.DeviceEventDispatcherComponent deviceListener = Game.GameDll.World.GetGlobalComponent<Ixtarex.Engine.DeviceEventDispatcherComponent>();
            deviceListener.ExitApplication(true);
        }
    }

}
