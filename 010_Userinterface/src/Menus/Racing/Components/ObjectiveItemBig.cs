/*
 * Builds a fixed-size panel for one trophy tier of a race, showing a time label, a row of reward
 * tiles and a trophy tile, and dims it once that tier is earned. The constructor builds the static
 * parts: background, header, objective label, and rewards container with its horizontal layout.
 * SetContent fills them for a given race and must store the race before calling SetMode, because
 * SetMode reads _race to pick the localized prefix that SetText later wraps around the formatted
 * time. Reward tiles come from CreateTokenDisplayer through SetRewards, and the trophy tile from
 * CreateTrophyEntry is appended last before the layout is recomputed.
 */
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Linq;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing.Components {
    public class ObjectiveItemBig : Ixtarex.Engine.UI.Controls.ContainerControl {

        private Controls.TextBase _objectiveItemLabel;
        private Ixtarex.Engine.UI.Controls.ContainerControl _rewardsContainer;
        private Ixtarex.Engine.UI.Layout.HorizontalLayout _rewardslayout;
        /// <summary>
        /// Localization key for the selected trophy tier, or empty when the race has no trophy
        /// conditions; SetText uses it to decide between plain and wrapped text.
        /// </summary>
        private string _prefix;

        private float _width;
        private float _height;
        private Game.Data.Race _race;
        public ObjectiveItemBig(float width, float height) {
            _width = width;
            _height = height;
            Init();
        }

        /// <summary>
        /// Calling this again on the same panel replaces the reward tiles, since the container is
        /// cleared before the new ones are added.
        /// </summary>
        public void SetContent(Game.Data.RaceChapter chapter, Game.Data.Race race, RaceProg.RaceTrophy trophy) {
            _race = race;
            SetMode(race.RacingMode, trophy);
            _rewardsContainer.RemoveAllChildren();
            // The chapter may have no recorded progression, leaving raceProg null; completed then
            // stays false and the panel is shown at full opacity.
            var raceProg = Game.GameDll.World.GetRacingProgression().GetRaceProgression(chapter)?.GetRaceProgress(race.Index);
            var completed = false;
            if (race.ListTrophyConditions != null) {
                switch (trophy) {
                    case RaceProg.RaceTrophy.Bronze:
                        // The condition values are in seconds. If trophy is none of the three
                        // tiers, the label keeps its previous text and completed stays false.
                        SetText(UserInterface.Utilities.TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Bronze), UserInterface.Utilities.TextUtilities.TimeType.Days));
                        completed = raceProg?.HasBronze ?? false;
                        break;
                    case RaceProg.RaceTrophy.Silver:
                        SetText(UserInterface.Utilities.TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Silver), UserInterface.Utilities.TextUtilities.TimeType.Days));
                        completed = raceProg?.HasSilver ?? false;
                        break;
                    case RaceProg.RaceTrophy.Gold:
                        SetText(UserInterface.Utilities.TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Gold), UserInterface.Utilities.TextUtilities.TimeType.Days));
                        completed = raceProg?.HasGold ?? false;
                        break;
                }
            }

            // TrophiesList is indexed by race.Index and only its non-emptiness is checked here, so
            // race.Index must be within the list's range.
            if (chapter.TrophiesList.Any()) {
                var rewards = chapter.TrophiesList[race.Index].GetRewards(chapter, race, trophy);
                SetRewards(chapter.TrophiesList[race.Index].GetRewards(chapter, race, trophy));
                // Moves each child whose matching reward entry is a production wheel to the front.
                // Moving child i to index 0 shifts the earlier children up by one but leaves every
                // later index unchanged. For example, if reward 2 is a wheel, child 2 becomes
                // child 0 and children 0 and 1 become 1 and 2.
                for (int i = 0; i < _rewardsContainer.NumChildren; i++) {
                    if (rewards.Count > i && rewards[i].Token.Type == Game.Data.Token.EType.PRODUCTION_WHEEL) {
                        _rewardsContainer.AddChildAt(_rewardsContainer.GetChildAt(i), 0);
                    }
                }
                
                
                // Added after the reordering so the trophy tile always ends up last in the row.
                var trophyEntry = CreateTrophyEntry(completed);
                _rewardsContainer.AddChild(trophyEntry);
                // Only run when tiles were added; with an empty TrophiesList the container stays
                // cleared.
                _rewardslayout.UpdateLayout();
            }
            Alpha = completed ? 0.5f : 1f;
        }

        /// <summary>
        /// Resets the label colour and prefix on every call so a previous tier's prefix never leaks
        /// into the next one.
        /// </summary>
        public void SetMode(Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode raceMode, RaceProg.RaceTrophy trophy) {
            _objectiveItemLabel.TextColor = 0x89E3F3;
            _prefix = "";
            // With no race stored yet or no trophy conditions, the prefix stays empty and SetText
            // shows the raw time.
            if (_race?.ListTrophyConditions == null) {
                return;
            }
            switch (trophy) {
                case RaceProg.RaceTrophy.Bronze:
                    _prefix = _race.ListTrophyConditions.BronzeStringID;
                    break;
                case RaceProg.RaceTrophy.Silver:
                    _prefix = _race.ListTrophyConditions.SilverStringID;
                    break;
                case RaceProg.RaceTrophy.Gold:
                    _prefix = _race.ListTrophyConditions.GoldStringID;
                    break;
            }
        }

        public void SetText(string text) {
            // With a prefix, the time is passed as the argument of the localized string and the
            // whole result is upper-cased; otherwise only the time is upper-cased.
            _objectiveItemLabel.Text = _prefix != "" ? _prefix.LocString((object)text).ToLocalUpper() : text.ToLocalUpper();
        }

        /// <summary>
        /// Appends tiles without clearing, so the caller must empty the container first. Tokens
        /// with ID "playerxp_xp" get no tile, so later children sit at lower indices than their
        /// reward entries.
        /// </summary>
        public void SetRewards(BaseTokenTable rewards) {
            for (int i = 0; i < rewards.Count; i++) {
                if (rewards[i].Token.ID != "playerxp_xp") {
                    ContainerControl cc = CreateTokenDisplayer(rewards[i]);
                    _rewardsContainer.AddChild(cc);
                }
            }
        }

        /// <summary>
        /// Lays out the static parts from the size given to the constructor.
        /// </summary>
        private void Init() {
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            var background = new RectangleSprite(AnchorBounds, Color32.FromARGB(0xFF021125), Color32.FromARGB(0xFF021125));
            background.Alpha = 0.8f;
            AddChild(background);

            var label = new TextBase();
            label.Name = "raceObjectivesTitle";
            label.FontSize = 30;
            label.Width = AnchorBounds.Width;
            label.Height = 40;
            label.AntiSpillType = AntiSpillType.None;
            label.FontName = "rajdhani_semibold";
            label.TextColor = 0xFFFFFF;
            label.Align = TextFormatAlign.CENTER;
            label.VAlign = TextFormatVAlign.MIDDLE;
            label.MouseEnabled = false;
            label.Text = "menu.REWARDS".LocString(false);
            label.Multiline = false;
            AddChild(label);

            _objectiveItemLabel = new Controls.TextBase();
            _objectiveItemLabel.Name = "objectiveItemLabel";
            _objectiveItemLabel.FontSize = 30;
            _objectiveItemLabel.Width = AnchorBounds.Width;
            _objectiveItemLabel.Height = 40;
            _objectiveItemLabel.FontName = "rajdhani_semibold";
            _objectiveItemLabel.TextColor = 0x89E3F3;
            _objectiveItemLabel.Align = TextFormatAlign.LEFT;
            _objectiveItemLabel.VAlign = TextFormatVAlign.MIDDLE;
            _objectiveItemLabel.MouseEnabled = false;
            _objectiveItemLabel.Text = "00:00:00";
            _objectiveItemLabel.X = 10;
            _objectiveItemLabel.Filters = TextColors.LightBlueShadow;
            _objectiveItemLabel.MouseEnabled = false;
            AddChild(_objectiveItemLabel);

            _rewardsContainer = new Ixtarex.Engine.UI.Controls.ContainerControl();
            // The rewards area takes the full height minus 45 and is pushed to the bottom. For a
            // height of 300 it is 255 tall and placed at Y 45.
            _rewardsContainer.AnchorBounds = new Rectangle(0, 0, _width, _height - 45);
            _rewardsContainer.Y = AnchorBounds.Height - _rewardsContainer.AnchorBounds.Height;
            AddChild(_rewardsContainer);

            _rewardslayout = new Ixtarex.Engine.UI.Layout.HorizontalLayout();
            _rewardslayout.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER;
            _rewardslayout.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.BOTTOM;
            _rewardslayout.HSpacing = 10;
            // Binding the container here lets SetContent's UpdateLayout place the tiles centered
            // horizontally, aligned to the bottom, 10 apart.
            _rewardslayout.Container = _rewardsContainer;
        }

        /// <summary>
        /// Builds a 180 by 170 tile. The image is 110 wide, scaled uniformly and placed at X 35,
        /// which gives 35 + 110 + 35 = 180 and centers it. It is raised 20 above vertical center to
        /// leave room for the count row at the bottom.
        /// </summary>
        private Ixtarex.Engine.UI.Controls.ContainerControl CreateTrophyEntry(bool completed) {
            var trophy = new Ixtarex.Engine.UI.Controls.ContainerControl();
            trophy.AnchorBounds = new Rectangle(0, 0, 180, 170);
            var img = new BitmapBase();
            img.Img = "Menus/assets/png/" + Assets.tle.img_trophy_gold;
            img.Width = trophy.AnchorBounds.Width - 70;
            img.ScaleY = img.ScaleX;
            img.X = 35;
            img.Y = trophy.AnchorBounds.Height * 0.5f - img.Height * 0.5f - 20;
            trophy.AddChild(img);

            var count = new TextBase();
            count.Name = "objectiveItemLabel";
            count.FontSize = 30;
            count.Width = trophy.AnchorBounds.Width - 10;
            count.Height = 35;
            count.FontName = "rajdhani_semibold";
            count.TextColor = 0xFFFFFF;
            count.Align = TextFormatAlign.RIGHT;
            count.VAlign = TextFormatVAlign.MIDDLE;
            count.MouseEnabled = false;
            // A trophy tile always stands for a single trophy, so the count is fixed at 1.
            count.Text = "1";
            count.Filters = TextColors.LightBlueShadow;
            count.Y = trophy.AnchorBounds.Height - count.Height;
            trophy.AddChild(count);

            // A completed trophy shows a checkmark 150 tall at the bottom right and hides the
            // count so the two don't overlap.
            if (completed) {
                var checkmark = new BitmapBase();
                checkmark.Img = "Menus/assets/png/" + Assets.common.checkmark;
                checkmark.Height = trophy.AnchorBounds.Height - 20;
                checkmark.ScaleX = checkmark.ScaleY;
                trophy.AddChild(checkmark);
                // Positioned after scaling so that Width already reflects the scaled size.
                checkmark.X = trophy.AnchorBounds.Width - checkmark.Width - 10;
                checkmark.Y = trophy.AnchorBounds.Height - checkmark.Height;
                count.Visible = !completed;
            }

            return trophy;
        }

        /// <summary>
        /// Builds a 160 by 170 tile for one reward entry, with the amount shown bottom right and a
        /// tooltip over the whole tile.
        /// </summary>
        private Ixtarex.Engine.UI.Controls.ContainerControl CreateTokenDisplayer(ITokenTableEntry entry) {
            var cc = new Ixtarex.Engine.UI.Controls.ContainerControl();
            cc.AnchorBounds = new Rectangle(0, 0, 160, 170);
            var img = new BitmapBase();
            if (entry.Token.Type == Game.Data.Token.EType.PRODUCTION_WHEEL) {
                var bp = new MediumBlueprint();
                cc.AddChild(bp);
                bp.SetContent(entry.Token, false);
                // Production wheel tokens show a blueprint instead of an icon, centered
                // horizontally using the blueprint's own AnchorBounds width.
                bp.X = cc.AnchorBounds.Width * 0.5f - bp.AnchorBounds.Width * 0.5f;
            } else {
                img.Img = entry.Token.ProductionWheelIcon;
                // An icon width of 90 with X 35 centers it across the 160-wide tile (35 + 90 +
                // 35).
                img.Width = cc.AnchorBounds.Width - 70;
                img.ScaleY = img.ScaleX;
                cc.AddChild(img);
                img.X = 35;
                img.Y = cc.AnchorBounds.Height * 0.5f - img.Height * 0.5f - 20;
            }

            var count = new TextBase();
            count.Name = "objectiveItemLabel";
            count.FontSize = 30;
            count.Width = cc.AnchorBounds.Width;
            count.Height = 35;
            count.FontName = "rajdhani_semibold";
            count.TextColor = 0xFFFFFF;
            count.Align = TextFormatAlign.RIGHT;
            count.VAlign = TextFormatVAlign.MIDDLE;
            count.MouseEnabled = false;
            count.Text = entry.Amount.ToString();
            count.Filters = TextColors.LightBlueShadow;
            count.Y = cc.AnchorBounds.Height - count.Height;
            cc.AddChild(count);

            TokenToolTipData ttd = new TokenToolTipData(entry.Token);
            ttd.ShowDesc = true;
            ttd.ShowFind = false;
            // The hit zone is created without data and given the token tooltip afterwards. Added
            // last, it spans the whole tile on top of the image and count.
            ToolTipHitZone tt = new ToolTipHitZone(cc.AnchorBounds.Width, cc.AnchorBounds.Height, (IToolTipData)null, 0f);
            tt.TooltipData = ttd;
            cc.AddChild(tt);

            return cc;
        }
    }
}
