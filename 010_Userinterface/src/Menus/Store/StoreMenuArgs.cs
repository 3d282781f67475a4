/*
 * Groups store menu settings: a selected section, a bundle ID, a missing amount and a missing
 * token.
 */
using Game.UI;
using Game.Data;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Store
{
    public class StoreMenuArgs
    {
        private StoreMenu.EStoreSection selectedTab;
        /// <summary>
        /// Internal, so only code in this assembly can read or set the section, even though the
        /// class is public.
        /// </summary>
        internal StoreMenu.EStoreSection SelectedTab
        {
            get
            {
                return selectedTab;
            }
            set
            {
                selectedTab = value;
            }
        }
        public string BundleId = string.Empty;
        public int MissingAmount = -1;
        public Token MissingToken = null;
    }
}
