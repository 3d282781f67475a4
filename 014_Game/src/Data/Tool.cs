/*
 * A tool row with an id and a visual path; ToString gives "Tool:" followed by the id.
 */
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public class Tool : NamedData, GenericElement<string>
    {
        public string ID { get; set; } = string.Empty;
        public string Id => ID;

        public string VisualPath { get; set; } = string.Empty;

        public override string ToString()
        {
            return "Tool:" + Id;
        }
    }
}
