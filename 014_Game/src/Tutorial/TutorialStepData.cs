/*
 * Records the start and end times of a tutorial step, treating equal times as not yet stopped.
 */
using System;

namespace Game.Tutorial
{
   /// <summary>
   /// As a struct, Start and Stop change only the copy they are called on, so a copy taken from a
   /// list or property keeps the old times.
   /// </summary>
   public struct TutorialStepData
    {
        internal TutorialStepData(string name)
        {
            id = name;
            startTime = endTime = DateTime.MinValue;
        }

        public override string ToString()
        {
            return id;
        }

        /// <summary>
        /// Calling this again before Stop restarts the clock. After Stop it does nothing.
        /// </summary>
        internal void Start()
        {
            if (startTime == endTime)
            {
                startTime = endTime = Utils.ServerTime.Now;
            }
        }

        internal void Stop()
        {
            if (startTime == endTime)
            {
                endTime = Utils.ServerTime.Now;
            }
        }

        internal bool Started => startTime != DateTime.MinValue;
        internal bool Done => Started && endTime != startTime;

        internal string id;
        internal DateTime startTime;
        internal DateTime endTime;
    }
}
