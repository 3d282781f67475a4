/*
 * Holds the nested event-argument classes and enums of the partial CarControllerBase. The classes
 * carry turn warnings, strip warnings, turn quality ratings, path completion results and suggested
 * driver actions, and each one only copies its constructor arguments into public fields. The enums
 * name surface kinds and travel modes.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Components.Gameplay.MiniGames;
using Game.Components.Gameplay.Camera;
using Ixtarex.Templates;
using BezierSolution;
using Game.Utils.Extensions;
using Game.Data;

namespace Game.Components.Gameplay.MiniGames.racing
{
	public partial class CarControllerBase : Component, IFastAccess
	{
		public class WarningTurnEventArgs : EventArgs
		{
			/// <summary>
			/// Distance passed in by the raiser as a whole number, with no conversion done here.
			/// </summary>
			public int MeterDistance;

			public WarningTurnEventArgs(int meterDistance)
			{
				MeterDistance = meterDistance;
			}
		}
		public class WarningStripEventArgs : EventArgs
		{
			public bool Active;

			public WarningStripEventArgs(bool active)
			{
				Active = active;
			}
		}

		public class PerfectTurnEventArgs : EventArgs
		{
			/// <summary>
			/// Grades a turn as perfect, good or bad; PerfectTurnIndex says which turn the grade
			/// belongs to.
			/// </summary>
			public enum perfectTurn
			{
				perfect,
				good,
				bad
			}

			public perfectTurn State;
			/// <summary>
			/// The default of 0 is always replaced by the constructor argument.
			/// </summary>
			public int PerfectTurnIndex = 0;

			public PerfectTurnEventArgs(perfectTurn state, int perfectTurnIndex)
			{
				State = state;
				PerfectTurnIndex = perfectTurnIndex;
			}
		}

		public enum SurfaceType
		{
			Road,
			Border,
			Grass,
		}

		public class PathCompletedEventArgs : EventArgs
		{
			public float TimeInMilliseconds;
			public float TotalTimeInMilliseconds;
			public float BestLap;
			public int Position;
			public bool hasWin = false;
			public RacingModeRules racingModeRules;
			public int CurrentLap;
			/// <summary>
			/// Holds the caller's list reference as given; the constructor does not copy it.
			/// </summary>
			public List<float> AIsTotalTimeInMilliseconds;

			/// <summary>
			/// Arguments are ordered differently from the fields: currentLap comes before position,
			/// so callers must pass them in that order.
			/// </summary>
			public PathCompletedEventArgs(float timeInMilliseconds, float totalTimeInMilliseconds, float bestLap, int currentLap, int position, List<float> aIsTotalTimeInMilliseconds, bool hasWin, RacingModeRules racingModeRules)
			{
				Position = position;
				TimeInMilliseconds = timeInMilliseconds;
				CurrentLap = currentLap;
				BestLap = bestLap;
				TotalTimeInMilliseconds = totalTimeInMilliseconds;
				AIsTotalTimeInMilliseconds = aIsTotalTimeInMilliseconds;
				this.hasWin = hasWin;
				this.racingModeRules = racingModeRules;
			}
		}

		public class ActionNeededEventArgs : EventArgs
		{
			public enum Action
			{
				Nothing,
				Accelerate,
				Brake,
				SlowDown
			}

			public Action action;

			public ActionNeededEventArgs(Action action)
			{
				this.action = action;
			}
		}

		public enum TravelMode { Once, Loop, PingPong }
	}
}
