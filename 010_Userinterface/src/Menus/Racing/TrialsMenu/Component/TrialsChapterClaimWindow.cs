/*
 * A full-screen popup for a finished race chapter: it shows the chapter image, the required car's
 * name and the completion reward, and records the claim when the player taps the button. The
 * constructor builds nothing, and every child is created on the first AddedToStage. So SetContent
 * and StartAnim work only after the window has been on the stage once; before that their fields
 * are null. SetContent fills the window from a RaceChapter, StartAnim fades the labels in, and
 * OnClaim hides the window, records the claim and then raises OnClaimReward.
 */
using System;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils.Extensions;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter.MakeMenuComponents;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Menus.Racing;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Game.Data.Cars.Extensions;


namespace UserInterface.Menus.Racing.TrialsMenu.Component
{
    public class TrialsChapterClaimWindow : ContainerControl
    {
        public delegate void ClaimReward();
        /// <summary>
        /// Raised at the end of OnClaim, after the claim is recorded in racing progression; it may
        /// stay null because it is invoked with ?.
        /// </summary>
        public ClaimReward OnClaimReward = null;
        //--------------------------------------------------------------
        #region Private Properties
        
        RectangleSprite           _blocker                 = null;
        /// <summary>
        /// A 650x750 panel. Every child except the blocker lives in it, so all of their positions
        /// are relative to this panel.
        /// </summary>
        ContainerControl          _mainContainer           = null;
        BitmapBase                _bg                      = null;
        LabeledProgressBar        _trophyProgression       = null;
        TextBase                  _carName                 = null; 
        TextBase                  _trialCompleteLabel      = null;
        ProgressBarRewardFlag     _rewardBox               = null;
        ContainerControl          _header                  = null;
        BitmapBase                _trophyIcon              = null;
        ContainerControl          _imageContainer          = null;
        BitmapBase                _bigImage                = null;
        BitmapBase                _bottomGradient          = null;
        BitmapBase                _topGradient             = null;
        RectangleSprite           _imageBorder             = null;
        FancyButton               _claimButton             = null;
        
        /// <summary>
        /// Set by SetContent and read by OnClaim for its Id, so a claim before any SetContent would
        /// dereference null.
        /// </summary>
        RaceChapter               _raceChapter             = null;
        Tween                     _carNameAnim             = null;
        Tween                     _trialCompleteAnim       = null;
                
        /// <summary>
        /// The header spans Y 0 to 125 of the panel, and the image container starts right at this
        /// offset beneath it.
        /// </summary>
        const float _headerHeight= 125f;
        
        #endregion
        //--------------------------------------------------------------

        //--------------------------------------------------------------
        #region Public Methods
        
        public TrialsChapterClaimWindow()
        {
            AddedToStage+=OnAddedToStage;
            Visible=false;
        }
        
        public void SetContent(RaceChapter raceChapter)
        {
            // Re-enables the button that the previous OnClaim disabled, so the same window can be
            // reused for another chapter.
            _claimButton.MouseChildren =_claimButton.MouseEnabled = true;
            _raceChapter = raceChapter;
            _bigImage.Img="";
            _bigImage.Img=raceChapter.ChapterImagePath;
            // Fits the image to the container's 650 width, then copies ScaleX into ScaleY to keep
            // its proportions; a 1300-wide image ends with both scales at 0.5.
            _bigImage.Width =_imageContainer.AnchorBounds.Width;
            _bigImage.ScaleY =_bigImage.ScaleX;       
            Car car = _raceChapter.PlayerCarID.ToCar();
            // Replaces the localized "car required" text set in Init with the brand name in caps,
            // a space and the uppercased short name.
            _carName.Text = car.BrandID.Data.NameCaps.LocString() +" " +car.ShortName.LocString().ToLocalUpper();           
            // The reward flag shows this chapter's completion reward value.
            _rewardBox.SetContent(raceChapter.CompletitionRewardVal);
        }
       
        public void StartAnim()
        {
            _rewardBox.StartAnim();
            // Alphas are reset to 0 so a replay starts from invisible rather than from the last
            // tween's end state.
            _carName.Alpha =0;
            _trialCompleteLabel.Alpha =0;
            // Both fades start after the same delay of 420 (320 + 100), but the car name finishes
            // in 250 and the label in 450.
            int delay = 320 + 100;

            _carNameAnim= Tween.To(_carName, delay, new TweenProperties(new
            {
                Alpha = 1f
            }, 250, Easing.Quartic.EaseOut));
            
            _trialCompleteAnim= Tween.To(_trialCompleteLabel, delay, new TweenProperties(new
            {
                Alpha = 1f
            }, 450, Easing.Quartic.EaseOut));
        }
        
        #endregion
        //--------------------------------------------------------------

        //--------------------------------------------------------------
        #region Private Methods
        
        void OnAddedToStage(object sender, EventArgs e)
        {
            // Init builds every child, so it runs on the first AddedToStage event only; the
            // constructor creates nothing.
            AddedToStage-=OnAddedToStage;
            Init();
            // Destroy is subscribed once, after the first add to stage.
            RemovedFromStage+=Destroy;
        }

        /// <summary>
        /// Only the reward animation is stopped; the children stay. Because the AddedToStage
        /// handler was removed, Init never runs again and a re-added window reuses them.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            _rewardBox.StopAnim();
        }
        
        void Init()
        {
            Rectangle view = LocalViewport;
            // The window spans the whole local viewport, and the half-transparent black blocker
            // over that view dims what lies behind the panel.
            AnchorBounds =new Rectangle(0,0,view.Width, view.Height);

            _blocker = new RectangleSprite(view, Color32.Black, 
                Color32.Black, 1, -1, -1);
            _blocker.Alpha =.5f;
            AddChild(_blocker);
            
            _mainContainer = new ContainerControl();
            _mainContainer.AnchorBounds =new Rectangle(0,0,650,750);
            // Centres the panel horizontally and places it 100 below vertical centre; in a
            // 1920x1080 view at the origin, X = 960 - 325 = 635 and Y = 540 - 375 + 100 = 265.
            _mainContainer.X =view.X+(view.Width*.5f)-(_mainContainer.AnchorBounds.Width*.5f);
            _mainContainer.Y =view.Y+(view.Height*.5f)-(_mainContainer.AnchorBounds.Height*.5f)+100;
            AddChild(_mainContainer);
            
            _bg = new BitmapBase();
            _bg.Img="Menus/assets/png/"+Assets.trials.background_popupreward;
            _bg.Width = _mainContainer.AnchorBounds.Width;
            _bg.Height = _mainContainer.AnchorBounds.Height;
            _mainContainer.AddChild(_bg);
            
            _imageContainer = new ContainerControl();
            _imageContainer.AnchorBounds =new Rectangle(0,0,650,662);
            // The image container is as wide as the panel, so X comes out as 0; its Y of 125 puts
            // the image just under the header.
            _imageContainer.X =_mainContainer.AnchorBounds.Width*.5f-_imageContainer.AnchorBounds.Width*.5f;
            _imageContainer.Y =_headerHeight;
            _mainContainer.AddChild(_imageContainer);

            
            _bigImage = new BitmapBase();
            _imageContainer.AddChild(_bigImage);
            
            // Both gradients are added after the image container and cover the full panel size, so
            // they draw over the chapter image.
            _bottomGradient = new BitmapBase();
            _bottomGradient.Img="Menus/assets/png/"+Assets.trials.background_bottomgradiant;
            _bottomGradient.Width = _mainContainer.AnchorBounds.Width;
            _bottomGradient.Height = _mainContainer.AnchorBounds.Height;
            _mainContainer.AddChild(_bottomGradient);


            _topGradient = new BitmapBase();
            _topGradient.Img="Menus/assets/png/"+Assets.trials.background_topgradiant;
            _topGradient.Width = _mainContainer.AnchorBounds.Width;
            _topGradient.Height = _mainContainer.AnchorBounds.Height;
            _mainContainer.AddChild(_topGradient);


            // The header is added after the gradients, so it draws above them.
            CreateHeader();
            
            _carName = new TextBase
            {
                Name="_carName",
                FontSize = 60,
                Width = _imageContainer.AnchorBounds.Width,
                Height = 70,
                FontName = "Raleway_SemiBoldItalic",
                TextColor =0xB8F2FF,
                Align =TextFormatAlign.CENTER,
                VAlign=TextFormatVAlign.BOTTOM,
                Filters =TextColors.BlueShadow,
                MouseEnabled =false,
                Text ="menu.CAR_REQUIRED".LocString(),
                Y=145,
            };
            _mainContainer.AddChild(_carName);
            
            
            _trialCompleteLabel = new TextBase
            {
                Name="_trialCompleteLabel",
                FontSize = 41,
                Width = _imageContainer.AnchorBounds.Width,
                Height = 50,
                FontName = "rajdhani_semibold",
                TextColor =0xB8F2FF,
                Align =TextFormatAlign.CENTER,
                VAlign=TextFormatVAlign.BOTTOM,
                Filters =TextColors.BlueShadow,
                MouseEnabled =false,
                Text ="menu.TRIALS_COMPLETE".LocString(),
                Y=_carName.Y+_carName.TextHeight+5 ,
            };
            _mainContainer.AddChild(_trialCompleteLabel);
            
            _claimButton = MenuUtils.CreateNineSliceButton(435, 
                73, "Menus/assets/png/" + Assets.common.btn_generique_green,
                "menu.CLAIM_REWARD".LocString(), 30, 0x3A3532u, TextFormatAlign.CENTER, null, 0, 0, 20, false, true, "", "rajdhani_semibold", 0);
            _mainContainer.AddChild(_claimButton);
            // Centred horizontally and set 25 above the panel's bottom; with a 435x73 button that
            // gives X = 325 - 217.5 = 107.5 and Y = 750 - 73 - 25 = 652.
            _claimButton.X=_mainContainer.AnchorBounds.Width *.5f-_claimButton.AnchorBounds.Width *.5f;
            _claimButton.Y=_mainContainer.AnchorBounds.Height-_claimButton.AnchorBounds.Height-25;
            
            // Taps are the only path to OnClaim and to the claim being recorded.
            _claimButton.TouchTap +=OnClaim;
        }
        
        void CreateHeader()
        {
            _header = new ContainerControl();
            // The header spans the panel's full width, so the reward box can be aligned to its
            // right edge.
            _header.AnchorBounds = new Rectangle(0, 0, _mainContainer.AnchorBounds.Width, _headerHeight);
            _mainContainer.AddChild(_header);
            
            _trophyIcon = new BitmapBase();
            _trophyIcon.Img="Menus/assets/png/"+Assets.currencies.icon_trophy;
            _trophyIcon.Height=90;
            // The height is fixed at 90 and ScaleX copies ScaleY to keep proportions; vertical
            // centring gives Y = 62.5 - 45 = 17.5.
            _trophyIcon.ScaleX =_trophyIcon.ScaleY;
            _trophyIcon.Y=_header.AnchorBounds.Height*.5f-_trophyIcon.Height*.5f;
            _trophyIcon.X =20;
            _header.AddChild(_trophyIcon);
            
            _trophyProgression = new LabeledProgressBar(
                "Menus/assets/png/" + Assets.common.progression_bar_blueprin_bg,
                "Menus/assets/png/"+Assets.common.progression_bar_blueprin_bg, 
                new Rectangle(0, 0, 465, 65),
                new Rectangle(0, 0, 465, 65),
                new Borders(15, 27, 15, 27),
                new Borders(15, 27, 15, 27), true, 25, "rajdhani_semibold");
            _trophyProgression.Name="_trophyProgression";
            _trophyProgression.X =90;
            _trophyProgression.Y =30;
            _trophyProgression.MinValue=0;
            _trophyProgression.MaxValue=60;
            // Current equals the 0 to 60 maximum, so the bar always shows as completely full in
            // this window, with a green-tinted fill.
            _trophyProgression.CurrentValue=60;
            _trophyProgression.Fill.Tint(0xA9F64Bu,100);
            _header.AddChild(_trophyProgression);
            
            _rewardBox = new ProgressBarRewardFlag();
            // Right-aligned 10 in from the header edge and raised 5 above the header's top.
            _rewardBox.X=_header.AnchorBounds.Width-_rewardBox.AnchorBounds.Width -10;
            _rewardBox.Y=-5;
            _header.AddChild(_rewardBox);

            _trophyProgression.IsTextValueRounded =true;
        }
        #endregion
        //--------------------------------------------------------------

        //--------------------------------------------------------------
        #region Events
        
        void OnClaim(object sender, TouchEventArgs touchEvent)
        {
            // The window is hidden and the button disabled before the claim is made, so a repeated
            // tap cannot claim the same chapter a second time.
            Visible = false;
            _rewardBox.StopAnim();
            _claimButton.MouseChildren = _claimButton.MouseEnabled = false;
            RacingProgression racingProgression = GameExt.GetRacingProgression(GameDll.World);
            // The claim is recorded before OnClaimReward fires, so any listener already sees the
            // chapter's reward as claimed.
            racingProgression.ClaimChapterCompletitionReward(_raceChapter.Id);
            OnClaimReward?.Invoke();
        }

        #endregion
        //--------------------------------------------------------------
    }
}
