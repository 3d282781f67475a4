/*
 * Builds a clickable race-event card: a full-height event image, plus a footer strip with a title,
 * a progress bar and a start button. One skewed mask clips both the image and the footer. The
 * constructor stores the label and campaign type, then Init builds the image and calls
 * CreateFooter. CreateFooter ends by calling UpdateCarClass, which reads racing progression from
 * the game world to fill the progress bar and, for Series campaigns, gates the start button by
 * trophy count. Parents can call SetLabel and UpdateCarClass later to refresh the card.
 */
using Game.Components.Gameplay;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System.Linq;
using System;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Racing
{
	public class RaceEntryButton : ContainerControl, IFastAccess
	{
		private BitmapBase _image;
		private SkewedMask _imageMask;
		private ContainerControl _footer;
		private LabeledProgressBar _footerProgressBar;
		private RectangleSprite _footerBg;
		private TextBase _footerTitle;
		private FancyButton _startButton;
		private TextBase _requimentsString;
		private ContainerControl _rewardContainer;
		private BitmapBase _rewardImage;

		private const float _footerTitleMargin = 80f;
		private const float _footerHeight = 265f;
		private const float _skewOffset = 150f;
		private string _label;
		private ChapterType _campaignType;
		public ChapterType CampaignType
		{
			get { return _campaignType; }
		}
		public FancyButton StartButton
		{
			get { return _startButton; }
		}
		public RaceEntryButton(string label, ChapterType campaignType)
		{
			// Both values must be stored before Init, because CreateFooter writes _label into the
			// title and UpdateCarClass branches on _campaignType.
			_label = label;
			_campaignType = campaignType;
			Init();
		}

		// Allow the parent container to set the button's label
		public void SetLabel(string label)
		{
			_footerTitle.Text = label;
		}

		/// <summary>
		/// Field initializers run before the constructor body, so this default class is already set
		/// when CreateFooter passes it to UpdateCarClass during construction.
		/// </summary>
		private CarClass _currentCarClass = Game.Data.Cars.CarClasses.Table.Where(cc => cc.CarClassID == "Street").FirstOrDefault();
		public void UpdateCarClass(CarClass carClass)
		{
			_currentCarClass = carClass;

			RacingProgression racingProgression = GameExt.GetRacingProgression(GameApplication.Instance.World);
			// Item1 becomes the progress bar's maximum and Item2 its current value; Item3 is not
			// read here.
			Tuple<int, int, float> progression = racingProgression.GetRaceRogression(carClass, _campaignType);
			// Only Series campaigns gate the start button; for other types the button's
			// interactable and mouse state stays as it was.
			if (_campaignType == ChapterType.Series)
			{
				var raceChapter = Game.Data.RaceChapters.Table.Where(rc => rc.Type == ChapterType.Series).FirstOrDefault();
				int raceIndex = racingProgression.GetLastRaceIndexUnlocked(raceChapter.RaceChapterID);
				Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> raceInformations = racingProgression.GetRaceInformations(raceChapter.Id, raceIndex);

				// The requirement comes from the last unlocked race of the first Series chapter
				// found, and the check is inclusive: with 12 trophies and 12 required the button
				// is enabled, with 11 it is disabled.
				if (racingProgression.GetNbTrophies() >= raceInformations.Item3.TrophyRequired)
				{
					_startButton.interactable = true;
					// Clearing MouseEnabled and MouseChildren together stops the button and its
					// child sprites from taking mouse events, on top of the interactable flag.
					_startButton.MouseChildren = _startButton.MouseEnabled = true;
				}
				else
				{
					_startButton.interactable = false;
					_startButton.MouseChildren = _startButton.MouseEnabled = false;
				}
			}

			_footerProgressBar.MaxValue = progression.Item1;
			_footerProgressBar.CurrentValue = progression.Item2;
		}

		private void Init()
		{
			// Bounds are set first because the image height, the footer width and the mask size
			// all read from them.
			AnchorBounds = new Rectangle(0, 0, 990, 700);

			// No container for the image since it's our root container
			_image = new BitmapBase();
			_image.Img = "Menus/assets/png/" + tle.img_event_speedcontrol;
			_image.Height = AnchorBounds.Height;
			_image.ScaleX = _image.ScaleY; // Keep the same proportions, regardless
			// No need for a container to center the image since it's our root container
			AddChild(_image);

			CreateFooter();

			// The mask is narrower than the card by the skew offset, 990 - 150 = 840. The same
			// mask is assigned to both image and footer, so they share one clipped shape.
			_imageMask = new SkewedMask((AnchorBounds.Width - _skewOffset), AnchorBounds.Height, _skewOffset);
			AddChild(_imageMask);
			_image.Mask = _imageMask;
			_footer.Mask = _imageMask;
		}
		private void CreateFooter()
		{
			_footer = new ContainerControl();
			_footer.Name = "footer";
			_footer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, _footerHeight);
			_footer.AnchorReference = AnchorReference.Parent;
			_footer.HAnchor = HorizontalAnchor.CENTER;
			_footer.VAnchor = VerticalAnchor.BOTTOM;
			AddChild(_footer);

			_footerBg = new RectangleSprite(_footer.AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black);
			_footerBg.Name = "_footerBg";
			_footerBg.Alpha = 0.5f;
			_footer.AddChild(_footerBg);

			// Footer title
			_footerTitle = new TextBase();
			_footerTitle.Name = "_footerTitle";
			_footerTitle.FontSize = 30;
			_footerTitle.Width = _footer.AnchorBounds.Width - _footerTitleMargin;
			_footerTitle.FontName = "Raleway_SemiBoldItalic";
			_footerTitle.TextColor = 0xD9E8F2;
			_footerTitle.Align = TextFormatAlign.LEFT;
			_footerTitle.VAlign = TextFormatVAlign.CENTER;
			_footerTitle.MouseEnabled = false;
			_footerTitle.Y = 55;
			_footerTitle.X = _footerTitleMargin;
			_footerTitle.Text = _label;
			_footer.AddChild(_footerTitle);

			// Event progression bar
			_footerProgressBar = new LabeledProgressBar("Menus/assets/png/" + common.img_skewed,
				"Menus/assets/png/" + common.img_skewed,
				new Rectangle(0, 0, 770, 37),
				new Rectangle(0, 0, 760, 27),
				new Ixtarex.Engine.UI.Flash.Geom.Borders(0, 11, 0, 11),
				new Ixtarex.Engine.UI.Flash.Geom.Borders(0, 11, 0, 11)
				);
			_footerProgressBar.Name = "_footerProgressBar";
			_footer.AddChild(_footerProgressBar);

			// Centers the bar within the 990-wide footer, then shifts it 37.5 further left.
			_footerProgressBar.X = _footer.AnchorBounds.Width * 0.5f - _footerProgressBar.AnchorBounds.Width * 0.5f - 37.5f;
			_footerProgressBar.Y = _footerTitleMargin;
			// This value is provisional; UpdateCarClass at the end of CreateFooter overwrites it.
			_footerProgressBar.CurrentValue = 0.5f;

			Colorize.Tint(_footerProgressBar.Fill, 0xBAFF00);
			Colorize.Tint(_footerProgressBar.Bg, 0x587786);
			// The fill rectangle is 10 smaller than the background in each dimension (760x27
			// inside 770x37), so an offset of 5 centers it.
			_footerProgressBar.Fill.X = 5;
			_footerProgressBar.Fill.Y = 5;

			// Start button
			_startButton = MenuUtils.CreateNineSliceButton(365, 70, "Menus/assets/png/" + common.btn_generique_green, "menu.BTN_RACE".LocString(), 30);

			_startButton.X = _footer.AnchorBounds.Width * 0.5f - _startButton.AnchorBounds.Width * 0.5f - 75;
			// Sits 40 above the footer's bottom edge; for a 70-high button that is Y = 265 - 70 -
			// 40 = 155.
			_startButton.Y = _footer.AnchorBounds.Height - _startButton.AnchorBounds.Height - 40;
			_footer.AddChild(_startButton);

			// Called last because UpdateCarClass writes to _startButton and _footerProgressBar,
			// which only exist from this point.
			UpdateCarClass(_currentCarClass);
		}
	}
}
