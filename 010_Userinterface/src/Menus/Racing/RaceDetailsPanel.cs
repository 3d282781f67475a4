/*
 * Builds the race details panel and cleans up after it. The constructor stores the career flag and
 * calls Init, which sizes the panel, adds a background bitmap and calls CreateUnlockedContainer,
 * then CreateLockedContainer. The fields hold the widgets for the unlocked view, the locked
 * variants (low PR, trophies, no car, previous cup, required class), objectives and blueprint
 * rewards. When the panel leaves the stage, OnRemove stops the glow tweens, detaches the button
 * click handlers and unsubscribes itself.
 */
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Widgets;

namespace UserInterface.Menus.Racing
{
    partial class RaceDetailsPanel : ContainerControl ,IFastAccess
    {

        /// <summary>
        /// Read-only access to the start button, the same instance from which OnRemove detaches
        /// OnStartRaceBtnClicked.
        /// </summary>
        public FancyButton StartRaceBtn
        {
            get { return _startRaceBtn; }
        }

        /// <summary>
        /// Stopped in OnRemove so the animation does not keep running after the panel is removed.
        /// </summary>
        private Tween _startButtonGlowAnim;
        /// <summary>
        /// Also stopped in OnRemove.
        /// </summary>
        private Tween _buttonGlowAnim;
        private FancyButton _goToCarCenterBtn;
        private FancyButton _goToCarCenterClassBtn;

        private NineSliceSprite _buttonGlow;
        private FancyButton _startRaceBtn ;
        private BitmapBase _keyIconImg;
        private TextBase _keyQuantity;
        private float _keyIconImgScale;
        private Tween _keyIconImgAnim;
        private BitmapBase _raceImg;
        private TextBase _raceNameLabel;
        private TextBase _rewardsLabel;
        private TextWithIcon _raceTypeLabel;
        private ObjectiveItem _objective1;
        private ObjectiveItem _objective2;
        private ObjectiveItem _objective3;
        private BitmapBase _rightPanelBg;
        private ContainerControl _unlockedContainer;
        private ContainerControl _lockedContainer;
        private ContainerControl _mainLockedContainer;
        private ContainerControl _lowPRLockedContainer;
        private TextBase _lockedTitle;
        private TextBase _lockedSubTitle;
        private ContainerControl _lowTrophiesLockedContainer;
        private ContainerControl _noCarLockedContainer;
        private TextBase _requirementTitle;
        private TextBase _requiredPRLabel;
        private TextBase _hintPRLabel;
        private TextBase _requiredTrophiesLabel;
        private TextBase _hintTrophiesLabel;
        private TextBase _requiredCarLabel;
        private TextBase _hintCarLabel;
        private BitmapBase _bluePrintsIco;
        private BigBlueprint _blueprintBig;
        private BitmapBase _carIco;
        private Action _goToCarCenter;
        private Action _startBtnAction;
        private ContainerControl _noPreviousCupLockedContainer;
        private TextBase _requiredPreviousCupLabel;
        private TextBase _hintPreviousCupLabel;
        /// <summary>
        /// Holds the potential blueprint rewards for the race being shown.
        /// </summary>
        private List<RacingProgression.PotentialRewardForRace> _bluePrintsRewards;
        private RaceChapter _currentChapter;
        private Race _currentRace;
        private RacingProgression _racingProgression;
        private ContainerControl _bluePrintRewardContainer;
        private ContainerControl _classRequiredLockedContainer;
        private TextBase _requiredClassLabel;
        private TextBase _hintClassLabel;
        private BitmapBase _classIco;
        private TextBase _bluePrintCarLabel;
        private TextBase _bluePrintInfosLabel;
        private TextBase _bluePrintHintLabel;
        private BigBlueprint _blueprint1;
        private BigBlueprint _blueprint3;
        private BigBlueprint _blueprint2;
        private RectangleSprite _bluePrintRewardColorBg;
        private ToolTipHitZone _blueprintToolTIpHitzone;
        private TextBase _amountBluePrintLabel;
        private NineSliceSprite _startRaceBtnGlow;
        private bool _isCareer;
        private RecommendedPrBox _prBox;

        /// <summary>
        /// The career flag defaults to false, so callers that pass only a size get the non-career
        /// panel.
        /// </summary>
        public RaceDetailsPanel(float _width, float _height, bool isCareer = false)
        {
            // Assigned before Init so the flag is already set while the children are built.
            _isCareer = isCareer;
            Init(_width, _height);

            // OnRemove detaches this subscription itself, so the handler runs once for each time
            // it was added.
            RemovedFromStage += new EventHandler(OnRemove);
        }

        /// <summary>
        /// Every field is checked for null first, so removal does not throw when a tween or button
        /// was never assigned.
        /// </summary>
        private void OnRemove(object sender, EventArgs e)
        {
            if (_buttonGlowAnim != null)
            {
                _buttonGlowAnim.Stop();
            }

            if (_startButtonGlowAnim != null)
            {
                _startButtonGlowAnim.Stop();
            }

            if(_goToCarCenterClassBtn != null)
            {
                // Both car-center buttons are unsubscribed from the same GoToCarCenter handler.
                _goToCarCenterClassBtn.onClick -= GoToCarCenter;
            }

            if (_goToCarCenterBtn != null)
            {
                _goToCarCenterBtn.onClick -= GoToCarCenter;
            }
            if (_startRaceBtn != null)
            {
                _startRaceBtn.onClick -= OnStartRaceBtnClicked;
            }

            // Removing a newly created delegate works because C# delegates compare equal when
            // their target and method match.
            RemovedFromStage -= new EventHandler(OnRemove);
        }

        private void Init(float _width, float _height)
        {
            // Set first because the background below takes its width and height from these bounds.
            AnchorBounds = new Rectangle(0f, 0f, _width, _height);

            _rightPanelBg = new BitmapBase();
            // The file name comes from the racing asset table and is joined to the menu PNG
            // folder.
            _rightPanelBg.Img = "Menus/assets/png/" + racing.bg_career_raceinfo;
            _rightPanelBg.Height = AnchorBounds.Height;
            _rightPanelBg.Width = AnchorBounds.Width;
            // Added before the containers are created, so it comes first in the child order.
            AddChild(_rightPanelBg);

            CreateUnlockedContainer();
            CreateLockedContainer();
        }
    }
}
