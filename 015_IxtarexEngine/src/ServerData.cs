/*
 * Wraps an integer ID that keys a value held in the world's synchronization cache, so the payload
 * lives in the shared CachedServerData map rather than in this object. IDs come from a static
 * counter unless one is passed in, and an ID of -1 marks an empty handle.
 */
using Newtonsoft.Json.Linq;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
    public static class ServerExtensions
    {
        public static ServerComponent GetServer(this World world)
        {
            return world.GetGlobalComponent<ServerComponent>();
        }
    }


    public class ServerData
    {
        World World;

        /// <summary>
        /// Shared by all worlds: each auto-numbered constructor takes the current value and then
        /// advances it, so the first gets 0 and the next gets 1.
        /// </summary>
        static int globalId;

        public int ID = -1;

        /// <summary>
        /// Leaves ID at -1 and World null, so IsNull is true.
        /// </summary>
        public ServerData() { }

        public ServerData(World world)
        {
            this.World = world;

            ID = globalId;
            globalId++;
        }

        public ServerData(World world, object data)
        {
            this.World = world;

            ID = globalId;
            globalId++;

            Data = data;
        }

        public ServerData(World world, object data, int ID)
        {
            this.World = world;

            this.ID = ID;

            Data = data;
        }

        public ServerData(World world, int id)
        {
            this.World = world;

            ID = id;
        }

        public void DeleteCachedData()
        {
            World.GetSynchronization().CachedServerData.Remove(ID);
        }

        public bool IsNull
        {
            get { return ID == -1; }
        }

        public object Data
        {
            get
            {
                return World.GetSynchronization().CachedServerData[ID];
            }
            set
            {
                World.GetSynchronization().CachedServerData[ID] = value;
            }
        }
    }
}
