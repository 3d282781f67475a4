/*
 * Lays out one reward row inside a fixed 560 by 130 masked band, showing either a single token
 * with its amount or two currency amounts with their icons. Each SetContent overload first runs
 * Init if it has not run yet, which builds the mask, the blueprint view and three tooltip hit
 * zones over child controls looked up by name in the tokens and currencies containers. The
 * single-reward overloads show tokens and hide currencies, and the two-reward overloads do the
 * reverse, so each call replaces what the band showed before. The IFastAccess members and
 * GetTLERewardBandFastToken map member names to small indexes and read or write members by index,
 * passing other levels on to ContainerControl.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Utils;
using Game.Utils.TokenTables;
using Game.Data;
using Game.Data.SemEvents;
using UserInterface.Utilities;
using UserInterface.Controls;
using UserInterface.Components.Info;
using UserInterface.Components.Generic;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Game.Data.Extensions;
using UserInterface.Config;

namespace UserInterface.Menus.TLEProgressiveRewards {
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\TLEProgressiveRewards\\TLERewardBand.cs", "", 23)]
	[UIAsset("Menus/UITemplates/tle/reward_band.ui")]
	public class TLERewardBand : ContainerControl, IFastAccess {
		private Sprite _mask;
		private ToolTipHitZone _hcToolTip;
		private ToolTipHitZone _keysToolTip;
		private ToolTipHitZone _tokenTip;
		private MediumBlueprint _mediumBlueprint;
		private NineSliceSprite bg;
		private ContainerControl tokens;
		private ContainerControl currencies;
		/// <summary>
		/// Shared by all instances; null until the first GetTLERewardBandFastToken call fills it
		/// with the 16 name-to-index entries.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		public NineSliceSprite Bg { get { return bg; } }
		/// <summary>
		/// These lookups search the container by name on every access and give null if no child of
		/// that name and type exists, so the layout must provide these children before Init or
		/// SetContent runs.
		/// </summary>
		private ImageSprite _tokenIcon { get { return tokens.GetChildByName("icon_token") as ImageSprite; } }
		private TextBase _tokenAmount { get { return tokens.GetChildByName("token_amount") as TextBase; } }
		private ImageSprite _iconHc { get { return currencies.GetChildByName("icon_hc") as ImageSprite; } }
		private ImageSprite _iconKey { get { return currencies.GetChildByName("icon_key") as ImageSprite; } }
		private TextBase _keysAmount { get { return currencies.GetChildByName("keys_amount") as TextBase; } }
		private TextBase _hcAmount { get { return currencies.GetChildByName("hc_amount") as TextBase; } }
		/// <summary>
		/// Set by Init and by SetFastValue index 2; each SetContent calls Init only while this is
		/// false.
		/// </summary>
		private bool _initialized = false;
		public TLERewardBand() {
		}
		/// <summary>
		/// Needs bg, tokens and currencies assigned already, because it sets bg.Mask and reads icon
		/// bounds from the containers. A second run would add another mask, blueprint view and set
		/// of hit zones, so callers go through the _initialized guard.
		/// </summary>
		public void Init() {
			this._initialized 					= true;
			this._mask 							= new Sprite();
			// Fill colour 0 only shapes the mask; the 560 by 130 rect is also what later centres
			// icons vertically through _mask.Height.
			this._mask.Graphics.BeginFill(0);
			this._mask.Graphics.DrawRect(0f, 0f, 560f, 130f);
			this._mask.Graphics.EndFill();
			AddChild(this._mask);
			this.bg.Mask 						= this._mask;
			// With mouse input off, the mask takes no pointer events over the icons and hit zones.
			this._mask.MouseChildren = _mask.MouseEnabled  = false;
			this._mediumBlueprint				= new MediumBlueprint();
			AddChild(this._mediumBlueprint);
			// Each hit zone joins the same container as its icon and copies the icon's X and Y, so
			// it covers the icon in that container's coordinates; its tooltip data stays null
			// until a SetContent call fills it.
			this._hcToolTip 					= new ToolTipHitZone(this._iconHc.Width, this._iconHc.Height, null);
			this.currencies.AddChild(this._hcToolTip);
			this._hcToolTip.X 					= this._iconHc.X;
			this._hcToolTip.Y 					= this._iconHc.Y;
			this._keysToolTip 					= new ToolTipHitZone(this._iconKey.Width, this._iconKey.Height, null);
			this.currencies.AddChild(this._keysToolTip);
			this._keysToolTip.X 				= this._iconKey.X;
			this._keysToolTip.Y 				= this._iconKey.Y;
			this._tokenTip 						= new ToolTipHitZone(this._tokenIcon.Width, this._tokenIcon.Height, null);
			this.tokens.AddChild(this._tokenTip);
			this._tokenTip.X 					= this._tokenIcon.X;
			this._tokenTip.Y 					= this._tokenIcon.Y;
		}
		/// <summary>
		/// Shows one reward: a Blueprint token goes through the MediumBlueprint view and any other
		/// type through the image icon, and whichever view is used sets the amount label position
		/// and the token hit zone's bounds.
		/// </summary>
		public void SetContent(ScaledReward entry) {
			if(_initialized==false) Init();
			// Visibility is reset first so a band reused after another SetContent call stops
			// showing the other view.
			this.tokens.Visible 				= true;
			this.currencies.Visible 			= false;
			this._tokenIcon.Visible 			= false;
			this._mediumBlueprint.Visible 		= false;
			if (entry.token.Type == Token.EType.Blueprint) {
				this._mediumBlueprint.Visible 	= true;
				this._mediumBlueprint.SetContent(entry.token, false);
				// Height is fixed at 120 and ScaleY is copied into ScaleX, so the width scales by
				// the same factor as the height.
				this._mediumBlueprint.Height 	= 120;
				this._mediumBlueprint.ScaleX 	= this._mediumBlueprint.ScaleY;
				this._mediumBlueprint.X 		= 145;
				// Centres the view in the 130-tall mask: a 120-tall view gets Y = 65 - 60 = 5.
				this._mediumBlueprint.Y 		= this._mask.Height * 0.5f - this._mediumBlueprint.Height * 0.5f;
				// The label starts 10 units right of the view; at X 145 with a 120-wide view it
				// lands at 275.
				this._tokenAmount.X				= this._mediumBlueprint.X + this._mediumBlueprint.Width + 10f;
				// The hit zone is resized to the blueprint view here, because Init sized it to the
				// icon.
				this._tokenTip.X 				= this._mediumBlueprint.X;
				this._tokenTip.Y 				= this._mediumBlueprint.Y;
				this._tokenTip.Width			= this._mediumBlueprint.Width;
				this._tokenTip.Height			= this._mediumBlueprint.Height;
			} else {
				this._tokenIcon.Visible 		= true;
				this._tokenIcon.Path 			= MenuUtils.GetTokenImage(entry.token);
				this._tokenIcon.Height 			= 120;
				this._tokenIcon.ScaleX 			= this._tokenIcon.ScaleY;
				this._tokenIcon.X 				= 145;
				this._tokenIcon.Y 				= this._mask.Height * 0.5f - this._tokenIcon.Height * 0.5f;
				this._tokenAmount.X 			= this._tokenIcon.X + this._tokenIcon.Width + 10f;
				this._tokenTip.X 				= this._tokenIcon.X;
				this._tokenTip.Y 				= this._tokenIcon.Y;
				this._tokenTip.Width 			= this._tokenIcon.Width;
				this._tokenTip.Height 			= this._tokenIcon.Height;
			}
			// The tooltip object is rebuilt on each call, so ShowDesc has to be set again on the
			// new one.
			this._tokenTip.TooltipData 			= MenuUtils.GetTokenTooltip(entry.token, true, false, false);
			this._tokenTip.TooltipData.ShowDesc = true;
			// Tool amounts are shown as a bare number; every other type gets an "X" prefix.
			if (entry.token.Type == Token.EType.Tool) {
				this._tokenAmount.Text 			= entry.Quantity.ToString();
			} else {
				this._tokenAmount.Text 			= "X" + entry.Quantity.ToString();
			}
			// Font and size are applied on every call rather than in Init.
			this._tokenAmount.FontName 			= "rajdhani_semibold";
			this._tokenAmount.FontSize 			= 50;
		}
		/// <summary>
		/// Shows two amounts in the currencies container: entry1's Quantity goes to the keys label
		/// and entry2's to the hc label. The tooltips always describe the two constant currency
		/// tokens, whichever tokens the entries hold.
		/// </summary>
		public void SetContent(ScaledReward entry1, ScaledReward entry2) {
			if(_initialized==false) Init();
			this.tokens.Visible 				= false;
			this.currencies.Visible 			= true;
			var magicCrystalsToken 				= Constants.CURRENCYID_HARD.ToToken();
			this._hcToolTip.TooltipData 		= new TokenToolTipData(magicCrystalsToken);
			this._hcToolTip.TooltipData.ShowDesc = true;
			var astralKeys 						= Constants.CURRENCYID_KEYS.ToToken();
			this._keysToolTip.TooltipData 		= new TokenToolTipData(astralKeys);
			this._keysToolTip.TooltipData.ShowDesc = true;
			this._keysAmount.FontName 			= "rajdhani_semibold";
			this._keysAmount.FontSize 			= 50;
			this._keysAmount.Text 				= entry1.Quantity.ToString();
			this._hcAmount.FontName 			= "rajdhani_semibold";
			this._hcAmount.FontSize 			= 50;
			this._hcAmount.Text 				= entry2.Quantity.ToString();
			// Hit zones are realigned to the icons' current positions on each call.
			this._keysToolTip.X 				= this._iconKey.X;
			this._keysToolTip.Y 				= this._iconKey.Y;
			this._hcToolTip.X 					= this._iconHc.X;
			this._hcToolTip.Y 					= this._iconHc.Y;
		}
		/// <summary>
		/// Same layout as the ScaledReward pair overload, but amounts come from Amount: the first
		/// entry fills the keys label, the second the hc label.
		/// </summary>
		public void SetContent(ITokenTableEntry token, ITokenTableEntry token2) {
			if(_initialized==false) Init();
			this.tokens.Visible 				= false;
			this.currencies.Visible 			= true;
			var magicCrystalsToken 				= Constants.CURRENCYID_HARD.ToToken();
			this._hcToolTip.TooltipData 		= new TokenToolTipData(magicCrystalsToken);
			this._hcToolTip.TooltipData.ShowDesc = true;
			var astralKeys 						= Constants.CURRENCYID_KEYS.ToToken();
			this._keysToolTip.TooltipData 		= new TokenToolTipData(astralKeys);
			this._keysToolTip.TooltipData.ShowDesc = true;
			this._keysAmount.FontName 			= "rajdhani_semibold";
			this._keysAmount.FontSize 			= 50;
			this._keysAmount.Text 				= token.Amount.ToString();
			this._hcAmount.FontName 			= "rajdhani_semibold";
			this._hcAmount.FontSize 			= 50;
			this._hcAmount.Text 				= token2.Amount.ToString();
			this._keysToolTip.X 				= this._iconKey.X;
			this._keysToolTip.Y 				= this._iconKey.Y;
			this._hcToolTip.X 					= this._iconHc.X;
			this._hcToolTip.Y 					= this._iconHc.Y;
		}
		/// <summary>
		/// Single table-entry variant that lays out with the image icon only, using the same 120
		/// height, X 145 and vertical centring as the ScaledReward overload.
		/// </summary>
		public void SetContent(ITokenTableEntry token) {
			if(_initialized==false) Init();
			this.tokens.Visible 				= true;
			this.currencies.Visible 			= false;
			this._tokenIcon.Path 				= MenuUtils.GetTokenImage(token.Token);
			this._tokenIcon.Height 				= 120;
			this._tokenIcon.ScaleX 				= this._tokenIcon.ScaleY;
			// Size is copied right after scaling, while the hit zone's X and Y are set at the end,
			// once the icon has moved to 145.
			this._tokenTip.Width 				= this._tokenIcon.Width;
			this._tokenTip.Height 				= this._tokenIcon.Height;
			this._tokenTip.TooltipData 			= MenuUtils.GetTokenTooltip(token.Token, true, false, false);
			this._tokenTip.TooltipData.ShowDesc = true;
			// For tools the label shows the localized token name instead of an amount.
			if (token.Token.Type == Token.EType.Tool) {
				this._tokenAmount.Text 			= token.Token.Name.LocString();
			} else {
				this._tokenAmount.Text 			= "X" + token.Amount.ToString();
			}
			this._tokenAmount.FontName 			= "rajdhani_semibold";
			this._tokenAmount.FontSize 			= 50;
			this._tokenIcon.X 					= 145;
			this._tokenIcon.Y 					= this._mask.Height * 0.5f - this._tokenIcon.Height * 0.5f;
			this._tokenAmount.X 				= this._tokenIcon.X + this._tokenIcon.Width + 10f;
			this._tokenTip.X 					= this._tokenIcon.X;
			this._tokenTip.Y 					= this._tokenIcon.Y;
		}
		private void InitializeEvents() {
		}
		/// <summary>
		/// Writes a member by index: level 0 is this class, and a higher level drops by one and
		/// goes to the base class. Indexes 10 to 16 are computed properties, so writes to them are
		/// ignored; unknown indexes throw FastAccessException, and a value of another type fails
		/// its cast.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value) {
			if (level!=0) base.SetFastValueAtLevel(token, level-1, value);
			else switch(token) {
				case 10: break;
				case 11: break;
				case 12: break;
				case 13: break;
				case 14: break;
				case 15: break;
				case 16: break;
				case 1: _mask = (global::Ixtarex.Engine.UI.Flash.Display.Sprite) value; break;
				// Writing false here makes the next SetContent run Init again.
				case 2: _initialized = (bool) value; break;
				case 3: _hcToolTip = (global::UserInterface.Components.Generic.ToolTipHitZone) value; break;
				case 4: _keysToolTip = (global::UserInterface.Components.Generic.ToolTipHitZone) value; break;
				case 5: _tokenTip = (global::UserInterface.Components.Generic.ToolTipHitZone) value; break;
				case 6: _mediumBlueprint = (global::UserInterface.Components.Generic.MediumBlueprint) value; break;
				case 7: bg = (global::Ixtarex.Engine.UI.Sprites.NineSliceSprite) value; break;
				case 8: tokens = (global::Ixtarex.Engine.UI.Controls.ContainerControl) value; break;
				case 9: currencies = (global::Ixtarex.Engine.UI.Controls.ContainerControl) value; break;
				default: throw new global::Ixtarex.Aspects.FastAccessException(token);
			}
		}
		/// <summary>
		/// Reads a member by the index given out by GetTLERewardBandFastToken. Indexes 1 to 9 are fields and 10 to 16 are
		/// properties.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level) {
			// Level 1 means the direct base, so it is passed down as level 0.
			if (level!=0) return base.GetFastValueAtLevel(token, level-1);
			else switch(token) {
				case 1: return _mask;
				case 2: return _initialized;
				case 3: return _hcToolTip;
				case 4: return _keysToolTip;
				case 5: return _tokenTip;
				case 6: return _mediumBlueprint;
				case 7: return bg;
				case 8: return tokens;
				case 9: return currencies;
				case 10: return Bg;
				case 11: return _tokenIcon;
				case 12: return _tokenAmount;
				case 13: return _iconHc;
				case 14: return _iconKey;
				case 15: return _keysAmount;
				case 16: return _hcAmount;
				default: throw new global::Ixtarex.Aspects.FastAccessException(token);
			}
		}
		/// <summary>
		/// Fills the shared map on the first call only; Synchronized locks the method so two first
		/// calls cannot both build it.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]protected static int GetTLERewardBandFastToken(FastTokenKey fastTokenKey, System.Int32 level) {
			if (__FastAccessMap == null) {
				// Capacity 16 matches the number of entries added below.
				var map = new System.Collections.Generic.Dictionary<FastTokenKey, System.Int32>(16);
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_mask")] = 1;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_initialized")] = 2;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_hcToolTip")] = 3;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_keysToolTip")] = 4;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_tokenTip")] = 5;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_mediumBlueprint")] = 6;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "bg")] = 7;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "tokens")] = 8;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "currencies")] = 9;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "Bg")] = 10;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_tokenIcon")] = 11;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_tokenAmount")] = 12;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_iconHc")] = 13;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_iconKey")] = 14;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_keysAmount")] = 15;
				map[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardBand", "_hcAmount")] = 16;
				__FastAccessMap = map;
			}
			int result;
			// Names not declared here are looked up in ContainerControl at level + 1; found names
			// get the level packed from bit 24 up, e.g. _tokenTip at level 2 gives 5 | (2 << 24) =
			// 33554437.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else result |= (level << 24);
			return result;
		}
	}
}
