/*
 * Renders one chapter tile in the trials career list. The constructor runs Init, which builds a
 * display tree 433 wide and Heigth tall: background, chapter image, trophy box, completion footer,
 * lock overlay and checkmark. SetContent later fills that tree from a chapter, a progression and a
 * campaign. It decides whether the chapter is locked, shows or hides parts to match, recolors the
 * image and trophy icon, and writes the trophy count, completion percentage and lock reason. Every
 * visibility flag, color and filter is set on both branches, so SetContent can run again on the
 * same view with other data.
 */
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using FilterNs = UserInterface.Utilities;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing.TrialsMenu.Component {
    public class CareerChapterView : ContainerControl {
        /// <summary>
        /// Init reads this to size the tile, so a new value only affects views built afterwards.
        /// </summary>
        public static float Heigth = 100f;
        public int Index = -1;

        private RectangleSprite _bg;
        private BitmapBase _bgImage;
        private ContainerControl _lockedContainer;
        private TextBase _lockedLabel;
        private BitmapBase _lockedIco;
        private ContainerControl _trophiesBox;
        private BitmapBase _trophyIco;
        private TextBase _trophiesQuantity;
        private TextBase _pcentCompletion;
        private RectangleSprite _bgFooter;
        private BitmapBase _checkmark;
        /// <summary>
        /// The footer fills 90 of the 100-unit tile height, so it starts at Y 10.
        /// </summary>
        private const float _footerHeight = 90f;

        private RaceChapter _chapter;
        public RaceChapter Chapter => _chapter;

        private RacingProgression _racingProgression;
        public RacingProgression RacingProgression => _racingProgression;

        private RaceCampaign _currentCampaign;
        public RaceCampaign CurrentCampaign => _currentCampaign;

        public CareerChapterView() {
            Init();
        }

        public void SetContent(RaceChapter chapter, RacingProgression racingProgression, RaceCampaign currentCampaign) {
            _chapter = chapter;
            _racingProgression = racingProgression;
            _currentCampaign = currentCampaign;

            // Locking looks only at the first race: the chapter is locked when that race's
            // TrophyRequired is above the player's total, for example 12 required with 9 owned.
            var chapterRace = _chapter.RaceList.FirstOrDefault(); // lock is checked on first race only
            bool _isLocked = chapterRace.TrophyRequired > racingProgression.GetNbTrophies();

            // The result also picks the lock reason text further down. Only NeedFinishPreviousMap
            // forces the lock here; other reasons leave the trophy comparison as it is.
            var invalidReason = chapterRace.ValidateRequirement(chapter, _racingProgression);
            if (invalidReason == Race.EInvalidRaceReason.NeedFinishPreviousMap) {
                _isLocked = true;
            }

            _lockedContainer.Visible = _isLocked;
            // The lock overlay and the trophy box, percentage and footer are always shown
            // exclusively of each other.
            _trophiesBox.Visible = _pcentCompletion.Visible = _bgFooter.Visible = !_isLocked;

            // Colors
            if (_isLocked) {
                FilterNs.Colorize.Desaturate(_trophyIco, float.NaN, float.NaN, float.NaN);
                FilterNs.Colorize.Desaturate(_bgImage, float.NaN, float.NaN, float.NaN);
            } else {
                // A reused view may still carry desaturation from a locked chapter, so the
                // unlocked branch clears it and restores full saturation.
                FilterNs.Colorize.ClearColorTransform(_trophyIco);
                FilterNs.Colorize.SetSaturation(_trophyIco, 1f);
                FilterNs.Colorize.ClearColorTransform(_bgImage);
                FilterNs.Colorize.SetSaturation(_bgImage, 1f);
            }


            // Load text infos
            _bgImage.Img = _chapter.ChapterImagePath;
            // The image is stretched to the tile's anchor bounds each time a new path is set.
            _bgImage.Width = AnchorBounds.Width;
            _bgImage.Height = AnchorBounds.Height;

            // The chapter's trophies are counted through GameExt from GameDll.World, not from the
            // racingProgression argument.
            var nbTrophies = GameExt.GetRacingProgression(GameDll.World).GetNbTrophiesForChapter(_chapter);
            // Each race counts for three trophies, so a chapter of 4 races tops out at 12 and
            // counts as completed only at exactly 12.
            var maxTrophyForChapter = _chapter.RaceList.Count * 3;
            var isCompleted = nbTrophies == maxTrophyForChapter;
            _checkmark.Visible = isCompleted;
            if (isCompleted) {
                _pcentCompletion.Filters = TextColors.BlueShadow;
            } else {
                // The empty filter array removes a blue shadow left by an earlier completed
                // chapter.
                _pcentCompletion.Filters = new Ixtarex.Engine.UI.Flash.Filters.Filter[]{ };
            }

            // Propagate
            _trophiesQuantity.Text = nbTrophies + "/" + maxTrophyForChapter;
            // Any nonzero progress below 1% is shown as 1%; for example, 1 of 150 trophies is
            // 0.67%.
            if ((nbTrophies != 0) && (((float)nbTrophies / maxTrophyForChapter) * 100f < 1f)) {
                _pcentCompletion.Text = "1% " + LocStringExtensions.LocString("menu.COMPLETED", false);
            } else {
                // Otherwise the percentage is rounded up: 5 of 12 is 41.67%, shown as 42%, and 0
                // trophies shows 0%.
                var normCompletion = GameMath.Ceil((nbTrophies * 1.0f / maxTrophyForChapter) * 1.0f * 100f);
                _pcentCompletion.Text = normCompletion + "% " + LocStringExtensions.LocString("menu.COMPLETED", false);
            }

            _lockedLabel.Text = LocStringExtensions.LocString("menu.LOCKED", false);
            // For MissingTrophies the text shows required minus owned, for example 12 - 9 shows 3.
            // Any other reason, including none, shows the previous-chapter text, which is only
            // seen while the overlay is visible.
            if (invalidReason == Race.EInvalidRaceReason.MissingTrophies) {
                var nTrophies = chapterRace.TrophyRequired
                    - GameExt.GetRacingProgression(GameDll.World).GetNbTrophies();
                _lockedReasonLabel.Text = nTrophies + " trophies required";
            } else {
                _lockedReasonLabel.Text = "Complete previous chapter";
            }
        }

        private void Init() {
            // Every child below is positioned from these bounds, so they must be set first.
            AnchorBounds = new Rectangle(0, 0, 433, Heigth);

            _bg = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
            AddChild(_bg);
            FilterNs.Colorize.Tint(_bg, 0x144A76, 1f);

            _bgImage = new BitmapBase();
            // The image is drawn at 40% opacity over the tinted background.
            _bgImage.Alpha = 0.4f;
            AddChild(_bgImage);

            // Children stack in the order they are added, with later ones drawn above. The lock
            // overlay therefore covers the trophy box, footer and percentage, and the checkmark,
            // added last, sits above everything.
            CreateTrophyBox();

            // Footer bg
            _bgFooter = new RectangleSprite(new Rectangle(0f, 0f, AnchorBounds.Width, _footerHeight), Color32.Black, Color32.Black, 1f, -1f, -1f);
            AddChild(_bgFooter);
            _bgFooter.Alpha = 0.5f;
            // With a tile height of 100 and footer height of 90, the footer sits at Y 10.
            _bgFooter.Y = AnchorBounds.Height - _bgFooter.Height;

            // Footer pcent complete
            _pcentCompletion = new TextBase();
            _pcentCompletion.Name = "_pcentCompletion";
            _pcentCompletion.FontSize = 30;
            _pcentCompletion.Width = AnchorBounds.Width;
            _pcentCompletion.Height = 60;
            _pcentCompletion.FontName = "rajdhani_semibold";
            _pcentCompletion.TextColor = 0xFFFFFF;
            _pcentCompletion.Align = TextFormatAlign.Center;
            _pcentCompletion.VAlign = TextFormatVAlign.MIDDLE;
            _pcentCompletion.MouseEnabled = false;
            // This placeholder is replaced in SetContent.
            _pcentCompletion.Text = "33%";
            AddChild(_pcentCompletion);
            // 100 - 60 - 10 puts the text at Y 30, inside the footer.
            _pcentCompletion.Y = AnchorBounds.Height - _pcentCompletion.Height - 10f;

            CreateLockedContainer();

            // Checkmark
            _checkmark = new BitmapBase();
            _checkmark.Img = "Menus/assets/png/" + common.checkmark;
            _checkmark.Width = 80f;
            // The height scale copies the width scale so the icon keeps its aspect ratio.
            _checkmark.ScaleY = _checkmark.ScaleX;
            AddChild(_checkmark);
            _checkmark.X = 20f;
            // The checkmark is anchored 15 above the tile's bottom edge, at the left.
            _checkmark.Y = AnchorBounds.Height - _checkmark.Height - 15f;
        }

        private void CreateLockedContainer() {
            // instanciate a semi opaque black rectangle
            _lockedContainer = new ContainerControl();
            // The overlay spans the whole tile so the dark rectangle hides everything added before
            // it.
            _lockedContainer.AnchorBounds = new Rectangle(0f, 0f, AnchorBounds.Width, AnchorBounds.Height);
            this.AddChild(_lockedContainer);

            RectangleSprite darkRectangle = new RectangleSprite(_lockedContainer.AnchorBounds, Color32.Black, Color32.Black, 1f, -1f, -1f);
            darkRectangle.Alpha = 0.7f;
            _lockedContainer.AddChild(darkRectangle);

            _lockedLabel = new TextBase();
            _lockedLabel.Name = "_lockedLabel";
            _lockedLabel.FontSize = 30;
            _lockedLabel.Width = AnchorBounds.Width;
            _lockedLabel.Height = 60;
            _lockedLabel.FontName = "rajdhani_semibold";
            _lockedLabel.TextColor = 0xFFFFFF;
            _lockedLabel.Align = TextFormatAlign.Center;
            _lockedLabel.VAlign = TextFormatVAlign.MIDDLE;
            _lockedLabel.MouseEnabled = false;
            _lockedLabel.Text = "33%";
            _lockedLabel.Filters = TextColors.BlueShadow;
            _lockedContainer.AddChild(_lockedLabel);
            // The label is centered vertically: 50 - 30 gives Y 20.
            _lockedLabel.Y = _lockedContainer.AnchorBounds.Height * 0.5f - _lockedLabel.Height * 0.5f;

            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + amp.lock_glow;
            _lockedIco.Height = 75f;
            // The width scale copies the height scale so the lock icon keeps its aspect ratio.
            _lockedIco.ScaleX = _lockedIco.ScaleY;
            _lockedContainer.AddChild(_lockedIco);
            // The icon sits directly above the label: 20 - 75 gives Y -55, above the tile's top
            // edge.
            _lockedIco.Y = _lockedLabel.Y - _lockedIco.Height;
            _lockedIco.X = AnchorBounds.Width * 0.5f - _lockedIco.Width * 0.5f;

            _lockedReasonLabel = new TextBase();
            _lockedReasonLabel.Name = "_lockedReasonLabel";
            _lockedReasonLabel.FontSize = 30;
            _lockedReasonLabel.Width = AnchorBounds.Width;
            _lockedReasonLabel.Height = 60;
            _lockedReasonLabel.FontName = "rajdhani_semibold";
            _lockedReasonLabel.TextColor = 0xFFFFFF;
            _lockedReasonLabel.Align = TextFormatAlign.Center;
            _lockedReasonLabel.VAlign = TextFormatVAlign.MIDDLE;
            _lockedReasonLabel.MouseEnabled = false;
            _lockedReasonLabel.Text = "Complete previous chapter";
            _lockedContainer.AddChild(_lockedReasonLabel);
            // The reason text goes under the label with a 10 gap: 20 + 60 + 10 gives Y 90.
            _lockedReasonLabel.Y = _lockedLabel.Y + _lockedLabel.Height + 10;
        }

        /// <summary>
        /// CreateLockedContainer assigns this; Init runs it from the constructor, before any
        /// SetContent call.
        /// </summary>
        private TextBase _lockedReasonLabel;
        private void CreateTrophyBox() {
            _trophiesBox = new ContainerControl();
            _trophiesBox.AnchorBounds = new Rectangle(0f, 0f, 240f, 65f);
            // The box is right-aligned: 433 - 240 puts it at X 193.
            _trophiesBox.X = AnchorBounds.Width - _trophiesBox.AnchorBounds.Width;
            AddChild(_trophiesBox);

            var bg = new RectangleSprite(_trophiesBox.AnchorBounds, Color32.Black,Color32.Black, 1f, -1f, -1f);
            bg.Alpha = 0.5f;
            _trophiesBox.AddChild(bg);

            _trophyIco = new BitmapBase();
            _trophyIco.Img = "Menus/assets/png/" + tle.img_trophy_gold;
            _trophiesBox.AddChild(_trophyIco);

            // The icon is 45 tall inside the 65-tall box; with Y = 32.5 - 22.5 it sits at 10,
            // centered.
            _trophyIco.Height = _trophiesBox.AnchorBounds.Height - 20;
            _trophyIco.ScaleX = _trophyIco.ScaleY;
            _trophyIco.X = 20f;
            _trophyIco.Y = (_trophiesBox.AnchorBounds.Height * 0.5f - _trophyIco.Height * 0.5f);

            _trophiesQuantity = new TextBase();
            _trophiesQuantity.Name = "_trophiesQuantity";
            _trophiesQuantity.FontSize = 40;
            // The count text takes the width left of the box after the icon, its 20 inset and a 10
            // gap.
            _trophiesQuantity.Width = _trophiesBox.AnchorBounds.Width - _trophyIco.Width - 10 - _trophyIco.X;
            _trophiesQuantity.Height = _trophiesBox.AnchorBounds.Height;
            _trophiesQuantity.FontName = "rajdhani_semibold";
            _trophiesQuantity.TextColor = 0xFFFFFF;
            _trophiesQuantity.Align = TextFormatAlign.Center;
            _trophiesQuantity.VAlign = TextFormatVAlign.MIDDLE;
            _trophiesQuantity.MouseEnabled = false;
            // SetContent overwrites this text with the count, for example "5/12".
            _trophiesQuantity.Text = LocStringExtensions.LocString("menu.CLASS_SELECTION_MENU_TROPHY_LABEL", false);
            _trophiesQuantity.Filters = TextColors.BlueShadow;
            _trophiesQuantity.X = _trophyIco.X + _trophyIco.Width + 10f;
            _trophiesBox.AddChild(_trophiesQuantity);
        }
    }
}
