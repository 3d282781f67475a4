/*
 * Holds a DataList of Task entries and can be built empty or from a named table.
 */
using Game.Data.Generic;
using System.Threading.Tasks;

namespace Game.Data.Progression
{
    public class TaskList : Generic.DataList<Task>
    {
        public TaskList() : base()
        { }

        public TaskList(string tableName) : base(tableName)
        { }
    }
}
