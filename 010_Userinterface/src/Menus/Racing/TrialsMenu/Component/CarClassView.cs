/*
 * Draws one car class tile for the Trials menu: a tinted background, the class artwork, a class
 * image, a trophy counter, a completion percentage with a checkmark, a locked overlay and a
 * new-race notification badge. The constructor builds every child once through Init and its two
 * builder helpers, placing them from the fixed 433 by Heigth bounds. SetContent then fills the
 * tile for a given CarClass. It decides the locked state through NoCarUnlocked, greys or restores
 * the images, and walks the race campaigns of that class to sum earned and possible trophies and
 * to decide on the notification.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Game;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Data;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data.Cars;
using Game.Data.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using Game.Components.PlayerProfile;
using Random = System.Random;
using UserInterface.Assets;
using static Game.GameDll;

namespace UserInterface.Menus.Racing.TrialsMenu.Component
{
    public class CarClassView :  ContainerControl, IFastAccess
    {
        /// <summary>
        /// Tile height, read by Init when it sets AnchorBounds, so a change here must happen before
        /// any view is constructed.
        /// </summary>
        public static float Heigth = 100;

        public int Index = -1;

        private RectangleSprite _bg;

        private BitmapBase _bgImage;
        private BitmapBase _raceClass;
        
        private CarClass _carClass;
        public CarClass CarClass => _carClass;

        private List<RaceCampaign> _campaignsList;
        
        // Locked
        private ContainerControl _lockedContainer;
        private TextBase _lockedLabel;
        private BitmapBase _lockedIco = null;
        
        // Trophies
        private ContainerControl _trophiesBox;
        private BitmapBase _trophyIco;
        private TextBase _trophiesQuantity;

        // Progressbar
        private TextBase _pcentCompletion;
        private RectangleSprite _bgFooter;

        private BitmapBase _checkmark;
        
        /// <summary>
        /// The footer strip's height; with a 100 tall tile it starts at Y = 10.
        /// </summary>
        private const float _footerHeight = 90.0f;

        private AvailableRaceNotification _notification;
        
        /// <summary>
        /// Init runs here so that every child exists before SetContent is called; SetContent
        /// dereferences them all without null checks.
        /// </summary>
        public CarClassView()
        {
            Init();
        }

        /// <summary>
        /// Fills the tile for one class. Both the locked and unlocked branches set the overlay,
        /// footer, checkmark and color state, so the same view can be given another class.
        /// </summary>
        public void SetContent(CarClass carClass)
        {
            _carClass = carClass;
            bool noCarUnlocked = NoCarUnlocked();
            
            _lockedContainer.Visible = noCarUnlocked;
            _bgFooter.Visible = _pcentCompletion.Visible = !noCarUnlocked;

            // The trophy icon, artwork and class image are desaturated while locked. The class
            // image also gets a tint on top.
            if (noCarUnlocked)
            {
                Colorize.Desaturate(_trophyIco, float.NaN, float.NaN, float.NaN);
                Colorize.Desaturate(_bgImage, float.NaN, float.NaN, float.NaN);
                Colorize.Desaturate(_raceClass, float.NaN, float.NaN, float.NaN);
                Colorize.Tint(_raceClass, 0, 0.3f);
            }
            else
            {
                // Clearing the color transform and setting saturation back to 1 undoes the greying
                // an earlier locked call may have left on a reused view.
                Colorize.ClearColorTransform(_trophyIco);
                Colorize.SetSaturation(_trophyIco, 1f);
                Colorize.ClearColorTransform(_bgImage);
                Colorize.SetSaturation(_bgImage, 1f);
                Colorize.ClearColorTransform(_raceClass);
                Colorize.SetSaturation(_raceClass, 1f);
            }
            
            _bgImage.Img = carClass.ClassImagePath;
            _bgImage.Width = AnchorBounds.Width;
            _bgImage.Height = AnchorBounds.Height;
            
            // The class image is centered using the size it has after the new image is assigned,
            // so X and Y must be set after Img.
            _raceClass.Img = MenuUtils.GetClassImage(carClass);
            _raceClass.X = AnchorBounds.Width * 0.5f - _raceClass.Width * 0.5f;
            _raceClass.Y = AnchorBounds.Height * 0.5f - _raceClass.Height * 0.5f;

            // Only campaigns tied to this class by Id and with a non-empty PlayerCarID count
            // toward trophies. Campaigns whose CarClassRef is null are filtered out first, so the
            // Id comparison never dereferences null.
            _campaignsList = RaceCampaigns.Table.Where(rc => rc.CarClassRef != null).Where(rc => rc.CarClassRef.Id == _carClass.Id).Where(rc => rc.PlayerCarID != "").ToList();
            float _curentClassTrophyQuantity = 0;
            float _maxClassTrophyQuantity = 0;
            RacingProgression racingProgression = GameDll.World.GetRacingProgression();

            for (int i = 0; i < _campaignsList.Count; i++)
            {
                for (int j = 0; j < _campaignsList[i].ChaptersList.Count; j++)
                {
                    var chapter = _campaignsList[i].ChaptersList[j];
                    
                    _curentClassTrophyQuantity += racingProgression.GetNbTrophiesForChapter(chapter);
                    // Each race is worth up to three trophies, so a chapter of 5 races adds 15 to
                    // the maximum.
                    _maxClassTrophyQuantity += chapter.RaceList.Count * 3;
                    
                    // Checking the notification's visibility stops the per-race scan once it has
                    // been shown for an earlier chapter. The scan is skipped entirely for a locked
                    // class.
                    if (!noCarUnlocked && !_notification.Visible)
                    {
                        var chapterProgress = racingProgression.GetRaceProgression(chapter);
                        // A chapter triggers the notification when some race is below three
                        // trophies and its requirements validate with no invalid reason, meaning
                        // there is still a race the player can go and improve. The race is looked
                        // up in RaceList by its own Index, so Index is expected to match its
                        // position there.
                        bool showNotif = chapter.RaceList.Any(race =>
                        {
                            bool progress = chapterProgress.GetRaceProgress(race.Index).trophiesCnt == 3;
                            Race.EInvalidRaceReason aux = chapter.RaceList[race.Index].ValidateRequirement(chapter, racingProgression);
                            return !progress && aux == Race.EInvalidRaceReason.None;
                        });
                        if (showNotif)
                            _notification.Show();
                    }
                }
            }

            // With no matching campaigns, both sums stay zero and the class counts as done.
            bool done = _curentClassTrophyQuantity == _maxClassTrophyQuantity;
            
            _checkmark.Visible = done;
            if (done) { _pcentCompletion.Filters = TextColors.BlueShadow; }
            else { _pcentCompletion.Filters = new Filter[] { }; }
            
            _trophiesQuantity.Text = _curentClassTrophyQuantity.ToString() + "/" + _maxClassTrophyQuantity.ToString();
            // A nonzero count below one percent is shown as 1% rather than being computed. For
            // example, 1 of 150 trophies is 0.67%, which shows "1%".
            if (_curentClassTrophyQuantity != 0 && _curentClassTrophyQuantity / _maxClassTrophyQuantity * 100 < 1)
            {
                _pcentCompletion.Text = "1%" + " " + LocStringExtensions.LocString("menu.COMPLETED");
            }
            else
            {
                // The ratio is rounded up, so 46 of 60 trophies (76.67%) shows "77%" and 45 of 60
                // shows "75%".
                _pcentCompletion.Text = GameMath.Ceil(_curentClassTrophyQuantity / _maxClassTrophyQuantity * 100).ToString() + "%"  + " " + LocStringExtensions.LocString("menu.COMPLETED");
            }
                   
            // The locked label is filled with the class letter, whether or not the class is
            // locked, since only the container's visibility changes.
            _lockedLabel.Text = "menu.CLASS_CAR_REQUIRED".LocString(_carClass.ClassLetter);
        }

        /// <summary>
        /// The class is locked unless some unlocked car of this class is the player car of a Trials
        /// campaign that has at least one chapter. A missing progression or car list also counts as
        /// locked.
        /// </summary>
        private bool NoCarUnlocked() => !GameDll.World.GetPlayerProgression()?.CarInfos?.Any(cp => cp.Data?.CarClass?.Id == _carClass.Id && cp.IsUnlocked && RaceCampaigns.Table.Any(rc => rc.Type == ChapterType.Trials && rc.ChaptersList?.Count > 0 && rc.PlayerCarID == cp.Data.CarID)) ?? true;

        /// <summary>
        /// Children are added in drawing order, each later one above the earlier ones: background,
        /// artwork, class image, trophy box, footer, percentage, locked overlay, checkmark,
        /// notification.
        /// </summary>
        private void Init()
        {
            // background
            this.AnchorBounds = new Rectangle(0, 0, 433, Heigth);
            _bg = new RectangleSprite(this.AnchorBounds, Color32.Black, Color32.Black);
            this.AddChild(_bg);
            // The black rectangle is tinted so the tile's base color comes from the tint, not the
            // sprite's own color.
            Colorize.Tint(_bg, 0x144A76, 1f);

            // Background Image
            _bgImage = new BitmapBase();
            // The artwork is drawn at 40% opacity over the tinted background; SetContent later
            // stretches it to the full tile.
            _bgImage.Alpha = 0.4f;
            AddChild(_bgImage);

            // class Image
            _raceClass = new BitmapBase();
            AddChild(_raceClass);

            //Create TrophyBox
            CreateTrophyBox();
            
            // Create Footer
            _bgFooter = new RectangleSprite(new Rectangle(0, 0, AnchorBounds.Width, _footerHeight), Color32.Black, Color32.Black);
            AddChild(_bgFooter);
            _bgFooter.Alpha = 0.5f;
            _bgFooter.Y = AnchorBounds.Height - _bgFooter.Height;
            
            // PROGRESSBAR------------
            _pcentCompletion = new TextBase();
            _pcentCompletion.Name = "_pcentCompletion";
            _pcentCompletion.FontSize = 30;
            _pcentCompletion.Width = AnchorBounds.Width;
            _pcentCompletion.Height = 60;
            _pcentCompletion.FontName = "rajdhani_semibold";
            _pcentCompletion.TextColor = 0xFFFFFF;
            _pcentCompletion.Align = TextFormatAlign.Center;
            _pcentCompletion.VAlign = TextFormatVAlign.Center;
            _pcentCompletion.MouseEnabled = false;
            _pcentCompletion.Text = "33%";
            AddChild(_pcentCompletion);
            // With a 60 tall text box, this puts the percentage at Y = 30, centered inside the
            // footer that starts at Y = 10.
            _pcentCompletion.Y = AnchorBounds.Height - _pcentCompletion.Height - 10;
            // -------------
            
            // LOCKED ICON
            // -------------
            CreateLockedContainer();
            
            // Checkmark
            _checkmark = new BitmapBase();
            _checkmark.Img = "Menus/assets/png/" +common.checkmark;
            _checkmark.Width = 80;
            // Copying ScaleX into ScaleY keeps the checkmark's aspect ratio after its width is
            // fixed at 80.
            _checkmark.ScaleY = _checkmark.ScaleX;
            AddChild(_checkmark);
            _checkmark.X = 20;
            _checkmark.Y = AnchorBounds.Height - _checkmark.Height - 15;

            // New Race Notification
            _notification = new AvailableRaceNotification(60);
            _notification.X = AnchorBounds.Width - _notification.AnchorBounds.Width - 10;
            // The footer starts at Y = 10, so this sets Y to minus the notification's height,
            // placing the badge just above the tile's top edge at the right.
            _notification.Y = _bgFooter.Y - _notification.AnchorBounds.Height - 10;
            AddChild(_notification);
        }

        /// <summary>
        /// Builds the overlay shown while no car of the class is unlocked. It covers the whole
        /// tile, so it is drawn over the trophy box and footer.
        /// </summary>
        private void CreateLockedContainer()
        {
            _lockedContainer = new ContainerControl();
            _lockedContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);
            AddChild(_lockedContainer);

            var background = new RectangleSprite(_lockedContainer.AnchorBounds, Color32.Black, Color32.Black);
            background.Alpha = 0.7f;
            _lockedContainer.AddChild(background);
            
            _lockedLabel = new TextBase();
            _lockedLabel.Name = "_lockedLabel";
            _lockedLabel.FontSize = 30;
            _lockedLabel.Width = AnchorBounds.Width;
            _lockedLabel.Height = 60;
            _lockedLabel.FontName = "rajdhani_semibold";
            _lockedLabel.TextColor = 0xffffff;
            _lockedLabel.Align = TextFormatAlign.Center;
            _lockedLabel.VAlign = TextFormatVAlign.Center;
            _lockedLabel.MouseEnabled = false;
            _lockedLabel.Text = "33%";
            _lockedLabel.Filters = TextColors.BlueShadow;
            _lockedContainer.AddChild(_lockedLabel);
            // For the 100 tall tile, the label sits at Y = 30.
            _lockedLabel.Y = _lockedContainer.AnchorBounds.Height - _lockedLabel.Height - 10;
            
            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + amp.lock_glow;
            _lockedIco.Height = 75;
            // Copying ScaleY into ScaleX keeps the lock icon's aspect ratio after its height is
            // set to 75.
            _lockedIco.ScaleX = _lockedIco.ScaleY;
            _lockedContainer.AddChild(_lockedIco);
            // 100 - 75 - 65 gives Y = -40, so the lock icon extends 40 units above the tile's top
            // edge.
            _lockedIco.Y = _lockedContainer.AnchorBounds.Height - _lockedIco.Height - 65;
            _lockedIco.X = AnchorBounds.Width * 0.5f - _lockedIco.Width * 0.5f;
        }

        /// <summary>
        /// Builds the trophy counter box in the tile's top right corner: 240 wide, at X = 433 - 240
        /// = 193.
        /// </summary>
        private void CreateTrophyBox()
        {
            _trophiesBox = new ContainerControl();
            _trophiesBox.AnchorBounds = new Rectangle(0, 0,  240, 65);
            _trophiesBox.X = AnchorBounds.Width - _trophiesBox.AnchorBounds.Width;
            AddChild(_trophiesBox);

            var background = new RectangleSprite(_trophiesBox.AnchorBounds, Color32.Black, Color32.Black);
            background.Alpha = 0.5f;
            _trophiesBox.AddChild(background);
            
            _trophyIco = new BitmapBase();
            _trophyIco.Img = "Menus/assets/png/" + tle.img_trophy_gold;
            _trophiesBox.AddChild(_trophyIco);
            // The icon is 45 tall (65 - 20), and its vertical centering gives Y = 10.
            _trophyIco.Height = _trophiesBox.AnchorBounds.Height - 20;
            _trophyIco.ScaleX = _trophyIco.ScaleY;
            _trophyIco.X = 20;
            _trophyIco.Y = _trophiesBox.AnchorBounds.Height * 0.5f - _trophyIco.Height * 0.5f;
            
            _trophiesQuantity = new TextBase();
            _trophiesQuantity.Name = "_trophiesQuantity";
            _trophiesQuantity.FontSize = 40;
            // The text box spans from 10 units right of the icon to the box's right edge: 240
            // minus the icon's width, its 20 left offset and the 10 gap.
            _trophiesQuantity.Width = _trophiesBox.AnchorBounds.Width - _trophyIco.Width - 10 - _trophyIco.X;
            _trophiesQuantity.Height = _trophiesBox.AnchorBounds.Height;
            _trophiesQuantity.FontName = "rajdhani_semibold";
            _trophiesQuantity.TextColor = 0xffffff;
            _trophiesQuantity.Align = TextFormatAlign.Center;
            _trophiesQuantity.VAlign = TextFormatVAlign.Center;
            _trophiesQuantity.MouseEnabled = false;
            // This label is replaced by the earned and possible count whenever SetContent runs.
            _trophiesQuantity.Text = "menu.CLASS_SELECTION_MENU_TROPHY_LABEL".LocString();
            _trophiesQuantity.Filters = TextColors.BlueShadow;
            _trophiesQuantity.X = _trophyIco.X + _trophyIco.Width + 10;
            _trophiesBox.AddChild(_trophiesQuantity);
            
        }
    }
}
