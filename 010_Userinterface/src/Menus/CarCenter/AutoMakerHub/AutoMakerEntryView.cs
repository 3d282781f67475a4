/*
 * Draws one car maker card in the auto maker hub: a background, the maker's name and logo, a
 * researched-projects counter, and a footer that can show a claim strip, a points progress bar, a
 * reward box or a completed label. The constructor builds the whole layout once through Init and
 * its Create helpers, filling it with placeholder text. SetContent then fills the card for one
 * make and its project list, and decides from the player's level whether the card is locked. When
 * locked, a darkened overlay and the unlock level are shown and the footer parts are hidden.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Filters;
using UserInterface.Controls;
using UserInterface.Components.Generic;
using UserInterface.Widgets;
using UserInterface.Config;
using Game.Components.PlayerProfile;
using System.Collections.Generic;
using Game.Data.Cars;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Utilities;
using UserInterface.Bridges.PlayerProfile;


namespace UserInterface.Menus.CarCenter.AutoMakerHub
{
    /// <summary>
    /// A fixed 575 by 390 card. Its child controls are created once and reused, so calling
    /// SetContent again with another make re-skins the same objects.
    /// </summary>
    public class AutoMakerEntryView : ContainerControl, IFastAccess
    {
        #region Ui elements
        private BitmapBase _bg;
        private TextBase _makeName;
        private BitmapBase _makeLogo;

        //Car researched container
        private ContainerControl _carResearchedContainer;
        private TextBase _researchProjectAmountLabel;
        private TextBase _researchProjectAmountValue;

        //Already Completed Container
        private SkewedMask _lockedDarkScreen;
        /// <summary>
        /// Container for the footer
        /// </summary>
        private ContainerControl _footer;
        private ContainerControl _claimContainer;
        private SkewedMask _claimBg;
        private TextBase _claimLabel;
        private ContainerControl _progressContainer;
        private TextBase _autoMakePointLabel;
        private LabeledProgressBar _autoMakePointProgressBar;

        //Locked Container
        private ContainerControl _lockedContainer;
        private TextBase _lockedLabel;
        private BitmapBase _lockedIco;

        //Reward container
        private ContainerControl _rewardContainer;
        private BitmapBase _rewardImage;
        private TextBase _rewardQuantity;

        private ContainerControl _completeContainer;
        private TextBase _completeLabel;
        #endregion

        /// <summary>
        /// Null until SetContent has run at least once.
        /// </summary>
        private CarMake _carMake;
        private AutoMakerRewardBox _rewardBox;

        private const float _makeNameMargin = 95;
        
        public CarMake CarMake
        {
            get { return _carMake; }
        }

        /// <summary>
        /// Written by SetContent. It is true when no project in the list can be unlocked at the
        /// player's current level.
        /// </summary>
        public bool IsLocked = false;
        
        public AutoMakerEntryView()
        {
            Init();
        }

        /// <summary>
        /// Sets the make, the images and the texts, then works out the counter and the lock state
        /// in a single pass over the projects. The player level comes from the PlayerProfileBridge
        /// found at the root of Stage.
        /// </summary>
        public void SetContent(CarMake carMake, List<PlayerProgressionComponent.ICarInfo> projects)
        {            
            _carMake = carMake;

            // The background path is built from the lower-cased make name, so every make needs a
            // matching "_bg.png" asset.
            _bg.Img = "Menus/assets/png/amp/" + _carMake.Name.ToLower() + "_bg.png";
            _bg.Width = AnchorBounds.Width;
            _bg.Height = AnchorBounds.Height;

            // The background is sized to the card, so this centring works out to 0: 575 * 0.5 -
            // 575 * 0.5 = 0.
            _bg.X = AnchorBounds.Width * 0.5f - _bg.Width * 0.5f;
            _bg.Y = AnchorBounds.Height * 0.5f - _bg.Height * 0.5f;
            
            var playerProgression = GameExt.GetPlayerProgression(Game.GameDll.World);

            int allProjectAmount = projects.Count;
            int researchedProjectAmount = 0;
            // The card starts locked and any reachable project unlocks it. With an empty list it
            // stays locked, the counter reads "0/0" and the unlock label gets level 0.
            IsLocked = true;

            var playerProfileBridge = DisplayObjectUtilities.GetRoot(Stage).GetBridge<PlayerProfileBridge>();
            int currentPlayerLevel = playerProfileBridge.GetPlayerInfos().PlayerLevel;
            // Despite its name, this holds an unlock level: the lowest one among the projects the
            // player cannot reach yet. 0 means none has been found so far.
            int lowestLevelProjectIndex = 0;

            // Example with player level 10 and projects at levels 5, 22 and 18. Level 5 clears the
            // lock. Level 22 is stored because the value is still 0. Level 18 then replaces it
            // because 22 > 18, so the label shows 18.
            for (int i = 0; i < projects.Count; i++)
            {
                if (projects[i].Data.Token.UnlockLevel <= currentPlayerLevel)
                {
                    IsLocked = false;
                }
                else
                {
                    if (lowestLevelProjectIndex == 0 || lowestLevelProjectIndex > projects[i].Data.Token.UnlockLevel)
                    {
                        lowestLevelProjectIndex = projects[i].Data.Token.UnlockLevel;
                    }
                }           

                // The researched count uses IsUnlocked on each project, separately from the level
                // test above.
                if (projects[i].IsUnlocked)
                {
                    researchedProjectAmount++;
                }
            }

            _makeName.Text = _carMake.NameCaps.LocString();
            _researchProjectAmountValue.Text = researchedProjectAmount.ToString() + "/" + allProjectAmount.ToString();

            _makeLogo.Img = "Menus/assets/png/amp/make/" + carMake.Name.ToLower() + ".png";
            ScaleAndPlaceImage();

            // The unlock label is always formatted, even when the card is not locked; in that case
            // it is simply hidden below.
            _lockedLabel.Text = "menu.MARKET_UNLOCKS_AT".LocString(lowestLevelProjectIndex);

            _lockedDarkScreen.Visible = IsLocked;
            _lockedContainer.Visible = IsLocked;
            // When locked, the footer parts are hidden. The unlocked branch does not turn them
            // back on, so their visibility stays whatever it was before this call.
            if (IsLocked)
            {
                ((DisplayObject)_bg).Desaturate();
                _rewardBox.Visible = false;
                _progressContainer.Visible = false;
                _claimContainer.Visible = false;
                _completeContainer.Visible = false;
            }
            else
            {
                ((DisplayObject)_bg).SetSaturation(1);
            }
        }

        /// <summary>
        /// Fixes the logo at 135 wide and copies ScaleX into ScaleY so the logo keeps its aspect
        /// ratio. This must run after Img is set. X is 575 * 0.5 + 85 = 372.5, which puts the logo
        /// on the right half, under the name line.
        /// </summary>
        private void ScaleAndPlaceImage()
        {
            _makeLogo.Width = 135;
            _makeLogo.ScaleY = _makeLogo.ScaleX;

            _makeLogo.X = AnchorBounds.Width * 0.5f + 85.0f;
            _makeLogo.Y = 100;
        }

        /// <summary>
        /// Children are added in drawing order: the background first, then the texts and footer.
        /// After those come the dark overlay and the locked container, so they sit above the
        /// footer. The logo is added last so that it stays on top even when the card is darkened.
        /// </summary>
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 575, 390);
            

            _bg = new BitmapBase();
            AddChild(_bg);

            // Width 575 - 190 = 385 at X 95 leaves the same 95 px margin on both sides of the
            // name.
            _makeName = new TextBase
            {
                Name = "_makeName",
                FontSize = 48,
                Width = AnchorBounds.Width - 190,
                Height = 60,
                FontName = "Raleway_SemiBoldItalic",
                TextColor = 0xFFFFFF,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
            };
            // Placeholder text, which SetContent replaces with the make's name.
            _makeName.Text = "menu.CLASS".LocString();
            _makeName.X = _makeNameMargin;            
            _makeName.Y = 20;
            AddChild(_makeName);

            // A 460 px white rule at 70% alpha that separates the name row from the content below.
            var sep = new RectangleSprite(new Rectangle(0, 0, 460, 2), Color32.White, Color32.White, 1, -1, -1);
            sep.X = 80;
            sep.Y = 85;
            sep.Alpha = 0.7f;
            AddChild(sep);

            CreateCarResearchedContainer();          

            CreateFooter();

            // The overlay's third argument is this value minus 5, so 72.
            var bRewardBox = 77;
            

            // Covers the card inset by 5 px on each side: 390 - 10 = 380 high, placed at (5, 5).
            _lockedDarkScreen = new SkewedMask(488, AnchorBounds.Height - 10, bRewardBox - 5, false, 0xFFFFFF);
            _lockedDarkScreen.Alpha = 0.5f;
            _lockedDarkScreen.X = 5;
            _lockedDarkScreen.Y = 5;
            AddChild(_lockedDarkScreen);
            _lockedDarkScreen.Visible = false;

            CreateLockedContainer();

            _makeLogo = new BitmapBase();
            _makeLogo.MouseChildren = _makeLogo.MouseEnabled = false;
            AddChild(_makeLogo);            
        }

        /// <summary>
        /// The locked strip is 120 high. It sits at X 575 * 0.5 - 575 * 0.5 + 50 = 50 and at Y 390
        /// - 120 - 5 = 265, just above the overlay's bottom inset.
        /// </summary>
        private void CreateLockedContainer()
        {
            _lockedContainer = new ContainerControl();
            _lockedContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 120);
            _lockedContainer.X = AnchorBounds.Width * 0.5f - _lockedContainer.AnchorBounds.Width * 0.5f + 50;
            _lockedContainer.Y = AnchorBounds.Height - _lockedContainer.AnchorBounds.Height - 5;
            AddChild(_lockedContainer);

            _lockedLabel = new TextBase
            {
                Name = "_lockedLabel",
                FontSize = 36,
                Width = _lockedContainer.AnchorBounds.Width,
                Height = _lockedContainer.AnchorBounds.Height,
                FontName = "rajdhani_semibold",
                TextColor = 0xB8F1FF,
                Filters=TextColors.LightBlueShadow,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
            };
            // Placeholder text, which SetContent replaces with the localised unlock level.
            _lockedLabel.Text = "UNLOCK AT LEVEL 22";
            _lockedContainer.AddChild(_lockedLabel);

            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + Assets.amp.lock_glow;
            _lockedContainer.AddChild(_lockedIco);
            // This is centred using the icon's Height, so it depends on the image size being known
            // once Img is assigned.
            _lockedIco.Y = _lockedContainer.AnchorBounds.Height * 0.5f - _lockedIco.Height * 0.5f;

            // The label starts 10 px right of the icon. Because of this, the icon must be placed
            // before the label's X is computed.
            _lockedLabel.X = _lockedIco.X + _lockedIco.Width + 10;
        }

        /// <summary>
        /// The researched block sits at (70, 95). It reuses the name margin as its Y, so it starts
        /// just below the separator at Y 85.
        /// </summary>
        private void CreateCarResearchedContainer()
        {
            _carResearchedContainer = new ContainerControl();
            _carResearchedContainer.AnchorBounds = new Rectangle(0, 0, 245, 105);
            AddChild(_carResearchedContainer);
            _carResearchedContainer.X = 70;
            _carResearchedContainer.Y = _makeNameMargin;

            _researchProjectAmountValue = new TextBase
            {
                Name = "_researchProjectAmountValue",
                FontSize = 110,
                Width = _carResearchedContainer.AnchorBounds.Width,
                Height = 115,
                FontName = "rajdhani_semibold",
                TextColor = 0xFFFFFF,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
            };
            // Placeholder text. It also gives the text a real TextHeight before the label below is
            // positioned from it.
            _researchProjectAmountValue.Text = "4/5";
            _carResearchedContainer.AddChild(_researchProjectAmountValue);

            _researchProjectAmountLabel = new TextBase
            {
                Name = "_researchProjectAmountLabel",
                FontSize = 36,
                Width = _carResearchedContainer.AnchorBounds.Width,
                Height = 40,
                FontName = "rajdhani_semibold",
                TextColor = 0xFFFFFF,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
            };
            _researchProjectAmountLabel.Text = "menu.CAR_RESEARCHED".LocString();
            _carResearchedContainer.AddChild(_researchProjectAmountLabel);

            // Pulls the caption up 45 px into the big number's box, so the caption hugs the bottom
            // of the digits instead of sitting below the 115 px field.
            _researchProjectAmountLabel.Y = _researchProjectAmountValue.TextHeight - 45;
        }

        /// <summary>
        /// Builds the 120-high footer at Y 390 - 120 = 270. Inside it come the claim strip with its
        /// reward, the points bar, the reward box and the completed label. CreateReward reads
        /// _claimBg, so it has to run after the mask is made.
        /// </summary>
        private void CreateFooter()
        {
            _footer = new ContainerControl();
            _footer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 120);
            _footer.Y = AnchorBounds.Height - _footer.AnchorBounds.Height;
            AddChild(_footer);

            _claimContainer = new ContainerControl();
            _claimContainer.AnchorBounds = new Rectangle(0, 0, 515, 145);
            _footer.AddChild(_claimContainer);

            var skewX = 20;
            // The mask is 515 - 20 - 15 = 480 wide and 145 - 40 = 105 high, shifted 12 px right
            // and tinted green.
            _claimBg = new SkewedMask(_claimContainer.AnchorBounds.Width - skewX-15, _claimContainer.AnchorBounds.Height - 40, skewX, false, 0xFFFFFF);
            _claimBg.X = 12;
            _claimContainer.AddChild(_claimBg);
            _claimBg.Tint(0xBEFF00);

            _claimLabel = new TextBase
            {
                Name = "_claimLabel",
                FontSize = 35,
                Width = _claimContainer.AnchorBounds.Width - 45,
                Height = 120,
                FontName = "rajdhani_semibold",
                TextColor = 0x2D3141,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
            };
            _claimLabel.Text = "menu.CLAIM_RESEARCH_BUTTON".LocString();
            // The label is inset 45 px so the text clears the skewed left edge of the mask.
            _claimLabel.X = 45;


            _claimContainer.AddChild(_claimLabel);

            CreateReward();


            _progressContainer = new ContainerControl();
            _footer.AddChild(_progressContainer);


            _autoMakePointLabel = new TextBase
            {
                Name = "_autoMakePointLabel",
                FontSize = 25,
                Width = AnchorBounds.Width,
                Height = 35,
                FontName = "rajdhani_semibold",
                TextColor = 0xFFFFFF,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
            };
            _autoMakePointLabel.Text = "menu.AUTO_MAKER_POINTS".LocString();
            _progressContainer.AddChild(_autoMakePointLabel);
            _autoMakePointLabel.X = 45;
            _autoMakePointLabel.Y = -10;


            // Bar and background both use the skewed image at 575 - 150 = 425 by 37, with 11 px
            // borders on the left and right.
            _autoMakePointProgressBar = new LabeledProgressBar("Menus/assets/png/" + Assets.common.img_skewed, "Menus/assets/png/" + Assets.common.img_skewed,
                new Rectangle(0, 0, AnchorBounds.Width-150, 37), new Rectangle(0, 0, AnchorBounds.Width-150, 37),
                 new Borders(0, 11, 0, 11), new Borders(0, 11, 0, 11), true,
                35, "rajdhani_semibold", 0x2D3141, false);
            _autoMakePointProgressBar.Name = "_autoMakePointProgressBar";
            _progressContainer.AddChild(_autoMakePointProgressBar);


            // Fixed sample values (21 of 30). Nothing in this class updates them later.
            _autoMakePointProgressBar.MaxValue = 30;
            _autoMakePointProgressBar.CurrentValue = 21;

            _autoMakePointProgressBar.Fill.Tint(0xB8FF00);
            _autoMakePointProgressBar.Bg.Tint(0x537587);

            _autoMakePointProgressBar.X = 35;
            _autoMakePointProgressBar.Y = 35;

            _rewardBox = new AutoMakerRewardBox();
            // Right-aligned 70 px in from the footer edge and centred vertically in the 120-high
            // footer, using the reward box's own AnchorBounds.
            _rewardBox.X = _footer.AnchorBounds.Width - _rewardBox.AnchorBounds.Width - 70;
            _rewardBox.Y = _footer.AnchorBounds.Height * 0.5f - _rewardBox.AnchorBounds.Height * 0.5f;
            _footer.AddChild(_rewardBox);

            CreateCompleteContainer();
        }

        /// <summary>
        /// The completed label covers the whole footer and is right-aligned. X -35 pulls the text
        /// 35 px in from the right edge, and Y -10 raises it slightly.
        /// </summary>
        private void CreateCompleteContainer()
        {
            _completeContainer = new ContainerControl();
            _completeContainer.AnchorBounds = new Rectangle(0, 0, _footer.AnchorBounds.Width, _footer.AnchorBounds.Height);
            _footer.AddChild(_completeContainer);


            _completeLabel = new TextBase
            {
                Name = "_completeLabel",
                FontSize = 45,
                Width = _completeContainer.AnchorBounds.Width,
                Height = _completeContainer.AnchorBounds.Height,
                FontName = "rajdhani_semibold",
                TextColor = 0xFFFFFF,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
            };
            _completeLabel.Text = "menu.COMPLETED".LocString();

            _completeLabel.X = -35;
            _completeLabel.Y = -10;
            
            _completeContainer.AddChild(_completeLabel);
        }

        /// <summary>
        /// The reward sits at the right end of the claim strip: X 515 - 155 - 20 = 340. It is
        /// centred on the mask's height, which is why _claimBg must already exist.
        /// </summary>
        private void CreateReward()
        {
            _rewardContainer = new ContainerControl();
            // The height reuses the 95 px name margin value.
            _rewardContainer.AnchorBounds = new Rectangle(0, 0, 155, _makeNameMargin);
            _claimContainer.AddChild(_rewardContainer);

            _rewardContainer.X = _claimContainer.AnchorBounds.Width - _rewardContainer.AnchorBounds.Width - 20;
            _rewardContainer.Y = _claimBg.Height*0.5f - _rewardContainer.AnchorBounds.Height*0.5f;

            _rewardImage = new BitmapBase();
            _rewardContainer.AddChild(_rewardImage);

            _rewardQuantity = new TextBase
            {
                Name = "_rewardQuantity",
                FontSize = 45,
                Width = _rewardContainer.AnchorBounds.Width-45,
                Height = _rewardContainer.AnchorBounds.Height,
                FontName = "rajdhani_semibold",
                TextColor = 0x363227,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
            };
            // Placeholder quantity. The 45 px offset leaves room on the left for the reward image,
            // and the text width shrinks to 155 - 45 = 110 to match.
            _rewardQuantity.Text = "123";
            _rewardQuantity.X = 45;
            _rewardContainer.AddChild(_rewardQuantity);
        }
    }
}
