/*
 * Builds the parts of a race-details objective row: a plain data holder for an objective, a
 * fixed-size token control sized from shared static dimensions, and the ObjectiveItem methods that
 * set the label's trophy prefix and text and fill a rewards container with token and trophy
 * entries. SetMode stores a trophy-specific string ID in _prefix, which SetText then reads, so
 * SetMode must run first for the prefix to apply. SetRewards turns each reward entry into a
 * displayer built by CreateTokenDisplayer and appends it to _rewardsContainer.
 */
using System;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Ixtarex.Engine.UI.Controls;
using Game.Data;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Assets;
using UserInterface.Config;
using Ixtarex.Engine.UI.Layout;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg;
using UserInterface.Components.Info;
using UserInterface.Components;
using static Ixtarex.Engine.UI.Controls.ContainerControl;
using Game.Utils;
using Game.Utils.TokenTables;

namespace UserInterface.Menus.Racing
{
    internal partial class RaceDetailsPanel
    {
        /// <summary>
        /// Holds one objective's text, whether it carries a trophy, its reward table and a trophy
        /// count that starts at 0.
        /// </summary>
        public class ObjectiveItemData
        {
            public string Text;
            public bool HasTrophy;

            public BaseTokenTable Rewards;

            public int TrophiesCount = 0;
        }

        public class ObjectiveTokenItem : Control
        {
            /// <summary>
            /// Static, so one width and height are shared by every ObjectiveTokenItem.
            /// </summary>
            public static float _width
            {
                get;
                set;
            }

            public static float _height
            {
                get;
                set;
            }

            public ObjectiveTokenItem()
            {
                Init();
            }

            void Init()
            {
                // Bounds are read from the static size only at construction, so the size must be
                // set before creating items, and later changes do not resize existing items.
                AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _width, _height);
            }
        }

        public partial class ObjectiveItem : Control
        {
            public void SetMode(RacingMode raceMode , RaceTrophy trophy)
            {
                _objectiveItemLabel.TextColor = 0x89e3f3;

                // Reset first so a trophy value outside Bronze, Silver and Gold leaves no prefix
                // from an earlier call.
                _prefix = "";
                switch (trophy)
                {
                    case RaceTrophy.Bronze:
                        _prefix = _race.ListTrophyConditions.BronzeStringID;
                        break;
                    case RaceTrophy.Silver:
                        _prefix = _race.ListTrophyConditions.SilverStringID;
                        break;
                    case RaceTrophy.Gold:
                        _prefix = _race.ListTrophyConditions.GoldStringID;
                        break;
                    default:
                        break;
                }
            }

            public void SetText(string text)
            {
                // With a prefix, the text goes through LocString on the trophy string ID; without
                // one it is shown as given. Either way the result is upper-cased.
                _objectiveItemLabel.Text = _prefix != "" ? _prefix.LocString(text).ToLocalUpper() : text.ToLocalUpper();
            }

            public void SetRewards(BaseTokenTable rewards)
            {
                // Entries are appended and nothing is cleared, so calling this twice adds a second
                // set of displayers.
                for (int i = 0; i < rewards.Count; ++i)
                {
                    // Player XP rewards are skipped and get no displayer.
                    if (rewards[i].Token.ID == "playerxp_xp")
                    {
                        continue;
                    }
                    ContainerControl ci = CreateTokenDisplayer(rewards[i]);
                    _rewardsContainer.AddChild(ci);
                    if (rewards[i].Token.Type == Token.EType.Blueprint)
                    {
                        // Set once any blueprint reward is seen and never reset here.
                        HasBluePrint = true;
                    }
                }
            }

            private ContainerControl CreateTrophyEntry(bool completed, int amount = 1)
            {
                ContainerControl controlEntry = new ContainerControl();

                // Each entry is a fixed 105 units wide and 10 units shorter than _height.
                controlEntry.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 105, _height - 10);

                BitmapBase bitmap = new BitmapBase();
                bitmap.Img = "Menus/assets/png/" + tle.img_trophy_gold;
                bitmap.Height = _rewardsContainer.AnchorBounds.Height - 10;
                // Copying ScaleY into ScaleX keeps the image's aspect ratio after its height was
                // set.
                bitmap.ScaleX = bitmap.ScaleY;
                // Centres the icon vertically: with an entry 90 high and an icon 70 high, Y = 45 -
                // 35 = 10.
                bitmap.Y = controlEntry.AnchorBounds.Height * 0.5f - bitmap.Height * 0.5f;

                controlEntry.AddChild(bitmap);

                TextBase label = new TextBase();
                label.Name = "objectiveItemLabel";
                label.FontSize = 30;                
                label.Width = controlEntry.AnchorBounds.Width - 10;
                label.Height = controlEntry.AnchorBounds.Height;
                label.FontName = "rajdhani_semibold";
                label.TextColor = 0xffffff;
                label.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
                label.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
                label.MouseEnabled = false;
                label.Text = amount.ToString();
                label.Filters = TextColors.LightBlueShadow;

                controlEntry.AddChild(label);

                if (completed)
                {
                    BitmapBase check = new BitmapBase();
                    check.Img = "Menus/assets/png/" + common.checkmark;
                    check.Height = controlEntry.AnchorBounds.Height - 20f;
                    check.ScaleX = check.ScaleY;
                    controlEntry.AddChild(check);
                    // Places the checkmark so that three-quarters of its width overlaps the
                    // trophy's right edge; its Y aligns it with the bottom of the entry.
                    check.X = bitmap.X + bitmap.Width - check.Width * 0.75f;
                    check.Y = controlEntry.AnchorBounds.Height - check.Height;
                    // Inside this branch completed is true, so the count shows only when amount is
                    // above 1: a completed single trophy shows just the checkmark, while an amount
                    // of 3 still shows "3".
                    label.Visible = !completed || amount > 1;
                }

                return controlEntry;
            }

            private ContainerControl CreateTokenDisplayer(ITokenTableEntry entry)
            {
                ContainerControl controlEntry = new ContainerControl();

                controlEntry.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 105, _height - 10);

                if (entry.Token.Type == Token.EType.Blueprint)
                {
                    // Blueprint rewards use the blueprint component instead of the token's wheel
                    // icon; it is added before it is sized, with the same height, aspect and
                    // centring rules as the bitmap below.
                    var blueprintComp = new MediumBlueprint();

                    controlEntry.AddChild(blueprintComp);

                    blueprintComp.Height = _rewardsContainer.AnchorBounds.Height - 10;
                    blueprintComp.ScaleX = blueprintComp.ScaleY;
                    blueprintComp.Y = controlEntry.AnchorBounds.Height * 0.5f - blueprintComp.Height * 0.5f;
                    blueprintComp.SetContent(entry.Token, false);
                }
                else
                {
                    BitmapBase bitmap = new BitmapBase();
                    bitmap.Img = entry.Token.ProductionWheelIcon;
                    bitmap.Height = _rewardsContainer.AnchorBounds.Height - 10;
                    bitmap.ScaleX = bitmap.ScaleY;
                    bitmap.Y = controlEntry.AnchorBounds.Height * 0.5f - bitmap.Height * 0.5f;
                    controlEntry.AddChild(bitmap);
                }

                TextBase label = new TextBase();
                label.Name = "objectiveItemLabel";
                label.FontSize = 30;
                // The amount label spans the full entry width, unlike the trophy entry's label,
                // which is 10 narrower.
                label.Width = controlEntry.AnchorBounds.Width;
                label.Height = controlEntry.AnchorBounds.Height;
                label.FontName = "rajdhani_semibold";
                label.TextColor = 0xffffff;
                label.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
                label.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
                label.MouseEnabled = false;
                label.Text = entry.Amount.ToString();
                label.Filters = TextColors.LightBlueShadow;

                controlEntry.AddChild(label);
                
                var tooltipData = new TokenToolTipData(entry.Token);
                tooltipData.ShowDesc = true;
                tooltipData.ShowFind = false;
                // The hit zone covers the whole entry and is added after the icon and label, so it
                // is the topmost child and receives pointer input for the token's tooltip, which
                // shows the description but not the find option.
                var hitZone = new ToolTipHitZone(controlEntry.AnchorBounds.Width, controlEntry.AnchorBounds.Height, null, 0);
                hitZone.TooltipData = tooltipData;
                controlEntry.AddChild(hitZone);

                return controlEntry;
            }
        }
    }
}
