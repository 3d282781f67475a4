/*
 * Runs a clan search panel. When the view reaches the stage, it builds a scrolling list inside
 * ClansListContainer, labels the search button and fills the text field with a localized
 * placeholder. A button click sends the field text to the owning ClansMenu, which passes results
 * back through RefreshClans. RefreshClans sets the row count, and the list then calls OnEntryData
 * to fill each ClanItem from the stored clans. Leaving the stage detaches the handlers. A static
 * token table lets IFastAccess read and write the named fields by number.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Social;
using Game.Utils;
using UserInterface.Menus.Social.Clans;
using UserInterface.Widgets;
using Color32 = Ixtarex.Engine.Color32;
using Object = Ixtarex.Engine.UI.Flash.Display.UIAssetAttribute;

namespace UserInterface.Menus.Social
{
    [Object("Menus/UITemplates/menu/clans/clans_search.ui")]
    public class SearchClansView : ContainerControl, IFastAccess
    {
        /// <summary>
        /// Both stay null until RefreshClans runs, yet row filling and join clicks dereference
        /// them, so RefreshClans must come before any rows are drawn.
        /// </summary>
        ClansMenu                      _menu;
        List<GameSocialComponent.ClanInfo>          _clans;

        ScrollingList _clanItemsList;
        static Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// The placeholder also marks an empty field: focusing the field clears it, and a search
        /// with the placeholder still showing sends an empty query.
        /// </summary>
        string _searchInputPlaceholder = "menu.CLAN_SEARCH_PLACEHOLDER".LocString();
        [System.ComponentModel.Category("Sprites")]
        public Textfield SearchClansField { get; set; }

        [System.ComponentModel.Category("Sprites")]
        public FancyButton SearchButton { get; set; }
        [System.ComponentModel.Category("Sprites")]
        public ContainerControl ClansListContainer { get; set; }

        public SearchClansView()
        {
            // Each handler unsubscribes itself when it first fires, so setup and teardown run at
            // most once per instance.
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        void OnAddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= OnAddedToStage;

            CreateClansList();

            if (SearchButton != null)
            {
                SearchButton.Label.Text = "menu.SEARCH_BUTTON".LocString();
                SearchButton.onClick    += OnSearchClans;
            }

            if (SearchClansField != null)
            {
                SearchClansField.FocusIn  += OnInputFocusIn;
                SearchClansField.FocusOut += OnInputFocusOut;
                SearchClansField.Text     = _searchInputPlaceholder;
            }
        }

        void OnRemovedFromStage(object sender, EventArgs e)
        {
            RemovedFromStage -= OnRemovedFromStage;

            if (SearchButton != null)
                SearchButton.onClick -= OnSearchClans;

            if (_clanItemsList != null)
                _clanItemsList.ItemData -= OnEntryData;

            if (SearchClansField != null)
            {
                SearchClansField.FocusIn  -= OnInputFocusIn;
                SearchClansField.FocusOut -= OnInputFocusOut;
            }
        }

        public void RefreshClans(List<GameSocialComponent.ClanInfo> clans, ClansMenu menu)
        {
            _menu   = menu;
            _clans = clans;

            // Setting ItemCount makes the list request row data through OnEntryData, so clans must
            // be non-null here. The list is only updated if the stage setup has already created
            // it.
            if (_clanItemsList != null)
                _clanItemsList.ItemCount = _clans.Count;
        }

        void CreateClansList()
        {
            if (ClansListContainer == null)
                return;

            float width  = ClansListContainer.AnchorBounds.Width;
            float height = ClansListContainer.AnchorBounds.Height;

            VerticalLayout clanListLayout = new VerticalLayout
                {
                    HAnchor  = HorizontalAnchor.LEFT,
                    VAnchor  = VerticalAnchor.TOP,
                    VSpacing = 12
                };

            // For a 300 by 500 container this gives (0, 24, 300, 452), a 24-unit band at top and
            // bottom. The other rectangle and the mask cover the full 300 by 500.
            Rectangle outerClansListBounds = new Rectangle(0, 24, width, height - 48);
            Rectangle innerClansListBounds = new Rectangle(0, 0,          width, height);
            RectangleSprite clansListMask  = new RectangleSprite(new Rectangle(0, 0, width, height), Color32.Black, Color32.Black);
            // The mask ignores the mouse so that clicks pass through to the clan rows beneath it.
            clansListMask.MouseEnabled = clansListMask.MouseChildren = false;

            _clanItemsList = new ScrollingList(typeof(ClanItem))
            {
                Layout      = clanListLayout,
                InnerBounds = outerClansListBounds,
                OuterBounds = innerClansListBounds,
                Mask        = clansListMask
            };
            _clanItemsList.ItemData += OnEntryData;

            ClansListContainer.AddChild(_clanItemsList);
        }

        void OnEntryData(object sender, ListViewItemEventArgs e)
        {
            // ItemIndex indexes _clans directly, so it must stay below the count last set in
            // RefreshClans.
            GameSocialComponent.ClanInfo clanInfo = _clans[e.ItemIndex];
            ClanItem    item      = e.DisplayItem as ClanItem;

            // Every row gets the same flag, true whenever the menu has any pending requests. Join
            // clicks are routed back through OnJoinClan.
            item.SetContent(clanInfo, _menu.PendingRequests > 0, OnJoinClan);
        }

        void OnSearchClans()
        {
            if (SearchClansField != null)
            {
                // Trimming and lowercasing normalise the query, so "  Wolves " is sent as
                // "wolves".
                string clanName = SearchClansField.Text.Trim().ToLower();

                // This compares the untrimmed text, so an untouched field sends an empty query
                // rather than the placeholder words.
                if (SearchClansField.Text == _searchInputPlaceholder)
                {
                    clanName = "";
                }

                _menu?.SearchClans(clanName, SearchButton);

                // The field is reset after every search, so the placeholder shows again until the
                // next focus.
                SearchClansField.Text = _searchInputPlaceholder;
            }
        }

        void OnInputFocusOut(object sender, FocusEventArgs e)
        {
            // Only an exactly empty string brings the placeholder back. Text made only of spaces
            // is left as it is.
            if (SearchClansField.Text == string.Empty)
            {
                SearchClansField.Text = _searchInputPlaceholder;
            }
        }

        void OnInputFocusIn(object sender, FocusEventArgs e)
        {
            if (SearchClansField.Text == _searchInputPlaceholder)
            {
                SearchClansField.Text = string.Empty;
            }
        }

        void OnJoinClan(GameSocialComponent.ClanInfo clan, FancyButton retryAction) =>
            _menu.JoinClan(clan, retryAction);

        #region IFastAccess
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int token(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>
                {
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.SearchClansView", "_menu"), 1 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.SearchClansView", "_clans"), 2 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.SearchClansView", "_clanItemsList"), 3 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.SearchClansView", "_searchInputPlaceholder"), 4 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.SearchClansView", "SearchClansField"), 5 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.SearchClansView", "SearchButton"), 6 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.SearchClansView", "ClansListContainer"), 7 }
                };
            int val;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out val))
                return ContainerControl.GetFastTokenAtLevel(fastTokenKey, level+1);
            else
                return val | (level << 24);
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level means the token belongs to a class further up the chain, so the call
            // goes to the base with one level fewer.
            if (level != 0) { base.SetFastValueAtLevel(token, level-1, value); return; }

            switch (token)
            {
                case 1: _menu = (ClansMenu)value; break;
                case 2: _clans = (List<GameSocialComponent.ClanInfo>)value; break;
                case 3: _clanItemsList = (ScrollingList)value; break;
                case 4: _searchInputPlaceholder = (string)value; break;
                case 5: SearchClansField = (Textfield)value; break;
                case 6: SearchButton = (FancyButton)value; break;
                case 7: ClansListContainer = (ContainerControl)value; break;
                // Tokens outside 1 to 7 throw instead of being ignored.
                default: throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            // Reads follow the same level rule and the same token numbers as SetFastValue.
            if (level != 0) return base.GetFastValueAtLevel(token, level-1);

            switch (token)
            {
                case 1: return _menu;
                case 2: return _clans;
                case 3: return _clanItemsList;
                case 4: return _searchInputPlaceholder;
                case 5: return SearchClansField;
                case 6: return SearchButton;
                case 7: return ClansListContainer;
                default: throw new FastAccessException(token);
            }
        }
        #endregion
    }
}
