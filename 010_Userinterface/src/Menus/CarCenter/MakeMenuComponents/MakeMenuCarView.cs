/*
 * Builds and fills one fixed-size tile, 455 by 410, that shows a single car. The tile has a
 * background, a car picture, a race-class badge, a performance or lock line, and a footer with
 * make name, car name and a find button. The constructor builds the whole control tree once.
 * SetContent then writes a car-info object into it, and SetCarContent switches visibility, colors
 * and picture between locked, unlocked and blueprint looks. DrawBitmap crops and scales the car
 * picture into the car area, and the IFastAccess members with cqf let the view's fields be read or
 * replaced by numeric token.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Aspects;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Menus.Racing;
using UserInterface.Assets;
using Game.Components.PlayerProfile;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Config;
using Loc = Game.Utils.LocStringExtensions;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Flash.Events;
using Game.Data.Cars;
using System.Linq;
using Game.Components.Gameplay.MiniGames.racing;
using Ixtarex.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Layout;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;
using Ixtarex.Util;
using System.Linq.Expressions;
using UserInterface.Widgets;
using ICarInfo = Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo;
using ECarInfoState = Game.Components.PlayerProfile.PlayerProgressionComponent.ECarInfoState;


namespace UserInterface.Menus.CarCenter.MakeMenuComponents {
	public class MakeMenuCarView : ContainerControl, IFastAccess {
		#region Properties

		/// <summary>
		/// Null until the first SetContent call. SetCarContent fills it from the CarMakes.Table
		/// entry whose Id matches the car's make.
		/// </summary>
		public CarMake CarMakeData { get { return _carMakeData; } }

		/// <summary>
		/// Set by SetCarContent from the Data of the car info passed to SetContent.
		/// </summary>
		public Car CarData { get { return _carData; } }

		public ICarInfo CarInfoData { get { return _carInfoData; } }

		#endregion

		#region Variables

		ContainerControl _carContainer;
		BitmapBase _progressBarAsset;
		SkewedMask _progressBarMask;
		/// <summary>
		/// Width handed to the SkewedMask that clips the progress bar image in CreateCarContainer.
		/// </summary>
		const float _progressBarMaskWidth = 310;
		ContainerControl _carContainerFooter;
		ContainerControl _lockedContainer;
		BitmapBase _lockedIco;
		TextBase _lockedLabel;
		TextBase _prValue;
		BitmapBase _bg;
		ContainerControl _timerContainer;
		TextBase _timerField;
		BitmapBase _timerIcon;
		BitmapBase _bgFullLocked;
		BitmapBase _bgLocked;
		BitmapBase _bgUnlocked;
		BitmapBase _bgImageBlueprint;
		BitmapBase _tintScreen;
		BitmapBase _tintScreenColor;
		Sprite _carImage;
		RaceClassDisplay _raceClassDisplay;
		CarMake _carMakeData;
		Car _carData;
		ICarInfo _carInfoData;
		ContainerControl _footer;
		FancyButton _findButton;
		TextBase _footerCarName;
		TextBase _footerMakeName;

		/// <summary>
		/// Both flags are public and can also be written through token 28 and token 29 of
		/// SetFastValue. The next SetContent call overwrites both of them.
		/// </summary>
		public bool IsBluePrint = false;
		public bool IsLocked = false;

		/// <summary>
		/// Shared spacing: it lifts the car image, narrows it, places the class badge at this Y and
		/// places the footer car name at this X.
		/// </summary>
		const float _carImageOffset = 20;

		/// <summary>
		/// Static, so all instances share one map. cqf builds it lazily on its first call.
		/// </summary>
		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

		#endregion

		#region Public methods

		/// <summary>
		/// Init builds every child control here, so each field exists before SetContent runs. No
		/// car data is shown until SetContent is called.
		/// </summary>
		public MakeMenuCarView() {

			Init();
		}

		/// <summary>
		/// Entry point for showing a car. Each call rebuilds the whole look from carInfo, so the
		/// same view can be reused for another car or refreshed.
		/// </summary>
		public void SetContent(ICarInfo carInfo) {

			_carInfoData = carInfo;
			// IsLocked is the inverse of carInfo.IsUnlocked. SetCarContent reads IsLocked
			// everywhere to choose between the locked and unlocked visuals. IsBluePrint is reset
			// here, and only the final else branch of SetCarContent sets it again.
			IsLocked = !carInfo.IsUnlocked;
			IsBluePrint = false;
			// Data must be set before this call, because SetCarContent reads the class, paths and
			// make from it and from _carInfoData.Data.
			SetCarContent(_carInfoData.Data);
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Works in a fixed order: class badge and lock label, then PR text, then the branch that
		/// picks the look, then backgrounds, tint, footer texts and finally the car image color.
		/// Every visual that one state changes is set again in the other state, so a reused view
		/// carries nothing over.
		/// </summary>
		private void SetCarContent(Car car) {

			_carData = car;
			_raceClassDisplay.SetClass(_carData.CarClass.ClassLetter);

			// The unlock requirement shown is the BuyQuantity of the car's unlock token, passed as
			// the argument to the localized string.
			_lockedLabel.Text = "menu.CAR_CENTER_UNLOCK_LEVEL".LocString(_carInfoData.Data.Token.UnlockToken.BuyQuantity.ToString());
			// Centers the icon-plus-label group in the locked container. For example, a width of
			// 385, an icon of 80 and text of 200 give lockWidth 290, icon X 37.5 and label X
			// 127.5.
			var lockWidth = _lockedIco.Width + _lockedLabel.TextWidth + 10;
			_lockedIco.X = _lockedContainer.Width * 0.5f - lockWidth * 0.5f - 10;
			_lockedLabel.X = _lockedIco.X + _lockedIco.Width + 10;

			// Needs the view to be on a stage, because the racing progression comes from
			// Stage.World.
			RacingProgression racProg = base.Stage.World.GetRacingProgression();
			var car_info = racProg.GetCarInfo(_carData.Id);

			// Hides the progress bar, timer, PR text and find button at the start of every call.
			// StartTimer is the only code here that shows the progress bar and timer again.
			_progressBarAsset.Visible = false;
			_timerContainer.Visible = false;
			_prValue.Visible = false;
			_findButton.Visible = false;
			// The PR text is written only when progression has info for this car. Otherwise the
			// label keeps whatever text it had before.
			if (car_info != null) {
				_prValue.Text = racProg.GetCarPR(_carData.Id, car_info.Rank).ToString() + " PR";
			}
			_bgImageBlueprint.Visible = false; 
			// Since SetContent makes IsLocked the inverse of IsUnlocked, this branch covers every
			// locked car and every unlocked car with Data. The else branch is left for an unlocked
			// car whose Data is null.
			if ((_carInfoData.IsUnlocked && _carInfoData.Data != null) || IsLocked) {
				_prValue.Visible = !IsLocked;
				_bgLocked.Visible = IsLocked;
				_bgUnlocked.Visible = !IsLocked;
				_tintScreen.Visible = !IsLocked;
				_tintScreenColor.Visible = !IsLocked;
				_findButton.Visible = !IsLocked;
				// A locked car shows its outline image, and an unlocked car shows its preview
				// image.
				if (IsLocked)
                    DrawBitmap(_carData.OutlineImagePath);
                else
                    DrawBitmap(_carData.ImagePreviewPath);
            } else {
				// RESEARCHABLE is tested before IsUnlocked, so a car in that state always gets the
				// researchable text.
				if (_carInfoData.State == ECarInfoState.RESEARCHABLE) {
					_prValue.Visible = true;
					_prValue.Text = "menu.RESEARCHABLE".LocString(false);
				} else if (_carInfoData.IsUnlocked) {
					_prValue.Visible = true;
					_prValue.Text = "menu.STAGE_COMPLETE".LocString(false);
				}
				// The blueprint look always uses the outline image and shows the blueprint
				// background on top of the tinted layers.
				DrawBitmap(_carData.OutlineImagePath);
				IsBluePrint = true;
				_bgImageBlueprint.Visible = true;
			}

			// The full locked background and the normal background are exclusive, and both follow
			// IsLocked.
			_bgFullLocked.Visible = IsLocked;
			_bg.Visible = !IsLocked;

		// The additive tint layer gets a fixed color when locked. Otherwise it gets the car's
		// MenuColor, which is stored without the leading '#' that is added here.
		if (IsLocked) {
				Colorize.Tint(_tintScreenColor,Color32.ParseHex("#1f1f1f").ToARGB());
			} else {
				Colorize.Tint(_tintScreenColor,Color32.ParseHex("#" + _carData.MenuColor).ToARGB());
			}

			// When several makes share the Id, the first one in table order is used.
			CarMake carMake = (from cm in CarMakes.Table
							   where cm.Id == _carData.CarMake.Id
							   select cm).FirstOrDefault();

			_footerMakeName.Text = carMake.NameCaps.LocString(false);
			_footerCarName.Text = _carData.ShortName.LocString(false).ToLocalUpper();

			// CarMakeData is updated only after the footer texts have been written from the same
			// lookup.
			_carMakeData = carMake;


			_lockedContainer.Visible = IsLocked;

			// The locked look desaturates the car image and tints it at 0.5 toward 0. The unlocked
			// branch sets saturation back to 1 and clears the color transform, so a view that was
			// locked before does not stay grey.
			if (IsLocked) {
				Colorize.Desaturate(_carImage);
				Colorize.Tint(_carImage, 0, 0.5f);
				_footerMakeName.TextColor = 0x4d5154;
				_footerCarName.TextColor = 0x4d5154;
			}
			else {
				Colorize.SetSaturation(_carImage, 1);
				Colorize.ClearColorTransform(_carImage);
				_footerMakeName.TextColor = 0xd9e9f6;
				_footerCarName.TextColor = 0xd9e9f6;
			}
		}

		/// <summary>
		/// Shows the progress bar and timer, which SetCarContent hides again on its next run.
		/// </summary>
		private void StartTimer() {

			_progressBarAsset.Visible = true;
			_timerContainer.Visible = true;
		}

		/// <summary>
		/// Re-runs SetContent with the stored car info, which recomputes IsLocked and the whole
		/// look.
		/// </summary>
		private void ForceRefresh() {
			SetContent(_carInfoData);
		}


		/// <summary>
		/// Fills _carImage with a centered horizontal band of the bitmap whose aspect matches the
		/// car area. It then scales that band to the car area's size.
		/// </summary>
		private void DrawBitmap(string path) {
            BitmapData _data = BitmapData.FromFile(path);
            // A missing file falls back to the debug no_image asset.
            if (_data == null)		 
				_data = BitmapData.FromFile("Menus/assets/png/" + debug.no_image);

			// An int, so offset / 2 below is integer division and gives 17.
			var offset = 35;
			// The band height is the image width times 308 / (455 - 35), about 0.733 with the
			// default bounds. A 1000 by 1000 image gives h of about 733.3 and yoffset of about
			// 133.3.
			float h =_data.Width * (_carContainer.AnchorBounds.Height / (AnchorBounds.Width - offset));
			float yoffset = (_data.Height - h) / 2;

            // Clears the previous drawing first, so repeated calls draw only one band.
            _carImage.Graphics.Clear();
            _carImage.Graphics.BeginBitmapFill(_data, Matrix.Identity, false);
			// Only the band from yoffset to yoffset + h is filled, so the parts above and below
			// are cropped away.
			_carImage.Graphics.DrawRect(new Rectangle(0,  yoffset,_data.Width, h));
            _carImage.Graphics.EndFill();

			// After the height is set to 308, the band's top sits at yoffset / h * 308, so this Y
			// moves it back to 0 and then raises it by 20. For the 1000 by 1000 example this is
			// about -56 - 20 = -76.
			_carImage.Y = -yoffset / h * _carContainer.AnchorBounds.Height - _carImageOffset; 
			// With the default bounds this is 455 - 35 - 20 = 400 wide.
			_carImage.Width = AnchorBounds.Width - offset - _carImageOffset;
            _carImage.Height = _carContainer.AnchorBounds.Height ;
			// 17 - 25 gives an X of -8.
			_carImage.X = offset / 2 - 25;
		}


		
		#endregion

		#region UI Init

		/// <summary>
		/// AnchorBounds is set first, because the backgrounds, timer and footer all size themselves
		/// from it.
		/// </summary>
		void Init() {

			AnchorBounds = new Rectangle(0, 0, 455, 410);

			// The normal background is 10 taller than the tile.
			_bg = new BitmapBase("Menus/assets/png/" + racing.bg_carselection_small_slot, false, 50, 50);
			_bg.Width = AnchorBounds.Width;
			_bg.Height = AnchorBounds.Height + 10;
			AddChild(_bg);

			// The locked background is inset by 5 on the top and left, and it is 15 narrower and
			// 10 shorter than the tile.
			_bgFullLocked = new BitmapBase("Menus/assets/png/" + racing.bg_carselection_small_lockedslot, false, 50, 50);
			_bgFullLocked.Width = AnchorBounds.Width - 15;
			_bgFullLocked.Height = AnchorBounds.Height - 10;
			_bgFullLocked.X = 5;
			_bgFullLocked.Y = 5;
			AddChild(_bgFullLocked);

			// Must run before CreateTimeContainer, because the timer's Y is computed from
			// _carContainer and _carContainerFooter.
			CreateCarContainer();

			CreateTimeContainer();

			CreateFooter();
		}
		/// <summary>
		/// Builds the timer row: an icon beside a text field, centered by AlignTimeContainer.
		/// </summary>
		void CreateTimeContainer() {
			_timerContainer = new ContainerControl();
			_timerContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 63);
			// With the default sizes this is 308 - 71 - 63 - 10 = 164, just above the car footer.
			_timerContainer.Y = _carContainer.AnchorBounds.Height - _carContainerFooter.AnchorBounds.Height - _timerContainer.AnchorBounds.Height - 10;
			AddChild(_timerContainer);

			_timerIcon = new BitmapBase();
			_timerIcon.Img = common.icn_timer;
			// The icon is 63 - 40 = 23 high. Copying ScaleY into ScaleX keeps the icon's aspect
			// ratio.
			_timerIcon.Height = _timerContainer.AnchorBounds.Height - 40;
			_timerIcon.ScaleX = _timerIcon.ScaleY;
			_timerContainer.AddChild(_timerIcon);

			_timerField = new TextBase();
			_timerField.Name = "_timerField";
			_timerField.FontSize = 40;
			_timerField.Width = _timerContainer.AnchorBounds.Width;
			_timerField.Height = _timerContainer.AnchorBounds.Height;
			_timerField.FontName = "rajdhani_semibold";
			_timerField.TextColor = 0xE7FFFF;
			_timerField.Align = TextFormatAlign.Left;
			_timerField.VAlign = TextFormatVAlign.Center;
			_timerField.Filters = TextColors.LightBlueShadow;
			_timerField.MouseEnabled = false;
			_timerField.Text = "TRIALS";
			_timerField.Y = 3;
			_timerContainer.AddChild(_timerField);
			AlignTimeContainer();
		}
		/// <summary>
		/// Centers the icon-and-text group horizontally and centers the icon vertically, 5 lower
		/// than exact center. It uses the current TextWidth, so it has to run again after the timer
		/// text changes.
		/// </summary>
		void AlignTimeContainer() {
			float width = _timerField.TextWidth + 15 + _timerIcon.Width;
			_timerIcon.X = AnchorBounds.Width * 0.5f - width * 0.5f - 15;
			_timerField.X = _timerIcon.X + _timerIcon.Width + 15;
			_timerIcon.Y = _timerContainer.AnchorBounds.Height * 0.5f - _timerIcon.Height * 0.5f + 5;
		}
		/// <summary>
		/// Child order sets the draw order from back to front: backgrounds, the two tint layers,
		/// blueprint, car image, progress bar, class badge and footer.
		/// </summary>
		void CreateCarContainer() {

			_carContainer = new ContainerControl();
			_carContainer.Name = "_carContainer";
			_carContainer.AnchorBounds = new Rectangle(0, 0, 425, 308);
			// Neither the car area nor its children take mouse input.
			_carContainer.MouseEnabled = _carContainer.MouseChildren = false;
			_carContainer.X = 25;
			AddChild(_carContainer);

			_bgUnlocked = new BitmapBase();
			_bgUnlocked.Name = "_bgUnlocked";
			_bgUnlocked.Img = "Menus/assets/png/" + collection.bg_unlocked;
			_bgUnlocked.Width = _carContainer.AnchorBounds.Width;
			_bgUnlocked.Height = _carContainer.AnchorBounds.Height;
			_carContainer.AddChild(_bgUnlocked);

			_bgLocked = new BitmapBase();
			_bgLocked.Name = "_bgLocked";
			_bgLocked.Img = "Menus/assets/png/" + collection.bg_car_black_white;
			_bgLocked.Width = _carContainer.AnchorBounds.Width;
			_bgLocked.Height = _carContainer.AnchorBounds.Height;
			_carContainer.AddChild(_bgLocked);

			_tintScreen = new BitmapBase();
			_tintScreen.Name = "_tintScreen";
			_tintScreen.Img = "Menus/assets/png/" + collection.tinted_part;
			_tintScreen.Width = _carContainer.AnchorBounds.Width;
			_tintScreen.Height = _carContainer.AnchorBounds.Height;
			_carContainer.AddChild(_tintScreen);

			_tintScreenColor = new BitmapBase();
			_tintScreenColor.Name = "_tintScreenColor";
			_tintScreenColor.Img = "Menus/assets/png/" + collection.tinted_part;
			_tintScreenColor.Width = _carContainer.AnchorBounds.Width;
			_tintScreenColor.Height = _carContainer.AnchorBounds.Height;
			_carContainer.AddChild(_tintScreenColor);
			// The Add blend mode lets the color tint set in SetCarContent brighten the layers
			// beneath it.
			_tintScreenColor.BlendMode = BlendMode.Add;

			_bgImageBlueprint = new BitmapBase();
			_bgImageBlueprint.Img = collection.bg_blueprint;
			_bgImageBlueprint.Name = "_bgImageBlueprint";
			_bgImageBlueprint.Width = _carContainer.AnchorBounds.Width;
			_bgImageBlueprint.Height = _carContainer.AnchorBounds.Height;
			_carContainer.AddChild(_bgImageBlueprint);
			// Hidden at creation. SetCarContent shows it only for the blueprint look.
			_bgImageBlueprint.Visible = false;

			_carImage = new Sprite();
			_carImage.Name = "_carImage";

			_carContainer.AddChild(_carImage);

			_progressBarAsset = new BitmapBase();
			_progressBarAsset.Img = amp.gradient_wip;
			_progressBarAsset.Width = _carContainer.AnchorBounds.Width;
			_progressBarAsset.Height = _carContainer.AnchorBounds.Height;

			_carContainer.AddChild(_progressBarAsset);

			// The mask is added as a child so that it follows the car container's position.
			_progressBarMask = new SkewedMask(_progressBarMaskWidth, 294, 67, false);
			_progressBarMask.X = 14;
			_progressBarMask.Y = 7;
			_carContainer.AddChild(_progressBarMask);

			// Once it is the mask, the progress bar image is drawn only inside the mask's shape.
			_progressBarAsset.Mask = _progressBarMask;
			
			_raceClassDisplay = new RaceClassDisplay(67, 40);
			_raceClassDisplay.X = 80;
			_raceClassDisplay.Y = _carImageOffset;
			_carContainer.AddChild(_raceClassDisplay);


			// Footer strip over the lower part of the car area. It is 71 high and its Y is 308 -
			// 71 - 7 = 230.
			_carContainerFooter = new ContainerControl();
			_carContainerFooter.AnchorBounds = new Rectangle(0, 0, 385, 71);
			_carContainer.AddChild(_carContainerFooter);
			_carContainerFooter.X = 6;
			_carContainerFooter.Y = _carContainer.AnchorBounds.Height - _carContainerFooter.AnchorBounds.Height - 7;

			// The backdrop mask is 385 - 15 - 21 = 349 wide, drawn at 0.7 alpha behind the footer
			// texts.
			int offset = 15;
			SkewedMask mask = new SkewedMask(_carContainerFooter.AnchorBounds.Width - offset - 21,
								   _carContainerFooter.AnchorBounds.Height,
								   offset, false);
			mask.Alpha = 0.7f;

			_carContainerFooter.AddChild(mask);

			// Must come after the footer and its backdrop exist, because the locked container
			// takes its size from the footer. Adding it before _prValue puts the PR text above it.
			CreateLockedContainer();

			// Right-aligned across the full footer width. SetCarContent switches its text between
			// the PR value, researchable and stage-complete.
			_prValue = new TextBase();
			_prValue.Name = "_prValue";
			_prValue.FontSize = 40;
			_prValue.Width = _carContainerFooter.AnchorBounds.Width;
			_prValue.Height = _carContainerFooter.AnchorBounds.Height;
			_prValue.FontName = "rajdhani_semibold";
			_prValue.TextColor = _prValue.TextColor = 0xB8F1FF;
			_prValue.Filters = UserInterface.Config.TextColors.BlueShadow;
			_prValue.Align = TextFormatAlign.Right;
			_prValue.VAlign = TextFormatVAlign.Center;
			_prValue.MouseEnabled = false;
			_prValue.Text = "TRIALS";
			
			_carContainerFooter.AddChild(_prValue);
		}

		/// <summary>
		/// Holds the lock icon and label that SetCarContent centers and shows only when the car is
		/// locked.
		/// </summary>
		void CreateLockedContainer() {
			_lockedContainer = new ContainerControl();
			_lockedContainer.Name = "LockedContainer";
			_lockedContainer.AnchorBounds = new Rectangle(0, 0, _carContainerFooter.AnchorBounds.Width, _carContainerFooter.AnchorBounds.Height);
			_carContainerFooter.AddChild(_lockedContainer);

			_lockedIco = new BitmapBase();
			_lockedIco.Img = "Menus/assets/png/" + amp.lock_glow;
			// The icon is 71 + 15 = 86 high, taller than the container.
			_lockedIco.Height = _lockedContainer.AnchorBounds.Height + 15;
			_lockedIco.ScaleX = _lockedIco.ScaleY;
			_lockedContainer.AddChild(_lockedIco);

			_lockedLabel = new TextBase();
			_lockedLabel.Name = "_lockedLabel";
			_lockedLabel.FontSize = 40;
			_lockedLabel.Width = _lockedContainer.AnchorBounds.Width;
			_lockedLabel.Height = _lockedContainer.AnchorBounds.Height;
			_lockedLabel.FontName = "rajdhani_semibold";
			_lockedLabel.TextColor = 0xB8F1FF;
			_lockedLabel.Filters = UserInterface.Config.TextColors.BlueShadow;
			_lockedLabel.Align = TextFormatAlign.Left;
			_lockedLabel.VAlign = TextFormatVAlign.Center;
			_lockedLabel.MouseEnabled = false;
			_lockedLabel.Text = "TRIALS";
			_lockedContainer.AddChild(_lockedLabel);

			// Centering the taller icon puts it at Y -7.5, so it overhangs the container equally
			// above and below.
			_lockedIco.Y = _lockedContainer.AnchorBounds.Height * 0.5f - _lockedIco.Height * 0.5f;
		}

		/// <summary>
		/// The footer is anchored to the bottom-left of the parent and holds the make name, car
		/// name and find button.
		/// </summary>
		void CreateFooter() {
			_footer = new ContainerControl();
			_footer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width - 0, 90);
			_footer.AnchorReference = AnchorReference.Parent;
			_footer.HAnchor = HorizontalAnchor.Left;
			_footer.VAnchor = VerticalAnchor.Bottom;
			_footer.Padding = new Borders(0, 0, 12, 8);
			AddChild(_footer);

			_footerMakeName = new TextBase();
			_footerMakeName.Name = "_footerMakeName";
			_footerMakeName.FontSize = 25;
			_footerMakeName.Width = AnchorBounds.Width;
			_footerMakeName.FontName = "Raleway_SemiBoldItalic";
			_footerMakeName.TextColor = 0xd9e9f6;
			_footerMakeName.Align = TextFormatAlign.Left;
			_footerMakeName.VAlign = TextFormatVAlign.Center;
			_footerMakeName.MouseEnabled = false;
			_footerMakeName.Text = "TRIALS";
			_footerMakeName.X = 30;
			_footerMakeName.Y = 30;
			_footer.AddChild(_footerMakeName);

			_footerCarName = new TextBase();
			_footerCarName.Name = "_footerCarName";
			_footerCarName.FontSize = 30;
			_footerCarName.Width = AnchorBounds.Width - 130;
			_footerCarName.FontName = "Raleway_SemiBoldItalic";
			_footerCarName.TextColor = 0xd9e9f6;
			_footerCarName.Align = TextFormatAlign.Left;
			_footerCarName.VAlign = TextFormatVAlign.Center;
			_footerCarName.AntiSpillType = AntiSpillType.None;
			_footerCarName.Text = "FERRARI ITALIA";
			_footerCarName.MouseEnabled = false;
			_footerCarName.X = _carImageOffset;
			// Positioned under the make name using the TextHeight measured at creation. Later text
			// changes do not move it.
			_footerCarName.Y = _footerMakeName.Y + _footerMakeName.TextHeight + 5;
			_footer.AddChild(_footerCarName);

			// The button sits 75 in from the footer's right edge.
			_findButton = MenuUtils.CreateFinderButton(100);
			_findButton.X = _footer.AnchorBounds.Width - _findButton.AnchorBounds.Width - 75;
			_findButton.Y = 10;
			// The tap handler reads _carData, so it expects SetContent to have run before the
			// button is tapped.
			_findButton.TouchTap += OnFindButton;
			_footer.AddChild(_findButton);

		}
		/// <summary>
		/// Passes the shown car's token to MenuUtils.RedirectFromToken together with this view's
		/// Stage.
		/// </summary>
		void OnFindButton(object sender, TouchEventArgs touchEvent) {
			MenuUtils.RedirectFromToken(_carData.Token, Stage, false);
		}


		#region IFastAccess implementation

		/// <summary>
		/// A nonzero level passes the write to the base class one level up, with the level reduced
		/// by one. At level 0 the token picks a field.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value) {
			if (level != 0) {
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}

			// Tokens 30 to 32 are the read-only properties, so writes to them are ignored. Each
			// value is cast to its field's type, so a value of another type makes the cast throw.
			switch (token) {
				case 30:
					{
						break;
					}
				case 31:
					{
						break;
					}
				case 32:
					{
						break;
					}
				case 1:
					{
						_carContainer = (ContainerControl)value;
						break;
					}
				case 2:
					{
						_progressBarAsset = (BitmapBase)value; 
						break;
					}
				case 3:
					{
						_progressBarMask = (SkewedMask)value; 
						break;
					}
				case 4:
					{
						_carContainerFooter = (ContainerControl)value; 
						break;
					}
				case 5:
					{
						_lockedContainer = (ContainerControl)value; 
						break;
					}
				case 6:
					{
						_lockedIco = (BitmapBase)value; 
						break;
					}
				case 7:
					{
						_lockedLabel = (TextBase)value; 
						break;
					}
				case 8:
					{
						_prValue = (TextBase)value; 
						break;
					}
				case 9:
					{
						_bg = (BitmapBase)value; 
						break;
					}
				case 10:
					{
						_timerContainer = (ContainerControl)value; 
						break;
					}
				case 11:
					{
						_timerField = (TextBase)value; 
						break;
					}
				case 12:
					{
						_timerIcon = (BitmapBase)value; 
						break;
					}
				case 13:
					{
						_bgFullLocked = (BitmapBase)value; 
						break;
					}
				case 14:
					{
						_bgLocked = (BitmapBase)value; 
						break;
					}
				case 15:
					{
						_bgUnlocked = (BitmapBase)value; 
						break;
					}
				case 16:
					{
						_bgImageBlueprint = (BitmapBase)value; 
						break;
					}
				case 17:
					{
						_tintScreen = (BitmapBase)value; 
						break;
					}
				case 18:
					{
						_tintScreenColor = (BitmapBase)value; 
						break;
					}
				case 19:
					{
						_carImage = (Sprite)value; 
						break;
					}
				case 20:
					{
						_raceClassDisplay = (RaceClassDisplay)value; 
						break;
					}
				case 21:
					{
						_carMakeData = (CarMake)value; 
						break;
					}
				case 22:
					{
						_carData = (Car)value; 
						break;
					}
				case 23:
					{
						_carInfoData = (ICarInfo)value; 
						break;
					}
				case 24:
					{
						_footer = (ContainerControl)value; 
						break;
					}
				case 25:
					{
						_findButton = (FancyButton)value; 
						break;
					}
				case 26:
					{
						_footerCarName = (TextBase)value; 
						break;
					}
				case 27:
					{
						_footerMakeName = (TextBase)value; 
						break;
					}
				case 28:
					{
						IsBluePrint = (bool)value; 
						break;
					}
				case 29:
					{
						IsLocked = (bool)value; 
						break;
					}
				// A token that is not mapped at this level throws FastAccessException.
				default:
					{
						throw new FastAccessException(token);
					}
			}
		}

		/// <summary>
		/// Mirrors SetFastValue. Level 0 reads this class's fields and properties by token, and
		/// higher levels go to the base class with the level reduced by one.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level) {
			object result;
			if (level != 0) {
				result = base.GetFastValueAtLevel(token, level - 1);
				return result;
			}
			
			switch (token) {
				// Tokens 30 to 32 return the public properties, which give the same objects as
				// tokens 21 to 23.
				case 30:
					{
						result = CarMakeData; 
						break;
					}
				case 31:
					{
						result = CarData; 
						break;
					}
				case 32:
					{
						result = CarInfoData; 
						break;
					}
				case 1:
					{
						result = _carContainer; 
						break;
					}
				case 2:
					{
						result = _progressBarAsset; 
						break;
					}
				case 3:
					{
						result = _progressBarMask; 
						break;
					}
				case 4:
					{
						result = _carContainerFooter; 
						break;
					}
				case 5:
					{
						result = _lockedContainer; 
						break;
					}
				case 6:
					{
						result = _lockedIco; 
						break;
					}
				case 7:
					{
						result = _lockedLabel; 
						break;
					}
				case 8:
					{
						result = _prValue; 
						break;
					}
				case 9:
					{
						result = _bg; 
						break;
					}
				case 10:
					{
						result = _timerContainer; 
						break;
					}
				case 11:
					{
						result = _timerField; 
						break;
					}
				case 12:
					{
						result = _timerIcon; 
						break;
					}
				case 13:
					{
						result = _bgFullLocked; 
						break;
					}
				case 14:
					{
						result = _bgLocked; 
						break;
					}
				case 15:
					{
						result = _bgUnlocked; 
						break;
					}
				case 16:
					{
						result = _bgImageBlueprint; 
						break;
					}
				case 17:
					{
						result = _tintScreen; 
						break;
					}
				case 18:
					{
						result = _tintScreenColor; 
						break;
					}
				case 19:
					{
						result = _carImage; 
						break;
					}
				case 20:
					{
						result = _raceClassDisplay; 
						break;
					}
				case 21:
					{
						result = _carMakeData; 
						break;
					}
				case 22:
					{
						result = _carData; 
						break;
					}
				case 23:
					{
						result = _carInfoData; 
						break;
					}
				case 24:
					{
						result = _footer; 
						break;
					}
				case 25:
					{
						result = _findButton; 
						break;
					}
				case 26:
					{
						result = _footerCarName; 
						break;
					}
				case 27:
					{
						result = _footerMakeName; 
						break;
					}
				case 28:
					{
						result = IsBluePrint; 
						break;
					}
				case 29:
					{
						result = IsLocked; 
						break;
					}
				default:
					{
						throw new FastAccessException(token);
					}
			}

			return result;
		}
		
		/// <summary>
		/// Synchronized on a static method locks the type, so only one thread can build or read the
		/// shared map at a time.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static new int cqf(FastTokenKey fastTokenKey, int level) {
			// Built once with all 32 names of this class, mapped to tokens 1 to 32.
			if (__FastAccessMap == null) {
				__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(32)
				{
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_carContainer")] = 1,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_progressBarAsset")] = 2,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_progressBarMask")] = 3,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_carContainerFooter")] = 4,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_lockedContainer")] = 5,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_lockedIco")] = 6,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_lockedLabel")] = 7,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_prValue")] = 8,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_bg")] = 9,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_timerContainer")] = 10,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_timerField")] = 11,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_timerIcon")] = 12,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_bgFullLocked")] = 13,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_bgLocked")] = 14,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_bgUnlocked")] = 15,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_bgImageBlueprint")] = 16,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_tintScreen")] = 17,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_tintScreenColor")] = 18,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_carImage")] = 19,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_raceClassDisplay")] = 20,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_carMakeData")] = 21,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_carData")] = 22,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_carInfoData")] = 23,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_footer")] = 24,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_findButton")] = 25,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_footerCarName")] = 26,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "_footerMakeName")] = 27,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "IsBluePrint")] = 28,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "IsLocked")] = 29,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "CarMakeData")] = 30,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "CarData")] = 31,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuCarView", "CarInfoData")] = 32,
				};
			}

			int result2;
			// A name that is not in this class is looked up in ContainerControl one level higher.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out result2)) {
				result2 = Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			} else {
				// The level goes into the bits from 24 up. For example, _prValue at level 1 gives
				// 8 | (1 << 24) = 16777224.
				result2 |= level << 24;
			}

			return result2;
		}
		#endregion
		#endregion
	}
}
