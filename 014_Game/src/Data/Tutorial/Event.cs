/*
 * Tutorial event row whose Id and ID both return EventID. It carries no other data.
 */
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic;

namespace Game.Data.Tutorial
{
    public class Event
        : BaseData
        , GenericElement<string>
    {
        public string Id { get { return EventID; } }
        public string ID { get { return EventID; } }
        public string EventID { get; set; } = string.Empty;
    }
}
