/*
 * Fills the race details side panel for a selected race or chapter. SetContent caches the
 * chapter's blueprint reward list and stores the chapter, race and progression. It then resets
 * every lock container, builds the trophy objective rows and shows the one container that matches
 * the race's validation result. When the race is locked and a blueprint reward exists for it,
 * SetContent also adds up to three blueprint icons. SetContentForChapter shows only the
 * not-enough-trophies state, using the chapter's first race, and IsNotTheSameData compares ids
 * with the last chapter and race shown.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Util;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Utilities;

#endregion

namespace UserInterface.Menus.Racing
{
	internal partial class RaceDetailsPanel : ContainerControl, IFastAccess
	{
		/// <summary>
		/// Rebuilds the whole panel for one race. The order matters: the blueprint list and the
		/// three current fields must be set before GetBluePrintForRace and SetObjectiveContent read
		/// them.
		/// </summary>
		public void SetContent(RaceChapter chapter, Race race, RacingProgression racingProgress)
		{
			if (_bluePrintsRewards != null && _currentChapter != null)
			{
				// If it is the same chapter, keep the previous list as it is more opitmized, if the list is a random one (daily, weekly, ...) it will override the content
				_bluePrintsRewards = _currentChapter.Id != chapter.Id
					? racingProgress.GetAllBlueprintForChapterByRace(chapter)
					: _bluePrintsRewards;
			}
			else
				_bluePrintsRewards = racingProgress.GetAllBlueprintForChapterByRace(chapter);

			// The key quantity label may be absent, so the entry cost is written only when it
			// exists.
			if (this._keyQuantity != null)
				this._keyQuantity.Text = race.EntryCost.ToString();
			// SetObjectiveContent reads these three fields instead of taking parameters, so they
			// are assigned before it runs.
			this._currentChapter = chapter;
			this._currentRace = race;
			this._racingProgression = racingProgress;

			_raceImg.Img = "";
			_raceImg.Img = this._currentRace.Track.SidepanelImg;
			// The image is sized to the panel anchor width minus 10, and its vertical scale copies
			// the background's horizontal scale.
			_raceImg.Width = AnchorBounds.Width - 10;
			_raceImg.ScaleY = _rightPanelBg.ScaleX;
			this._raceNameLabel.Text = this._currentRace.Track.TrackName.LocString();

			RacingProgression.PotentialRewardForRace potentialReward = null;
			// GetBluePrintForRace returns -1 when there is no list or no entry for this race id,
			// which leaves potentialReward null and skips the blueprint block below.
			int potentialRewardIndex = this.GetBluePrintForRace(this._currentRace);
			if (potentialRewardIndex != -1)
			{
				potentialReward = this._bluePrintsRewards[potentialRewardIndex];
			}

			// The panel is reset to a generic locked state with every specific container hidden.
			// Each switch case below turns on only what it needs, so nothing from the previous
			// race stays visible.
			this._lockedTitle.Text = "menu.EVENT_LOCKED".LocString();
			_lockedContainer.Visible = true;
			_unlockedContainer.Visible = false;
			_rewardsLabel.Visible = false;
			_lowPRLockedContainer.Visible = false;
			_lowTrophiesLockedContainer.Visible = false;
			_noCarLockedContainer.Visible = false;
			_noPreviousCupLockedContainer.Visible = false;
			_classRequiredLockedContainer.Visible = false;
			_bluePrintRewardContainer.Visible = false;

			SetObjectiveContent();

			// None and PPNotEnough both count as playable and show the unlocked container. Every
			// other reason keeps the locked container and fills one requirement block.
			switch (race.ValidateRequirement(chapter, racingProgress))
			{
				case Race.EInvalidRaceReason.None:
				case Race.EInvalidRaceReason.PPNotEnough:
					{
						// This looks up the first trophy condition type for the race's mode,
						// skipping the Practice entry. It can be null, but it is only read in the
						// final else branch.
						TrophyConditionPerType trophyConditionPerType = TrophyConditionPerTypes.Table.Where(tcpt => tcpt.RaceType == race.RacingMode && tcpt.Id != "Practice").FirstOrDefault();
						if (race.ListTrophyConditions.Id == "Boss")
						{
							_raceTypeLabel.SetText("menu.BOSS".LocString().ToLocalUpper());
							_raceTypeLabel.SetIcon("Menus/assets/png/" + racing.icon_bossrace);
						}
						else if (race.ListTrophyConditions.Id == "Practice")
						{
							_raceTypeLabel.SetText("menu.PRACTICE".LocString().ToLocalUpper());
							_raceTypeLabel.SetIcon("Menus/assets/png/" + racing.icon_tutorialrace);
						}
						else
						{
							_raceTypeLabel.SetText(trophyConditionPerType.TypeName.LocString().ToLocalUpper());
							_raceTypeLabel.SetIcon(MenuUtils.GetRaceIcon(race.RacingMode));
						}

						this._prBox.SetContent(race.PlayerCarPPRecommended);
						// Car power comes from the campaign's fixed car when one is set. Otherwise
						// it uses the highest power rating among unlocked cars shown in the car
						// center, and it stays 0 if there are none.
						var carPower = 0;
						if (chapter.campaign.PlayerCarID != "")
							carPower = racingProgress.GetCarPR(chapter.campaign.PlayerCarID, 1);
						else
						{
							PlayerProgressionComponent prof = GameDll.World.GetPlayerProgression();
							var ownedCars =
								prof.CarInfos.Where(c => c.IsUnlocked && c.Data.ShowInCarCenter)
									.OrderByDescending(c => c.Stats.ToPowerRating())
									.ToList();
							if (ownedCars.Count > 0)
								carPower = (int)ownedCars[0].Stats.ToPowerRating();
						}
						// With a recommendation of 300, a car at 280 gets the first background and
						// label color pair, while a car at 300 or above gets the second pair.
						if (carPower < race.PlayerCarPPRecommended)
						{
							this._prBox.SetBgColor(0xEE2E50);
							this._prBox.SetLabelColor(0xFFFFFF);
						}
						else
						{
							this._prBox.SetBgColor(0x9EDE00);
							this._prBox.SetLabelColor(0x000000);
						}

						_unlockedContainer.Visible = true;
						_rewardsLabel.Visible = true;
						_lockedContainer.Visible = false;
						break;
					}

				case Race.EInvalidRaceReason.MissingCar:
					_noCarLockedContainer.Visible = true;

					// The car shown is the race's explicitly required car when set, otherwise the
					// chapter's player car.
					var ci = race.CarIdRequired != "" ? racingProgress.GetCarInfo(race.CarIdRequired) : racingProgress.GetCarInfo(chapter.PlayerCarID);

					_lockedSubTitle.Text = "menu.CAR_REQUIRED".LocString();
					_requirementTitle.Text = "menu.YOU_CURRENTLY_HAVE".LocString();
					_requiredCarLabel.Text = "";
					var currentQuantity = 0;
					var remainingBp = 0;
					// Only the first entry of the next-rank cost table is used. For example, an
					// amount of 40 with 25 owned gives 15 remaining and the collect hint; 45 owned
					// gives -5 and the can-unlock hint. An empty table leaves remaining at 0, so
					// the can-unlock hint is shown.
					if (ci.NextRankCostTable.Count > 0)
					{
						currentQuantity = GameDll.World.GetInventoryProfile().GetToken(ci.NextRankCostTable[0].Token.Id);
						remainingBp = ci.NextRankCostTable[0].Amount - currentQuantity;
						_requiredCarLabel.Text = "menu.XX_OUT_OF_XX".LocString(currentQuantity, ci.NextRankCostTable[0].Amount);
					}

					if (remainingBp > 0)
						_hintCarLabel.Text = "menu.BLUEPRINT_HINT".LocString(remainingBp.ToString(), ci.Data.LongName.LocString().ToLocalUpper());
					else
						_hintCarLabel.Text = "menu.BLUEPRINT_HINT_CAN_UNLOCK".LocString(ci.Data.LongName.LocString().ToLocalUpper());
					_carIco.Img = ci.Data.ImagePreviewPath;
					_blueprintBig.SetContent(ci.Data.Token);
					break;

				case Race.EInvalidRaceReason.InvalidCarClass:
					_classRequiredLockedContainer.Visible = true;

					_lockedSubTitle.Text = "menu.CLASS_REQUIRED".LocString();
					_requirementTitle.Text = "menu.THIS_EVENT_IS_RESTRICTED_TO".LocString();
					_requiredClassLabel.Text = "menu.CLASS".LocString() + " " + race.CarClassRequired;
					_hintClassLabel.Text = "menu.COLLECT_BLUEPRINTS_TO_UNLOCK_A_CLASS_X_CAR".LocString(race.CarClassRequired);

					_classIco.Img = MenuUtils.GetClassImage(race.CarClassRequired);
					break;

				case Race.EInvalidRaceReason.MissingTrophies:
					_lowTrophiesLockedContainer.Visible = true;
					_lockedSubTitle.Text = "menu.NOT_ENOUGH_TROPHIES".LocString();
					_requirementTitle.Text = "menu.YOU_CURRENTLY_HAVE".LocString();
					_requiredTrophiesLabel.Text = "menu.XX_OUT_OF_XX".LocString(racingProgress.GetNbTrophies(), race.TrophyRequired);
					// The hint shows the shortfall: 30 required with 12 earned gives 18.
					_hintTrophiesLabel.Text = "menu.EARN_TROPHY_HINT".LocString(race.TrophyRequired - racingProgress.GetNbTrophies());

					break;

				case Race.EInvalidRaceReason.NeedFinishPreviousMap:
					_noPreviousCupLockedContainer.Visible = true;
					_lockedSubTitle.Text = "menu.COMPLETE_PREVIOUS_EVENT".LocString();
					_requirementTitle.Text = "menu.THIS_EVENT_REQUIRES".LocString();
					string trackName;
					// For the first race of a chapter, the label uses the chapter index and the
					// chapter's race count; otherwise it uses chapter index plus one and the race
					// index. For example, in career mode chapter index 2 and race index 3 give
					// "3-3". Outside career mode, only the second number is shown.
					if (race.Index == 0)
					{
						trackName = _isCareer ? "menu.EVENT".LocString() + " " + chapter.Index + "-" + chapter.RaceList.Count
							: "menu.EVENT".LocString() + " " + chapter.RaceList.Count;
					}
					else
					{
						trackName = _isCareer ? "menu.EVENT".LocString() + " " + (chapter.Index + 1) + "-" + race.Index
							: "menu.EVENT".LocString() + " " + race.Index;
					}
					_requiredPreviousCupLabel.Text = trackName;
					break;

				case Race.EInvalidRaceReason.InsuffisantPP:

					_lowPRLockedContainer.Visible = true;

					_lockedSubTitle.Text = "menu.PR_TOO_LOW".LocString();
					_requirementTitle.Text = "menu.THIS_EVENT_REQUIRES".LocString();
					_requiredPRLabel.Text = race.PlayerCarPPRequired + " " + "menu.PR".LocString();
					_hintPRLabel.Text = "menu.UPGRADE_HINT".LocString();
					break;
			}

			// Blueprint
			if (potentialReward != null && _lockedContainer.Visible)
			{
				_blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = false;
				_bluePrintRewardContainer.Visible = true;

				// The icon count follows the quantity, capped at three: 1 shows one, 2 shows two,
				// and 3 or more shows three. The exact amount goes to the "x" label.
				if (potentialReward.potentialQuantity == 1)
				{
					_blueprint1.Visible = true;
					_blueprint1.SetContent(potentialReward.reward);
				}
				else if (potentialReward.potentialQuantity == 2)
				{
					_blueprint1.Visible = _blueprint2.Visible = true;
					_blueprint1.SetContent(potentialReward.reward);
					_blueprint2.SetContent(potentialReward.reward);
				}
				else if (potentialReward.potentialQuantity > 2)
				{
					_blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = true;
					_blueprint1.SetContent(potentialReward.reward);
					_blueprint2.SetContent(potentialReward.reward);
					_blueprint3.SetContent(potentialReward.reward);
				}

				// The tooltip hit zone is enabled only when at least one blueprint is promised.
				if (potentialReward.potentialQuantity != 0)
				{
					_blueprintToolTIpHitzone.TooltipData = new TokenToolTipData(potentialReward.reward);
					_blueprintToolTIpHitzone.Visible = true;
				}
				else
					_blueprintToolTIpHitzone.Visible = false;

				var rarity = "";
				// Rarity values 1 to 4 map to localized names. Any other value adds no rarity word
				// to the reward text.
				switch (_blueprint1.CarInfo.Data.CarRarity)
				{
					case 1: rarity = "menu.RARITY_COMMON".LocString(); break;
					case 2: rarity = "menu.RARITY_RARE".LocString(); break;
					case 3: rarity = "menu.RARITY_EPIC".LocString(); break;
					case 4: rarity = "menu.RARITY_LEGENDARY".LocString(); break;
				}
				_bluePrintInfosLabel.Text = "menu.BLUEPRINTS_REWARD".LocString(potentialReward.potentialQuantity, rarity);
				_bluePrintInfosLabel.TextColor = MenuUtils.GetColorByCarRarity(_blueprint1.CarInfo.Data.CarRarity);
				Colorize.Tint(_bluePrintRewardColorBg, MenuUtils.GetColorByCarRarity(_blueprint1.CarInfo.Data.CarRarity), 100);
				_bluePrintCarLabel.Text = _blueprint1.CarInfo.Data.LongName.LocString().ToLocalUpper();
				_amountBluePrintLabel.Text = "x" + potentialReward.potentialQuantity;
			}
		}

		/// <summary>
		/// Called to initialize the rewards of each trophies
		/// </summary>
		private void SetObjectiveContent()
		{
			// Builds up to three objective rows in gold, silver, bronze order. Tiers with the same
			// text and the same earned state are merged into one row, their rewards are combined
			// and the row's count goes up. For example, gold and silver with identical unearned
			// text give one row with count 2, bronze gets its own row, and the third item is
			// cleared.
			var uiObjectives = new List<ObjectiveItemData>();

			var trophies = new[] { RacingProgression.RaceProg.RaceTrophy.Gold, RacingProgression.RaceProg.RaceTrophy.Silver, RacingProgression.RaceProg.RaceTrophy.Bronze };
			var objectiveItems = new ObjectiveItem[] { _objective1, _objective2, _objective3 };

			foreach (var t in trophies)
			{
				// The progression lookup is repeated on each pass, so each tier reads the current
				// chapter and race state.
				RacingProgression.RaceChapterProg raceChapterProg = _racingProgression.GetRaceProgression(_currentChapter);
				RacingProgression.RaceProg raceProg = raceChapterProg?.GetRaceProgress(_currentRace.Index);
				var txt = GetTextForTrophy(_currentRace, t);
				var hasTrophy = raceProg.HasTrophy(t);
				var existingObjective = uiObjectives.FirstOrDefault(objective => objective.Text == txt && objective.HasTrophy == hasTrophy);
				// Rewards come from the chapter's trophy list at the race's index when the list
				// has entries, and an empty table is used otherwise.
				var rewards = _currentChapter.TrophiesList.Any() ? _currentChapter.TrophiesList[_currentRace.Index].GetRewards(_currentChapter, _currentRace, t) : new BaseTokenTable();
				if (existingObjective != null) //if they are the same we just increment the value
				{
					AddToRewards(rewards, existingObjective.Rewards);
					existingObjective.TrophiesCount++;
				}
				else
				{
					uiObjectives.Add(new ObjectiveItemData { Text = txt, HasTrophy = hasTrophy, Rewards = rewards, TrophiesCount = 1 });
				}
			}

			for (var i = 0; i < objectiveItems.Length; i++)
			{
				// When merging leaves fewer than three rows, the remaining objective items get
				// null content.
				var content = uiObjectives.Count > i ? uiObjectives[i] : null;
				objectiveItems[i].SetContent(content);
			}
		}

		/// <summary>
		/// Appends each reward from the source table to the target, except tokens with the ID
		/// "playerxp_xp". These are left out, so merged rows show only the first tier's XP.
		/// </summary>
		private void AddToRewards(BaseTokenTable fromRewards, BaseTokenTable toRewards)
		{
			for (int rewardsIndex = 0; rewardsIndex < fromRewards.Count; rewardsIndex++)
			{
				var reward = fromRewards[rewardsIndex];
				if (reward.Token.ID != "playerxp_xp")
					toRewards.Add(reward);
			}
		}

		/// <summary>
		/// Picks the string id and time threshold for the tier. The time in seconds is formatted
		/// with GetMachineTimer and passed into the localized string, and the result is uppercased.
		/// An unmatched tier keeps the default text and a zero time.
		/// </summary>
		private string GetTextForTrophy(Race race, RacingProgression.RaceProg.RaceTrophy trophy)
		{
			var trophyString = "";
			var time = 0f;
			switch (trophy)
			{
				case RacingProgression.RaceProg.RaceTrophy.Bronze:
					trophyString = race.ListTrophyConditions.BronzeStringID;
					time = race.ListTrophyConditions.Bronze;
					break;

				case RacingProgression.RaceProg.RaceTrophy.Silver:
					trophyString = race.ListTrophyConditions.SilverStringID;
					time = race.ListTrophyConditions.Silver;
					break;

				case RacingProgression.RaceProg.RaceTrophy.Gold:
					trophyString = race.ListTrophyConditions.GoldStringID;
					time = race.ListTrophyConditions.Gold;
					break;
			}

			return trophyString.LocString(TextUtilities.GetMachineTimer(Ixtarex.Engine.Time.FromSeconds(time), TextUtilities.TimeType.Days, false)).ToLocalUpper();
		}

		/// <summary>
		/// Shows a locked chapter using its first race's trophy requirement. It does not assign
		/// _racingProgression and does not rebuild the objective rows.
		/// </summary>
		public void SetContentForChapter(RaceChapter chapter, RacingProgression racingProgress)
		{
			this._currentChapter = chapter;
			this._currentRace = chapter.RaceList.FirstOrDefault();

			this._lockedTitle.Text = "menu.CHAPTER_LOCKED".LocString();
			_lockedContainer.Visible = true;
			_unlockedContainer.Visible = false;
			_lowPRLockedContainer.Visible = false;
			_lowTrophiesLockedContainer.Visible = false;
			_noCarLockedContainer.Visible = false;
			_noPreviousCupLockedContainer.Visible = false;
			_classRequiredLockedContainer.Visible = false;
			_bluePrintRewardContainer.Visible = false;

			// After the reset, only the trophy block is turned back on, and its numbers are
			// computed the same way as the MissingTrophies case in SetContent.
			_lowTrophiesLockedContainer.Visible = true;
			_lockedSubTitle.Text = "menu.NOT_ENOUGH_TROPHIES".LocString();
			_requirementTitle.Text = "menu.YOU_CURRENTLY_HAVE".LocString();
			_requiredTrophiesLabel.Text = "menu.XX_OUT_OF_XX".LocString(racingProgress.GetNbTrophies(), this._currentRace.TrophyRequired);
			_hintTrophiesLabel.Text = "menu.EARN_TROPHY_HINT".LocString(this._currentRace.TrophyRequired - racingProgress.GetNbTrophies());

			_blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = false;
			_bluePrintRewardContainer.Visible = false;
		}

		/// <summary>
		/// Linear search of the cached reward list by race id. It returns the first matching index,
		/// or -1 when the list is null or nothing matches.
		/// </summary>
		private int GetBluePrintForRace(Race race)
		{
			if (_bluePrintsRewards == null)
				return -1;

			for (var i = 0; i < _bluePrintsRewards.Count; i++)
			{
				if (_bluePrintsRewards[i].race.Id == race.Id)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns false only when a chapter and race are already shown and both ids match the
		/// arguments. Before the first SetContent, or when either id differs, it returns true.
		/// </summary>
		public bool IsNotTheSameData(RaceChapter chapter, Race race)
		{
			if (_currentChapter != null && _currentRace != null)
			{
				if (chapter.Id == _currentChapter.Id && race.Id == _currentRace.Id)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else
				return true;
		}
	}
}
