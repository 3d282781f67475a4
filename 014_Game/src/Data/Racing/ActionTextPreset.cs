/*
 * Defines one row of a keyed table of action text presets, holding a localization key and menu and
 * glow colour strings, with a static accessor that fetches the table from the game database.
 */
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Racing
{
    public class ActionTextPresets
    {
        static Utils.GameDataTableDict<string, ActionTextPreset> _table;
        /// <summary>
        /// The dictionary is looked up by the row type's name on first read and cached; if the
        /// lookup returns null, the next read tries again.
        /// </summary>
        public static Utils.GameDataTableDict<string, ActionTextPreset> Table => _table ?? (_table = Utils.GameDatabase.FindDict<string, ActionTextPreset>(nameof(ActionTextPreset)));
    }
    public class ActionTextPreset : BaseData, GenericElement<string>
    {
        public string Id => ID;
        public string ID { get; set; } = string.Empty;
        public string LocalizationID { get; set; } = string.Empty;
        public string MenuColor { get; set; } = string.Empty;
        public string GlowColor { get; set; } = string.Empty;
    }
}
