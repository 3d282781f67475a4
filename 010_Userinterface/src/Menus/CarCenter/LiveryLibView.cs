/*
 * Builds a scrollable vertical panel of livery sets over a nine-slice background. The constructor
 * draws the background and builds a masked scroll pane that holds a content container.
 * SetContent(List<LiverySet>) fills that container with one pack view per set, stacked top to
 * bottom, with only the first one open. Tapping a pack toggles it open or closed, then resizes the
 * content, updates the layout and decides whether vertical scrolling is needed. Livery taps inside
 * a pack are passed on through onLiverySelected.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Game.Data.Cars;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Menus.CarCenter.Customization.SubViews.Liveries;

namespace UserInterface.Menus.CarCenter
{
    public class LiveryLibView : Control
    {
        public delegate void OnLiverySelected(LiveryView livery);
        /// <summary>
        /// Raised by OnLiveryTapped with the tapped livery view. It is invoked with ?. so having no
        /// subscribers is allowed.
        /// </summary>
        public event OnLiverySelected onLiverySelected;
        private int _selectedLibLivery = -1;

        private List<LiverySet> _liveriesSets;
        private List<LiveryPackView> _liveriesSetsView;
        private List<LiveryData> _liveriesInLib;

        private ScrollingList _liveryLib;
        private ScrollPane _scrollPane;
        private ContainerControl _scrollPaneContent;
        private Sprite _scrollPaneBounds;
        private VerticalLayout _layout;

        private const float _liverySpacing = 5;
        private const float CONTENT_PADDING_BOTTOM = 100;

        public LiveryLibView(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            Ixtarex.Engine.PlatformInfo.SafeAreaInsets safeAreaInset = Ixtarex.Engine.PlatformInfo.GetSafeAreaInsets();

            // -- Adding background
            const float cornersXY = 0;
            // The width adds 2 plus the right safe-area inset, and X is -2, so the sprite covers 2
            // pixels past the left edge and reaches into the right inset. For example, width 500
            // and inset 40 give 542, spanning -2 to 540.
            var bg = new NineSliceSprite("Menus/assets/png/" + Assets.car_customization.bg_vinyl, width + 2 + safeAreaInset.Right, height, cornersXY, cornersXY, cornersXY, cornersXY);
            bg.X = -2;
            bg.Name = "liveryLibBg";
            AddChild(bg);

            CreateScrollPane();
        }

        public void Resize(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            // Redraws the same shapes CreateScrollPane drew, at the new size. The bounds stay
            // CONTENT_PADDING_BOTTOM shorter than the view, so a height of 800 gives bounds 700
            // high.
            if (null != _scrollPaneBounds)
            {
                _scrollPaneBounds.Graphics.Clear();
                _scrollPaneBounds.Graphics.BeginFill(0x0);
                _scrollPaneBounds.Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height - CONTENT_PADDING_BOTTOM);
                _scrollPaneBounds.Graphics.EndFill();
            }

            // Resets the content to a fixed height of 1080 until the next SetContent or tap
            // computes the real height.
            _scrollPaneContent.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 1080);

            // Finds the mask by the name given in CreateScrollPane. If either name changes, the
            // lookup returns null and the mask keeps its old size.
            Sprite mask = _scrollPane.GetChildByName("scrollPaneMask") as Sprite;
            if (null != mask)
            {
                mask.Graphics.Clear();
                mask.Graphics.BeginFill(0x0);
                mask.Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height); 
                mask.Graphics.EndFill();
            }

            // Finds the background by the name set in the constructor and resizes it with the same
            // width rule.
            NineSliceSprite bg = GetChildByName("liveryLibBg") as NineSliceSprite;
            bg?.Resize(width + 2 + Ixtarex.Engine.PlatformInfo.GetSafeAreaInsets().Right, height);
            
        }

        /// <summary>
        /// Runs after the constructor sets AnchorBounds, so the bounds and mask are drawn at the
        /// view's size.
        /// </summary>
        private void CreateScrollPane()
        {
            // -- Creating the scroll
            _scrollPane = new ScrollPane();
            AddChild(_scrollPane);

            // -- Creating the bounds
            _scrollPaneBounds = new Sprite();
            _scrollPaneBounds.Graphics.BeginFill(0x0);
            _scrollPaneBounds.Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height - CONTENT_PADDING_BOTTOM);
            _scrollPaneBounds.Graphics.EndFill();
            // Alpha 0 keeps this sprite invisible. It only marks the area the scroll pane treats
            // as its bounds.
            _scrollPaneBounds.Alpha = 0.0f;
            _scrollPaneBounds.Name = "bounds";
            _scrollPane.AddChild(_scrollPaneBounds);
            _scrollPane.Bounds = _scrollPaneBounds;

            //-- Creating the container for the content
            _scrollPaneContent = new ContainerControl();
            _scrollPaneContent.Name = "content";
            _scrollPaneContent.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 1080);
            _scrollPane.AddChild(_scrollPaneContent);
            _scrollPane.Content = _scrollPaneContent;
            _scrollPane.ScrollHorizontally = false;        // Disable horizontal scroll

            //-- Creating a mask to the scroll pane bounds
            Sprite mask = new Sprite();
            mask.Graphics.BeginFill(0x0);
            // The mask uses the full view height, while the bounds are CONTENT_PADDING_BOTTOM
            // shorter.
            mask.Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height);
            mask.Graphics.EndFill();
            mask.Name = "scrollPaneMask";
            _scrollPane.AddChild(mask);

            //-- Creating the layout of the list to put it inside the content container
            _layout = new VerticalLayout();
            _layout.HAnchor = HorizontalAnchor.Center;
            _layout.VAnchor = VerticalAnchor.Top;

            // Assigning the mask to the scrollpane
            _scrollPane.Mask = mask;
        }

        public void SetContent(List<LiverySet> liveries)
        {
            _liveriesSets = liveries;

            _scrollPaneContent.RemoveAllChildren();

            _liveriesSetsView = new List<LiveryPackView>();

            // Item sizes are set on the LiveryPackView type before any pack view is created.
            LiveryPackView.ItemWidth = 450;
            LiveryPackView.ItemHeight = 85;
            float Height = 0;
            for (int i = 0; i < _liveriesSets.Count; ++i)
            {
                LiverySet set = _liveriesSets[i];
                LiveryPackView liveryPackView = new LiveryPackView();
                liveryPackView.TouchTap += OnTapItem;
                _scrollPaneContent.AddChild(liveryPackView);
                liveryPackView.SetContent(set, OnLiveryTapped, i == _liveriesSets.Count - 1);
                _liveriesSetsView.Add(liveryPackView);
                // Each pack is placed at the running total of the heights before it. Open or Close
                // runs before its own height is added, so later packs sit below its final size.
                // For example, a first pack of 300 followed by closed packs of 85 gives Y values
                // 0, 300 and 385.
                liveryPackView.Y = Height;

                if (i == 0)
                {
                    liveryPackView.Open();
                }
                else
                { 
                    liveryPackView.Close();
                }
                
                Height = Height + liveryPackView.AnchorBounds.Height;
            }

            _scrollPaneContent.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, _scrollPaneContent.Height);

            _layout.Container = _scrollPaneContent;

            _scrollPane.ScrollHorizontally = false;
            // Vertical scrolling is enabled only when the content, measured in the scroll pane's
            // space, is taller than the bounds.
            _scrollPane.ScrollVertically = _scrollPaneContent.GetBounds(_scrollPane).Height > _scrollPaneBounds.GetBounds(_scrollPane).Height;
        }

        public void SetContent(List<LiveryData> liveries)
        {
            _liveriesInLib = liveries;
            _liveryLib.ItemCount = _liveriesInLib.Count;
        }


        public void DeselectAll()
        {
        }

        private void OnTapItem(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // Returns at once when the sender is a LiveryView, so the tap leaves every pack's open
            // state unchanged.
            if (sender is LiveryView) return;

            // Open/close the view and reposition all views.
            LiveryPackView liveryPackView = touchEvent.CurrentTarget as LiveryPackView;
            // A locked pack is not toggled, but the resize and layout steps below still run.
            if (null != liveryPackView && liveryPackView.IsLocked == false)
            {
                if (liveryPackView.IsOpen)
                {
                    liveryPackView.Close();
                }
                else
                {
                    liveryPackView.Open();
                }
            } 
            _scrollPaneContent.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, GetHeightOfItems());
            _layout.UpdateLayout();

            // Snaps the scroll back inside its bounds after the content height changes. If
            // scrolling is then off, the position is reset to the top.
            _scrollPane.SnapIfOuttaBounds();
            _scrollPane.ScrollVertically = _scrollPaneContent.GetBounds(_scrollPane).Height > _scrollPaneBounds.GetBounds(_scrollPane).Height;

            if (!_scrollPane.ScrollVertically)
            {
                _scrollPane.PositionRatioY = 0;
            }
        }

        private float GetHeightOfItems()
        {
            float Height = 0;
            for (int i = 0; i < _liveriesSetsView.Count; ++i)
            {
                LiveryPackView liveryPackView = _liveriesSetsView[i];

                Height = Height + liveryPackView.AnchorBounds.Height; 
            }
            // Returns the sum of the pack heights plus 80. For example, 300, 85 and 85 give 550.
            return Height + 80;

        }

        /// <summary>
        /// Passed to each pack view in SetContent as its livery-tap callback.
        /// </summary>
        private void OnLiveryTapped(LiveryView livery)
        {
            onLiverySelected?.Invoke(livery);
        }

    }
}
