/*
 * Shows one newspaper page, which can display an ad grid, a front cover or a back cover. The
 * constructor builds the ad layer with its background, a grid container inset by fixed margins and
 * a page-number label. The cover and back layers are built lazily the first time ShowCover or
 * ShowBack runs. RefreshContent, ShowCover and ShowBack each make their own layer visible and hide
 * the others, so whichever was called last decides what the page shows. The selection events of
 * every ad view go through OnAdSelected to the one selectAd delegate, and the IFastAccess members
 * read and write the page's fields by integer token.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Data;
using Game.Utils;
using System.Collections.Generic;
using UserInterface.Controls;
using Ixtarex.Aspects;
using Game.Data.Extensions;

namespace UserInterface.Menus.Newspaper
{
    /// <summary>
    /// Input for one ad slot: isLarge makes the ad span both columns and be drawn with
    /// NewspaperAdBigView instead of NewspaperAdView.
    /// </summary>
    public class AdData
	{
        public UserInterface.Bridges.Market.AdVO data;
        public bool isLarge;
    }

    internal class NewspaperPageView : Control, IFastAccess
    {
        public delegate void SelectAd(Control ad);
        /// <summary>
        /// Receives the ad view that raised its onSelected event; while it is null, selections are
        /// dropped by OnAdSelected.
        /// </summary>
        public SelectAd selectAd;

        private ContainerControl _adsView;

        private ContainerControl _coverView;
        
        private ContainerControl _backView;

        private ContainerControl _adsContainer;

        private Textfield _page;

        /// <summary>
        /// Capacity counted in single slots, 2 × 2 = 4; in RefreshContent a large or ScratchDaily
        /// ad fills two of them.
        /// </summary>
        public static int maxAds { get { return _columns * _rows; } }
        private const int _columns = 2;
        private const int _rows = 2;

        /// <summary>
        /// Ads area inset: 114 on one side and 80 on the other, with even pages putting the 80
        /// margin on the left and odd pages putting it on the right.
        /// </summary>
        private const float _hMargins = 114f;
        private const float _hMarginSmall = 80f;
        /// <summary>
        /// Applied to both top and bottom, so the ads area loses 228 in height; it is also the
        /// height of the page-number label.
        /// </summary>
        private const float _vMargins = 114f;

        private const float _adsSpacing = 5f;


        /// <summary>
        /// Read only in the constructor, where it is still 0, so the ads area starts 114 from the
        /// top.
        /// </summary>
        private float _topMargin = 0;
        public static int rows { get { return _rows; } }
        public static int columns { get { return _columns; }}

        /// <summary>
        /// Example: an 800 × 1000 page gives a 606 × 772 ads container at Y 114, with X 80 on even
        /// pages or 114 on odd pages, and a 720-wide page label at X 40, Y 886.
        /// </summary>
        public NewspaperPageView(float width, float height, bool isEvenPage)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            _adsView = new ContainerControl();
            _adsView.AnchorBounds = AnchorBounds;
            AddChild(_adsView);

            // Even pages use the right-hand page background and odd pages the left-hand one,
            // stretched as a nine-slice with 10 on each edge.
            string  spritePath = isEvenPage ? Assets.magazine.bg_page_magazine_right : Assets.magazine.bg_page_magazine_left;
            var bg = new NineSliceSprite("Menus/assets/png/" + spritePath, width, height, 10, 10, 10, 10);
            _adsView.AddChild(bg);

            var rectGreen = new BitmapBase();
            rectGreen.Graphics.BeginFill(Ixtarex.Engine.Color32.ParseHex("#6e1212"));
            rectGreen.Graphics.DrawRect(new Rectangle(0, 0, width - _hMargins - _hMarginSmall, height - _vMargins * 2 - _topMargin));
            rectGreen.Graphics.EndFill();
            rectGreen.Alpha = 0.2f;
            rectGreen.X = _hMargins;
            rectGreen.Y = _vMargins + _topMargin;

            _adsContainer = new ContainerControl();
            _adsContainer.AnchorBounds = new Rectangle(0, 0, width - _hMargins - _hMarginSmall, height - _vMargins * 2 - _topMargin);
            _adsContainer.X = isEvenPage ? _hMarginSmall : _hMargins;
            _adsContainer.Y = _vMargins + _topMargin;
            _adsView.AddChild(_adsContainer);

            _page = new Textfield();
            _page.Width = width * 0.9f;
            _page.Height = _vMargins;
            _page.X = (width - _page.Width) / 2f;
            _page.Y = height - _page.Height;
            _page.FontSize = 40;
            _page.FontName = "rajdhani_semibold";
            _page.TextColor = 0x34424e;
            _page.AntiSpillType = AntiSpillType.None;
            _page.VAlign = TextFormatVAlign.Bottom;
            
            _adsView.AddChild(_page);
            _page.Align = isEvenPage ? TextFormatAlign.Right : TextFormatAlign.Left;
            
            // The pivot is the left edge at mid-height on even pages and the top-right corner on
            // odd pages.
            Pivot = isEvenPage ? new Vector2(0, height / 2f) : new Vector2(width, 0);
        }
        
        /// <summary>
        /// Switches to the ad layer, writes "pageNumber/totalPage" into the label and rebuilds the
        /// grid; a null list leaves an empty grid with the number still shown. The caller's list is
        /// reordered in place.
        /// </summary>
        public void RefreshContent(List<AdData> ads, int pageNumber, int totalPage)
        {
            if(_backView != null)
                _backView.Visible = false;
            
            if(_coverView != null)
                _coverView.Visible = false;

            if(_page != null)
                _page.Text = pageNumber.ToString() + "/" + totalPage.ToString();

            _adsView.Visible = true;

            _adsContainer.RemoveAllChildren();

            if(ads == null)
                return;
            
            // With a 606 × 772 container, a slot is 300.5 × 383.5, and a wide ad is 2 × 300.5 + 5
            // = 606, exactly the container width.
            var adFullWidth = (_adsContainer.AnchorBounds.Width - _adsSpacing) / _columns;
            var adFullHeight = (_adsContainer.AnchorBounds.Height - _adsSpacing) / _rows;

            int currentRowIndex = 0;
            int currentColumnIndex = 0;

            // sort ads to display Large Ads first
            var first = ads.FindIndex((AdData a) => a.isLarge);
            // Only the first large ad is examined, and it moves to the front only when its index
            // is odd: [small, large, small] becomes [large, small, small], while a large ad at
            // index 2 stays where it is.
            if(first != -1)
            {
                if(first % 2 == 1)
                {
                    var temp = ads[first];
                    ads.RemoveAt(first);
                    ads.Insert(0, temp);
                }
            }

            for(int i = 0; i < ads.Count; i++)
            {
                Control ad;
                
                // Because of short-circuiting, large ads never read data.TokenId in this loop, but
                // every other ad needs non-null data for the ScratchDaily test.
                if(ads[i].isLarge)
                {
                    // isLarge is always true on this branch, so the big view always gets the
                    // double width.
                    ad = new NewspaperAdBigView(ads[i].isLarge ? adFullWidth * 2 + _adsSpacing : adFullWidth, adFullHeight, ads[i]);
                    (ad as NewspaperAdBigView).onSelected += OnAdSelected;
                }
                else
                {
                    // A ScratchDaily ad uses the ordinary view at double width, and the placement
                    // steps below treat it like a large ad.
                    if(ads[i].data.TokenId.ToToken().Type == Token.EType.ScratchDaily)
                    {
                        ad = new NewspaperAdView(adFullWidth * 2 + _adsSpacing, adFullHeight, ads[i]);
                    }
                    else
                    {
                        // isLarge is false on this branch, so this view always gets a single slot.
                        ad = new NewspaperAdView(ads[i].isLarge ? adFullWidth * 2 + _adsSpacing : adFullWidth, adFullHeight, ads[i]);
                    }
                    (ad as NewspaperAdView).onSelected += OnAdSelected;
                }

                // A wide ad cannot start in column 1, so it wraps to column 0 of the next row and
                // leaves the right slot of the current row empty.
                if(currentColumnIndex != 0 && (ads[i].isLarge || ads[i].data.TokenId.ToToken().Type == Token.EType.ScratchDaily))
                {
                    currentColumnIndex = 0;
                    currentRowIndex++;
                }

                // Example: column 1 starts at X 305.5 and row 1 at Y 388.5 with the 300.5 × 383.5
                // slots above.
                ad.X = currentColumnIndex * (adFullWidth + _adsSpacing);
                ad.Y = currentRowIndex * (adFullHeight + _adsSpacing);
                _adsContainer.AddChild(ad);

                // Trace for [large, small, small]: the large ad sits at row 0 and moves the column
                // to 2, which wraps to the next row; the two small ads then take row 1, columns 0
                // and 1.
                currentColumnIndex++;
                if(ads[i].isLarge || ads[i].data.TokenId.ToToken().Type == Token.EType.ScratchDaily)
                {
                    currentColumnIndex++;
                }
                // Moving to the next row happens after a row is full. A wide ad that would start
                // in the second column is moved to the next row before it is placed.
                if(currentColumnIndex >= _columns)
                {
                    currentColumnIndex = 0;
                    currentRowIndex++;
                }
            }
        }

        /// <summary>
        /// Hides the ad and back layers and shows the cover, building it on first use; BuildCover
        /// must assign _coverView before it is made visible here.
        /// </summary>
        public void ShowCover()
        {
            if(_adsView != null)
                _adsView.Visible = false;

            if(_backView != null)
                _backView.Visible = false;

            if(_coverView != null)
            {
                _coverView.Visible = true;
            }
            else
            {
                BuildCover();
                _coverView.Visible = true;
            }
        }

        /// <summary>
        /// Same pattern as ShowCover, for the back layer.
        /// </summary>
        public void ShowBack()
        {
            if(_adsView != null)
                _adsView.Visible = false;

            if(_coverView != null)
                _coverView.Visible = false;

            if(_backView != null)
            {
                _backView.Visible = true;
            }
            else
            {
                BuildBack();
                _backView.Visible = true;
            }
        }

        private void OnAdSelected(Control ad)
        {
            selectAd?.Invoke(ad);
        }

        /// <summary>
        /// The cover layer takes the page's full bounds and is a child of the page itself, not of
        /// _adsView. Example on an 800 × 1000 page: the subtitle is 504 wide at (11.2, 180), and
        /// the base line is 604.8 × 60 resting on the bottom edge at X 8.
        /// </summary>
        private void BuildCover()
        {
            _coverView = new ContainerControl();
            _coverView.AnchorBounds = AnchorBounds;
            AddChild(_coverView);

            var cover = new NineSliceSprite("Menus/assets/png/" + Assets.magazine.bg_cover_magazine, _coverView.AnchorBounds.Width, _coverView.AnchorBounds.Height, 10, 10, 10, 10);
            _coverView.AddChild(cover);

            var date = new Textfield();
            date.X = _coverView.AnchorBounds.Width * 0.014f;
            date.Y = _coverView.AnchorBounds.Height * 0.18f;
            date.Width = _coverView.AnchorBounds.Width * 0.63f;
            date.Height = _coverView.AnchorBounds.Height * 0.02f;
            date.FontSize = 30;
            date.FontName = "rajdhani_semibold";
            date.TextColor = 0xeaecf6;
            date.AntiSpillType = AntiSpillType.None;
            date.Align = TextFormatAlign.Left;
            date.VAlign = TextFormatVAlign.Bottom;
            date.Text = "menu.NEWSPAPER_SUBTITLE".LocString(false);
            _coverView.AddChild(date);

            var baseline = new Textfield();
            baseline.Width = date.Width * 1.2f;
            baseline.Height = _coverView.AnchorBounds.Height * 0.06f;
            baseline.X = _coverView.AnchorBounds.Width * 0.01f;
            baseline.Y = _coverView.AnchorBounds.Height - baseline.Height;
            baseline.FontSize = 40;
            baseline.FontName = "rajdhani_semibold";
            baseline.TextColor = 0xeaecf6;
            baseline.AntiSpillType = AntiSpillType.None;
            baseline.Align = TextFormatAlign.Left;
            baseline.VAlign = TextFormatVAlign.Bottom;
            baseline.Text = "menu.NEWSPAPER_BASE_LINE".LocString(false).ToLocalUpper();
            _coverView.AddChild(baseline);
        }

        /// <summary>
        /// A full-page layer with its own background and one centered label that fills the bottom
        /// fifth of the page.
        /// </summary>
        private void BuildBack()
        {
            _backView = new ContainerControl();
            _backView.AnchorBounds = AnchorBounds;
            AddChild(_backView);

            var back = new NineSliceSprite("Menus/assets/png/" + Assets.magazine.bg_cover_back_magazine, _backView.AnchorBounds.Width, _backView.AnchorBounds.Height, 10, 10, 10, 10);
            _backView.AddChild(back);

            var text = new Textfield();
            text.Width = _backView.AnchorBounds.Width;
            text.Height = _backView.AnchorBounds.Height * 0.2f;
            text.Y = _backView.AnchorBounds.Height - text.Height;
            text.FontSize = 45;
            text.FontName = "rajdhani_semibold";
            text.TextColor = 0xeaecf6;
            text.AntiSpillType = AntiSpillType.None;
            text.Align = TextFormatAlign.Center;
            text.VAlign = TextFormatVAlign.Bottom;
            text.Text = "menu.NEWSPAPER_NEW_SALES".LocString(false).ToLocalUpper();
            _backView.AddChild(text);
        }

		#region Autogenerated

		/// <summary>
		/// Level 0 addresses this class's own fields, and any higher level is passed one level
		/// lower to SetFastValueAtLevel. Tokens 1 to 7 are the numbers aqd registers for each
		/// field, and an unknown token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
				SetFastValueAtLevel(token, level - 1, value);
			else
			switch (token)
			{
				case 1:
					selectAd = (SelectAd)value;
					break;
				case 2:
					_adsView = (ContainerControl)value;
					break;
				case 3:
					_coverView = (ContainerControl)value;
					break;
				case 4:
					_backView = (ContainerControl)value;
					break;
				case 5:
					_adsContainer = (ContainerControl)value;
					break;
				case 6:
					_page = (Textfield)value;
					break;
				case 7:
					// Unboxing requires a boxed float here; a boxed int or double throws
					// InvalidCastException.
					_topMargin = (float)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Mirrors SetFastValue with the same tokens and the same level handling.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			object value;

			if (level != 0)
				value = GetFastValueAtLevel(token, level - 1);
			else
			switch (token)
			{
				case 1:
					value = selectAd;
					break;
				case 2:
					value = _adsView;
					break;
				case 3:
					value = _coverView;
					break;
				case 4:
					value = _backView;
					break;
				case 5:
					value = _adsContainer;
					break;
				case 6:
					value = _page;
					break;
				case 7:
					value = _topMargin;
					break;
				default:
					throw new FastAccessException(token);
			}

			return value;
		}

		/// <summary>
		/// Filled once, on the first call to aqd; it maps each field of this class to its token.
		/// </summary>
		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized locks on the type for static methods, so concurrent first calls cannot both
		/// build the map.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static new int aqd(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(7)
				{
					{  new FastTokenKey(@"[UserInterface.dll]UserInterface.Menus.Newspaper.NewspaperPageView", @"selectAd"), 1 },
					{  new FastTokenKey(@"[UserInterface.dll]UserInterface.Menus.Newspaper.NewspaperPageView", @"_adsView"), 2 },
					{  new FastTokenKey(@"[UserInterface.dll]UserInterface.Menus.Newspaper.NewspaperPageView", @"_coverView"), 3 },
					{  new FastTokenKey(@"[UserInterface.dll]UserInterface.Menus.Newspaper.NewspaperPageView", @"_backView"), 4 },
					{  new FastTokenKey(@"[UserInterface.dll]UserInterface.Menus.Newspaper.NewspaperPageView", @"_adsContainer"), 5 },
					{  new FastTokenKey(@"[UserInterface.dll]UserInterface.Menus.Newspaper.NewspaperPageView", @"_page"), 6 },
					{  new FastTokenKey(@"[UserInterface.dll]UserInterface.Menus.Newspaper.NewspaperPageView", @"_topMargin"), 7 },
				};

			int value;
			// A name not declared here is looked up in Control with level + 1. A match here gets
			// the level packed into the top bits: _page at level 2 gives 6 | (2 << 24) = 33554438.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
				value = Ixtarex.Engine.UI.Controls.Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				value |= level << 24;

			return value;
		}

		#endregion Autogenerated
    }
}
