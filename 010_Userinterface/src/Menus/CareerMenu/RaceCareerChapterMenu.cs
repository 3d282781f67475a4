/*
 * Runs the career map screen for the series racing campaign. It chooses which chapter and race to
 * show from the player's racing progression. It overlays race buttons, lock bubbles, a coming-soon
 * sign and chapter hit areas on a 3D map owned by a MenuCareerLoader, and keeps them aligned with
 * the map camera. OnPush picks the chapter and race, OnFocusIn loads the map through LoadMenu, and
 * the loader's events then drive car travel, chapter dialogs, rewards and the race details menu.
 * Every chapter change hides the buttons, refreshes the race states and then calls GoToChapter,
 * and OnPop unloads the map and detaches the handlers so the screen can be pushed again.
 */
using Game;
using Game.Components.Gameplay;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Settings;
using Game.Data;
using Game.Data.Racing;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Logs;
using Ixtarex.VSS;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Assets;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CareerMenu.Components;
using UserInterface.Menus.HUD;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Menus.SpecialEvents.Racing;
using UserInterface.Popups;
using UserInterface.Popups.LevelUp;
using UserInterface.Popups.Race;
using UserInterface.Utilities;
using UserInterface.Widgets;
using static UserInterface.Popups.LevelUp.LevelUpUnlockBox;

namespace UserInterface.Menus.CareerMenu;

/// <summary>
/// Tracks two chapters: the one on screen (_currentChapter) and the furthest one unlocked
/// (_lastChapterIndex). They differ when the player browses, and that difference decides whether
/// the car moves, which race button is selected and which side the player logo appears on.
/// </summary>
internal class RaceCareerChapterMenu : MenuBase
{
    /// <summary>
    /// Index into _raceChapters of the furthest unlocked chapter, read from progression in OnPush
    /// and compared with the displayed chapter's Index throughout.
    /// </summary>
    private int _lastChapterIndex;

    /// <summary>
    /// Push parameter. When HasCompleteRewards is set the map shows chapter rewards instead of
    /// running the car-move check, and its Race, if it is in the displayed chapter, opens directly.
    /// </summary>
    private RaceCareerChapterMenuArg _args;

    private RaceChapter _currentChapter;

    /// <summary>
    /// Copy of the displayed chapter's race list, rebuilt on every chapter change.
    /// </summary>
    private List<Race> _races;

    /// <summary>
    /// World positions of the still-locked decorations; one lock bubble is shown per entry, and the
    /// list is emptied once the chapter reward is claimed.
    /// </summary>
    private List<Vector3> _decolistPosition;

    /// <summary>
    /// Every DecorationLockComponent under the map object, collected in OnFgLoaded; it stays null
    /// until the foreground has loaded, which is why the coming-soon refresh checks it.
    /// </summary>
    private List<DecorationLockComponent> _buildingList;

    private RacingProgression _racingProgression;

    private RaceCampaign _currentCampaign;

    private const float _rightPanelWidth = 540f;

    private const float _rightPanelHeight = 800f;

    private Rectangle _stageBounds;

    private TextBase _chapterLabel;

    private FancyButton _closeButton;

    private MenuCareerLoader _menuCareer;

    /// <summary>
    /// Pool of lock bubbles that only grows and survives UnloadMenu; surplus entries are hidden
    /// rather than removed.
    /// </summary>
    private List<RaceCareerLockDecoAsset> _lockedBubbleList = [];

    /// <summary>
    /// Last primary touch position, used to turn each TouchMove into a horizontal delta.
    /// </summary>
    private Vector2 _lastTouchMove;

    /// <summary>
    /// One button per race of the displayed chapter, in race order, so index i matches
    /// RaceStates[i] and RacePositions[i] on the loader.
    /// </summary>
    private List<CareerRaceButtonV3> _raceBtnList = [];

    private ContainerControl _raceBtnsContainer;

    /// <summary>
    /// Race that the details menu opens when no specific race is passed in.
    /// </summary>
    private Race _currentRace;

    private GameObject _playerCar;

    private RaceCareerTrophiesButton _trophyBtn;

    private ContainerControl _footer;

    private NineSliceSprite _chapterNameBg;

    private CurrencyButton _keysButton;

    private CurrencyButton _bpcButton;

    private List<RaceChapter> _raceChapters;

    private RectangleSprite _blocker;

    private LevelUpUnlockBox _levelUpUnlockBox;

    private RectangleSprite _nextChapterBtn;

    private RectangleSprite _previousChapterBtn;

    /// <summary>
    /// Set by LockInteraction during camera and car sequences; every input handler checks it first.
    /// </summary>
    private bool _lockedInteractions = false;

    /// <summary>
    /// Subtracted from a race point's screen position to place the button's top-left corner up and
    /// to the left of that point.
    /// </summary>
    private float _raceBtnXoffset = 100f;

    private float _raceBtnYoffset = 210f;

    private TextBase _chapterTitleLabel;

    /// <summary>
    /// Index of the race the car should stand at in the displayed chapter, or -1 when the rule in
    /// OnCurrentPopupClose finds nothing pending, which the code treats as a finished chapter.
    /// </summary>
    private int _lastRaceIndexUnlocked;

    private ContainerControl _header;

    private FancyButton _calendarButton;

    private TextBase _chapterProgLabel;

    private DialogManager _dialogManager;

    /// <summary>
    /// Pending callback for the loader's OnCameraMovementCompleted. The callbacks built in the
    /// dialog methods remove themselves and clear this field, and OnPop detaches any that are still
    /// pending.
    /// </summary>
    private Action _onCameraMovementCompleted;

    private bool _showcase = false;

    /// <summary>
    /// True when OnPush found that the last race played finished the previous chapter. The screen
    /// then opens on that chapter, and ordinary next-chapter navigation is ignored until the car's
    /// end-of-chapter trip completes.
    /// </summary>
    private bool _raceOfLastChapterJustCompleted = false;

    private CareerPlayerLogo _logo;

    /// <summary>
    /// World position of the construction gate decoration that the coming-soon sign follows.
    /// </summary>
    private Vector3 _comingSoonGatePos;

    private ContainerControl _comingSoonContainer;

    private AudioGlobalActorComponent _audioGlobalActorComponent;

    public bool Showcase
    {
        get
        {
            return _showcase;
        }
        // Showcase mode hides both header and footer; turning it off shows them again.
        set
        {
            _showcase = value;
            _footer.Visible = (_header.Visible = !_showcase);
        }
    }

    public RaceCareerChapterMenu()
    {
        base.IsKeepingBelowVisible = false;
    }

    /// <summary>
    /// Stops pointer input to the menu and its children and raises the flag. The flag is what
    /// blocks the touch and wheel handlers, because those are registered on the Stage rather than
    /// on this menu.
    /// </summary>
    public void LockInteraction()
    {
        base.MouseChildren = (base.MouseEnabled = false);
        _lockedInteractions = true;
    }

    public void UnlockInteraction()
    {
        base.MouseChildren = (base.MouseEnabled = true);
        _lockedInteractions = false;
    }

    /// <summary>
    /// Wheel scrolling pans the map by the wheel value as a fraction of stage width, so 120 on a
    /// 1920-wide stage pans by 0.0625. A positive value pans left. Panning is skipped while the
    /// camera moves or the reward box is shown, but the overlays are realigned either way.
    /// </summary>
    private void Stage_MouseWheel(object sender, MouseEventArguments e)
    {
        if (_lockedInteractions) return;
        if (!_menuCareer.IsCameraMoving && !((DisplayObject)_levelUpUnlockBox).Visible)
        {
            float wheel = e.Wheel;
            float width = _stageBounds.Width;
            if (wheel > 0f)
            {
                _menuCareer.MoveCameraToTheLeft(GameMath.Abs(wheel) / width);
            }
            else
            {
                _menuCareer.MoveCameraToTheRight(GameMath.Abs(wheel) / width);
            }
        }
        UpdateRaceUIElementsPosition();
    }

    /// <summary>
    /// Input is subscribed only while focused. NeedsAdvance makes Advance run every frame so the
    /// overlays follow camera motion.
    /// </summary>
    protected override void AddFocusedListeners()
    {
        base.AddFocusedListeners();
        _previousChapterBtn.TouchTap += OnPreviousChapterClicked;
        _nextChapterBtn.TouchTap += OnNextChapterClicked;
        _closeButton.onClick += CloseMenu;
        base.Stage.TouchMove += Stage_TouchMove;
        base.Stage.TouchBegin += Stage_TouchBegin;
        base.Stage.MouseWheel += Stage_MouseWheel;
        base.NeedsAdvance = true;
    }

    /// <summary>
    /// Mirror of AddFocusedListeners. Stage is null-checked because it may already be gone at this
    /// point.
    /// </summary>
    protected override void RemoveFocusedListeners()
    {
        base.RemoveFocusedListeners();
        _previousChapterBtn.TouchTap -= OnPreviousChapterClicked;
        _nextChapterBtn.TouchTap -= OnNextChapterClicked;
        _closeButton.onClick -= CloseMenu;
        if (base.Stage != null)
        {
            base.Stage.TouchMove -= Stage_TouchMove;
            base.Stage.TouchBegin -= Stage_TouchBegin;
            base.Stage.MouseWheel -= Stage_MouseWheel;
        }
        base.NeedsAdvance = false;
    }

    protected override void Destroy()
    {
        base.Destroy();
    }

    /// <summary>
    /// Runs after OnPush has chosen the chapter, so LoadMenu can build buttons for it;
    /// UpdateRaceUIElementsPosition needs those buttons to exist. The player logo is skipped in the
    /// reward flow.
    /// </summary>
    protected override void OnFocusIn(object sender, EventArgs e)
    {
        base.OnFocusIn(sender, e);
        PlayerUtils.Root.LayerFreemiumBar.Visible = false;
        _trophyBtn.TrophyAmount = _racingProgression.GetNbTrophies();
        UpdateRewardsNotification();
        LoadMenu();
        UpdateRaceUIElementsPosition();
        ShowHideMenuHUD(isVisible: true);
        if (_args != null && !_args.HasCompleteRewards)
        {
            RefreshPlayerLogo();
        }
    }

    /// <summary>
    /// Shows the off-screen marker only when the displayed chapter differs from the furthest
    /// unlocked one. The argument puts the marker on the left when the displayed chapter is ahead.
    /// </summary>
    private void RefreshPlayerLogo()
    {
        if (_currentChapter.Index != _raceChapters[_lastChapterIndex].Index)
        {
            CreatePlayerLogo(_currentChapter.Index > _raceChapters[_lastChapterIndex].Index);
        }
    }

    protected override void OnFocusOut(object sender, EventArgs e)
    {
        base.OnFocusOut(sender, e);
    }

    /// <summary>
    /// Undoes what OnPush and LoadMenu set up. It restores the freemium bar and drops a pending
    /// camera callback so it cannot fire on an unloaded map. It then unloads the map, reports the
    /// menu hidden, turns FXAA off for this menu and resets the audio game-mode state.
    /// </summary>
    protected override void OnPop(object sender, EventArgs e)
    {
        base.OnPop(sender, e);
        PlayerUtils.Root.LayerFreemiumBar.Visible = true;
        if (_onCameraMovementCompleted != null)
        {
            _menuCareer.OnCameraMovementCompleted -= _onCameraMovementCompleted;
            _onCameraMovementCompleted = null;
        }
        UnloadMenu();
        Interactions.ClearRegisteredControl(MenusTypes.RaceCareerRaceButtonMenu);
        Interactions.StateChanged(MenusTypes.RaceCareerMenu, UserInterface.Bridges.MenuInteractions.MenuStates.Hidden);
        Game.Components.Graphics.FXAA.TrySetEnableFrom(base.GetType().Name, false);
        _audioGlobalActorComponent?.SetState("AE_ST_GameMode", "ST_GameMode_Tycoon");

    }

    protected override void OnPush(object sender, MenuEventArgs e)
    {
        base.OnPush(sender, e);
        // Currency buttons are filled from the profile bridge once per push.
        PlayerProfileBridge bridge = DisplayObjectUtilities.GetRoot(base.Stage).GetBridge<PlayerProfileBridge>();
        _keysButton.CurrencyValue = bridge.GetCurrencyValue(UserInterface.Config.Constants.CURRENCYID_KEYS);
        _bpcButton.CurrencyValue = bridge.GetCurrencyValue(UserInterface.Config.Constants.BLUEPRINT_CURRENCY);
        _racingProgression = Game.Utils.Extensions.GameExt.GetRacingProgression(base.Stage.World);
        _audioGlobalActorComponent = base.Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
        // The loop keeps the last Series campaign found in the table, so if there are several, the
        // later one is used.
        List<RaceCampaign> list = RaceCampaigns.Table.ToList();
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Type == ChapterType.Series)
            {
                _currentCampaign = list[i];
            }
        }
        _raceChapters = _currentCampaign.ChaptersList;
        int count = _raceChapters.Count;
        // Starts from the furthest unlocked chapter and its race list.
        _lastChapterIndex = _racingProgression.GetLastChapterIndexUnlocked(_currentCampaign);
        _currentChapter = _raceChapters[_lastChapterIndex];
        // Position in this chapter of the race stored as the most recent career-menu race, or null
        // when that race belongs to another chapter.
        int? recentRaceIndex = _currentChapter.RaceList.Where((Race r) => r.RaceID == _racingProgression.MostRecentRaceCareerMenuStr).FirstOrDefault()?.Index;
        // Handles a stored race that lies outside this chapter when this is not the first chapter.
        // If the new chapter's first race is the unlocked one, the stored race may be the previous
        // chapter's last race, and that is recorded in _raceOfLastChapterJustCompleted. Otherwise
        // the stored race is moved to this chapter's unlocked race, so UpdateCarPosition finds no
        // pending move.
        if (!recentRaceIndex.HasValue && !string.IsNullOrEmpty(_racingProgression.MostRecentRaceCareerMenuStr) && _lastChapterIndex > 0)
        {
            _races = _currentChapter.RaceList.ToList();
            _currentRace = _races[_racingProgression.GetLastRaceIndexUnlocked(_currentChapter.Id)];
            if (_currentRace.Index == 0)
            {
                RaceChapter raceChapter = _raceChapters[_lastChapterIndex - 1];
                int? previousChapterRaceIndex = raceChapter.RaceList.Where((Race r) => r.RaceID == _racingProgression.MostRecentRaceCareerMenuStr).FirstOrDefault()?.Index;
                _raceOfLastChapterJustCompleted = previousChapterRaceIndex.HasValue;
            }
            else
            {
                _racingProgression.SetMostRecentRaceCareerMenu(_currentRace.RaceID);
            }
        }
        // A just-finished chapter is shown again at its last race so the car can then drive out of
        // it through MoveCar(999). Otherwise the furthest unlocked race of the chosen chapter
        // becomes current.
        if (_raceOfLastChapterJustCompleted)
        {
            _currentChapter = _raceChapters[_lastChapterIndex - 1];
            _races = _currentChapter.RaceList.ToList();
            _currentRace = _races.Last();
        }
        else
        {
            _races = _currentChapter.RaceList.ToList();
            _currentRace = _races[_racingProgression.GetLastRaceIndexUnlocked(_currentChapter.Id)];
        }
        UpdateNextPrevButton(_currentChapter.Index);
        _args = e.Param as RaceCareerChapterMenuArg;
        _chapterLabel.Text = "menu.CHAPTER".LocString() + " " + (_currentChapter.Index + 1);
        _chapterTitleLabel.Text = _currentChapter.Name.LocString().ToLocalUpper();
        float nbTrophiesForType = _racingProgression.GetNbTrophiesForType(ChapterType.Series);
        float nbPotentialTrophiesForType = _racingProgression.GetNbPotentialTrophiesForType(ChapterType.Series);
        // Campaign-wide completion, rounded to a whole percent: 12 trophies out of 40 gives 30.
        double completionPercent = Math.Round(nbTrophiesForType / nbPotentialTrophiesForType * 100f);
        _chapterProgLabel.Text = completionPercent + "% " + "menu.COMPLETED".LocString();
        // After too many consecutive failures, a character dialog invites the player to the
        // practice track; its close is handled in OnCurrentPopupClose.
        bool isFailureOverLimit = _racingProgression.IsContinuousFailureOverLimit();
        if (isFailureOverLimit)
        {
            PopupData popupData = new PopupData(typeof(DialogPopup));
            popupData.title = "tutorial.HENRY".LocString();
            popupData.HasTemplate = true;
            popupData.desc = "tutorial.COME_TO_PRACTICE_TRACK".LocString();
            popupData.char3d = "3d/Animations/ui_actors/Henry/ui_character_henry.tx";
            popupData.layer = Root.LayerIAP;
            popupData.hasFollowup = false;
            popupData.playInAnimation = true;
            popupData.IsDescLocalised = true;
            popupData.AnimationTime = 50;
            popupData.CloseOnTouchBegin = false;
            popupData.HasButton = true;
            Root.PopupManager.CurrentPopupClose += OnCurrentPopupClose;
            Root.PopupManager.ShowPopup(popupData);
        }
        // The Close handler is removed again in RemoveBaseListeners. FXAA is enabled here from
        // saved settings and disabled in OnPop.
        Interactions.Close[MenusTypes.RaceCareerMenu] += OnCloseMenu;
        Game.Components.Graphics.FXAA.TrySetEnableFrom(base.GetType().Name, GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>().SavedSettings.EnableFXAA);
    }

    /// <summary>
    /// Handles the practice-track dialog. The subscription is dropped only when a DialogPopup
    /// closes, and only a close through the dialog's button acts. In chapter 0 it opens the first
    /// race's details; elsewhere it moves the map to chapter 0 with the usual chapter-change steps
    /// and opens that chapter's first race.
    /// </summary>
    private void OnCurrentPopupClose(PopupEventArgs e)
    {
        if (e.type == typeof(DialogPopup))
        {
            Root.PopupManager.CurrentPopupClose -= OnCurrentPopupClose;
            if ((e.data as DialogClosingArgs).wasButton)
            {
                if (_currentChapter.Index == 0)
                {
                    ShowAnimateRaceDetails(_races[0]);
                }
                else
                {
                    HideAllButton();
                    _currentChapter = _raceChapters[0];
                    UpdateNextPrevButton(_currentChapter.Index);
                    _races = _currentChapter.RaceList.ToList();
                    _currentRace = _races[0];
                    // Picks the race to stand at from the loader's RaceStates. If the first race
                    // is playable (no failure, or only a missing token) without bronze, or the
                    // last race lacks bronze, it is the last playable race; otherwise -1. For
                    // example, states [bronze, playable, locked, locked] give 1, and all bronze
                    // gives -1. UpdateRaceBtnsContent recomputes it right after.
                    _lastRaceIndexUnlocked = (((_menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.None || _menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.MissingToken) && !_menuCareer.RaceStates.FirstOrDefault().RaceProg.HasBronze) || !_menuCareer.RaceStates.LastOrDefault().RaceProg.HasBronze) ? _menuCareer.RaceStates.IndexOf(_menuCareer.RaceStates.Where((MenuCareerLoader.RaceState r) => r.RaceValidateReason == Race.EInvalidRaceReason.None || r.RaceValidateReason == Race.EInvalidRaceReason.MissingToken).LastOrDefault()) : (-1);
                    UpdateRaceBtnsContent();
                    // OnCarReachNewPoint is detached before GoToChapter because
                    // OnMenuCareerManagerLoaded attaches it again; this keeps the subscription
                    // single.
                    if (_menuCareer.MenuCareerManager != null)
                    {
                        _menuCareer.MenuCareerManager.OnCarReachNewPoint -= OnCarReachNewPoint;
                    }
                    _menuCareer.GoToChapter(_currentChapter.Index);
                    // The logo is rebuilt because its side depends on the newly displayed chapter.
                    if (_logo != null)
                    {
                        RemoveChild(_logo);
                        _logo = null;
                    }
                    if (_currentChapter.Index != _raceChapters[_lastChapterIndex].Index)
                    {
                        CreatePlayerLogo(_currentChapter.Index > _raceChapters[_lastChapterIndex].Index);
                    }
                    CareerRaceDetailMenuArgs param = new CareerRaceDetailMenuArgs
                    {
                        campaign = _currentCampaign,
                        chapter = _currentChapter,
                        race = _currentRace,
                        racingProgress = _racingProgression
                    };
                    MenuStack.Push(typeof(CareerRaceDetailsMenu), param);
                }
            }
        }
    }

    /// <summary>
    /// Builds the race buttons on the first call and reuses them by position afterwards, so a later
    /// chapter needs no more races than the button list holds. For each race it first writes
    /// progress and the requirement check into the loader's RaceStates, then reads lock status and
    /// progress back from there, so button and map agree. UpdateRaceStatus runs once all states are
    /// set.
    /// </summary>
    private void UpdateRaceButtons()
    {
        DateTime now = DateTime.Now;
        bool isFirstCall = !_raceBtnList.Any();
        int buttonIndex = 0;
        foreach (Race item in _currentChapter.RaceList.ToList())
        {
            bool isBoss = false;
            // A race counts as a boss race when its trophy-condition set has the Id "Boss".
            if (item.ListTrophyConditions.Id == "Boss")
            {
                isBoss = true;
            }
            CareerRaceButtonV3 careerRaceButtonV = isFirstCall ? DisplayObject.Create<CareerRaceButtonV3>(typeof(CareerRaceButtonV3)) : _raceBtnList.ElementAt(buttonIndex);
            careerRaceButtonV.IsBoss = isBoss;
            careerRaceButtonV.SetContent(item);
            _menuCareer.UpdateRaceChapterStates(buttonIndex, _racingProgression.GetRaceProgression(_currentChapter).GetRaceProgress(item.Index), item.ValidateRequirement(_currentChapter, _racingProgression));
            careerRaceButtonV.SetLockStatus(_menuCareer.RaceStates[buttonIndex].RaceValidateReason, _racingProgression);
            careerRaceButtonV.SetRaceProgress(_menuCareer.RaceStates[buttonIndex].RaceProg);
            if (isFirstCall)
            {
                careerRaceButtonV.TouchTap += OnRaceClicked;
                _raceBtnsContainer.AddChild(careerRaceButtonV);
                _raceBtnList.Add(careerRaceButtonV);
            }
            buttonIndex++;
        }
        _menuCareer.UpdateRaceStatus();
    }

    /// <summary>
    /// Clears the selection on every button. Only when the displayed chapter is the furthest
    /// unlocked one does it select the button whose race Index equals _lastRaceIndexUnlocked; with
    /// -1 nothing is selected.
    /// </summary>
    private void SetSelectedRace()
    {
        bool isFirstCall = !_raceBtnList.Any();
        int buttonIndex = 0;
        foreach (Race item in _currentChapter.RaceList.ToList())
        {
            CareerRaceButtonV3 careerRaceButtonV = isFirstCall ? DisplayObject.Create<CareerRaceButtonV3>(typeof(CareerRaceButtonV3)) : _raceBtnList.ElementAt(buttonIndex);
            careerRaceButtonV.Selected = false;
            if (_currentChapter.Index == _lastChapterIndex)
            {
                careerRaceButtonV.Selected = ((careerRaceButtonV.Index == _lastRaceIndexUnlocked) ? true : false);
            }
            buttonIndex++;
        }
    }

    /// <summary>
    /// Makes any hidden buttons visible again, then pushes the details menu for the tapped button's
    /// race.
    /// </summary>
    private void OnRaceClicked(object sender, TouchEventArgs touchEvent)
    {
        if (!_lockedInteractions)
        {
            ShowAllBtns();
            CareerRaceButtonV3 careerRaceButtonV = sender as CareerRaceButtonV3;
            ShowAnimateRaceDetails(careerRaceButtonV.Data);
        }
    }

    /// <summary>
    /// The loop condition stops before the first button while the loader is missing or still
    /// loading, so nothing is revealed then.
    /// </summary>
    private void ShowAllBtns()
    {
        for (int i = 0; i < _raceBtnList.Count && _menuCareer != null && !_menuCareer.IsInLoading; i++)
        {
            if (!_raceBtnList[i].Visible)
            {
                _raceBtnList[i].Visible = true;
            }
        }
    }

    /// <summary>
    /// Decides whether the car must travel. If a race is pending and is not the stored recent race,
    /// the car moves there, or waits for a before-move dialog that OnDialogFinished follows with
    /// the move. If nothing is pending and the stored race is the chapter's last, or another
    /// chapter is shown, and no end-of-chapter dialog starts, the car drives to the chapter end
    /// unless this is the final chapter. For example, recent 2 and pending 3 moves the car to 3.
    /// </summary>
    public void UpdateCarPosition()
    {
        int? recentRaceIndex = _currentChapter.RaceList.Where((Race r) => r.RaceID == _racingProgression.MostRecentRaceCareerMenuStr).FirstOrDefault()?.Index;
        if (_lastRaceIndexUnlocked != -1 && (!recentRaceIndex.HasValue || recentRaceIndex.Value != _lastRaceIndexUnlocked))
        {
            if (!ShowDialogBeforeCarMove())
            {
                MoveCar();
            }
        }
        else if (recentRaceIndex.HasValue && (recentRaceIndex.Value == _currentChapter.RaceList.Count - 1 || _lastChapterIndex != _currentChapter.Index) && _lastRaceIndexUnlocked == -1 && !ShowDialogOnChapterComplete())
        {
            if (_currentChapter.Index != _currentCampaign.ChaptersList.Count - 1)
            {
                // Input stays locked until OnCarReachNewPoint reports the arrival at the chapter
                // end.
                LockInteraction();
                MoveCar(999);
            }
        }
    }

    /// <summary>
    /// Sends the car along the map path to a race point, or to 999, which OnCarReachNewPoint treats
    /// as the chapter end. The target race is stored as most recent so the next UpdateCarPosition
    /// sees no pending move. The first branch tests the field rather than the override, so the next
    /// chapter's first race is recorded only when the field is -1 and another chapter exists.
    /// </summary>
    private void MoveCar(int _lastRaceIndexUnlockedOverride = -1)
    {
        int targetPoint;
        if (_lastRaceIndexUnlockedOverride == -1)
        {
            targetPoint = _lastRaceIndexUnlocked;
        }
        else
        {
            targetPoint = _lastRaceIndexUnlockedOverride;
        }
        int lastRaceIndexUnlocked = targetPoint;
        _menuCareer.MenuCareerManager.LetLineGoToPosition(lastRaceIndexUnlocked);
        ShowAllBtns();
        if (_lastRaceIndexUnlocked != -1 && _lastRaceIndexUnlocked < _currentChapter.RaceList.Count)
        {
            string raceID = _currentChapter.RaceList[_lastRaceIndexUnlocked].RaceID;
            _racingProgression.SetMostRecentRaceCareerMenu(raceID);
        }
        else if (lastRaceIndexUnlocked == 999 && _lastChapterIndex + 1 < _raceChapters.Count)
        {
            string nextChapterRaceID = _currentCampaign.ChaptersList[_lastChapterIndex + 1].RaceList.First().Id;
            _racingProgression.SetMostRecentRaceCareerMenu(nextChapterRaceID);
        }
    }

    /// <summary>
    /// Runs once the map foreground exists. It collects every lock decoration under the loader's
    /// object, then places the lock bubbles and the coming-soon sign, which both depend on that
    /// list.
    /// </summary>
    private void OnFgLoaded()
    {
        _buildingList = _menuCareer.GameObject.FindComponents<DecorationLockComponent>(GameExt.FindDirection.Down).ToList();
        RefreshLockBubble();
        RefreshComingSoonGate();
    }

    /// <summary>
    /// Hides the sign, then shows it again only if the construction gate decoration is found and
    /// not destroyed, taking the gate's world position for placement.
    /// </summary>
    private void RefreshComingSoonGate()
    {
        if (_comingSoonContainer != null)
        {
            _comingSoonContainer.Visible = false;
        }
        DecorationLockComponent decorationLockComponent = _buildingList.Where((DecorationLockComponent dlc) => dlc.GameObject.Name == "map_tiregate_construction_deco_rotated").FirstOrDefault();
        if (decorationLockComponent != null && !decorationLockComponent.Destroyed)
        {
            _comingSoonGatePos = decorationLockComponent.GameObject.WorldPosition;
            AddComingSoonBox();
        }
    }

    /// <summary>
    /// Creates the sign lazily; UnloadMenu nulls it, so the next load builds a fresh one inside the
    /// emptied container.
    /// </summary>
    private void AddComingSoonBox()
    {
        if (_comingSoonContainer == null)
        {
            CreateComingSoonContainer();
        }
        _comingSoonContainer.Visible = true;
        UpdateComingSoonPosition();
    }

    /// <summary>
    /// The background is the text size plus 40 by 20, so 140 by 70 around the 100 by 50 text, with
    /// 26-pixel nine-slice borders. The text is centred in it at (20, 10).
    /// </summary>
    private void CreateComingSoonContainer()
    {
        _comingSoonContainer = new ContainerControl();
        _raceBtnsContainer.AddChild(_comingSoonContainer);
        TextBase textBase = new TextBase
        {
            FontName = "rajdhani_semibold",
            FontSize = 40,
            Width = 100f,
            Height = 50f,
            Align = TextFormatAlign.Center,
            VAlign = TextFormatVAlign.Middle,
            TextColor = 16777215u,
            AntiSpillType = AntiSpillType.None,
            Text = "menu.COMING_SOON".LocString()
        };
        NineSliceSprite nineSliceSprite = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.racing.bg_race, textBase.Width + 40f, textBase.Height + 20f, 26f, 26f, 26f, 26f);
        _comingSoonContainer.AnchorBounds = new Rectangle(0f, 0f, nineSliceSprite.Width, nineSliceSprite.Height);
        _comingSoonContainer.AddChild(nineSliceSprite);
        textBase.X = _comingSoonContainer.Width * 0.5f - textBase.Width * 0.5f;
        textBase.Y = _comingSoonContainer.Height * 0.5f - textBase.Height * 0.5f;
        _comingSoonContainer.AddChild(textBase);
    }

    /// <summary>
    /// Centres the sign on the gate's projected screen point, converted into the parent's
    /// coordinates.
    /// </summary>
    private void UpdateComingSoonPosition()
    {
        Vector2 gatePosOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreen(_comingSoonGatePos));
        _comingSoonContainer.X = gatePosOnScreen.X - _comingSoonContainer.AnchorBounds.Width * 0.5f;
        _comingSoonContainer.Y = gatePosOnScreen.Y - _comingSoonContainer.Height * 0.5f;
    }

    /// <summary>
    /// If the chapter reward is claimed, all decorations unlock and no bubbles remain; in the last
    /// chapter the end and last gates are named in the unlock call. Otherwise decorations are
    /// locked and a bubble goes over each decoration that is not one of the three gates. fromClaim
    /// makes the old bubbles play their unlock animation instead of vanishing.
    /// </summary>
    private void RefreshLockBubble(bool fromClaim = false)
    {
        RacingProgression.MilestoneData.MilestoneState milestoneState = _racingProgression.IsCompletitionRewardReadyToCLaim(_currentChapter);
        HideLockBubbles(fromClaim);
        if (milestoneState == RacingProgression.MilestoneData.MilestoneState.Claimed)
        {
            _decolistPosition = new List<Vector3>();
            string decorationIDSeparatedBySlash = ((_currentChapter.RaceChapterID != _raceChapters.Last().RaceChapterID) ? string.Empty : "end_gate|last_gate");
            _menuCareer.CareerLayout.UnlockAllDecorations(decorationIDSeparatedBySlash);
        }
        else
        {
            _menuCareer.CareerLayout.LockAllDecorations(string.Empty);
            _decolistPosition = _buildingList.Where((DecorationLockComponent dlc) => dlc.DecorationID != "last_gate" && dlc.DecorationID != "start_gate" && dlc.DecorationID != "end_gate").Select((DecorationLockComponent dlc) => dlc.GameObject.WorldPosition).ToList();
            AddLockBubbles();
        }
    }

    /// <summary>
    /// Stops each bubble's running animation first. When called from a claim, the bubbles animate
    /// open and the decorations unlock under the same last-chapter gate rule as RefreshLockBubble;
    /// otherwise the bubbles just hide.
    /// </summary>
    private void HideLockBubbles(bool fromClaim)
    {
        for (int i = 0; i < _lockedBubbleList.Count; i++)
        {
            _lockedBubbleList[i].KillAnim();
            if (!fromClaim)
            {
                _lockedBubbleList[i].Hide();
            }
            else
            {
                _lockedBubbleList[i].UnlockAnim();
            }
        }
        if (fromClaim)
        {
            string decorationIDSeparatedBySlash = ((_currentChapter.RaceChapterID != _raceChapters.Last().RaceChapterID) ? string.Empty : "end_gate|last_gate");
            _menuCareer.CareerLayout.UnlockAllDecorations(decorationIDSeparatedBySlash);
        }
    }

    /// <summary>
    /// Grows the bubble pool until there is one bubble per locked position; it never shrinks, and
    /// UpdateLockBubblePos hides the surplus.
    /// </summary>
    private void AddLockBubbles()
    {
        if (_lockedBubbleList.Count < _decolistPosition.Count)
        {
            while (_lockedBubbleList.Count < _decolistPosition.Count)
            {
                RaceCareerLockDecoAsset raceCareerLockDecoAsset = new RaceCareerLockDecoAsset();
                _lockedBubbleList.Add(raceCareerLockDecoAsset);
                _raceBtnsContainer.AddChild(raceCareerLockDecoAsset);
            }
        }
        UpdateLockBubblePos();
    }

    /// <summary>
    /// Does nothing when no positions are known. Bubble i follows position i, centred horizontally
    /// and raised by its own height plus 20 so it sits above the decoration. A bubble detached by
    /// UnloadMenu's RemoveAllChildren is re-added before showing.
    /// </summary>
    private void UpdateLockBubblePos()
    {
        if (_decolistPosition != null && _decolistPosition.Count != 0)
        {
            for (int i = 0; i < _lockedBubbleList.Count; i++)
            {
                RaceCareerLockDecoAsset raceCareerLockDecoAsset = _lockedBubbleList[i];
                if (i < _decolistPosition.Count)
                {
                    Vector2 decoPosOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreen(_decolistPosition[i]));
                    if (raceCareerLockDecoAsset.Parent == null)
                    {
                        _raceBtnsContainer.AddChild(raceCareerLockDecoAsset);
                    }
                    raceCareerLockDecoAsset.Show(i);
                    raceCareerLockDecoAsset.X = decoPosOnScreen.X - raceCareerLockDecoAsset.AnchorBounds.Width * 0.5f;
                    raceCareerLockDecoAsset.Y = decoPosOnScreen.Y - raceCareerLockDecoAsset.AnchorBounds.Height - 20f;
                }
                else
                {
                    raceCareerLockDecoAsset.Hide();
                }
            }
        }
    }

    /// <summary>
    /// Runs when the map has loaded. It attaches a DialogManager to the map manager's object for
    /// chapter dialogs, with saving off, and wires the loader and layout events.
    /// </summary>
    private void OnMenuCareerLoaded()
    {
        _dialogManager = _menuCareer.MenuCareerManager.GameObject.AddComponent<DialogManager>();
        _dialogManager.OnDialogFinished += OnDialogFinished;
        _dialogManager.OnDialogIndexShown += OnDialogIndexShown;
        _dialogManager.CanSave = false;
        // The car may already be in place before this handler subscribes, so the handler is also
        // run directly.
        if (_menuCareer.IsPlayerCarOnPosition)
        {
            OnPlayerCarOnPosition();
        }
        _menuCareer.OnPlayerCarOnPosition += OnPlayerCarOnPosition;
        _menuCareer.CareerLayout.OnDecorationSelected += OnBuildingSelected;
        _menuCareer.OnCameraFrustrumChanged += OnCameraFrustrumChanged;
        // The chapter hit areas go to the projected top corners of the camera view, moved 2 units
        // down the screen direction, and the next-chapter area is right-aligned to the right
        // corner.
        Vector3 leftTopPoint = _menuCareer.LeftTopVertex + _menuCareer.DirToptoBottomOfScreenNormalized * 2f;
        Vector3 rightTopPoint = _menuCareer.RightTopVertex + _menuCareer.DirToptoBottomOfScreenNormalized * 2f;
        Vector2 leftTopOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreen(leftTopPoint));
        Vector2 rightTopOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreen(rightTopPoint));
        _nextChapterBtn.X = rightTopOnScreen.X - _nextChapterBtn.Width;
        _previousChapterBtn.X = leftTopOnScreen.X;
        int? recentRaceIndex = _currentChapter.RaceList.Where((Race r) => r.RaceID == _racingProgression.MostRecentRaceCareerMenuStr).FirstOrDefault()?.Index;
        // Selects the pending race button, or the first button when nothing is pending. This
        // happens only in the furthest chapter, and not once the campaign's final race is current.
        if (_currentChapter.Index == _lastChapterIndex && _currentRace.Id != _currentCampaign.ChaptersList.Last().RaceList.Last().Id)
        {
            int index = ((_lastRaceIndexUnlocked != -1) ? _lastRaceIndexUnlocked : 0);
            _raceBtnList[index].Selected = true;
        }
        // The buttons are registered with Interactions again for this chapter, and the menu is
        // reported as shown.
        Interactions.ClearRegisteredControl(MenusTypes.RaceCareerRaceButtonMenu);
        Interactions.RegisterControl<CareerRaceButtonV3>(MenusTypes.RaceCareerRaceButtonMenu, _raceBtnList.ToArray());
        Interactions.StateChanged(MenusTypes.RaceCareerMenu, UserInterface.Bridges.MenuInteractions.MenuStates.Shown);
    }

    /// <summary>
    /// A frustum change runs the whole car-in-place handler again, including button placement and
    /// the car-move check.
    /// </summary>
    private void OnCameraFrustrumChanged()
    {
        OnPlayerCarOnPosition();
    }

    /// <summary>
    /// Attached whenever the loader reports its manager loaded; every call site of GoToChapter
    /// detaches it first.
    /// </summary>
    private void OnMenuCareerManagerLoaded()
    {
        _menuCareer.MenuCareerManager.OnCarReachNewPoint += OnCarReachNewPoint;
    }

    /// <summary>
    /// Handles a tapped map decoration. The last gate opens the coming-soon menu and the start gate
    /// goes back a chapter. The end gate advances only once it is unlocked. Any other locked
    /// decoration shows a floating message carrying its ID.
    /// </summary>
    private void OnBuildingSelected(DecorationLockComponent d)
    {
        if (!_lockedInteractions)
        {
            string decorationID = d.DecorationID;
            bool isDecorationLocked = d.IsDecorationLocked;
            switch (decorationID)
            {
                case "last_gate":
                    MenuStack.Push(typeof(CareerComingSoonMenu));
                    break;
                case "start_gate":
                    _previousChapter(true);
                    break;
                case "end_gate":
                    if (isDecorationLocked)
                    {
                        (Root as RootAction).FloatingText.SendFloatingText("menu.COMPLETE_CHAPTER_TO_UNLOCK".LocString());
                    }
                    else
                    {
                        nextChapter();
                    }
                    break;
                default:
                    {
                        if (isDecorationLocked)
                        {
                            (Root as RootAction).FloatingText.SendFloatingText("menu.CAREER_DECO_LOCKED".LocString(decorationID));
                        }
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// When the push argument names a race in the displayed chapter, the camera focuses it and its
    /// details open. The buttons are then placed. In the reward flow the reward box appears;
    /// otherwise the car-move check runs, and the overlays are realigned if the details menu is on
    /// top.
    /// </summary>
    private void OnPlayerCarOnPosition()
    {
        if (_args != null && _races.Contains(_args.Race))
        {
            _menuCareer.MoveCameraToSpecificRace(_args.Race.Index);
            ShowAnimateRaceDetails(_args.Race);
        }
        UpdateRacePointOnSCreen();
        if (_args != null && _args.HasCompleteRewards)
        {
            ShowRewards();
        }
        else
        {
            UpdateCarPosition();
            if (Root != null && Root.MenuStack.Top is CareerRaceDetailsMenu)
            {
                UpdateRaceUIElementsPosition();
            }
        }
    }

    private void OnPlayerCarLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
    {
        // Keeps the object the visual loader produced last.
        _playerCar = e.LoadedObject.Loader.LastObjectLoaded;
    }

    /// <summary>
    /// Builds the persistent widgets once: the race-button container, the two chapter hit areas,
    /// the header and the footer. It also builds a half-transparent blocker and the reward box,
    /// which stay hidden until ShowRewards.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        _stageBounds = LocalViewport;
        AnchorBounds = _stageBounds;
        _raceBtnsContainer = new ContainerControl();
        AddChild(_raceBtnsContainer);
        // The hit areas are 300 wide and half the stage high, centred vertically. An alpha of
        // 1e-05 keeps them effectively invisible while they stay Visible and take TouchTap.
        _previousChapterBtn = new RectangleSprite(new Rectangle(0f, 0f, 300f, _stageBounds.Height * 0.5f), Color32.Black, Color32.Black)
        {
            Alpha = 1E-05f
        };
        _previousChapterBtn.Y = _stageBounds.Y + _stageBounds.Height * 0.5f - _previousChapterBtn.Height * 0.5f;
        _raceBtnsContainer.AddChild(_previousChapterBtn);
        _nextChapterBtn = new RectangleSprite(new Rectangle(0f, 0f, 300f, _stageBounds.Height * 0.5f), Color32.Black, Color32.Black);
        _nextChapterBtn.Y = _stageBounds.Y + _stageBounds.Height * 0.5f - _nextChapterBtn.Height * 0.5f;
        _nextChapterBtn.Alpha = 1E-05f;
        _raceBtnsContainer.AddChild(_nextChapterBtn);
        CreateHeader();
        CreateFooter();
        _blocker = new RectangleSprite(_stageBounds, Color32.Black, Color32.Black)
        {
            Alpha = 0.5f,
            Visible = false
        };
        AddChild(_blocker);
        _levelUpUnlockBox = new LevelUpUnlockBox(RecapBoxMode.levelUp);
        AddChild(_levelUpUnlockBox);
        _levelUpUnlockBox.AnchorReference = AnchorReference.Parent;
        _levelUpUnlockBox.HAnchor = HorizontalAnchor.CENTER;
        _levelUpUnlockBox.VAnchor = VerticalAnchor.MIDDLE;
        _levelUpUnlockBox.Visible = false;
        _levelUpUnlockBox.CloseButton.Visible = false;
    }

    /// <summary>
    /// Lays the header out from right to left: the close button flush with the right edge, the keys
    /// 50 to its left and the blueprint currency 50 further left. With a 1920 width and a 130-wide
    /// close button, their X values are 1790, 1450 and 1110.
    /// </summary>
    public void CreateHeader()
    {
        _header = new ContainerControl
        {
            AnchorBounds = new Rectangle(0f, 0f, _stageBounds.Width, 140f),
            VAnchor = VerticalAnchor.TOP,
            HAnchor = HorizontalAnchor.Center
        };
        AddChild(_header);
        _trophyBtn = new RaceCareerTrophiesButton();
        _trophyBtn.Y = 25f;
        _trophyBtn.TrophyAmount = 0;
        _trophyBtn.TouchTap += OnTrophiesClicked;
        _header.AddChild(_trophyBtn);
        _closeButton = MenuUtils.CreateBitmapButton(130f, 80f, UserInterface.Assets.common.btn_home, null, null);
        _closeButton.Name = "btn_close";
        _closeButton.X = _header.AnchorBounds.Width - _closeButton.AnchorBounds.Width;
        _closeButton.Y = 25f;
        _header.AddChild(_closeButton);
        _keysButton = new CurrencyButton(290f, 90f, UserInterface.Config.Constants.CURRENCYID_KEYS)
        {
            Name = "keysButton"
        };
        _keysButton.X = _closeButton.X - _keysButton.Width - 50f;
        _keysButton.Y = _closeButton.Y;
        _header.AddChild(_keysButton);
        _bpcButton = new CurrencyButton(290f, 90f, UserInterface.Config.Constants.BLUEPRINT_CURRENCY)
        {
            Name = "bpcButton"
        };
        _bpcButton.X = _keysButton.X - _bpcButton.Width - 50f;
        _bpcButton.Y = _keysButton.Y;
        _header.AddChild(_bpcButton);
    }

    /// <summary>
    /// The right half holds the chapter number and name, right-aligned 25 in from the edge and
    /// placed 75 and 25 above the bottom; OnPush and UpdateRaceBtnsContent overwrite their text.
    /// The left side holds a 475 by 100 panel whose top half is the progress title and whose bottom
    /// half is the completion percentage.
    /// </summary>
    private void CreateFooter()
    {
        _footer = new ContainerControl
        {
            AnchorBounds = new Rectangle(0f, 0f, _stageBounds.Width, 140f),
            VAnchor = VerticalAnchor.BOTTOM,
            HAnchor = HorizontalAnchor.Center
        };
        AddChild(_footer);
        _chapterLabel = new TextBase
        {
            Name = "_chapterLabel",
            FontSize = 30,
            Width = _footer.AnchorBounds.Width * 0.5f
        };
        _chapterLabel.Leading -= 13;
        _chapterLabel.Height = 40f;
        _chapterLabel.AntiSpillType = AntiSpillType.None;
        _chapterLabel.FontName = "rajdhani_semibold";
        _chapterLabel.TextColor = 16777215u;
        _chapterLabel.Align = TextFormatAlign.Right;
        _chapterLabel.VAlign = TextFormatVAlign.Middle;
        _chapterLabel.MouseEnabled = false;
        _chapterLabel.Text = "menu.CHAPTER".LocString() + 1;
        _chapterLabel.Multiline = false;
        _chapterLabel.X = _footer.AnchorBounds.Width - _chapterLabel.Width - 25f;
        _chapterLabel.Y = _footer.AnchorBounds.Height - _chapterLabel.Height - 75f;
        _chapterLabel.Filters = TextColors.DarkBlueShadow;
        _footer.AddChild(_chapterLabel);
        _chapterTitleLabel = new TextBase
        {
            Filters = TextColors.DarkBlueShadow,
            Name = "_chapterTitleLabel",
            FontSize = 50,
            Width = _footer.AnchorBounds.Width * 0.5f,
            Height = 40f,
            AntiSpillType = AntiSpillType.None,
            FontName = "Raleway_SemiBoldItalic",
            TextColor = 16777215u,
            Align = TextFormatAlign.Right,
            VAlign = TextFormatVAlign.Middle,
            MouseEnabled = false,
            Text = "HOMETOWN SHOWDOWN",
            Multiline = false
        };
        _chapterTitleLabel.X = _footer.AnchorBounds.Width - _chapterTitleLabel.Width - 25f;
        _chapterTitleLabel.Y = _footer.AnchorBounds.Height - _chapterTitleLabel.Height - 25f;
        _footer.AddChild(_chapterTitleLabel);
        NineSliceBase nineSliceBase = new NineSliceBase(UserInterface.Assets.racing.bg_race, 475f, 100f, new Rectangle(9f, 9f, 9f, 9f));
        nineSliceBase.X = 15f;
        nineSliceBase.Y = _footer.AnchorBounds.Height - nineSliceBase.Height - 25f;
        _footer.AddChild(nineSliceBase);
        TextBase textBase = new TextBase
        {
            Name = "chapterProgTitle",
            FontSize = 38,
            Width = nineSliceBase.Width,
            Height = nineSliceBase.Height * 0.5f,
            AntiSpillType = AntiSpillType.Squeeze,
            FontName = "rajdhani_semibold",
            TextColor = 16777215u,
            Align = TextFormatAlign.Center,
            VAlign = TextFormatVAlign.Bottom,
            MouseEnabled = false,
            Text = "menu.CAREER_PROGRESS".LocString(),
            Multiline = false
        };
        textBase.X = nineSliceBase.X;
        textBase.Y = nineSliceBase.Y;
        _footer.AddChild(textBase);
        _chapterProgLabel = new TextBase
        {
            Name = "_chapterProgLabel",
            FontSize = 28,
            Width = nineSliceBase.Width,
            Height = nineSliceBase.Height * 0.5f,
            AntiSpillType = AntiSpillType.Squeeze,
            FontName = "rajdhani_semibold",
            TextColor = 12120575u,
            Filters = TextColors.LightBlueShadow,
            Align = TextFormatAlign.Center,
            VAlign = TextFormatVAlign.Top,
            MouseEnabled = false,
            Text = "0% " + "menu.COMPLETED".LocString(),
            Multiline = false
        };
        _chapterProgLabel.X = nineSliceBase.X;
        _chapterProgLabel.Y = textBase.Y + textBase.Height;
        _footer.AddChild(_chapterProgLabel);
    }

    /// <summary>
    /// When another chapter is shown, returns the map to the furthest unlocked chapter using the
    /// same steps as nextChapter; a tap while already there does nothing.
    /// </summary>
    private void OnRecenterOnCar(object sender, TouchEventArgs touchEvent)
    {
        if (!(_menuCareer.CurrentChapterIndex == _lastChapterIndex))
        {
            HideAllButton();
            _currentChapter = _raceChapters[_lastChapterIndex];
            _races = _currentChapter.RaceList.ToList();
            _currentRace = _races[_racingProgression.GetLastRaceIndexUnlocked(_currentChapter.Id)];
            _lastRaceIndexUnlocked = (((_menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.None || _menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.MissingToken) && !_menuCareer.RaceStates.FirstOrDefault().RaceProg.HasBronze) || !_menuCareer.RaceStates.LastOrDefault().RaceProg.HasBronze) ? _menuCareer.RaceStates.IndexOf(_menuCareer.RaceStates.Where((MenuCareerLoader.RaceState r) => r.RaceValidateReason == Race.EInvalidRaceReason.None || r.RaceValidateReason == Race.EInvalidRaceReason.MissingToken).LastOrDefault()) : (-1);
            UpdateRaceBtnsContent();
            UpdateNextPrevButton(_currentChapter.Index);
            if (_menuCareer.MenuCareerManager != null)
            {
                _menuCareer.MenuCareerManager.OnCarReachNewPoint -= OnCarReachNewPoint;
            }
            _menuCareer.GoToChapter(_lastChapterIndex);
        }
    }

    /// <summary>
    /// Advances the displayed chapter by one and wraps to 0 after the last, so with 5 chapters
    /// index 4 goes to 0. While _raceOfLastChapterJustCompleted is set, only a forced call moves,
    /// which lets the end-of-chapter trip pass the guard. The portal sound plays either way.
    /// </summary>
    private void nextChapter(bool forced = false)
    {
        _audioGlobalActorComponent?.StartAction("RaceCareerMenu_travel_portal");
        if (_menuCareer != null && (!_raceOfLastChapterJustCompleted || forced))
        {
            HideAllButton();
            int chapterIndex = (_currentChapter.Index + 1) % _raceChapters.Count;
            UpdateNextPrevButton(chapterIndex);
            _currentChapter = _raceChapters[chapterIndex];
            _races = _currentChapter.RaceList.ToList();
            _currentRace = _races[_racingProgression.GetLastRaceIndexUnlocked(_currentChapter.Id)];
            // Derived from states that still belong to the previous chapter; UpdateRaceBtnsContent
            // recomputes it from the refreshed ones.
            _lastRaceIndexUnlocked = (((_menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.None || _menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.MissingToken) && !_menuCareer.RaceStates.FirstOrDefault().RaceProg.HasBronze) || !_menuCareer.RaceStates.LastOrDefault().RaceProg.HasBronze) ? _menuCareer.RaceStates.IndexOf(_menuCareer.RaceStates.Where((MenuCareerLoader.RaceState r) => r.RaceValidateReason == Race.EInvalidRaceReason.None || r.RaceValidateReason == Race.EInvalidRaceReason.MissingToken).LastOrDefault()) : (-1);
            UpdateRaceBtnsContent();
            if (_menuCareer.MenuCareerManager != null)
            {
                _menuCareer.MenuCareerManager.OnCarReachNewPoint -= OnCarReachNewPoint;
            }
            _menuCareer.GoToChapter(chapterIndex);
            if (_logo != null)
            {
                RemoveChild(_logo);
                _logo = null;
            }
            // The logo appears only away from the furthest unlocked chapter, on the left when the
            // displayed chapter is past it and on the right otherwise.
            if (chapterIndex != _raceChapters[_lastChapterIndex].Index)
            {
                CreatePlayerLogo(chapterIndex > _raceChapters[_lastChapterIndex].Index);
            }
        }
    }

    /// <summary>
    /// Only the previous-chapter hit area depends on the index: it is hidden at chapter 0 and shown
    /// otherwise.
    /// </summary>
    private void UpdateNextPrevButton(int chapterIndex)
    {
        if (chapterIndex == 0)
        {
            _previousChapterBtn.Visible = false;
        }
        else
        {
            _previousChapterBtn.Visible = true;
        }
    }

    /// <summary>
    /// From the final chapter this opens the coming-soon menu. Elsewhere, advancing needs the
    /// chapter reward to be claimed; until then a floating message asks the player to complete the
    /// chapter.
    /// </summary>
    private void OnNextChapterClicked(object sender, TouchEventArgs touchEvent)
    {
        if (_lockedInteractions) return;
        if (_currentChapter.Index == _raceChapters.Count - 1)
        {
            MenuStack.Push(typeof(CareerComingSoonMenu));
            return;
        }
        RacingProgression.MilestoneData.MilestoneState milestoneState = _racingProgression.IsCompletitionRewardReadyToCLaim(_currentChapter);
        if (milestoneState != RacingProgression.MilestoneData.MilestoneState.Claimed)
        {
            (Root as RootAction).FloatingText.SendFloatingText("menu.COMPLETE_CHAPTER_TO_UNLOCK".LocString());
        }
        else
        {
            nextChapter();
        }
    }

    /// <summary>
    /// Always forced, so going back works even while _raceOfLastChapterJustCompleted is set.
    /// </summary>
    private void OnPreviousChapterClicked(object sender, TouchEventArgs touchEvent)
    {
        if (_lockedInteractions) return;
        _previousChapter(true);
    }

    /// <summary>
    /// Mirror of nextChapter going back one chapter. Wrapping uses the project's Mod extension, and
    /// the previous hit area is hidden at chapter 0.
    /// </summary>
    private void _previousChapter(bool forced = false)
    {
        _audioGlobalActorComponent?.StartAction("RaceCareerMenu_travel_portal");
        if (_menuCareer != null && (!_raceOfLastChapterJustCompleted || forced))
        {
            HideAllButton();
            int chapterIndex = (_currentChapter.Index - 1).Mod(_raceChapters.Count);
            _currentChapter = _raceChapters[chapterIndex];
            UpdateNextPrevButton(chapterIndex);
            _races = _currentChapter.RaceList.ToList();
            _currentRace = _races[_racingProgression.GetLastRaceIndexUnlocked(_currentChapter.Id)];
            // Like in nextChapter, this is recomputed inside UpdateRaceBtnsContent from the
            // refreshed states.
            _lastRaceIndexUnlocked = (((_menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.None || _menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.MissingToken) && !_menuCareer.RaceStates.FirstOrDefault().RaceProg.HasBronze) || !_menuCareer.RaceStates.LastOrDefault().RaceProg.HasBronze) ? _menuCareer.RaceStates.IndexOf(_menuCareer.RaceStates.Where((MenuCareerLoader.RaceState r) => r.RaceValidateReason == Race.EInvalidRaceReason.None || r.RaceValidateReason == Race.EInvalidRaceReason.MissingToken).LastOrDefault()) : (-1);
            UpdateRaceBtnsContent();
            if (_menuCareer.MenuCareerManager != null)
            {
                _menuCareer.MenuCareerManager.OnCarReachNewPoint -= OnCarReachNewPoint;
            }
            _menuCareer.GoToChapter(chapterIndex);
            if (_logo != null)
            {
                RemoveChild(_logo);
                _logo = null;
            }
            if (chapterIndex != _raceChapters[_lastChapterIndex].Index)
            {
                CreatePlayerLogo(chapterIndex > _raceChapters[_lastChapterIndex].Index);
            }
        }
    }

    /// <summary>
    /// Order matters here. UpdateRaceButtons refreshes RaceStates, the pending index is then
    /// derived from them, and SetSelectedRace needs that index.
    /// </summary>
    private void UpdateRaceBtnsContent()
    {
        UpdateRaceButtons();
        _chapterLabel.Text = "menu.CHAPTER".LocString() + " " + (_currentChapter.Index + 1);
        _chapterTitleLabel.Text = _currentChapter.Name.LocString().ToLocalUpper();
        ShowAllBtns();
        // Recomputed here because RaceStates now describe the displayed chapter.
        _lastRaceIndexUnlocked = (((_menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.None || _menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.MissingToken) && !_menuCareer.RaceStates.FirstOrDefault().RaceProg.HasBronze) || !_menuCareer.RaceStates.LastOrDefault().RaceProg.HasBronze) ? _menuCareer.RaceStates.IndexOf(_menuCareer.RaceStates.Where((MenuCareerLoader.RaceState r) => r.RaceValidateReason == Race.EInvalidRaceReason.None || r.RaceValidateReason == Race.EInvalidRaceReason.MissingToken).LastOrDefault()) : (-1);
        SetSelectedRace();
    }

    /// <summary>
    /// Opens the rewards popup unless the camera is moving, and refreshes the notification badge
    /// when the popup closes.
    /// </summary>
    private void OnTrophiesClicked(object sender, TouchEventArgs touchEvent)
    {
        if (!_menuCareer.IsCameraMoving)
        {
            Root?.PopupManager.ShowPopup(new PopupData(typeof(PopupCareerRewards))
            {
                closeOnBackButton = true
            });
            Root.PopupManager.CurrentPopupClose += OnCloseTrophyRewardsPopup;
        }
    }

    /// <summary>
    /// Unsubscribes on the first popup close, whatever the popup's type.
    /// </summary>
    private void OnCloseTrophyRewardsPopup(PopupEventArgs e)
    {
        Root.PopupManager.CurrentPopupClose -= OnCloseTrophyRewardsPopup;
        UpdateRewardsNotification();
    }

    /// <summary>
    /// The trophy badge shows how many milestones are in the Available state.
    /// </summary>
    private void UpdateRewardsNotification()
    {
        List<RacingProgression.MilestoneData> milestones = _racingProgression.GetMilestones();
        int availableCount = 0;
        foreach (RacingProgression.MilestoneData item in milestones)
        {
            if (item.State == RacingProgression.MilestoneData.MilestoneState.Available)
            {
                availableCount++;
            }
        }
        _trophyBtn.SetNotification(availableCount);
    }

    /// <summary>
    /// Hides race buttons and lock bubbles while the map changes; ShowAllBtns and
    /// UpdateLockBubblePos bring them back.
    /// </summary>
    private void HideAllButton()
    {
        _raceBtnList.ForEach(delegate (CareerRaceButtonV3 b)
        {
            b.Visible = false;
        });
        HideLockBubbles(fromClaim: false);
    }

    /// <summary>
    /// Places button i at the projected point of race position i, minus the 100 by 210 offsets;
    /// race positions beyond the button count are skipped. It then moves the chapter hit areas,
    /// realigns the other overlays and reveals the buttons.
    /// </summary>
    private void UpdateRacePointOnSCreen()
    {
        int buttonIndex = 0;
        foreach (MenuCareerManager.RacePosition item in _menuCareer.MenuCareerManager.RacePositions)
        {
            Vector2 racePointOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreenForRaceBtn(item));
            if (_raceBtnList.Count > buttonIndex)
            {
                _raceBtnList.ElementAt(buttonIndex).Visible = true;
                _raceBtnList.ElementAt(buttonIndex).X = racePointOnScreen.X - _raceBtnXoffset;
                _raceBtnList.ElementAt(buttonIndex).Y = racePointOnScreen.Y - _raceBtnYoffset;
            }
            buttonIndex++;
        }
        Vector3 leftTopPoint = _menuCareer.LeftTopVertex + _menuCareer.DirToptoBottomOfScreenNormalized * 2f;
        Vector3 rightTopPoint = _menuCareer.RightTopVertex + _menuCareer.DirToptoBottomOfScreenNormalized * 2f;
        Vector2 leftTopOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreen(leftTopPoint));
        Vector2 rightTopOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreen(rightTopPoint));
        _nextChapterBtn.X = rightTopOnScreen.X - _nextChapterBtn.Width;
        _previousChapterBtn.X = leftTopOnScreen.X;
        UpdateRaceUIElementsPosition();
        ShowAllBtns();
    }

    private bool HasBossInLastRace()
    {
        RaceChapter currentChapter = _currentChapter;
        string characterBossID;
        if (currentChapter == null)
        {
            characterBossID = null;
        }
        else characterBossID = currentChapter.RaceList.LastOrDefault()?.CharacterBossID;
        return (characterBossID != string.Empty);
    }

    /// <summary>
    /// Acts only when nothing is pending. It looks up the chapter dialog tied to the last race's
    /// win moment; if one exists it focuses the camera on the dialog's named race when there is
    /// one, starts the dialog and hides the buttons. Returning true stops UpdateCarPosition from
    /// moving the car, and OnDialogFinished later sends it to the chapter end.
    /// </summary>
    private bool ShowDialogOnChapterComplete()
    {
        if (_lastRaceIndexUnlocked == -1)
        {
            Race race = _currentChapter.RaceList.Last();
            DialogChapter dialogChapter = _currentChapter.DialogTablecRef?.Where((DialogChapter d) => d.RaceID == race.RaceID && d.MomentTriggerID == DialogChapter.momentTriggerID.EndRaceWin).FirstOrDefault();
            if (dialogChapter != null)
            {
                if (!string.IsNullOrEmpty(dialogChapter.MC_FocusCamOnRace))
                {
                    int? focusRaceIndex = _currentChapter.RaceList.Where((Race r) => r.RaceID == dialogChapter.MC_FocusCamOnRace).FirstOrDefault()?.Index;
                    if (focusRaceIndex.HasValue)
                    {
                        _menuCareer.MoveCameraToSpecificRace(focusRaceIndex.Value);
                    }
                }
                _dialogManager.LoadNewChapterDialog(Root, dialogChapter);
                HideAllButton();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Looks up the dialog tied to the pending race for the before-move moment. When one exists the
    /// car waits, because OnDialogFinished moves it once the dialog ends.
    /// </summary>
    private bool ShowDialogBeforeCarMove()
    {
        if (_lastRaceIndexUnlocked != -1 && _lastRaceIndexUnlocked < _currentChapter.RaceList.Count)
        {
            Race race = _currentChapter.RaceList.ElementAt(_lastRaceIndexUnlocked);
            DialogChapter dialogChapter = _currentChapter.DialogTablecRef?.Where((DialogChapter d) => d.RaceID == race.RaceID && d.MomentTriggerID == DialogChapter.momentTriggerID.BeforeCarMoves).FirstOrDefault();
            if (dialogChapter != null)
            {
                if (!string.IsNullOrEmpty(dialogChapter.MC_FocusCamOnRace))
                {
                    int? focusRaceIndex = _currentChapter.RaceList.Where((Race r) => r.RaceID == dialogChapter.MC_FocusCamOnRace).FirstOrDefault()?.Index;
                    if (focusRaceIndex.HasValue)
                    {
                        _menuCareer.OnCameraMovementCompleted += _onCameraMovementCompleted;
                        _menuCareer.MoveCameraToSpecificRace(focusRaceIndex.Value);
                    }
                }
                _dialogManager.LoadNewChapterDialog(Root, dialogChapter);
                HideAllButton();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same lookup for the after-move moment, run when the car arrives. With a focus race the
    /// dialog starts only after the camera pan, with input locked meanwhile; without one it starts
    /// at once, which needs Root. Returning true stops OnCarReachNewPoint from opening the race
    /// details directly.
    /// </summary>
    private bool ShowDialogAfterCarMove()
    {
        if (_lastRaceIndexUnlocked != -1 && _lastRaceIndexUnlocked < _currentChapter.RaceList.Count)
        {
            Race race = _currentChapter.RaceList.ElementAt(_lastRaceIndexUnlocked);
            DialogChapter dialogChapter = _currentChapter.DialogTablecRef?.Where((DialogChapter d) => d.RaceID == race.RaceID && d.MomentTriggerID == DialogChapter.momentTriggerID.AfterCarMoves).FirstOrDefault();
            if (dialogChapter != null)
            {
                if (!string.IsNullOrEmpty(dialogChapter.MC_FocusCamOnRace))
                {
                    int? focusRaceIndex = _currentChapter.RaceList.Where((Race r) => r.RaceID == dialogChapter.MC_FocusCamOnRace).FirstOrDefault()?.Index;
                    if (focusRaceIndex.HasValue)
                    {
                        // The callback detaches itself, starts the dialog and restores input once
                        // the camera has arrived.
                        _onCameraMovementCompleted = delegate
                        {
                            _menuCareer.OnCameraMovementCompleted -= _onCameraMovementCompleted;
                            _dialogManager.LoadNewChapterDialog(Root, dialogChapter);
                            _onCameraMovementCompleted = null;
                            UnlockInteraction();
                        };
                        LockInteraction();
                        _menuCareer.OnCameraMovementCompleted += _onCameraMovementCompleted;
                        _menuCareer.MoveCameraToSpecificRace(focusRaceIndex.Value, 500);
                    }
                    else
                    {
                        _dialogManager.LoadNewChapterDialog(Root, dialogChapter);
                    }
                }
                else
                {
                    if (Root != null)
                    {
                        _dialogManager.LoadNewChapterDialog(Root, dialogChapter);
                    }
                }
                return true;
            }
        }
        return false;
    }

    private void OnDialogIndexShown(DialogChapter dialogChapter, int lastIndexShown)
    {
    }

    /// <summary>
    /// Continues the sequence that each dialog paused. Before-move dialogs lead to MoveCar, after a
    /// pan to the dialog's race when a focus race is set. After-move dialogs open race details,
    /// again after a pan if focused. End-of-chapter dialogs send the car to the chapter end unless
    /// this is the campaign's final chapter.
    /// </summary>
    private void OnDialogFinished(DialogChapter dialogChapter)
    {
        if (dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.BeforeCarMoves)
        {
            if (!string.IsNullOrEmpty(dialogChapter.MC_FocusCamOnRace))
            {
                // Input stays locked during the pan, and MoveCar runs once the camera arrives.
                _onCameraMovementCompleted = delegate
                {
                    UnlockInteraction();
                    _menuCareer.OnCameraMovementCompleted -= _onCameraMovementCompleted;
                    _onCameraMovementCompleted = null;
                    MoveCar();
                };
                LockInteraction();
                _menuCareer.OnCameraMovementCompleted += _onCameraMovementCompleted;
                int? dialogRaceIndex = _currentChapter?.RaceList.Where((Race r) => r.RaceID == dialogChapter.RaceID).FirstOrDefault()?.Index;
                // Falls back to _lastRaceIndexUnlocked when the dialog's race is not in this
                // chapter.
                int cameraRaceIndex = (dialogRaceIndex.HasValue ? dialogRaceIndex : _lastRaceIndexUnlocked).Value;
                _menuCareer.MoveCameraToSpecificRace(cameraRaceIndex, 500);
            }
            else
            {
                MoveCar();
            }
        }
        if (dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.AfterCarMoves)
        {
            if (!string.IsNullOrEmpty(dialogChapter.MC_FocusCamOnRace))
            {
                int? dialogRaceIndex = _currentChapter?.RaceList.Where((Race r) => r.RaceID == dialogChapter.RaceID).FirstOrDefault()?.Index;
                int cameraRaceIndex = (dialogRaceIndex.HasValue ? dialogRaceIndex : _lastRaceIndexUnlocked).Value;
                // Race details open only after the camera reaches the dialog's race.
                _onCameraMovementCompleted = delegate
                {
                    _menuCareer.OnCameraMovementCompleted -= _onCameraMovementCompleted;
                    _onCameraMovementCompleted = null;
                    ShowAnimateRaceDetails(null);
                };
                _menuCareer.OnCameraMovementCompleted += _onCameraMovementCompleted;
                _menuCareer.MoveCameraToSpecificRace(cameraRaceIndex, 500);
            }
            else
            {
                ShowAnimateRaceDetails(null);
            }
        }
        if (dialogChapter.MomentTriggerID == DialogChapter.momentTriggerID.EndRaceWin && _currentChapter.Index != _currentCampaign.ChaptersList.Count - 1)
        {
            LockInteraction();
            MoveCar(999);
        }
    }

    /// <summary>
    /// Blocks the map and shows the reward box. It merges the completion rewards of every chapter
    /// in the push argument that has one into a single token table; claiming waits until Continue
    /// is pressed.
    /// </summary>
    private void ShowRewards()
    {
        _blocker.Visible = (_levelUpUnlockBox.Visible = true);
        _levelUpUnlockBox.ContinueButton.onClick += OnContinue;
        BaseTokenTable baseTokenTable = new BaseTokenTable();
        for (int i = 0; i < _args.Chapters.Count; i++)
        {
            if (_args.Chapters[i].CompletitionRewardVal != null)
            {
                baseTokenTable.FastAdd(_args.Chapters[i].CompletitionRewardVal.GetRewards(true));
            }
        }
        _levelUpUnlockBox.SetContent(baseTokenTable);
        _levelUpUnlockBox.StartAnimation();
    }

    /// <summary>
    /// Claims the shown rewards only now and clears HasCompleteRewards so later car-in-place events
    /// take the normal path. It then opens the lock bubbles with their unlock animation and runs
    /// the car-move check.
    /// </summary>
    private void OnContinue()
    {
        _args.HasCompleteRewards = false;
        _levelUpUnlockBox.ContinueButton.onClick -= OnContinue;
        _blocker.Visible = (_levelUpUnlockBox.Visible = false);
        for (int i = 0; i < _args.Chapters.Count; i++)
        {
            if (_args.Chapters[i].CompletitionRewardVal != null)
            {
                _racingProgression.ClaimChapterCompletitionReward(_args.Chapters[i].Id);
            }
        }
        HideLockBubbles(fromClaim: true);
        UpdateCarPosition();
        if (!(Root.MenuStack.Top is CareerRaceDetailsMenu))
        {
            UpdateRaceUIElementsPosition();
        }
    }

    /// <summary>
    /// Arrival ends the lock set for the trip. A race point shows its after-move dialog or, without
    /// one, the race details; point 999 is the chapter end and moves on to the next chapter.
    /// </summary>
    private void OnCarReachNewPoint(int pointIndex)
    {
        UnlockInteraction();
        Interactions.StateChanged(MenusTypes.RaceCareerMenu, UserInterface.Bridges.MenuInteractions.MenuStates.Changed);
        if (pointIndex != 999)
        {
            bool hasDialog = ShowDialogAfterCarMove();
            if (!hasDialog)
            {
                ShowAnimateRaceDetails();
            }
        }
        else
        {
            OnChaptercomplete();
        }
    }

    /// <summary>
    /// Forced because the guard flag may still be set; the flag is cleared only after the chapter
    /// has changed.
    /// </summary>
    private void OnChaptercomplete()
    {
        nextChapter(forced: true);
        _raceOfLastChapterJustCompleted = false;
    }

    /// <summary>
    /// Records the drag start point; only taps on the stage itself reveal hidden buttons.
    /// </summary>
    private void Stage_TouchBegin(object sender, TouchEventArgs touchEvent)
    {
        if (_lockedInteractions) return;
        if (!_menuCareer.IsCameraMoving && touchEvent.PrimaryTouch)
        {
            _lastTouchMove = touchEvent.GlobalPos;
            if (sender is Stage)
            {
                ShowAllBtns();
            }
        }
    }

    /// <summary>
    /// Pushes the details menu for the given race, or for _currentRace when null is passed; nothing
    /// happens while input is locked.
    /// </summary>
    private void ShowAnimateRaceDetails(Race race = null)
    {
        if (!_lockedInteractions)
        {
            CareerRaceDetailMenuArgs param = new CareerRaceDetailMenuArgs
            {
                campaign = _currentCampaign,
                chapter = _currentChapter,
                race = ((race != null) ? race : _currentRace),
                racingProgress = _racingProgression
            };
            if (base.MenuStack != null)
            {
                MenuStack.Push(typeof(CareerRaceDetailsMenu), param);
            }
        }
    }

    /// <summary>
    /// Drags from senders other than the stage are ignored. The horizontal movement since the last
    /// event, as a fraction of stage width, pans the map, and dragging right pans left: 96 pixels
    /// right on a 1920-wide stage pans left by 0.05. The start point moves after each step so the
    /// deltas do not add up.
    /// </summary>
    private void Stage_TouchMove(object sender, TouchEventArgs touchEvent)
    {
        if (_lockedInteractions || sender.GetType() != typeof(Stage)) return;
        if (!_menuCareer.IsCameraMoving && touchEvent.PrimaryTouch && !((DisplayObject)_levelUpUnlockBox).Visible)
        {
            Vector2 dragDelta = touchEvent.GlobalPos - _lastTouchMove;
            dragDelta.Y = 0f;
            float x = dragDelta.X;
            float width = _stageBounds.Width;
            if (x > 0f)
            {
                _menuCareer.MoveCameraToTheLeft(GameMath.Abs(x) / width);
            }
            else
            {
                _menuCareer.MoveCameraToTheRight(GameMath.Abs(x) / width);
            }
            _lastTouchMove = touchEvent.GlobalPos;
        }
        UpdateRaceUIElementsPosition();
    }

    /// <summary>
    /// Uses the first race button as the reference. The gap between where that button should be and
    /// where it is becomes a shift added to every button, which keeps their relative layout. Only X
    /// is applied, so vertical positions stay as UpdateRacePointOnSCreen set them. This needs at
    /// least one button and one race position.
    /// </summary>
    private void UpdateRaceUIElementsPosition()
    {
        Vector2 firstRacePosOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreenForRaceBtn(_menuCareer.MenuCareerManager.RacePositions[0]));
        Vector2 offsetForButton = _menuCareer.MenuCareerManager.RacePositions[0].OffsetForButton;
        Vector2 shift = new Vector2(firstRacePosOnScreen.X - _raceBtnXoffset - _raceBtnList[0].X, firstRacePosOnScreen.Y - _raceBtnYoffset - _raceBtnList[0].Y);
        foreach (CareerRaceButtonV3 raceBtn in _raceBtnList)
        {
            raceBtn.X += shift.X;
        }
        // Then realigns the bubbles, the coming-soon sign while it is shown, and the chapter hit
        // areas.
        UpdateLockBubblePos();
        if (_comingSoonContainer != null && _comingSoonContainer.Visible)
        {
            if (_buildingList != null) RefreshComingSoonGate();
        }
        Vector3 leftTopPoint = _menuCareer.LeftTopVertex + _menuCareer.DirToptoBottomOfScreenNormalized * 2f;
        Vector3 rightTopPoint = _menuCareer.RightTopVertex + _menuCareer.DirToptoBottomOfScreenNormalized * 2f;
        Vector2 leftTopOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreen(leftTopPoint));
        Vector2 rightTopOnScreen = base.Parent.GlobalToLocal(_menuCareer.getPositionOnScreen(rightTopPoint));
        _nextChapterBtn.X = rightTopOnScreen.X - _nextChapterBtn.Width;
        _previousChapterBtn.X = leftTopOnScreen.X;
    }

    private void GoToCarCenter()
    {
        MenuStack.Push(typeof(CarCenterV2));
    }

    public void ShowHideMenuHUD(bool isVisible)
    {
        // Header and footer are toggled together.
        _header.Visible = (_footer.Visible = isVisible);
    }

    private void CloseMenu()
    {
        // Ignored while input is locked or the camera is moving.
        if (_lockedInteractions) return;
        if (!_menuCareer.IsCameraMoving) MenuStack.Pop();
    }

    /// <summary>
    /// Tears down the per-load state so LoadMenu can run again. It clears the button handlers and
    /// lists, empties the container and puts back the two hit areas made in Init, and drops the
    /// coming-soon sign. The bubbles are hidden but kept, and the loader, manager and layout
    /// handlers are detached before the map is hidden and the loader reference cleared.
    /// </summary>
    public void UnloadMenu(bool hideFadeScreen = true)
    {
        for (int i = 0; i < _raceBtnList.Count; i++)
        {
            _raceBtnList.ElementAt(i).TouchTap -= OnRaceClicked;
        }
        _buildingList?.Clear();
        _raceBtnList.Clear();
        _raceBtnsContainer.RemoveAllChildren();
        _raceBtnsContainer.AddChild(_previousChapterBtn);
        _raceBtnsContainer.AddChild(_nextChapterBtn);
        _comingSoonContainer = null;
        HideLockBubbles(fromClaim: false);
        if (_logo != null)
        {
            RemoveChild(_logo);
            _logo = null;
        }
        if (_menuCareer != null)
        {
            if (_dialogManager != null)
            {
                _dialogManager.OnDialogFinished -= OnDialogFinished;
                _dialogManager.OnDialogIndexShown -= OnDialogIndexShown;
                _dialogManager.GameObject.RemoveComponent(_dialogManager);
                _dialogManager = null;
            }
            _menuCareer.OnCameraFrustrumChanged -= OnCameraFrustrumChanged;
            _menuCareer.OnMenuCareerLoaded -= OnMenuCareerLoaded;
            _menuCareer.OnFgLoaded -= OnFgLoaded;
            _menuCareer.OnPlayerCarOnPosition -= OnPlayerCarOnPosition;
            if (_menuCareer.MenuCareerManager != null)
            {
                _menuCareer.MenuCareerManager.OnCarReachNewPoint -= OnCarReachNewPoint;
            }
            _menuCareer.OnMenuCareerManagerLoaded -= OnMenuCareerManagerLoaded;
            if (_menuCareer.CareerLayout != null)
            {
                _menuCareer.CareerLayout.OnDecorationSelected -= OnBuildingSelected;
            }
            _menuCareer.HideMenuCareer(hideFadeScreen);
            _menuCareer = null;
        }
    }

    /// <summary>
    /// Binds to the scene object named MenuCareer only when no loader is held, and wires it only
    /// when that map is not already visible. Buttons are built and the pending race derived before
    /// GoToChapter loads the displayed chapter; the loader's events then carry the flow on.
    /// </summary>
    public void LoadMenu()
    {
        if (_menuCareer == null)
        {
            _menuCareer = base.Stage.World.Root.GetChildByName("MenuCareer").GetComponent<MenuCareerLoader>();
            if (_menuCareer != null && !_menuCareer.IsVisible)
            {
                _menuCareer.OnMenuCareerLoaded += OnMenuCareerLoaded;
                _menuCareer.OnMenuCareerManagerLoaded += OnMenuCareerManagerLoaded;
                _menuCareer.OnFgLoaded += OnFgLoaded;
                UpdateRaceButtons();
                // Same pending-race rule as in OnCurrentPopupClose, applied to the states
                // UpdateRaceButtons has just refreshed.
                _lastRaceIndexUnlocked = (((_menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.None || _menuCareer.RaceStates.FirstOrDefault().RaceValidateReason == Race.EInvalidRaceReason.MissingToken) && !_menuCareer.RaceStates.FirstOrDefault().RaceProg.HasBronze) || !_menuCareer.RaceStates.LastOrDefault().RaceProg.HasBronze) ? _menuCareer.RaceStates.IndexOf(_menuCareer.RaceStates.Where((MenuCareerLoader.RaceState r) => r.RaceValidateReason == Race.EInvalidRaceReason.None || r.RaceValidateReason == Race.EInvalidRaceReason.MissingToken).LastOrDefault()) : (-1);
                if (_menuCareer.MenuCareerManager != null)
                {
                    _menuCareer.MenuCareerManager.OnCarReachNewPoint -= OnCarReachNewPoint;
                }
                _menuCareer.GoToChapter(_currentChapter.Index);
                SetSelectedRace();
            }
        }
    }

    /// <summary>
    /// Only one logo exists at a time. It sits at three quarters of the stage height, 50 in from
    /// the left when the displayed chapter is past the furthest unlocked one and 50 in from the
    /// right otherwise. SetSide receives the opposite flag.
    /// </summary>
    private void CreatePlayerLogo(bool isChapterHigher)
    {
        if (_logo != null)
        {
            return;
        }
        _logo = new CareerPlayerLogo();
        AddChild(_logo);
        _logo.Y = _stageBounds.Y + _stageBounds.Height / 4f * 3f;
        if (isChapterHigher)
        {
            _logo.X = 50f;
        }
        else
        {
            _logo.X = _stageBounds.X + _stageBounds.Width - (_logo.AnchorBounds.Width + 50f);
        }
        _logo.TouchTap += OnTouchTapLogo;
        _logo.SetSide(!isChapterHigher);
    }

    /// <summary>
    /// Tapping the logo returns to the furthest unlocked chapter and removes the logo.
    /// </summary>
    private void OnTouchTapLogo(object sender, TouchEventArgs touchEvent)
    {
        _logo.TouchTap -= OnTouchTapLogo;
        OnRecenterOnCar(sender, touchEvent);
        RemoveChild(_logo);
        _logo = null;
    }

    /// <summary>
    /// While the camera moves, the overlays are realigned every frame; Parent is checked because
    /// placement converts coordinates through it.
    /// </summary>
    public override void Advance(ref TimeSpan dt)
    {
        if (_menuCareer.IsCameraMoving && base.Parent != null)
        {
            UpdateRaceUIElementsPosition();
        }
    }

    /// <summary>
    /// Removes the Close handler added in OnPush.
    /// </summary>
    protected override void RemoveBaseListeners()
    {
        base.RemoveBaseListeners();
        Interactions.Close[MenusTypes.RaceCareerMenu] -= OnCloseMenu;
    }

    /// <summary>
    /// An external close request pops every menu stacked above the HUD.
    /// </summary>
    private void OnCloseMenu(object sender, TouchEventArgs e)
    {
        MenuStack.PopAllAbove(typeof(UserInterface.Menus.HUD.HUD));
    }
}
