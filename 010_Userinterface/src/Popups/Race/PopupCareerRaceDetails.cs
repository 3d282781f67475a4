/*
 * Builds and runs a modal popup showing one career race: track image, all-time best, recommended
 * rating, trophy podium, blueprint rewards and a button that opens car selection. ElementsSetup
 * builds every control once with fixed pixel layout. Each Show stores the
 * CareerRaceDetailPopupArgs, and SetContent fills the race-dependent parts and creates a new
 * CarProjectDetailsView on the pop-up layer. The select-car button hides the window, opens that
 * view on the best valid owned car and wires its ready and close callbacks; closing it shows the
 * window again. Hide removes the view from the layer and reports the hidden state to the args'
 * menu interactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.HUD;
using UserInterface.Popups.Race.PopupCareerRaceDetailsComp;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups.Race
{
  class PopupCareerRaceDetails : PopupBase
  {
    /// <summary>
    /// Viewport captured once in ElementsSetup; it sizes the blocker, the window container and each
    /// car details view created in SetContent.
    /// </summary>
    Rectangle _stageBounds;

    /// <summary>
    /// Black rectangle over the whole stage at 0.5 alpha, added first so it sits behind the window.
    /// </summary>
    RectangleSprite _blocker;

    TopBarWindow _window;

    ContainerControl _leftPanelContainer;
    /// <summary>
    /// Starts at x 422 and is clipped by a mask of its own size, built in CreateRightPanel.
    /// </summary>
    ContainerControl _rightPanelUnlockedContainer;
    BitmapBase _raceImg;
    BitmapBase _miniMap;
    RecommendedPrBox _prBox;
    TextBase _bestTimeLabel;
    TextWithIcon _raceTypeLabel;
    TextBase _raceNameLabel;
    FancyButton _selectCarBtn;

    /// <summary>
    /// Laid out left to right as bronze, silver, gold; SetContent gives each the same race and its
    /// own trophy tier.
    /// </summary>
    CareerTrophyPositionView _position3;
    CareerTrophyPositionView _position2;
    CareerTrophyPositionView _position1;

    /// <summary>
    /// Three cards of the same size, stacked so each later one is shifted 10 px further up and
    /// left.
    /// </summary>
    BigBlueprint _blueprint1;
    BigBlueprint _blueprint2;
    BigBlueprint _blueprint3;

    TextBase _bpLeftLabel;
    TextBase _chapterEventBonusLabel;
    TextBase _chapterEventBonusAmount;

    /// <summary>
    /// Set by Show; SetContent, Hide and the car-selection handlers all read it, so they expect
    /// Show to have run first.
    /// </summary>
    CareerRaceDetailPopupArgs _data;

    /// <summary>
    /// Searched by GetBluePrintForRace; while it is null, that lookup returns -1.
    /// </summary>
    List<PotentialRewardForRace> _bluePrintsRewards;

    SkewedMask _bestTimeBg;
    TextBase _bestTimeTitle;

    /// <summary>
    /// A new instance is made on every SetContent and added to Root.LayerPopUps rather than to this
    /// popup, which is why Hide removes it from that layer.
    /// </summary>
    CarProjectDetailsView _carDetails;

    public PopupCareerRaceDetails()
    {
    }

    protected override void AddBaseEventListeners()
    {
      base.AddBaseEventListeners();
    }

    protected override void RemoveBaseEventListeners()
    {
      base.RemoveBaseEventListeners();
      // Pairs with the subscription made at the end of ElementsSetup.
      _window.closeButton.TouchTap -= OnClose;
    }

    public override void Hide()
    {
      // If the details view is still open when the popup hides, its callCloseDetailsOnStackEmpty
      // flag is cleared before the view leaves the pop-up layer.
      if (_carDetails != null && _carDetails.Visible)
      {
        _carDetails.callCloseDetailsOnStackEmpty = false;
      }
      Root.LayerPopUps.RemoveChild(_carDetails);
      // Tutorial controls registered under this popup's key are dropped and the view is reported
      // hidden before the base class hides the popup.
      _data.interactions.ClearRegisteredControl(Game.Tutorial.MenusTypes.MENU_POPUPCAREERRACEDETAILS_CONTROLS, null);
      _data.interactions.StateChanged(Game.Tutorial.MenusTypes.MENU_POPUPCAREERRACEDETAILS_VIEW, MenuInteractions.MenuStates.Hidden);
        base.Hide();
    }

    public override void Show(PopupData data)
    {
      base.Show(data);

      // The payload is cast with as and must be a CareerRaceDetailPopupArgs, since SetContent
      // reads its fields straight away.
      _data = data.Data as CareerRaceDetailPopupArgs;
      SetContent();
    }

    private void SetContent()
    {
      // Chapter blueprint rewards; the index from GetBluePrintForRace below selects an entry in
      // this list.
      var allBPForChapRace = _data.racingProgress.GetAllBlueprintForChapterByRace(_data.chapter);
      _raceImg.Img = "";
      _raceImg.Img = _data.race.Track.SidepanelImg;
      // Height is set again after the new image, and ScaleX is copied from ScaleY so the image
      // keeps its aspect ratio at 250 px tall.
      _raceImg.Height = 250;
      _raceImg.ScaleX = _raceImg.ScaleY;

      _raceNameLabel.Text = _data.race.Track.TrackName.LocString();
      _window.SetTitle(_data.race.Track.TrackName.LocString());
      PotentialRewardForRace rewardForRace = null;
      // Returns -1 when there is no reward list or no entry with this race's Id; only a
      // non-negative index reads the chapter list.
      int rewardForBpId = GetBluePrintForRace(_data.race);
      if (rewardForBpId != -1)
      {
        rewardForRace = allBPForChapRace[rewardForBpId];
      }

      _prBox.SetContent(_data.race.PlayerCarPPRecommended);
      _prBox.SetBgColor(0x9edf00);
      _prBox.SetLabelColor(0);

      _position1.SetContent(_data.chapter, _data.race, RaceProg.RaceTrophy.Gold);
      _position2.SetContent(_data.chapter, _data.race, RaceProg.RaceTrophy.Silver);
      _position3.SetContent(_data.chapter, _data.race, RaceProg.RaceTrophy.Bronze);

      // With no chapter progression, ?. skips GetRaceProgress and raceProg stays null. A bestTime
      // of 0 or less counts as no recorded time.
      var chap = _data.racingProgress.GetRaceProgression(_data.chapter);
      var raceProg=chap?.GetRaceProgress(_data.race.Index);
      if (raceProg != null && raceProg.bestTime>0)
      {
        _bestTimeBg.Visible = _bestTimeTitle.Visible = _bestTimeLabel.Visible = true;
        // bestTime is in milliseconds; for example, 83500 becomes a Time of 83.5 seconds before
        // GetMachineTimer formats it.
        var time = Ixtarex.Engine.Time.FromMilliseconds(raceProg.bestTime);
        _bestTimeLabel.TextColor = 0xd9e9f6;
        _bestTimeLabel.Filters = TextColors.LightBlueShadow;
        _bestTimeLabel.Text = TextUtilities.GetMachineTimer(time);
      }
      else
      {
        // This branch hides the block; the branch above shows it again on later shows of this
        // popup instance.
        _bestTimeBg.Visible = _bestTimeTitle.Visible = _bestTimeLabel.Visible = false;
      }
         
      // Covers the whole stage from its origin and starts hidden, with its own close button
      // hidden. ShowCarSelection fills it and shows it.
      _carDetails = new CarProjectDetailsView(_stageBounds.Width, _stageBounds.Height, Root.GetBridge<Bridges.PlayerProfile.PlayerProfileBridge>(), _data.interactions)
      {
        X = _stageBounds.X,
        Y = _stageBounds.Y,
        Visible = false
      };

      _carDetails.closeButton.Visible = false;
      Root.LayerPopUps.AddChild(_carDetails);
      
    }

    protected override void ElementsSetup()
    {
      base.ElementsSetup();

      // Later layout here uses this cached rectangle, not a live viewport read.
      _stageBounds = LocalViewport;

      _blocker = new RectangleSprite(_stageBounds, Color32.Black, Color32.Black, 1, -1, -1);
      _blocker.Alpha = 0.5f;
      AddChild(_blocker);

      ContainerControl container = new ContainerControl();
      // The container spans the stage below the HUD top bar. The window is anchored to its centre,
      // both horizontally and vertically.
      container.AnchorBounds = new Rectangle(0, 0, _stageBounds.Width, _stageBounds.Height - HUD.topBarHeight);
      container.X = _stageBounds.X;
      container.Y = _stageBounds.Y + HUD.topBarHeight;
      container.MouseEnabled = false;
      AddChild(container);

      // The title is a placeholder that SetContent replaces with the localized track name.
      _window = new TopBarWindow("RACE NAME", TopBarWindow.Style.MediumMenu, 0);
      _window.AnchorReference = AnchorReference.Parent;
      _window.HAnchor = HorizontalAnchor.CENTER;
      _window.VAnchor = VerticalAnchor.MIDDLE;
      container.AddChild(_window);


      // Both panels size themselves from _window.content, so they must be built after the window
      // exists.
      CreateLeftPanel();
      CreateRightPanel();

      // Removed again in RemoveBaseEventListeners.
      _window.closeButton.TouchTap += OnClose;
    }

    void CreateRightPanel()
    {
      _rightPanelUnlockedContainer = new ContainerControl();
      // The panel is 858 wide at x 422, so it overlaps the 582-wide left panel by 160 px.
      _rightPanelUnlockedContainer.AnchorBounds = new Rectangle(0f, 0f, 858, _window.content.AnchorBounds.Height);
      _rightPanelUnlockedContainer.MouseEnabled = false;
      _rightPanelUnlockedContainer.X = 422;
      _window.content.AddChild(_rightPanelUnlockedContainer);

      // The mask matches the container's size and position, so children drawn beyond 858 by the
      // content height are clipped.
      var mask = new RectangleSprite(_rightPanelUnlockedContainer.AnchorBounds.Width, _rightPanelUnlockedContainer.AnchorBounds.Height,Color32.Black,Color32.Black,1, -1, -1);
      mask.X = _rightPanelUnlockedContainer.X;
      mask.Y = _rightPanelUnlockedContainer.Y;
      _rightPanelUnlockedContainer.Mask = mask;
      _window.content.AddChild(mask);

      {
        // A 320x120 backdrop at (540, 70) behind the blueprint count label.
        var bgBpPogressRect = new RectangleSprite(new Rectangle(0, 0, 320, 120), Color32.Black, Color32.Black, 1,
          -1, -1);
        bgBpPogressRect.Alpha = 0.4f;
        bgBpPogressRect.X = 540;
        bgBpPogressRect.Y = 70;
        _rightPanelUnlockedContainer.AddChild(bgBpPogressRect);

        _bpLeftLabel = new TextBase()
        {
          Name = "_bpLeftLabel",
          FontSize = 40,
          Width = bgBpPogressRect.Width * 0.8f,
          Height = bgBpPogressRect.Height,
          AntiSpillType = AntiSpillType.None,
          FontName = "rajdhani_semibold",
          TextColor = 0xd9e9f6,
          Align = TextFormatAlign.CENTER,
          VAlign = TextFormatVAlign.MIDDLE,
          Filters = TextColors.LightBlueShadow,
          MouseEnabled = false,
          Text = "3 LEFT TO COLLECT".LocString(),
          Multiline = true
        };
        // Centres the 80%-wide label over the backdrop: 540 + (160 - 128) = 572.
        _bpLeftLabel.X = bgBpPogressRect.X +
                         (bgBpPogressRect.Width * 0.5f - _bpLeftLabel.Width * 0.5f);
        _bpLeftLabel.Y = bgBpPogressRect.Y;
        _rightPanelUnlockedContainer.AddChild(_bpLeftLabel);

        
        // The title shares the backdrop's row but sits at x 80, independent of the backdrop.
        var _objectiveTitle = new TextBase()
        {
          Name = "objectiveTitle",
          FontSize = 30,
          Width = bgBpPogressRect.Width * 0.8f,
          Height = bgBpPogressRect.Height,
          AntiSpillType = AntiSpillType.None,
          FontName = "rajdhani_semibold",
          TextColor = 0xd9e9f6,
          Align = TextFormatAlign.CENTER,
          VAlign = TextFormatVAlign.MIDDLE,
          MouseEnabled = false,
          Text = "OBJECTIVES & REWARDS".LocString(),
          Multiline = true
        };
        _objectiveTitle.X = 80;
        _objectiveTitle.Y = bgBpPogressRect.Y;
        _rightPanelUnlockedContainer.AddChild(_objectiveTitle);
      }
      var bpcontainer = new ContainerControl()
      {
        AnchorBounds = new Rectangle(0, 0, 270, 254),
        X = 280,
        Y = 20,
      };
      _rightPanelUnlockedContainer.AddChild(bpcontainer);

      // Each card is scaled to 228 px tall with its aspect ratio kept, then aligned to the
      // container's bottom-right corner. Cards added later draw on top.
      _blueprint1 = new BigBlueprint();
      _blueprint1.Height = 228;
      _blueprint1.ScaleX = _blueprint1.ScaleY;
      bpcontainer.AddChild(_blueprint1);
      _blueprint1.X = bpcontainer.AnchorBounds.Width - _blueprint1.Width;
      _blueprint1.Y = bpcontainer.AnchorBounds.Height - _blueprint1.Height;


      _blueprint2 = new BigBlueprint();
      _blueprint2.Height = 228;
      _blueprint2.ScaleX = _blueprint2.ScaleY;
      bpcontainer.AddChild(_blueprint2);
      _blueprint2.X = bpcontainer.AnchorBounds.Width - _blueprint2.Width - 10;
      _blueprint2.Y = bpcontainer.AnchorBounds.Height - _blueprint2.Height - 10;

      _blueprint3 = new BigBlueprint();
      _blueprint3.Height = 228;
      _blueprint3.ScaleX = _blueprint3.ScaleY;
      bpcontainer.AddChild(_blueprint3);

      _blueprint3.X = bpcontainer.AnchorBounds.Width - _blueprint3.Width - 20;
      _blueprint3.Y = bpcontainer.AnchorBounds.Height - _blueprint3.Height - 20;

      // All three cards get the same Cars.Table entry matched by id; FirstOrDefault yields null if
      // no entry matches.
      var testCar = Cars.Table.Where(c => c.Id == "CHEVY_CAMARO_SS").FirstOrDefault();
      _blueprint1.SetContent(testCar);
      _blueprint2.SetContent(testCar);
      _blueprint3.SetContent(testCar);

      ContainerControl podiumContainer = new ContainerControl();

      podiumContainer.Y = 150;
      _rightPanelUnlockedContainer.AddChild(podiumContainer);

      _position3 = new CareerTrophyPositionView();
      podiumContainer.AddChild(_position3);

      _position2 = new CareerTrophyPositionView();
      // Each view starts 2.5 px after the previous one's right edge, so gold ends up rightmost.
      _position2.X = _position3.AnchorBounds.Width + 2.5f;
      podiumContainer.AddChild(_position2);


      _position1 = new CareerTrophyPositionView();
      _position1.X = _position2.X + _position2.AnchorBounds.Width + 2.5f;
      podiumContainer.AddChild(_position1);

      // A 132 px strip pinned to the panel bottom: Y is the panel height minus 132.
      var bottomContainer = new ContainerControl()
      {
        AnchorBounds = new Rectangle(0, 0, _rightPanelUnlockedContainer.AnchorBounds.Width, 132),
        Y = _rightPanelUnlockedContainer.AnchorBounds.Height - (float) 132
      };
      _rightPanelUnlockedContainer.AddChild(bottomContainer);

      var leftcontainer = new ContainerControl()
      {
        AnchorBounds = new Rectangle(0, 0, 408, bottomContainer.AnchorBounds.Height),
      };
      bottomContainer.AddChild(leftcontainer);

      // The bonus box is two skewed masks of the same size stacked at Y 20: a fill at 0.1 alpha,
      // then a second with different flags and a width argument of 2.
      var eventChapterBonustRect = new SkewedMask(leftcontainer.AnchorBounds.Width, 90, 21, false, 0xa4dcef, false, 0, 0xa4dcef)
      {
        Alpha = 0.1f,
        Y = 20
      };

      leftcontainer.AddChild(eventChapterBonustRect);

      var eventChapterBonustRectLine = new SkewedMask(leftcontainer.AnchorBounds.Width, 90, 21, true, 0xa4dcef, true, 2, 0xa4dcef)
      {
        Y = 20
      };
      leftcontainer.AddChild(eventChapterBonustRectLine);

      _chapterEventBonusLabel = new TextBase()
      {
        Name = "_chapterEventBonusLabel",
        FontSize = 30,
        Width = eventChapterBonustRect.Width * 0.4f,
        Height = eventChapterBonustRect.Height * 0.9f,
        AntiSpillType = AntiSpillType.None,
        FontName = "rajdhani_semibold",
        TextColor = 0xd9e9f6,
        Align = TextFormatAlign.CENTER,
        VAlign = TextFormatVAlign.MIDDLE,
        MouseEnabled = false,
        Text = "CHAPTER X EVENT BONUS".LocString(),
        Multiline = true
      };
      // Centres the label on the midpoint of the box's left half. For a 408-wide box the label is
      // 163.2 wide and X = 102 - 81.6 = 20.4.
      _chapterEventBonusLabel.X = (eventChapterBonustRect.Width/2)*0.5f -
                                  _chapterEventBonusLabel.Width * 0.5f;
      _chapterEventBonusLabel.Y = eventChapterBonustRect.Y +
                                  (eventChapterBonustRect.Height * 0.5f - _chapterEventBonusLabel.Height * 0.5f);

      leftcontainer.AddChild(_chapterEventBonusLabel);

      var currencyIcon = new BitmapBase();
      currencyIcon.Img = "Menus/assets/png/" + tokens.token_currency_bpcurrency;
      currencyIcon.Height = eventChapterBonustRect.Height * 0.85f;
      currencyIcon.ScaleX = currencyIcon.ScaleY;
      // The icon follows the label after a 10 px gap, and the amount sits directly after the icon,
      // so moving the label shifts both.
      currencyIcon.X = _chapterEventBonusLabel.X + _chapterEventBonusLabel.Width + 10;
      currencyIcon.Y = eventChapterBonustRect.Y +
                       (eventChapterBonustRect.Height * 0.5f - currencyIcon.Height * 0.5f);
      leftcontainer.AddChild(currencyIcon);

      _chapterEventBonusAmount = new TextBase()
      {
        Name = "_chapterEventBonusLabel",
        FontSize = 50,
        Width = eventChapterBonustRect.Width * 0.35f,
        Height = eventChapterBonustRect.Height * 0.9f,
        AntiSpillType = AntiSpillType.None,
        FontName = "rajdhani_semibold",
        TextColor = 0xb8f1ff,
        Filters = TextColors.LightBlueShadow,
        Align = TextFormatAlign.CENTER,
        VAlign = TextFormatVAlign.MIDDLE,
        MouseEnabled = false,
        Text = "000",
        Multiline = false
      };
      _chapterEventBonusAmount.X = currencyIcon.X + currencyIcon.Width;
      _chapterEventBonusAmount.Y = eventChapterBonustRect.Y +
                                   (eventChapterBonustRect.Height * 0.5f - _chapterEventBonusAmount.Height * 0.5f);
      leftcontainer.AddChild(_chapterEventBonusAmount);


      // Scaled to 40 px wide with its aspect ratio kept. No position is set, so it sits at the
      // container origin.
      var maxBpIndicator = new BitmapBase();
      maxBpIndicator.Img = "Menus/assets/png/" + market.icon_add;
      maxBpIndicator.Width = 40;
      maxBpIndicator.ScaleY = maxBpIndicator.ScaleX;
      leftcontainer.AddChild(maxBpIndicator);
      var selectCarButtonMask = new SkewedMask(leftcontainer.AnchorBounds.Width + 32, 90, 21, false, 0xaff200,
        false, 0, 0xaff200);
      _selectCarBtn = MenuUtils.CreateCustomSkewedMaskButton(selectCarButtonMask,
        "menu.SELECT_CAR".LocString(), "rajdhani_semibold", 40,
        0x3a3532);
      // Placed 20 px right of the bonus box, at x 428 for a 408-wide box, and at Y 20 to line up
      // with it.
      _selectCarBtn.X = leftcontainer.X + leftcontainer.AnchorBounds.Width + 20;
      _selectCarBtn.Y = 20;
      _selectCarBtn.onClick += ShowCarSelection;
      bottomContainer.AddChild(_selectCarBtn);
    }

    void CreateLeftPanel()
    {
      _leftPanelContainer = new ContainerControl();
      // 582 wide at x 0, with the background stretched to fill it exactly.
      _leftPanelContainer.AnchorBounds = new Rectangle(0f, 0f, 582, _window.content.AnchorBounds.Height);
      _leftPanelContainer.MouseEnabled = false;
      _window.content.AddChild(_leftPanelContainer);
      var leftBg = new BitmapBase();
      leftBg.Img = "Menus/assets/png/" + common.bg_popup_side;
      leftBg.Height = _leftPanelContainer.AnchorBounds.Height;
      leftBg.Width = _leftPanelContainer.AnchorBounds.Width;
      _leftPanelContainer.AddChild(leftBg);
      _raceImg = new BitmapBase();
      // Default image shown until SetContent swaps in the track's side-panel image.
      _raceImg.Img = "Menus/assets/png/" + racing.img_forest;
      _raceImg.Height = 250;
      _raceImg.ScaleX = _raceImg.ScaleY;
      _leftPanelContainer.AddChild(_raceImg);

      // A skewed shape the size of the image, shifted 68 px left, used as the image's mask to cut
      // its edge.
      var rim = new SkewedMask(_raceImg.Width, _raceImg.Height, 54, false, 0xffffff, false, 1, 0);
      rim.X = -68;
      _leftPanelContainer.AddChild(rim);

      _raceImg.Mask = rim;

      // Best-time box at x 333. The title and time share X + 22, and the time sits one title
      // height (40) below the title.
      _bestTimeBg = new SkewedMask(176, 82, 18, false, 0xffffff, false, 1, 0);
      _bestTimeBg.X = 333;
      _bestTimeBg.Alpha = 0.30f;
      _leftPanelContainer.AddChild(_bestTimeBg);

      _bestTimeTitle = new TextBase()
      {
        Name = "bestTimeTitle",
        FontSize = 20,
        Width = 150,
        Height = 40,
        AntiSpillType = AntiSpillType.None,
        FontName = "rajdhani_semibold",
        TextColor = 0xfbfc84,
        Align = TextFormatAlign.CENTER,
        VAlign = TextFormatVAlign.MIDDLE,
        Filters = TextColors.YellowShadow,
        MouseEnabled = false,
        Text = "menu.ALL_TIME_BEST".LocString().ToLocalUpper(),
        Multiline = false
      };
      _bestTimeTitle.X = _bestTimeBg.X + 22f;
      _bestTimeTitle.Y = _bestTimeBg.Y;
      _leftPanelContainer.AddChild(_bestTimeTitle);

      _bestTimeLabel = new TextBase()
      {
        Name = "bestTimeTitle",
        FontSize = 40,
        Width = 150,
        Height = 40,
        AntiSpillType = AntiSpillType.None,
        FontName = "rajdhani_semibold",
        TextColor = 0xd9e9f6,
        Align = TextFormatAlign.CENTER,
        VAlign = TextFormatVAlign.MIDDLE,
        MouseEnabled = false,
        Text = "00:00:00",
        Multiline = false
      };
      _bestTimeLabel.X = _bestTimeBg.X + 22f;
      _bestTimeLabel.Y = _bestTimeTitle.Y+ _bestTimeTitle.Height;
      _leftPanelContainer.AddChild(_bestTimeLabel);

      var raceTypeLabelContainer =
        new RectangleSprite(new Rectangle(0, 0, 320, 40), Color32.Black, Color32.Black, 1, -1, -1);
      raceTypeLabelContainer.Y = 150;
      _leftPanelContainer.AddChild(raceTypeLabelContainer);
      _raceTypeLabel = new TextWithIcon(raceTypeLabelContainer.Width, raceTypeLabelContainer.Height,
        "rajdhani_semibold", 32,
        racing.icn_tickingclock, raceTypeLabelContainer.Height*0.6f, 10, TextFormatAlign.CENTER,
        TextFormatVAlign.MIDDLE);
      _raceTypeLabel.Name = "raceTypeLabel";
      _raceTypeLabel.MouseEnabled = false;
      // SetContent never changes this text or its icon.
      _raceTypeLabel.SetText("TICKING CLOCK");
      _raceTypeLabel.SetTextColor(0xffffff);

      _raceTypeLabel.Y = raceTypeLabelContainer.Y;
      _leftPanelContainer.AddChild(_raceTypeLabel);


      var raceName = new RectangleSprite(new Rectangle(0, 0, 350, 44), Color32.White, Color32.White, 1, -1, -1);
      // A white strip along the image's bottom edge: 250 - 44 = 206 for the 250 px image.
      raceName.Y = _raceImg.Height - raceName.Height;
      _leftPanelContainer.AddChild(raceName);
      _raceNameLabel = new TextBase()
      {
        Name = "raceNameLabel",
        FontSize = 35,
        Width = raceName.Width - 10,
        Height = raceName.Height,
        AntiSpillType = AntiSpillType.None,
        FontName = "Raleway_SemiBoldItalic",
        TextColor = 0x000000,
        Align = TextFormatAlign.CENTER,
        VAlign = TextFormatVAlign.MIDDLE,
        MouseEnabled = false,
        Text = "KAVTRA AUTODROME",
        Multiline = false
      };
      _raceNameLabel.X = 5;
      _raceNameLabel.Y = raceName.Y;
      _leftPanelContainer.AddChild(_raceNameLabel);

      _miniMap = new BitmapBase();
      _miniMap.Img = "Menus/assets/png/" + speed_control.Medium_Long_1_0_68_0_67;
      _miniMap.Height = 334;
      _miniMap.ScaleX = _miniMap.ScaleY;
      _miniMap.X = 40;
      // The minimap starts 20 px above the race image's bottom, so the two overlap.
      _miniMap.Y = _raceImg.Height - 20;
      _leftPanelContainer.AddChild(_miniMap);

      var panel = new NineSliceSprite("Menus/assets/png/" + iap.side_info_bg, 417, 115, 0, 30, 0, 0);
      // The nine-slice panel ends 20 px above the container bottom, and the rating box is centred
      // vertically inside it.
      panel.Y = _leftPanelContainer.AnchorBounds.Height - panel.Height - 20;
      panel.X = -10;
      _leftPanelContainer.AddChild(panel);

      _prBox = new RecommendedPrBox(346, 90, 28, 55);
      _prBox.X = 24;
      _prBox.Y = panel.Y + (panel.Height * 0.5f - _prBox.AnchorBounds.Height * 0.5f);
      _prBox.SetLabelsHeight(28, 32);

      _leftPanelContainer.AddChild(_prBox);
    }

    private void OnClose(object sender, TouchEventArgs touchEvent)
    {
      Hide();
    }

    /// <summary>
    /// Linear search by race Id that returns the first matching index.
    /// </summary>
    int GetBluePrintForRace(Game.Data.Race race)
    {
      if (_bluePrintsRewards == null)
        return -1;

      for (int i = 0; i < _bluePrintsRewards.Count; i++)
        if (_bluePrintsRewards[i].race.Id == race.Id)
        {
          return i;
        }

      return -1;
    }

    private void ShowCarSelection()
    {
      // The window stays hidden while car selection is open; an empty car list or CloseDetails
      // shows it again.
      _window.Visible = false;

      var playerProg = GameExt.GetPlayerProgression(GameDll.World);
      // Keeps owned cars valid for this race, campaign and progress, sorted by descending power
      // rating, so cars[0] is the strongest valid car.
      var cars = playerProg.CarInfos.Where(c => _data.race.IsValidForCar(c.Data,_data.campaign,_data.racingProgress)).OrderByDescending(c=>c.Stats.ToPowerRating()).ToList();
      if (cars.Count == 0)
      {
        _window.Visible = true;
        return;
      }

      int playerLvl = GameDll.World.GetPlayerProfile().Level;

      // This reads cars[0] only after the empty case has returned above, so at least one owned car
      // passes IsValidForCar for this race, campaign and progress.
      _carDetails.SetContent(_data.racingProgress.GetCarInfo(cars[0].Data.CarID), false, playerLvl);
      
      _carDetails.Show();

      // The ready handler unsubscribes itself on first call, so it runs once per opening.
      // CloseDetails removes the close-button handler, so it does not pile up across openings.
      _carDetails.OnReady += OnCarDetailReady;
      _carDetails.closeButton.TouchTap += CloseAll;

      // Plain assignment, so each opening replaces any earlier close-details callback.
      _carDetails.OnCloseDetails = CloseDetails;

      // Only CloseAll reports this view hidden again; the OnCloseDetails path calls CloseDetails
      // alone.
      _data.interactions.StateChanged(Game.Tutorial.MenusTypes.MENU_PARTSLIST_VIEW, MenuInteractions.MenuStates.Shown);
    }

    private void OnCarDetailReady()
    {
      _carDetails.OnReady -= OnCarDetailReady;
      // Chapter id, race index and racing mode are copied from the args into a new config, which
      // is passed on with progress, race and campaign.
      var config = new RacingConfig();
      config.chapterId = _data.chapter.RaceChapterID;
      config.raceIndex = _data.race.Index;
      config.racingMode = _data.race.RacingMode;
      _carDetails.ShowCarSelection(_data.racingProgress,  config, _data.race,_data.campaign);
    }
    private void CloseAll(object sender, TouchEventArgs touchEvent)
    {
      // Details are closed first; the tutorial is then told the parts list is hidden.
      CloseDetails();
      _data.interactions.StateChanged(Game.Tutorial.MenusTypes.MENU_PARTSLIST_VIEW, MenuInteractions.MenuStates.Hidden);
    }

    private void CloseDetails()
    {
      if (_carDetails != null)
      {
        _carDetails.closeButton.TouchTap -= CloseAll;
      }
      // The view's stack is emptied before the view hides, and then the race window is shown
      // again.
      _carDetails.EmptyStack();
      _carDetails.Hide();
      _window.Visible = true;
    }
  }
}
