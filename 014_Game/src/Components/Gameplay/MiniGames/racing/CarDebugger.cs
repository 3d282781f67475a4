/*
 * Gathers per-sample car telemetry in memory and writes it out as a CSV file on request.
 */
using Game.Utils;
using System.Collections.Generic;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public class CarDebugger
    {
        /// <summary>
        /// One telemetry sample row, with the speed, gear, RPM, acceleration and three difference
        /// values.
        /// </summary>
        public class carInfo
        {
            public float Speed { get; set; }
            public int Gear { get; set; }
            public float RPM { get; set; }
            public float Acceleration { get; set; }
            public float DistanceDif { get; set; }
            public float ProgressDif { get; set; }
            public float MoveDif { get; set; }

            public carInfo(float speed, int gear, float rPM, float acceleration, float distanceDif, float progressDif, float moveDif)
            {
                Speed = speed;
                Gear = gear;
                RPM = rPM;
                Acceleration = acceleration;
                DistanceDif = distanceDif;
                ProgressDif = progressDif;
                MoveDif = moveDif;
            }
        }
        /// <summary>
        /// Samples stay in the order they were added until Clear is called.
        /// </summary>
        private List<carInfo> _carInfos = new List<carInfo>();

        public void AddInfo(carInfo carinfo)
        {
            _carInfos.Add(carinfo);
        }

        public void Clear()
        {
            _carInfos.Clear();
        }
        public void saveToFile()
        {
            // Writes every sample collected so far to "carStat.csv" through FileStore.ToCSV and
            // does not clear the list.
            FileStore.ToCSV(_carInfos, "carStat.csv");
        }
    }
}
