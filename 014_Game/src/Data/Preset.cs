/*
 * Loads presets, each pairing an animation clip with a cinematic file, from the "Presets"
 * dictionary on first access.
 */
using Game.Components.PlayerProfile;
using Game.Data.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.Utils;
using Ixtarex.Logs;

namespace Game.Data
{
    public static class Presets
    {
        private static GameDataTableDict<string, Preset> _table;

        public static GameDataTableDict<string, Preset> Table
        {
            get
            {
                return _table ?? (_table = GameDatabase.FindDict<string, Preset>("Presets"));
            }
        }

    }

    public class Preset : BaseData, GenericElement<string>
    {
        /// <summary>
        /// Id mirrors PresetID.
        /// </summary>
        public string Id
        {
            get
            {
                return PresetID;
            }
        }

        public string PresetID { get; set; } = string.Empty;

        public string AnimClip { get; set; } = string.Empty;

        public string CinematicFile { get; set; } = string.Empty;
    }
}
