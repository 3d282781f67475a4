/*
 * Full-screen popup where the player picks touch or keyboard-and-mouse control and then confirms
 * the choice. ElementsSetup builds a dimmed backdrop, a centred panel with two titles, a vertical
 * separator, two half-width tap areas and a confirm button that starts disabled; AlignAssets then
 * places everything from the sizes just built. Each half holds a plain image, a hidden glow image
 * and a label. Tapping a half swaps which glow is shown, writes the choice into the settings
 * component's in-memory saved settings and enables the button. The settings file is written only
 * in Confirm, which then hides the popup.
 */
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Popups
{
	[Ixtarex.Aspects.FastAccess(IgnoreBaseMembers = true)]
	internal class UWPControlSchemePopup : PopupBase
	{
		#region GenericAsset
		/// <summary>
		/// Covers the whole local viewport in a dark tint at 0.9 alpha, behind the panel.
		/// </summary>
		private Sprite                  _blocker;
		private ContainerControl        _container;

		private NineSliceSprite         _bg;
		private NineSliceSprite         _bottomBg;
		private UserInterface.Controls.TextBase             _topTitle;
		private UserInterface.Controls.TextBase             _bottomTitle;

		private Sprite                  _separator;

		private FancyButton             _btnConfirm;
		#endregion

		#region LeftAsset
		private ContainerControl        _leftContainer;

		private UserInterface.Controls.BitmapBase             _imageTouchControl;
		private UserInterface.Controls.BitmapBase             _imageTouchControlSelected;
		private UserInterface.Controls.TextBase             _labelTouchControl;
		#endregion

		#region RightAsset
		private ContainerControl        _rightContainer;

		private UserInterface.Controls.BitmapBase             _imageKeyboardMouseControl;
		private UserInterface.Controls.BitmapBase             _imageKeyboardMouseControlSelected;
		private UserInterface.Controls.TextBase             _labelKeyboardMouseControl;
		#endregion

		/// <summary>
		/// Fetched once in the constructor and shared by both tap handlers and Confirm: the
		/// handlers change SavedSettings, and Confirm persists it.
		/// </summary>
		private Game.Components.Settings.GreaseSettingsComponent _greaseSettings;
		public UWPControlSchemePopup()
		{
			_greaseSettings = Ixtarex.Engine.GameApplication.Instance.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>();
		}

		protected override void ElementsSetup()
		{
			base.ElementsSetup();

			Rectangle rect = this.LocalViewport;

			_blocker = new Sprite();
			this.AddChild(_blocker);
			// The blocker is added as a child before the panel, so it is drawn underneath the
			// panel.
			Draw.DrawRectangle( rect, 0x152E43, _blocker );
			_blocker.Alpha = 0.9f;
			
			_container = new ContainerControl();
			// The panel is 1600 by 750 and centred by its anchors. The widths of the backgrounds,
			// titles and halves all come from these bounds.
			_container.AnchorBounds = new Rectangle(0, 0, 1600, 750);
			_container.VAnchor = VerticalAnchor.MIDDLE;
			_container.HAnchor = HorizontalAnchor.CENTER;

			_container.MouseEnabled = false;
			this.AddChild(_container);

			_bg = new NineSliceSprite( "Menus/assets/png/" + Assets.common.panel_bg_round, _container.AnchorBounds.Width, _container.AnchorBounds.Height, 10, 10,10,10 );
			_container.AddChild(_bg);
			Colorize.Tint(_bg, 0x2F3343);

			// A 150-high strip along the bottom of the panel, tinted darker, which holds the
			// confirm button.
			_bottomBg = new NineSliceSprite( "Menus/assets/png/" + Assets.common.panel_bg_round, _container.AnchorBounds.Width, 150, 10, 10,10,10 );
			_container.AddChild(_bottomBg);
			Colorize.Tint( _bottomBg, 0x232733 );
			// With a 750-high background, this puts the strip at Y = 750 - 150 = 600, flush with
			// the panel's bottom edge.
			_bottomBg.Y = _bg.Height - _bottomBg.Height;

			_topTitle = new UserInterface.Controls.TextBase();
			_topTitle.Name = "_labelTopInformation";
			_topTitle.FontSize = 45;
			_topTitle.Width = _container.AnchorBounds.Width;
			_topTitle.FontName = "rajdhani_semibold";
			_topTitle.TextColor = 0x8EA5C1;
			_topTitle.Align = TextFormatAlign.Center;
			_topTitle.VAlign = TextFormatVAlign.Middle;
			_topTitle.MouseEnabled = false;
			_topTitle.Text = "menu.CONTROL_SCHEME_TOP_INFORMATION".LocString();
			_container.AddChild(_topTitle);

			_bottomTitle = new UserInterface.Controls.TextBase();
			_bottomTitle.Name = "_labelBottomInformation";
			_bottomTitle.FontSize = 30;
			_bottomTitle.Width = _container.AnchorBounds.Width;
			_bottomTitle.FontName = "rajdhani_semibold";
			_bottomTitle.TextColor = 0x8EA5C1;
			_bottomTitle.Align = TextFormatAlign.Center;
			_bottomTitle.VAlign = TextFormatVAlign.Middle;
			_bottomTitle.MouseEnabled = false;
			_bottomTitle.Text = "menu.CONTROL_SCHEME_BOTTOM_INFORMATION".LocString();
			_container.AddChild(_bottomTitle);

			// A 5-wide, 350-high bar. AlignAssets places it on the boundary between the two
			// halves.
			_separator = Draw.DrawRectangle( new Rectangle(0,0,5,350), 0x00FCFF);
			_container.AddChild(_separator);

			_leftContainer = new ContainerControl();
			// Each half is 1600 * 0.5 = 800 wide and as tall as the panel. A tap anywhere inside
			// it triggers that half's handler.
			_leftContainer.AnchorBounds = new Rectangle(0, 0, _container.AnchorBounds.Width * 0.5f, _container.AnchorBounds.Height);
			_container.AddChild(_leftContainer);

			_leftContainer.TouchTap += SelectTouchControl;

			CreateLeftPanel();

			_rightContainer = new ContainerControl();
			_rightContainer.AnchorBounds = new Rectangle(0, 0, _container.AnchorBounds.Width * 0.5f, _container.AnchorBounds.Height);
			_container.AddChild(_rightContainer);
			// Shifting the right half by 800 lets both panels use the same local centring math in
			// AlignAssets.
			_rightContainer.X = _container.AnchorBounds.Width * 0.5f;

			_rightContainer.TouchTap += SelectKeyboardMouseControl;

			CreateRightPanel();

			_btnConfirm = MenuUtils.CreateDefaultNineSliceButton(300, 75, "menu.CONFIRM".LocString());
			// The button stays disabled until either half is tapped, so it cannot be confirmed
			// with no choice made.
			_btnConfirm.interactable = false;
			_container.AddChild(_btnConfirm);

			// Must run after both panels and the button exist, because it reads their widths and
			// heights.
			AlignAssets();
		}
		private void CreateLeftPanel()
		{
			_imageTouchControl = new UserInterface.Controls.BitmapBase();
			_imageTouchControl.Img = Assets.uwp_control_scheme.touch;
			_leftContainer.AddChild( _imageTouchControl );

			_imageTouchControlSelected = new UserInterface.Controls.BitmapBase();
			_imageTouchControlSelected.Img = Assets.uwp_control_scheme.touch_glow;
			_imageTouchControlSelected.Visible = false;
			// The glow image starts hidden, so at first neither side appears selected.
			_leftContainer.AddChild(_imageTouchControlSelected);

			_labelTouchControl = new UserInterface.Controls.TextBase();
			_labelTouchControl.Name = "_labelTouchControl";
			_labelTouchControl.FontSize = 50;
			_labelTouchControl.Width = _leftContainer.AnchorBounds.Width;
			_labelTouchControl.FontName = "Raleway_SemiBoldItalic";
			_labelTouchControl.TextColor = 0x00FCFF;
			_labelTouchControl.Align = TextFormatAlign.Center;
			_labelTouchControl.VAlign = TextFormatVAlign.Middle;
			_labelTouchControl.MouseEnabled = false;
			_leftContainer.AddChild(_labelTouchControl);
			_labelTouchControl.Text = "menu.CONTROL_SCHEME_TOUCH_LABEL".LocString();
	
		}

		private void CreateRightPanel()
		{
			_imageKeyboardMouseControl = new UserInterface.Controls.BitmapBase();
			_imageKeyboardMouseControl.Img = Assets.uwp_control_scheme.keyboard;
			_rightContainer.AddChild(_imageKeyboardMouseControl);

			_imageKeyboardMouseControlSelected = new UserInterface.Controls.BitmapBase();
			_imageKeyboardMouseControlSelected.Img = Assets.uwp_control_scheme.keyboard_glow;
			_imageKeyboardMouseControlSelected.Visible = false;
			_rightContainer.AddChild(_imageKeyboardMouseControlSelected);

			_labelKeyboardMouseControl = new UserInterface.Controls.TextBase();
			_labelKeyboardMouseControl.Name = "_labelKeyboardMouseControl";
			_labelKeyboardMouseControl.FontSize = 50;
			_labelKeyboardMouseControl.Width = _rightContainer.AnchorBounds.Width;
			_labelKeyboardMouseControl.FontName = "Raleway_SemiBoldItalic";
			_labelKeyboardMouseControl.TextColor = 0x00FCFF;
			_labelKeyboardMouseControl.Align = TextFormatAlign.Center;
			_labelKeyboardMouseControl.VAlign = TextFormatVAlign.Middle;
			_labelKeyboardMouseControl.MouseEnabled = false;
			_rightContainer.AddChild(_labelKeyboardMouseControl);
			_labelKeyboardMouseControl.Text = "menu.CONTROL_SCHEME_KEYBOARD_MOUSE_LABEL".LocString();
		}

		/// <summary>
		/// Vertical chain: top title at 80, bottom title at 160, separator at 210, images at 240
		/// and labels at 490. Moving one item shifts everything placed after it.
		/// </summary>
		private void AlignAssets()
		{
			_topTitle.Y = 80;
			_bottomTitle.Y = _topTitle.Y + 80;

			// Centres the 5-wide bar on the boundary between the halves: 0 + 800 - 2.5 = 797.5.
			_separator.X = _leftContainer.X + _leftContainer.AnchorBounds.Width - _separator.Width * 0.5f;
			_separator.Y = _bottomTitle.Y + 50;

			// Centres the image in its 800-wide half. For example, a 400-wide image lands at X =
			// 400 - 200 = 200.
			_imageTouchControl.X = _leftContainer.AnchorBounds.Width * 0.5f - _imageTouchControl.Width * 0.5f;
			_imageTouchControl.Y = _separator.Y + 30;

			// Centres the glow over the plain image whatever its own size, so the two can swap
			// places without any visible jump.
			_imageTouchControlSelected.X = _imageTouchControl.X + _imageTouchControl.Width * 0.5f - _imageTouchControlSelected.Width * 0.5f;
			_imageTouchControlSelected.Y = _imageTouchControl.Y + _imageTouchControl.Height * 0.5f - _imageTouchControlSelected.Height * 0.5f;

			_labelTouchControl.Y = _imageTouchControl.Y + 250;


			// This X is local to the right container, so the same formula centres it within the
			// right half.
			_imageKeyboardMouseControl.X = _rightContainer.AnchorBounds.Width * 0.5f - _imageKeyboardMouseControl.Width * 0.5f;
			_imageKeyboardMouseControl.Y = _imageTouchControl.Y;

			_imageKeyboardMouseControlSelected.X = _imageKeyboardMouseControl.X + _imageKeyboardMouseControl.Width * 0.5f - _imageKeyboardMouseControlSelected.Width * 0.5f;
			_imageKeyboardMouseControlSelected.Y = _imageKeyboardMouseControl.Y + _imageKeyboardMouseControl.Height * 0.5f - _imageKeyboardMouseControlSelected.Height * 0.5f;

			_labelKeyboardMouseControl.Y = _labelTouchControl.Y;

			// Centres the 300 by 75 button in the bottom strip: X = 800 - 150 = 650, and Y = 600 +
			// 75 - 37.5 = 637.5 when the strip sits at 600.
			_btnConfirm.X = _bottomBg.X + _bottomBg.Width * 0.5f - _btnConfirm.Width * 0.5f;
			_btnConfirm.Y = _bottomBg.Y + _bottomBg.Height * 0.5f - _btnConfirm.Height * 0.5f;
		}

		protected override void AddBaseEventListeners()
		{
			base.AddBaseEventListeners();
			// Subscribed here and unsubscribed in RemoveBaseEventListeners, so the button handler
			// is attached only while the base class keeps listeners active.
			_btnConfirm.onClick += Confirm;
		}
		protected override void RemoveBaseEventListeners()
		{
			base.RemoveBaseEventListeners();
			_btnConfirm.onClick -= Confirm;
		}

		public override void Show( PopupData data )
		{
			base.Show(data);
		}

		private void SelectTouchControl( object sender, TouchEventArgs touchEvent )
		{
			// Tapping the side that is already selected skips the swap and the settings write. The
			// button check below still runs.
			if(_imageTouchControlSelected.Visible == false)
			{
				// Highlights this side's label and clears the other's, so only one label carries
				// the shadow at a time.
				_labelTouchControl.Filters = Config.TextColors.BlueShadow;
				_labelKeyboardMouseControl.Filters = Config.TextColors.None;

				_imageTouchControl.Visible = false;
				_imageTouchControlSelected.Visible = true;

				_imageKeyboardMouseControl.Visible = true;
				_imageKeyboardMouseControlSelected.Visible = false;

				// False means touch control. The value changes in memory now, but is saved only by
				// Confirm.
				_greaseSettings.SavedSettings.UseMouseKeyboardControl = false;
			}

			// Enabled on the first tap to either side. Nothing here disables it again.
			if( _btnConfirm.interactable == false )
			{
				_btnConfirm.interactable = true;
			}
		}
		private void SelectKeyboardMouseControl( object sender, TouchEventArgs touchEvent )
		{
			// Mirrors SelectTouchControl with the sides swapped. The flag is set to true for
			// keyboard and mouse.
			if( _imageKeyboardMouseControlSelected.Visible == false )
			{
				_labelKeyboardMouseControl.Filters = Config.TextColors.BlueShadow;
				_labelTouchControl.Filters = Config.TextColors.None;

				_imageKeyboardMouseControl.Visible = false;
				_imageKeyboardMouseControlSelected.Visible = true;

				_imageTouchControl.Visible = true;
				_imageTouchControlSelected.Visible = false;

				_greaseSettings.SavedSettings.UseMouseKeyboardControl = true;
			}

			if( _btnConfirm.interactable == false )
			{
				_btnConfirm.interactable = true;
			}
		}
		/// <summary>
		/// Persists whichever choice the last tap wrote, then closes the popup. It is reachable
		/// only after a tap has enabled the button.
		/// </summary>
		private void Confirm()
		{
			_greaseSettings.SaveToFile();
			Hide();
		}
	}
}
