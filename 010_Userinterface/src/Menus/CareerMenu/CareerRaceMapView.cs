/*
 * Shows one career chapter as a map: a background bitmap, a chapter lock button in the top corner,
 * and race buttons placed at fixed coordinates inside a container. SetContent fills the view for a
 * chapter. It reuses or rebuilds the race buttons, applies each race's progress, lock state and
 * blueprint reward, then selects either the chapter button or the last unlocked race. Tapping a
 * race button sets the current race and raises the static OnRaceSelected event. Tapping the
 * unlocked chapter button clears the race selection and raises OnLockButtonSelected. The static
 * width and height must be set before construction, and SetContent must run before any tap,
 * because both handlers read _races.
 */
namespace UserInterface.Menus.CareerMenu;

using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Game.Components;
using Game.Components.Gameplay.MiniGames;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Generic;
using Ixtarex.Util;
using UserInterface.Controls;
using Game.Components.Gameplay;
using Game;
using UserInterface.Assets;
    
internal class CareerRaceMapView : ContainerControl
{    
    public List<CareerRaceButton> RaceButtonList => _raceButtonList;
    public Race CurrentRace
    {
        get { return _currentRace; }
        set { _currentRace = value; }
    }
    /// <summary>
    /// Read only once, in Init, so a later change does not resize views that already exist.
    /// </summary>
    public static float width;
    public static float height;
    /// <summary>
    /// These events are static, so a subscriber hears selections from every instance of this view.
    /// </summary>
    public static Action<Race, RaceChapter> OnRaceSelected;
    public static Action OnLockButtonSelected;

    private BitmapBase _raceBg;
    private CareerChapterButton _lockChapterBtn;
    private GridLayout _raceContainerLayout;
    private ContainerControl _raceContainer;
    private List<CareerRaceButton> _raceButtonList = new List<CareerRaceButton>();
    private List<RacingProgression.PotentialRewardForRace> _bluePrintsRewards;
    private List<Race> _races = null;
    private RaceChapter _chapter = null;
    private RacingProgression _racingProgress;
    private Race _currentRace;

    /// <summary>
    /// Map coordinates for the race buttons, indexed by race position. Both SetContent loops read
    /// them by index, so a chapter can have at most ten races.
    /// </summary>
    private int[] _xRacepositions = { 325, 719, 1112, 1016, 646, 237, 10, 370, 779, 1116 };
    private int[] _yRacepositions = { 65, 109, 95, 343, 329, 277, 438, 507, 561, 520 };
    private static float _rightPanelWidth = 500f;
    private static float _headerHeight = 82f;
    public CareerRaceMapView()
    {
        this.Init();
    }
    private void Init()
    {
        this.AnchorBounds = new Rectangle(0, 0, width, height);

        _raceBg = new BitmapBase();
        // A starting image only; SetContent replaces it with the path it is given.
        _raceBg.Img = "Menus/assets/png/" + Assets.racing.track_01;
        _raceBg.Height = this.AnchorBounds.Height;
        _raceBg.Width = this.AnchorBounds.Width;
        AddChild(_raceBg);

        _lockChapterBtn = new CareerChapterButton();
        _lockChapterBtn.X = 30;
        _lockChapterBtn.Y = 20;
        _lockChapterBtn.TouchTap += OnLockChapterBtnSelected;
        AddChild(_lockChapterBtn);

        _raceContainerLayout = new GridLayout();
        _raceContainerLayout.HAnchor = HorizontalAnchor.Left;
        _raceContainerLayout.VAnchor = VerticalAnchor.Bottom;
        _raceContainerLayout.CellHeight = 0.35f;
        _raceContainerLayout.CellWidth = 0.18f;

        _raceContainer = new ContainerControl();
        // The race area leaves out the 500-unit right panel and the 82-unit header, and sits 132
        // units from the top.
        _raceContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - _rightPanelWidth, this.AnchorBounds.Height - _headerHeight);
        _raceContainer.Y = _headerHeight + 50;
        AddChild(_raceContainer);
    }

    private void OnLockChapterBtnSelected(object sender, TouchEventArgs touchEvent)
    {
        // A locked chapter button ignores taps. When it is unlocked, every race button is
        // deselected and the chapter's first race becomes the current race.
        if (!_lockChapterBtn.Locked)
        {
            for (int i = 0; i < _raceButtonList.Count; i++)
            {
                _raceButtonList[i].Selected = false;
            }
            _lockChapterBtn.Select();
            _currentRace = _races[0];
            OnLockButtonSelected?.Invoke();
        }

    }

    public void SetContent(string imgBgPath, RaceChapter chapter, List<Race> races, RacingProgression racingProgress, List<RacingProgression.PotentialRewardForRace> bluePrintsRewards)
    {
        _raceBg.Img = imgBgPath;
        _raceBg.Height = this.AnchorBounds.Height;
        _raceBg.Width = this.AnchorBounds.Width;

        var currentChapter = chapter;
        int prevRacesTrophyRequired = 0;
        // For any chapter after the first, the lock button gets the trophy requirement of the
        // previous chapter's last race. For example, a chapter with Index 2 reads the final race
        // of ChaptersList[1]. The first chapter passes 0.
        if (chapter.Index != 0)
        {
            currentChapter = chapter.campaign.ChaptersList[chapter.Index - 1];
            prevRacesTrophyRequired = currentChapter.RaceList[currentChapter.RaceList.Count - 1].TrophyRequired;
        }

        _lockChapterBtn.SetContent(chapter, races[0], racingProgress, prevRacesTrophyRequired);
        _lockChapterBtn.Unselect();

        _bluePrintsRewards = bluePrintsRewards;
        _races = races;
        _chapter = chapter;
        _racingProgress = racingProgress;
        // This index is later used on both _races and _raceButtonList, so it must fall within the
        // chapter's race count.
        int lastRaceIndex = _racingProgress.GetLastRaceIndexUnlocked(_chapter.Id);

        // Buttons are reused once built when the race count matches; otherwise the old buttons
        // are removed and a new set is built.
        if (_raceButtonList.Count != races.Count)
        {
            foreach (var oldBtn in _raceButtonList)
            {
                oldBtn.TouchTap -= OnSelectRace;
                _raceContainer.RemoveChild(oldBtn);
            }
            _raceButtonList.Clear();
        }
        // After the clearing step above, a nonzero count means the existing buttons match the
        // races one to one, so index i is valid.
        if(_raceButtonList.Count != 0)
        {
            for (int i = 0; i < races.Count; i++)
            {
                CareerRaceButton raceBtn = _raceButtonList[i];
                raceBtn.Selected = false;
                raceBtn.SetContent(races[i]);
                // When the chapter has no progression, a reused button keeps the progress it
                // showed for its previous content.
                var chapterProgress = racingProgress.GetRaceProgression(chapter);
                if (chapterProgress != null)
                {
                    raceBtn.SetRaceProgress(chapterProgress.GetRaceProgress(_races[i].Index));
                }
                      
                raceBtn.SetLockStatus(_races[i].ValidateRequirement(_chapter, _racingProgress), _racingProgress);

                int bluePrintIndex = GetBluePrintForRace(_races[i]);
                if (bluePrintIndex != -1)
                {
                    raceBtn.SetBluePrint(_bluePrintsRewards[bluePrintIndex]);
                }
                // For example, the first race lands at (325 + 35, 65 - 170) = (360, -105) within
                // the race container.
                raceBtn.X = _xRacepositions[i] + 35;
                raceBtn.Y = _yRacepositions[i] - 170;
            }
        }
        else
        {
            for (int i = 0; i < races.Count; i++)
            {
                CareerRaceButton raceBtn = new CareerRaceButton();
                raceBtn.SetContent(races[i]);
                var chapterProgress = racingProgress.GetRaceProgression(chapter);
                if (chapterProgress != null)
                {
                    raceBtn.SetRaceProgress(chapterProgress.GetRaceProgress(_races[i].Index));
                }

                raceBtn.SetLockStatus(_races[i].ValidateRequirement(_chapter, _racingProgress), _racingProgress);

                int bluePrintIndex = GetBluePrintForRace(_races[i]);
                if (bluePrintIndex != -1)
                {
                    raceBtn.SetBluePrint(_bluePrintsRewards[bluePrintIndex]);
                }
                raceBtn.X = _xRacepositions[i] + 35;
                raceBtn.Y = _yRacepositions[i] - 170;
                // Removing the handler before adding it leaves exactly one OnSelectRace
                // subscription on each button.
                raceBtn.TouchTap -= OnSelectRace;
                raceBtn.TouchTap += OnSelectRace;
                _raceContainer.AddChild(raceBtn);
                _raceButtonList.Add(raceBtn);
            }
        }


        var reasonRace = _races[lastRaceIndex].ValidateRequirement(_chapter, _racingProgress);
        // The chapter button stays selected only when the last unlocked race is the first one, the
        // chapter is unlocked, and that race is not rejected for INDEX or HAS_BEEN_WON. In every
        // other case the button of the last unlocked race is highlighted.
        if (lastRaceIndex == 0 && !_lockChapterBtn.Locked && reasonRace != Race.EInvalidRaceReason.INDEX && reasonRace != Race.EInvalidRaceReason.HAS_BEEN_WON)
        {
            _lockChapterBtn.Select();
        }
        else
        {
            _raceButtonList[lastRaceIndex].Selected = true;

        }

        _currentRace = _races[lastRaceIndex];

    }

    private void OnSelectRace(object sender, TouchEventArgs touchEvent)
    {
        var raceButton = (sender as CareerRaceButton);
        // Tapping a race that is already selected does nothing. The button's Index is used as a
        // position in _races, so it must match the race's place in the list.
        if (!raceButton.Selected )
        {
            _currentRace = _races[raceButton.Index];
            _lockChapterBtn.Unselect();
            SelectButton();
            OnRaceSelected?.Invoke(_currentRace, _chapter);
        }
    }

    /// <summary>
    /// Buttons are matched by race Index, not by list position, and all other buttons are
    /// deselected.
    /// </summary>
    public void SelectButton()
    {
        for (int i = 0; i < _raceButtonList.Count; i++)
        {
            if (_raceButtonList[i].Index == _currentRace.Index)
            {
                _raceButtonList[i].Selected = true;
            }
            else
            {
                _raceButtonList[i].Selected = false;
            }

        }
    }

    /// <summary>
    /// Raises OnRaceSelected again with the current race and chapter, without changing any
    /// selection.
    /// </summary>
    private void UpdateRightPanel()
    {
        OnRaceSelected?.Invoke(_currentRace, _chapter);
      }
   
    /// <summary>
    /// A linear search by race Id. It returns the position of the first matching reward, or -1 when
    /// there is no reward list or no match.
    /// </summary>
    private int GetBluePrintForRace(Race race)
    {
        if (_bluePrintsRewards == null)
        {
            return -1;
        }

        for (int i = 0; i < _bluePrintsRewards.Count; i++)
        {
            if (_bluePrintsRewards[i].race.Id == race.Id)
            {
                return i;
            }
        }

        return -1;
    }
}
