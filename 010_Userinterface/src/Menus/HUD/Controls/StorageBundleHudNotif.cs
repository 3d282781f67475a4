/*
 * Shows a HUD notification for a storage bundle, with its localized name, up to a set number of
 * item tokens and a countdown. SetContent stores the bundle, copies its items into a token list,
 * fills the token slots and starts the timer. Advance then recomputes the remaining time on every
 * tick while NeedsAdvance is true. When the time reaches zero, the countdown is hidden, ticking
 * stops, and OnTimerExpired is raised.
 */
using Game.Components.CRM;
using System;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.Input;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System.Collections.Generic;
using UserInterface;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Popups;
using Game;

namespace UserInterface.Menus.HUD.Controls
{
    [UIDesigner(@"D:\projects\grease\local_game\UserInterface\Menus\HUD\Controls\StorageBundleHudNotif.cs", "", 16)]
    [UIAsset(@"Menus/UITemplates/iap/hud_notif/hud_notif_storage.ui")]
    public class StorageBundleHudNotif : BundleNotifBase
    {

        #region Variables Declaration

        private string _charImagepath;
        /// <summary>
        /// Aliases the base class's _data field, so reads and writes go to the shared bundle data.
        /// </summary>
        private GameBundleItemData bundle { get { return _data; } set { _data = value; } }
        public string CharImagepath
        {
            get
            {
                return _charImagepath;
            }
            set
            {
                _charImagepath = value;
                // The path is prefixed with the assets folder, so "a.png" becomes
                // "Menus/assets/png/a.png".
                charImage.Img = "Menus/assets/png/" + _charImagepath;
            }
        }

        public int Tokenlimit
        {
            get
            {
                return _tokenLimit;
            }
            set
            {
                _tokenLimit = value;
                // Re-runs SetTokens so a new limit takes effect at once; the default of -1 means
                // no limit.
                SetTokens();
            }
        }

        private int _tokenLimit = -1;
        private List<BundleItem> _tokenList;
        
        /// <summary>
        /// The bg
        /// </summary>
        private BitmapBase bg;
        
        /// <summary>
        /// The char image
        /// </summary>
        private BitmapBase charImage;
        
        /// <summary>
        /// The token container
        /// </summary>
        private IAPTokenHorizontalLayout tokenContainer;

        /// <summary>
        /// The label
        /// </summary>
        private TextBase label;
        
        /// <summary>
        /// The time box
        /// </summary>
        private IAPTimeBox timeBox;

        #endregion

        public StorageBundleHudNotif()
        {

        }

        public override void SetContent(GameBundleItemData data)
        {
            // Stored first because the label, SetTokens and RefreshTime all read the bundle.
            bundle = data;

            var localization = GameDll.World.GetGlobalComponent<LocalizationComponent>();

            label.Text = localization.ApplyIdealFont(bundle.Name);

            _tokenList = bundle.Items.ToList();

            if (_tokenList.Count == 0)
            {
                _tokenList = bundle.Items.ToList();
            }

            SetTokens();
            RefreshTime();
        }

        private void RefreshTime()
        {
            // A missing time counts as zero. A present, nonzero next-bundle time overrides it,
            // e.g. RemainingTime 5s with next 2s gives 2000 ms.
            var remainingTime = bundle.RemainingTime?.TotalMilliseconds ?? 0;
            if(bundle.NextBundleRemainingTime() != null && bundle.NextBundleRemainingTime().Value.TotalMilliseconds != 0)
            {
                remainingTime = (bundle.NextBundleRemainingTime()).Value.TotalMilliseconds;
            }
            timeBox.SetTime(remainingTime);
            // Only a positive time keeps NeedsAdvance set, which keeps the countdown ticking.
            if (remainingTime > 0)
            {
                NeedsAdvance = true;
            }
            else
            {
                timeBox.Visible = false;
                NeedsAdvance = false;
                // Expiry is raised only when at least one timer exists, so a bundle with no timer
                // never reports expiry.
                if (bundle.RemainingTime != null || bundle.NextBundleRemainingTime() != null)
                {
                    OnTimerExpired?.Invoke();
                }
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            // Base processing runs first, then the countdown is recomputed for this tick.
            base.Advance(ref dt);
            RefreshTime();
        }

        private void SetTokens()
        {
            // Returns early if the container is not bound or SetContent has not yet supplied
            // tokens, for example when Tokenlimit is set first.
            if (tokenContainer == null || _tokenList == null)
                return;
            int size = tokenContainer.Children.Count();
            for (int i = 0; i < size; i++)
            {
                if (((tokenContainer.Children[i]) as IAPTokenView) != null)
                {
                    // With a limit of 2, three tokens and four slots, slots 0 and 1 are shown and
                    // 2 and 3 are hidden. Children that are not IAPTokenView still take up an
                    // index.
                    if ((_tokenLimit == -1 || i < _tokenLimit) && i < _tokenList.Count)
                    {
                        var iapTokenView = ((tokenContainer.Children[i]) as IAPTokenView);
                        iapTokenView.Visible = true; 
                        iapTokenView.SetContent(_tokenList[i], 0, "");  
                    }
                    else
                    {
                        ((tokenContainer.Children[i]) as IAPTokenView).Visible = false;
                    }

                }
            }
        }

        private void InitializeEvents()
        {
        }

    }
}
