/*
 * Displays one missing item: its icon, a magnifying-glass badge, an amount label such as "x3" on a
 * nine-slice background, and a tooltip for the item's token. The constructor creates the four
 * children and turns off their mouse handling. SetContent must then be called to size the control,
 * place each child relative to the given width and height, and fill in the image, amount and
 * tooltip. The fast-access region maps the six members to tokens and defers other levels to
 * Control.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.UI;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Assets;
using UserInterface.Components.Info;
using UserInterface.Config;

namespace UserInterface.Popups.Resolver
{
	class ResolverItemMissingView : Control, IToolTippable, IFastAccess
	{
		#region IFastAccess implementation

		static Dictionary<FastTokenKey, int> __FastAccessMap;
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if( level!=0 ) { base.SetFastValueAtLevel(token, level-1, value); return; }
			switch(token)
			{
			case 1: data=(object)value; return;
			case 2: _icon=(BitmapBase)value; return;
			case 3: _magnifyingGlass=(BitmapBase)value; return;
			case 4: _amount=(Textfield)value; return;
			case 5: _amountBG=(NineSliceSprite)value; return;
			case 6: TooltipData=(IToolTipData)value; return;
			default: throw new FastAccessException(token);
			}
		}
		object IFastAccess.GetFastValue(int token, int level)
		{
			if( level!=0 ) return base.GetFastValueAtLevel(token, level-1);
			switch(token)
			{
			case 1: return data;
			case 2: return _icon;
			case 3: return _magnifyingGlass;
			case 4: return _amount;
			case 5: return _amountBG;
			case 6: return TooltipData;
			default: throw new FastAccessException(token);
			}
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetResolverItemMissingViewFastToken(FastTokenKey fastTokenKey, int level)
		{
			if( __FastAccessMap==null ) __FastAccessMap=new Dictionary<FastTokenKey, int>(6){
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Resolver.ResolverItemMissingView","data")]=1,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Resolver.ResolverItemMissingView","_icon")]=2,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Resolver.ResolverItemMissingView","_magnifyingGlass")]=3,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Resolver.ResolverItemMissingView","_amount")]=4,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Resolver.ResolverItemMissingView","_amountBG")]=5,
			[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Resolver.ResolverItemMissingView","TooltipData")]=6,
			};
			int _token;
			// Names not found here are resolved by Control with level+1; found tokens carry the
			// level from bit 24 up.
			if( !__FastAccessMap.TryGetValue(fastTokenKey, out _token) ) _token=Control.GetFastTokenAtLevel(fastTokenKey,level+1);
			else _token|=level<<24;
			return _token;
		}

		#endregion

		/// <summary>
		/// Holds the last info passed to SetContent, stored as object.
		/// </summary>
		object data;
		BitmapBase _icon;
		BitmapBase _magnifyingGlass;
		Textfield _amount;
		NineSliceSprite _amountBG;

		public ResolverItemMissingView()
		{
			Init();
		}

		private void Init()
		{
			_icon = new BitmapBase();
			AddChild(_icon);
			// Children do not take pointer events themselves, so hits land on this control.
			_icon.MouseChildren = _icon.MouseEnabled = false;

			_amountBG = new NineSliceSprite("Menus/assets/png/"+common.bg_amount,0 ,0 ,0 ,0 ,0 ,0 );
			AddChild(_amountBG);
			_amountBG.MouseChildren = _amountBG.MouseEnabled = false;

			_amount = new Textfield();
			_amount.FontSize = 60;
			_amount.TextColor = 0xB8F1FF;
			_amount.FontName = "rajdhani_semibold";
			_amount.AntiSpillType = AntiSpillType.None;
			_amount.Align = TextFormatAlign.CENTER;
			_amount.VAlign = TextFormatVAlign.CENTER;
			_amount.Filters=TextColors.BlueShadow;
			AddChild(_amount);
			_amount.MouseEnabled = false;

			_magnifyingGlass = new BitmapBase();
			_magnifyingGlass.Img = common.icon_find;
			_magnifyingGlass.Width = 45;
			// Copying ScaleX after setting the width to 45 keeps the glass's proportions.
			_magnifyingGlass.ScaleY = _magnifyingGlass.ScaleX;
			AddChild(_magnifyingGlass);
			_magnifyingGlass.MouseChildren = _magnifyingGlass.MouseEnabled = false;
		}

		public void SetContent(ResolverView.ResolverItemMissingViewInfo data)
		{
			this.data = data;
			// The control's layout box matches the requested item size.
			AnchorBounds = new Rectangle(0, 0, data.width, data.height);

			_icon.Img = data.token.ProductionWheelIcon;
			// The icon uses the left 75% of the width. With width 200 the icon is 120 high and
			// scaled evenly, then centered in the 150-wide area at X = (150 - icon width) / 2.
			_icon.Height = data.width*0.75f-30;
			_icon.ScaleX = _icon.ScaleY;
			_icon.X =  (data.width*0.75f - _icon.Width)/2;
			_icon.Y = 10;

			_amountBG.X =  data.width-_amountBG.Width;
			// The badge hugs the right edge, and its top sits 80% of its own height above the
			// icon's bottom, so 20% of it hangs below the icon.
			_amountBG.Y = _icon.Y+ _icon.Height - _amountBG.Height * 0.8f;

			// The label covers the badge exactly, and its center alignment places the number in
			// the middle.
			_amount.Width = _amountBG.Width;
			_amount.Height = _amountBG.Height;
			_amount.X = _amountBG.X;
			_amount.Y = _amountBG.Y;
			_amount.Text = "x"+LocStringExtensions.LocNumber(data.amount);

			// The glass sticks out 20 past the icon area's right edge. With width 200, X = 150 -
			// 45 + 20 = 125.
			_magnifyingGlass.X = data.width*0.75f - _magnifyingGlass.Width+20;
			_magnifyingGlass.Y = 5;

			// A new tooltip replaces the old one on each call, with the description shown.
			TooltipData = new TokenToolTipData(data.token);
			TooltipData.ShowDesc = true;
		}

		/// <summary>
		/// Null until SetContent runs; only this class sets it.
		/// </summary>
		public IToolTipData TooltipData
		{
			get;
			private set;
		}
	}
}
