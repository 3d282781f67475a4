/*
 * Shows an in-app purchase offer for a car bundle and lets the player buy it or open its details.
 * SetContent takes the offer, fills the timer, rebate and price widgets, rebuilds the token row,
 * and computes the car's blueprint, rank and power-rating hint. Every widget is found by name
 * under TopBarWindow.content, so TopBarWindow must be assigned before Init or SetContent runs. The
 * purchase and info buttons feed the stored callbacks and the base-class click events. The
 * IFastAccess members read and write fields through integer tokens, and a level number passes a
 * request on to a base class.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using System;
using Ixtarex.Aspects;

namespace UserInterface.Popups.IAPBundlePopup
{
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\IAPCarBundlePopup.cs", "", 30)]
	[UIAsset("Menus/UITemplates/popup/crm/car_blueprint_pack_base_template.ui")]
	public class IAPCarBundlePopup : IAPPopupContentBase, Ixtarex.Aspects.IFastAccess
	{
		#region Fields

		/// <summary>
		/// Passed to the token row as its limit on each SetContent call; it stays -1 unless
		/// TokenLimit is set first.
		/// </summary>
		private int _tokenLimit = -1;

		/// <summary>
		/// Rebuilt by CreateTokenContainer on every SetContent call, so any reference taken earlier
		/// points at a row that has been removed.
		/// </summary>
		private IAPTokenRowContainer _tokenContainer;

		/// <summary>
		/// Callbacks supplied by the three-argument SetContent; the list overload passes null for
		/// both, so only the base click events fire.
		/// </summary>
		private Action<GameItemData> _onBuy;

		private Action<GameBundleItemData> _onInfo;

		/// <summary>
		/// Maps a class and member key to its token; filled once by GetFastTokenDERIVED and shared
		/// by all instances.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		public int TokenLimit
		{
			get
			{
				return _tokenLimit;
			}
			set
			{
				_tokenLimit = value;
			}
		}

		#endregion Fields

		#region Propertys

		/// <summary>
		/// Each of these properties searches the window content by child name on every access and
		/// is not cached. A missing child, or a child of another type, gives null because of the as
		/// cast.
		/// </summary>
		private IAPTimeBox _timeBox
		{
			get
			{
				return TopBarWindow.content.GetChildByName("IAPTimeBox") as IAPTimeBox;
			}
		}

		private BitmapBase _carImage
		{
			get
			{
				return TopBarWindow.content.GetChildByName("CarImage") as BitmapBase;
			}
		}

		private BitmapBase _classIco
		{
			get
			{
				return TopBarWindow.content.GetChildByName("ClassIco") as BitmapBase;
			}
		}

		private TextBase _carMake
		{
			get
			{
				return TopBarWindow.content.GetChildByName("CarMake") as TextBase;
			}
		}

		private TextBase _carName
		{
			get
			{
				return TopBarWindow.content.GetChildByName("CarName") as TextBase;
			}
		}

		private TextBase _prValue
		{
			get
			{
				return TopBarWindow.content.GetChildByName("PrValue") as TextBase;
			}
		}

		private NineSliceSprite _prBg
		{
			get
			{
				return TopBarWindow.content.GetChildByName("PrBg") as NineSliceSprite;
			}
		}

		private TextBase _carUpgradeHint
		{
			get
			{
				return TopBarWindow.content.GetChildByName("CarUpgradeHint") as TextBase;
			}
		}

		private IAPButton _infoButton
		{
			get
			{
				return TopBarWindow.content.GetChildByName("InfoButton") as IAPButton;
			}
		}

		private IAPButton _purchaseButton
		{
			get
			{
				return TopBarWindow.content.GetChildByName("PurchaseButton") as IAPButton;
			}
		}

		private IAPStarContainer _starLayout
		{
			get
			{
				return TopBarWindow.content.GetChildByName("StarContainer") as IAPStarContainer;
			}
		}

		private IAPResizableContainer TokenDisplayContainer
		{
			get
			{
				return TopBarWindow.content.GetChildByName("TokenDisplayContainer") as IAPResizableContainer;
			}
		}

		private IAPRebateBox _rebateBox
		{
			get
			{
				return TopBarWindow.content.GetChildByName("IAPRebateBox") as IAPRebateBox;
			}
		}

		private TextBase _earlyBuyLabel
		{
			get
			{
				return TopBarWindow.content.GetChildByName("earlyBuyLabel") as TextBase;
			}
		}

		private TextBase _purchaseLimit
    {
      get
      {
        return TopBarWindow.content.GetChildByName("PurchaseLimit") as TextBase;
      }
    }

    #endregion Propertys

    /// <summary>
    /// Parent window whose content holds every named child and whose close button and bounds this
    /// popup uses.
    /// </summary>
    private TopBarWindow TopBarWindow;

		#region Constructors

		public IAPCarBundlePopup()
		{
		}

		#endregion Constructors

		// Public Methods

		#region Public Methods

		public override void SetContent(List<GameBundleItemData> dataList)
		{
			// An empty list throws at the indexer, because element 0 is read without a check.
			base.SetContent(dataList);
			data = dataList[0];
			SetContent(data, null, null);
		}

		/// <summary>
		/// Fills every widget from one offer; it is also the path used by the list overload.
		/// </summary>
		public override void SetContent(GameItemData data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
		{
			base.SetContent(data, onBuy, onInfo);
			// Cleared first so that a reused popup does not keep the previous offer's limit text.
			_purchaseLimit.Text = "";
			if (data.Remaining.HasValue)
			{
				_purchaseLimit.Text = "menu.IAP_ONLY_LEFT".LocString(data.Remaining);
			}
			TopBarWindow.SetTitle("");
			this.data = data as GameBundleItemData;
			_onBuy = onBuy;
			_onInfo = onInfo;
			// The rebate box must be filled before its HasTime is read on the next line, which
			// shows or hides the early-buy label.
			_timeBox.SetContent(this.data);
			_rebateBox.SetContent(this.data);
			_earlyBuyLabel.Visible = _rebateBox.HasTime;
			_purchaseButton.SetPriceOnButton(this.data, true);
			// Must run before the next line, because it replaces _tokenContainer with a freshly
			// loaded row.
			CreateTokenContainer();
			_tokenContainer?.SetContent(this.data.Items, true, _tokenLimit);
			UpdateCarInfo();
			this._earlyBuyLabel.Text = "menu.EARLY_BUY_OFFER".LocString(false);
		}

		#endregion Public Methods

		// Private Methods

		#region Private Methods

		private void UpdateCarInfo()
		{
			// Takes the first item whose token is a blueprint; only that one drives the car
			// section.
			var blueprint = data.Items.Where(item => item.Token.Type == Game.Data.Token.EType.Blueprint).FirstOrDefault();
			// When the bundle holds no blueprint, the car image, names, PR and hint keep whatever
			// they showed before.
			if (blueprint.Token == null) return;

			// Finds the car through the blueprint token's id, not through the item itself.
			var car = Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == blueprint.Token.Id).FirstOrDefault();

			_classIco.Img = MenuUtils.GetClassImage(car.CarClass, true);
			_carImage.Img = car.ImagePreviewPath;
			this._carName.Text = car.ShortName.LocString(false).ToLocalUpper();
			this._carMake.Text = car.CarMake.Name.LocString(false).ToLocalUpper();

			var profile = GameDll.World.GetPlayerProgression();
			var inventory = GameDll.World.GetInventory();
			PlayerProgressionComponent.ICarInfo carInfo = (profile.GetCarInfo(car));

			var nextRankText = "menu.IAP_GET_BLUEPRINTS";
			var showNextRank = false;
			var showRankUp = false;
			// The amount the player already owns; it is added to the bundle quantity to decide
			// whether the purchase reaches the next rank.
			var currentBluePrint = inventory.GetToken(blueprint.Token);

			// Both branches use the same threshold test, and only the text and the flag differ.
			// For example, a first cost of 50 with 30 owned and 20 in the bundle gives 50 <= 50,
			// so an unlocked car shows the rank-up text and a locked car shows the unlock text.
			// Otherwise the hint stays menu.IAP_GET_BLUEPRINTS.
			if (carInfo.IsUnlocked)
			{
				if (carInfo.NextRankCostTable.Count != 0 && carInfo.NextRankCostTable[0].Amount <= blueprint.Quantity + currentBluePrint)
				{
					showRankUp = true;
					nextRankText = "menu.IAP_BLUEPRINT_RANK_UP";
				}
			}
			else
			{
				if (carInfo.NextRankCostTable.Count != 0 && carInfo.NextRankCostTable[0].Amount <= blueprint.Quantity + currentBluePrint)
				{
					showNextRank = true;
					nextRankText = "menu.IAP_BLUEPRINT_UNLOCK";
				}
			}

			var currentMaxPR = carInfo.Stats.ToPowerRating();
			// nextMaxPRNoUpgrades is the rating of the current stats, and nextMaxPR2 is that
			// rating after adding the stat difference for the next rank.
			var nextMaxPR = carInfo.Stats.ToPowerRatingStats();
			var nextStatsDiff = (carInfo as PlayerProgressionComponent.CarInfo).GetDiffPowerStatsForNextRank();
			var nextMaxPRNoUpgrades = nextMaxPR.ToPowerRating();
			var nextMaxPR2 = (nextMaxPR as Game.Data.Cars.CarPowerRatings).Add(nextStatsDiff).ToPowerRating();

			_prBg.Visible = true;

			// In the rank-up case the label shows the base rating plus the gain in a green span.
			// For example, 512 and 540 give "512 PR + 28 PR", with the gain computed from the two
			// rounded values.
			if (showRankUp == true)
				_prValue.Text = ((int)GameMath.Round(nextMaxPRNoUpgrades)).LocNumber() + " " + "menu.PR".LocString(false) +
					" <span class='iap_green'> + " + ((int)GameMath.Round(nextMaxPR2) - (int)GameMath.Round(nextMaxPRNoUpgrades)).LocNumber() +
					" " + "menu.PR".LocString(false) + "</span>";
			else
				_prValue.Text = ((int)GameMath.Round(nextMaxPRNoUpgrades)).LocNumber() + " " + "menu.PR".LocString(false);

			// When the purchase reaches neither unlock nor rank-up, the PR text and its background
			// are hidden, which overrides the text set just above.
			if (!showNextRank && !showRankUp)
			{
				_prValue.Text = "";
				_prBg.Visible = false;
			}

			if (nextRankText != "")
				this._carUpgradeHint.Text = nextRankText.LocString(false);
			else
				_carUpgradeHint.Text = "";

			// The flag is false only in the rank-up case, because showNextRank and showRankUp are
			// never both true.
			_starLayout.SetContent(carInfo, showNextRank || !showRankUp);
		}

		private void CreateTokenContainer()
		{
			string templatePath = "";

			// Removes the previous row so that repeated SetContent calls do not stack rows.
			TokenDisplayContainer.RemoveAllChildren();
			var count = data.Items.Count;
			// The same template is loaded whatever the item count.
			templatePath = "Menus/UITemplates/iap/car_bundle_token_display/token_display_6.ui";
			_tokenContainer = DisplayObject.CreateFromFile(templatePath) as IAPTokenRowContainer;
			TokenDisplayContainer.AddChild(_tokenContainer);
			// Sizes the row to the display container's anchor bounds, which are read after
			// AddChild.
			_tokenContainer.ContainerWidth = (float)TokenDisplayContainer.AnchorBounds.Width;
			_tokenContainer.ContainerHeight = (float)TokenDisplayContainer.AnchorBounds.Height;
		}

		protected override void Init(object sender, System.EventArgs e)
		{
			base.Init(sender, e);

			// Makes the popup fill its parent window's anchor area.
			AnchorBounds = new Rectangle(0f, 0f, TopBarWindow.AnchorBounds.Width, TopBarWindow.AnchorBounds.Height);
			// Subscribed here and removed in Destroy, so each Init/Destroy pair leaves exactly one
			// handler on each button.
			this._purchaseButton.onClick += OnPurchase;
			this._infoButton.onClick += OnInfo;
		}

		protected override void Destroy(object sender, System.EventArgs e)
		{
			base.Destroy(sender, e);
			this._purchaseButton.onClick -= OnPurchase;
			this._infoButton.onClick -= OnInfo;
		}

		private void OnInfo()
		{
			// The base event fires before the stored callback; OnPurchase uses the opposite order.
			OnInfoClick?.Invoke(this.data as GameBundleItemData);
			this._onInfo?.Invoke(data as GameBundleItemData);
		}

		private void OnPurchase()
		{
			this._onBuy?.Invoke(data as GameItemData);
			OnPurchaseClick?.Invoke(this.data as GameBundleItemData);
		}

		/// <summary>
		/// Gives the base class the window's own close button.
		/// </summary>
		protected override FancyButton GetCloseButton()
		{
			return TopBarWindow.closeButton;
		}
		private void InitializeEvents()
		{

		}

    #endregion Private Methods

    #region IFastAccess Members

    /// <summary>
    /// Level counts steps up the class chain: any nonzero level is passed to the base with one
    /// less. At level 0, tokens 7 to 21 are the child-lookup properties, which have no setter, so
    /// writes to them are ignored.
    /// </summary>
    void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value) {
      if (level != 0) {
        base.SetFastValueAtLevel(token, (level - 1), value);
        return;
      }
      switch (token) {
        case (7):
        case (8):
        case (9):
        case (10):
        case (11):
        case (12):
        case (13):
        case (14):
        case (15):
        case (16):
        case (17):
        case (18):
        case (19):
        case (20):
        case (21): {
          break;
        }
        case (1): {
          this._tokenLimit = (int)value;
          break;
        }
        case (2): {
          this._tokenContainer = (UserInterface.Popups.IAPBundlePopup.Component.IAPTokenRowContainer)value;
          break;
        }
        case (3): {
          this._onBuy = (System.Action<Game.Components.CRM.GameItemData>)value;
          break;
        }
        case (4): {
          this._onInfo = (System.Action<Game.Components.CRM.GameBundleItemData>)value;
          break;
        }
        case (5): {
          this.TopBarWindow = (UserInterface.Widgets.FlatGrey.TopBarWindow)value;
          break;
        }
        // Writes the same backing field as token 1, through the property.
        case (6): {
          this.TokenLimit = (int)value;
          break;
        }
        // A token that this class does not own at level 0 throws.
        default: {
          throw new Ixtarex.Aspects.FastAccessException(token);
        }
      }
    }
    /// <summary>
    /// Mirrors SetFastValue, except that tokens 7 to 21 return the current result of a by-name
    /// child lookup.
    /// </summary>
    object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level) {
      if (level != 0) {
        return base.GetFastValueAtLevel(token, (level - 1));
      }
      switch (token) {
        case (1): {
          return this._tokenLimit;
        }
        case (2): {
          return this._tokenContainer;
        }
        case (3): {
          return this._onBuy;
        }
        case (4): {
          return this._onInfo;
        }
        case (5): {
          return this.TopBarWindow;
        }
        case (6): {
          return this.TokenLimit;
        }
        case (7): {
          return this._timeBox;
        }
        case (8): {
          return this._carImage;
        }
        case (9): {
          return this._classIco;
        }
        case (10): {
          return this._carMake;
        }
        case (11): {
          return this._carName;
        }
        case (12): {
          return this._prValue;
        }
        case (13): {
          return this._prBg;
        }
        case (14): {
          return this._carUpgradeHint;
        }
        case (15): {
          return this._infoButton;
        }
        case (16): {
          return this._purchaseButton;
        }
        case (17): {
          return this._starLayout;
        }
        case (18): {
          return this.TokenDisplayContainer;
        }
        case (19): {
          return this._rebateBox;
        }
        case (20): {
          return this._earlyBuyLabel;
        }
        case (21): {
          return this._purchaseLimit;
        }
        default: {
          throw new Ixtarex.Aspects.FastAccessException(token);
        }
      }
    }

    /// <summary>
    /// Synchronized locks on the type, so concurrent first callers build the shared map only once.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    protected static int GetFastTokenDERIVED(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) {
      if ((__FastAccessMap == null)) { 
        __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(21) {
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_tokenLimit"), 
              1},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_tokenContainer"), 
              2},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_onBuy"), 
              3},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_onInfo"), 
              4},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "TopBarWindow"), 
              5},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "TokenLimit"), 
              6},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_timeBox"), 
              7},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_carImage"), 
              8},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_classIco"), 
              9},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_carMake"), 
              10},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_carName"), 
              11},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_prValue"), 
              12},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_prBg"), 
              13},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_carUpgradeHint"), 
              14},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_infoButton"), 
              15},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_purchaseButton"), 
              16},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_starLayout"), 
              17},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "TokenDisplayContainer"), 
              18},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_rebateBox"), 
              19},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_earlyBuyLabel"), 
              20},
          {
              new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.IAPBundlePopup.IAPCarBundlePopup", "_purchaseLimit"), 
              21}};
      }
      // Tokens not found here are looked up in the base class with level + 1. Found tokens carry
      // the level in the top byte: token 5 at level 2 gives 5 | (2 << 24) = 33554437.
      int token;
      return ((__FastAccessMap.TryGetValue(fastTokenKey, out token) == false) 
                  ? UserInterface.Popups.IAPBundlePopup.IAPPopupContentBase.GetFastTokenAtLevel(fastTokenKey, (level + 1)) 
                  : (token | (level << 24)));
    }

    #endregion IFastAccess Members
  }
}
