/*
 * Turns a racing mode into the settings for one race. The constructor's switch picks, per mode,
 * the number of cars, the car controller type, the player's start slot and the ordered list of
 * race phases. Some modes also set a score threshold or a camera template. Anything a mode doesn't
 * set keeps its initializer: 2 laps, a 0 score threshold, a target time of -1 and the default
 * camera template. Every value stays publicly writable after construction.
 */
using System;
using System.Collections.Generic;

using Game.Components.Gameplay.MiniGames.racing;

namespace Game.Components.Gameplay.MiniGames.racing
{
	public class RacingModeRules
	{
		public int nbLap { get; set; } = 2;
		public int nbCars;

		/// <summary>
		/// Holds a System.Type rather than an instance; each mode picks CarControllerBase or one of
		/// the mode-specific controller types.
		/// </summary>
		public Type typeOfCar;

		/// <summary>
		/// In every mode this is below nbCars, so it fits the car count; for example, Derby places
		/// the player at 4 of 5 cars.
		/// </summary>
		public int playerStartPosition;

		public RacingProgression.RacingMode racingMode { get; set; }

		/// <summary>
		/// Only StayInZone raises this, to 0.7f; every other mode leaves it at 0.
		/// </summary>
		public float minScoreToReach = 0.0f;

		public RacingProgression.RacingAccess racingAccess;
		
		/// <summary>
		/// No mode in the constructor assigns this, so it stays -1 unless set later.
		/// </summary>
		public int activateTargetTime = -1;
		
		public string CameraTemplatePath = "Templates/Races/CameraTemplateDefault.tx";
		
		/// <summary>
		/// Order matters, since the phases are listed in sequence; the field stays null for a mode
		/// the switch doesn't handle.
		/// </summary>
		public List<RaceManager.RacingPhase> racingPhases;

		/// <summary>
		/// Derived on each read from nbCars, so changing nbCars later changes this too; 2-car
		/// Faceoff gives true, while 1-car TickingClock or EmergencyStop gives false.
		/// </summary>
		public bool hasAICar { get => nbCars > 1; }

		public RacingModeRules(RacingProgression.RacingMode racingMode)
		{
			this.racingMode = racingMode;

			// With no default branch, an unlisted mode leaves nbCars at 0 (so hasAICar is false),
			// typeOfCar null and racingPhases null.
			switch(this.racingMode)
			{
				// Faceoff and FaceOffBoss share this branch and get identical settings.
				case RacingProgression.RacingMode.Faceoff:
				case RacingProgression.RacingMode.FaceOffBoss:
					nbCars = 2;
					typeOfCar = typeof(CarControllerBase);
					playerStartPosition = 1;
					racingPhases = new List<RaceManager.RacingPhase> { RaceManager.RacingPhase.RacingLoading,
																	RaceManager.RacingPhase.RacingStartCutScene,
																	RaceManager.RacingPhase.RacingDialog,
																	RaceManager.RacingPhase.RacingPostCutScene,
																	RaceManager.RacingPhase.RacingTapToStart,
																	RaceManager.RacingPhase.RacingGameplay,
																	RaceManager.RacingPhase.RacingEndCutScene };
					break;
				case RacingProgression.RacingMode.TickingClock:
					typeOfCar = typeof(CarControllerTickingClock);
					nbCars = 1;
					playerStartPosition = 0;
					racingPhases = new List<RaceManager.RacingPhase>{ RaceManager.RacingPhase.RacingLoading,
																	RaceManager.RacingPhase.RacingStartCutScene,
																	RaceManager.RacingPhase.RacingDialog,
																	RaceManager.RacingPhase.RacingPostCutScene,
																	RaceManager.RacingPhase.RacingTapToStart,
																	RaceManager.RacingPhase.RacingGameplay,
																	RaceManager.RacingPhase.RacingEndCutScene };
					break;
				// Derby, like StayInZone and EmergencyStop, leaves RacingTapToStart out of its
				// phases and goes straight from RacingPostCutScene to RacingGameplay.
				case RacingProgression.RacingMode.Derby:
					nbCars = 5;
					typeOfCar = typeof(CarControllerBase);
					playerStartPosition = 4;
					racingPhases = new List<RaceManager.RacingPhase>{ RaceManager.RacingPhase.RacingLoading,
																	RaceManager.RacingPhase.RacingStartCutScene,
																	RaceManager.RacingPhase.RacingDialog,
																	RaceManager.RacingPhase.RacingPostCutScene,
																	RaceManager.RacingPhase.RacingGameplay,
																	RaceManager.RacingPhase.RacingEndCutScene };
					break;
				case RacingProgression.RacingMode.CatchUp:
					nbCars = 5;
					typeOfCar = typeof(CarControllerCatchUp);
					playerStartPosition = 0;
					racingPhases = new List<RaceManager.RacingPhase>{ RaceManager.RacingPhase.RacingLoading,
																	RaceManager.RacingPhase.RacingStartCutScene,
																	RaceManager.RacingPhase.RacingDialog,
																	RaceManager.RacingPhase.RacingPostCutScene,
																	RaceManager.RacingPhase.RacingTapToStart,
																	RaceManager.RacingPhase.RacingGameplay,
																	RaceManager.RacingPhase.RacingEndCutScene };
					break;
				case RacingProgression.RacingMode.StayInZone:
					nbCars = 2;
					typeOfCar = typeof(CarControllerStayInZone);
					playerStartPosition = 1;
					minScoreToReach = 0.7f;
					racingPhases = new List<RaceManager.RacingPhase>{ RaceManager.RacingPhase.RacingLoading,
																	RaceManager.RacingPhase.RacingStartCutScene,
																	RaceManager.RacingPhase.RacingDialog,
																	RaceManager.RacingPhase.RacingPostCutScene,
																	RaceManager.RacingPhase.RacingGameplay,
																	RaceManager.RacingPhase.RacingEndCutScene };
					break;
				// DragRace is the only mode with RacingPreGameplay in its phases and the only one
				// that replaces the camera template.
				case RacingProgression.RacingMode.DragRace:
					nbCars = 2;
					typeOfCar = typeof(CarControllerDragRace);
					playerStartPosition = 0;
					racingPhases = new List<RaceManager.RacingPhase>{ RaceManager.RacingPhase.RacingLoading,
																		RaceManager.RacingPhase.RacingStartCutScene,
																		RaceManager.RacingPhase.RacingDialog,
																		RaceManager.RacingPhase.RacingPostCutScene,
																		RaceManager.RacingPhase.RacingPreGameplay,
																		RaceManager.RacingPhase.RacingGameplay,
																		RaceManager.RacingPhase.RacingEndCutScene };
					CameraTemplatePath = "Templates/Races/CameraTemplateDragRace.tx";
					break;
				case RacingProgression.RacingMode.EmergencyStop:
					nbCars = 1;
					typeOfCar = typeof(CarControllerBase);
					playerStartPosition = 0;
					racingPhases = new List<RaceManager.RacingPhase>{ RaceManager.RacingPhase.RacingLoading,
																		RaceManager.RacingPhase.RacingStartCutScene,
																		RaceManager.RacingPhase.RacingDialog,
																		RaceManager.RacingPhase.RacingPostCutScene,
																		RaceManager.RacingPhase.RacingGameplay,
																		RaceManager.RacingPhase.RacingEndCutScene };
					break;
			}
		}
	}
}
