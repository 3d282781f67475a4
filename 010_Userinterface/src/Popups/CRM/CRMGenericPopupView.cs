/*
 * Holds references to the controls of a CRM popup layout described by a UI asset: an unlock box, a
 * purchase button, multiplier and price texts, and a token thumbnail. The class's own code writes
 * these fields only in SetFastValue. The IFastAccess members map each field to a fixed token from
 * 1 to 5 for reads and writes. Tokens that belong to a base class are forwarded to
 * ContainerControl with the level adjusted.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Logs;
using UserInterface.Menus.Shop;
using Game.Data;
using Ixtarex.Aspects;

namespace UserInterface.Popups.CRM
{
    /// <summary>
    /// GENERATED CLASS, DON'T MODIFY MANUALLY!
    /// CODE GENERATED FROM MENUS/UITEMPLATES/POPUP/CRM/CRMGENERICPOPUPVIEWCOMMONBASE.UI
    /// </summary>
    [UIAsset("Menus/UITemplates/popup/crm/CRMGenericPopupViewCommonBase.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\CRM\\CRMGenericPopupView.cs", "", 26)]
    public class CRMGenericPopupView : ContainerControl, IFastAccess
    {
        /// <summary>
        /// Each of these control references stays null until SetFastValue writes it under its
        /// token.
        /// </summary>
        private UserInterface.Popups.LevelUp.LevelUpUnlockBox levelup_unlock_box;
        private UserInterface.Controls.ButtonBase purchase_now_button;
        private UserInterface.Controls.TextBase multiplier_text;
        private UserInterface.Controls.TextBase price_text;
        private UserInterface.Menus.Inventory.TokenThumbnail token_thumbnail;
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        public CRMGenericPopupView()
        {
        }

        private void InitializeEvents()
        {

        }


        /// <summary>
        /// Level 0 targets this class's own fields. A higher level is handed to the base with one
        /// less level, so each class in the chain strips one step. The casts throw if the value has
        /// the wrong type.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else switch (token)
                {
                    case 1: levelup_unlock_box = (UserInterface.Popups.LevelUp.LevelUpUnlockBox)value; break;
                    case 2: purchase_now_button = (UserInterface.Controls.ButtonBase)value; break;
                    case 3: multiplier_text = (UserInterface.Controls.TextBase)value; break;
                    case 4: price_text = (UserInterface.Controls.TextBase)value; break;
                    case 5: token_thumbnail = (UserInterface.Menus.Inventory.TokenThumbnail)value; break;
                    default: throw new FastAccessException(token);
                }
        }
        /// <summary>
        /// Uses the same tokens 1 to 5 and the same level forwarding as SetFastValue, and throws
        /// for any other token at level 0.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return levelup_unlock_box;
                case 2: return purchase_now_button;
                case 3: return multiplier_text;
                case 4: return price_text;
                case 5: return token_thumbnail;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Builds the key-to-token map on first use while holding the type lock. A key for one of
        /// the five fields returns its token with the level shifted into bits 24 and up, so at
        /// level 1 price_text becomes 4 | 1&lt;&lt;24 = 16777220. Any other key is resolved by
        /// ContainerControl one level deeper.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetCRMGenericPopupViewFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(5){[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CRM.CRMGenericPopupView",
                    "levelup_unlock_box")] = 1, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CRM.CRMGenericPopupView",
                    "purchase_now_button")] = 2, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CRM.CRMGenericPopupView",
                    "multiplier_text")] = 3, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CRM.CRMGenericPopupView",
                    "price_text")] = 4, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CRM.CRMGenericPopupView",
                    "token_thumbnail")] = 5};
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }


    }
}
