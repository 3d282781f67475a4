/*
 * Shows a CRM popup whose contents come from one templated view child, which is created during
 * element setup. A debug-menu entry opens it through the root manager's popup manager. The
 * IFastAccess members let callers read or write the view field by integer token, and pass lookups
 * for any other member down to PopupBase.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Diagnostics;
using UserInterface.Utilities;
using UserInterface.Managers;
using Ixtarex.Cinematic.Player;
using Ixtarex.Aspects;

namespace UserInterface.Popups.CRM
{
    public class CRMGenericPopup : PopupBase, IFastAccess
    {
        private CRMGenericPopupView _templatedView;
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Finds the root manager from the stage of the first SWF component in the current level.
        /// If a root manager is found, it opens this popup with closing on the back button turned
        /// on.
        /// </summary>
        [Debug("Menus")]
        static void ShowCRMGenericPopupTest()
        {
            RootManager rootManager = DisplayObjectUtilities.GetRoot(GameApplication.Instance.World.LevelComponents.GetComponents<SWFComponent>().FirstOrDefault().Stage);

            if (rootManager != null)
            {
                PopupData popupData = new PopupData(typeof(CRMGenericPopup));
                popupData.closeOnBackButton = true;

                rootManager.PopupManager.ShowPopup(popupData);
            }
        }

        public CRMGenericPopup()
        {
            Name = "CRMGenericPopup";
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            // The view is kept in a field so that fast access token 1 can reach it, and adding it
            // as a child puts it in the popup's display list.
            _templatedView = Create<CRMGenericPopupView>();

            AddChild(_templatedView);
        }

        public override void Show(PopupData data)
        {
            base.Show(data); 
        }

        /// <summary>
        /// A nonzero level means the token belongs to an ancestor class, so the call goes to the
        /// base with the level reduced by one.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else switch (token)
                {
                    case 1: _templatedView = (CRMGenericPopupView)value; break;
                    default: throw new FastAccessException(token);
                }
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return _templatedView;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized locks on the type, so concurrent first calls build the map only once. A key
        /// found here gets the caller's level packed into bits 24 and up: at level 0 _templatedView
        /// stays 1, and at level 2 it becomes 1 | 2&lt;&lt;24 = 33554433. Any other key goes to
        /// PopupBase with level + 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetCRMGenericPopupFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(1){[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CRM.CRMGenericPopup",
                    "_templatedView")] = 1};
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }
    }
}
