/*
 * Hands out module and pattern tables by name, creating a table on its first request and storing
 * it in a static dictionary, so every later request with the same name gets the same instance.
 */
using System.Collections.Generic;
using Game.Data;
using Game.Data.Generic;

namespace Game.Data.Misc 
{
    public static class GroundDecorations
    {
        static Dictionary<string, GroundDecorationModuleTable> s_modulesTables = new Dictionary<string, GroundDecorationModuleTable>();
        static Dictionary<string, GroundDecorationPatternTable> s_patternsTables = new Dictionary<string, GroundDecorationPatternTable>();

        // Get table of modules for given id (value where decoration is being used).
        static public GroundDecorationModuleTable GetModulesTable(string tableName)
        {
            // A null name cannot be a dictionary key, so it gets the shared empty table, which is
            // never stored.
            if (tableName == null) return GroundDecorationModuleTable.Empty;
            if (!s_modulesTables.TryGetValue(tableName, out GroundDecorationModuleTable result)) 
            {
                s_modulesTables.Add(tableName, result = new GroundDecorationModuleTable(tableName));
            }
            return result;
        }

        // Get table of patterns for given id (value where decoration is being used).
        static public GroundDecorationPatternTable GetPatternsTable(string tableName) 
        {
            // Same lookup-or-create rule as for module tables, but in a separate dictionary, so
            // one name can own both a module table and a pattern table.
            if (tableName == null) return GroundDecorationPatternTable.Empty;
            if (!s_patternsTables.TryGetValue(tableName, out GroundDecorationPatternTable result)) 
            {
                s_patternsTables.Add(tableName, result = new GroundDecorationPatternTable(tableName));
            }
            return result;
        }
    }
}
