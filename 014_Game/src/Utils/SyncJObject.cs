/*
 * A JObject that carries a dirty flag for syncing and reports each time it is marked dirty.
 */
namespace Game.Utils
{
    using Game.Utils.Extensions;
    using Ixtarex.Engine;
    using Newtonsoft.Json.Linq;

    public class SyncJObject : JObject, ISyncType
    {
        bool _dirty = false;

        public event SetDirtyDelegate OnSetDirty;

        /// <summary>
        /// Dirty flag.
        /// </summary>
        public bool IsDirty
        {
            get
            {                
                return _dirty;
            }
        }

        public void SetDirty(bool dirty)
        {                        
            _dirty = dirty;
            // Every SetDirty(true) raises OnSetDirty, even if the object is already dirty;
            // clearing the flag stays silent.
            if (dirty)
                OnSetDirty?.Invoke(dirty);
        }

        public SyncJObject() : base()
        {

        }

        /// <summary>
        /// Copies the content of other; the dirty flag still starts false.
        /// </summary>
        public SyncJObject(JObject other) : base(other)
        {

        }
    }
}
