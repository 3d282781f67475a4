/*
 * Shows tokens as a vertically scrolling grid of TokenThumbnail items built on a ScrollingList.
 * SetContent stores the token list and sets the item count. The list then raises ItemData for each
 * index it needs, and OnTokenData creates or refills the thumbnail for that index. Taps on a
 * thumbnail are passed to the onTokenTap callback with that thumbnail's token. The constructor
 * also sets the static thumbnail size on TokenThumbnail, which every thumbnail shares.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

using Ixtarex.Engine;

using UserInterface.Controls;

namespace UserInterface.Menus.Inventory
{
    /// <summary>
    /// Pairs a game token with an integer index, with no behavior of its own.
    /// </summary>
    public class TokenItemMissingInfo
    {
        public Game.Data.Token    token  = null;
        public int                index  = 0;
    }
    
    internal class TokenList : Control
    {

        public delegate void OnTokenTap(TokenAmount token);
        /// <summary>
        /// Optional callback. When it is unset, taps are ignored.
        /// </summary>
        public OnTokenTap onTokenTap;

        const int                   _columns = 4;
        const float                 _itemsHSpacing = 25;
        const float                 _itemsVSpacing = 15;
        const float                 _hMargins = 25;
        const float                 _vOffset = 20;

        const float                 _spaceBarWidth = 100;

        private ScrollingList       _listView;

        private List<TokenAmount>   _tokens = new List<TokenAmount>();

        public TokenList(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            // These sizes are static, so creating any TokenList changes them for all thumbnails.
            // For a width of 800 this gives sizeW 168.75 and sizeH about 102.9.
            TokenThumbnail.sizeW = ( width - 50 - 75 ) / 4; //0.61 height for 4 width
            TokenThumbnail.sizeH = TokenThumbnail.sizeW * 0.61f;

            GridLayout layout = new GridLayout();
            layout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            layout.CellWidth = 0.25f;
            layout.CellHeight = 0.25f;
            layout.VSpacing = _itemsVSpacing;
            layout.HSpacing = _itemsHSpacing;
            layout.HAnchor = HorizontalAnchor.Left;
            layout.VAnchor = VerticalAnchor.Top;

            Rectangle innerBounds = new Rectangle(0, 0, width - 50 - _spaceBarWidth, height - 160);
            // Starts one thumbnail width above the list and is two thumbnail heights taller than
            // the control, so it reaches past the visible area at both ends.
            Rectangle outerBounds = new Rectangle(0, -TokenThumbnail.sizeW, width, height + TokenThumbnail.sizeH* 2);

            Rectangle maskSize = new Rectangle(0, 0, width, height - 2 );
            RectangleSprite mask = new RectangleSprite( maskSize, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black );
            
            RectangleSprite transparentBackground = new RectangleSprite( maskSize, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black );
            // Alpha is nearly zero but not zero. The rectangle is inserted at index 0 so it sits
            // behind the items.
            transparentBackground.Alpha = 0.00001f;

            // Mouse input is turned off so the mask does not take taps meant for the thumbnails.
            mask.MouseEnabled = mask.MouseChildren = false;

            _listView = new ScrollingList(typeof(TokenThumbnail));
            _listView.Layout = layout;
            _listView.InnerBounds = innerBounds;
            _listView.OuterBounds = outerBounds;
            _listView.Mask = mask;
            _listView.X = 25 ;
            _listView.Y = _vOffset;

            _listView.AddChild(mask); 
            _listView.AddChildAt(transparentBackground, 0);

            _listView.ItemData += OnTokenData;
            _listView.ItemTap += OnTokenTapped;

            AddChild(_listView);

            // Sits over the bottom _spaceBarWidth pixels of the control with mouse input off, so
            // taps pass through to the list.
            BitmapBase   bottomGradient  = new BitmapBase( Assets.common.bottom_gradient );
            bottomGradient.Width = width;
			bottomGradient.Height = _spaceBarWidth;
			bottomGradient.X = 0;
			bottomGradient.Y = height - _spaceBarWidth;
			bottomGradient.MouseEnabled = false;
            Utilities.Colorize.Tint( bottomGradient, 206923, 100 );
            AddChild( bottomGradient );

            BitmapBase   topGradient  = new BitmapBase( Assets.common.top_gradient );
			topGradient.Width = width;
			topGradient.Height = _spaceBarWidth;
			topGradient.X = 0;
			topGradient.Y = -65;
			topGradient.MouseEnabled = false;
			Utilities.Colorize.Tint( topGradient, 206923, 100 );
		}
        
        /// <summary>
        /// Keeps the caller's list itself, not a copy. OnTokenData reads later edits to it, but
        /// ItemCount only changes when SetContent is called again.
        /// </summary>
        public void SetContent( List<TokenAmount> tokens )
        {
            _tokens = tokens;
            _listView.ItemCount = _tokens.Count;
        }

        private void OnTokenTapped(object sender, ListViewItemEventArgs e)
        {
            TokenThumbnail tt = e.DisplayItem as TokenThumbnail;
            // The cast uses as, and data is read from the result. The item is expected to be a
            // TokenThumbnail because the list was built with that item type.
            onTokenTap?.Invoke( tt.data );
        }

        private void OnTokenData(object sender, ListViewItemEventArgs e)
        {
            // ItemIndex must be below the count given in SetContent. The list is indexed directly,
            // with no bounds check.
            TokenAmount tt = _tokens[e.ItemIndex];

            if(e.DisplayItem == null)
            {
                // A null DisplayItem means the list has no item to reuse, so a new thumbnail is
                // created. Otherwise the existing one is refilled with the token for this index.
                e.DisplayItem = new TokenThumbnail( tt );
            }
            else
            {
                TokenThumbnail thumbnail = e.DisplayItem as TokenThumbnail;
                thumbnail?.SetContent(tt);
            }
        }


    }
}
