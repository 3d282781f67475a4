using System;
using Ixtarex.Engine;

namespace Ixtarex.Engine
{   /// <summary>
    /// Provides a timer tool attached to game scene for fetching the time of the scene.
    /// </summary>
    /// <remarks>
    /// Can measure the time from when the timer starts (set the starting time with <see cref="StartTimer"/>
    /// regardless of when the timer was instantiated).
    /// </remarks>
    public class SceneTimer
    {
        World world;
        bool started;
        Time startTime;

        /// <summary>
        /// Scene timer constructor. This creates a tie to the <see cref="World"/> and uses the scene total time to measure the level time.
        /// </summary>
        public SceneTimer(World currentScene)
        {
            this.world = currentScene;
        }

        /// <summary>
        /// Represents the event handler when the timer is stopped
        /// </summary>
        private event EventHandler TimeStoppedEvent;

        #region Get/Set Propreties
        /// <summary>
        /// The started state True if the timer started measuring the time, False if the timer is stopped
        /// </summary>
        /// <seealso cref="StartTimer()"/>
        /// <seealso cref="StopTimer()"/>
        public bool Started
        {
            get { return started; }
            private set { started = value; }
        }
        #endregion
        #region Actions
        /// <summary>
        /// Start the timer and set the state
        /// </summary>
        public void StartTimer()
        {
            // The start is taken from the world's total time, so scene time before this call is
            // not counted.
            startTime = world.TotalTime;
            Started = true;
        }

        /// <summary>
        /// Stop the timer, set the started state to False and called the <see cref="TimeStoppedEvent"/> to notify the subscribers that the timer has stopped
        /// </summary>
        public void StopTimer()
        {
            // Stopping does not freeze the time: CurrentTime keeps following the world's time
            // after this call.
            Started = false;
            TimeStoppedEvent?.Invoke(this, new EventArgs());
        }
        #endregion

        /// <summary>
        /// The current time of the timer measured from the start when <see cref="StartTimer"/> was called
        /// </summary>
        public Time CurrentTime
        {
            get
            {
                // Before StartTimer is called, the start time is the default value, so this
                // returns the world's full total time.
                return world.TotalTime - startTime;
            }
        }

    }
}
