using System.Collections.Concurrent;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Values kept in memory for as long as the world's components live; nothing is saved.
    /// Created on first access.
    /// </summary>
    [ComponentSystem(ComponentSystemCreationMode.Accessed)]
    [Component("System/Temporary Cache", true)]
    public class TemporaryCacheComponent : Component
    {
        private readonly ConcurrentDictionary<string, object> data = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// The value set under the key, or defaultValue when none was.
        /// </summary>
        public T GetData<T>(string key, T defaultValue = default(T))
        {
            object value;
            return data.TryGetValue(key, out value) ? (T)value : defaultValue;
        }

        public void SetData<T>(string key, T value)
        {
            data[key] = value;
        }
    }
}
