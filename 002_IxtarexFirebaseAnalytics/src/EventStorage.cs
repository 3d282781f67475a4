/*
 * Stores registered event definitions and parameters in thread-safe dictionaries, each reachable
 * by an enum key or by name. Registering again under the same key replaces the earlier entry. Each
 * TryGet method returns null for a missing key.
 */
using System.Collections.Concurrent;
using System;

namespace Ixtarex.Firebase.Analytics
{
    public class EventStorage
    {
        /// <summary>
        /// Enum keys compare by enum type as well as by value, so members of two different enums
        /// that share a number stay separate entries.
        /// </summary>
        private ConcurrentDictionary<Enum, EventDefinition> eventByEnum;

        private ConcurrentDictionary<string, EventDefinition> eventByName;

        private ConcurrentDictionary<Enum, EventParameter> parameterByEnum;
        
        private ConcurrentDictionary<string, EventParameter> parameterByName;

        public EventStorage()
        {
            eventByEnum = new ConcurrentDictionary<Enum, EventDefinition>();
            eventByName = new ConcurrentDictionary<string, EventDefinition>();
            parameterByEnum = new ConcurrentDictionary<Enum, EventParameter>();
            parameterByName = new ConcurrentDictionary<string, EventParameter>();
        }

        /// <summary>
        /// The indexer assignment adds the entry or replaces an existing one, so re-registering an
        /// enum value never throws.
        /// </summary>
        public void RegisterEventByEnum(EventDefinition definition, Enum e)
        { eventByEnum[e] = definition; }

        /// <summary>
        /// The key is the definition's Name, so a definition with a null name makes
        /// ConcurrentDictionary throw ArgumentNullException.
        /// </summary>
        public void RegisterEventByName(EventDefinition definition)
        { eventByName[definition.Name] = definition; }
        
        public void RegisterPamameterByEnum(EventParameter parameter, Enum e)
        { parameterByEnum[e] = parameter; }

        public void RegisterPamameterByName(EventParameter parameter)
        { parameterByName[parameter.Name] = parameter; }

        /// <summary>
        /// The result is nullable because EventDefinition is a struct: null means "not registered"
        /// rather than a default-valued definition.
        /// </summary>
        public EventDefinition? TryGetDefinitionByEnum(Enum e)
        {
            if (eventByEnum.ContainsKey(e))
            { 
                return eventByEnum[e]; 
            }

            return null;
        }
        
        /// <summary>
        /// A null name throws ArgumentNullException from ContainsKey instead of returning null.
        /// </summary>
        public EventDefinition? TryGetDefinitionByName(string name)
        {
            if (eventByName.ContainsKey(name))
            { 
                return eventByName[name]; 
            }
            
            return null;
        }
        
        public EventParameter? TryGetParameterByEnum(Enum e)
        {
            if (parameterByEnum.ContainsKey(e))
            { 
                return parameterByEnum[e]; 
            }
            
            return null;
        }
        
        /// <summary>
        /// Parameters are looked up by the same Name the Register call used as the key.
        /// </summary>
        public EventParameter? TryGetParameterByName(string name)
        {
            if (parameterByName.ContainsKey(name))
            { 
                return parameterByName[name]; 
            }
            
            return null;
        }
    }
}
