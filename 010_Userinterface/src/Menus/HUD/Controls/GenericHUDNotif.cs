/*
 * Shows a general HUD notice for a bundle. It has an optional button that opens the store on that
 * bundle and an optional countdown box. SetContent hands the data to BundleNotifBase and fills the
 * tokens and the box, then refreshes the time. Advance then re-reads the countdown on each update
 * until it ends. Every use of Button and TimeBox allows for either one being absent. IFastAccess
 * exposes the two controls by token.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Atlas;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using Game;
using Game.Components.CRM;
using UserInterface.Managers;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup.Component;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.HUD.Controls
{ 
    public class GenericHUDNotif : BundleNotifBase, IFastAccess
    {
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Main button that will open the store pop up
        /// </summary>
        [System.ComponentModel.Category("Sprites")]
        public FancyButton Button { get; set; }
        /// <summary>
        /// A time comp to show too
        /// </summary>
        [System.ComponentModel.Category("Sprites")]
        public IAPTimeBox TimeBox { get; set; }

        /// <summary>
        /// The token content is set with an argument of -1 before the countdown is read.
        /// RefreshTime runs last so the box shows the time for the new data.
        /// </summary>
        public override void SetContent(GameBundleItemData data)
        {
            base.SetContent(data);
            SetTokenContent(-1);
              TimeBox?.SetContent(data);
            RefreshTime();
        }

        /// <summary>
        /// The base Init runs only when there is no Button. When a Button exists, its click is
        /// hooked up instead of calling the base Init.
        /// </summary>
        protected override void Init(object sender, EventArgs e)
        {
            if (Button == null)
            {
                base.Init(sender, e);
                return;
            }
            Button.onClick += onClick;
        }

        /// <summary>
        /// The store opens only while the control is on a stage that has a root manager. The store
        /// is pushed onto the menu stack with this bundle's id so it can open on the bundle.
        /// </summary>
        private void onClick()
        {
            if (Stage != null)
            {
                RootManager root = Stage.GetRoot();
                if (root != null)
                {
                    StoreMenuArgs storeArgs = new StoreMenuArgs();
                    storeArgs.BundleId = data.Id;
                    root.MenuStack.Push(typeof(StoreMenu), storeArgs);
                }
            }
        }

        /// <summary>
        /// The same rule is used as for the car notice: a non-zero next-bundle time wins, then this
        /// bundle's remaining time, then 0. Example: RemainingTime null and NextBundleRemainingTime
        /// 0 give 0, which stops updates and hides the box.
        /// </summary>
        private void RefreshTime()
        {
            double targetTime = 0; 
            targetTime = data.RemainingTime?.TotalMilliseconds ?? 0;

            if (data.NextBundleRemainingTime() != null && data.NextBundleRemainingTime().Value.TotalMilliseconds != 0)
            {
                targetTime = data.NextBundleRemainingTime()?.TotalMilliseconds ?? 0;
            }
            
            TimeBox?.SetTime(targetTime);
            if (targetTime > 0)
            {
                NeedsAdvance = true;
            }
            else
            {
                NeedsAdvance = false;
                if (TimeBox != null) TimeBox.Visible = false;
                // The expiry event fires only when at least one of the two timers exists.
                if (data.RemainingTime != null || data.NextBundleRemainingTime() != null)
                {
                    OnTimerExpired?.Invoke();
                }
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            RefreshTime();
        }

        public GenericHUDNotif()
        {
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                SetFastValueAtLevel(token, level - 1, value);
            else
                switch (token)
                {
                    case 1:
                        Button = (FancyButton)value;
                        break;

                    case 2:
                        TimeBox = (IAPTimeBox)value;
                        break;

                    default:
                        throw new FastAccessException(token);
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            return
                (level != 0) ? GetFastValueAtLevel(token, level - 1) :
                token == 1 ? (object)Button :
                token == 2 ? (object)TimeBox :
                throw new FastAccessException(token);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(2) {{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.GenericHUDNotif", "Button"), 1}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.GenericHUDNotif", "TimeBox"), 2}};
            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = BundleNotifBase.GetBundleNotifBaseFastToken(fastTokenKey, level + 1); else result |= (level << 24);
            return result;
        }
    }
}
