/*
 * Holds the list of level file paths and derives a level's short name from its path.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;
using System.Collections.Generic;
using System.IO;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode]
    [Component("Game Definition/Levels")]
    public class LevelsComponent : Component
    {
        [FileName("Level", "*.level")]
        public List<string> Levels { get; set; }

        /// <summary>
        /// Strips directory and extension, e.g. "maps/intro.level" gives "intro"; i must be a valid
        /// index into Levels.
        /// </summary>
        public string GetLevelName(int i)
        {
            return System.IO.Path.GetFileNameWithoutExtension(Levels[i]);
        }
    }
}
