/*
 * Makes a rate-game popup panel visible and turns two buttons in it into links, one to customer
 * care and one to the forum, both opened through the world's global browser component. Show sets
 * the buttons' localized labels and hooks their clicks. If the global legal component reports
 * personal information as forbidden, Show first hides the forum button and lays out the button row
 * again.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using Ixtarex.Aspects;
using UserInterface.Popups.IAPBundlePopup.Component;
using Game.Utils;
using static Game.GameDll;
using Game.Components.Legal;

namespace UserInterface.Popups.RateGamePopup
{    
    [FastTokenSupport]
	[UIAsset("Menus/UITemplates/popup/rate_game_popup/bad_container.ui")]
	[UIDesigner(@"D:\projects\grease\local_game\UserInterface\Popups\RateGamePopup\BadContainer.cs", "bad_container", 14)]
	public class BadContainer : ContainerControl
	{
		[FastToken]
		private NineSliceSprite BgButton;
		[FastToken]
		private BitmapBase CharImage;
		[FastToken]
		private ContainerControl ButtonsContainer;
		[FastToken]
		private NineSliceSprite BgBubble;
		[FastToken]
		private TextBase LabelBubble;

		/// <summary>
		/// Looked up by child name on every access, so the result is null if ButtonsContainer has
		/// no child of that name or that child is not an IAPButton.
		/// </summary>
		[FastToken]
		private IAPButton _customerCareButton
		{
			get
			{
				return ButtonsContainer.GetChildByName("CustomerCareButton") as IAPButton;
			}
		}

        [FastToken]
        private IAPButton _forumButton
        {
            get
            {
                return ButtonsContainer.GetChildByName("ForumButton") as IAPButton;
            }
        }

        public void Show()
        {
            Visible = true;

            if (World.GetGlobalComponent<LegalManagerComponent>().IsForbiddenPersonalInfomation())
            {
                _forumButton.Visible = false;
                // Lays out the button row again now that the forum button is hidden.
                ButtonsContainer.UpdateLayout();
            }

            _customerCareButton.SetLabel("settings.GENERAL_COMMUNITY_CUSTOMERCARE".LocString());
            _forumButton.SetLabel("settings.GENERAL_COMMUNITY_FORUM".LocString());

            _customerCareButton.onClick += OnClickCustomerCare;
            _forumButton.onClick += OnClickForum;

        }

        private void OnClickForum()
        {
            var browser = Stage.World.GetGlobalComponent<EngineOnline.Engine.BrowserComponent>();
            browser.OpenForum();
        }

        private void OnClickCustomerCare()
        {
            var browser = Stage.World.GetGlobalComponent<EngineOnline.Engine.BrowserComponent>();
            browser.ShowCustomerCare();
        }

        private void InitializeEvents()
		{
		}
	}
}
