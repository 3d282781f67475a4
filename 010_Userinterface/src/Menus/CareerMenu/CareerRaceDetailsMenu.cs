/*
 * Builds the details panel for one career race, which opens from the chapter map. OnPush reads the
 * CareerRaceDetailMenuArgs, fills the left panel with the track image, minimap, race type,
 * recommended PR and best time, then asks the race why it might be unavailable. The answer picks
 * exactly one right-hand container: a playable view with blueprint rewards, trophies and a car
 * selection button, or one of five locked views with navigation buttons. Choosing a car hides this
 * menu and the chapter menu behind a CarProjectDetailsView, and CloseDetails, OnBackKeyPress and
 * OnPop undo that swap. Handlers that OnPush subscribes are removed again in Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UserInterface.Menus.Racing.TrialsMenu;
using Ixtarex.Aspects;

using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Game.Utils.Extensions;

using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;

using UserInterface.Bridges;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Config;
using Ixtarex.Engine.UI.Flash;
using UserInterface.Utilities;
using UserInterface.Popups.BlueprintFinder;
using UserInterface.Popups;
using UserInterface.Menus.CarCenter;
using UserInterface.Managers;

namespace UserInterface.Menus.CareerMenu
{
    /// <summary>
    /// The template's child names ("TopBarWindow", "RightPanel", "CompletedContainer" and so on)
    /// are what every lookup property below searches for, so renaming a node in the layout breaks
    /// the matching getter.
    /// </summary>
    [UIAsset("Menus/UITemplates/career_map/CareerRaceDetailsView.ui")]
    [UIDesigner]
    class CareerRaceDetailsMenu : MenuBase
    {
        #region Properties and variables

        /// <summary>
        /// Viewport captured once in Init; used to size and place the car details view and to
        /// centre the window during the entry animation.
        /// </summary>
        private Rectangle _stageBounds;

        /// <summary>
        /// Half-transparent black rectangle placed behind every other child in Init.
        /// </summary>
        private RectangleSprite _blocker;

        /// <summary>
        /// Reassigned in OnPush to whichever container the race state shows, so the three fields
        /// can point into the unlocked, previous-event or car-locked layouts; they stay unset when
        /// all blueprints are already earned.
        /// </summary>
        private BigBlueprint _blueprint1;
        private BigBlueprint _blueprint2;
        private BigBlueprint _blueprint3;

        /// <summary>
        /// "Left to collect" label, found only in the unlocked branch of OnPush.
        /// </summary>
        private UserInterface.Controls.TextBase _bpLeftLabel;

        /// <summary>
        /// Each button is fetched and subscribed only in the branch of OnPush that shows it, so at
        /// most some of them are set; Destroy checks each one for null before unsubscribing.
        /// </summary>
        private UserInterface.Popups.IAPBundlePopup.Component.IAPButton _selectCarBtn;
        private UserInterface.Popups.IAPBundlePopup.Component.IAPButton _gotoTrialBtn;
        private UserInterface.Popups.IAPBundlePopup.Component.IAPButton _gotoResearchCenterBtn;
        private UserInterface.Popups.IAPBundlePopup.Component.IAPButton _gotoCarCenterBtn;
        private UserInterface.Popups.IAPBundlePopup.Component.IAPButton _finderBtn;

        /// <summary>
        /// Chapter bonus label and amount, filled at the end of the playable branch from the race's
        /// gold trophy rewards.
        /// </summary>
        private TextBase _chapterEventBonusLabel;
        private TextBase _chapterEventBonusAmount;
        /// <summary>
        /// Looping glow on the select-car button background; stopped and dropped in Destroy.
        /// </summary>
        private Tween _buttonGlowAnim;
        private BitmapBase _btnBgGlow;

        /// <summary>
        /// Like the getters below, this searches the display tree by name on every access and
        /// returns null through the "as" cast when the node is missing or of another type.
        /// </summary>
        private UserInterface.Widgets.FlatGrey.TopBarWindow _window { get { return GetChildByName("TopBarWindow") as UserInterface.Widgets.FlatGrey.TopBarWindow; } }
        /// <summary>
        /// The right panel holds all nine state containers; OnPush hides every one and then shows
        /// the single one chosen by the race's validation result.
        /// </summary>
        private ContainerControl _rightPanelContainer { get { return _window.content.GetChildByName("RightPanel") as ContainerControl; } }
        private ContainerControl _completedContainer { get { return _rightPanelContainer.GetChildByName("CompletedContainer") as ContainerControl; } }
        private ContainerControl _unlockedContainer { get { return _rightPanelContainer.GetChildByName("UnlockedContainer") as ContainerControl; } }
        private ContainerControl _uniqueConditionUnlockedContainer { get { return _rightPanelContainer.GetChildByName("UniqueConditionUnlockedContainer") as ContainerControl; } }
        private ContainerControl _uniqueConditionCompletedContainer { get { return _rightPanelContainer.GetChildByName("UniqueConditionCompletedContainer") as ContainerControl; } }
        private ContainerControl _trophyLockedContainer { get { return _rightPanelContainer.GetChildByName("TrophyLockedContainer") as ContainerControl; } }
        private ContainerControl _PRLockedContainer { get { return _rightPanelContainer.GetChildByName("PRLockedContainer") as ContainerControl; } }
        private ContainerControl _classLockedContainer { get { return _rightPanelContainer.GetChildByName("ClassLockedContainer") as ContainerControl; } }
        private ContainerControl _carLockedContainer { get { return _rightPanelContainer.GetChildByName("CarLockedContainer") as ContainerControl; } }
        private ContainerControl _previousEventLockedContainer { get { return _rightPanelContainer.GetChildByName("PreviousEventLockedContainer") as ContainerControl; } }

        /// <summary>
        /// Set by each locked branch to that container's own "LockedBaseContainer", so it always
        /// refers to the last locked view built.
        /// </summary>
        private ContainerControl _lockedBaseContainer;

        /// <summary>
        /// Title with icon inside _lockedBaseContainer; its text depends on which requirement
        /// failed.
        /// </summary>
        private TextWithIcon _lockedTitle;

        private ContainerControl _leftPanelContainer { get { return _window.content.GetChildByName("LeftPanel") as ContainerControl; } }

        private BitmapBase _raceImg { get { return _leftPanelContainer.GetChildByName("RaceImg") as BitmapBase; } }
        private BitmapBase _miniMap { get { return _leftPanelContainer.GetChildByName("MiniMapImg") as BitmapBase; } }

        /// <summary>
        /// Two-level lookup: the PR box sits inside "PRContainer" in the left panel.
        /// </summary>
        private RecommendedPrBox _prBox { get { return (_leftPanelContainer.GetChildByName("PRContainer") as ContainerControl).GetChildByName("RecommendedPrBox") as RecommendedPrBox; } }

        private TextBase _bestTimeLabel { get { return (_leftPanelContainer.GetChildByName("BestTimeContainer") as ContainerControl).GetChildByName("BestTimeLabel") as TextBase; } }

        private TextWithIcon _raceTypeLabel { get { return _leftPanelContainer.GetChildByName("RaceTypeLabelIcon") as TextWithIcon; } }
        private TextBase _raceNameLabel { get { return _leftPanelContainer.GetChildByName("RaceNameLabel") as TextBase; } }
        private SkewedMask _rightPanelMask { get { return _window.content.GetChildByName("RightPanelMask") as SkewedMask; } }
        private SkewedMask _whiteFlashEffect { get { return _window.content.GetChildByName("WhiteFlashEffect") as SkewedMask; } }
        private SkewedMask _bestTimeBg { get { return (_leftPanelContainer.GetChildByName("BestTimeContainer") as ContainerControl).GetChildByName("BestTimeBg") as SkewedMask; } }
        private TextBase _bestTimeTitle { get { return (_leftPanelContainer.GetChildByName("BestTimeContainer") as ContainerControl).GetChildByName("BestTimeTitle") as TextBase; } }

        //Data
        private CareerRaceDetailMenuArgs _data;
        /// <summary>
        /// Cache of the chapter's blueprint rewards, filled on the first GetBluePrintForRace call
        /// and reused on later calls for the life of this instance.
        /// </summary>
        private List<PotentialRewardForRace> _bluePrintsRewards;
        /// <summary>
        /// Car data and car info for the required car, set only in the MissingCar branch; OnFind
        /// passes _carInfo to the blueprint finder popup.
        /// </summary>
        private Game.Data.Cars.Car _carData;
        private Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo _carInfo;

        //Select Car

        private UserInterface.Menus.CarCenter.CarProjectDetailsView _carDetails = null;
        #endregion

        /// <summary>
        /// The menu is filled later, in Init and OnPush; the constructor only sets the MenuBase
        /// flag below.
        /// </summary>
        public CareerRaceDetailsMenu()
        {
            // MenuBase flag so the menus underneath remain visible while this one is on the stack.
            IsKeepingBelowVisible = true;
        }

        /// <summary>
        /// Reverses the subscriptions made in OnPush and the button lookups, then stops the glow
        /// tween before the base teardown.
        /// </summary>
        protected override void Destroy()
        {
            // Null checks are needed because only the branch taken in OnPush assigns these
            // buttons.
            if (_gotoResearchCenterBtn != null)
                _gotoResearchCenterBtn.onClick -= OnGoToResearchCenterBtnClicked;

            if (_gotoCarCenterBtn != null)
                _gotoCarCenterBtn.onClick -= OnGoToCarCenterBtnClicked;

            if (_selectCarBtn != null)
                _selectCarBtn.onClick -= ShowCarSelection;

            if (_gotoTrialBtn != null)
                _gotoTrialBtn.onClick -= OnGoToTrialBtnClicked;

            if (_finderBtn != null)
                _finderBtn.TouchTap -= OnFind;
            // Stops the looping tween so it no longer drives _btnBgGlow after the menu is gone.
            if (_buttonGlowAnim != null)
            {
                _buttonGlowAnim.Stop();
                _buttonGlowAnim = null;
            }

            base.Destroy();
        }

        private void OnAddedToStage()
        {
        }

        /// <summary>
        /// Turns the menu back on whenever it regains focus; ShowCarSelection sets Visible to false
        /// while the car details view is open.
        /// </summary>
        protected override void OnFocusIn(object sender, EventArgs e)
        {
            Visible = true;
            base.OnFocusIn(sender, e);
        }

        protected override void OnFocusOut(object sender, EventArgs e)
        {
            base.OnFocusOut(sender, e);
        }

        /// <summary>
        /// Teardown when the menu leaves the stack: tutorial hooks first, then the car details
        /// view, then the background layer.
        /// </summary>
        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            Interactions.ClearRegisteredControl(Game.Tutorial.MenusTypes.TR_CP_3, null);
            Interactions.StateChanged(Game.Tutorial.MenusTypes.CareerRaceDetail, MenuInteractions.MenuStates.Hidden);

            // The car details view lives in Root's popup layer, not under this menu, so it must be
            // detached explicitly or it would outlive the menu.
            if (_carDetails != null)
            {
                // Set to false before UnLoadCarDetails empties the view's stack.
                _carDetails.callCloseDetailsOnStackEmpty = false;
                UnLoadCarDetails();
                Root?.LayerPopUps.RemoveChild(_carDetails);
            }

            // ShowCarSelection hides the background layer; it is turned back on here in case the
            // menu is popped while car selection is open.
            RootManager root = Root;
            if (root != null)
            {
                root.LayerBackground.Visible = true;
            }
        }

        /// <summary>
        /// Fills the whole panel from the pushed arguments. Order matters: the left panel and
        /// shared lookups come first, then every state container is hidden, then the switch on the
        /// validation reason shows and fills one of them, and finally the entry animation and
        /// tutorial hooks run.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // Everything below dereferences _data, so the push parameter must be a
            // CareerRaceDetailMenuArgs.
            _data = e.Param as CareerRaceDetailMenuArgs;
            _raceImg.Img = "";
            _raceImg.Img = _data.race.Track.SidepanelImg;
            // Fixed width of 573 with ScaleY copied from ScaleX keeps the image's aspect ratio;
            // the minimap below is placed using the resulting height.
            _raceImg.Width = 573;
            _raceImg.ScaleY = _raceImg.ScaleX;

            // Track name keys go through the localisation lookup before display.
            _raceNameLabel.Text = _data.race.Track.TrackName.LocString();

            // First trophy condition row for this racing mode that is not the practice row; only
            // its TypeName is used, in the generic race type label below.
            var trophyType = Game.Data.TrophyConditionPerTypes.Table.Where(tcpt => tcpt.RaceType == _data.race.RacingMode && tcpt.Id != "Practice").FirstOrDefault();

            // Practice and Boss races get their own label and icon; any other race uses the
            // mode-wide type name and the icon for its racing mode.
            if (_data.race.ListTrophyConditions.Id == "Practice")
            {
                _raceTypeLabel.SetText(Game.Utils.LocStringExtensions.LocString("menu.PRACTICE").ToLocalUpper(), 2000f);
                _raceTypeLabel.SetIcon("Menus/assets/png/" + Assets.racing.icon_tutorialrace);
            }
            else if (_data.race.ListTrophyConditions.Id == "Boss")
            {
                _raceTypeLabel.SetText(Game.Utils.LocStringExtensions.LocString("menu.BOSS").ToLocalUpper(), 2000f);
                _raceTypeLabel.SetIcon("Menus/assets/png/" + Assets.racing.icon_bossrace);
            }
            else
            {
                // trophyType comes from FirstOrDefault, so this branch relies on the table holding
                // a row for the race's mode.
                _raceTypeLabel.SetText(Game.Utils.LocStringExtensions.LocString(trophyType.TypeName).ToLocalUpper(), 2000f);
                _raceTypeLabel.SetIcon(MenuUtils.GetRaceIcon(_data.race.RacingMode));
            }
            // Minimap height is fixed at 334 and ScaleX is copied from ScaleY to keep proportions;
            // it sits at X 50, 20 units under the race image.
            _miniMap.Img = _data.race.Track.MinimapImg;
            _miniMap.Height = 334;
            _miniMap.ScaleX = _miniMap.ScaleY;
            _miniMap.X = 50;
            _miniMap.Y = _raceImg.Height + 20;

            // Chapter and race indexes are zero-based, so both get 1 added: the first race of the
            // third chapter in the campaign's list is shown as chapter 3, race 1.
            _window.SetTitle(Game.Utils.LocStringExtensions.LocString("menu.CHAPTER_NAME", _data.chapter.campaign.ChaptersList.IndexOf(_data.chapter) + 1, _data.race.Index + 1));

            // Null when the chapter offers no blueprint reward for this race; every later use
            // checks for that.
            var bluePrintReward = GetBluePrintForRace(_data.race);
            //check blueprint

            var raceChapterProg = _data.racingProgress.GetRaceProgression(_data.chapter);
            // Progress for this race in the chapter; the null-conditional leaves it null when the
            // chapter has no progression yet, and the best time block handles that.
            var raceProg = raceChapterProg?.GetRaceProgress(_data.race.Index);

            // Player progression holds the owned cars used by the PR check, the class-locked and
            // PR-locked views.
            var playerProgression = Game.Utils.Extensions.GameExt.GetPlayerProgression(Game.GameDll.World);

            //prbox
            _prBox.SetContent(_data.race.PlayerCarPPRecommended);
            // Green background with black text is the default; it switches to red below only when
            // a required PR exists and no owned car meets it.
            _prBox.SetBgColor(0x9EDF00u);
            _prBox.SetLabelColor(0x000000u);
            // A required PR of zero or less means no requirement, and the title is then left as
            // set in the template.
            if (_data.race.PlayerCarPPRequired > 0)
            {
                _prBox.SetTitle(Game.Utils.LocStringExtensions.LocString("menu.REQUIRED").ToLocalUpper());
                // Looks for any owned car that satisfies every restriction at once. Example:
                // required PR 400 and class "B" with no car id restrictions; an unlocked class B
                // car at PR 420 keeps the box green, while one at 390 or a locked one does not
                // count.
                var alreadyUnlocked = playerProgression.CarInfos.Any(c =>
                {
                    // Empty requirement strings mean "no restriction", so a race with no class or
                    // car id requirement accepts any class or id.
                    bool carClassValid = string.IsNullOrEmpty(_data.race.CarClassRequired) || c.Data.CarClass.CarClassID == _data.race.CarClassRequired;
                    bool carIdValid = (string.IsNullOrEmpty(_data.race.CarIdRequired) || c.Data.CarID == _data.race.CarIdRequired)
                        && (string.IsNullOrEmpty(_data.campaign.PlayerCarID) || c.Data.CarID == _data.campaign.PlayerCarID);
                    // The car must be unlocked as well as pass class, id and PR; a powerful car
                    // that is still locked does not count.
                    return c.IsUnlocked
                    && carClassValid
                    && carIdValid
                    && c.Stats.ToPowerRating() >= _data.race.PlayerCarPPRequired;
                });

                // No qualifying car: the box turns red with light text and a light red shadow
                // filter.
                if (!alreadyUnlocked)
                {
                    _prBox.SetBgColor(0xEE2D50u);
                    _prBox.SetLabelColor(0xD9E9F6u);
                    _prBox.SetLabelFilter(TextColors.LightRedShadow);
                }
            }

            //best time
            if (raceProg != null && raceProg.bestTime > 0)
            {
                // bestTime is in milliseconds and shown as a minutes timer; a best time of zero or
                // below counts as "no time yet".
                Ixtarex.Engine.Time time = Ixtarex.Engine.Time.FromMilliseconds(raceProg.bestTime);
                _bestTimeLabel.TextColor = 0xD9E9F6u;
                _bestTimeLabel.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
            }
            else
            {
                // Without a recorded time the whole best time group, background included, is
                // hidden rather than showing an empty value.
                _bestTimeBg.Visible = _bestTimeTitle.Visible = _bestTimeLabel.Visible = false;
            }

            //containers visibility
            _completedContainer.Visible = _unlockedContainer.Visible = _uniqueConditionUnlockedContainer.Visible = _uniqueConditionCompletedContainer.Visible = _trophyLockedContainer.Visible
            = _PRLockedContainer.Visible = _classLockedContainer.Visible = _carLockedContainer.Visible = _previousEventLockedContainer.Visible = false;

            // The race's requirement check against this chapter and progress returns one reason;
            // each reason below has its own container.
            var reason = _data.race.ValidateRequirement(_data.chapter, _data.racingProgress);

            // Reasons not listed in the cases leave every right-panel container hidden.
            switch (reason)
            {
                // Completed and None both give the playable view, whose car details view and
                // select-car button exist only in this branch.
                case Game.Data.Race.EInvalidRaceReason.Completed:
                case Game.Data.Race.EInvalidRaceReason.None:
                    {
                        //careercardetailview
                        _carDetails = new UserInterface.Menus.CarCenter.CarProjectDetailsView(_stageBounds.Width, _stageBounds.Height, Root.GetBridge<Bridges.PlayerProfile.PlayerProfileBridge>(), Interactions)
                        {
                            X = _stageBounds.X,
                            Y = _stageBounds.Y,
                            Visible = false
                        };
                        // The view is created hidden in Root's popup layer with its own close
                        // button hidden; ShowCarSelection shows it later and OnPop removes it.
                        _carDetails.IsCloseButtonVisible = false;
                        Root.LayerPopUps.AddChild(_carDetails);
                        _carDetails.closeButton.onClick += OnClickHomeButton;

                        // Defaults to the completed container; the unique-condition variants
                        // replace it for Practice and Boss races.
                        ContainerControl completedOrUnlockedContainer = _completedContainer;
                        ContainerControl bottomTrophiesContainer;
                        Sprite trophyContainer;

                        // Earned equals potential means every blueprint for this race is
                        // collected: the completed layout is used with only trophy labels, and no
                        // blueprint widgets are filled.
                        if (bluePrintReward != null && bluePrintReward.earnedQuantity == bluePrintReward.potentialQuantity)
                        {
                            // Practice and Boss races have a single condition and use the
                            // unique-condition container.
                            if (_data.race.ListTrophyConditions.Id == "Practice" || _data.race.ListTrophyConditions.Id == "Boss")
                            {
                                completedOrUnlockedContainer = _uniqueConditionCompletedContainer;
                                // Moves the background node to index 0 so it is drawn under the
                                // rest of the container's children.
                                completedOrUnlockedContainer.SetChildIndex(completedOrUnlockedContainer.GetChildByName("UniqueConditionBg"), 0);
                            }

                            completedOrUnlockedContainer.Visible = true;

                            // Trophy area and buttons sit two levels down:
                            // TrophyAndButtonsContainer, then MainContainer.
                            bottomTrophiesContainer = (completedOrUnlockedContainer.GetChildByName("TrophyAndButtonsContainer") as Sprite).GetChildByName("MainContainer") as ContainerControl;


                            trophyContainer = bottomTrophiesContainer.GetChildByName("ChapterBonusComponentView") as Sprite;
                            _chapterEventBonusLabel = trophyContainer.GetChildByName("ChapterBonusLabel") as TextBase;
                            _chapterEventBonusAmount = trophyContainer.GetChildByName("BpCurrencyValue") as TextBase;

                            //trophies
                            Sprite goldTrophyBg = (bottomTrophiesContainer.GetChildByName("PositionTrophyContainer") as ContainerControl).GetChildByName("TrophyRank1") as Sprite;
                            Sprite silverTrophyBg = (bottomTrophiesContainer.GetChildByName("PositionTrophyContainer") as ContainerControl).GetChildByName("TrophyRank2") as Sprite;
                            Sprite bronzeTrophyBg = (bottomTrophiesContainer.GetChildByName("PositionTrophyContainer") as ContainerControl).GetChildByName("TrophyRank3") as Sprite;

                            TextBase goldTrophyLabel = (goldTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("PositionLabel") as TextBase;
                            // Trophy condition values are in seconds and are formatted as a timer,
                            // then inserted into each trophy's localised string and upper-cased.
                            goldTrophyLabel.Text = Game.Utils.LocStringExtensions.LocString(_data.race.ListTrophyConditions.GoldStringID,
                                TextUtilities.GetMachineTimer(Ixtarex.Engine.Time.FromSeconds(_data.race.ListTrophyConditions.Gold), TextUtilities.TimeType.Days)).ToLocalUpper();

                            TextBase silverTrophyLabel = (silverTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("PositionLabel") as TextBase;
                            silverTrophyLabel.Text = Game.Utils.LocStringExtensions.LocString(_data.race.ListTrophyConditions.SilverStringID,
                                TextUtilities.GetMachineTimer(Ixtarex.Engine.Time.FromSeconds(_data.race.ListTrophyConditions.Silver), TextUtilities.TimeType.Days)).ToLocalUpper();

                            TextBase bronzeTrophyLabel = (bronzeTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("PositionLabel") as TextBase;
                            bronzeTrophyLabel.Text = Game.Utils.LocStringExtensions.LocString(_data.race.ListTrophyConditions.BronzeStringID,
                                TextUtilities.GetMachineTimer(Ixtarex.Engine.Time.FromSeconds(_data.race.ListTrophyConditions.Bronze), TextUtilities.TimeType.Days)).ToLocalUpper();
                        }
                        else
                        {
                            // Blueprints remain to be earned: Practice and Boss use the
                            // unique-condition unlocked container, other races the standard
                            // unlocked one.
                            if (_data.race.ListTrophyConditions.Id == "Practice" || _data.race.ListTrophyConditions.Id == "Boss")
                            {
                                completedOrUnlockedContainer = _uniqueConditionUnlockedContainer;
                                completedOrUnlockedContainer.SetChildIndex(completedOrUnlockedContainer.GetChildByName("UniqueConditionBg"), 0);
                            }
                            else
                            {
                                completedOrUnlockedContainer = _unlockedContainer;
                            }

                            completedOrUnlockedContainer.Visible = true;

                            // All three blueprint slots come from the chosen container's
                            // "BpContainer"; which ones are shown depends on how many blueprints
                            // are earned.
                            _blueprint1 = (completedOrUnlockedContainer.GetChildByName("BpContainer") as ContainerControl).GetChildByName("Blueprint1") as BigBlueprint;
                            _blueprint2 = (completedOrUnlockedContainer.GetChildByName("BpContainer") as ContainerControl).GetChildByName("Blueprint2") as BigBlueprint;
                            _blueprint3 = (completedOrUnlockedContainer.GetChildByName("BpContainer") as ContainerControl).GetChildByName("Blueprint3") as BigBlueprint;

                            _bpLeftLabel = completedOrUnlockedContainer.GetChildByName("BpLeftLabel") as TextBase;

                            bottomTrophiesContainer = (completedOrUnlockedContainer.GetChildByName("TrophyAndButtonsContainer") as Sprite).GetChildByName("MainContainer") as ContainerControl;

                            trophyContainer = bottomTrophiesContainer.GetChildByName("ChapterBonusComponentView") as Sprite;
                            _chapterEventBonusLabel = trophyContainer.GetChildByName("ChapterBonusLabel") as TextBase;
                            _chapterEventBonusAmount = trophyContainer.GetChildByName("BpCurrencyValue") as TextBase;

                            // All slots start hidden; the earnedQuantity cases below turn on as
                            // many as remain.
                            _blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = false;
                            // The count assumes three blueprints per race: with 1 earned the label
                            // reads 2 left to collect.
                            if (bluePrintReward != null)
                                _bpLeftLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.LEFT_TO_COLLECT", 3 - bluePrintReward.earnedQuantity);

                            //trophies

                            ContainerControl trophyLines = completedOrUnlockedContainer.GetChildByName("TrophyLines") as ContainerControl;
                            // The three trophy links are shown or hidden alongside the trophies in
                            // the earnedQuantity cases below.
                            BitmapBase trophyLink1 = trophyLines.GetChildByName("TrophyLink1") as BitmapBase;
                            BitmapBase trophyLink2 = trophyLines.GetChildByName("TrophyLink2") as BitmapBase;
                            BitmapBase trophyLink3 = trophyLines.GetChildByName("TrophyLink3") as BitmapBase;

                            Sprite goldTrophyBg = (bottomTrophiesContainer.GetChildByName("PositionTrophyContainer") as ContainerControl).GetChildByName("TrophyRank1") as Sprite;
                            BitmapBase goldTrophyOn = goldTrophyBg.GetChildByName("TrophyOn") as BitmapBase;
                            BitmapBase goldTrophyOff = goldTrophyBg.GetChildByName("TrophyOff") as BitmapBase;
                            BitmapBase goldCheckmark = goldTrophyBg.GetChildByName("Checkmark") as BitmapBase;

                            Sprite silverTrophyBg = (bottomTrophiesContainer.GetChildByName("PositionTrophyContainer") as ContainerControl).GetChildByName("TrophyRank2") as Sprite;
                            BitmapBase silverTrophyOn = silverTrophyBg.GetChildByName("TrophyOn") as BitmapBase;
                            BitmapBase silverTrophyOff = silverTrophyBg.GetChildByName("TrophyOff") as BitmapBase;
                            BitmapBase silverTrophyCheckmark = silverTrophyBg.GetChildByName("Checkmark") as BitmapBase;

                            Sprite bronzeTrophyBg = (bottomTrophiesContainer.GetChildByName("PositionTrophyContainer") as ContainerControl).GetChildByName("TrophyRank3") as Sprite;
                            BitmapBase bronzeTrophyOn = bronzeTrophyBg.GetChildByName("TrophyOn") as BitmapBase;
                            BitmapBase bronzeTrophyOff = bronzeTrophyBg.GetChildByName("TrophyOff") as BitmapBase;
                            BitmapBase bronzeCheckmark = bronzeTrophyBg.GetChildByName("Checkmark") as BitmapBase;

                            TextBase goldTrophyLabel = (goldTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("PositionLabel") as TextBase;
                            SkewedMask goldTrophymask = ((goldTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("Bg") as SkewedMask);
                            goldTrophyLabel.Text = Game.Utils.LocStringExtensions.LocString(_data.race.ListTrophyConditions.GoldStringID,
                                TextUtilities.GetMachineTimer(Ixtarex.Engine.Time.FromSeconds(_data.race.ListTrophyConditions.Gold), TextUtilities.TimeType.Days)).ToLocalUpper();

                            TextBase silverTrophyLabel = (silverTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("PositionLabel") as TextBase;
                            SkewedMask silverTrophymask = ((silverTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("Bg") as SkewedMask);
                            silverTrophyLabel.Text = Game.Utils.LocStringExtensions.LocString(_data.race.ListTrophyConditions.SilverStringID,
                                TextUtilities.GetMachineTimer(Ixtarex.Engine.Time.FromSeconds(_data.race.ListTrophyConditions.Silver), TextUtilities.TimeType.Days)).ToLocalUpper();

                            TextBase bronzeTrophyLabel = (bronzeTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("PositionLabel") as TextBase;
                            SkewedMask bronzetrophymask = ((bronzeTrophyBg.GetChildByName("LabelContainer") as ContainerControl).GetChildByName("Bg") as SkewedMask);
                            bronzeTrophyLabel.Text = Game.Utils.LocStringExtensions.LocString(_data.race.ListTrophyConditions.BronzeStringID,
                                TextUtilities.GetMachineTimer(Ixtarex.Engine.Time.FromSeconds(_data.race.ListTrophyConditions.Bronze), TextUtilities.TimeType.Days)).ToLocalUpper();

                            // Maps earned blueprints to trophy states and visible slots, always
                            // showing 3 minus earned slots. Trophy-off images for ranks not
                            // switched on here keep their template visibility.
                            if (bluePrintReward != null)
                            {
                                // Two earned: one slot shows, silver and bronze are on with
                                // checkmarks, gold's on image and checkmark are hidden, links 2
                                // and 3 are shown and the silver and bronze label backgrounds are
                                // set to half alpha.
                                if (bluePrintReward.earnedQuantity == 2)
                                {
                                    _blueprint1.Visible = true;
                                    _blueprint1.SetContent(bluePrintReward.reward);
                                    goldTrophyOn.Visible = goldCheckmark.Visible = silverTrophyOff.Visible
                                    = bronzeTrophyOff.Visible = trophyLink1.Visible = false;

                                    silverTrophyOn.Visible = silverTrophyCheckmark.Visible = bronzeTrophyOn.Visible
                                    = bronzeCheckmark.Visible = trophyLink2.Visible = trophyLink3.Visible = true;
                                    bronzetrophymask.Alpha = silverTrophymask.Alpha = 0.5f;
                                }
                                else if (bluePrintReward.earnedQuantity == 1)
                                {
                                    // One earned: two slots show, only bronze is on with its
                                    // checkmark and link 3, and only the bronze label background
                                    // is set to half alpha.
                                    _blueprint1.Visible = _blueprint2.Visible = true;
                                    _blueprint1.SetContent(bluePrintReward.reward);
                                    _blueprint2.SetContent(bluePrintReward.reward);

                                    goldTrophyOn.Visible = goldCheckmark.Visible
                                    = silverTrophyOn.Visible = silverTrophyCheckmark.Visible = bronzeTrophyOff.Visible
                                     = trophyLink1.Visible = trophyLink2.Visible = false;

                                    bronzeTrophyOn.Visible = bronzeCheckmark.Visible = trophyLink3.Visible = true;
                                    bronzetrophymask.Alpha = 0.5f;
                                }
                                else if (bluePrintReward.earnedQuantity == 0)
                                {
                                    // Nothing earned: all three slots show and every trophy-on
                                    // image, checkmark and link is hidden.
                                    _blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = true;
                                    _blueprint1.SetContent(bluePrintReward.reward);
                                    _blueprint2.SetContent(bluePrintReward.reward);
                                    _blueprint3.SetContent(bluePrintReward.reward);

                                    goldTrophyOn.Visible = silverTrophyOn.Visible
                                    = bronzeTrophyOn.Visible = bronzeCheckmark.Visible = silverTrophyCheckmark.Visible
                                    = goldCheckmark.Visible = trophyLink1.Visible = trophyLink2.Visible = trophyLink3.Visible = false;
                                }
                            }
                            else
                            {
                                // No blueprint reward for this race, so the slots stay hidden.
                                _blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = false;
                            }
                        }

                        // Both inner branches set bottomTrophiesContainer, so the glow and button
                        // lookups here work for completed and unlocked layouts alike.
                        _btnBgGlow = bottomTrophiesContainer.GetChildByName("ButtonGlowImg") as BitmapBase;

                        // Tweens the glow's scale to 0.1 over 1200 ms; with Loop and Yoyo it keeps
                        // swinging back and forth until Destroy stops it.
                        _buttonGlowAnim = Tween.To(_btnBgGlow, 1200L, new TweenProperties(new { _scale = 0.1f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Sine.EaseInOut));
                        _buttonGlowAnim.Loop = true;
                        _buttonGlowAnim.Yoyo = true;

                        // The select-car button opens ShowCarSelection; it is also the control
                        // registered for the tutorial at the end of OnPush.
                        _selectCarBtn = (bottomTrophiesContainer.GetChildByName("SelectCarButton") as Popups.IAPBundlePopup.Component.IAPButton);
                        _selectCarBtn.SetLabel(Game.Utils.LocStringExtensions.LocString("menu.SORT_BY").ToLocalUpper());
                        _selectCarBtn.onClick += ShowCarSelection;
                        _selectCarBtn.Button.TutoOffet = -20;
                        // The bonus block stays hidden unless the reward loop below finds a token
                        // other than player XP.
                        trophyContainer.Visible = false;

                        // Same one-based chapter number as the window title.
                        _chapterEventBonusLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.CHAPTER_X_EVENT_BONUS", _data.chapter.campaign.ChaptersList.IndexOf(_data.chapter) + 1).ToLocalUpper();

                        // Rewards of this race's trophy entry in the chapter, evaluated for a gold
                        // result.
                        var rewardTokens = _data.chapter.TrophiesList[_data.race.Index].GetRewards(_data.chapter, _data.race, RaceProg.RaceTrophy.Gold, null);
                        for (int i = 0; i < rewardTokens.Count; i++)
                        {
                            // Player XP is skipped; for each other token the amount is written, so
                            // with several such tokens the last one in the list is displayed.
                            if (rewardTokens[i].Token.ID != "playerxp_xp")
                            {
                                _chapterEventBonusAmount.Text = rewardTokens[i].Amount.ToString();
                                trophyContainer.Visible = true;
                            }
                        }

                    }
                    break;

                // Class requirement not met: shows the class icon, up to two cars of that class
                // with blueprint progress, and buttons to the research and car centers.
                case Game.Data.Race.EInvalidRaceReason.InvalidCarClass:
                    {
                        _classLockedContainer.Visible = true;
                        // Title sits inside the container's LockedBaseContainer and is given a
                        // fixed text width of 520.
                        _lockedBaseContainer = _classLockedContainer.GetChildByName("LockedBaseContainer") as ContainerControl;
                        _lockedTitle = _lockedBaseContainer.GetChildByName("TitleWithIcon") as TextWithIcon;
                        _lockedTitle.SetText(Game.Utils.LocStringExtensions.LocString("menu.CLASS_CAR_REQUIRED", (object)_data.race.CarClassRequired).ToLocalUpper(), 2000);
                        _lockedTitle.TextWidth = 520;

                        var hintLabel = _classLockedContainer.GetChildByName("HintsLabel") as TextBase;
                        hintLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.COLLECT_BLUEPRINTS_TO_UNLOCK_A_CLASS_X_CAR", _data.race.CarClassRequired).ToLocalUpper();

                        var classIconContainer = _classLockedContainer.GetChildByName("ClassImg") as BitmapBase;
                        classIconContainer.Img = MenuUtils.GetClassImage(_data.race.CarClassRequired);

                        var carImageContainer = _classLockedContainer.GetChildByName("Car1Img") as BitmapBase;
                        var labeledProgressBar = _classLockedContainer.GetChildByName("Car1ProgressBar") as SkewedLabeledProgressBar;

                        var carImageContainer1 = _classLockedContainer.GetChildByName("Car2Img") as BitmapBase;
                        var labeledProgressBar1 = _classLockedContainer.GetChildByName("Car2ProgressBar") as SkewedLabeledProgressBar;

                        // Owned car entries of the required class, ordered by their token's unlock
                        // level so the earliest reachable car comes first.
                        var nextBp = playerProgression.CarInfos.Where(c => c.Data.CarClass.CarClassID == _data.race.CarClassRequired).OrderBy(c => c.Data.Token.UnlockLevel).ToList();

                        if (nextBp.Count > 0)
                        {
                            // Progress bar max is the first entry of the car's next rank cost
                            // table, and the current value is the player's blueprint token count
                            // for that car.
                            var tokenEntry = nextBp[0].NextRankCostTable[0];
                            var amount = Game.Components.PlayerProfile.ProfileComponentsExtension.GetInventoryProfile(Game.GameDll.World).GetToken(nextBp[0].Data.BlueprintToken.ID);
                            carImageContainer.Img = nextBp[0].Data.ImagePreviewPath;
                            labeledProgressBar.MaxValue = tokenEntry.Amount;
                            labeledProgressBar.CurrentValue = amount;

                            if (nextBp.Count > 1)
                            {
                                carImageContainer1.Img = nextBp[1].Data.ImagePreviewPath;
                                tokenEntry = nextBp[1].NextRankCostTable[0];
                                amount = Game.Components.PlayerProfile.ProfileComponentsExtension.GetInventoryProfile(Game.GameDll.World).GetToken(nextBp[1].Data.BlueprintToken.ID);
                                labeledProgressBar1.MaxValue = tokenEntry.Amount;
                                labeledProgressBar1.CurrentValue = amount;
                            }
                            else
                            {
                                // Only one car of the class: the second image and bar are hidden.
                                labeledProgressBar1.Visible = carImageContainer1.Visible = false;
                            }
                        }
                        else
                        {
                            // No car of the class at all: both car previews are hidden and only
                            // the title, hint, icon and buttons remain.
                            labeledProgressBar.Visible = carImageContainer.Visible = labeledProgressBar1.Visible = carImageContainer1.Visible = false;
                        }

                        // Both buttons pop back to the HUD before opening their destination, see
                        // the click handlers below.
                        _gotoResearchCenterBtn = _classLockedContainer.GetChildByName("ResearchCenterButton") as UserInterface.Popups.IAPBundlePopup.Component.IAPButton;
                        _gotoResearchCenterBtn.onClick += OnGoToResearchCenterBtnClicked;
                        _gotoResearchCenterBtn.SetLabel(Game.Utils.LocStringExtensions.LocString("menu.RESEARCH_CENTER"));

                        _gotoCarCenterBtn = _classLockedContainer.GetChildByName("CarCenterButton") as UserInterface.Popups.IAPBundlePopup.Component.IAPButton;
                        _gotoCarCenterBtn.onClick += OnGoToCarCenterBtnClicked;
                        _gotoCarCenterBtn.SetLabel(Game.Utils.LocStringExtensions.LocString("menu.CAR_CENTER"));
                    }
                    break;

                // Not enough trophies: shows owned against required trophies and a button to the
                // trials.
                case Game.Data.Race.EInvalidRaceReason.MissingTrophies:
                    {
                        _trophyLockedContainer.Visible = true;
                        _lockedBaseContainer = _trophyLockedContainer.GetChildByName("LockedBaseContainer") as ContainerControl;
                        _lockedTitle = _lockedBaseContainer.GetChildByName("TitleWithIcon") as TextWithIcon;
                        _lockedTitle.SetText(Game.Utils.LocStringExtensions.LocString("menu.NOT_ENOUGH_TROPHIES"), 2000);
                        _lockedTitle.TexttFontSize = _lockedTitle.TexttFontSize;

                        // Example: 12 trophies against a requirement of 15 is shown as "12 / 15".
                        float nbTrophies = _data.racingProgress.GetNbTrophies();
                        TextBase trophyValueLabel = _trophyLockedContainer.GetChildByName("TrophyValueLabel") as TextBase;
                        trophyValueLabel.Text = nbTrophies + " / " + _data.race.TrophyRequired;

                        // OnGoToTrialBtnClicked does nothing when the map has no trial building.
                        _gotoTrialBtn = _trophyLockedContainer.GetChildByName("GoToTrialButton") as UserInterface.Popups.IAPBundlePopup.Component.IAPButton;
                        _gotoTrialBtn.onClick += OnGoToTrialBtnClicked;
                        _gotoTrialBtn.SetLabel(Game.Utils.LocStringExtensions.LocString("menu.GO_TO_TRIALS"));
                    }
                    break;

                // Previous event not finished: previews this race's blueprint car with its unlock
                // or rank-up progress.
                case Game.Data.Race.EInvalidRaceReason.NeedFinishPreviousMap:
                    {
                        _previousEventLockedContainer.Visible = true;
                        _lockedBaseContainer = _previousEventLockedContainer.GetChildByName("LockedBaseContainer") as ContainerControl;
                        _lockedTitle = _lockedBaseContainer.GetChildByName("TitleWithIcon") as TextWithIcon;
                        _lockedTitle.SetText(Game.Utils.LocStringExtensions.LocString("menu.EVENT_LOCKED"), 2000);
                        _lockedTitle.TexttFontSize = _lockedTitle.TexttFontSize;

                        // These fields now refer to the blueprints of this locked container, not
                        // the unlocked layout.
                        _blueprint1 = _previousEventLockedContainer.GetChildByName("BigBlueprint1") as BigBlueprint;
                        _blueprint2 = _previousEventLockedContainer.GetChildByName("BigBlueprint2") as BigBlueprint;
                        _blueprint3 = _previousEventLockedContainer.GetChildByName("BigBlueprint3") as BigBlueprint;
                        // SetContent also gives _blueprint1 the CarInfo read below, so the car
                        // preview needs a reward.
                        if (bluePrintReward != null)
                        {
                            _blueprint1.SetContent(bluePrintReward.reward);
                            _blueprint2.SetContent(bluePrintReward.reward);
                            _blueprint3.SetContent(bluePrintReward.reward);
                        }
                        else
                        {
                            // Without a reward the slots are hidden and break leaves the switch
                            // here, skipping the car preview; the entry animation after the switch
                            // still runs.
                            _blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = false;
                            break;
                        }


                        // Car image and names come from the car behind the first blueprint slot.
                        var carImageContainer = _previousEventLockedContainer.GetChildByName("CarImg") as BitmapBase;
                        carImageContainer.Img = _blueprint1.CarInfo.Data.ImagePreviewPath;

                        // The player's own entry for that car, which tells whether it is unlocked
                        // and how many blueprints the next rank costs.
                        var carInfo = playerProgression.GetCarInfo(_blueprint1.CarInfo.Data.Token);
                        int currentAmount = Game.Components.PlayerProfile.ProfileComponentsExtension.GetInventoryProfile(Game.GameDll.World).GetToken(carInfo.Data.BlueprintToken.ID);

                        var carLabel = _previousEventLockedContainer.GetChildByName("CarLabel") as TextBase;
                        var makeLabel = _previousEventLockedContainer.GetChildByName("MakeLabel") as TextBase;
                        carLabel.Text = Game.Utils.LocStringExtensions.LocString(_blueprint1.CarInfo.Data.ShortName).ToLocalUpper();
                        makeLabel.Text = Game.Utils.LocStringExtensions.LocString(_blueprint1.CarInfo.Data.CarMake.Name).ToLocalUpper();

                        TextBase blConditionupLabel = _previousEventLockedContainer.GetChildByName("UnlockHintlabel") as TextBase;
                        SkewedLabeledProgressBar blConditionupBar = _previousEventLockedContainer.GetChildByName("SkewedLabeledProgressBar") as SkewedLabeledProgressBar;
                        // An empty cost table hides the bar and clears the hint, leaving only the
                        // car preview.
                        if (carInfo.NextRankCostTable.Count != 0)
                        {
                            Game.Utils.TokenTables.ITokenTableEntry cost = carInfo.NextRankCostTable[0];
                            if (cost != null)
                            {
                                blConditionupBar.MaxValue = cost.Amount;
                                blConditionupBar.CurrentValue = currentAmount;

                                // Example with a cost of 10: owning 3 gives 7 remaining and the
                                // ABOVE_5 text, owning 8 gives 2 and the BELOW_5 text, owning 12
                                // gives -2 and the ready text.
                                int remaining = cost.Amount - currentAmount;
                                if (remaining > 0)
                                {
                                    blConditionupLabel.FontSize = 55;
                                    if (carInfo.IsUnlocked)
                                    {
                                        // Unlocked cars get rank-up wording; the _UNLOCK keys in
                                        // the else branch are for cars not yet unlocked.
                                        blConditionupLabel.Text = remaining > 5 ? Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_ABOVE_5", remaining).ToLocalUpper() : Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_BELOW_5", remaining).ToLocalUpper();

                                    }
                                    else
                                    {
                                        blConditionupLabel.Text = remaining > 5 ? Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK", remaining).ToLocalUpper() : Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK", remaining).ToLocalUpper();

                                    }
                                }
                                else
                                {
                                    // Enough blueprints: a larger font and a "ready" message, rank
                                    // up or unlock depending on whether the car is already
                                    // unlocked.
                                    blConditionupLabel.FontSize = 70;
                                    if (carInfo.IsUnlocked)
                                    {
                                        blConditionupLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.RANK_UP_READY").ToLocalUpper();
                                    }
                                    else
                                    {
                                        blConditionupLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.UNLOCK_READY").ToLocalUpper();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The hint is emptied rather than hidden, so the label node stays in
                            // place.
                            blConditionupBar.Visible = false;
                            blConditionupLabel.Text = "";
                        }
                    }
                    break;

                // Power rating too low: shows the player's two strongest unlocked cars with their
                // PR and a car center button.
                case Game.Data.Race.EInvalidRaceReason.InsuffisantPP:
                    {
                        _PRLockedContainer.Visible = true;
                        _lockedBaseContainer = _PRLockedContainer.GetChildByName("LockedBaseContainer") as ContainerControl;
                        _lockedTitle = _lockedBaseContainer.GetChildByName("TitleWithIcon") as TextWithIcon;
                        _lockedTitle.SetText(Game.Utils.LocStringExtensions.LocString("menu.PR_TOO_LOW"), 2000);
                        _lockedTitle.TexttFontSize = _lockedTitle.TexttFontSize;

                        var carImageContainer1 = _PRLockedContainer.GetChildByName("Car1Img") as BitmapBase;
                        var carImageContainer2 = _PRLockedContainer.GetChildByName("Car2Img") as BitmapBase;

                        var prLabel = _PRLockedContainer.GetChildByName("PRCar1Label") as TextBase;
                        var prLabel1 = _PRLockedContainer.GetChildByName("PRCar2Label") as TextBase;

                        // The client's active event, kept only when it is a racing event; null
                        // when there is no client or no such event.
                        var activeRacingEvent = Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client?.ActiveEvent as Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent;
                        bool isEvent = activeRacingEvent != null && activeRacingEvent.State == Game.Components.Gameplay.MiniGames.Events.EventComponent.EEventState.InProgress || activeRacingEvent?.State == Game.Components.Gameplay.MiniGames.Events.EventComponent.EEventState.Completed;
                        var _eventCarInfo = isEvent ? Game.Utils.Extensions.GameExt.GetPlayerProgression(Game.GameDll.World).GetCarInfo(activeRacingEvent?.Event.CarIdReal) : null;

                        // Unlocked cars sorted by power rating, highest first, leaving out the
                        // current racing event's car when isEvent is true.
                        var ppCars = playerProgression.CarInfos.Where(c => c.IsUnlocked && c.Data.CarID != _eventCarInfo?.Data?.CarID).OrderByDescending(c => c.Stats.ToPowerRating()).ToList();
                        if (ppCars.Count > 0)
                        {
                            carImageContainer1.Img = ppCars[0].Data.ImagePreviewPath;
                            // Sorted by playerProgression stats, but the PR printed is from
                            // _data.racingProgress's entry for the same car id, rounded to the
                            // nearest integer, e.g. 512.6 shows as 513.
                            prLabel.Text = Game.Utils.LocStringExtensions.LocNumber((int)Math.Round(_data.racingProgress.GetCarInfo(ppCars[0].Data.CarID).Stats.ToPowerRating())) + " " + Game.Utils.LocStringExtensions.LocString("menu.PR");
                            if (ppCars.Count > 1)
                            {
                                carImageContainer2.Img = ppCars[1].Data.ImagePreviewPath;
                                prLabel1.Text = Game.Utils.LocStringExtensions.LocNumber((int)Math.Round(_data.racingProgress.GetCarInfo(ppCars[1].Data.CarID).Stats.ToPowerRating())) + " " + Game.Utils.LocStringExtensions.LocString("menu.PR");
                            }
                            else
                            {
                                // Only one eligible car: the second preview and label are hidden.
                                carImageContainer2.Visible = prLabel1.Visible = false;
                            }
                        }
                        else
                        {
                            prLabel.Visible = carImageContainer1.Visible = prLabel1.Visible = carImageContainer2.Visible = false;
                        }

                        // The same field as in the class-locked branch; only one of the two
                        // branches runs per push.
                        _gotoCarCenterBtn = _PRLockedContainer.GetChildByName("GoToCarCenterButton") as UserInterface.Popups.IAPBundlePopup.Component.IAPButton;
                        _gotoCarCenterBtn.onClick += OnGoToCarCenterBtnClicked;
                        _gotoCarCenterBtn.SetLabel(Game.Utils.LocStringExtensions.LocString("menu.GO_TO_CAR_CENTER"));
                    }
                    break;

                // Specific car required: shows that car, its blueprint progress and a finder
                // button.
                case Game.Data.Race.EInvalidRaceReason.MissingCar:
                    {
                        _carLockedContainer.Visible = true;
                        _lockedBaseContainer = _carLockedContainer.GetChildByName("LockedBaseContainer") as ContainerControl;
                        _lockedTitle = _lockedBaseContainer.GetChildByName("TitleWithIcon") as TextWithIcon;
                        _lockedTitle.SetText(Game.Utils.LocStringExtensions.LocString("menu.CAR_REQUIRED"), 2000);
                        _lockedTitle.TexttFontSize = _lockedTitle.TexttFontSize;
                        // _carInfo and _carData are kept in fields because OnFind uses _carInfo
                        // after this method returns.
                        _carInfo = playerProgression.GetCarInfo(_data.race.CarIdRequired) as Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo;
                        _carData = _carInfo.Data;

                        var carImageContainer = _carLockedContainer.GetChildByName("CarImg") as BitmapBase;
                        carImageContainer.Img = _carData.ImagePreviewPath;

                        var makeLabel = _carLockedContainer.GetChildByName("MakeLabel") as TextBase;
                        makeLabel.Text = _carData.CarMake.NameCaps.LocString();

                        var carLabel = _carLockedContainer.GetChildByName("CarLabel") as TextBase;
                        carLabel.Text = Game.Utils.LocStringExtensions.LocString(_carData.LongName).ToLocalUpper();

                        var labeledProgressBar = _carLockedContainer.GetChildByName("SkewedLabeledProgressBar") as SkewedLabeledProgressBar;
                        // Bar and hint follow the same rule as in the previous-event view: cost is
                        // the first next-rank entry, current is owned blueprint tokens.
                        var tokenEntry = _carInfo.NextRankCostTable[0];
                        var amount = Game.Components.PlayerProfile.ProfileComponentsExtension.GetInventoryProfile(Game.GameDll.World).GetToken(_carInfo.Data.BlueprintToken.ID);
                        labeledProgressBar.MaxValue = tokenEntry.Amount;
                        labeledProgressBar.CurrentValue = amount;

                        TextBase remainingLabel = _carLockedContainer.GetChildByName("UnlockHintlabel") as TextBase;
                        // Example: 15 needed, 4 owned gives 11 remaining and the ABOVE_5 text; 11
                        // owned gives 4 and BELOW_5; 15 or more gives the ready text at font size
                        // 70.
                        int remaining = tokenEntry.Amount - amount;
                        if (remaining > 0)
                        {
                            remainingLabel.FontSize = 55;
                            if (_carInfo.IsUnlocked)
                            {
                                remainingLabel.Text = remaining > 5 ? Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_ABOVE_5", remaining).ToLocalUpper() : Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_BELOW_5", remaining).ToLocalUpper();

                            }
                            else
                            {
                                remainingLabel.Text = remaining > 5 ? Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK", remaining).ToLocalUpper() : Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK", remaining).ToLocalUpper();

                            }
                        }
                        else
                        {
                            remainingLabel.FontSize = 70;
                            if (_carInfo.IsUnlocked)
                            {
                                remainingLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.RANK_UP_READY").ToLocalUpper();
                            }
                            else
                            {
                                remainingLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.UNLOCK_READY").ToLocalUpper();
                            }
                        }

                        // This branch fills the blueprint slot from the car data itself rather
                        // than from a race reward.
                        _blueprint1 = _carLockedContainer.GetChildByName("BigBlueprint") as BigBlueprint;
                        _blueprint1.SetContent(_carData);

                        // The finder button uses TouchTap rather than onClick, matching the
                        // unsubscription in Destroy.
                        _finderBtn = _carLockedContainer.GetChildByName("FinderButton") as UserInterface.Popups.IAPBundlePopup.Component.IAPButton;
                        _finderBtn.TouchTap += OnFind;
                    }
                    break;
            }

            // Entry animation: the window starts transparent at X 0 and eases toward the
            // horizontally centred position.
            _window.Alpha = 0;
            _window.X = 0;

            // Centre of the stage minus half the window width. Example: stage X 0 and width 1920
            // with a window width of 1600 gives 960 minus 800, so startX is 160.
            var startX = _stageBounds.X + (_stageBounds.Width * 0.5f - _window.AnchorBounds.Width * 0.5f);

            // Base step of 166 ms; the tweens below use 1, 2 or 3 of these as durations and as the
            // second TweenProperties argument.
            var delay = 166;
            // Read before the mask is shrunk, so the mask tween below can grow it back to its
            // layout width.
            var startR = _rightPanelMask.Width;
            var endR = 1284;

            _rightPanelMask.Width = 1f; //To pop at beginning, otherwise containers are invisible if done at once

            Ixtarex.Engine.UI.Animation.TweenSequence seq = new Ixtarex.Engine.UI.Animation.TweenSequence();
            // With startX 160 the window fades in while moving to 168 (5 % past the target) over
            // 332 ms, then to 158.4 and finally to 160, a small settle around the centre.
            seq.Add(new Tween(_window, delay * 2f, new TweenProperties(new { alpha = 1, X = startX * 1.05f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Sine.EaseOut),
                        null));

            seq.Add(new Tween(_window, delay, new TweenProperties(new { X = startX * 0.99f }, delay * 2f, Ixtarex.Engine.UI.Animation.Easing.Sine.EaseInOut),
                        null));
            seq.Add(new Tween(_window, delay, new TweenProperties(new { X = startX }, delay * 3f, Ixtarex.Engine.UI.Animation.Easing.Sine.EaseInOut),
                        null));

            // Right panel mask grows from 1 back to its layout width over 332 ms, revealing the
            // chosen container.
            seq.Add(new Tween(_rightPanelMask, delay * 2f, new TweenProperties(new { _width = startR }, delay * 3f, Ixtarex.Engine.UI.Animation.Easing.Sine.EaseInOut),
                        null));

            // White flash widens to 1284 while fading to zero alpha.
            seq.Add(new Tween(_whiteFlashEffect, delay * 2f, new TweenProperties(new { _width = endR, alpha = 0 }, delay * 3f, Ixtarex.Engine.UI.Animation.Easing.Sine.EaseInOut),
                            null));

            // The sequence is started but not stored, so Destroy does not stop it.
            seq.Play();

            // Tutorial hooks: the select-car button is registered under TR_CP_3 and the shown
            // state reported; OnPop clears the registration and reports hidden.
            Interactions.RegisterControl<UserInterface.Popups.IAPBundlePopup.Component.IAPButton>(Game.Tutorial.MenusTypes.TR_CP_3, this._selectCarBtn);
            Interactions.StateChanged(Game.Tutorial.MenusTypes.CareerRaceDetail, MenuInteractions.MenuStates.Shown);
        }

        /// <summary>
        /// Opens the blueprint finder popup for the car required by a MissingCar race; only that
        /// branch subscribes this handler and sets _carInfo.
        /// </summary>
        private void OnFind(object sender, TouchEventArgs touchEvent)
        {
            var _model = new UserInterface.Popups.BlueprintFinder.PopupBluprintFinderArgs();
            _model.CarInfos = _carInfo;
            Root.PopupManager.ShowPopup(new UserInterface.Popups.PopupData(typeof(UserInterface.Popups.BlueprintFinder.BlueprintFinderPopup), _model));
        }

        /// <summary>
        /// Closes every menu above the HUD, then opens the research center: the building's own menu
        /// when it is on the map, or the shop menu tab from the building table when it is not.
        /// </summary>
        private void OnGoToResearchCenterBtnClicked()
        {
            MenuStack.PopAllAbove(typeof(Menus.HUD.HUD));
            // Falls back to an empty sequence when there is no root, map or building list, which
            // sends control to the table lookup below.
            var buildings = PlayerUtils.Root?.Stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>();
            var researchCenter = buildings.Where(b => b.BuildingID == "menu_blueprint_shop").FirstOrDefault();
            // Building absent from the map: the shop is opened on the tab taken from the
            // "menu_blueprint_shop" row of the building table.
            if (researchCenter == null)
            {
                Game.Data.Building sc = Game.Data.Buildings.Table.FirstOrDefault(x => x.Id == "menu_blueprint_shop");
                Menus.Shop.ShopMenuArg arg = new Menus.Shop.ShopMenuArg();
                arg.tabID = sc.MenuTypeID;
                arg.buildingID = sc.Id;
                PlayerUtils.Root?.MenuStack.Push(typeof(Menus.Shop.ShopMenu), arg);
            }
            else
            {
                // Building present: the blueprint shop menu receives the building component itself
                // as its parameter.
                PlayerUtils.Root?.MenuStack.Push(typeof(Menus.BlueprintShop.BlueprintShopMenu), researchCenter);
            }
        }

        /// <summary>
        /// Pops back to the HUD first so the car center opens directly above it.
        /// </summary>
        private void OnGoToCarCenterBtnClicked()
        {
            MenuStack.PopAllAbove(typeof(Menus.HUD.HUD));
            PlayerUtils.Root?.MenuStack.Push(typeof(Menus.CarCenter.CarCenterV2));
        }

        /// <summary>
        /// Sends the player to the trial building and, if it is operational, opens the trial class
        /// selection.
        /// </summary>
        private void OnGoToTrialBtnClicked()
        {
            var buildings = base.Stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>();
            var trialBuilding = buildings.Where(b => b.BuildingID == "menu_racing_trial").FirstOrDefault();
            // Without a trial building on the map the click does nothing, and no menu is popped.
            if (trialBuilding == null) return;

            PlayerUtils.Root?.MenuStack.PopAllAbove(typeof(Menus.HUD.HUD));

            // Moves to the building before the menu push; for a building that is not operational,
            // only this move happens.
            Utilities.Redirector.GotoBuilding(trialBuilding, PlayerUtils.Root?.Stage);

            if (trialBuilding.IsOperational)
            {
                PlayerUtils.Root?.MenuStack.Push(typeof(TrialsClassSelection));
            }
        }

        /// <summary>
        /// Bound to the window's close button in Init.
        /// </summary>
        private void OnClose()
        {
            MenuStack.Pop();
        }

        //Show Car Selection
        private void ShowCarSelection()
        {
            // Picks the cars allowed for this race, strongest first, and opens the car details
            // view on the top one while hiding this menu and the chapter menu. The OnReady
            // subscription is made before SetContent and Show, and OnCarDetailReady then opens the
            // selection list. Nothing happens when no car qualifies or RaceCareerChapterMenu is
            // not on the stack.
            var playerProgression = Game.Utils.Extensions.GameExt.GetPlayerProgression(Game.GameDll.World);
            List<Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo> carList;

            // Race progress is read from the career loader component found below the world root;
            // it is null when the component is missing.
            var raceProg = Game.Utils.Extensions.GameExt.FindComponent<Game.Components.Graphics.MenuRoom.MenuCareerLoader>(Game.GameDll.World.Root, Game.Utils.Extensions.GameExt.FindDirection.Down)?
                .RaceStates[_data.race.Index].RaceProg;

            // A race flagged to ignore requirements once completed with gold offers every unlocked
            // car; otherwise only cars the race accepts for this campaign and progress.
            if (raceProg != null && _data.race.IgnoreRequirementIfCompleted && raceProg.HasGold)
            {
                carList = playerProgression.CarInfos.Where(c => c.IsUnlocked).OrderByDescending(c => c.Stats.ToPowerRating()).ToList();
            }
            else
            {
                // Both lists are sorted by power rating descending, so FirstOrDefault below
                // returns the strongest allowed car.
                carList = playerProgression.CarInfos.Where(c => _data.race.IsValidForCar(c.Data, _data.campaign, _data.racingProgress)).OrderByDescending(c => c.Stats.ToPowerRating()).ToList();
            }


            // Both checks must pass; otherwise the click changes nothing on screen.
            if (carList.Count > 0)
            {
                // The chapter menu is unloaded and its HUD hidden while the details view is open;
                // CloseDetails reverses both.
                var path = Root.MenuStack.GetMenuByType(typeof(RaceCareerChapterMenu)) as RaceCareerChapterMenu;
                if (path != null)
                {
                    // OnFocusIn and CloseDetails set this back to true.
                    Visible = false;
                    path.UnloadMenu(true);

                    int playerLVL = Game.Components.PlayerProfile.ProfileComponentsExtension.GetPlayerProfile(Game.GameDll.World).Level;
                    // Subscribed before SetContent and Show; the handler removes itself on its
                    // first call.
                    _carDetails.OnReady += OnCarDetailReady;
                    _carDetails.SetContent(_data.racingProgress.GetCarInfo(carList.FirstOrDefault().Data.CarID), false, playerLVL);
                    _carDetails.Show();
                    // Called when the details view closes, to restore the chapter menu and this
                    // menu.
                    _carDetails.OnCloseDetails = CloseDetails;

                    path.ShowHideMenuHUD(false);
                    // Background layer is hidden while car selection is open; CloseDetails and
                    // OnPop show it again.
                    Root.LayerBackground.Visible = false;
                    Interactions.StateChanged(Game.Tutorial.MenusTypes.CarSelectionByClass, MenuInteractions.MenuStates.Shown);
                }

            }


        }
        #region Home Button Click
        /// <summary>
        /// Bound to the car details view's close button in OnPush: pops its inner stack down to the
        /// car selection list.
        /// </summary>
        private void OnClickHomeButton()
        {
            _carDetails.PopAllAboveType(typeof(CareerCarSelectionView));
        }
        #endregion
        /// <summary>
        /// Only the car details view follows the new viewport here; _stageBounds keeps the value
        /// captured in Init.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            // _carDetails exists only after a push with a playable race.
            if (_carDetails != null)
            {
                _carDetails.X = LocalViewport.X;
                _carDetails.Y = LocalViewport.Y;
                _carDetails?.Resize(LocalViewport.Width, LocalViewport.Height);
            }
        }

        /// <summary>
        /// First step once the details view is ready: builds the racing config for this chapter,
        /// race index and mode, then opens the car selection list inside the view.
        /// </summary>
        private void OnCarDetailReady()
        {
            // Unsubscribes first so later ready events on the same view do not open the selection
            // again.
            _carDetails.OnReady -= OnCarDetailReady;

            // Chapter id, race index and racing mode identify the race the chosen car will enter.
            Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingConfig racingConfig = new Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingConfig();
            racingConfig.chapterId = _data.chapter.RaceChapterID;
            racingConfig.raceIndex = _data.race.Index;
            racingConfig.racingMode = _data.race.RacingMode;

            _carDetails.ShowCarSelection(_data.racingProgress, racingConfig, _data.race, _data.campaign);
        }

        /// <summary>
        /// Reverse of ShowCarSelection: unloads the details view, reloads the chapter menu and its
        /// HUD, and turns the background and this menu back on. It does nothing if the chapter menu
        /// has left the stack.
        /// </summary>
        private void CloseDetails()
        {
            // The same lookup as in ShowCarSelection, since the chapter menu is needed to restore
            // its state.
            var path = Root.MenuStack.GetMenuByType(typeof(RaceCareerChapterMenu)) as RaceCareerChapterMenu;
            if (path != null)
            {
                UnLoadCarDetails();
                path.LoadMenu();
                path.ShowHideMenuHUD(true);
                Root.LayerBackground.Visible = true;
                Visible = true;
            }
        }

        #region Back Button
        /// <summary>
        /// While the car details view is open, back closes it instead of popping this menu.
        /// </summary>
        public override void OnBackKeyPress()
        {
            // Unlike UnLoadCarDetails, this leaves OnCloseDetails set.
            if (_carDetails != null && _carDetails.Visible)
            {
                _carDetails.Hide();
                _carDetails.EmptyStack();
            }
            else
            {
                base.OnBackKeyPress();
            }
        }

        /// <summary>
        /// Hides and empties the car details view when it is open; used by CloseDetails and OnPop.
        /// </summary>
        private void UnLoadCarDetails()
        {
            if (_carDetails != null && _carDetails.Visible)
            {
                // OnCloseDetails is cleared before Hide and EmptyStack run, so CloseDetails is no
                // longer reachable through it from this point.
                _carDetails.OnCloseDetails = null;
                _carDetails.Hide();
                _carDetails.EmptyStack();
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// One-time setup before any push: records the viewport, adds the blocker and anchors the
        /// window so OnPush can animate it.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            // anchors configuration
            _stageBounds = LocalViewport;

            // Black fill and stroke, stretched on both axes so it covers the viewport as it
            // changes, at half alpha.
            _blocker = new RectangleSprite(_stageBounds, Color32.Black, Color32.Black, 1, -1f, -1f)
            {
                Name = "BgBlocker",
                HAnchor = HorizontalAnchor.Stretch,
                VAnchor = VerticalAnchor.Stretch,
                Alpha = 0.5f
            };

            // Index 0 puts the blocker behind the window and every other child.
            AddChildAt(_blocker, 0);

            // Left anchoring leaves the horizontal position to the entry animation in OnPush,
            // while the vertical position stays centred on the parent.
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Left;
            _window.VAnchor = VerticalAnchor.Center;
            _window.UpdateLayout();


            // Close pops this menu; OnPop then does the cleanup.
            _window.closeButton.onClick += OnClose;

        }
        #endregion

        /// <summary>
        /// Finds the blueprint reward entry for a race among the chapter's rewards, or null when
        /// there is none.
        /// </summary>
        private PotentialRewardForRace GetBluePrintForRace(Game.Data.Race race)
        {
            // Loaded from _data's racing progress for _data's chapter on the first call, so _data
            // must already be set.
            if (_bluePrintsRewards == null)
            {
                _bluePrintsRewards = _data.racingProgress.GetAllBlueprintForChapterByRace(_data.chapter);
            }

            // Linear search matching race ids; the first match wins if several entries share an
            // id.
            for (int i = 0; i < _bluePrintsRewards.Count; i++)
            {
                if (_bluePrintsRewards[i].race.Id == race.Id)
                {
                    return _bluePrintsRewards[i];
                }
            }

            // Callers treat null as "this race gives no blueprint" and hide the blueprint slots.
            return null;
        }

    }
}
