/*
 * Builds a fixed-size panel showing one account's summary: an icon, a name, a level, four currency
 * rows and an action button below them. A hint box sits on the right with a thin connector line
 * and starts hidden. The constructor lays the rows out top to bottom, each one positioned from the
 * Y and height of the row above it. SetPlayerContent fills the texts from an account record, or
 * from placeholder values when there is none. ShowHint and HideHint only toggle the hint. The
 * IFastAccess members read and write the fourteen fields through integer tokens.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Social;
using Game.Utils;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;
using UserInterface.Assets;

namespace UserInterface.Menus.Social.GooglePlays
{
	internal class AccountConflictItem : Control, IFastAccess
	{
		/// <summary>
		/// Panel width and height; they set the anchor bounds and the background rectangle, and the
		/// width also right-aligns the hint.
		/// </summary>
		private const float _width = 500f;

		private const float _height = 550f;

		/// <summary>
		/// Vertical gap added between consecutive rows from the level line down to the action
		/// button.
		/// </summary>
		private const float _itemSpace = 13f;

		private TextBase _accountName;

		private TextBase _level;

		private TextBase _gem;

		private TextBase _coin;

		private TextBase _key;

		private TextBase _blueprint;

		private string _txtHint;

		private BitmapBase _coinIcon;

		private BitmapBase _gemIcon;

		private BitmapBase _keyIcon;

		private BitmapBase _blueprintIcon;

		private BitmapBase _accountIcon;

		private ContainerControl _hint;

		public FancyButton _actionBtn;

		/// <summary>
		/// Static map from field keys to tokens 1–14, built on first use by
		/// GetAccountConflictItemFastToken.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public AccountConflictItem(string txtBtn, string txtHint, bool isHintDisplay = true)
		{
			// Set before any child is added because the separator line later copies
			// AnchorBounds.Width.
			base.AnchorBounds = new Rectangle(0f, 0f, _width, _height);
			_txtHint = txtHint;
			// Background rectangle the size of the panel, drawn at 60% opacity behind every other
			// child.
			Sprite sprite = new Sprite();
			base.AddChild(sprite);
			Draw.DrawRectangle(_width, _height, 732234u, sprite);
			sprite.Alpha = 0.6f;
			_accountIcon = new BitmapBase();
			_accountIcon.X = 10f;
			_accountIcon.Y = 15f;
			base.AddChild(_accountIcon);
			_accountName = new TextBase();
			_accountName.Width = 430f;
			_accountName.Height = 50f;
			_accountName.FontSize = 40;
			_accountName.FontName = "rajdhani_semibold";
			_accountName.TextColor = 16777215u;
			_accountName.AntiSpillType = AntiSpillType.None;
			_accountName.Align = TextFormatAlign.Right;
			_accountName.VAlign = TextFormatVAlign.BOTTOM;
			_accountName.MouseEnabled = false;
			_accountName.X = 80f;
			_accountName.Y = 30f;
			base.AddChild(_accountName);
			BitmapBase separatorLine = new BitmapBase("Menus/assets/png/" + Assets.levelup.mfx_ray_blue, false, 50f, 50f);
			// Row positions chain from this one: name Y 30 plus height 50 plus 15 gives 95 here,
			// then level at 95+5+13 = 113, and coin at 113+50+13 = 176.
			separatorLine.Y = _accountName.Y + _accountName.Height + 15f;
			separatorLine.Width = base.AnchorBounds.Width;
			separatorLine.Height = 5f;
			base.AddChild(separatorLine);
			_level = new TextBase();
			_level.Width = 480f;
			_level.Height = 50f;
			_level.FontSize = 40;
			_level.FontName = "rajdhani_semibold";
			_level.TextColor = 16777215u;
			_level.AntiSpillType = AntiSpillType.None;
			_level.Align = TextFormatAlign.Right;
			_level.VAlign = TextFormatVAlign.BOTTOM;
			_level.MouseEnabled = false;
			_level.X = 15f;
			_level.Y = separatorLine.Y + separatorLine.Height + _itemSpace;
			base.AddChild(_level);
			_coinIcon = new BitmapBase(Assets.currencies.icon_coin);
			_coinIcon.Width = 60f;
			_coinIcon.Height = 60f;
			_coinIcon.X = 30f;
			_coinIcon.Y = _level.Y + _level.Height + _itemSpace;
			base.AddChild(_coinIcon);
			_coin = new TextBase();
			_coin.Width = 480f;
			_coin.Height = 50f;
			_coin.FontSize = 40;
			_coin.FontName = "rajdhani_semibold";
			_coin.TextColor = 16777215u;
			_coin.AntiSpillType = AntiSpillType.None;
			_coin.Align = TextFormatAlign.Left;
			_coin.VAlign = TextFormatVAlign.BOTTOM;
			_coin.MouseEnabled = false;
			_coin.X = 150f;
			_coin.Y = _coinIcon.Y;
			base.AddChild(_coin);
			_gemIcon = new BitmapBase(Assets.currencies.icon_gem);
			_gemIcon.Width = 60f;
			_gemIcon.Height = 60f;
			_gemIcon.X = 30f;
			// Icon rows step by 60+13 = 73, so gem is at 249, key at 322 and blueprint at 395;
			// each value text shares its icon's Y.
			_gemIcon.Y = _coinIcon.Y + _coinIcon.Height + _itemSpace;
			base.AddChild(_gemIcon);
			_gem = new TextBase();
			_gem.Width = 480f;
			_gem.Height = 50f;
			_gem.FontSize = 40;
			_gem.FontName = "rajdhani_semibold";
			_gem.TextColor = 16777215u;
			_gem.AntiSpillType = AntiSpillType.None;
			_gem.Align = TextFormatAlign.Left;
			_gem.VAlign = TextFormatVAlign.BOTTOM;
			_gem.MouseEnabled = false;
			_gem.X = 150f;
			_gem.Y = _gemIcon.Y;
			base.AddChild(_gem);
			_keyIcon = new BitmapBase(Assets.tokens.token_currency_keys);
			_keyIcon.Width = 60f;
			_keyIcon.Height = 60f;
			_keyIcon.X = 30f;
			_keyIcon.Y = _gemIcon.Y + _gemIcon.Height + _itemSpace;
			base.AddChild(_keyIcon);
			_key = new TextBase();
			_key.Width = 480f;
			_key.Height = 50f;
			_key.FontSize = 40;
			_key.FontName = "rajdhani_semibold";
			_key.TextColor = 16777215u;
			_key.AntiSpillType = AntiSpillType.None;
			_key.Align = TextFormatAlign.Left;
			_key.VAlign = TextFormatVAlign.BOTTOM;
			_key.MouseEnabled = false;
			_key.X = 150f;
			_key.Y = _keyIcon.Y;
			base.AddChild(_key);
			_blueprintIcon = new BitmapBase(Assets.tokens.token_currency_bpcurrency);
			_blueprintIcon.Width = 60f;
			_blueprintIcon.Height = 60f;
			_blueprintIcon.X = 30f;
			_blueprintIcon.Y = _keyIcon.Y + _keyIcon.Height + _itemSpace;
			base.AddChild(_blueprintIcon);
			_blueprint = new TextBase();
			_blueprint.Width = 480f;
			_blueprint.Height = 50f;
			_blueprint.FontSize = 40;
			_blueprint.FontName = "rajdhani_semibold";
			_blueprint.TextColor = 16777215u;
			_blueprint.AntiSpillType = AntiSpillType.None;
			_blueprint.Align = TextFormatAlign.Left;
			_blueprint.VAlign = TextFormatVAlign.BOTTOM;
			_blueprint.MouseEnabled = false;
			_blueprint.X = 150f;
			_blueprint.Y = _blueprintIcon.Y;
			base.AddChild(_blueprint);
			Borders borders = new Borders(0f, 30f, 5f, 30f);
			_actionBtn = MenuUtils.CreateCustomNineSliceButton(350f, 75f, "Menus/assets/png/" + Assets.common.btn_generique_green, borders, txtBtn, "Raleway_SemiBoldItalic", 30, 3814706u, TextFormatAlign.Right);
			// Blueprint Y 395 plus 50 plus 13 puts the button at 458, and its 75px height ends at
			// 533, inside the 550 panel.
			_actionBtn.Y = _blueprint.Y + _blueprint.Height + _itemSpace;
			_actionBtn.AnchorReference = AnchorReference.Parent;
			_actionBtn.HAnchor = HorizontalAnchor.Left;
			base.AddChild(_actionBtn);
			// Must run last: the hint's size and position are derived from _actionBtn.Y and
			// _gemIcon.Y, which are only final at this point.
			CreateHint();
		}

		private void CreateHint()
		{
			HintBox hintBox = new HintBox(_txtHint);
			_hint = new ContainerControl();
			// The container spans from the gem row down to 8px past the button's top; with the
			// default layout that is 458 − 249 + 8 = 217 tall.
			_hint.AnchorBounds = new Rectangle(0f, 0f, hintBox.Width, _actionBtn.Y - _gemIcon.Y + 8f);
			// Right-aligns the hint against the panel edge, so a wider hint box starts further
			// left.
			_hint.X = _width - hintBox.Width;
			_hint.Y = _gemIcon.Y;
			_hint.AddChild(hintBox);
			Vector2 point = new Vector2(hintBox.Width / 2f, hintBox.Height);
			// One-pixel-wide vertical line from the bottom centre of the hint box down to the
			// container's bottom, filling the height the box leaves over.
			RectangleSprite displayObject = new RectangleSprite(new Rectangle(point.X, point.Y, 1f, _hint.AnchorBounds.Height - hintBox.Height), Color32.FromARGB(4290493371u), Color32.FromARGB(4290493371u));
			_hint.AddChild(displayObject);
			base.AddChild(_hint);
			_hint.Visible = false;
		}

		public void ShowHint()
		{
			_hint.Visible = true;
		}

		public void HideHint()
		{
			_hint.Visible = false;
		}

		/// <summary>
		/// Reassigning the icon image and forcing it to 70×70 happens on every call, whether or not
		/// account data is given.
		/// </summary>
		public void SetPlayerContent(SocialAccoutData acountData, string iconId)
		{
			_accountIcon.Img = iconId;
			_accountIcon.Width = 70f;
			_accountIcon.Height = 70f;
			if (acountData != null)
			{
				// A null or empty player name falls back to the localized default name instead of
				// showing a blank label.
				_accountName.Text = ((!string.IsNullOrEmpty(acountData.PlayerName)) ? acountData.PlayerName : "menu.DEFAULT_EMPIRE_NAME".LocString());
				_level.Text = "Level " + acountData.Level;
				// Gem text comes from HardCurrency and coin text from SoftCurrency; all four
				// amounts are formatted through LocNumber.
				_gem.Text = LocStringExtensions.LocNumber(acountData.HardCurrency);
				_coin.Text = LocStringExtensions.LocNumber(acountData.SoftCurrency);
				_key.Text = LocStringExtensions.LocNumber(acountData.Key);
				_blueprint.Text = LocStringExtensions.LocNumber(acountData.BPCToken);
			}
			else
			{
				// With no account record, every field gets a fixed placeholder instead of keeping
				// whatever a previous call showed.
				_accountName.Text = "menu.DEFAULT_EMPIRE_NAME".LocString();
				_level.Text = "Level 1";
				_gem.Text = "30";
				_coin.Text = "350";
				_key.Text = "2";
				_blueprint.Text = "0";
			}
		}

		/// <summary>
		/// Writes the field whose token matches. A nonzero level is passed on to
		/// SetFastValueAtLevel with the level reduced by one, so only level 0 is handled here.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			// Token numbers must match the ones assigned in __FastAccessMap; the cast throws if
			// the value has the wrong type.
			case 1:
				_accountName = (TextBase)value;
				return;
			case 2:
				_level = (TextBase)value;
				return;
			case 3:
				_gem = (TextBase)value;
				return;
			case 4:
				_coin = (TextBase)value;
				return;
			case 5:
				_key = (TextBase)value;
				return;
			case 6:
				_blueprint = (TextBase)value;
				return;
			case 7:
				_txtHint = (string)value;
				return;
			case 8:
				_coinIcon = (BitmapBase)value;
				return;
			case 9:
				_gemIcon = (BitmapBase)value;
				return;
			case 10:
				_keyIcon = (BitmapBase)value;
				return;
			case 11:
				_blueprintIcon = (BitmapBase)value;
				return;
			case 12:
				_accountIcon = (BitmapBase)value;
				return;
			case 13:
				_hint = (ContainerControl)value;
				return;
			case 14:
				_actionBtn = (FancyButton)value;
				return;
			}
			// Tokens outside 1–14 at level 0 throw rather than being ignored.
			throw new FastAccessException(token);
		}

		/// <summary>
		/// Read counterpart of SetFastValue, with the same token numbering and the same handling of
		/// nonzero levels.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return _accountName;
			case 2:
				return _level;
			case 3:
				return _gem;
			case 4:
				return _coin;
			case 5:
				return _key;
			case 6:
				return _blueprint;
			case 7:
				return _txtHint;
			case 8:
				return _coinIcon;
			case 9:
				return _gemIcon;
			case 10:
				return _keyIcon;
			case 11:
				return _blueprintIcon;
			case 12:
				return _accountIcon;
			case 13:
				return _hint;
			case 14:
				return _actionBtn;
			}
			throw new FastAccessException(token);
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so the lazy map creation below runs
		/// once even when called from several threads.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetAccountConflictItemFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(14)
				{
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_accountName")] = 1,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_level")] = 2,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_gem")] = 3,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_coin")] = 4,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_key")] = 5,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_blueprint")] = 6,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_txtHint")] = 7,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_coinIcon")] = 8,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_gemIcon")] = 9,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_keyIcon")] = 10,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_blueprintIcon")] = 11,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_accountIcon")] = 12,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_hint")] = 13,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.GooglePlays.AccountConflictItem", "_actionBtn")] = 14
				};
			}
			int value;
			// A key not in this map is passed to GetFastTokenAtLevel with the level raised by one.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
			{
				return GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			// Packs the level into bits 24 and up above the token; for _gem (3) at level 2 the
			// result is 3 | (2 << 24) = 33554435.
			return value | (level << 24);
		}
	}
}
