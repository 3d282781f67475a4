/*
 * Fills one row of an event's track list from the race at a given position in the active racing
 * event's chapter, and lets the player expand or collapse a details panel for it. Init is the
 * entry point: it looks up the race first, then fills the start button's label and cost, the
 * details buttons, the reward texts and the locked state, and finally applies filters and texts.
 * The active event and the inventory are read through expression-bodied properties, so each access
 * re-reads the current state instead of a stored copy. Details button handlers are attached when
 * the item is added to the stage and detached when it is removed. The details toggle swaps the two
 * buttons while tweening the mask between their bottom edges.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cells;
using Game.Data.Extensions;
using Game.Utils;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;

namespace UserInterface.Menus.EventMenu
{
    [UIAssetAttribute("Menus/UITemplates/menu/event_menu/track_selection_track_item.ui")]
    public class TrackSelectionItem : DisplayObjectContainer
    {
        /// <summary>
        /// Stays null when the event has no race list or the index is past its end; later code
        /// reaches it through null-conditional access, so those texts come out empty.
        /// </summary>
        private Race _data;
        /// <summary>
        /// Selects both the race and the matching entries in BaseScores and MaxScore in
        /// SetRewardsValues.
        /// </summary>
        private int _index;
        
        /// <summary>
        /// Null when there is no client loader, no active event, or the active event is not a
        /// RacingEventComponent.
        /// </summary>
        private RacingEventComponent _currentEvent => Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;
        private Game.Components.PlayerProfile.InventoryComponent _inventory => Game.GameDll.World.GetInventoryProfile();
        
        /// <summary>
        /// Each of these template parts may be null, and each use below checks the property before
        /// touching it.
        /// </summary>
        [Category("Sprites")]
        public Textended RacePRLabel { get; set; }

        [Category("Sprites")]
        public Textended TicketsValue { get; set; }

        [Category("Sprites")]
        public Textended CoinsValue { get; set; }

        [Category("Sprites")]
        public Textended SkillBonus { get; set; }

        [Category("Sprites")]
        public IAPButton ViewDetailsButton { get; set; }

        [Category("Sprites")]
        public IAPButton HideDetailsButton { get; set; }

        [Category("Sprites")]
        public DisplayObject Details { get; set; }

        [Category("Sprites")]
        public DisplayObject DifficultyAndRewards { get; set; }

        [Category("Sprites")]
        public Textended RewardsValue { get; set; }

        [Category("Sprites")]
        public IAPButton StartRaceButton { get; set; }

        [Category("Sprites")]
        public DisplayObject BackgroundSprite { get; set; }

        [Category("Sprites")]
        public Textended LockedRaceLabel { get; set; }

        [Category("Sprites")]
        public DisplayObject DetailsMask { get; set; }

        [Category("Sprites")]
        public Textended DetailsTicketsLabel { get; set; }

        [Category("Sprites")]
        public Textended DetailsTokensLabel { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone DetailsTicketsTooltip { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone DetailsTokensTooltip { get; set; }

        [Category("Sprites")]
        public ToolTipHitZone DetailsUpgradeToolsTooltip { get; set; }

        [Category("Sprites")]
        public Textended UpgradeToolsValue { get; set; }


        /// <summary>
        /// Null until Init finds a race at its index.
        /// </summary>
        public Race Data { get => _data; }

        /// <summary>
        /// Only stage events are wired here; button clicks are bound later in OnAddedToStage, when
        /// the buttons are part of a displayed item.
        /// </summary>
        public TrackSelectionItem()
        {
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        /// <summary>
        /// _data must be assigned before the four setup calls, because the cost label, reward
        /// amounts and lock check all read it.
        /// </summary>
        public void Init(int index)
        {
            _index = index;
            // The pattern binds the list and null-checks it in one condition; a missing event,
            // chapter or list skips the lookup.
            if (_currentEvent?.Event?.Chapter?.RaceEventList is var races && races != null)
            {
                // An out-of-range index leaves _data as it was, which is null on the first call.
                if (races.Count > index)
                {
                    _data = races[index];
                }
            }

            AdaptStartRaceButton();
            SetViewDetailsButtons();
            SetRewardsValues();
            DisplayTrackAvailability();

            if (RacePRLabel != null)
                RacePRLabel.Filters = new Filter[]
                {
                    new GlowFilter(new Color32(0, 102, 255), 24f, 24f, 1f)
                };
            if (TicketsValue != null)
                TicketsValue.Filters = TextColors.LightBlueShadow;
            if (CoinsValue != null)
                CoinsValue.Filters = TextColors.LightBlueShadow;
            if (SkillBonus != null)
                SkillBonus.Filters = TextColors.LightBlueShadow;
            if (UpgradeToolsValue != null)
                UpgradeToolsValue.Filters = TextColors.LightBlueShadow;
            
            // For a recommended value of 350, this shows the localized number 350, a space, then
            // the localized "menu.PR" text.
            if (RacePRLabel != null)
                RacePRLabel.Text = $"{_data?.PlayerCarPPRecommended.LocNumber()} {"menu.PR".LocString()}";

            if(DetailsTicketsLabel != null)
                DetailsTicketsLabel.Text = _currentEvent?.EventData.ScoreToken.Data.Name.ToLocalUpper();
            if (DetailsTokensLabel != null)
                DetailsTokensLabel.Text = _currentEvent?.Event.BPDustToken?.Name.ToLocalUpper();

            // Details start collapsed, so only the view button is shown until the player expands
            // them.
            if (HideDetailsButton != null)
                HideDetailsButton.Visible = false;
        }

        private void DisplayTrackAvailability()
        {
            var playerTrophies = _inventory.GetToken(_currentEvent?.EventData.ScoreToken.Data.ID);
            // Lifted comparison: if _data is null the result is false, so the track shows as
            // unlocked. With 40 trophies and 50 required it is locked; at exactly 50 it is
            // unlocked.
            var trackLocked = playerTrophies < _data?.TrophyRequired;

            // Darkens the background with black at alpha 150 of 255 to mark a locked track.
            if (trackLocked && BackgroundSprite != null)
                Colorize.Tint(BackgroundSprite, new Color32(0, 0, 0, 150));

            // The start button and the lock label are shown in opposite states, so only one of
            // them is visible.
            if (StartRaceButton != null)
                StartRaceButton.Visible = !trackLocked;
            if (LockedRaceLabel != null)
            {
                var lockIcon = MenuUtils.GetHtmlIcon(Assets.common.icon_locked_red, 62, 61);
                // Falls back to an empty string when the score token or its icon path is missing,
                // so the label still shows the lock and the count.
                var tokenIcon = _currentEvent?.EventData.ScoreToken?.Value.ToToken().ProductionWheelIcon is var tokenIconPath && tokenIconPath != null
                    ? MenuUtils.GetHtmlScaledIcon(tokenIconPath, 45, 0, 5)
                    : string.Empty;

                // Reads as lock icon, required trophy count, then the score token icon.
                LockedRaceLabel.HtmlText = $"{lockIcon} {_data?.TrophyRequired.LocNumber()} {tokenIcon}";
                LockedRaceLabel.Filters = TextColors.LightRedShadow;

                LockedRaceLabel.Visible = trackLocked;
            }
        }

        private void SetRewardsValues()
        {
            // Both stay 0 when there is no racing event.
            var skillBonus = 0;
            var maxSkillBonus = 0;
            if (_currentEvent != null)
            {
                if(_currentEvent.EventData.BaseScores.Count > _index)
                    skillBonus = _currentEvent.EventData.BaseScores[_index];
                
                // Picks the MaxScore entry at this index, else the last MaxScore entry, else the
                // base score itself. With MaxScore [120, 150] and index 3, the result is 150. A
                // null MaxScore makes both Count checks false and falls through to the base score.
                maxSkillBonus = _currentEvent.EventData.MaxScore?.Count > _index
                    ? _currentEvent.EventData.MaxScore[_index]
                    : _currentEvent.EventData.MaxScore?.Count > 0
                        ? _currentEvent.EventData.MaxScore.Last()
                        : _currentEvent.EventData.BaseScores[_index];
            }
            // Max score as a rounded percentage of the base score: base 80 and max 120 give 150.
            var skillBonusPercentage = (int) Math.Round((float) maxSkillBonus / (float)skillBonus * 100);

            if (SkillBonus != null)
                SkillBonus.Text = "event.SKILL_BONUS_DESC".LocString(skillBonusPercentage);

            var ticketsIconPath = _currentEvent?.EventData.ScoreToken?.Data.ProductionWheelIcon;
            var ticketsIcon = ticketsIconPath != null
                ? MenuUtils.GetHtmlScaledIcon(ticketsIconPath, 50, 10)
                : string.Empty;
            
            if (TicketsValue != null)
                TicketsValue.HtmlText = string.Format("{0} {1}", ticketsIcon, skillBonus);
            if (DetailsTicketsTooltip != null)
                DetailsTicketsTooltip.TooltipData =
                    MenuUtils.GetTokenTooltip(_currentEvent?.EventData.ScoreToken?.Data, true, false, false);
            
            var coinsIconPath = _currentEvent?.Event.BPDustToken?.ProductionWheelIcon;
            var coinsIcon = coinsIconPath != null
                ? MenuUtils.GetHtmlScaledIcon(coinsIconPath, 50, 10)
                : string.Empty;
            
            // Rewards for a Gold finish in this chapter; the coin amount is the entry whose token
            // ID matches the event's BP dust token.
            var itemsRewards = _currentEvent == null ? null : _data?.GetTrophiesRewards(_currentEvent.Event.Chapter, RacingProgression.RaceProg.RaceTrophy.Gold);
            var coinsAmount = itemsRewards?.FirstOrDefault(reward => reward.Token.ID == _currentEvent.Event.BPDustToken?.ID)?.Amount;
            if (CoinsValue != null)
                CoinsValue.HtmlText = string.Format("{0} {1}", coinsIcon, coinsAmount);
            if (DetailsTokensTooltip != null)
                DetailsTokensTooltip.TooltipData = MenuUtils.GetTokenTooltip(_currentEvent?.Event.BPDustToken, true, false, false);

            // The upgrade tools row needs both the race and the event.
            if (_data == null || _currentEvent == null)
                return;

            // The first Gold reward is taken as the upgrade tools reward and shown as an "up to"
            // amount.
            var upgradeToolRewards = _data.GetTrophiesRewards(_currentEvent.Event.Chapter, RacingProgression.RaceProg.RaceTrophy.Gold)[0];
            var upgradeToolsIcon = MenuUtils.GetHtmlScaledIcon(upgradeToolRewards.Token.ProductionWheelIcon, 50, 10);
            if (DetailsUpgradeToolsTooltip != null)
                DetailsUpgradeToolsTooltip.TooltipData = MenuUtils.GetTokenTooltip(upgradeToolRewards.Token, true, false, false);
            if (UpgradeToolsValue != null)
                UpgradeToolsValue.HtmlText = $"{upgradeToolsIcon} {"event.UP_TO_NUMBER".LocString(upgradeToolRewards.Amount)}";
        }

        private void SetViewDetailsButtons()
        {
            if (ViewDetailsButton != null)
            {
                // Each label is an arrow icon plus localized text; the two arrows point in
                // opposite directions to match expand and collapse.
                ViewDetailsButton.SetLabel(MenuUtils.GetHtmlIcon(Assets.tle.arrow_button_details_reversed, 24, 24, 15, 0) + " " +
                                           "event.VIEW_DETAILS_BUTTON".LocString());
                // Lifts the button's inner label by 5 units to sit level with the icon.
                ViewDetailsButton.Button.additionalContent.GetChildByName("Label").Y = -5;
            }

            if (HideDetailsButton != null)
            {
                HideDetailsButton.SetLabel(MenuUtils.GetHtmlIcon(Assets.tle.arrow_button_details, 24, 24, 15, 0) + " " +
                                           "event.HIDE_DETAILS_BUTTON".LocString());
                HideDetailsButton.Button.additionalContent.GetChildByName("Label").Y = -5;
            }
        }

        private void AdaptStartRaceButton()
        {
            if (StartRaceButton == null) return;
            
            // Adapt the start race button label
            var originalLabel = StartRaceButton.Button.additionalContent.GetChildByName("Label") as TextBase;

            if (originalLabel != null)
            {
                // The template label is repurposed as the left-aligned title, squeezed rather than
                // spilled when the text is long.
                originalLabel.Text = "menu.start_race".LocString();
                originalLabel.Align = TextFormatAlign.LEFT;
                originalLabel.AntiSpillType = AntiSpillType.Squeeze;
                originalLabel.X = 60;

                // Create the race cost label
                var raceCostLabel = StartRaceButton.Button.additionalContent.GetChildByName("RaceCostLabel") as TextBase;
                // The cost label is created once and found by name afterwards, so calling Init
                // again reuses it instead of adding a duplicate; the title is narrowed to 260 only
                // at creation.
                if (raceCostLabel == null)
                {
                    raceCostLabel = new TextBase();
                    raceCostLabel.Name = "RaceCostLabel";
                    raceCostLabel.FontName = originalLabel.FontName;
                    raceCostLabel.Width = originalLabel.Width;
                    raceCostLabel.Height = originalLabel.Height;
                    raceCostLabel.VAlign = TextFormatVAlign.CENTER;
                    raceCostLabel.Align = TextFormatAlign.RIGHT;
                    raceCostLabel.FontSize = 33;
                    raceCostLabel.X = -35;
                    raceCostLabel.Y = -10;
                    raceCostLabel.TextColor = originalLabel.TextColor;
                    StartRaceButton.Button.additionalContent.AddChild(raceCostLabel);

                    originalLabel.Width = 260;
                }

                // The icon is scaled to a height of 50 with X scale copied from Y to keep its
                // aspect ratio; the rounded width goes into the img tag, so a scaled width of 62.4
                // becomes 62.
                var energyIconPath = _currentEvent?.EventData.EnergyToken.Value.ToToken().ProductionWheelIcon;
                var bitmapBase = new BitmapBase("Menus/assets/png/" + energyIconPath, false, 50, 50);
                bitmapBase.Height = 50;
                bitmapBase.ScaleX = bitmapBase.ScaleY;
                var width = (int)Math.Round(bitmapBase.Width);
                var energyIcon = energyIconPath != null
                    ? $"<img src=\"{"Menus/assets/png/" + energyIconPath}\" width=\"{width}\" height=\"50\" style=\"vertical-align: middle; padding-bottom: 15;\" />"
                    : string.Empty;
                
                // Shows the energy icon followed by the race's entry cost.
                raceCostLabel.HtmlText = string.Format("{0} {1}", energyIcon, _data?.EntryCost);
            }
        }

        #region Event_Callbacks

        private void OnViewDetailsButtonClicked()
        {
            SetDetailsVisible(true);
        }

        private void OnHideDetailsButtonClicked()
        {
            SetDetailsVisible(false);
        }

        /// <summary>
        /// Both button visibilities are set first; the animation runs only when the mask, both
        /// buttons and the rewards block all exist.
        /// </summary>
        private void SetDetailsVisible(bool detailsVisible)
        {
            if (HideDetailsButton != null)
                HideDetailsButton.Visible = detailsVisible;
            if (ViewDetailsButton != null)
                ViewDetailsButton.Visible = !detailsVisible;
            
            if (DetailsMask != null && HideDetailsButton != null && ViewDetailsButton != null && DifficultyAndRewards != null)
            {
                // Each bottom edge is pulled up by 10 so the mask overlaps the button slightly.
                var viewDetailsButtonBottom = ViewDetailsButton.Y + ViewDetailsButton.Height - 10;
                var hideDetailsButtonBottom = HideDetailsButton.Y + HideDetailsButton.Height - 10;
                
                // The mask slides from the bottom of the button being hidden to the bottom of the
                // one being shown, over a duration of 200.
                Tween.FromTo(DetailsMask, 200, null,
                    new {y = detailsVisible ? viewDetailsButtonBottom : hideDetailsButtonBottom},
                    new {y = detailsVisible ? hideDetailsButtonBottom : viewDetailsButtonBottom});

                DisplayObject toMove = detailsVisible ? HideDetailsButton : ViewDetailsButton;
                // The newly shown button starts at the other button's y and moves to its own
                // position, so it appears to slide between them.
                Tween.From(toMove, 200, null, new {y = detailsVisible ? ViewDetailsButton.Y : HideDetailsButton.Y});

                // The rewards block is hidden at once and fades back in only when collapsing;
                // while the details are open it stays at alpha 0.
                DifficultyAndRewards.Alpha = 0;
                if (!detailsVisible)
                    Tween.To(DifficultyAndRewards, 100, new {alpha = 1}, 100);
            }
        }

        #endregion

        /// <summary>
        /// Handlers are added here and removed on removal, so a stay on stage holds one
        /// subscription per button.
        /// </summary>
        private void OnAddedToStage(object sender, EventArgs e)
        {
            if (ViewDetailsButton != null)
                ViewDetailsButton.onClick += OnViewDetailsButtonClicked;
            if (HideDetailsButton != null)
                HideDetailsButton.onClick += OnHideDetailsButtonClicked;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            if (ViewDetailsButton != null)
                ViewDetailsButton.onClick -= OnViewDetailsButtonClicked;
            if (HideDetailsButton != null)
                HideDetailsButton.onClick -= OnHideDetailsButtonClicked;
        }
    }
}
