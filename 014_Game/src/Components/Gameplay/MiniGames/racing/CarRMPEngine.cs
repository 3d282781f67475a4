/*
 * Simulates gear shifts and engine RPM for a racing mini-game. initGear must run first, because it
 * sets maxGear and maxRPM from the top speed. Each frame, updateGearAndRPM shifts at most one
 * gear, works out a target RPM from speed and the current gear's ratio, eases RPM toward it and
 * publishes the result as currentRPM.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Collections;

namespace Game.Components.Gameplay.MiniGames.racing
{
	class CarRMPEngine
	{
		int currentGear = 0;
		float RPM { get; set; } = 0;

		public int currentRPM { get; set; } = 0;
		public int maxRPM { get; set; } = 9000;
		
	    List<float> GearStep {get;set;} = new List<float>(){1f,50f,90f,130f,200f,250f};
		List<float> TranmissionRatio {get;set;} = new List<float>(){3.23f,1.95f,1.32f,1.03f,1.13f,0.94f};
		
		float AxleRatio = 4.06f;
		float TireDiameter = 30f;
		
		int reducedGapBetweenGear = 1000;
		float currentdt = 0f;
		float minRPM = 600f;
		int maxGear;
		/// <summary>
		/// maxGear is the last gear whose step is not above MaxSpeed. For example, with MaxSpeed
		/// 120 the steps 1, 50 and 90 pass, 130 breaks the loop, and maxGear becomes 2.
		/// </summary>
		public void initGear(float MaxSpeed)
		{
			int Idgear = 0;
			foreach(float Gear in GearStep)
			{
				if(Gear > MaxSpeed)
					break;
				else
					maxGear = Idgear;
				Idgear++;
			}
			
			maxRPM = (int)GameMath.Floor(AxleRatio * MaxSpeed * 0.6213f * TranmissionRatio[maxGear] * 336.13f / TireDiameter + (float)Math.Sin(360d) * 100f * maxGear);
		}
		public void updateGearAndRPM(float speed, float dt, bool isPlayer, bool isDrifting, bool raceFinished)
		{
			speed*=0.6213f;
			// Speed is cut by 5% only when drifting while not the player or after the race has
			// finished.
			speed = ((!isPlayer || raceFinished) && isDrifting) ? speed - 0.05f * speed  : speed;
			float expectedRPM = 0;
			
			// The upshift threshold is the current gear's step and the downshift threshold is the
			// previous gear's step, both scaled like speed.
			if(currentGear < maxGear && speed >= GearStep[currentGear]*0.6213f)
			{
				currentGear++;
				RPM -= reducedGapBetweenGear;
			}
			else if(currentGear > 0 && speed <= GearStep[currentGear - 1]*0.6213f)
			{
				currentGear--;
				RPM += reducedGapBetweenGear;
			}
			// currentdt wraps to 0 past 360 and feeds the first-gear wobble in currentRPM.
			currentdt+=dt*30f;
			currentdt = currentdt > 360 ? 0 : currentdt;
			
			expectedRPM +=  AxleRatio*speed*TranmissionRatio[currentGear]*336.13f/TireDiameter;
			
			expectedRPM = (currentGear == 0) ? (int)GameMath.Floor(expectedRPM+minRPM) : expectedRPM;
			
			// Each call closes 10% of the gap to the target, whatever dt is, then clamps the
			// result between minRPM and maxRPM.
			RPM =GameMath.Clamp(GameMath.Lerp(RPM,expectedRPM,0.1f),minRPM,maxRPM);
			currentRPM = (int)GameMath.Floor(RPM + ((currentGear == 0) ? (float)Math.Sin(currentdt) * 50f : 0 ) );
		}
	}
}
