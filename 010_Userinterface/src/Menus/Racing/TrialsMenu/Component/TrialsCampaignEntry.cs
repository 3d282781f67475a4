/*
 * Builds one 420 by 405 tile of a racing trials campaign list: the first chapter's image, the car
 * make and name in a footer, the trophy count and percentage, a claim bar for the completion
 * reward, a locked overlay and a notification badge. The constructor lays out every child once
 * through Init, and SetContent then fills and recolours them from the player and racing
 * progression for a given campaign. SetContent can be called again on the same tile, because it
 * sets each visibility and text itself rather than relying on the defaults from Init. The grid
 * helpers and SetRaceContent work on the two grid containers and the first chapter's race list.
 */
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Cars;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Linq;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.Racing.TrialsMenu.Component;
using UserInterface.Utilities;
using Game.Utils;

namespace UserInterface.Menus.Racing.TrialsMenu.Component
{
/// <summary>
/// Besides drawing, the tile exposes the campaign, car info, reward state and the IsCarUnlocked and
/// IsComplete flags, which SetContent fills in so that outside code can read them.
/// </summary>
public class TrialsCampaignEntry : ContainerControl, IFastAccess
{
	private RectangleSprite _bg;

	// Locked features
	private ContainerControl _lockedContainer;
	private NineSliceSprite _fgLocked;

	// Track achievement
	private ContainerControl _blackenedContainer;
	private ContainerControl _darkImageMask;

	// Trophies
	private ContainerControl _trophiesContainer;
	private TextBase _trophyPcent;
	private TextBase _trophyQuantity;
	private BitmapBase _trophyIco;

	// Rewards
	private ContainerControl _rewardsAvailableContainer;
	private ContainerControl _rewardBox;
	private TextBase _rewardAmount;
	private BitmapBase _rewardIco;

	private BitmapBase _carImage;
	private BitmapBase _checkmark;
	private TextBase _carMake;
	private TextBase _carName;

	private ContainerControl _footer;
	private Car _carData;

	private AvailableRaceNotification _notification;

	private RaceCampaign _raceCampaign;
	public RaceCampaign RaceCampaign => _raceCampaign;

	private Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo _carInfo;
	public Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo CarInfo => _carInfo;

	private Game.Components.Gameplay.MiniGames.racing.RacingProgression.MilestoneData.MilestoneState _rewardsState;
	public Game.Components.Gameplay.MiniGames.racing.RacingProgression.MilestoneData.MilestoneState RewardsState => _rewardsState;

	private const float _footerHeight = 115f;

	public bool IsCarUnlocked = false;

	/// <summary>
	/// Stays -1 unless outside code assigns it; SetContent ignores its index argument and never
	/// writes this field.
	/// </summary>
	public int Index = -1;

	public bool IsComplete = false;

	public TrialsCampaignEntry()
	{
		Init();
	}

	/// <summary>
	/// Expects the progression's car infos to hold the campaign's PlayerCarID, the car's brand to
	/// be in CarMakes.Table, and the first chapter to have at least one reward. Only
	/// ChaptersList[0] drives the image, trophies and reward, while the notification check scans
	/// all chapters.
	/// </summary>
	public void SetContent(RaceCampaign raceCampaign, int index)
	{
		_raceCampaign = raceCampaign;

		Game.Components.PlayerProfile.PlayerProgressionComponent pp = Game.Utils.Extensions.GameExt.GetPlayerProgression(Game.GameDll.World);
		_carInfo = pp.CarInfos.Where(cp => cp.Data.Id == _raceCampaign.PlayerCarID).FirstOrDefault();
		_carData = _carInfo.Data;

		_lockedContainer.Visible = !_carInfo.IsUnlocked;
		_fgLocked.Visible = !_carInfo.IsUnlocked;
		IsCarUnlocked = _carInfo.IsUnlocked;
		// The percentage label shows only for an unlocked car, and it is hidden again further down
		// when every trophy is won.
		_trophyPcent.Visible = IsCarUnlocked;

		Game.Data.Cars.CarMake carMake = Game.Data.Cars.CarMakes.Table.Where(cm => cm.Id == _carData.BrandID.Data.Id).FirstOrDefault();
		_carMake.Text = carMake.NameCaps.LocString();
		_carName.Text = _carData.ShortName.LocString().ToLocalUpper();

		_carImage.Img = "";
		_carImage.Img = _raceCampaign.ChaptersList[0].ChapterImagePath;
		// Fits the image to the tile width and copies the horizontal scale to the vertical one, so
		// the aspect ratio is kept.
		_carImage.Width = AnchorBounds.Width;
		_carImage.ScaleY = _carImage.ScaleX;

		Game.Components.Gameplay.MiniGames.racing.RacingProgression racingProgression = Game.Utils.Extensions.GameExt.GetRacingProgression(Game.GameDll.World);
		int trophiesCount = racingProgression.GetNbPotentialTrophiesForChapter(_raceCampaign.ChaptersList[0]);
		int unlockedTrophies = racingProgression.GetNbTrophiesForChapter(_raceCampaign.ChaptersList[0]);

		// Complete means every potential trophy of the first chapter is won, for example 12 of 12.
		// That case shows the checkmark and skips the dark tint below.
		IsComplete = _checkmark.Visible = (unlockedTrophies == trophiesCount);

		_trophyQuantity.Text = unlockedTrophies + "/" + trophiesCount;
		if (IsComplete)
		{
			_trophyPcent.Visible = false;
		}

		if (!IsComplete)
		{
			// Incomplete entries are darkened with black at 0.6, and their saturation then follows
			// progress. For example, 7 of 12 trophies gives a saturation of 0.583, and a complete
			// entry keeps full saturation 1.
			Colorize.Tint(_carImage, unchecked((uint)0x0), 0.6f);
		}
		Colorize.SetSaturation(_carImage, Math.Min((float)unlockedTrophies / trophiesCount, 1.0f));

		// A locked car is additionally desaturated and tinted black again at 0.35, on top of the
		// progress colouring.
		if (!IsCarUnlocked)
		{
			Colorize.Desaturate(_carImage);
			Colorize.Tint(_carImage, unchecked((uint)0x0), 0.35f);
		}

		// For example, 7 of 12 trophies gives 58.33, which is rounded and shown as "58%".
		_trophyPcent.Text = Math.Round((float)unlockedTrophies / (float)trophiesCount * 100f).ToString() + "%";
		// Places the trophy icon 5 px left of the centred count text. The label starts at X 15 and
		// is 197 wide, so its centre is at 113.5. With a text width of 60 the icon's right edge
		// lands at 78.5.
		_trophyIco.X = _trophyQuantity.X + _trophyQuantity.Width * 0.5f - _trophyQuantity.TextWidth * 0.5f - _trophyIco.Width - 5;

		_rewardsState = racingProgression.IsCompletitionRewardReadyToCLaim(_raceCampaign.ChaptersList[0]);

		Game.Utils.TokenTables.BaseTokenTable rewards = _raceCampaign.ChaptersList[0].CompletitionRewardVal.GetRewards();

		_rewardIco.Img = rewards[0].Token.ProductionWheelIcon;
		// The icon is 10 px shorter than the 60 px reward box, so it is 50 high. It keeps its
		// aspect ratio and is centred vertically at Y 5.
		_rewardIco.Height = _rewardBox.AnchorBounds.Height - 10f;
		_rewardIco.ScaleX = _rewardIco.ScaleY;
		_rewardIco.Y = _rewardBox.AnchorBounds.Height * 0.5f - _rewardIco.Height * 0.5f;
		_rewardIco.X = 10f;

		// The amount label takes the space right of the icon, with a 10 px gap.
		_rewardAmount.Width = _rewardBox.AnchorBounds.Width - _rewardIco.Width - 10f;
		_rewardAmount.Text = rewards[0].Amount.ToString();
		_rewardAmount.X = _rewardIco.X + _rewardIco.Width + 10f;

		// The claim bar appears only while the first chapter's completion reward is in the
		// Available state.
		_rewardsAvailableContainer.Visible = _rewardsState == Game.Components.Gameplay.MiniGames.racing.RacingProgression.MilestoneData.MilestoneState.Available;

		// The badge can only appear for an unlocked, incomplete car. It is shown when any race in
		// any chapter has fewer than 3 trophies and reports no invalid reason, so it is playable
		// and still worth replaying.
		if (IsCarUnlocked && !IsComplete)
		{
			bool hasTrackToPlay = raceCampaign.ChaptersList.Any(chapter => chapter.RaceList.Any(race =>
			{
				bool raceComplete = racingProgression.GetRaceProgression(chapter).GetRaceProgress(race.Index).trophiesCnt == 3;
				Race.EInvalidRaceReason raceReason = chapter.RaceList[race.Index].ValidateRequirement(chapter, racingProgression);

				return !raceComplete && raceReason == Race.EInvalidRaceReason.None;
			}));

			if (hasTrackToPlay)
			{
				_notification.Show();
			}
			else
			{
				_notification.Hide();
			}
		}
		else
		{
			_notification.Hide();
		}
	}

	/// <summary>
	/// Handler for the image's LoadingComplete event. It unsubscribes itself so it runs once per
	/// subscription, then refits the image to the tile width once its real size is known.
	/// </summary>
	private void ResizeImage(object sender, LoadingResult result)
	{
		_carImage.Image.LoadingComplete -= ResizeImage;
		_carImage.Width = AnchorBounds.Width;
		_carImage.ScaleY = _carImage.ScaleX;
	}

	/// <summary>
	/// Child order sets drawing order: the chapter image goes first so it sits under everything,
	/// and the notification goes last. CreateFooter must run before the notification is placed,
	/// because the badge is positioned from _footer.Y.
	/// </summary>
	private void Init()
	{
		AnchorBounds = new Rectangle(0, 0, 420, 405);

		_carImage = new BitmapBase(string.Empty, false, 50, 50);
		AddChild(_carImage);

		_checkmark = new BitmapBase();
		_checkmark.Img = "Menus/assets/png/" + common.checkmark;
		_checkmark.Width = 75;
		_checkmark.ScaleY = _checkmark.ScaleX;
		AddChild(_checkmark);
		// With a width of 75, the checkmark sits 15 px from the right and top edges, at X 330.
		_checkmark.X = (AnchorBounds.Width - _checkmark.Width - 15);
		_checkmark.Y = 15;

		CreateAvailableRewardsContainer();
		CreateFooter();

		// The label is 290 high, the tile height less the footer, and bottom-aligned so the
		// percentage sits just above the footer.
		_trophyPcent = new TextBase
		{
			Name = "_trophyPcent",

			FontSize = 65,
			Width = AnchorBounds.Width,
			Height = AnchorBounds.Height - _footerHeight,
			FontName = "rajdhani_semibold",
			TextColor = 0xFFFFFF,
			Align = TextFormatAlign.Center,
			VAlign = TextFormatVAlign.Bottom,
			Filters = TextColors.LightBlueShadow,
			Text = "50%",

			MouseEnabled = false
		};
		AddChild(_trophyPcent);

		CreateLockedContainer();
		_notification = _notification = new AvailableRaceNotification(60);
		_notification.X = AnchorBounds.Width - _notification.Width - 10;
		_notification.Y = _footer.Y - _notification.Height - 10;
		AddChild(_notification);
	}

	/// <summary>
	/// Builds a 50 px bar directly above the footer, at Y 240. It is hidden until SetContent finds
	/// a reward to claim.
	/// </summary>
	private void CreateAvailableRewardsContainer()
	{
		float buttonHeight = 50;
		_rewardsAvailableContainer = new ContainerControl();
		_rewardsAvailableContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, buttonHeight);
		_rewardsAvailableContainer.Y = AnchorBounds.Height - _footerHeight - _rewardsAvailableContainer.AnchorBounds.Height;

		AddChild(_rewardsAvailableContainer);

		_rewardsAvailableContainer.Visible = false;

		RectangleSprite claimButton = new RectangleSprite(_rewardsAvailableContainer.AnchorBounds);
		_rewardsAvailableContainer.AddChild(claimButton);
		claimButton.X = 1;
		Colorize.Tint(claimButton, unchecked((uint)0xBCFF00), 1f);

		TextBase claimLabel = new TextBase();
		claimLabel.Name = "tapToClaim";

		claimLabel.FontSize = 25;
		// Leaves 140 px on the right of the bar so the label does not run under the reward box.
		claimLabel.Width = _rewardsAvailableContainer.AnchorBounds.Width - 140f;
		claimLabel.Height = _rewardsAvailableContainer.AnchorBounds.Height;
		claimLabel.FontName = "rajdhani_semibold";
		claimLabel.TextColor = 0x000000;
		claimLabel.Align = TextFormatAlign.Center;
		claimLabel.VAlign = TextFormatVAlign.Bottom;

		claimLabel.MouseEnabled = false;
		claimLabel.Text = "menu.TAP_TO_CLAIM".LocString(true);

		_rewardsAvailableContainer.AddChild(claimLabel);

		_rewardBox = new ContainerControl();
		_rewardBox.AnchorBounds = new Rectangle(0, 0, 120, 60);
		_rewardBox.X = _rewardsAvailableContainer.AnchorBounds.Width - _rewardBox.AnchorBounds.Width;
		_rewardsAvailableContainer.AddChild(_rewardBox);
		// The box is 60 high in a 50 high bar, so Y is -10 and the box overhangs the bar's top
		// edge by 10 px. It is right-aligned at X 300.
		_rewardBox.Y = _rewardsAvailableContainer.AnchorBounds.Height - _rewardBox.AnchorBounds.Height;

		BitmapBase rewardBoxGlow = new BitmapBase();
		rewardBoxGlow.Img = "Menus/assets/png/" + trials.glow_reward_square;
		rewardBoxGlow.X = _rewardBox.AnchorBounds.Width * 0.5f - rewardBoxGlow.Width * 0.5f;
		rewardBoxGlow.Y = _rewardBox.AnchorBounds.Height * 0.5f - rewardBoxGlow.Height * 0.5f;
		_rewardBox.AddChild(rewardBoxGlow);

		RectangleSprite rewardBoxBg = new RectangleSprite(_rewardBox.AnchorBounds);
		_rewardBox.AddChild(rewardBoxBg);
		Colorize.Tint(rewardBoxBg, unchecked((uint)0x0C223A), 1f);

		_rewardIco = new BitmapBase();
		_rewardBox.AddChild(_rewardIco);

		_rewardAmount = new TextBase
		{
			Name = "_rewardAmount",

			FontSize = 35,
			Width = _rewardBox.AnchorBounds.Width - 20f,
			Height = _rewardBox.AnchorBounds.Height,
			FontName = "rajdhani_semibold",
			TextColor = 0xb8f1ff,
			Align = TextFormatAlign.Center,
			VAlign = TextFormatVAlign.Bottom,
			Filters = TextColors.BlueShadow,
			MouseEnabled = false,
			Text = "menu.CAR_REQUIRED".LocString()
		};
		_rewardBox.AddChild(_rewardAmount);
	}

	/// <summary>
	/// Fills _darkImageMask with 20 plain rectangles, each a fifth of its width and a quarter of
	/// its height, for a 5 by 4 grid. It then builds a centred GridLayout over that container with
	/// the same cell size. The container must have its AnchorBounds set before this runs.
	/// </summary>
	private void CreateBlackenedImageMask()
	{
		int height = 4;
		int width = 5;

		float cellWidth = _darkImageMask.AnchorBounds.Width / width;
		float cellHeight = _darkImageMask.AnchorBounds.Height / height;

		for (int i = 0; i < 20; i++)
		{
			RectangleSprite item = new RectangleSprite(new Rectangle(0, 0, cellWidth, cellHeight));
			_darkImageMask.AddChild(item);
		}

		GridLayout layout = new GridLayout
		{
			HAnchor = HorizontalAnchor.CENTER,
			VAnchor = VerticalAnchor.MIDDLE,
			CellHeight = cellHeight,
			CellWidth = cellWidth,
			Container = _darkImageMask
		};
	}

	/// <summary>
	/// Same 5 by 4 scheme as the mask, but with SmallRaceSquare children. SetRaceContent later
	/// reads these children by index, so this must run first, and there must be at least as many
	/// squares as races in the first chapter.
	/// </summary>
	private void CreateBlackenedScreen()
	{
		int height = 4;
		int width = 5;

		float cellWidth = _blackenedContainer.AnchorBounds.Width / width;
		float cellHeight = _blackenedContainer.AnchorBounds.Height / height;

		for (int i = 0; i < 20; i++)
		{
			SmallRaceSquare item = new SmallRaceSquare(cellWidth, cellHeight);
			_blackenedContainer.AddChild(item);
		}

		GridLayout layout = new GridLayout
		{
			HAnchor = HorizontalAnchor.CENTER,
			VAnchor = VerticalAnchor.MIDDLE,
			CellHeight = cellHeight,
			CellWidth = cellWidth,
			Container = _blackenedContainer
		};
	}

	/// <summary>
	/// Maps race i of the first chapter to square i. The first race blocked by a missing car or
	/// missing trophies shows the lock icon, and every square from that index on is emptied. For
	/// example, if race 3 lacks trophies, squares 3 and later are empty, square 3 shows the lock,
	/// and square 2 gets the blue state. If race 0 is blocked, square 0 gets the blue state.
	/// </summary>
	private void SetRaceContent()
	{
		int blueStateIndex = -1;
		Game.Components.Gameplay.MiniGames.racing.RacingProgression rp = Game.Utils.Extensions.GameExt.GetRacingProgression(Game.GameDll.World);

		for (int i = 0; i < _raceCampaign.ChaptersList[0].RaceList.Count; i++)
		{
			SmallRaceSquare squareControl = _blackenedContainer.GetChildAt(i) as SmallRaceSquare;

			Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg raceProgress = rp.GetRaceProgression(_raceCampaign.ChaptersList[0])?.GetRaceProgress(i);

			Race.EInvalidRaceReason reason = _raceCampaign.ChaptersList[0].RaceList[i].ValidateRequirement(_raceCampaign.ChaptersList[0], rp);

			squareControl.SetContent(raceProgress, _raceCampaign.ChaptersList[0].RaceList[i]);
			squareControl.LockedIco.Visible = false;

			if (blueStateIndex == -1 && (reason == Race.EInvalidRaceReason.MissingCar || reason == Race.EInvalidRaceReason.MissingTrophies))
			{
				blueStateIndex = i;
				squareControl.SetEmpty();
				squareControl.LockedIco.Visible = true;
			}

            // A race with all 3 trophies hides its square entirely by setting alpha to 0. A
            // missing progress record counts as 0 trophies.
            if ((raceProgress?.trophiesCnt ?? 0) != 3)
			{
				squareControl.Alpha = 1;
			}
			else
			{
				squareControl.Alpha = 0;
			}

			// Once the first blocked race has been found, this empties every later square as well,
			// whatever its own progress.
			if (blueStateIndex != -1)
			{
				squareControl.SetEmpty();
			}
		}

		if (blueStateIndex != -1)
		{
			SmallRaceSquare currentChild;

			if (blueStateIndex == 0)
			{
				currentChild = _blackenedContainer.GetChildAt(0) as SmallRaceSquare;
			}
			else
			{
				currentChild = _blackenedContainer.GetChildAt(blueStateIndex - 1) as SmallRaceSquare;
			}

			currentChild.SetBlueState();
		}
	}

	/// <summary>
	/// The overlay is 4 px wider and 3 px taller than the tile, offset by -2 and -3, so it covers
	/// the edges. The "car required" row sits 14 px above the footer, at Y 231.
	/// </summary>
	private void CreateLockedContainer()
	{
		_fgLocked = new NineSliceSprite("Menus/assets/png/" + common.square_empty_race, AnchorBounds.Width + 4, AnchorBounds.Height + 3, 0, 0, 0, 0);
		_fgLocked.Alpha = 0.6f;
		_fgLocked.X = -2;
		_fgLocked.Y = -3;
		AddChild(_fgLocked);
		_fgLocked.Visible = false;

		_lockedContainer = new ContainerControl();
		_lockedContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 45);
		_lockedContainer.X = AnchorBounds.Width * 0.5f - _lockedContainer.AnchorBounds.Width * 0.5f - 20;
		_lockedContainer.Y = AnchorBounds.Height - _lockedContainer.AnchorBounds.Height -_footerHeight - 14;
		_lockedContainer.Visible = false;
		AddChild(_lockedContainer);

		BitmapBase lockGlow = new BitmapBase();
		lockGlow.Img = "Menus/assets/png/" + amp.lock_glow;
		lockGlow.Height = _lockedContainer.AnchorBounds.Height + 15;
		lockGlow.ScaleX = lockGlow.ScaleY;
		lockGlow.Y = (_lockedContainer.AnchorBounds.Height * 0.5f) - lockGlow.Height * 0.5f + 5;
		_lockedContainer.AddChild(lockGlow);

		TextBase lockedLabel = new TextBase
		{
			Name = "lockedLabel",

			FontSize = 35,
			Width = AnchorBounds.Width - lockGlow.Width - 8,
			Height = _lockedContainer.Height,
			FontName = "rajdhani_semibold",
			TextColor = 0xb8f1ff,
			AntiSpillType = AntiSpillType.None,
			Align = TextFormatAlign.Left,
			VAlign = TextFormatVAlign.Bottom,
			Filters = TextColors.BlueShadow,
			MouseEnabled = false,
			Text = "menu.CAR_REQUIRED".LocString()
		};
		_lockedContainer.AddChild(lockedLabel);

		// The glow and label overlap by 8 px. Their combined width is used to centre the pair, and
		// the label is then placed right after the glow minus that overlap.
		float width = (lockGlow.Width - 8) + lockedLabel.TextWidth;
		lockGlow.X = _lockedContainer.AnchorBounds.Width * 0.5f - width * 0.5f;
		lockedLabel.X = lockGlow.X + lockGlow.Width - 8;
	}

	/// <summary>
	/// Builds the 115 px strip at the bottom of the tile, at Y 290. The make sits in a 223 by 50
	/// box at the top left, and the name sits in a full-width 65 px row at the bottom, at Y 50.
	/// </summary>
	private void CreateFooter()
	{
		// The footer holds its background, the car make, the car name and the trophies acquired so far
		_footer = new ContainerControl();
		_footer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, _footerHeight);
		_footer.Y = AnchorBounds.Height - _footer.AnchorBounds.Height;
		AddChild(_footer);

		BitmapBase footerImage = new BitmapBase();
		footerImage.Img = "Menus/assets/png/" + trials.footer_bg;

		_footer.AddChild(footerImage);

		ContainerControl nameMakeContainer = new ContainerControl();
		nameMakeContainer.AnchorBounds = new Rectangle(0, 0, 223, 50);
		_footer.AddChild(nameMakeContainer);

		// Section one, the car make
		_carMake = new TextBase
		{
			Name = "_carMake",

			FontSize = 40,
			Width = nameMakeContainer.AnchorBounds.Width,
			Height = nameMakeContainer.AnchorBounds.Height,
			FontName = "Raleway_SemiBoldItalic",
			TextColor = 0x05172A,
			Align = TextFormatAlign.Left,
			VAlign = TextFormatVAlign.Bottom,

			MouseEnabled = false,
			Text = "_carMake",

			X = 10,
		};

		nameMakeContainer.AddChild(_carMake);
		// end of section one

		ContainerControl modelContainer = new ContainerControl();
		modelContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 65);
		_footer.AddChild(modelContainer);
		modelContainer.Y = _footer.AnchorBounds.Height - modelContainer.AnchorBounds.Height;

		// Section two, the name of the car
		_carName = new TextBase
		{
			Name = "_carName",

			FontSize = 40,
			Width = modelContainer.AnchorBounds.Width - 10,
			Height = modelContainer.AnchorBounds.Height,
			FontName = "Raleway_SemiBoldItalic",
			TextColor = 0xFFFFFF,
			Align = TextFormatAlign.Left,
			VAlign = TextFormatVAlign.Bottom,
			
			MouseEnabled = false,
			Text = "_carName",

			X = 10
		};

		modelContainer.AddChild(_carName);

		CreateTrophies();
	}

	/// <summary>
	/// The trophy block fills the top footer area to the right of the 223 px make box, at X 224 and
	/// 197 wide. Its icon is 35 high, and SetContent later moves it horizontally next to the count
	/// text.
	/// </summary>
	private void CreateTrophies()
	{
		// The footer will also contain the info relative to the trophies
		_trophiesContainer = new ContainerControl();
		_trophiesContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width - 223, 50);
		_trophiesContainer.X = 224;
		_footer.AddChild(_trophiesContainer);

		_trophyIco = new BitmapBase();
		_trophyIco.Img = "Menus/assets/png/" + tle.img_trophy_gold;
		_trophyIco.Height = _trophiesContainer.AnchorBounds.Height - 15;
		_trophyIco.ScaleX = _trophyIco.ScaleY;
		_trophyIco.Y = _trophiesContainer.AnchorBounds.Height * 0.5f - _trophyIco.Height * 0.5f;
		_trophiesContainer.AddChild(_trophyIco);

		_trophyQuantity = new TextBase
		{
			Name = "_trophyQuantity",

			FontSize = 40,
			Width = _trophiesContainer.AnchorBounds.Width,
			Height = _trophiesContainer.AnchorBounds.Height,
			FontName = "rajdhani_semibold",
			Filters = TextColors.LightBlueShadow,
			TextColor = 0xFFFFFF,
			Align = TextFormatAlign.Center,
			VAlign = TextFormatVAlign.Bottom,

			MouseEnabled = false,
			Text = "_trophyQuantity",
			X = 15
		};
		_trophiesContainer.AddChild(_trophyQuantity);
	}
}
}
