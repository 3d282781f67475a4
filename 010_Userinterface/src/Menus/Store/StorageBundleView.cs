/*
 * Shows one store bundle offer: its title, the price on the purchase button (with the struck-out
 * original price during a price promo), a rebate percentage, currency boxes, a grid of token views
 * and countdown labels. Init, run when the view is added to stage, wires the info and purchase
 * taps. SetContent fills everything from a GameBundleItemData, splits its items into currencies
 * and tokens, and picks a token grid template by item count. When time remains it sets
 * NeedsAdvance, so Advance refreshes the countdowns until time runs out. The two display flags
 * rebuild the token grid when changed after content is set.
 */
namespace UserInterface.Menus.Store
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Game;
  using Game.Components.CRM;
  using Game.Data;
  using Game.Utils;
  using Ixtarex.Engine;
  using Ixtarex.Engine.UI.Flash.Display;
  using Ixtarex.Engine.UI.Flash.Text;
  using Ixtarex.Engine.UI.Sprites;
  using UserInterface.Controls;
  using UserInterface.Popups.IAPBundlePopup.Component;
  using UserInterface.Utilities;

  [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Store\\StorageBundleView.cs", "", 21)]
  [UIAsset("Menus/UITemplates/iap/storage_bundle_view_template.ui")]
  public class StorageBundleView : BaseBundle
  {
    private string _charImagepath;
    /// <summary>
    /// When true, currency items go into the token grid with the other tokens and every currency
    /// box is hidden; SetContent, RefreshTokenDisplay and SetCurrencies all read it.
    /// </summary>
    private bool _displayCurrencyInTokenBox = false;
    /// <summary>
    /// When true, each token shows its own quantity and the single GlobalQuantity label is hidden.
    /// </summary>
    private bool _displayQuantityOnToken = false;
    private GameBundleItemData _data;
    private IAPTokenRowContainer _tokenContainer;
    /// <summary>
    /// Items shown in the token grid, rebuilt by SetContent and RefreshTokenDisplay; its count
    /// chooses the grid template.
    /// </summary>
    private List<BundleItem> _tokenList;
    /// <summary>
    /// Currency items only, set by SetContent; SetCurrencies puts entry i into the box named
    /// "currency" + i.
    /// </summary>
    private List<BundleItem> _currencies;
    private Action<GameItemData> _onBuy;
    private Action<GameBundleItemData> _onInfo;

    private NineSliceSprite Bg;
    private BitmapBase promoBorder;
    private TextBase Title;
    private IAPTokenHorizontalLayout CurrencyContainer;
    private IAPButton InfoButton;
    private NineSliceSprite tokenBg;
    private IAPResizableContainer TokenContainer;
    private TextBase TimeLeft;
    private TextBase GlobalQuantity;
    private BitmapBase ImageChar;
    private IAPResizableContainer earlyDiscountBox;
    private BitmapBase rebateBg;
    private TextBase rebateLabel;
    private IAPButton purchaseButton;

    /// <summary>
    /// Looks the button up by name on every access, not through the purchaseButton field.
    /// </summary>
    private IAPButton _purchaseButton => base.GetChildByName("purchaseButton") as IAPButton;

    /// <summary>
    /// These three resolve a named child of earlyDiscountBox on every access.
    /// </summary>
    private TextBase _earlyBuylabel => earlyDiscountBox.GetChildByName("label") as TextBase;

    private TextBase _timeValue => earlyDiscountBox.GetChildByName("timeValue") as TextBase;

    private BitmapBase _timeIco => earlyDiscountBox.GetChildByName("timeIco") as BitmapBase;

    public string CharImagepath
    {
      get { return _charImagepath; }
      set
      {
        _charImagepath = value;
        // The value is taken as relative to the png asset folder, so "a.png" loads
        // "Menus/assets/png/a.png".
        ImageChar.Img = "Menus/assets/png/" + _charImagepath;
      }
    }

    public bool DisplayCurrencyInTokenBox
    {
      get { return _displayCurrencyInTokenBox; }
      set
      {
        _displayCurrencyInTokenBox = value;

        // Before SetContent this does nothing, since RefreshTokenDisplay returns while _data is
        // null.
        RefreshTokenDisplay();
      }
    }

    public bool DisplayQuantityOnToken
    {
      get { return _displayQuantityOnToken; }
      set
      {
        _displayQuantityOnToken = value;
        RefreshTokenDisplay();
      }
    }

    public StorageBundleView()
      : base()
    {
      // Tap handlers are attached in Init, when the view is added to stage, not in the
      // constructor.
      AddedToStage += Init;
    }

    private void Init(object sender, EventArgs e)
    {
      _purchaseButton.Button.TouchTap += OnTapPurchase;

      InfoButton.Button.TouchTap += OnTapInfo;
    }

    private void OnTapInfo(object sender, TouchEventArgs touchEvent)
    {
      // Sends the bundle stored by SetContent; before SetContent the callback is null and the tap
      // does nothing.
      _onInfo?.Invoke(_data);
    }

    private void OnTapPurchase(object sender, TouchEventArgs touchEvent)
    {
      _onBuy?.Invoke(_data);
    }

    public override void SetContent(GameItemData data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
    {
      base.SetContent(data, onBuy, onInfo);

      // Data that is not a bundle makes the method return here, after the base call, with every
      // field from an earlier call left as it was.
      _data = data as GameBundleItemData;
      if (_data == null)
      {
        return;
      }

      _onBuy = onBuy;
      _onInfo = onInfo;
      promoBorder.Visible = _data.HasPromo();

      _currencies = _data.Items.Where(bi => bi.Token.Type == Token.EType.Currency).ToList();

      // Example with the flag off, three currencies and two other items: the token list holds the
      // two items plus the third currency, three entries in all, so CreateTokenContainer picks the
      // four-slot template.
      if (_displayCurrencyInTokenBox)
      {
        _tokenList = _data.Items.ToList();
      }
      else
      {
        _tokenList = _data.Items.Where(bi => bi.Token.Type != Token.EType.Currency).ToList();
        if (_currencies.Count == 3)
        {
          _tokenList.Add(_currencies[2]);
        }
      }

      LocalizationComponent loc = GameDll.World.GetGlobalComponent<LocalizationComponent>();
      Title.Text = loc.ApplyIdealFont(_data.Name);

      // Needs _data, so it runs only after the type check above.
      SetPriceOnButton();

      // A bundle of currencies alone (fewer than three) leaves the token list empty: no token
      // quantity is shown then.
      GlobalQuantity.Text = _tokenList.Count > 0 ? "X" + _tokenList[0].Quantity : string.Empty;
      GlobalQuantity.Visible = !DisplayQuantityOnToken;

      SetCurrencies();

      // Must run before the next line, because it replaces _tokenContainer with a fresh instance.
      CreateTokenContainer();

      _tokenContainer.SetContent(_tokenList, DisplayQuantityOnToken);

      // Variation is a fraction: 0.25 gives 25 after scaling and rounding, shown as "25%".
      rebateLabel.Text = Math.Round((double)(_data.Pricing.Variation * 100)).ToString() + "%";
      rebateLabel.Visible = rebateBg.Visible = _data.HasPricePromo();

      SetTime();
    }

    private void SetTime()
    {
      // A missing remaining time counts as 0. When the next-bundle time is non-zero, the main
      // countdown shows it and the CRM time feeds the early-buy box; otherwise the main countdown
      // shows the CRM time.
      double time = _data.CRMData.RemainingTime?.TotalMilliseconds ?? 0;
      if ((_data.NextBundleRemainingTime()?.TotalMilliseconds ?? 0) != 0)
      {
        time = _data.NextBundleRemainingTime().Value.TotalMilliseconds;
        earlyDiscountBox.Visible = (_data.CRMData.RemainingTime?.TotalMilliseconds ?? 0) > 0;

        _earlyBuylabel.Text = "menu.EARLY_BUY_OFFER".LocString();

        _timeValue.Text = UserInterface.Utilities.TextUtilities.FormatTime(_data.CRMData.RemainingTime?.TotalMilliseconds ?? 0, false);

        AlignEarlyBuy();
      }
      else
      {
        earlyDiscountBox.Visible = false;
      }

      TimeLeft.Text = UserInterface.Utilities.TextUtilities.FormatTime(time, false);

      // A positive time asks for Advance calls each frame; at zero the main countdown label is
      // hidden.
      if (time > 0)
      {
        NeedsAdvance = true;
      }
      else
      {
        TimeLeft.Visible = false;
      }
    }

    public override void Advance(ref TimeSpan dt)
    {
      base.Advance(ref dt);
      // NeedsAdvance is set again each frame and cleared only when the chosen time reaches zero;
      // while time is positive, SetTime rebuilds the labels.
      NeedsAdvance = true;
      double time = _data.CRMData.RemainingTime?.TotalMilliseconds ?? 0;
      if ((_data.NextBundleRemainingTime()?.TotalMilliseconds ?? 0) != 0)
      {
        time = _data.NextBundleRemainingTime().Value.TotalMilliseconds;
        double discountTime = _data.CRMData.RemainingTime?.TotalMilliseconds ?? 0;
        // The early-buy box stays up only while the CRM discount time is non-zero.
        if (discountTime != 0)
        {
          _timeValue.Text = UserInterface.Utilities.TextUtilities.FormatTime(discountTime, false);
          AlignEarlyBuy();
        }
        else
        {
          earlyDiscountBox.Visible = false;
        }
      }

      if (time > 0)
      {
        SetTime();
      }
      else
      {
        NeedsAdvance = false;
      }
    }

    private void AlignEarlyBuy()
    {
      // Centres icon, a 10-unit gap and text as one group: box width 200, icon 20, text 60 gives
      // sw 90, icon X 55, text X 85.
      float sw = _timeIco.Width + 10 + _timeValue.TextWidth;
      _timeIco.X = ((Ixtarex.Engine.UI.Controls.Control)earlyDiscountBox).AnchorBounds.Width * 0.5f - sw * 0.5f;
      _timeValue.X = _timeIco.X + _timeIco.Width + 10;
    }

    private void SetCurrencies()
    {
      if (CurrencyContainer != null)
      {
        var i = 0;
        // Boxes are found by name, currency0, currency1 and so on, until a name is missing, so the
        // template sets how many boxes exist.
        IAPCurrencyBox c = CurrencyContainer.GetChildByName("currency" + i) as IAPCurrencyBox;
        while (c != null)
        {
          if (!_displayCurrencyInTokenBox)
          {
            if (_currencies.Count > i)
            {
              c.Visible = true;
              c.SetContent(_currencies[i]);
            }
            else
            {
              c.Visible = false;
            }
          }
          else
          {
            c.Visible = false;
          }

          ++i;
          c = CurrencyContainer.GetChildByName("currency" + i) as IAPCurrencyBox;
        }
        // Relayouts after visibility changes so hidden boxes take no place.
        CurrencyContainer.UpdateLayout();
      }
    }

    private void SetPriceOnButton()
    {
      TextBase oldPriceLabel = _purchaseButton.Button.additionalContent.GetChildByName("Old") as TextBase;
      RectangleSprite oldPriceLine = _purchaseButton.Button.additionalContent.GetChildByName("Line") as RectangleSprite;
      TextBase priceLabel = _purchaseButton.Button.additionalContent.GetChildByName("Label") as TextBase;
      // Both old-price parts start hidden and are shown again only for a price promo.
      oldPriceLine.Visible = oldPriceLabel.Visible = false;

      LocalizationComponent loc = GameDll.World.GetGlobalComponent<LocalizationComponent>();
      priceLabel.Text = loc.ApplyIdealFont(_data.Pricing.DisplayPrice);
      // Centres the price alone; a promo then moves it next to the struck-out price.
      priceLabel.X = _purchaseButton.Button.AnchorBounds.Width * 0.5f - priceLabel.TextWidth * 0.5f;

      if (_data.HasPricePromo())
      {
        oldPriceLine.Visible = oldPriceLabel.Visible = true;
        oldPriceLabel.Text = _data.Pricing.OriginalDisplayPrice;
        oldPriceLine.Width = oldPriceLabel.TextWidth + 10;

        float sW = oldPriceLine.Width + 10 + priceLabel.TextWidth;

        oldPriceLine.X = _purchaseButton.Button.AnchorBounds.Width * 0.5f - sW * 0.5f;
        oldPriceLabel.X = oldPriceLine.X + 5;
        priceLabel.X = oldPriceLine.X + oldPriceLine.Width + 10;

        // Puts the strike line at the vertical middle of the old price text.
        oldPriceLine.Y = oldPriceLabel.Y + oldPriceLabel.Height * 0.5f;
      }
    }

    private void RefreshTokenDisplay()
    {
      if (_data == null)
      {
        return;
      }

      var currencies = _data.Items.Where(bi => bi.Token.Type == Token.EType.Currency).ToList();
      if (_displayCurrencyInTokenBox)
      {
        _tokenList = _data.Items.ToList();
      }
      else
      {
        _tokenList = _data.Items.Where(bi => bi.Token.Type != Token.EType.Currency).ToList();
        if (currencies.Count == 3)
        {
          _tokenList.Add(currencies[2]);
        }
      }

      CreateTokenContainer();
      _tokenContainer.SetContent(_tokenList, false);
    }

    private void CreateTokenContainer()
    {
      string cmpName = "";
      // Clearing first keeps exactly one grid inside TokenContainer after each rebuild.
      TokenContainer.RemoveAllChildren();
      // Counts 3 and 4 share the four-slot template; 0 and anything above 6 fall to the six-slot
      // one.
      switch (_tokenList.Count)
      {
        case 1:
          cmpName = "Menus/UITemplates/iap/storage_token_display/token_display_1.ui";
          break;
        case 2:
          cmpName = "Menus/UITemplates/iap/storage_token_display/token_display_2.ui";
          break;
        case 3:
        case 4:
          cmpName = "Menus/UITemplates/iap/storage_token_display/token_display_4.ui";
          break;
        case 5:
        case 6:
          cmpName = "Menus/UITemplates/iap/storage_token_display/token_display_6.ui";
          break;
        default:
          cmpName = "Menus/UITemplates/iap/storage_token_display/token_display_6.ui";
          break;
      }
      _tokenContainer = DisplayObject.CreateFromFile(cmpName) as IAPTokenRowContainer;
      TokenContainer.AddChild(_tokenContainer);

      // The new grid takes its size from the holder's anchor bounds.
      _tokenContainer.ContainerWidth = TokenContainer.AnchorBounds.Width;
      _tokenContainer.ContainerHeight = TokenContainer.AnchorBounds.Height;
    }

    private void SetTokens()
    {
      if (_tokenContainer == null)
      {
        return;
      }

      // k indexes _tokenList across all rows and i indexes slots within one row, so rows of 3 and
      // 3 with four items fill row one with items 0–2, then item 3, then hide two slots.
      int k = 0;
      int i = 0;
      var tokens = _tokenContainer.Children.Where(c => c is IAPTokenHorizontalLayout).ToList();
      for (int l = 0; l < tokens.Count; l++)
      {
        i = 0;
        IAPTokenView t = (tokens[l] as IAPTokenHorizontalLayout).Children[i] as IAPTokenView;
        // Stops at the row's child count; a child that is not an IAPTokenView ends the row early.
        while (t != null && i < (tokens[l] as IAPTokenHorizontalLayout).NumChildren)
        {
          if (k >= _tokenList.Count)
          {
            t.Visible = false;
          }
          else
          {
            t.SetContent(_tokenList[k]);
            t.ShowQuantity = DisplayQuantityOnToken;
          }

          ++k;
          ++i;

          if (i < (tokens[l] as IAPTokenHorizontalLayout).NumChildren)
          {
            t = (tokens[l] as IAPTokenHorizontalLayout).Children[i] as IAPTokenView;
          }
        }

        (tokens[l] as IAPTokenHorizontalLayout).Layout.UpdateLayout();
      }
    }

    /// <summary>
    /// Holds no statements, so calling it has no effect.
    /// </summary>
    private void InitializeEvents()
    {
    }
  }
}
