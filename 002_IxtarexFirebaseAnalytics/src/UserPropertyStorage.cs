/*
 * Stores user properties in thread-safe dictionaries keyed by enum or by name. Registering again
 * under the same key replaces the earlier entry. Lookups and indexers return null when the key is
 * missing.
 */
using System.Collections.Concurrent;
using System;

namespace Ixtarex.Firebase.Analytics
{
    public class UserPropertyStorage
    {
        private ConcurrentDictionary<Enum, UserProperty> userPropertyByEnum;

        private ConcurrentDictionary<string, UserProperty> userPropertyByName;
        
        public UserPropertyStorage()
        {
            userPropertyByEnum = new ConcurrentDictionary<Enum, UserProperty>();
            userPropertyByName = new ConcurrentDictionary<string, UserProperty>();
        }

        /// <summary>
        /// Adds or replaces the entry; a repeat registration never throws.
        /// </summary>
        public void RegisterUserPropertyByEnum(UserProperty definition, Enum e)
        { userPropertyByEnum[e] = definition; }

        /// <summary>
        /// The key is the property's Name, so a property with a null name makes the dictionary
        /// throw ArgumentNullException.
        /// </summary>
        public void RegisterUserPropertyByName(UserProperty definition)
        { userPropertyByName[definition.Name] = definition; }
        
        public UserProperty? TryGetUserPropertyByEnum(Enum e)
        {
            if (userPropertyByEnum.ContainsKey(e))
            { 
                return userPropertyByEnum[e]; 
            }
            
            return null;
        }
        
        /// <summary>
        /// A null name throws ArgumentNullException from ContainsKey rather than returning null.
        /// </summary>
        public UserProperty? TryGetUserPropertyByName(string name)
        {
            if (userPropertyByName.ContainsKey(name))
            { 
                return userPropertyByName[name]; 
            }
            
            return null;
        }
        
        /// <summary>
        /// Both indexers pass through to the TryGet methods, so they return null for a missing key
        /// instead of throwing KeyNotFoundException the way a dictionary indexer would.
        /// </summary>
        public UserProperty? this[Enum e] { get { return TryGetUserPropertyByEnum(e); } }
        public UserProperty? this[string name] { get { return TryGetUserPropertyByName(name); } }
    }
}
