/*
 * Shows a resolver's items as a horizontally scrolling row and passes the caller's agree, confirm
 * and cancel requests on to that resolver. SetContent stores the resolver and, by menu type, fills
 * one of two info lists: one entry per resolver index for the full view, or entries for missing
 * amounts or repair costs. Each ScrollingList then asks for its rows through its ItemData event,
 * and the handler copies the matching info entry into the recycled display item. Paying for an
 * item in the full view tells the resolver, redraws that item and raises onResolverChanged.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Data;
using static Game.Components.PlayerProfile.InventoryComponent;
using static Game.GameDll;

namespace UserInterface.Popups.Resolver
{   
    [FastTokenSupport]
    internal class ResolverView : Ixtarex.Engine.UI.Controls.Control
    {
        public delegate void OnFind(Token token);
        public delegate void OnResolverChanged(IResolver resolver);

        public OnFind     onFind            = null;
        public OnResolverChanged onResolverChanged = null;

        [FastToken]
        private IResolver         _resolver          = null;

        [FastToken]
        private HorizontalLayout  _layout            = null;

        [FastToken]
        private ScrollingList     _container         = null;
        
        [FastToken]
        private List<ResolverItemViewInfo> _resolverViewInfoList = new List<ResolverItemViewInfo>();

        [FastToken]
        private ScrollingList _scrollingItemMissingList = null;
        [FastToken]
        private List<ResolverItemMissingViewInfo> _resolverItemMissingViewInfoList = new List<ResolverItemMissingViewInfo>();
        /// <summary>
        /// Gap between items used by the width and centring arithmetic. The shared layout starts
        /// with this spacing, and ShowFullContent later sets the layout's own spacing to 45.
        /// </summary>
        private const float _itemSpacing = 35;

        /// <summary>
        /// Both scrolling lists share one HorizontalLayout and the same bounds. The inner area is
        /// 140 units narrower than the view, and the outer area is the whole view. Each list gets
        /// its own black rectangle mask covering the view, with mouse input turned off so the mask
        /// never takes clicks.
        /// </summary>
        public ResolverView(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            // Layout
            _layout = new HorizontalLayout();
            _layout.HSpacing = _itemSpacing;
            _layout.HAnchor = HorizontalAnchor.CENTER;
            _layout.VAnchor = VerticalAnchor.CENTER;

            // Rectangles for container & scroll container
            Rectangle containerRectangle = new Rectangle(0, 0, AnchorBounds.Width - 140, AnchorBounds.Height);
            Rectangle scrollRectangle = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);

            // Avoid rendering over parent
            RectangleSprite mask = new RectangleSprite(AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1.0f, -1, -1)
            {
                MouseChildren = false,
                MouseEnabled = false
            };

            RectangleSprite maskMissingList = new RectangleSprite(AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1.0f, -1, -1)
            {
                MouseChildren = false,
                MouseEnabled = false
            };

            // Scrolling container
            _container = new ScrollingList(typeof(ResolverItemView))
            {
                Layout = _layout,
                InnerBounds = containerRectangle,
                OuterBounds = scrollRectangle,
                Mask = mask
            };

            _scrollingItemMissingList = new ScrollingList(typeof(ResolverItemMissingView))
            {
                Layout = _layout,
                InnerBounds = containerRectangle,
                OuterBounds = scrollRectangle,
                Mask = maskMissingList
            };

            // Each mask is added just before the list it is assigned to.
            AddChild(mask);
            AddChild(_container);
            AddChild(maskMissingList);
            AddChild(_scrollingItemMissingList);

            // Rows are filled on demand: each list raises ItemData for every display item it
            // needs, passing that item's index.
            _container.ItemData += OnResolverItemData;
            _scrollingItemMissingList.ItemData += OnResolverItemMissingData;
        }

        /// <summary>
        /// Per-row arguments captured when the full view is built and later passed to
        /// ResolverItemView.SetContent.
        /// </summary>
        public class ResolverItemViewInfo
        {
            public float width;
            public float height;
            public IResolver resolver;
            public int index;
            public ResolverItemView.OnPay onPay;
        }

        /// <summary>
        /// Per-row data for the missing and repair views. The amount is the shortfall in the
        /// missing view and the whole requested quantity in the repair view.
        /// </summary>
        public class ResolverItemMissingViewInfo
        {
            public float width;
            public float height;
            public Token token;
            public int amount;
        }

        private void OnResolverItemData(object sender, ListViewItemEventArgs e)
        {
            // Skips filling while no full-view entries exist, because ElementAt would throw for
            // any index.
            if (_resolverViewInfoList.Count > 0)
            {
                ResolverItemView item = e.DisplayItem as ResolverItemView;
                ResolverItemViewInfo resolverItemViewInfo = _resolverViewInfoList.ElementAt(e.ItemIndex);
                item.SetContent(resolverItemViewInfo.width, resolverItemViewInfo.height, resolverItemViewInfo.resolver, resolverItemViewInfo.index, resolverItemViewInfo.onPay);
            }
        }

        private void OnResolverItemMissingData(object sender, ListViewItemEventArgs e)
        {
            ResolverItemMissingView item = e.DisplayItem as ResolverItemMissingView;
            item.SetContent(_resolverItemMissingViewInfoList.ElementAt(e.ItemIndex));
        }

        /// <summary>
        /// Typed views of the stored resolver. Each is null when the resolver is of another type,
        /// so AgreeOnHardCurrency and AgreeOnEverything do nothing unless it is a NormalResolver.
        /// </summary>
        [FastToken]
        private NormalResolver  _resolver_g  => _resolver as NormalResolver;

        [FastToken]
        private PersistentResolver  _resolver_p  => _resolver as PersistentResolver;

        [FastToken]
        public IResolver         Resolver          => _resolver;

        public void AgreeOnHardCurrency()
        {
            _resolver_g?.AgreeOnHardCurrency();
        }

        public void AgreeOnEverything()
        {
            _resolver_g?.AgreeOnEverything();
        }

        public void ConfirmTransaction()
        {
            _resolver?.Confirm();
        }

        /// <summary>
        /// Returns a completed task when no resolver is set, or when ConfirmAsync returns null, so
        /// callers can always await the result.
        /// </summary>
        public Task ConfirmTransactionAsync() => _resolver?.ConfirmAsync() ?? Task.CompletedTask;

        public void CancelTransaction()
        {
            _resolver?.Cancel();
        }

        public Task CancelTransactionAsync() => _resolver?.CancelAsync() ?? Task.CompletedTask;

        /// <summary>
        /// Any menu type other than the three handled only stores the resolver and leaves both
        /// lists as they were.
        /// </summary>
        public void SetContent(IResolver resolver, EResolveMenu menuType)
        {
            _resolver = resolver;

            switch (menuType)
            {
                case EResolveMenu.Full:
                    ShowFullContent();
                    break;

                case EResolveMenu.MissingOnly:
                    ShowMissingOnly();
                    break;

                case EResolveMenu.Repair:
                    ShowRepairCost();
                    break;
            }
        }

        private void ShowFullContent()
        {
            _resolverViewInfoList.Clear();

            _layout.HSpacing = 45;

            _container.Layout = _layout;

            int numItems = _resolver.Count;
            float height = _container.OuterBounds.Height;
            // Splits the outer width evenly after subtracting the gaps. For example, 800 wide with
            // 3 items gives (800 - 70) / 3 ≈ 243.3. With zero items the division gives infinity,
            // which the cap below then limits.
            float width = (_container.OuterBounds.Width - ((numItems - 1) * _itemSpacing)) / numItems;

            // Caps the width at three quarters of the height, so with a height of 200 the 243.3
            // from the example becomes 150.
            if (width > height * 3.0f / 4.0f)
            {
                width = height * 3.0f / 4.0f;
            }

            for (int index = 0; index < _resolver.Count; index++)
            {
                ResolverItemViewInfo resolverItemViewInfo = new ResolverItemViewInfo();
                resolverItemViewInfo.width = width;
                resolverItemViewInfo.height = height;
                resolverItemViewInfo.resolver = _resolver;
                resolverItemViewInfo.index = index;
                resolverItemViewInfo.onPay = OnPay;

                _resolverViewInfoList.Add(resolverItemViewInfo);
            }

            // Fewer than four items are centred. Continuing the example: (800 - (3 * 150 + 2 *
            // 35)) / 2 = 140.
            if (_resolverViewInfoList.Count < 4)
            {
                _container.X = (_container.OuterBounds.Width - ((numItems * width) + ((numItems - 1) * _itemSpacing))) / 2;
            }
            else
            {
                _container.X = _itemSpacing;
            }

            // Setting ItemCount makes the list request that many rows through OnResolverItemData.
            _container.ItemCount = _resolverViewInfoList.Count;
            _layout.UpdateLayout();
        }

        private void ShowMissingOnly()
        {
            _resolverItemMissingViewInfoList.Clear();

            // NeededCount is 0 when the resolver is not a NormalResolver. Centring below uses
            // the number of rows built instead.
            int amountMissing = _resolver_g?.NeededCount ?? 0;
            // For an 800 by 200 outer area this gives 400 and 132. The cap below lowers 400 to 132
            // * 1.34 = 176.88.
            float height = _scrollingItemMissingList.OuterBounds.Width * 0.5f;
            float width = _scrollingItemMissingList.OuterBounds.Height * 0.66f;

            if(height > width * 1.34f)
            {
                height = width * 1.34f;
            }
            
            for (int index = 0; index < _resolver.Count; index++)
            {
                Token token = _resolver.GetOriginalToken(index, out int amountRequested, out int amountOwned);

                // Only tokens owned in smaller numbers than requested get a row. The amount is the
                // shortfall, so requesting 5 and owning 2 gives 3.
                if (amountOwned < amountRequested)
                {
                    ResolverItemMissingViewInfo resolverItemViewInfo = new ResolverItemMissingViewInfo();
                    // The row's width takes the capped value derived from the outer width, and its
                    // height takes the value derived from the outer height.
                    resolverItemViewInfo.width = height;
                    resolverItemViewInfo.height = width;
                    resolverItemViewInfo.token = token;
                    resolverItemViewInfo.amount = amountRequested - amountOwned;

                    _resolverItemMissingViewInfoList.Add(resolverItemViewInfo);
                }
            }

            if (_resolverItemMissingViewInfoList.Count < 4)
            {
                // Centring counts the rows actually built. Two rows in the example above give X =
                // (800 - (2 * 176.88 + 35)) / 2 ≈ 205.6.
                amountMissing = _resolverItemMissingViewInfoList.Count;
                _scrollingItemMissingList.X = (_scrollingItemMissingList.OuterBounds.Width - ((amountMissing * height) + ((amountMissing - 1) * _itemSpacing))) / 2;
            }
            else
            {
                _scrollingItemMissingList.X = _itemSpacing;
            }

            _scrollingItemMissingList.ItemCount = _resolverItemMissingViewInfoList.Count;
            _layout.UpdateLayout();
        }

        private void ShowRepairCost()
        {
            _resolverItemMissingViewInfoList.Clear();

            // Every resolver index adds a row below, so this count equals the number of rows used
            // for centring.
            int amountMissing = _resolver.Count;
            float height = _scrollingItemMissingList.OuterBounds.Width * 0.5f;
            float width = _scrollingItemMissingList.OuterBounds.Height * 0.66f;

            if(height > width * 1.34f)
            {
                height = width * 1.34f;
            }

            for (int index = 0; index < _resolver.Count; index++)
            {
                Token token = _resolver.GetOriginalToken(index, out int amountRequested, out int amountOwned);

                ResolverItemMissingViewInfo resolverItemViewInfo = new ResolverItemMissingViewInfo();
                resolverItemViewInfo.width = height;
                resolverItemViewInfo.height = width;
                resolverItemViewInfo.token = token;
                resolverItemViewInfo.amount = amountRequested;

                _resolverItemMissingViewInfoList.Add(resolverItemViewInfo);
            }

            if (_resolverItemMissingViewInfoList.Count < 4)
            {
                _scrollingItemMissingList.X = (_scrollingItemMissingList.OuterBounds.Width - ((amountMissing * height) + ((amountMissing - 1) * _itemSpacing))) / 2;
            }
            else
            {
                // With four or more rows this list starts at a fixed offset of 105, not at the 35
                // spacing the other two views use.
                _scrollingItemMissingList.X = 105;
            }

            _scrollingItemMissingList.ItemCount = _resolverItemMissingViewInfoList.Count;
            _layout.UpdateLayout();
        }

        /// <summary>
        /// Handles a pay request from a full-view item. It records agreement for that index,
        /// redraws the item from the resolver's new state with the same handler, and then notifies
        /// listeners with the resolver.
        /// </summary>
        private void OnPay(ResolverItemView item)
        {
            _resolver.AgreeOn(item.index);

            item.SetContent(_resolver, item.index, OnPay);
            onResolverChanged?.Invoke(_resolver);
        }
    }
}
