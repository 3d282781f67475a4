/*
 * Builds one fixed-width card for a car project, with layered backgrounds, a car picture, make and
 * model text, a lock icon with a level label, and a hidden additive glow. The constructor adds
 * every child in paint order, so each later child draws over the earlier ones. Two tween callbacks
 * pass control back and forth to pulse the glow once a first tween hands off to them. DrawBitmap
 * crops a loaded image into the car sprite, and the checkbox helpers build small task markers.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Progression;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Controls;
using UserInterface.Utilities;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;

namespace UserInterface.Menus.CarCenter
{
	class CarProjectView : Control {

		/// <summary>
		/// Shared by every instance. Set it before constructing a card, because the constructor
		/// sizes AnchorBounds from it and DrawBitmap scales the car picture to it.
		/// </summary>
		public static float height { get; set; }
		public static float width { get { return _width; } }

		public int Index { get; set; }
		BitmapBase _bgImage;
		BitmapBase _glowNotif;
		Tween _glowNotifAnim;

		BitmapBase _bgUnlocked;
		BitmapBase _bgImageBlueprint;

		BitmapBase _costIco;
		Sprite _carImage;
		Textfield _carName;
		Textfield _carMakeName;

		TextBase _lockedLabel;
		Sprite _lockedContainer;

		BitmapBase _tintScreen;
		BitmapBase _titleBg;
		BitmapBase _tintScreenColor;

		BitmapBase _lockedIco;
		Sprite _checkboxContainer;

		const float _width = 500;
		const float _margins = 20;

		public CarProjectView() {
			// If the static height is still zero here, the card's bounds have zero height.
			AnchorBounds = new Rectangle(0, 0, width, height);

			MouseChildren = false;

			_bgImageBlueprint = new BitmapBase();
			_bgImageBlueprint.Img = Assets.collection.bg_blueprint;
			_bgImageBlueprint.Name = "_bgImageBlueprint";
			AddChild(_bgImageBlueprint);
			_bgImageBlueprint.Visible = false;

			_bgUnlocked = new BitmapBase();
			_bgUnlocked.Name = "_bgUnlocked";
			_bgUnlocked.Img = Assets.collection.bg_unlocked;
			AddChild(_bgUnlocked);
			_bgUnlocked.Visible = false;

			_tintScreen = new BitmapBase();
			_tintScreen.Name = "_tintScreen";
			_tintScreen.Img = Assets.collection.tinted_part;
			AddChild(_tintScreen);
			
			_tintScreenColor = new BitmapBase();
			_tintScreenColor.Name = "_tintScreenColor";
			_tintScreenColor.Img = Assets.collection.tinted_part;
			AddChild(_tintScreenColor);
			// A second copy of the tint image with Screen blending over the plain copy brightens
			// the tint where the two overlap.
			_tintScreenColor.BlendMode = BlendMode.Screen;

			_bgImage = new BitmapBase();
			_bgImage.Img = Assets.collection.bg_car_black_white;
			_bgImage.Name = "_bgImage";
			AddChild(_bgImage);

			_carImage = new Sprite();
			_carImage.Name = "_carImage";
			AddChild(_carImage);

			_titleBg = new BitmapBase();
			_titleBg.Img = Assets.collection.title_part;
			_titleBg.Name = "_titleBg";
			AddChild(_titleBg);
			_titleBg.X = 10;
			_titleBg.Y = 275;
			_titleBg.Visible = false;

			_lockedContainer = new Sprite();
			AddChild(_lockedContainer);

			_costIco = new BitmapBase ();
			_costIco.Name = "CostIco";
			AddChild (_costIco);

			// Must run after _lockedContainer is added, because it fills that container.
			CreateLockedState();

			_carMakeName = new Textfield();
			_carMakeName.Name = "carMakeName";
			_carMakeName.Height = 60;
			_carMakeName.Width = width - 40;
			_carMakeName.FontName = "Raleway_SemiBoldItalic";
			_carMakeName.Align = TextFormatAlign.Left;
			_carMakeName.VAlign = TextFormatVAlign.Center;
			_carMakeName.AntiSpillType = AntiSpillType.Expand;
			_carMakeName.TextColor = 0xB8F1FF;
			_carMakeName.FontSize = 30;
			_carMakeName.Text = "NISSAN";
			AddChild(_carMakeName);

			// CAR NAME 
			_carName = new Textfield();
			_carName.Name = "carName";
			_carName.Height = 60;
			_carName.Width = width - 90;
			_carName.FontName = "Raleway_SemiBoldItalic";
			_carName.Align = TextFormatAlign.Left;
			_carName.VAlign = TextFormatVAlign.Center;
			_carName.AntiSpillType = AntiSpillType.Expand;
			_carName.TextColor = 0xB8F1FF;
			_carName.FontSize = 40;
			_carName.Text = "VERSA";
			AddChild(_carName);

			_carName.X = _margins;
			// Pins the model name above the bottom margin of the blueprint background. For
			// example, a blueprint height of 300 and a text height of 40 give 300 - 40 - 20 = 240.
			_carName.Y = _bgImageBlueprint.Height - _carName.TextHeight - _margins;

			_carMakeName.X = 30;
			// Stacks the make name 5 units above the model name, using its own text height.
			_carMakeName.Y = _carName.Y - _carMakeName.TextHeight - 5;

			_glowNotif = new BitmapBase();
			_glowNotif.Img = Assets.collection.mfx_bg_collection;
			_glowNotif.Name = "_glowNotif";
			_glowNotif.Width = 622;
			// Copying ScaleX into ScaleY after fixing the width to 622 keeps the glow's aspect
			// ratio.
			_glowNotif.ScaleY = _glowNotif.ScaleX;
			_glowNotif.X = -45;
			_glowNotif.Y = -80;
			AddChild(_glowNotif);
			_glowNotif.BlendMode = BlendMode.Add;
			_glowNotif.Visible = false;
		}

		/// <summary>
		/// Dims the glow to half alpha, then hands off to OnFadeOutComplete. Each handoff replaces
		/// the stored tween in _glowNotifAnim, so the field always holds the tween that is running.
		/// </summary>
		void OnFadeInComplete(object sender)
		{
			_glowNotifAnim = Tween.To(_glowNotif, 550, new TweenProperties(new { Alpha = 0.5f }, 0.0f, Sine.EaseOut)
				{
					OnComplete = OnFadeOutComplete
				}, null);
		}

		/// <summary>
		/// Brightens the glow back to full alpha and chains to OnFadeInComplete, so the pulse loops
		/// until the tween is stopped.
		/// </summary>
		void OnFadeOutComplete(object sender)
		{
			_glowNotifAnim = Tween.To(_glowNotif, 550, new TweenProperties(new { Alpha = 1f }, 0.0f, Sine.EaseIn)
				{
					OnComplete = OnFadeInComplete
				}, null);
		}

		void SetCheckBoxState()
		{
			int carProjectId  = _checkboxContainer.NumChildren-1;

			// Hides every child in the checkbox row.
			for (int i = 0; i < _checkboxContainer.NumChildren; i++) {
				_checkboxContainer.GetChildAt(i).Visible = false;
			}
		}

		void CreateCheckBoxes() {
			_checkboxContainer = new Sprite();
			AddChild(_checkboxContainer);

			// Three checkboxes sit in a row, each spaced by its background width plus 10. A width
			// of 40 gives X positions of 0, 50 and 100.
			for (int i = 0; i < 3; i++) {
				var cb = new UserInterface.Components.Generic.CheckBox(Assets.collection.img_box_green, Assets.common.checkmark);
				cb.CheckedAsset.ScaleX = cb.CheckedAsset.ScaleY = 0.35f;
				cb.CheckedAsset.X = 5;
				cb.CheckedAsset.Y = -5;
				Colorize.Tint(cb.CheckedAsset, 0x00FFB2, 1);
                _checkboxContainer.AddChild(cb);
				cb.X = i * (cb.Bg.Width + 10);
			}

			// Anchors the whole row to the bottom-right corner, inside the margins.
			_checkboxContainer.X = AnchorBounds.Width - _checkboxContainer.Width - _margins;
			_checkboxContainer.Y = AnchorBounds.Height - _checkboxContainer.Height - _margins;
		}

		private void CreateLockedState()
		{
			_lockedIco = new BitmapBase();
			_lockedIco.Img = Assets.common.icon_lock;
			_lockedIco.Height = 30;
			// The height is fixed at 30 first, and ScaleX copies the resulting ScaleY so the icon
			// keeps its proportions.
			_lockedIco.ScaleX = _lockedIco.ScaleY;
			_lockedContainer.AddChild(_lockedIco);
			Colorize.Tint(_lockedIco, 0x4D5053, 1);

			// LEVEL LABEL 
			_lockedLabel = new TextBase();
			_lockedLabel.X=_margins;
			_lockedLabel.Height = 35;
			_lockedLabel.Width = width - 40;
			_lockedLabel.FontName = "rajdhani_semibold";
			_lockedLabel.Align = TextFormatAlign.Left;
			_lockedLabel.VAlign = TextFormatVAlign.Center;
			_lockedLabel.AntiSpillType = AntiSpillType.Expand;
			_lockedLabel.TextColor = 0x4D5053;
			_lockedLabel.FontSize = 35;
			_lockedLabel.Text = "lvl";
			_lockedContainer.AddChild(_lockedLabel);

			_lockedContainer.Y = 25;
		}

		private void DrawBitmap(string path) {
			BitmapData data = BitmapData.FromFile(path);
			// Falls back to the debug placeholder image when the file can't be loaded.
			if(data == null)
				data = BitmapData.FromFile("Menus/assets/png/" + Assets.debug.no_image);
			
			int dimity = 35;
			// The local "width" is really the crop height in source pixels that matches the target
			// area's aspect. For a 1000x800 image, height 300 and a bounds width of 500, the
			// target width is 465, which gives 1000 * 300 / 465 ≈ 645.
			float width = data.Width * (CarProjectView.height / (this.AnchorBounds.Width - dimity));
			// Centres the crop vertically. With the numbers above, y = (800 - 645) / 2 ≈ 77.
			float y = (data.Height - width) / 2;

			_carImage.Graphics.Clear();
			_carImage.Graphics.BeginBitmapFill(data, Matrix.Identity, false);
			_carImage.Graphics.DrawRect(new Rectangle(0, y, data.Width, width));
			_carImage.Graphics.EndFill();
			// Shifts the sprite up by the crop offset scaled to the display height, plus 15. With
			// the numbers above, this gives about -77 / 645 * 300 - 15 ≈ -51.
			_carImage.Y = -y / width * CarProjectView.height - 15;
			_carImage.Width = this.AnchorBounds.Width - dimity;
			_carImage.Height = CarProjectView.height;
			_carImage.X = dimity / 2;
		}

		/// <summary>
		/// Returns a square slot of the given size, with a check mark only when the task is
		/// completed. The caller must add the result to the display list.
		/// </summary>
		private ContainerControl CreateCheckbox(float size, ITask task)
		{
			var container = new ContainerControl();
			container.AnchorBounds = new Rectangle(0, 0, size, size);
			var bg = new BitmapBase(Assets.common.bg_slot_square, false, 50, 50);
			bg.Width = size;
			bg.Height = size;
			container.AddChild(bg);
			if (task.IsCompleted)
			{
				var checkMark = new BitmapBase(Assets.specializations.icn_completed, false, 50, 50);
				checkMark.Height = size;
				checkMark.ScaleX = checkMark.ScaleY;
				checkMark.X = 2;
				checkMark.Y = -5;
				container.AddChild(checkMark);
			}
			return container;
		}
	}
}
