/*
 * Decoration modules are data rows that each carry a template path; a module table is a named list
 * of them, with a shared empty instance for callers that have no table.
 */
using Game.Data.Generic;


namespace Game.Data.Misc 
{
    public class GroundDecorationModule : BaseData
    {
        public string TemplatePath { get; set; }

        public override string ToString() => base.ToString() + " TX=\"" + TemplatePath + "\"";
    }

    public class GroundDecorationModuleTable : DataList<GroundDecorationModule>
    {
        public GroundDecorationModuleTable() { }
        public GroundDecorationModuleTable(string tableName) : base(tableName) { }

        #region Static

        public static readonly GroundDecorationModuleTable Empty = new GroundDecorationModuleTable();

        #endregion
    }
}
