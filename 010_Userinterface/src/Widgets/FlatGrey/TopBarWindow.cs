/*
 * Builds a fixed-layout window control: a nine-slice background, a content container under an
 * 80-unit top bar holding the title and buttons, and a footer container at the bottom with a
 * nested bottom bar. Each constructor, for any of the four styles, and SetSizeStyle call
 * CreateWindow, which stores the size and shadow fields and then creates and adds every child in a
 * fixed draw order. Resize later only resizes and repositions those same children, so CreateWindow
 * must have run first. The path and back-button setters rebuild just their own piece, while
 * SizeStyle tears everything down and rebuilds it. The IFastAccess members and the static token
 * map read and write fields and properties by numeric token, with a level packed into the high
 * bits to route requests to the base class.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using Game.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Sprite = Ixtarex.Engine.UI.Flash.Display.Sprite;
using UserInterface.Controls;
using UserInterface.Utilities;
using System.Runtime.CompilerServices;
namespace UserInterface.Widgets.FlatGrey
{
    public class TopBarWindow : Control, IFastAccess
	{
		/// <summary>
		/// Selects one of four preset sizes and background images; only Footer turns on the footer
		/// stripe, and Popup is the only preset built without a top-bar image.
		/// </summary>
		public enum Style
		{
			LargeMenu,
			MediumMenu,
			Popup,
			Footer
		}

		/// <summary>
		/// Fraction of LocalViewport applied by the WindowWidthRatio setter; zero until that setter
		/// runs, and CreateWindow never reads it.
		/// </summary>
		private float _windowWidthRatio = 0f;
		private float _windowHeightRatio = 0f;
		/// <summary>
		/// Default image paths read only by the Refresh methods; CreateWindow takes its images from
		/// its own arguments and does not update these fields.
		/// </summary>
		private string _topBarBgPath = "Menus/assets/png/" + UserInterface.Assets.common.img_title_band;
		private string _buttonClosePath = "Menus/assets/png/" + UserInterface.Assets.common.btn_close;
		/// <summary>
		/// CreateWindow ORs its argument into this flag, so once true it stays true across rebuilds
		/// unless HasBackButton or a fast-access write clears it.
		/// </summary>
		private bool _hasBackButton = false;

		/// <summary>
		/// Null when the window was built without a top-bar image, as the Popup preset is; Resize
		/// and RefreshTopBarImage both check for that.
		/// </summary>
		private NineSliceSprite _topBarBg;

		private TextBase _title;

		private DisplayObject _bg;

		/// <summary>
		/// Height of the top bar, the Y offset of the content, and the height the close and info
		/// images are scaled to; the back button uses 90 instead.
		/// </summary>
		private const float _topBarHeight = 80f;

		/// <summary>
		/// Size used by the MediumMenu preset and by the parameterless constructor.
		/// </summary>
		private const float _defaultWidth = 1282f;

		private const float _defaultHeight = 769f;

		private float _width;

		private float _height;

		/// <summary>
		/// Extra margin the background sprite extends past the window on each side: vShadow above
		/// and below, hShadow left and right.
		/// </summary>
		private float _vShadow;

		private float _hShadow;

		/// <summary>
		/// Public field; writing it directly changes the stored style without any rebuild, unlike
		/// the SizeStyle setter.
		/// </summary>
		public TopBarWindow.Style _sizeStyle;

		/// <summary>
		/// Name-to-token table shared by all instances, built once on first use by
		/// GetTopBarWindowFastToken.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public float WindowWidth
		{
			get
			{
				return this._width;
			}
			set
			{
				// The width and height setters store the value and relayout through Resize, which
				// needs the children CreateWindow made.
				this._width = value;
				this.Resize(this._width, this._height);
			}
		}

		public float WindowHeight
		{
			get
			{
				return this._height;
			}
			set
			{
				this._height = value;
				this.Resize(this._width, this._height);
			}
		}

		public float WindowWidthRatio
		{
			get
			{
				return this._windowWidthRatio;
			}
			set
			{
				this._windowWidthRatio = value;
				// The ratio is applied once, at set time: a 1920-wide viewport with a ratio of 0.5
				// gives a width of 960. Nothing in this class recomputes it when the viewport
				// changes.
				Rectangle anchorBounds = base.LocalViewport;
				this._width = anchorBounds.Width * this._windowWidthRatio;
				this.Resize(this._width, this._height);
			}
		}

		public float WindowHeightRatio
		{
			get
			{
				return this._windowHeightRatio;
			}
			set
			{
				this._windowHeightRatio = value;
				Rectangle anchorBounds = base.LocalViewport;
				this._height = anchorBounds.Height * this._windowHeightRatio;
				this.Resize(this._width, this._height);
			}
		}

		[Category("Properties"), FileName("TopBarBgPath", "*.png;*.tga")]
		public string TopBarBgPath
		{
			get
			{
				return this._topBarBgPath;
			}
			set
			{
				// Setting a path replaces the top-bar image at once through RefreshTopBarImage,
				// even if the window was built without one.
				this._topBarBgPath = value;
				this.RefreshTopBarImage();
			}
		}

		[Category("Properties"), FileName("ButtonBg", "*.png;*.tga")]
		public string ButtonClosePath
		{
			get
			{
				return this._buttonClosePath;
			}
			set
			{
				// The close button is rebuilt from the new path, with its click handler carried
				// over.
				this._buttonClosePath = value;
				this.RefreshButtonClose();
			}
		}

		[Category("Properties")]
		public bool HasBackButton
		{
			get
			{
				return this._hasBackButton;
			}
			set
			{
				// Toggling only shows or hides the back button and shifts the title; the button is
				// created on first need and kept afterwards.
				this._hasBackButton = value;
				this.RefreshBackButton();
			}
		}

		public FancyButton closeButton
		{
			get;
			private set;
		}

		public FancyButton backButton
		{
			get;
			private set;
		}

		/// <summary>
		/// Container for caller content, placed under the top bar and sized to leave room for the
		/// top bar and the footer.
		/// </summary>
		public ContainerControl content
		{
			get;
			private set;
		}

		/// <summary>
		/// Added after content so it is drawn above it; holds the bar image, title, and close, back
		/// and info buttons.
		/// </summary>
		public ContainerControl topBar
		{
			get;
			private set;
		}

		/// <summary>
		/// Bottom-anchored container as wide as the window and footerHeight tall; its height is
		/// zero when no footer was requested.
		/// </summary>
		public ContainerControl footer
		{
			get;
			private set;
		}

		/// <summary>
		/// Created only for footer windows; stays null otherwise.
		/// </summary>
		public Sprite stripe
		{
			get;
			private set;
		}

		/// <summary>
		/// Nested inside footer with the same bounds; Resize subtracts its height from the content
		/// height.
		/// </summary>
		public ContainerControl bottomBar
		{
			get;
			private set;
		}

		/// <summary>
		/// Always created, but added to the top bar only when the info option is set.
		/// </summary>
		public FancyButton infoButton
		{
			get;
			private set;
		}

		/// <summary>
		/// Assigning Bg only swaps the reference that Resize scales; it does not add or remove any
		/// display object.
		/// </summary>
		public DisplayObject Bg
		{
			get
			{
				return this._bg;
			}
			set
			{
				this._bg = value;
			}
		}

		public TopBarWindow.Style SizeStyle
		{
			get
			{
				return this._sizeStyle;
			}
			set
			{
				// A style change rebuilds every child through SetSizeStyle, so it is refused once
				// content holds children, which RemoveAllChildren would otherwise discard.
				if (this.content != null && this.content.Children.Length != 0)
				{
					return;
				}
				this._sizeStyle = value;
				this.SetSizeStyle(this._sizeStyle);
			}
		}

		public TopBarWindow()
		{
			// The parameterless form builds the MediumMenu preset with an empty title and records
			// that style.
			this._sizeStyle = TopBarWindow.Style.MediumMenu;
			this.CreateWindow(_defaultWidth, _defaultHeight, "", "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_medium, "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 8f, 9f, 0f, false, false, false, false);
		}

		/// <summary>
		/// Maps a preset to fixed dimensions; Popup, for example, gives 980 by 582 with 11-unit
		/// shadows and no top-bar image. The Footer preset ignores footerHeight and passes 0. This
		/// form does not store size in _sizeStyle, so SizeStyle keeps the field's default
		/// LargeMenu.
		/// </summary>
		public TopBarWindow(string title, TopBarWindow.Style size = TopBarWindow.Style.LargeMenu, float footerHeight = 0f)
		{
			switch (size)
			{
				case TopBarWindow.Style.LargeMenu:
					{
						this.CreateWindow(1860f, 930f, title, "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_big, "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 0f, 0f, footerHeight, false, false, false, false);
						break;
					}
				case TopBarWindow.Style.MediumMenu:
					{
						this.CreateWindow(_defaultWidth, _defaultHeight, title, "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_medium, "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 8f, 9f, footerHeight, false, false, false, false);
						break;
					}
				case TopBarWindow.Style.Popup:
					{
						this.CreateWindow(980f, 582f, title, "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_small, null, 11f, 11f, footerHeight, false, false, false, false);
						break;
					}
				case TopBarWindow.Style.Footer:
					{
						this.CreateWindow(1920f, 355f, title, "Menus/assets/png/" + UserInterface.Assets.car_customization.bg_footer, "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 0f, 0f, 0f, false, false, true, false);
						break;
					}
			}
		}

		/// <summary>
		/// The caller supplies the dimensions and the style picks the default background, shadow
		/// sizes and top-bar image. An empty bgImage selects the style's default background. Back
		/// and home flags are passed through, but Footer forces footerHeight to 0.
		/// </summary>
		public TopBarWindow(float width, float height, string title, TopBarWindow.Style size = TopBarWindow.Style.LargeMenu, float footerHeight = 0f, bool hasBackButton = false, bool isHomeButton = false, string bgImage = "")
		{
			switch (size)
			{
				case TopBarWindow.Style.LargeMenu:
					{
						this.CreateWindow(width, height, title, (bgImage != "" ? bgImage : "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_big), "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 0f, 0f, footerHeight, hasBackButton, isHomeButton, false, false);
						break;
					}
				case TopBarWindow.Style.MediumMenu:
					{
						this.CreateWindow(width, height, title, (bgImage != "" ? bgImage : "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_medium), "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 8f, 9f, footerHeight, hasBackButton, isHomeButton, false, false);
						break;
					}
				case TopBarWindow.Style.Popup:
					{
						this.CreateWindow(width, height, title, (bgImage != "" ? bgImage : "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_small), null, 11f, 11f, footerHeight, hasBackButton, isHomeButton, false, false);
						break;
					}
				case TopBarWindow.Style.Footer:
					{
						this.CreateWindow(width, height, title, (bgImage != "" ? bgImage : "Menus/assets/png/" + UserInterface.Assets.car_customization.bg_footer), "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 0f, 0f, 0f, hasBackButton, isHomeButton, true, false);
						break;
					}
			}
		}

		/// <summary>
		/// Fully explicit forms with no preset and no back or home button; the second also lets the
		/// info button be shown, which right-aligns the title.
		/// </summary>
		public TopBarWindow(float width, float height, string title, string bgImg, string topBarBgImg, float hShadow, float vShadow, float footerHeight)
		{
			this.CreateWindow(width, height, title, bgImg, topBarBgImg, hShadow, vShadow, footerHeight, false, false, false, false);
		}

		public TopBarWindow(float width, float height, string title, string bgImg, string topBarBgImg, float hShadow, float vShadow, float footerHeight, bool isInfoBtn)
		{
			this.CreateWindow(width, height, title, bgImg, topBarBgImg, hShadow, vShadow, footerHeight, false, false, false, isInfoBtn);
		}

		public void SetTitleId(string stringID)
		{
			this._title.StringID = stringID;
		}

		public void SetTitle(string title)
		{
			// The text is converted with ToLocalUpper, as CreateWindow does for the initial title.
			this._title.Text = title.ToLocalUpper();
		}

		public void Resize(float width, float height)
		{
			// Relayout keeps the existing children. Resizing a MediumMenu window to 1000 by 600
			// makes the background 1016 by 618. Its position is left alone and stays at minus the
			// shadow sizes, which still centres it because that offset does not depend on width.
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);
			this._bg.Width = width + this._hShadow * 2f;
			this._bg.Height = height + this._vShadow * 2f;
			this.topBar.AnchorBounds = new Rectangle(0f, 0f, width, this.topBar.AnchorBounds.Height);
			if (this._topBarBg != null)
			{
				this._topBarBg.Width = this.topBar.AnchorBounds.Width;
			}
			// Content height subtracts the top bar and the bottom bar, which shares the footer's
			// height: 600 - 80 - 0 = 520 with no footer.
			this.content.AnchorBounds = new Rectangle(0f, 0f, width, height - this.topBar.AnchorBounds.Height - this.bottomBar.AnchorBounds.Height);
			// Keeps the footer pinned to the new bottom edge.
			this.footer.Y = base.AnchorBounds.Height - this.footer.AnchorBounds.Height;
			// Close and info buttons share the right edge; the title is narrowed so it ends where
			// the close button begins.
			this.closeButton.X = width - this.closeButton.AnchorBounds.Width;
			this.infoButton.X = width - this.infoButton.AnchorBounds.Width;
			this._title.Width = width - this._title.X - this.closeButton.AnchorBounds.Width;
		}

		public void SetSizeStyle(TopBarWindow.Style _sizeStyle)
		{
			// Discards every child, including any back button added earlier, then rebuilds with an
			// empty title, no footer height, and no back, home or info button. The title can still
			// reserve back-button space if _hasBackButton was already true.
			base.RemoveAllChildren();
			switch (_sizeStyle)
			{
				case TopBarWindow.Style.LargeMenu:
					{
						this.CreateWindow(1860f, 930f, "", "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_big, "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 0f, 0f, 0f, false, false, false, false);
						break;
					}
				case TopBarWindow.Style.MediumMenu:
					{
						this.CreateWindow(_defaultWidth, _defaultHeight, "", "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_medium, "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 8f, 9f, 0f, false, false, false, false);
						break;
					}
				case TopBarWindow.Style.Popup:
					{
						this.CreateWindow(980f, 582f, "", "Menus/assets/png/" + UserInterface.Assets.common.bg_popup_small, null, 11f, 11f, 0f, false, false, false, false);
						break;
					}
				case TopBarWindow.Style.Footer:
					{
						this.CreateWindow(1920f, 355f, "", "Menus/assets/png/" + UserInterface.Assets.car_customization.bg_footer, "Menus/assets/png/" + UserInterface.Assets.common.img_title_band, 0f, 0f, 0f, false, false, true, false);
						break;
					}
			}
		}

		private void RefreshBackButton()
		{
			if (this._hasBackButton)
			{
				// The button is built once and reused; the name lookup keeps a second copy from
				// being added to the top bar.
				if (this.backButton == null)
				{
					BitmapBase imageBackBtn = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.btn_back, false, 50f, 50f);
					// Height is fixed at 90, then ScaleX copies the resulting vertical scale so
					// the icon keeps its aspect ratio.
					imageBackBtn.Height = 90f;
					imageBackBtn.ScaleX = imageBackBtn.ScaleY;
					BitmapBase imageBackBtnPressed = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.btn_back, false, 50f, 50f);
					imageBackBtnPressed.Height = 90f;
					imageBackBtnPressed.ScaleX = imageBackBtnPressed.ScaleY;
					// The tinted copy is passed for both remaining image slots of FancyButton.
					Colorize.Tint(imageBackBtnPressed, 0u, 20);
					this.backButton = new FancyButton(imageBackBtn.Width, imageBackBtn.Height, imageBackBtn, imageBackBtnPressed, imageBackBtnPressed, 40f, null);
					// Centres the button vertically in the 80-unit bar: if it reports the 90-unit
					// image height, Y = 40 - 45 = -5, so it overhangs slightly.
					this.backButton.Y = this.topBar.AnchorBounds.Height * 0.5f - this.backButton.AnchorBounds.Height * 0.5f;
					this.backButton.Name = "backButton";
				}
				if (this.topBar.GetChildByName("backButton") == null)
				{
					this.topBar.AddChild(this.backButton);
				}
				// The title starts 10 units right of the back button; without it the title sits at
				// 25.
				this._title.X = this.backButton.Width + 10f;
			}
			else
			{
				this._title.X = 25f;
			}
			// Hiding keeps the button object and only makes it invisible.
			if (this.backButton != null) this.backButton.Visible = this._hasBackButton;
		}

		private void RefreshButtonClose()
		{
			// The handler is saved before the old button is discarded and reassigned to the
			// replacement, so close handling survives a path change; only onClick is carried over.
			FancyButton.OnClick onClick = this.closeButton?.onClick;
			this.closeButton?.UnloadImages();
			
			if (this.closeButton != null) this.topBar.RemoveChild(this.closeButton);

            BitmapBase imageCloseBtn = new BitmapBase(this._buttonClosePath, false, 50f, 50f);
			imageCloseBtn.Height = _topBarHeight;
			imageCloseBtn.ScaleX = imageCloseBtn.ScaleY;
            BitmapBase imageCloseBtnPressed = new BitmapBase(this._buttonClosePath, false, 50f, 50f);
			imageCloseBtnPressed.Height = _topBarHeight;
			imageCloseBtnPressed.ScaleX = imageCloseBtnPressed.ScaleY;
			Colorize.Tint(imageCloseBtnPressed, 0u, 20);
			this.closeButton = new FancyButton(imageCloseBtn.Width, imageCloseBtn.Height, imageCloseBtn, imageCloseBtnPressed, imageCloseBtnPressed, 40f, null);
			this.closeButton.Name = "CloseButton";
			// Placed at the right edge using the current window width; AddChild puts it above the
			// existing top-bar children.
			this.closeButton.X = base.AnchorBounds.Width - this.closeButton.AnchorBounds.Width;
            this.topBar.AddChild(this.closeButton);
			if (onClick != null) this.closeButton.onClick = onClick;
		}

		private void RefreshTopBarImage()
		{
			// The old image's bitmap data is disposed before removal. The new image goes in at
			// index 0 so the title and buttons stay drawn over it.
			if (this._topBarBg != null)
			{
				if (this._topBarBg.BitmapData != null)
				{
					this._topBarBg.BitmapData.Dispose();
				}
				this.topBar.RemoveChild(this._topBarBg);
			}
			// Same slice margins CreateWindow uses for the top-bar image.
			this._topBarBg = new NineSliceSprite(this._topBarBgPath, this.topBar.AnchorBounds.Width, this.topBar.AnchorBounds.Height, 0f, 150f, 0f, 20f);
			this._topBarBg.MouseEnabled = false;
            this._topBarBg.Name = "topBarBg";
            this.topBar.AddChildAt(this._topBarBg, 0);
		}

		/// <summary>
		/// Builds the whole child tree in draw order: background, optional stripe, content, top bar
		/// (image, back button, title, close and info buttons), then the footer with its bottom
		/// bar. Sizes and AnchorBounds are set first because later steps read base.AnchorBounds.
		/// </summary>
		private void CreateWindow(float width, float height, string title, string bgImg, string topBarBgImg, float hShadow, float vShadow, float footerHeight, bool hasBackButton = false, bool isHomeButton = false, bool isFooter = false, bool isInfoBtn = false)
		{
			this._height = height;
			this._width = width;
			this._vShadow = vShadow;
			this._hShadow = hShadow;

			// OR with the stored flag: an earlier true survives this call even when the argument
			// is false.
			this._hasBackButton = hasBackButton || this._hasBackButton;
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);

			// The background grows by the shadow on both sides and is centred. MediumMenu's 1282
			// by 769 with shadows 8 and 9 gives a 1298 by 787 sprite at X = -8, Y = -9. Its slice
			// margins also grow by the shadow over a base of 5.
			this._bg = new NineSliceSprite(bgImg, width + hShadow * 2f, height + vShadow * 2f, 5f + vShadow, 5f + hShadow, 5f + vShadow, 5f + hShadow);
			this._bg.X = (width - this._bg.Width) / 2f;
			this._bg.Y = (height - this._bg.Height) / 2f;
			this._bg.Name = "bg";
            base.AddChild(this._bg);

			if (isFooter)
			{
				// Footer windows get a filled band 24% of the height, ending 10 units above the
				// bottom. For 1920 by 355 it is 85.2 tall at Y = 259.8.
				this.stripe = new Sprite();
				this.stripe.Graphics.Clear();
				this.stripe.Graphics.BeginFill(9802u);
				this.stripe.Graphics.DrawRect(0f, 0f, width, height * 0.24f);
				this.stripe.Graphics.EndFill();
				this.stripe.Y = height - (this.stripe.Height + 10f);
				this.stripe.Name = "stripe";
				base.AddChild(this.stripe);
			}

			this.content = new ContainerControl();
			// Content starts below the 80-unit bar and excludes the footer: 769 - 80 - 0 = 689
			// tall for the default window.
			this.content.AnchorBounds = new Rectangle(0f, 0f, width, height - _topBarHeight - footerHeight);
            this.content.Y = _topBarHeight;
			this.content.Name = "content";
            base.AddChild(this.content);

			// Added after content so the bar is drawn on top of it.
			this.topBar = new ContainerControl();
			this.topBar.MouseEnabled = false;
			this.topBar.AnchorBounds = new Rectangle(0f, 0f, width, _topBarHeight);
            this.topBar.Name = "topBar";
            base.AddChild(this.topBar);

			// A null or empty path, which the Popup preset passes, leaves _topBarBg null and the
			// bar without an image.
			if (!string.IsNullOrEmpty(topBarBgImg))
			{
				this._topBarBg = new NineSliceSprite(topBarBgImg, this.topBar.AnchorBounds.Width, this.topBar.AnchorBounds.Height, 0f, 150f, 0f, 20f);
				this._topBarBg.MouseEnabled = false;
                this._topBarBg.Name = "topBarBg";
                this.topBar.AddChild(this._topBarBg);
			}

			// Tests the argument, not the ORed flag, so a back button is created only when this
			// call asks for one.
			if (hasBackButton)
			{
				BitmapBase imageBackBtn = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.btn_back, false, 50f, 50f);
				imageBackBtn.Height = 90f;
				imageBackBtn.ScaleX = imageBackBtn.ScaleY;
				BitmapBase imageBackBtnPressed = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.btn_back, false, 50f, 50f);
				imageBackBtnPressed.Height = 90f;
				imageBackBtnPressed.ScaleX = imageBackBtnPressed.ScaleY;
				Colorize.Tint(imageBackBtnPressed, 0u, 20);
				this.backButton = new FancyButton(imageBackBtn.Width, imageBackBtn.Height, imageBackBtn, imageBackBtnPressed, imageBackBtnPressed, 40f, null);
				this.backButton.Y = this.topBar.AnchorBounds.Height * 0.5f - this.backButton.AnchorBounds.Height * 0.5f;
				this.backButton.Name = "backButton";
				this.topBar.AddChild(this.backButton);
			}

			// The footer is always created, even with zero height. Its X always works out to 0
			// because it is exactly as wide as the window.
			this.footer = new ContainerControl();
			this.footer.AnchorBounds = new Rectangle(0f, 0f, base.AnchorBounds.Width, footerHeight);
			this.footer.Y = base.AnchorBounds.Height - this.footer.AnchorBounds.Height;
			this.footer.X = (base.AnchorBounds.Width - this.footer.AnchorBounds.Width) / 2f;
            this.footer.Name = "footer";
            base.AddChild(this.footer);
			
			// A dark rectangle at 0.3 alpha backs the footer only when it has height.
			if (footerHeight > 0f)
			{
				Sprite darkBlock = Draw.DrawRectangle(this.footer.AnchorBounds, 0u, null);
				darkBlock.Alpha = 0.3f;
                darkBlock.Name = "darkBlock";
                this.footer.AddChild(darkBlock);
			}
			this.bottomBar = new ContainerControl();
			this.bottomBar.AnchorBounds = this.footer.AnchorBounds;
            this.bottomBar.Name = "bottomBar";
            this.footer.AddChild(this.bottomBar);

			this._title = new TextBase();
			// If the flag is true only because of an earlier build, backButton must already exist,
			// since its width sets the title offset.
			if (this._hasBackButton)
			{
				this._title.X = this.backButton.Width + 10f;
			}
			else
			{
				this._title.X = 25f;
			}
			this._title.Width = width;
			this._title.Height = _topBarHeight;
			this._title.FontName = "Raleway_SemiBoldItalic";
			// With the info option the title is right-aligned, otherwise left-aligned; in both
			// cases it is centred vertically in the 80-unit bar.
			if (isInfoBtn)
			{
				this._title.Align = TextFormatAlign.RIGHT;
			}
			else
			{
				this._title.Align = TextFormatAlign.LEFT;
			}
			this._title.VAlign = TextFormatVAlign.MIDDLE;
			this._title.AntiSpillType = AntiSpillType.None;
			this._title.TextColor = 3424846u;
			this._title.FontSize = 35;
			this._title.Text = title.ToLocalUpper();
			this._title.MouseEnabled = false;
            this._title.Name = "title";
            this.topBar.AddChild(this._title);

			// Close icon by default. The home icon is used when a back or home button is requested
			// outside a footer window, or when a footer window asks for home. The choice is not
			// written to _buttonClosePath, so a later RefreshButtonClose switches back to that
			// path.
			string closeButtonImageRef = "Menus/assets/png/" + UserInterface.Assets.common.btn_close;
			if ((this._hasBackButton || isHomeButton) && !isFooter)
			{
				closeButtonImageRef = "Menus/assets/png/" + UserInterface.Assets.common.btn_home;
			}
			else if (isFooter && isHomeButton)
			{
				closeButtonImageRef = "Menus/assets/png/" + UserInterface.Assets.common.btn_home;
			}
			BitmapBase bitmapBase = new BitmapBase(closeButtonImageRef, false, 50f, 50f);
			bitmapBase.Height = _topBarHeight;
			bitmapBase.ScaleX = bitmapBase.ScaleY;
			BitmapBase imageCloseBtnPressed = new BitmapBase(closeButtonImageRef, false, 50f, 50f);
			imageCloseBtnPressed.Height = _topBarHeight;
			imageCloseBtnPressed.ScaleX = imageCloseBtnPressed.ScaleY;
			Colorize.Tint(imageCloseBtnPressed, 0u, 20);
			this.closeButton = new FancyButton(bitmapBase.Width, bitmapBase.Height, bitmapBase, imageCloseBtnPressed, imageCloseBtnPressed, 40f, null);
			this.closeButton.Name = "CloseButton";
			this.closeButton.X = width - this.closeButton.AnchorBounds.Width;
			this.topBar.AddChild(this.closeButton);


			// The info button is built every time, even when it is never added, so Resize can
			// always position it.
			BitmapBase imageInfoBtn = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.btn_info_topbar, false, 50f, 50f);
			imageInfoBtn.Height = _topBarHeight;
			imageInfoBtn.ScaleX = imageInfoBtn.ScaleY;
			BitmapBase imageInfoBtnPressed = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.btn_info_topbar, false, 50f, 50f);
			imageInfoBtnPressed.Height = _topBarHeight;
			imageInfoBtnPressed.ScaleX = imageInfoBtnPressed.ScaleY;
			Colorize.Tint(imageInfoBtnPressed, 0u, 20);
			this.infoButton = new FancyButton(imageInfoBtn.Width, imageInfoBtn.Height, imageInfoBtn, imageInfoBtnPressed, imageInfoBtnPressed, 40f, null);
			this.infoButton.Name = "InfoButton";
			this.infoButton.X = width - this.infoButton.AnchorBounds.Width;
            if (isInfoBtn)
            {
                this.topBar.AddChild(this.infoButton);
            }
            
			// Final width spans from the title's X to the close button's left edge.
			this._title.Width = width - this._title.X - this.closeButton.AnchorBounds.Width;
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level belongs to an ancestor class and goes to the base with the level
			// reduced by one; level 0 is this class.
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			// Tokens 1-13 write backing fields with no layout or refresh. Tokens 14-20 and 30 go
			// through setters that relayout, rebuild images or rebuild the window. Tokens 21-29
			// only assign references. Value must be boxed as exactly the target type; a boxed
			// double for token 9 throws InvalidCastException. An unknown token throws
			// FastAccessException.
			switch (token)
			{
				case 1:
					_windowWidthRatio = (float)value;
					break;
				case 2:
					_windowHeightRatio = (float)value;
					break;
				case 3:
					_topBarBgPath = (string)value;
					break;
				case 4:
					_buttonClosePath = (string)value;
					break;
				case 5:
					_hasBackButton = (bool)value;
					break;
				case 6:
					_topBarBg = (NineSliceSprite)value;
					break;
				case 7:
					_title = (TextBase)value;
					break;
				case 8:
					_bg = (DisplayObject)value;
					break;
				case 9:
					_width = (float)value;
					break;
				case 10:
					_height = (float)value;
					break;
				case 11:
					_vShadow = (float)value;
					break;
				case 12:
					_hShadow = (float)value;
					break;
				case 13:
					this._sizeStyle = (TopBarWindow.Style)value;
					break;
				case 14:
					this.WindowWidth = (float)value;
					break;
				case 15:
					this.WindowHeight = (float)value;
					break;
				case 16:
					this.WindowWidthRatio = (float)value;
					break;
				case 17:
					this.WindowHeightRatio = (float)value;
					break;
				case 18:
					this.TopBarBgPath = (string)value;
					break;
				case 19:
					this.ButtonClosePath = (string)value;
					break;
				case 20:
					this.HasBackButton = (bool)value;
					break;
				case 21:
					closeButton = (FancyButton)value;
					break;
				case 22:
					backButton = (FancyButton)value;
					break;
				case 23:
					content = (ContainerControl)value;
					break;
				case 24:
					topBar = (ContainerControl)value;
					break;
				case 25:
					footer = (ContainerControl)value;
					break;
				case 26:
					stripe = (Sprite)value;
					break;
				case 27:
					bottomBar = (ContainerControl)value;
					break;
				case 28:
					infoButton = (FancyButton)value;
					break;
				case 29:
					this.Bg = (DisplayObject)value;
					break;
				case 30:
					this.SizeStyle = (TopBarWindow.Style)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// This mirrors SetFastValue. The token numbers must stay the same as in SetFastValue and
		/// GetTopBarWindowFastToken.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			// A field token and its property token return the same value here, because those
			// getters are plain reads; the pairs differ only in what SetFastValue does with them.
			// Value types come back boxed.
			object result;
			if (level != 0)
			{
				result = base.GetFastValueAtLevel(token, level - 1);
				return result;
			}
			switch (token)
			{
				case 1:
					result = this._windowWidthRatio;
					break;
				case 2:
					result = this._windowHeightRatio;
					break;
				case 3:
					result = this._topBarBgPath;
					break;
				case 4:
					result = this._buttonClosePath;
					break;
				case 5:
					result = this._hasBackButton;
					break;
				case 6:
					result = this._topBarBg;
					break;
				case 7:
					result = this._title;
					break;
				case 8:
					result = this._bg;
					break;
				case 9:
					result = this._width;
					break;
				case 10:
					result = this._height;
					break;
				case 11:
					result = this._vShadow;
					break;
				case 12:
					result = this._hShadow;
					break;
				case 13:
					result = this._sizeStyle;
					break;
				case 14:
					result = this.WindowWidth;
					break;
				case 15:
					result = this.WindowHeight;
					break;
				case 16:
					result = this.WindowWidthRatio;
					break;
				case 17:
					result = this.WindowHeightRatio;
					break;
				case 18:
					result = this.TopBarBgPath;
					break;
				case 19:
					result = this.ButtonClosePath;
					break;
				case 20:
					result = this.HasBackButton;
					break;
				case 21:
					result = this.closeButton;
					break;
				case 22:
					result = this.backButton;
					break;
				case 23:
					result = this.content;
					break;
				case 24:
					result = this.topBar;
					break;
				case 25:
					result = this.footer;
					break;
				case 26:
					result = this.stripe;
					break;
				case 27:
					result = this.bottomBar;
					break;
				case 28:
					result = this.infoButton;
					break;
				case 29:
					result = this.Bg;
					break;
				case 30:
					result = this.SizeStyle;
					break;
				default:
					throw new FastAccessException(token);
			}
			return result;
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so two threads cannot both build the
		/// map.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected new static int GetTopBarWindowFastToken(FastTokenKey fastTokenKey, int level)
		{
			// Keys pair the assembly-qualified type name with the member name; the 30 entries
			// match the token cases in the two IFastAccess methods.
			if (TopBarWindow.__FastAccessMap == null)
			{
				TopBarWindow.__FastAccessMap = new Dictionary<FastTokenKey, int>(30)
						{
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_windowWidthRatio"),
							1
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_windowHeightRatio"),
							2
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_topBarBgPath"),
							3
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_buttonClosePath"),
							4
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_hasBackButton"),
							5
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_topBarBg"),
							6
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_title"),
							7
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_bg"),
							8
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_width"),
							9
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_height"),
							10
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_vShadow"),
							11
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_hShadow"),
							12
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "_sizeStyle"),
							13
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "WindowWidth"),
							14
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "WindowHeight"),
							15
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "WindowWidthRatio"),
							16
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "WindowHeightRatio"),
							17
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "TopBarBgPath"),
							18
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "ButtonClosePath"),
							19
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "HasBackButton"),
							20
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "closeButton"),
							21
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "backButton"),
							22
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "content"),
							23
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "topBar"),
							24
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "footer"),
							25
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "stripe"),
							26
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "bottomBar"),
							27
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "infoButton"),
							28
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "Bg"),
							29
							},
							{
							new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FlatGrey.TopBarWindow", "SizeStyle"),
							30
							}
						};
			}
			int result;
			// A hit returns the local token with the level packed into bits 24 and up: "_title"
			// asked at level 2 gives 7 | (2 << 24) = 33554439. A miss asks Control with level + 1,
			// so the next class up tags its own tokens with the deeper level.
			if (!TopBarWindow.__FastAccessMap.TryGetValue(fastTokenKey, out result))
			{
				result = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				result |= level << 24;
			}
			return result;
		}

	}
}
