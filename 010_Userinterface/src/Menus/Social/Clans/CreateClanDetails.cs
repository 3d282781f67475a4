/*
 * Fills the clan-creation details panel the first time it is placed on stage. It sets localized
 * labels, takes the creation cost icon and amount from the player's social component, and sets
 * three dropdowns to fixed values and disables them. Each group is filled only when all its
 * controls are bound.
 */
using System.ComponentModel;
using EngineOnline.Engine;
using UserInterface.Controls;
using Game.Social;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Utilities;
using UserInterface.Widgets;


namespace UserInterface.Menus.Social.Clans
{
	[UIAsset("Menus/UITemplates/menu/clans/clans_creation_details.ui")]
	public class CreateClanDetails : ContainerControl
	{
		[Category("Sprites")]
		public TextBase ReqLevelText { get; set; }
		[Category("Sprites")]
		public TextBase LanguageText { get; set; }
		[Category("Sprites")]
		public TextBase ClubTypeText { get; set; }
		[Category("Sprites")]
		public DropDownMenu ReqLevelDropdown { get; set; }
		[Category("Sprites")]
		public DropDownMenu LanguageDropdown { get; set; }
		[Category("Sprites")]
		public DropDownMenu ClubTypeDropdown { get; set; }
		[Category("Sprites")]
		public FancyButtonAnimated ConfirmButton { get; set; }
		[Category("Sprites")]
		public BitmapBase ConfirmButtonCurrency { get; set; }
		[Category("Sprites")]
		public TextBase ConfirmButtonAmount { get; set; }
		        
        /// <summary>
        /// Looked up again on each access and null when PlayerUtils.Root is null; it reads the
        /// authentication id through this control's own Stage, so it is meant for use once the
        /// control is on stage.
        /// </summary>
        private GameSocialComponent _social { get { var root = PlayerUtils.Root; return root?.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(this.Stage.World.GetAuthentication().FedId); } }

		public CreateClanDetails()
		{
			AddedToStage += CreateClanDetails_AddedToStage;		
		}
		private void CreateClanDetails_AddedToStage(object sender, System.EventArgs e)
		{
			// Unsubscribing first makes the setup run only on the first add to the stage, not on
			// later re-adds.
			AddedToStage -= CreateClanDetails_AddedToStage;

			if (ReqLevelText != null && LanguageText != null && ClubTypeText != null && ConfirmButton != null)
			{				
				ReqLevelText.Text = "menu.LEVEL_REQUIRED".LocString();
				LanguageText.Text = "settings.OPTION_LANGUAGE".LocString();
				ClubTypeText.Text = "menu.CLAN_TYPE_INPUT_LABEL".LocString();	
				ConfirmButton.Label.Text = "menu.CREATE_BUTTON".LocString();
			}

			if (_social != null && ConfirmButtonCurrency != null && ConfirmButtonAmount != null)
			{
				// The currency icon is replaced only when a cost token is configured, while the
				// amount below is written either way.
				if (_social?.ClanParams?.CreationCostToken != null)
				{
					ConfirmButtonCurrency.Img = _social.ClanParams.CreationCostToken.ProductionWheelIcon;
					// Forces the icon to a 56 by 56 square regardless of the image's own size.
					ConfirmButtonCurrency.Width = ConfirmButtonCurrency.Height = 56;
				}

				ConfirmButtonAmount.Text = _social.ClanParams.CreationCostAmount.ToString();
			}

			// The dropdowns only display values here; each is disabled, so the player can't change
			// the required level, language or clan type in this panel.
			if (ReqLevelDropdown != null && LanguageDropdown != null && ClubTypeDropdown != null)
			{							
				ReqLevelDropdown.SetContent(300f, "13");				
				ReqLevelDropdown.IsDisabled = true;
				// Shows the current culture's language name as written in that language; if
				// Game.GameDll.World is null, the content passed is null.
				LanguageDropdown.SetContent(300f, Game.GameDll.World?.GetLocalization().Culture.Language.Endonym);
				LanguageDropdown.IsDisabled = true;
				ClubTypeDropdown.SetContent(300f, "menu.CLAN_TYPE_REQUEST".LocString());	
			    ClubTypeDropdown.IsDisabled = true;
			}		
		}
	}
}
