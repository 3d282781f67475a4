/*
 * Shows one recipe ingredient: its icon above a right-aligned have/need counter. SetContent reads
 * the owned count from the player inventory and styles that count by whether it covers the
 * required amount.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Utils.TokenTables;
using UserInterface.Controls;
using UserInterface.Config;
using UserInterface.Utilities;
using Game.Components.PlayerProfile;
using Game;

namespace UserInterface.Menus.ProductionCoodinator
{
	public partial class ProdRecipeItem : ContainerControl
	{
		private TextBase _quantity;
		private BitmapBase _image;
		private ITokenTableEntry _data;
		
		public ProdRecipeItem()
		{
			Init();
		}
		
		public void SetContent(ITokenTableEntry data)
		{
			_data = data;
            _image.Img = "";
            _image.Img = _data.Token.ProductionWheelIcon;
			
			// The width fills the 120 box, and the height follows at the same scale.
			_image.Width = AnchorBounds.Width;
			_image.ScaleY = _image.ScaleX;
			
			int count = GameDll.World.GetInventoryProfile().GetToken(data.Token.ID);
			
			string countColor = "has_requirements";
			// Only a count strictly below the amount fails; an exact match meets the requirement.
			if (count < data.Amount)
			{
				countColor = "no_has_requirements";
			}
			
			// Only the owned count is wrapped in the styled span, e.g. 4 owned of 7 gives <span
			// class='no_has_requirements'>4</span>/7.
			_quantity.Text = "<span class='" + countColor + "'>" + count.ToString() + "</span>/" + data.Amount.ToString();
		}
		
		private void Init()
		{
			AnchorBounds = new Rectangle(0, 0, 120, 160);
			
			_image = new BitmapBase();
			AddChild(_image);
			
			_quantity = new TextBase();
			_quantity.Name = "_quantity";
			_quantity.FontSize = 45;
			_quantity.Height = 55;
			_quantity.StyleSheet = TextColors.GetRequirementsStyleSheetWhiteBg();
			_quantity.Width = AnchorBounds.Width;
			_quantity.FontName = "rajdhani_semibold";
			_quantity.TextColor = 0x000000;
			_quantity.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Right;
			_quantity.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Bottom;
			_quantity.MouseEnabled = false;
			// SetContent overwrites this text.
			_quantity.Text = "4/7";
			AddChild(_quantity);
			// Anchors the 55-high text to the bottom of the 160 box, at Y = 105.
			_quantity.Y = AnchorBounds.Height - _quantity.Height;
		}
	}
}
