/*
 * Builds a reward entry that shows a token icon with an "x<amount>" label beside it and exposes
 * tooltip data for that token. The constructor runs Init, which sets fixed 190 by 100 anchor
 * bounds and creates both children. SetContent fills them from a token table entry and then calls
 * AlignAssets. AlignAssets sizes the icon from the anchor height and places the label relative to
 * it.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Utils.TokenTables;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.EventMenu
{
	[FastAccess]
		[FastToken("_amount")]
		[FastToken("_tokenImage")]
		[FastToken("TooltipData")]
	public class CurrencyProgReward : ContainerControl, IToolTippable
	{
		[FastToken(1)]
		TextBase _amount;
		[FastToken(2)]
		BitmapBase _tokenImage;
		
		#region IToolTip
		[FastToken(3)]
		public IToolTipData TooltipData { get; private set; }
		#endregion
		
		public CurrencyProgReward()
		{
			Init();
		}

		public void SetContent(ITokenTableEntry data)
		{
			// The icon reference is assigned directly, with no asset folder prefix added here.
			_tokenImage.Img = data.Token.ProductionWheelIcon;
			_amount.Text = "x" + data.Amount.ToString();

			// The tooltip is rebuilt on every call, so repeated SetContent calls replace the
			// previous tooltip data.
			TooltipData = new TokenToolTipData(data.Token);
			((TokenToolTipData)TooltipData).ShowDesc = true;

			AlignAssets();
		}

		private void AlignAssets()
		{
			_tokenImage.Height = AnchorBounds.Height;
			// Copies the vertical scale onto the horizontal so the icon is scaled evenly instead
			// of being stretched to the anchor height alone.
			_tokenImage.ScaleX = _tokenImage.ScaleY;
			
			// Places the label 10 units to the right of the scaled icon's width.
			_amount.X = _tokenImage.Width + 10f;
			// Moves the label up by its own text height from the icon's vertical centre; for
			// example, an icon at Y 0 with height 100 and a text height of 50 puts the label at Y
			// 0.
			_amount.Y = (_tokenImage.Y + (_tokenImage.Height * 0.5f)) - _amount.TextHeight;
		}
		
		private void Init()
		{
			// Pointer events stop at this container instead of reaching the label or icon.
			MouseChildren = false;

			AnchorBounds = new Rectangle(0, 0, 190, 100);

			_amount = new TextBase();
			_amount.Name = "_amount";
			_amount.FontSize = 43;
			_amount.Width = AnchorBounds.Width;
			_amount.Height = AnchorBounds.Height;
			_amount.FontName = "Raleway_SemiBoldItalic";
			_amount.TextColor = 0xD7DBE6;
			_amount.Align = TextFormatAlign.Left;
			_amount.VAlign = TextFormatVAlign.Middle;
			_amount.MouseEnabled = false;
			_amount.Text = "BRUH";
			AddChild(_amount);

			_tokenImage = new BitmapBase();
			AddChild(_tokenImage);
		}
	}
}
