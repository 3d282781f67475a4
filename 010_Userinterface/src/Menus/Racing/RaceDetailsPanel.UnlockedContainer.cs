/*
 * Builds the unlocked view of the race details panel and wires its start button to a callback that
 * callers supply. CreateUnlockedContainer stacks a name bar, a masked race picture with a skewed
 * race-type tag, a rewards heading, three objective rows, a recommended PR box and a start button
 * with a fading glow, placing each one from the size and position of the element above it. The
 * vertical spacing, the PR box shape and the button type all depend on _isCareer. AnchorBounds,
 * _isCareer and _rightPanelBg are read during the build, so they must be set before it runs.
 */
using sys = global::System;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Cinematic.Player;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.Graphics;
using static Ixtarex.Engine.Profiler;
using Ixtarex.Engine.Text;
using static Ixtarex.Engine.Time;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Firebase.DynamicLinks;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Data;
using Game.Engine;
using Game.Extensions;
using Game.Notifications;
using Game.Online;
using Game.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UserInterface;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus;
using UserInterface.Menus.Racing;
using UserInterface.Widgets;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing {
	internal partial class RaceDetailsPanel : ContainerControl, IFastAccess {
		/// <summary>
		/// Stores the callback run when the start button is clicked, replacing any earlier one.
		/// Passing null makes later clicks do nothing.
		/// </summary>
		internal void SetStartBtnAction(sys.Action showCarSelection)
		{
			_startBtnAction = showCarSelection;
		}
		
		/// <summary>
		/// Subscribed to _startRaceBtn.onClick in CreateUnlockedContainer. It does nothing until
		/// SetStartBtnAction has stored a non-null action.
		/// </summary>
		private void OnStartRaceBtnClicked()
		{
			if (_startBtnAction != null)
			{
				_startBtnAction();
			}
		}
		
		/// <summary>
		/// Stores the action that GoToCarCenter runs, replacing any earlier one. Passing null turns
		/// GoToCarCenter into a no-op.
		/// </summary>
		internal void SetGoToCarCenterBtnAction(sys.Action goToCarCenter)
		{
			_goToCarCenter = goToCarCenter;
		}
		
		private void GoToCarCenter()
		{
			if (_goToCarCenter != null)
			{
				_goToCarCenter();
			}
		}
		
		/// <summary>
		/// Builds the panel as a fixed sequence, because most positions are derived from elements
		/// already created above them. With the name bar at Y 5 and 70 high, the picture area
		/// starts at Y 75 and ends at Y 275. The whole container starts hidden.
		/// </summary>
		private void CreateUnlockedContainer()
		{
			_unlockedContainer = new ContainerControl();
			_unlockedContainer.Visible = false;
			_unlockedContainer.AnchorBounds = AnchorBounds;
			AddChild(_unlockedContainer);
			RectangleSprite nameBar = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, AnchorBounds.Width, 70f), Ixtarex.Engine.Color32.White, Ixtarex.Engine.Color32.White, 1f, -1f, -1f);
			nameBar.Y = 5f;
			_unlockedContainer.AddChild(nameBar);
			_raceNameLabel = new global::UserInterface.Controls.TextBase();
			_raceNameLabel.Name = "raceNameLabel";
			_raceNameLabel.FontSize = 45;
			_raceNameLabel.Width = nameBar.Width - 10f;
			_raceNameLabel.Height = nameBar.Height;
			// Both operands of the OR are the same value, so the result is AntiSpillType.None.
			_raceNameLabel.AntiSpillType = AntiSpillType.None | AntiSpillType.None;
			_raceNameLabel.FontName = "Raleway_SemiBoldItalic";
			_raceNameLabel.TextColor = 0U;
			_raceNameLabel.Align = TextFormatAlign.Center;
			_raceNameLabel.VAlign = TextFormatVAlign.Center;
			_raceNameLabel.MouseEnabled = false;
			_raceNameLabel.Text = "SCHNELLZAHN MOTORPLEX";
			_raceNameLabel.Multiline = false;
			_raceNameLabel.X = 5f;
			_raceNameLabel.Y = nameBar.Y;
			_unlockedContainer.AddChild(_raceNameLabel);
			ContainerControl pictureArea = new ContainerControl();
			pictureArea.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, AnchorBounds.Width, 200f);
			pictureArea.Y = nameBar.Y + nameBar.Height;
			_unlockedContainer.AddChild(pictureArea);
			_raceImg = new global::UserInterface.Controls.BitmapBase();
			_raceImg.Img = "Menus/assets/png/" + global::UserInterface.Assets.racing.img_forest;
			_raceImg.X = 5f;
			_raceImg.Width = AnchorBounds.Width - 10f;
			// Copies the horizontal scale of _rightPanelBg into the image's vertical scale, so
			// _rightPanelBg must already exist when this runs.
			_raceImg.ScaleY = _rightPanelBg.ScaleX;
			pictureArea.AddChild(_raceImg);
			RectangleSprite pictureMask = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, AnchorBounds.Width, 200f), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1f, -1f);
			pictureArea.AddChild(pictureMask);
			// The black rectangle clips the image to the 200-high picture area, so a taller image
			// is cut off rather than spilling below it.
			_raceImg.Mask = pictureMask;
			ContainerControl raceTypeTag = new ContainerControl();
			raceTypeTag.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, 260f, 115f);
			raceTypeTag.X = 5f;
			// Centres the tag vertically in the picture area: 200 × 0.5 − 115 × 0.5 = 42.5.
			raceTypeTag.Y = pictureArea.AnchorBounds.Height * 0.5f - raceTypeTag.AnchorBounds.Height * 0.5f;
			pictureArea.AddChild(raceTypeTag);
			// The clip is 260 × 1.3 + 22 = 360 wide. That covers the 338-wide skewed mask, which
			// is shifted left by 22, so its left edge lies outside the tag's visible area.
			RectangleSprite raceTypeClip = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, raceTypeTag.AnchorBounds.Width * 1.3f + 22f, raceTypeTag.AnchorBounds.Height), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1f, -1f);
			raceTypeTag.AddChild(raceTypeClip);
			global::UserInterface.Components.Generic.SkewedMask skewedMask = new global::UserInterface.Components.Generic.SkewedMask(raceTypeTag.AnchorBounds.Width * 1.3f, raceTypeTag.AnchorBounds.Height, 22f, false, 16777215U, false, 1, 0U);
			skewedMask.Alpha = 0.3f;
			skewedMask.X = -22f;
			raceTypeTag.AddChild(skewedMask);
			skewedMask.Mask = raceTypeClip;
			_raceTypeLabel = new global::UserInterface.Widgets.TextWithIcon(skewedMask.Width * 0.5f, skewedMask.Height * 0.5f, "rajdhani_semibold", 32, global::UserInterface.Assets.racing.icn_tickingclock, skewedMask.Height * 0.6f, 10f, TextFormatAlign.Center, TextFormatVAlign.Center, true);
			_raceTypeLabel.Name = "raceTypeLabel";
			_raceTypeLabel.MouseEnabled = false;
			_raceTypeLabel.SetText("TICKING CLOCK", 2000f);
			_raceTypeLabel.SetTextColor(16777215U);
			// Offsets the label by the icon size (60% of the mask height) plus 5, so the text and
			// icon start to the right of the skewed edge.
			_raceTypeLabel.X = skewedMask.Height * 0.6f + 5f;
			_raceTypeLabel.Y = skewedMask.Y + (skewedMask.Height - skewedMask.Height * 0.6f) * 0.5f + 10f;
			raceTypeTag.AddChild(_raceTypeLabel);
			_rewardsLabel = new global::UserInterface.Controls.TextBase();
			_rewardsLabel.Width = AnchorBounds.Width;
			_rewardsLabel.Height = 75f;
			_rewardsLabel.FontSize = 40;
			_rewardsLabel.FontName = "rajdhani_semibold";
			_rewardsLabel.TextColor = 16777215U;
			_rewardsLabel.Align = TextFormatAlign.Center;
			_rewardsLabel.VAlign = TextFormatVAlign.Center;
			_rewardsLabel.Filters = global::UserInterface.Config.TextColors.LightBlueShadow;
			_rewardsLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.REWARDS", false);
			// The rewards label is added to the panel itself rather than to _unlockedContainer, so
			// its visibility does not follow that container's.
			AddChild(_rewardsLabel);
			ContainerControl objectivesContainer = new ContainerControl();
			objectivesContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, AnchorBounds.Width - 10f, 450f);
			objectivesContainer.X = 5f;
			// The career layout leaves a larger gap below the picture. The label sits at Y 290 and
			// the objectives at Y 387, compared with 275 and 350 in the other layout.
			if (_isCareer)
			{
				_rewardsLabel.Y = pictureArea.Y + pictureArea.AnchorBounds.Height + 15f;
				objectivesContainer.Y = pictureArea.Y + pictureArea.AnchorBounds.Height + 112f;
			}
			else
			{
				_rewardsLabel.Y = pictureArea.Y + pictureArea.AnchorBounds.Height;
				objectivesContainer.Y = pictureArea.Y + pictureArea.AnchorBounds.Height + 75f;
			}
			_unlockedContainer.AddChild(objectivesContainer);
			_objective1 = new RaceDetailsPanel.ObjectiveItem(objectivesContainer.AnchorBounds.Width, 80f);
			_objective1.SetText("00:00:40");
			objectivesContainer.AddChild(_objective1);
			_objective2 = new RaceDetailsPanel.ObjectiveItem(objectivesContainer.AnchorBounds.Width, 80f);
			_objective2.SetText("00:00:35");
			// Each objective row is placed 5 below the bottom of the previous one, so the three
			// rows form a single column inside the 450-high container.
			_objective2.Y = _objective1.Y + _objective1.AnchorBounds.Height + 5f;
			objectivesContainer.AddChild(_objective2);
			_objective3 = new RaceDetailsPanel.ObjectiveItem(objectivesContainer.AnchorBounds.Width, 80f);
			_objective3.SetText("00:00:30");
			_objective3.Y = _objective2.Y + _objective2.Height + 5f;
			objectivesContainer.AddChild(_objective3);
			ContainerControl prRow = new ContainerControl();
			prRow.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, 360f, 100f);
			_unlockedContainer.AddChild(prRow);
			if (_isCareer)
			{
				// Career mode uses a box 64 narrower than the 360 row (296). It is clipped by a
				// mask offset 2 to the right, shifted 39 to the left, and centred vertically in
				// the 100-high row.
				_prBox = new global::UserInterface.Components.Generic.RecommendedPrBox(prRow.AnchorBounds.Width - 64f, prRow.AnchorBounds.Height, 25, 45);
				RectangleSprite prBoxMask = new RectangleSprite(prRow.AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 0f, -1f, -1f);
				_prBox.Mask = prBoxMask;
				prBoxMask.X = 2f;
				prRow.AddChild(_prBox);
				_prBox.X = -39f;
				_prBox.Y = prRow.AnchorBounds.Height * 0.5f - _prBox.AnchorBounds.Height * 0.5f;
			}
			else
			{
				// In the other layout the box is 16 wider than the row (376) and is centred
				// horizontally on the whole panel instead of being masked.
				_prBox = new global::UserInterface.Components.Generic.RecommendedPrBox(prRow.AnchorBounds.Width + 16f, prRow.AnchorBounds.Height, 25, 70);
				_prBox.Y = 4f;
				_prBox.X = AnchorBounds.Width * 0.5f - _prBox.AnchorBounds.Width * 0.5f;
			}
			_prBox.SetLabelsHeight(32f, 38f);
			_prBox.SetBgColor(10411776U);
			_prBox.SetLabelColor(0U);
			// In career mode this is the second AddChild of the same box to prRow.
			prRow.AddChild(_prBox);
			// Both branches pin the button 25 above the bottom of the panel. Career mode centres
			// the PR row vertically on the button, while the other layout places the row 22 above
			// the button's top edge.
			if (_isCareer)
			{
				_startRaceBtnGlow = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_glow, 330f, 147f, 60f, 75f, 60f, 75f);
				_startRaceBtn = CreateNineSliceButton(300f, 75f, "Menus/assets/png/" + common.btn_generique_green, Game.Utils.LocStringExtensions.LocString("menu.NEXT", false), 35, 0U, TextFormatAlign.Center, null, 0f, 15f);
				_startRaceBtn.X = _prBox.X + _prBox.Width - 30f;
				_startRaceBtn.Y = AnchorBounds.Height - _startRaceBtn.AnchorBounds.Height - 25f;
				prRow.Y = _startRaceBtn.Y + _startRaceBtn.AnchorBounds.Height * 0.5f - prRow.AnchorBounds.Height * 0.5f;
			}
			else
			{
				_startRaceBtnGlow = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_glow, AnchorBounds.Width - 60f, 147f, 60f, 75f, 60f, 75f);
				// This variant is wider, left-aligns its text, and carries the key-currency icon
				// next to the enter-race label.
				_startRaceBtn = CreateStarRaceNineSliceButton(AnchorBounds.Width - 60f, 75f, "Menus/assets/png/" + common.btn_generique_green, Game.Utils.LocStringExtensions.LocString("menu.ENTER_RACE", false), 35, 0U, TextFormatAlign.Left, "Menus/assets/png/" + tokens.token_currency_keys, 0f, 30f);
				_startRaceBtn.X = AnchorBounds.Width * 0.5f - _startRaceBtn.AnchorBounds.Width * 0.5f;
				_startRaceBtn.Y = AnchorBounds.Height - _startRaceBtn.AnchorBounds.Height - 25f;
				prRow.Y = _startRaceBtn.Y - prRow.AnchorBounds.Height - 22f;
			}
			// The glow is added before the button, so the button is drawn on top of it.
			_unlockedContainer.AddChild(_startRaceBtnGlow);
			_startRaceBtnGlow.Visible = true;
			_startRaceBtnGlow.Alpha = 1f;
			// Fades the glow from fully opaque to transparent over 750 with a circular ease-out,
			// then calls OnStartFadeOutComplete. The returned tween is kept in
			// _startButtonGlowAnim.
			_startButtonGlowAnim = Tween.To(_startRaceBtnGlow, 750f, new TweenProperties(new { Alpha = 0f }, 0f, new Tween.EaseDelegate(Easing.Circular.EaseOut))
			{
				OnComplete = new sys.Action<object>(OnStartFadeOutComplete)
			}, null);
			_startRaceBtn.Name = "_startRaceBtn";
			_startRaceBtn.onClick += OnStartRaceBtnClicked;
			_unlockedContainer.AddChild(_startRaceBtn);
			// The glow is centred on the button here, after the button's final X and Y have been
			// set. Moving this earlier would centre the glow on the button's unpositioned
			// coordinates.
			_startRaceBtnGlow.X = _startRaceBtn.X + _startRaceBtn.AnchorBounds.Width * 0.5f - _startRaceBtnGlow.Width * 0.5f;
			_startRaceBtnGlow.Y = _startRaceBtn.Y + _startRaceBtn.AnchorBounds.Height * 0.5f - _startRaceBtnGlow.Height * 0.5f;
		}
		
		/// <summary>
		/// Builds a button from two nine-slice copies of the same background. The first is the
		/// plain look, and the second is tinted at 0.2 strength and passed for both remaining
		/// button states. An optional label and an optional icon go into additionalContent.
		/// </summary>
		private global::UserInterface.Widgets.FancyButton CreateNineSliceButton(float width, float height, string bg, string text, int fontSize = 40, uint textColor = 3814706U, TextFormatAlign textAlign = TextFormatAlign.Center, string icon = null, float iconMargins = 0f, float textMargins = 0f)
		{
			NineSliceSprite img = new NineSliceSprite(bg, width, height, 0f, 26f, 0f, 26f);
			NineSliceSprite nineSliceSprite = new NineSliceSprite(bg, width, height, 0f, 26f, 0f, 26f);
			UserInterface.Utilities.Colorize.Tint(nineSliceSprite, 0U, 0.2f);
			global::UserInterface.Widgets.FancyButton fancyButton = new global::UserInterface.Widgets.FancyButton(img.Width, img.Height, img, nineSliceSprite, nineSliceSprite, 0f, new global::UserInterface.Widgets.FancyButton.TapAnimationParams());
			global::UserInterface.Controls.TextBase textBase = new global::UserInterface.Controls.TextBase();
			// The TextBase is always created, but it is added to the button only when the text is
			// non-empty.
			if (!sys.String.IsNullOrEmpty(text))
			{
				textBase.FontName = "rajdhani_semibold";
				textBase.TextColor = textColor;
				textBase.Align = textAlign;
				textBase.Name = "Label";
				textBase.VAlign = TextFormatVAlign.Center;
				textBase.FontSize = fontSize;
				textBase.X = textMargins;
				// The margin is applied on both sides, so a 300-wide button with a margin of 15
				// gives a 270-wide label starting at X 15.
				textBase.Width = fancyButton.AnchorBounds.Width - textMargins * 2f;
				textBase.Height = fancyButton.AnchorBounds.Height;
				textBase.Multiline = false;
				textBase.AntiSpillType = (AntiSpillType.None | AntiSpillType.None);
				textBase.HtmlText = text;
				fancyButton.additionalContent.AddChild(textBase);
			}
			if (icon != null)
			{
				// The icon is stored in _keyIconImg and _keyIconImgScale on the panel, so each
				// call with an icon overwrites the values from the previous one.
				_keyIconImg = new global::UserInterface.Controls.BitmapBase(icon, false, 50f, 50f);
				_keyIconImg.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
				_keyIconImg.Height = height - iconMargins * 2f;
				// Copies the vertical scale that the height assignment produced, so the icon keeps
				// its aspect ratio. The scale is then saved in _keyIconImgScale.
				_keyIconImg.ScaleX = _keyIconImg.ScaleY;
				_keyIconImgScale = _keyIconImg.ScaleX;
				fancyButton.additionalContent.AddChild(_keyIconImg);
				textBase.Width = width - textBase.X - _keyIconImg.Width;
				// Centred text gives up the icon's width a second time, keeping the label centred
				// clear of the icon.
				if (textAlign == TextFormatAlign.Center)
				{
					textBase.Width -= _keyIconImg.Width;
				}
				_keyIconImg.X = 135f;
				_keyIconImg.Y = -90f;
			}
			return fancyButton;
		}
	}
}
