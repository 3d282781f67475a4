/*
 * Builds one career-race tile, entirely in the constructor, from stacked backgrounds, icons and
 * labels that callers then fill and toggle. SetContent has to run first, because the Locked
 * setter, the deselect branch of Selected, setRaceType and the completed branch of SetRaceProgress
 * all read _data and would throw on null. Locked and Selected share one background rule: a zero
 * entry cost shows the tutorial background, any other cost shows the normal one, and either
 * appears only while unlocked. A selection hides all of these in favour of the selected
 * background. SetLockStatus turns a reason into lock state and condition text, SetRaceProgress
 * swaps empty trophies for filled ones, and SetBluePrint shows a reward badge while more can be
 * earned.
 */
using System.Collections.Generic;
using Flash=Ixtarex.Engine.UI.Flash;
using Controls=Ixtarex.Engine.UI.Controls;
using GamePlay=Game.Components.Gameplay;
using Data=Game.Data;
using Utilities=UserInterface.Utilities;
using UserInterface.Controls;
using Game.Utils;
using Aspects = Ixtarex.Aspects;

namespace UserInterface.Menus.CareerMenu
{
 public class CareerRaceButton:Controls::ContainerControl,Aspects::IFastAccess
 {
  int _index;
  bool _locked;
  bool _selected;
  Controls::ContainerControl _mainContent;
  Controls::ContainerControl _bgContainer;
  BitmapBase _bg;
  BitmapBase _bgTutorial;
  BitmapBase _bgLocked;
  BitmapBase _bgSelected;
  BitmapBase _completeCheckmark;
  Controls::ContainerControl _lockedContainer;
  BitmapBase _lockedIco;
  Controls::ContainerControl _trophyContainer;
  Controls::ContainerControl _trophyCompletedContainer;
  List<BitmapBase> _trophyList;
  List<BitmapBase> _trophyCompletedList;
  TextBase _levelLabel;
  Controls::ContainerControl _lockedConditionContainer;
  TextBase _lockedConditionlabel;
  BitmapBase _lockedConditionIco;
  BitmapBase _raceTypeIco;
  Data::Race _data;
  Controls::ContainerControl _bluePrintContainer;
  BitmapBase _bluePrintBG;
  BitmapBase _blueprintIco;
  TextBase _blueprintAmountLabel;
  TextBase _freePractice;
  const float _trophySpacing = -20f;

  public int Index
  {
   get{return _index;}
  }

  public bool Locked
  {
   get{return _locked;}
   set {
    _locked = value;
    // Locking dims the race icon and level label to half alpha. It also shows the lock background
    // and lock icon, then reapplies the selected highlight from the current Selected value.
    if(_locked){
     _raceTypeIco.Alpha = 0.5f;
     _levelLabel.Alpha = 0.5f;
    }else{
     _raceTypeIco.Alpha = 1;
     _levelLabel.Alpha = 1;
    }
    _bgLocked.Visible = _locked;
    _lockedIco.Visible = _locked;
    _bgSelected.Visible = Selected;
    // Example: EntryCost 0 and unlocked shows _bgTutorial and hides _bg. EntryCost 500 and
    // unlocked shows _bg. If the race is locked, both are hidden and only _bgLocked remains.
    if (_data.EntryCost == 0)
    {
        _bg.Visible = false;
        _bgTutorial.Visible = !_locked;
    }
    else
    {
        _bgTutorial.Visible = false;
        _bg.Visible = !_locked;
    }
   }
  }

  public bool Selected
  {
   get{return _selected;}
   set {
    _selected = value;
    // Selecting hides the lock, normal and tutorial backgrounds. Deselecting rebuilds them from
    // the stored _locked value with the same cost rule as the Locked setter, so the two setters
    // can be called in either order.
    if(_selected){
     _bgLocked.Visible = false;
     _bgSelected.Visible = true;
     _bg.Visible = false;
        _bgTutorial.Visible = false;
    }else{
     _bgLocked.Visible = _locked;
     _bgSelected.Visible = false;
            if (_data.EntryCost == 0)
            {
                _bg.Visible = false;
                _bgTutorial.Visible = !_locked;
            }
            else
            {
                _bgTutorial.Visible = false;
                _bg.Visible = !_locked;
            }
    }
   }
  }

  public Data::Race Data
  {
   get{return _data;}
  }

  public CareerRaceButton()
  {
      // Init builds every child before MouseChildren is turned off. The button then handles
      // pointer input as a whole instead of through its bitmaps and labels.
      Init();
      MouseChildren = false;
  }

  void Init()
  {
      // The 150 by 190 bounds are set before any child is created, since every Create method below
      // positions or sizes items from AnchorBounds.
      AnchorBounds = new Flash::Geom.Rectangle(0, 0, 150, 190);
      _mainContent = new Controls::ContainerControl();
      AddChild(_mainContent);
      // Order matters here: createBluePrintContainer sizes itself from _bg, so CreateBGContainer
      // must run first. CreateLockedContainer creates _raceTypeIco and _lockedIco, which the
      // Locked setter touches.
      CreateBGContainer();
      CreateLockedContainer();
      CreateTrophyContainer();
      CreateLockedConditionContainer();
      createBluePrintContainer();
  }

    void createBluePrintContainer()
    {
        _bluePrintContainer = new Controls::ContainerControl();
        _bluePrintContainer.Y = 10f;
        // Inserting at index 0 places the blueprint badge beneath the background container and the
        // other children already added to _mainContent.
        _mainContent.AddChildAt(_bluePrintContainer, 0);
        _bluePrintContainer.Visible = false;

        _bluePrintBG = new BitmapBase("Menus/assets/png/" + Assets.racing.racing_locked, false, 50, 50);
        // The badge background is 70% of _bg's height and scaled uniformly. Its left edge sits at
        // _bg's horizontal middle, and it is centred vertically on _bg; for example, a _bg 190
        // tall gives a badge 133 tall.
        _bluePrintBG.Height = _bg.Height * 0.7f;
        _bluePrintBG.ScaleX = _bluePrintBG.ScaleY;
        _bluePrintBG.X = _bg.X + _bg.Width * 0.5f;
        _bluePrintBG.Y = _bg.Y + (_bg.Height * 0.5f - _bluePrintBG.Height * 0.5f);
        _bluePrintBG.Alpha = 0.52f;
        _bluePrintContainer.AddChild(_bluePrintBG);

        _blueprintIco = new BitmapBase();
        _blueprintIco.Img = "Menus/assets/png/" + Assets.common.icon_blueprint_red;
        _blueprintIco.X = _bluePrintBG.X + _bluePrintBG.Width * 0.55f;
        _blueprintIco.Y = _bluePrintBG.Y + (_bluePrintBG.Height * 0.5f - _blueprintIco.Height * 0.5f);
        _bluePrintContainer.AddChild(_blueprintIco);

        _blueprintAmountLabel = new TextBase()
        {
            Name = "_blueprintAmountLabel",
            FontSize = 15,
            Width = _bluePrintBG.Width - _bg.Width * 0.5f,
            AntiSpillType = Flash::Text.AntiSpillType.None,
            FontName = "rajdhani_semibold",
            TextColor = 14281206,
            Align = Flash::Text.TextFormatAlign.RIGHT,
            VAlign = Flash::Text.TextFormatVAlign.BOTTOM
        };
        _blueprintAmountLabel.AntiSpillType = Flash::Text.AntiSpillType.None;
        _blueprintAmountLabel.MouseEnabled = false;
        // This text is overwritten by SetBluePrint whenever the badge is made visible.
        _blueprintAmountLabel.Text = "x12";
        _blueprintAmountLabel.Y = _bluePrintBG.Y + _bluePrintBG.Height * 0.75f;
        _blueprintAmountLabel.X = _bluePrintBG.X + _bluePrintBG.Width * 0.5f;
        _bluePrintContainer.AddChild(_blueprintAmountLabel);
    }

  void CreateBGContainer()
  {
   _bgContainer = new Controls::ContainerControl();
   _bgContainer.Y = 10f;
   _mainContent.AddChild(_bgContainer);

   // Each background is centred in the 150-wide bounds, so a bitmap 130 wide gets X = (150 - 130)
   // / 2 = 10. Only _bgLocked starts visible, so a fresh tile looks locked until Locked or
   // Selected is set.
   _bgTutorial = new BitmapBase("Menus/assets/png/"+Assets.racing.racing_free_pratice,false,50,50);
   _bgTutorial.Visible = false;
   _bgTutorial.X = (AnchorBounds.Width - _bgTutorial.Width)/2;
   _bgContainer.AddChild(_bgTutorial);

   _bg = new BitmapBase("Menus/assets/png/"+Assets.racing.racing_unlocked,false,50,50);
   _bg.Visible = false;
   _bg.X = (AnchorBounds.Width - _bg.Width)/2;
   _bgContainer.AddChild(_bg);

   _bgLocked = new BitmapBase("Menus/assets/png/"+Assets.racing.racing_locked,false,50,50);
   _bgLocked.X = (AnchorBounds.Width - _bgLocked.Width)/2;
   _bgContainer.AddChild(_bgLocked);

   _bgSelected = new BitmapBase("Menus/assets/png/"+Assets.racing.racing_selected,false,50,50);
   _bgSelected.Visible = false;
   _bgSelected.X = (AnchorBounds.Width - _bgSelected.Width)/2;
   _bgContainer.AddChild(_bgSelected);

   _levelLabel = new TextBase()
   {
    Name = "_levelLabel",
    FontSize = 40,
    Width = AnchorBounds.Width,
    AntiSpillType = Flash::Text.AntiSpillType.None,
    FontName = "rajdhani_semibold",
    TextColor = 14280946,
    Align = Flash::Text.TextFormatAlign.RIGHT,
    VAlign = Flash::Text.TextFormatVAlign.TOP,
    MouseEnabled = false,
    Text = "2/3"
   };
   _levelLabel.Y = 25;
   _levelLabel.X = 7;
   _bgContainer.AddChild(_levelLabel);
            _freePractice = new TextBase()
            {
                Name = "_freePractice",
                Width = AnchorBounds.Width,
                Height = 45,
                FontSize = 32,
                AntiSpillType = Flash::Text.AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 651541,
                Align = Flash::Text.TextFormatAlign.RIGHT,
                VAlign = Flash::Text.TextFormatVAlign.BOTTOM,
                MouseEnabled = false,
                Multiline = false,
                Text = "menu.FREE_PRACTICE".LocString(),
            };
            _mainContent.AddChild(_freePractice);
            // With a height of 45 in bounds 190 tall, the label sits at Y = 190 - 45 + 10 = 155.
            // Its width equals the bounds, so X = 0 - 15 = -15. It hangs off _mainContent and is
            // shown only by SetRaceProgress.
            _freePractice.Y = (AnchorBounds.Height - _freePractice.Height) + 10;
            _freePractice.X = (AnchorBounds.Width - _freePractice.Width) / 2 - 15;
            _freePractice.Visible = false;
  }

  void CreateLockedConditionContainer()
  {
   _lockedConditionContainer = new Controls::ContainerControl
   {
    AnchorBounds = new Flash::Geom.Rectangle(0, 0, 220, 45)
   };
   // The condition strip starts 30 above the tile's bottom edge, at Y = 160.
   _lockedConditionContainer.Y = AnchorBounds.Height - 30;
   _mainContent.AddChild(_lockedConditionContainer);

   _lockedConditionlabel = new TextBase
   {
    Name = "_lockedConditionlabel",
    FontSize = 32,
    Width = _lockedConditionContainer.AnchorBounds.Width - 30,
    Height = _lockedConditionContainer.AnchorBounds.Height,
    FontName = "rajdhani_semibold",
    TextColor = 16537461,
    Align = Flash::Text.TextFormatAlign.LEFT,
    VAlign = Flash::Text.TextFormatVAlign.BOTTOM,
    Multiline = true,
    MouseEnabled = false,
    Text = "90 000 PR"
   };
   _lockedConditionContainer.AddChild(_lockedConditionlabel);

   _lockedConditionIco = new BitmapBase();
   _lockedConditionIco.Img = "Menus/assets/png/"+Assets.common.icon_locked_red;
   // The lock icon is 10 taller than the 45-high strip and raised by 5, so it overhangs the strip
   // equally above and below.
   _lockedConditionIco.Height = _lockedConditionContainer.AnchorBounds.Height+10;
   _lockedConditionIco.ScaleX = _lockedConditionIco.ScaleY;
   _lockedConditionIco.Y = -5;
   _lockedConditionContainer.AddChild(_lockedConditionIco);

   _lockedConditionlabel.X = _lockedConditionIco.X + _lockedConditionIco.Width;
   // Centres the icon-plus-text group in the tile and shifts it 25 to the left. It depends on
   // TextWidth, so SetLockStatus repeats this after changing the text.
   _lockedConditionContainer.X = -25 + (AnchorBounds.Width - (_lockedConditionIco.X + _lockedConditionIco.Width + _lockedConditionlabel.TextWidth)) / 2;
  }

  void CreateTrophyContainer()
  {
   _trophyContainer = new Controls::ContainerControl();
   _trophyCompletedContainer = new Controls::ContainerControl
   {
    AnchorBounds = _trophyContainer.AnchorBounds = new Flash::Geom.Rectangle(0, 0, AnchorBounds.Width, 30)
   };
   _mainContent.AddChild(_trophyContainer);
   _mainContent.AddChild(_trophyCompletedContainer);

   float xOff = 0;
   _trophyList = new List<BitmapBase>();
   _trophyCompletedList = new List<BitmapBase>();
   // Three trophy slots. Each empty icon is 15 high (30 - 15) and spaced at 1.5 times its width,
   // so a width of 15 puts icons at X 0, 22.5 and 45. Each filled icon is 43.5 high (30 × 1.45)
   // and centred vertically at Y = 15 - 21.75.
   for(int t = 0; t < 3; t++){
    var trophyIco = new BitmapBase();
    trophyIco.Img = "Menus/assets/png/" + Assets.racing.trophycollect_off;
    trophyIco.Height = _trophyContainer.AnchorBounds.Height - 15;
    trophyIco.ScaleX = trophyIco.ScaleY;
    trophyIco.X = (trophyIco.Width + trophyIco.Width * 0.5f) * t;
    trophyIco.Y = _trophyContainer.AnchorBounds.Height * 0.5f - trophyIco.Height * 0.5f;
    _trophyContainer.AddChild(trophyIco);
    _trophyList.Add(trophyIco);

    var trophyCompletedIco = new BitmapBase();
    var initP = trophyIco.Width;
    trophyCompletedIco.Img = "Menus/assets/png/" + Assets.racing.trophycollect_on;
    trophyCompletedIco.Height = _trophyContainer.AnchorBounds.Height * 1.45f;
    trophyCompletedIco.ScaleX = trophyCompletedIco.ScaleY;
    trophyCompletedIco.Y = _trophyContainer.AnchorBounds.Height * 0.5f - trophyCompletedIco.Height * 0.5f;
    // xOff centres a filled icon over its empty one, and it is negative when the filled icon is
    // wider. The value left from the last pass is reused below to place the filled row's
    // container.
    xOff = (initP - trophyCompletedIco.Width) / 2;
    trophyCompletedIco.X = trophyIco.X + xOff;
    trophyCompletedIco.Visible = false;
    _trophyCompletedContainer.AddChild(trophyCompletedIco);
    _trophyCompletedList.Add(trophyCompletedIco);
   }
   // Centres the empty trophy row in the tile and then pushes it 15 to the right.
   _trophyContainer.X = 15 + AnchorBounds.Width * 0.5f - _trophyContainer.Width * 0.5f;
   _trophyCompletedContainer.X = _trophyContainer.X + xOff * 0.5f;
  }

  void CreateLockedContainer()
  {
   _lockedContainer = new Controls::ContainerControl();
   _lockedContainer.AnchorBounds = new Flash::Geom.Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);
   _mainContent.AddChild(_lockedContainer);
   _lockedContainer.Visible = false;

   // Created without an image; setRaceType assigns the image and then sizes and positions it.
   _raceTypeIco = new BitmapBase();
   _mainContent.AddChild(_raceTypeIco);

        _completeCheckmark = new BitmapBase();
        _completeCheckmark.Img = "Menus/assets/png/" + Assets.common.checkmark;
        _completeCheckmark.Width = AnchorBounds.Width * 0.4f;
        _completeCheckmark.ScaleY = _completeCheckmark.ScaleX;
        _mainContent.AddChild(_completeCheckmark);
        // At 40% of the width (60), the checkmark lands at X = -10 + 75 - 30 = 35, Y = 90. This is
        // roughly the spot the lock icon uses at Y 85.
        _completeCheckmark.X = -10 + AnchorBounds.Width * 0.5f - _completeCheckmark.Width * 0.5f;
        _completeCheckmark.Y = 90;
        _completeCheckmark.Visible = false;

        _lockedIco = new BitmapBase();
        _lockedIco.Img = "Menus/assets/png/" + Assets.amp.lock_glow;
        _lockedIco.Width = AnchorBounds.Width * 0.4f;
        _lockedIco.ScaleY = _lockedIco.ScaleX;
        _lockedIco.X = -8 + AnchorBounds.Width * 0.5f - _lockedIco.Width * 0.5f;
        _lockedIco.Y = 85;
        _lockedIco.Visible = false;
        _mainContent.AddChild(_lockedIco);
  }

  void setRaceType()
  {
   // Boss and Practice trophy-condition ids get fixed icons. Any other race takes its icon from
   // its racing mode.
   if (_data.ListTrophyConditions.Id=="Boss")
   {
    _raceTypeIco.Img = "Menus/assets/png/" + Assets.racing.icon_bossrace;
   } else if (_data.ListTrophyConditions.Id=="Practice")
   {
    _raceTypeIco.Img = "Menus/assets/png/" + Assets.racing.icon_tutorialrace;
   }
   else
   {
    _raceTypeIco.Img = Utilities::MenuUtils.GetRaceIcon(_data.RacingMode);
    }
    // Sized after the image is set, so the scale follows the new bitmap. The height is 150 × 0.26
    // = 39, scaled uniformly and centred 8 left of the middle.
    _raceTypeIco.Height = AnchorBounds.Width *0.26f;
   _raceTypeIco.ScaleX = _raceTypeIco.ScaleY;
   _raceTypeIco.X = -8 + AnchorBounds.Width * 0.5f - _raceTypeIco.Width * 0.5f;
   _raceTypeIco.Y = 105;
  }

  public void SetRaceProgress(GamePlay::MiniGames.racing.RacingProgression.RaceProg progression)
  {
   // Every slot is reset to empty first, so reusing the button with a lower count leaves no stale
   // filled trophies.
   for(int i  =0; i < _trophyList.Count; i++){
    _trophyList[i].Visible = true;
    _trophyCompletedList[i].Visible = false;
   }
   // A null progression leaves all trophies empty and does not touch the checkmark, the race icon
   // alpha or the free-practice label. trophiesCnt must not exceed three, the size of both lists.
   if(progression != null){
    for(int i = 0; i < progression.trophiesCnt; i++){
     _trophyList[i].Visible = false;
     _trophyCompletedList[i].Visible = true;
    }
    _freePractice.Visible = false;
    // A race counts as complete with the All flag or three trophies. It then shows the checkmark
    // and dims the race icon, and zero-cost races also show the free-practice label.
    if (progression.trophies == GamePlay::MiniGames.racing.RacingProgression.RaceProg.RaceTrophy.All || progression.trophiesCnt == 3)
    {
     _completeCheckmark.Visible = true;
     _raceTypeIco.Alpha = 0.5f;
     _freePractice.Visible = _data.EntryCost == 0;
    }else{
     _completeCheckmark.Visible = false;
     _raceTypeIco.Alpha = 1;
    }
   }
  }

  public void SetContent(Data::Race data)
  {
   _data = data;
   _index = _data.Index;
   // Example: an id of "CH1_3" displays as "1-3".
   _levelLabel.Text = data.Id.Replace("CH","").Replace("_","-");
   setRaceType();
  }

  public void SetLockStatus(Data::Race.EInvalidRaceReason reason,GamePlay::MiniGames.racing.RacingProgression racingProgression)
  {
   // The tile stays locked by default, so MissingToken and any reason not handled below lock it
   // without condition text.
   bool isLocked = true;
   bool showConditionCnt = false;
   string conditionStr = "";
   switch(reason)
   {
    case Data::Race.EInvalidRaceReason.CarAlreadyUnlocked:isLocked = false;break;
    case Data::Race.EInvalidRaceReason.MissingCar:
     showConditionCnt = true;
     // Only this case reads racingProgression. It shows the required car's localised long name in
     // upper case.
     conditionStr = racingProgression.GetCarInfo(_data.CarIdRequired).Data.LongName.LocString().ToLocalUpper();
     break;
    case Data::Race.EInvalidRaceReason.InvalidCarClass:
     showConditionCnt = true;
     conditionStr = "menu.CAR_CLASS".LocString() + " " + _data.CarClassRequired;
     break;
    case Data::Race.EInvalidRaceReason.MissingToken:break;
    case Data::Race.EInvalidRaceReason.InsuffisantPP:
     showConditionCnt = true;
     // Example: a required value of 900 yields "900" followed by the localised PR suffix.
     conditionStr = _data.PlayerCarPPRequired + "menu.PR".LocString();
     break;
    case Data::Race.EInvalidRaceReason.None:isLocked = false;break;
   }
   // The condition strip's visibility is independent of the lock. Assigning Locked here also
   // refreshes the backgrounds and dimming.
   _lockedConditionContainer.Visible = showConditionCnt;
   Locked = isLocked;

   _lockedConditionlabel.Text = conditionStr;
   // Re-centres for the new text. With an icon at X 0 and 40 wide and text 100 wide, X = -25 +
   // (150 - 140) / 2 = -20.
   _lockedConditionContainer.X = -25 + (AnchorBounds.Width - (_lockedConditionIco.X + _lockedConditionIco.Width + _lockedConditionlabel.TextWidth)) / 2;
  }

  public void SetBluePrint(GamePlay::MiniGames.racing.RacingProgression.PotentialRewardForRace potentialRewardForRace)
  {
   // The badge shows only while potentialQuantity exceeds earnedQuantity; for example, 3 against 1
   // shows it with the label "3". Otherwise it is hidden and the label and icon keep their
   // previous values.
   _bluePrintContainer.Visible = potentialRewardForRace.potentialQuantity > potentialRewardForRace.earnedQuantity;
   if (_bluePrintContainer.Visible)
   {
    _blueprintAmountLabel.Text = potentialRewardForRace.potentialQuantity.ToString();
    _blueprintIco.Img = potentialRewardForRace.reward.ProductionWheelIcon;
    // Resized after each image swap because the new bitmap's size may differ. The icon is 40% of
    // the badge height, placed at 52% of the badge width and centred vertically.
    _blueprintIco.Height = _bluePrintBG.Height * 0.4f;
    _blueprintIco.ScaleX = _blueprintIco.ScaleY;
    _blueprintIco.X = _bluePrintBG.X + _bluePrintBG.Width * 0.52f;
    _blueprintIco.Y = _bluePrintBG.Y + (_bluePrintBG.Height * 0.5f - _blueprintIco.Height * 0.5f);
   }
  }
 }
}
