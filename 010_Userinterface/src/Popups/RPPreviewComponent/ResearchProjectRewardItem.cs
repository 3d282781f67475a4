/*
 * Builds one fixed-size tile in the research project reward preview. The tile shows a reward image
 * over a tinted background, either as a locked unlock (a token or building, with a lock icon and
 * name) or as a token amount (with an "X" quantity label). Each constructor runs Init first,
 * because SetContent writes to the child sprites that Init creates; it then fills the content and
 * attaches tooltip data with its description shown. The SetContent overloads choose which labels
 * are visible, then call ScaleAndPlaceImage to fit the picture inside the tile.
 */
using UserInterface.Components.Info;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Data;
using Game.Utils.TokenTables;
using UserInterface.Assets;
using Ixtarex.Aspects;
using UserInterface.Utilities;

namespace UserInterface.Popups.RPPreviewComponent
{
	[Aspect(Aspects.UserInterface)]
	public class ResearchProjectRewardItem : Control, IToolTippable
	{
		private NineSliceSprite			_bg;
		
		private BitmapBase				_lockIco;
		private BitmapBase				_tokenImage;
		private TextBase				_tokenName;
		private TextBase				_tokenQuantity;		
		/// <summary>
		/// Built by the constructors from the same token or building given to SetContent, so the
		/// tooltip matches the tile; calling SetContent later does not replace it.
		/// </summary>
		public IToolTipData 			TooltipData { get; private set; }
		
		private const float 	_imageMargin = 15.0f;
		
		public ResearchProjectRewardItem(float width, float height, Token token)
		{
			Init(width, height);
			SetContent(token);
			TooltipData = new TokenToolTipData(token);
			TooltipData.ShowDesc = true;
		}
		
		public ResearchProjectRewardItem(float width, float height, Building building)
		{
			Init(width, height);
			SetContent(building);
			TooltipData = new BuildingToolTipData(building);
			TooltipData.ShowDesc = true;
		}
				
		public ResearchProjectRewardItem(float width, float height, ITokenTableEntry tokenTableEntry) 
		{
			Init(width, height);
			SetContent(tokenTableEntry);
			TooltipData = new TokenToolTipData(tokenTableEntry.Token);
			TooltipData.ShowDesc = true;
		}

		/// <summary>
		/// Unlock form: the lock icon and name are shown and the quantity is hidden.
		/// </summary>
		public void SetContent(Token token)
		{
			_lockIco.Visible				= true;
			_tokenName.Visible				= true;
			_tokenQuantity.Visible			= false;
			
			_tokenName.Text					= token.Name;
			_tokenImage.Img					= token.ProductionWheelIcon;
			
			ScaleAndPlaceImage();
		}
		
		public void SetContent(Building building)
		{
			_lockIco.Visible				= true;
			_tokenName.Visible				= true;
			_tokenQuantity.Visible			= false;
			
			_tokenName.Text					= building.Name;
			_tokenImage.Img					= building.ShopImagePath;
			
			ScaleAndPlaceImage();
		}

		/// <summary>
		/// Quantity form: only the "X" amount label and the image are shown. The name text is still
		/// set but hidden. An amount of 5 displays "X5".
		/// </summary>
		public void SetContent(ITokenTableEntry tokenTableEntry)
		{
			_lockIco.Visible				= false;
			_tokenName.Visible				= false;
			_tokenQuantity.Visible			= true;
			
			_tokenQuantity.Text					= "X" + tokenTableEntry.Amount;
			
			_tokenName.Text					= tokenTableEntry.Token.Name;
			_tokenImage.Img					= tokenTableEntry.Token.ProductionWheelIcon;
			
			ScaleAndPlaceImage();
		}

		/// <summary>
		/// Sets the image width to the tile width minus 30 (a 15 margin on each side), then copies
		/// ScaleX into ScaleY so the aspect ratio holds, and centres the image vertically. For a
		/// 300 by 200 tile the image is 270 wide at X 15; if that makes it 180 tall, its Y is 100 -
		/// 90 = 10.
		/// </summary>
		private void ScaleAndPlaceImage()
		{
			_tokenImage.Width		= AnchorBounds.Width - 30;
			_tokenImage.ScaleY		= _tokenImage.ScaleX;
			_tokenImage.X			= _imageMargin;
			_tokenImage.Y			= AnchorBounds.Height * 0.5f - _tokenImage.Height * 0.5f;
		}
		
		private void Init(float width, float height)
		{
			AnchorBounds	= new Rectangle(0, 0, width, height);
			// Child sprites do not receive pointer events, so the tile as a whole is the pointer
			// target.
			MouseChildren	= false;
			
			_bg		= new NineSliceSprite("Menus/assets/png/" + Assets.common.popup_footer, width, height, 5, 5, 5, 5);
			AddChild(_bg);
			Colorize.Tint(_bg, 0x313748, 1);
			
			_tokenName = new TextBase();
			_tokenName.Name				= "_tokenName";
			_tokenName.Width			= AnchorBounds.Width;
			_tokenName.FontName			= "rajdhani_semibold";
			_tokenName.Align				= TextFormatAlign.Center;
			_tokenName.TextColor			= 0xFFFFFF;
			_tokenName.Text				= "text";
			_tokenName.FontSize			= 45;
			AddChild(_tokenName);
			// Placed using the height of the placeholder "text" at size 45, so the name sits one
			// margin above the bottom edge before any real content is set.
			_tokenName.Y = AnchorBounds.Height - _tokenName.TextHeight - _imageMargin;
			
			_tokenQuantity = new TextBase();
			_tokenQuantity.Name			= "_tokenQuantity";
			_tokenQuantity.Width		= AnchorBounds.Width;
			_tokenQuantity.FontName		= "rajdhani_semibold";
			_tokenQuantity.Align		= TextFormatAlign.Right;
			_tokenQuantity.TextColor	= 0xFFFFFF;
			_tokenQuantity.Text			= "text";
			_tokenQuantity.FontSize		= 55;
			AddChild(_tokenQuantity);
			// The quantity label sits 100 units above the bottom edge, measured from its
			// placeholder text in the same way as the name.
			_tokenQuantity.Y = AnchorBounds.Height - _tokenQuantity.TextHeight - 100;
					
			_lockIco = new BitmapBase();
			_lockIco.Img = UserInterface.Assets.common.icon_lock;
			AddChild(_lockIco);
			_lockIco.Width = 50;
			_lockIco.ScaleY = _lockIco.ScaleX;
			_lockIco.X = _imageMargin;
			_lockIco.Y = _imageMargin;
			
			_tokenImage = new BitmapBase();
			// Added last among the children, so it comes after the background and labels in the
			// display order; its bitmap and size come from SetContent.
			AddChild(_tokenImage);
		}
	}
}
