/*
 * Base for the HUD bundle badges: it holds the bundle shown, through aht, and opens the store on
 * that bundle when the badge is tapped. The tap handler is attached each time the badge is added
 * to the stage and removed, with its images unloaded, when it leaves the stage. Its only
 * fast-access field is the OnTimerExpired callback, and token lookups it cannot resolve go on to
 * IAPPopupContentBase.
 */
using Game.Components.CRM;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Managers;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using System;

namespace UserInterface.Menus.HUD.Controls
{
   public class BundleNotifBase : IAPPopupContentBase, IFastAccess
   {
      public delegate void TimerExpired();

      public TimerExpired OnTimerExpired;
      /// <summary>
      /// Backed by the _data field of the base class, so aht and the base's own data refer to the
      /// same bundle.
      /// </summary>
      protected GameBundleItemData aht { get { return _data; } set { _data = value; } }

      private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

      public BundleNotifBase()
      {

         // Child bitmaps and texts do not take touches themselves, so a tap anywhere on the badge
         // reaches OnTap.
         base.MouseChildren = false;
         base.AddedToStage += Init;
         base.RemovedFromStage += Destroy;
      }

      private void Destroy(object sender, EventArgs e)
      {
         // The tap handler is detached here; Init attaches it again when the badge is added back
         // to the stage.
         base.TouchTap -= OnTap;
         MenuUtils.UnloadImages(this);
      }

      protected virtual void Init(object sender, EventArgs e)
      {
         base.TouchTap += OnTap;
      }

      private void OnTap(object sender, TouchEventArgs touchEvent)
      {
         // Only the primary touch opens the store, and only while the badge is on a stage whose
         // root manager can be found; otherwise the tap is ignored. aht must already hold a
         // bundle, since its Id is read here.
         if (Stage != null && touchEvent.PrimaryTouch)
         {
            RootManager root = DisplayObjectUtilities.GetRoot(Stage);
            if (root != null)
            {
               StoreMenuArgs arg = new StoreMenuArgs();
               arg.BundleId = aht.Id;
               root.MenuStack.Push(typeof(StoreMenu), arg);
            }
         }
      }

      public virtual void SetContent(GameBundleItemData data)
      {
         // Stores the bundle before forwarding it, so aht is set when the base SetContent runs.
         aht = data;
         base.SetContent(aht, null, null);
      }


      #region FastAccess

      void IFastAccess.SetFastValue(int token, int level, object value)
      {
         if (level != 0) base.SetFastValueAtLevel(token, level - 1, value); else switch (token)
         {
         case 1:
            this.OnTimerExpired = (TimerExpired)value;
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
            res = this.OnTimerExpired;
            break;
         default:
            throw new FastAccessException(token);
         }
         return res;
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      protected static int GetBundleNotifBaseFastToken(FastTokenKey fastTokenKey, int level)
      {
         if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(1) {
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.BundleNotifBase", "OnTimerExpired")] = 1
         };
         int result;
         // The same packing as in the derived class: OnTimerExpired at level 1 yields 1 | (1 <<
         // 24), and names not in this map are passed up with level + 1.
         if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = IAPPopupContentBase.GetFastTokenAtLevel(fastTokenKey, level + 1); else result |= level << 24;
         return result;
      }
      #endregion
   }
}
