/*
 * Resolves a type from a short or full name and caches the outcome per name, including failures
 * stored as null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixtarex.Engine
{
    static public class TypeUtil
    {
        static Dictionary<string, Type> typesCache = new Dictionary<string, Type>();

        /// <summary>
        /// Devuelve el tipo con el nombre del parámetro buscando en ComponentAssemblies.
        /// </summary>
        /// <param name="typeName">Nombre del tipo a buscar</param>
        /// <returns>El tipo encontrado.</returns>
        static public Type GetType(string typeName)
        {
            Type type;

            if (typesCache.TryGetValue(typeName, out type))
            {
                return type;
            }

            // Search assembly
            type = Type.GetType("Ixtarex.Engine." + typeName);
            // Candidates are tried in order: Ixtarex.Engine.name, Ixtarex.name, and the bare name
            // through Type.GetType, which searches the calling assembly and the core library. Then
            // each game assembly is tried with Game.name and the bare name, stopping at the first
            // hit. For example, "Transform" resolves to Ixtarex.Engine.Transform before any game
            // type of that name.
            if (type == null)
            {
                type = Type.GetType("Ixtarex." + typeName);
                if (type == null)
                {
                    type = Type.GetType(typeName);
                    if(type == null)
                    {
                        foreach (Assembly assembly in ComponentAssemblies.GameAssemblies)
                        {
                            type = assembly.GetType("Game." + typeName);
                            if (type == null)
                            {
                                type = assembly.GetType(typeName);
                            }
                            if (type != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // A null result is cached too, so a name that failed once returns null later without
            // searching again.
            typesCache[typeName] = type;

            return type;
        }
    }
}
