/*
 * Shows a HUD notice for a bundle that holds cars, with the car's preview, the bundle name, a row
 * of token views and a countdown. SetContent stores the bundle data and copies its items into
 * _tokenList. SetTokens and the countdown read that list and _tokenLimit. Advance re-reads the
 * countdown on each update, and expiry is reported through OnTimerExpired. IFastAccess reads and
 * writes the fields by integer token and passes other levels on to BundleNotifBase.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System.Linq;
using Game;
using Game.Components.CRM;
using Game.Data;
using Game.Data.Cars;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;

namespace UserInterface.Menus.HUD.Controls
{
    /// <summary>
    /// This bundle only has cars, so we only show a car and its name!
    /// </summary>
    [UIAsset("Menus/UITemplates/iap/hud_notif/hud_notif_car.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\HUD\\Controls\\CarBundleHudNotif.cs", "", 17)]
    public class CarBundleHudNotif : BundleNotifBase, IFastAccess
    {
        /// <summary>
        /// Stays null until SetContent or fast-access token 2 sets it. Its order is the order in
        /// which the token views are filled.
        /// </summary>
        private List<BundleItem> _tokenList;
        /// <summary>
        /// These child controls are assigned only through IFastAccess.SetFastValue tokens 3 to 7.
        /// The other methods here only read them.
        /// </summary>
        private BitmapBase bg;
        private BitmapBase carImage;
        private IAPTokenHorizontalLayout tokenContainer;
        private TextBase label;
        private IAPTimeBox timeBox;
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// The setter re-runs SetTokens, so views beyond a new limit hide at once. Token 8 goes
        /// through this setter, while token 1 writes _tokenLimit without refreshing the views.
        /// </summary>
        public int Tokenlimit
        {
            get { return _tokenLimit; }
            set
            {
                _tokenLimit = value;
                SetTokens();
            }
        }
        /// <summary>
        /// -1 means no limit, so every view that has a matching item is shown.
        /// </summary>
        private int _tokenLimit = -1;

        public CarBundleHudNotif()
        {
        }

        /// <summary>
        /// The car is found by taking the first Blueprint item and matching its token Id against
        /// each car's BlueprintToken. When no car matches, carImage keeps its earlier image.
        /// </summary>
        public override void SetContent(GameBundleItemData data)
        {
            this.data = data;
            _tokenList = data.Items.ToList();
            LocalizationComponent localization = GameDll.World.GetGlobalComponent<LocalizationComponent>();
            label.Text = localization.ApplyIdealFont(data.Name);
            BundleItem blueprint = data.Items.Where(item => item.Token.Type == Token.EType.Blueprint).FirstOrDefault();
            Car car = Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == blueprint.Token.Id).FirstOrDefault();
            if (car != null)
            {
                carImage.Img = car.ImagePreviewPath;
            }
            SetTokens();
            RefreshTime();
        }

        /// <summary>
        /// The target prefers the next bundle's remaining time when it exists and is non-zero, then
        /// this bundle's remaining time, then 0. Example: RemainingTime 5000 ms and
        /// NextBundleRemainingTime 2000 ms give 2000, while a NextBundleRemainingTime of 0 falls
        /// back to 5000.
        /// </summary>
        private void RefreshTime()
        {
            double targetTime = data.RemainingTime?.TotalMilliseconds ?? 0;

            if (data.NextBundleRemainingTime() != null && data.NextBundleRemainingTime().Value.TotalMilliseconds != 0)
            {
                targetTime = data.NextBundleRemainingTime().Value.TotalMilliseconds;
            }

            timeBox.SetTime(targetTime);
            if (targetTime > 0)
            {
                NeedsAdvance = true;
            }
            else
            {
                NeedsAdvance = false;
                timeBox.Visible = false;
                // Expiry is signalled only when at least one timer exists. A bundle with no timers
                // just hides the box.
                if (data.RemainingTime != null || data.NextBundleRemainingTime() != null)
                {
                    OnTimerExpired?.Invoke();
                }
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // The time is taken from the data on each update rather than by subtracting dt here.
            RefreshTime();
        }

        /// <summary>
        /// View i shows item i only while i is below the limit (or the limit is -1) and below the
        /// item count. Example: with limit 2, four items and three views, views 0 and 1 show items
        /// 0 and 1 and view 2 hides. The index follows child position, so a child that is not an
        /// IAPTokenView still uses up its index.
        /// </summary>
        private void SetTokens()
        {
            // This covers a Tokenlimit set before SetContent. The stored limit then applies when
            // SetContent calls this method.
            if (tokenContainer == null || _tokenList == null)
            {
                return;
            }
            int childCount = tokenContainer.Children.Count();
            for (int i = 0; i < childCount; i++)
            {
                IAPTokenView tokenView = tokenContainer.Children[i] as IAPTokenView;
                if (tokenView == null)
                {
                    continue;
                }
                if ((_tokenLimit == -1 || i < _tokenLimit) && i < _tokenList.Count)
                {
                    tokenView.Visible = true;
                    tokenView.SetContent(_tokenList[i], 0, "");
                }
                else
                {
                    tokenView.Visible = false;
                }
            }
        }

        private void InitializeEvents()
        {
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A non-zero level addresses a base class, so the call is passed on with level - 1.
            if (level != 0)
                SetFastValueAtLevel(token, level - 1, value);
            else
                switch (token)
                {
                    case 1:
                        _tokenLimit = ((System.Int32)(value));
                        break;

                    case 2:
                        _tokenList = ((System.Collections.Generic.List<Game.Components.CRM.BundleItem> )(value));
                        break;

                    case 3:
                        bg = ((UserInterface.Controls.BitmapBase )(value));
                        break;

                    case 4:
                        carImage = ((UserInterface.Controls.BitmapBase )(value));
                        break;

                    case 5:
                        tokenContainer = ((UserInterface.Popups.IAPBundlePopup.Component.IAPTokenHorizontalLayout )(value));
                        break;

                    case 6:
                        label = ((UserInterface.Controls.TextBase )(value));
                        break;

                    case 7:
                        timeBox = ((UserInterface.Popups.IAPBundlePopup.Component.IAPTimeBox )(value));
                        break;

                    case 8:
                        Tokenlimit = ((System.Int32)(value));
                        break;

                    default:
                        throw new FastAccessException(token);
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            return
                (level != 0) ? GetFastValueAtLevel(token, level - 1) :
                token == 1 ? ((System.Object)_tokenLimit) :
                token == 2 ? ((System.Object)_tokenList) :
                token == 3 ? ((System.Object)bg) :
                token == 4 ? ((System.Object)carImage) :
                token == 5 ? ((System.Object)tokenContainer) :
                token == 6 ? ((System.Object)label) :
                token == 7 ? ((System.Object)timeBox) :
                token == 8 ? ((System.Object)Tokenlimit) :
                throw new FastAccessException(token);
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so the map is built only once even
        /// when first calls are concurrent. A known member returns its token with the level stored
        /// from bit 24 upward; for example, token 3 at level 1 gives 3 | (1 &lt;&lt; 24) =
        /// 16777219. An unknown member is looked up in BundleNotifBase with level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken (FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap=new System.Collections.Generic.Dictionary<FastTokenKey, int>(8) {{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarBundleHudNotif", "_tokenLimit"), 1}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarBundleHudNotif", "_tokenList"), 2}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarBundleHudNotif", "bg"), 3}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarBundleHudNotif", "carImage"), 4}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarBundleHudNotif", "tokenContainer"), 5}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarBundleHudNotif", "label"), 6}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarBundleHudNotif", "timeBox"), 7}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarBundleHudNotif", "Tokenlimit"), 8}};;
            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result=BundleNotifBase.GetBundleNotifBaseFastToken(fastTokenKey, level + 1); else result |= (level << 24);
            return result;
        }
    }
}
