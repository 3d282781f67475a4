/*
 * Shows a promotional bundle badge on the HUD, filled from a GameBundleItemData. SetContent stores
 * the bundle through the inherited aht property, sets the icon, the rebate text, the timer box and
 * the localized name. The rebate text is chosen by promo kind: a price cut plus extra quantity, a
 * price cut alone, or extra quantity alone. Its child components and the two size fields are read
 * and written by integer token through the IFastAccess methods; GetBundleHUDIcoFastToken maps
 * field names to those tokens and passes unknown names on to BundleNotifBase.
 */
using Game;
using Game.Components.CRM;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using System;

namespace UserInterface.Menus.HUD.Controls
{
   [UIAsset("Menus/UITemplates/iap/hud_notif/hud_notif_promo_base_pack.ui")]
   [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\HUD\\Controls\\BundleHUDIco.cs", "", 21)]
   public class BundleHUDIco : BundleNotifBase, IFastAccess
   {
      private float _width;
      private float _height;
      private const float _specialOfferMargin = 40.0f;

      #region Components
      /// <summary>
      /// The component fields are assigned through SetFastValue tokens 3 to 8; SetContent
      /// null-checks IcoBundle, RebateLabel and TimeBox but writes Label directly, so Label must be
      /// assigned before SetContent runs.
      /// </summary>
      private BitmapBase Bg;

      private TextBase Label;

      private IAPTimeBox TimeBox;

      private BitmapBase IcoBundle;

      private BitmapBase Notification;

      private TextBase RebateLabel;
      #endregion

      private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

      public BundleHUDIco()
      {
      }

      /// <summary>
      /// Does not call the base SetContent, so the bundle is stored in aht here and the base's
      /// forwarding to IAPPopupContentBase.SetContent does not happen for this badge.
      /// </summary>
      public override void SetContent(GameBundleItemData data)
      {
         aht = data;

         // Set Icon
         string icon = aht.GetHUDIcon() ?? UserInterface.Assets.debug.no_image;
         if (icon == UserInterface.Assets.debug.no_image)
         {
            icon = aht.GetHUDIcon();
         }

         if (IcoBundle != null)
         {
            IcoBundle.Img = icon;
         }

         // Sale percent
         if (RebateLabel != null)
         {
            // With both promos, the discount compares the price against what the new quantity
            // would cost at the old unit price: OriginalPrice 20 over OldQuantity 10 gives 2 per
            // unit, Quantity 15 makes that 30, and Price 18 gives 1 - 18/30 = 0.4, shown as "40%"
            // with the OFF text.
            if (aht.HasQuantityPromo(0) && aht.HasPricePromo())
            {
               float averageOldPriceByUnit = data.Pricing.OriginalPrice / data.Items[0].OldQuantity;
               float originalPriceTotal = data.Items[0].Quantity * averageOldPriceByUnit;
               float rebatePercentage = 1.0f - data.Pricing.Price / originalPriceTotal;
               RebateLabel.Text = Math.Round(rebatePercentage * 100) + "%" + "menu.OFF".LocString();
            }
            else if (aht.HasPricePromo())
            {
               double? p = aht.Pricing.Variation;
               // Variation is negated so a price drop reads as a positive percentage, for example
               // -0.25 becomes 25%. A null Variation stays null, and reading rebate.Value on it
               // throws InvalidOperationException.
               double? rebate = (p == null) ? p : -p.GetValueOrDefault();
               RebateLabel.Text = Math.Round(rebate.Value * 100) + "%" + "menu.OFF".LocString();
            }
            else if (aht.HasQuantityPromo(0))
            {
               int extraAmount = data.Items[0].Quantity - data.Items[0].OldQuantity;
               // The float cast avoids integer division, which would give 0. The share is taken of
               // the new quantity, so OldQuantity 100 and Quantity 125 give 25/125 = 20%, not 25%.
               float rebatePercentage = (float)extraAmount / data.Items[0].Quantity;
               RebateLabel.Text = Math.Round(rebatePercentage * 100) + "%" + "menu.MORE".LocString();
            }
         }

         // Timebox
         if (TimeBox != null)
         {
            TimeBox.SetContent(aht);
         }

         // Set name
         LocalizationComponent loc = GameDll.World.GetGlobalComponent<LocalizationComponent>();
         Label.Text = loc.ApplyIdealFont(aht.Name);
      }

      private void InitializeEvents()
      {
      }

      #region FastAccess

      void IFastAccess.SetFastValue(int token, int level, object value)
      {
         // A nonzero level means the token belongs to a class further up the hierarchy, so the
         // call is passed to the base with the level reduced by one; only level 0 is resolved by
         // this switch.
         if (level != 0) base.SetFastValueAtLevel(token, level - 1, value); else switch (token)
         {
         case 1:
            this._width = (float)value;
            break;
         case 2:
            this._height = (float)value;
            break;
         case 3:
            this.Bg = (BitmapBase)value;
            break;
         case 4:
            this.Label = (TextBase)value;
            break;
         case 5:
            this.TimeBox = (IAPTimeBox)value;
            break;
         case 6:
            this.IcoBundle = (BitmapBase)value;
            break;
         case 7:
            this.Notification = (BitmapBase)value;
            break;
         case 8:
            this.RebateLabel = (TextBase)value;
            break;
         default:
            throw new FastAccessException(token);
         }
      }

      object IFastAccess.GetFastValue(int token, int level)
      {
         object res;
         if (level != 0) res = base.GetFastValueAtLevel(token, level - 1); else switch (token)
         {
         case 1:
            res = this._width;
            break;
         case 2:
            res = this._height;
            break;
         case 3:
            res = this.Bg;
            break;
         case 4:
            res = this.Label;
            break;
         case 5:
            res = this.TimeBox;
            break;
         case 6:
            res = this.IcoBundle;
            break;
         case 7:
            res = this.Notification;
            break;
         case 8:
            res = this.RebateLabel;
            break;
         default:
            throw new FastAccessException(token);
         }
         return res;
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      protected static int GetBundleHUDIcoFastToken(FastTokenKey fastTokenKey, int level)
      {
         // Synchronized locks on the type, so the lazily built map is created only once even if
         // two threads ask for a token together.
         if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(8) {
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleHUDIco", "_width")] = 1,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleHUDIco", "_height")] = 2,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleHUDIco", "Bg")] = 3,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleHUDIco", "Label")] = 4,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleHUDIco", "TimeBox")] = 5,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleHUDIco", "IcoBundle")] = 6,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleHUDIco", "Notification")] = 7,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleHUDIco", "RebateLabel")] = 8
         };
         int result;
         // A name found here gets its token with the level packed into bits 24 and up: "Bg" at
         // level 0 gives 3. A name not found here is looked up in BundleNotifBase one level
         // higher, so "OnTimerExpired" gives 1 | (1 << 24).
         if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = BundleNotifBase.GetBundleNotifBaseFastToken(fastTokenKey, level + 1); else result |= level << 24;
         return result;
      }
      #endregion
   }
}
