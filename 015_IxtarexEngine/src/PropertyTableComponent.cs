namespace Ixtarex.Engine
{
    /// <summary>
    /// Holds one table of a database file, named by DatabasePath and TableName.
    /// </summary>
    [Component("System/Property Table", true)]
    public class PropertyTableComponent : Component
    {
        public string DatabasePath { get; set; }

        public string TableName { get; set; }

        /// <summary>
        /// The table as last refreshed; null when the database holds no such table.
        /// </summary>
        public Database.Table Table { get; private set; }

        /// <summary>
        /// Takes the table again from the database, reading the file anew if the engine reported
        /// it changed.
        /// </summary>
        protected void RefreshTable()
        {
            Database.Table table = null;
            Database.GetDatabase(DatabasePath, true).Tables.TryGetValue(TableName, out table);
            Table = table;
        }
    }
}
