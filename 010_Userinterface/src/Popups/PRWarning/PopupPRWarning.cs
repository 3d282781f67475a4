/*
 * Builds and runs a modal popup that shows the player's car, its power rating and a recommended
 * rating, and asks whether to view upgrades or race anyway. ElementsSetup builds the dimmed
 * backdrop, the centered window, the header, the middle section and the button bar, with
 * placeholder content. Show then fills the car image, rating label and recommended box from the
 * PopupPrWaringArgs passed in. The close, race and upgrade handlers set flags and call Hide.
 * GetClosingArgs packs those flags and the race from the opening args into a
 * PopupPrWaringClosingArgs.
 */
using Game;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

using Color32 = Ixtarex.Engine.Color32;



namespace UserInterface.Popups.PRWarning
{
    using Race = Game.Data.Race;
    public class PopupPrWarning : PopupBase
	{

		#region members

		TopBarWindow _window;
		ContainerControl _header;
		TextBase _headerLabel;
		ContainerControl _middle;
		ContainerControl _carContainer;
		TextBase _explanationLabel;
		BitmapBase _carImage;
		TextBase _carPrLabel;
		ContainerControl _buttonContainer;
		FancyButton _upgradeButton;
		FancyButton _raceButton;
		RecommendedPrBox _prBox;

		const float _headerHeight = 190;
		const float _headerLabelMargin = 110;

		const float _middleLabelHMargin = 100;
		const float _middleLabelVMargin = 25;

		/// <summary>
		/// The race tap sets this to true and the upgrade tap sets it to false. The close button
		/// leaves it unchanged, and only _wasClose marks that exit.
		/// </summary>
		bool _wasRaceAnyway = false;
		bool _wasClose = false;

        #endregion


        #region constructor

        public PopupPrWarning() : base()
		{
		}

		#endregion

		public override void Show(PopupData data)
		{
			base.Show(data);

			// The 'as' cast yields null if data.Data is not a PopupPrWaringArgs, and the next line
			// would then throw. Callers must pass this type.
			PopupPrWaringArgs dt = data.Data as PopupPrWaringArgs;
			

			_carImage.Img = dt.CarInfo.Data.ImagePreviewPath;
			_carImage.Width = 450;
			// The width is fixed at 450 first, and ScaleY then copies ScaleX so the height follows
			// the same scale as the width.
			_carImage.ScaleY = _carImage.ScaleX;
			// This centers the image in its 370-wide container: 185 - 225 = -40, so the image
			// overhangs 40 on each side.
			_carImage.X = _carContainer.AnchorBounds.Width * 0.5f - _carImage.Width * 0.5f;
			// The rating is rounded, formatted as a localized number, and followed by the
			// localized rating suffix.
			_carPrLabel.Text = GameMath.Round (dt.CarInfo.Stats.ToPowerRating ()).LocNumber () + " " + "menu.PR".LocString ();
			_prBox.SetContent (dt.PrRecommended);

		}

		protected override void ElementsSetup()
		{
			base.ElementsSetup();
			
			
			var bckgrViewport = LocalViewport;

			// The rectangle covers the whole viewport at 70% black, dimming everything behind the
			// popup.
			var background = new RectangleSprite(bckgrViewport, Color32.Black, Color32.Black, 1f, -1, -1);
			background.Alpha = 0.7f;
			AddChild(background);
			
			var windowContainer = new ContainerControl();
			windowContainer.AnchorBounds = new Rectangle(0,0, bckgrViewport.Width, bckgrViewport.Height);
			windowContainer.X = bckgrViewport.X;
			windowContainer.Y = bckgrViewport.Y;
			windowContainer.MouseEnabled = false;
			AddChild(windowContainer);

			// The window is 1265x835 and is centered in the full-viewport container through its
			// Parent anchor.
			_window = new TopBarWindow (1265, 835, "menu.WARNING".LocString ());
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Middle;
			windowContainer.AddChild (_window);

			// These must run after _window exists, because each one sizes itself from
			// _window.content bounds.
			CreateHeader ();
			CreateMiddleContainer ();
			CreateButtonContainer ();


		}

		protected override void AddBaseEventListeners()
		{
			base.AddBaseEventListeners();
			// The matching removal in RemoveBaseEventListeners keeps the close handler from being
			// attached twice.
			_window.closeButton.TouchTap += OnClose;
		}

		protected override void RemoveBaseEventListeners()
		{
			base.RemoveBaseEventListeners();
			_window.closeButton.TouchTap -= OnClose;
		}


		void OnClose (object sender, TouchEventArgs touchEvent)
		{
			_wasClose = true;
			Hide();
		}



		#region creation 

		private void CreateHeader()
		{
			_header = new ContainerControl();
			_header.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _headerHeight);
			_window.content.AddChild(_header);

			var backGround = new BitmapBase();
			backGround.Img = "Menus/assets/png/" + Assets.specializations.top_bar_gradient;
			backGround.Height = _headerHeight - 60;//130
			// ScaleX is ScaleY plus 0.6, which stretches the gradient wider than its natural
			// proportion.
			backGround.ScaleX = backGround.ScaleY + 0.6f;
			_header.AddChild(backGround);

			backGround.Tint(0x032346, 100);
			backGround.Alpha = 0.7f;
			backGround.Y = _header.AnchorBounds.Height - backGround.Height;


			_headerLabel = new TextBase();
			_headerLabel.Name = "_headerLabel";
			// The label spans the header width minus 110 on each side and starts at X = 110.
			_headerLabel.Width = _header.AnchorBounds.Width - (_headerLabelMargin * 2);
			_headerLabel.Height = _headerHeight - 60;//130
			_headerLabel.FontSize = 50;
			_headerLabel.FontName = "rajdhani_semibold";
			_headerLabel.TextColor = 0xFD254D;
			_headerLabel.Filters = UserInterface.Config.TextColors.LightRedShadow;
			_headerLabel.Align = TextFormatAlign.Left;
			_headerLabel.VAlign = TextFormatVAlign.Middle;
			_headerLabel.Text = "menu.PR_TOO_LOW".LocString();
			_header.AddChild(_headerLabel);
			_headerLabel.X = _headerLabelMargin;
			// This vertically aligns the label with the gradient strip, so the text is centered
			// within those 130 pixels.
			_headerLabel.Y = backGround.Y;
		}

		private void CreateMiddleContainer()
		{
			_middle = new ContainerControl();
			_middle.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, 395);
			// The middle section is 395 tall and starts directly below the 190-high header.
			_middle.Y = _headerHeight;
			_window.content.AddChild(_middle);

			_explanationLabel = new TextBase();
			_explanationLabel.Name = "_explanationLabel";
			_explanationLabel.Width = _middle.AnchorBounds.Width - (_middleLabelHMargin * 2);
			_explanationLabel.Height = 125;
			_explanationLabel.FontSize = 35;
			_explanationLabel.FontName = "rajdhani_semibold";
			_explanationLabel.TextColor = 0xC3EBFE;
			_explanationLabel.Align = TextFormatAlign.Left;
			_explanationLabel.VAlign = TextFormatVAlign.Middle;
			_explanationLabel.Multiline = true;
			_explanationLabel.HtmlText = "menu.PR_WARINING_HINT".LocString() ;
			_explanationLabel.X = _middleLabelHMargin;
			_explanationLabel.Y = _middleLabelVMargin;
			_middle.AddChild(_explanationLabel);

			_carContainer = new ContainerControl();
			_carContainer.AnchorBounds = new Rectangle(0, 0, 370, 275);
			_carContainer.X = 215;
			_carContainer.Y = 125;
			_middle.AddChild(_carContainer);

			_carImage = new BitmapBase();
			_carContainer.AddChild(_carImage);
			// Show replaces this image with the car's own preview. The sizing here is repeated
			// there for the new image.
			_carImage.Img = "Menus/assets/png/" + Assets.racing.mitsubishi_eclipse;
			_carImage.Width = 450;
			_carImage.ScaleY = _carImage.ScaleX;
			_carImage.X = _carContainer.AnchorBounds.Width * 0.5f - _carImage.Width * 0.5f;

			var carPrContainer = new ContainerControl();
			carPrContainer.AnchorBounds = new Rectangle(0, 0, 310, 50);
			_carContainer.AddChild(carPrContainer);
			// The 310x50 rating strip is centered at the bottom of the 370x275 car container: X =
			// 185 - 155 = 30, Y = 275 - 50 = 225.
			carPrContainer.X = _carContainer.AnchorBounds.Width * 0.5f - carPrContainer.AnchorBounds.Width * 0.5f;
			carPrContainer.Y = _carContainer.AnchorBounds.Height - carPrContainer.AnchorBounds.Height;

			var bkg = new SkewedMask(carPrContainer.AnchorBounds.Width, carPrContainer.AnchorBounds.Height, 12);
			bkg.X = carPrContainer.AnchorBounds.Width * 0.5f - bkg.Width * 0.5f;
			carPrContainer.AddChild(bkg);
			bkg.Tint(0x032346, 100);
			bkg.Alpha = 0.5f;
		
			_carPrLabel = new TextBase();
			_carPrLabel.Name = "_carPrLabel";
			_carPrLabel.Width = carPrContainer.AnchorBounds.Width;
			_carPrLabel.Height = carPrContainer.AnchorBounds.Height;
			_carPrLabel.FontSize = 40;
			_carPrLabel.FontName = "rajdhani_semibold";
			_carPrLabel.TextColor = 0xFD254D;
			_carPrLabel.Align = TextFormatAlign.Right;
			_carPrLabel.VAlign = TextFormatVAlign.Middle;
			// This text is overwritten in Show with the car's actual rounded rating.
			_carPrLabel.Text = "5000 PR";
			_carPrLabel.Multiline = true;
			_carPrLabel.Filters = UserInterface.Config.TextColors.LightRedShadow;	
			carPrContainer.AddChild(_carPrLabel);



			_prBox = new RecommendedPrBox (520, 165);
			// The box is right-aligned with a 130 margin. Its Y of 190 is inside the middle
			// section, so with height 165 it spans 190 to 355 of the 395.
			_prBox.X = _middle.AnchorBounds.Width - _prBox.AnchorBounds.Width - 130;
			_prBox.Y = _headerHeight;
			_middle.AddChild (_prBox);

		}

		private void CreateButtonContainer()
		{
			_buttonContainer = new ContainerControl();
			_buttonContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, 175);
			_window.content.AddChild(_buttonContainer);
			// The 175-tall button bar is pinned to the bottom of the window content.
			_buttonContainer.Y = _window.content.AnchorBounds.Height - _buttonContainer.AnchorBounds.Height;


			_upgradeButton = MenuUtils.CreateNineSliceButton (450, 65, "Menus/assets/png/" + Assets.common.btn_generique_green, "menu.VIEW_UPGRADES".LocString(),35);
			_buttonContainer.AddChild(_upgradeButton);
			// The upgrade and race buttons only set _wasRaceAnyway and hide. The caller acts on
			// the choice through GetClosingArgs.
			_upgradeButton.TouchTap += OnTapUpgrade;



			_raceButton = MenuUtils.CreateNineSliceButton (450, 65, "Menus/assets/png/" + Assets.common.btn_generique, "menu.RACE_ANYWAY".LocString(),35);
			_raceButton.TouchTap += OnTapRace;
			_buttonContainer.AddChild(_raceButton);


			// The layout is applied once here, centering both 450-wide buttons in the bar with 35
			// between them.
			var hLayout = new HorizontalLayout();
			hLayout.HAnchor = HorizontalAnchor.Center;
			hLayout.VAnchor = VerticalAnchor.Middle;
			hLayout.HSpacing = 35;
			hLayout.Container = _buttonContainer;
			hLayout.UpdateLayout();
		}

		#endregion

		#region event handler

		private void OnTapRace (object sender, TouchEventArgs touchEvent)
		{
			_wasRaceAnyway = true;
			Hide ();

		}

		private void OnTapUpgrade (object sender, TouchEventArgs touchEvent)
		{
			_wasRaceAnyway = false;
			Hide ();		
		}

		#endregion


		/// <summary>
		/// This reads the flags set by the handlers. It also reads the base data from Show, so it
		/// needs Show to have run with PopupPrWaringArgs.
		/// </summary>
		public override PopupEventArgs GetClosingArgs()
		{
			var ret = new PopupEventArgs();

			ret.type = typeof(PopupPrWarning);
			ret.data = new PopupPrWaringClosingArgs();
			(ret.data as PopupPrWaringClosingArgs).RaceAnyway = _wasRaceAnyway;
			(ret.data as PopupPrWaringClosingArgs).WasClose = _wasClose;
			(ret.data as PopupPrWaringClosingArgs).race = (data.Data as PopupPrWaringArgs).race;

			return ret;
		}

	}


	/// <summary>
	/// These are the opening arguments. Show reads CarInfo for the image and rating and
	/// PrRecommended for the box, and GetClosingArgs copies race.
	/// </summary>
	public class PopupPrWaringArgs
	{
		//members
		public string CarID;
		public PlayerProgressionComponent.ICarInfo CarInfo;
		public Race race;
		public int PrRecommended;

		//constructor

		public PopupPrWaringArgs (){}
	}

	/// <summary>
	/// These are the result handed back on close. If WasClose is true, the popup was dismissed with
	/// the close button rather than by choosing an action.
	/// </summary>
	public class PopupPrWaringClosingArgs
	{
		//members
		public bool RaceAnyway;
		public bool WasClose;
		public Race race;

		//constructor

		public PopupPrWaringClosingArgs (){}
	}
}
