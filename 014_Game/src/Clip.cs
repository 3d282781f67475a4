/*
 * Contract for a timed motion that advances by elapsed time, optionally reversed, and seeks by
 * progress.
 */
using System;

namespace Game
{
    namespace Motion
    {
        public interface Clip
        {
            TimeSpan duration { get; }
            bool Play(TimeSpan dt, bool reverse = false);
            void Seek(float progress);
        }
    }
}
