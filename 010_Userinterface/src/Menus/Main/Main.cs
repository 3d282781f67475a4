/*
 * Loading screen shown while the game connects. It holds a splash image, a logo for the current
 * language, a status bar near the bottom and a spinning tyre icon. Init must run first, because it
 * builds every element. The status text set by OnPush and by RootLoading connection events goes
 * into the bar that Init creates. OnResize repeats the Init layout whenever the viewport changes,
 * and Advance turns the spinner on every frame.
 */
using Ixtarex.Engine;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Menus.Chat;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System;
using Game.UI;
using Game.Utils;
using System.Linq;
using EngineOnline;
using Game.Social;

namespace UserInterface.Menus.Main
{
	public class Main : MenuBase
	{
		private TextBase _loadText;
		private Sprite _loadBtnBackground;
		BitmapBase _spinnerAsset;
		float _rotationIncrement = 4;
		/// <summary>
		/// Time of the most recent status text change, written by SetText.
		/// </summary>
		DateTime? prev_load_step_timestamp = null;
		BitmapBase _splashScreen;
		BitmapBase _logo;
		public Main()
		{
			Name = "menu_main";
			NeedsAdvance = true;
		}

		/// <summary>
		/// Places a 64-pixel bar two bar heights above the viewport bottom. With a viewport at Y 0
		/// and height 1080, the bar spans 952 to 1016. The label is centred over the whole bar.
		/// </summary>
		private TextBase AddSplashButton(string locName, string buttonName)
		{
			_loadBtnBackground = Draw.DrawRectangle(LocalViewport.Width, 64, 0x171B3F, null);
			_loadBtnBackground.X = LocalViewport.X;
			_loadBtnBackground.Y = LocalViewport.Y + LocalViewport.Height - _loadBtnBackground.Height * 2;
			_loadBtnBackground.Alpha = 0.8f;
			AddChild(_loadBtnBackground);

			var textBtn = new TextBase();
			textBtn.FontSize = 32;
			textBtn.Text = Stage.World.GetLocalization().FormatString(locName, true);
			textBtn.Name = buttonName;
			textBtn.X = LocalViewport.X;
			textBtn.Y = _loadBtnBackground.Y;
			textBtn.Height = _loadBtnBackground.Height;
			textBtn.Width = LocalViewport.Width;
			textBtn.Align = TextFormatAlign.Center;
			textBtn.VAlign = TextFormatVAlign.Middle;
			textBtn.TextColor = 0xffffffff;
			AddChild(textBtn);
			textBtn.DebugShowBounds = false;
			return textBtn;
		}

		/// <summary>
		/// Falls back to the English logo for any other language, and also when World is null,
		/// because the null-conditional chain then yields no language.
		/// </summary>
		private string GetLogoImage()
		{

			var language = Game.GameDll.World?.GetLocalization().Culture.Language;

			if (language == LanguageInfo.Korean)
			{
				return Assets._splashscreen.KR_Wide_Color;
			}
			else if (language == LanguageInfo.ChineseSimplifiedMandarin)
			{
				return Assets._splashscreen.SC_Wide_Color;
			}
			else if (language == LanguageInfo.ChineseTraditionalCantonese)
			{
				return Assets._splashscreen.TC_Wide_Color;
			}

			return Assets._splashscreen.EN_Wide_color;
		}

		protected override void Init()
		{
			base.Init();

			Rectangle area = LocalViewport;

			_splashScreen = new BitmapBase(Assets._splashscreen.splashScreen_default);
			_splashScreen.Name = "splash";
			_splashScreen.Width = area.Width;
			// Height is set from the width, so the splash stays square and is centred. On a wide
			// viewport it overflows above and below.
			_splashScreen.Height = area.Width;
			_splashScreen.X = area.X + (area.Width - _splashScreen.Width) / 2f;
			_splashScreen.Y = area.Y + (area.Height - _splashScreen.Height) / 2f;
			AddChild(_splashScreen);

			_logo = new BitmapBase(GetLogoImage());
			AddChild(_logo);
			RefreshLogo();

			// The bar must exist before RefreshSpinner, which positions the spinner from the bar's
			// Y and height.
			_loadText = AddSplashButton("//", "load_status");

			//spinner
			_spinnerAsset = new BitmapBase("Menus/assets/png/" + Assets.common.tyre_loading);
			_spinnerAsset.Size = new Vector2(88, 88);
			// Centring the pivot lets RotationZ turn the icon in place.
			_spinnerAsset.NormalizedPivot = new Vector2(0.5f, 0.5f);
			AddChild(_spinnerAsset);
			RefreshSpinner();

		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);

			// The status text arrives as the push parameter when the menu opens.
			SetText(e.Param as string);
		}

		protected override void Destroy()
		{
			SetText("");
			base.Destroy();
			Root.PromptManager.CloseAllPrompts();
		}

		/// <summary>
		/// Connection updates are followed only while this menu is focused and only when the root
		/// is a RootLoading. The matching removal happens before the base unregisters.
		/// </summary>
		protected override void RegisterFocusedListeners()
		{
			base.RegisterFocusedListeners();
			if (Root is RootLoading loadingRoot)
			{
				loadingRoot.ConnectionStatus += OnConnectionStatusEvent;
			}
		}

		protected override void UnregisterFocusedListeners()
		{

			if (Root is RootLoading loadingRoot)
			{
				loadingRoot.ConnectionStatus -= OnConnectionStatusEvent;
			}
			base.UnregisterFocusedListeners();
		}

		public void OnConnectionStatusEvent(object sender, RootLoading.ConnectionStatusEventArgs args)
		{
			SetText(args.Status);
		}

		private void SetText(string text)
		{ 
			var now = DateTime.UtcNow; 
			prev_load_step_timestamp = now;
			// Displayed in upper case via ToLocalUpper.
			_loadText.Text = text.ToLocalUpper();
		}

		private void RefreshLogo()
		{
			// Scale follows viewport height over 2048, clamped to 0.7–1. A height of 1080 gives
			// 0.53, raised to 0.7, and 2160 gives 1.05, capped at 1.
			_logo.ScaleY = _logo.ScaleX = Math.Min(1f, Math.Max(0.7f, LocalViewport.Height / 2048f));

			// Centres the logo horizontally, with its middle at 15% of the viewport height.
			_logo.Y = LocalViewport.Y + LocalViewport.Height * 0.15f - _logo.Height * 0.5f;
			_logo.X = LocalViewport.X + (LocalViewport.Width) * 0.5f - _logo.Width * 0.5f;
		}

		private void RefreshSpinner()
		{
			// Right-aligns the spinner, inset by one bar height. It corrects for the gap between
			// LocalBounds and Width so the spinner does not jump as it rotates.
			_spinnerAsset.X = LocalViewport.X + LocalViewport.Width - _spinnerAsset.Width - (_spinnerAsset.LocalBounds.Width - _spinnerAsset.Width) * 0.5f - _loadBtnBackground.Height;
			// Centres the spinner vertically within the status bar.
			_spinnerAsset.Y = _loadBtnBackground.Y + _loadBtnBackground.Height * 0.5f - _spinnerAsset.LocalBounds.Width * 0.5f;

		}

		protected override void OnFocusIn(object sender, System.EventArgs e)
		{
		}

		protected override void OnFocusOut(object sender, System.EventArgs e)
		{
		}

		protected override void OnResize(object sender, System.EventArgs e)
		{
			base.OnResize(sender, e);

			Rectangle area = LocalViewport;

			_splashScreen.Width = area.Width;
			// Same square sizing and centring as in Init.
			_splashScreen.Height = area.Width;
			_splashScreen.X = area.X + (area.Width - _splashScreen.Width) / 2f;
			_splashScreen.Y = area.Y + (area.Height - _splashScreen.Height) / 2f;

			_loadBtnBackground.Width = LocalViewport.Width;
			_loadBtnBackground.X = LocalViewport.X;
			_loadBtnBackground.Y = LocalViewport.Y + LocalViewport.Height - _loadBtnBackground.Height * 2;

			_loadText.Width = LocalViewport.Width;
			_loadText.X = LocalViewport.X;
			_loadText.Y = _loadBtnBackground.Y;

			RefreshLogo();
			RefreshSpinner();

		}

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			// Re-requests advancing every frame so the spinner keeps turning.
			NeedsAdvance = true;
			if (_spinnerAsset != null)
			{
				// Adds 4 degrees-units per call regardless of dt, so the spin speed follows the
				// frame rate.
				_spinnerAsset.RotationZ += _rotationIncrement;
			}
		}
	}
}
