/*
 * Builds and holds, for the whole process, a description of every plain class marked as a sequence
 * block. The static constructor scans all assemblies known to AssemblyManager once, on first use
 * of the type. For each class it collects entry point methods, parameter members and result
 * members by their attributes, and rejects classes that break the rules. SimpleBlock later reads a
 * definition by name to create its connections and to call the class through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    public class SimpleBlockDefinition
    {
        private static Dictionary<string, SimpleBlockDefinition> definitions;

        /// <summary>
        /// Runs once, on first use of the type. An exception thrown here surfaces as
        /// TypeInitializationException, and the type then stays unusable for the rest of the
        /// process.
        /// </summary>
        static SimpleBlockDefinition()
        {
            definitions = new Dictionary<string, SimpleBlockDefinition>();
            foreach (Assembly assembly in AssemblyManager.GetAllAssemblies())
                CreateAssemblyDefinitions(assembly);
        }

        private static void CreateAssemblyDefinitions(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                bool isSequenceType = type.GetCustomAttributes(typeof(SequenceBlockAttribute), true).Length != 0;

                // Block subclasses are skipped even when they carry the attribute; only plain
                // classes get a definition here.
                if (!typeof(Block).IsAssignableFrom(type) && isSequenceType)
                {
                    String name = type.Name;
                    // Example: a class RandomBlock is registered as "Random", unless its attribute
                    // gives a Name, which wins.
                    if (name.EndsWith("Block"))
                        name = name.Substring(0, name.Length - 5); // Remove "Block suffix"

                    SequenceBlockAttribute att = (SequenceBlockAttribute)type.GetCustomAttributes(typeof(SequenceBlockAttribute), true).FirstOrDefault();
                    if (att != null && att.Name != null)
                        name = att.Name;

                    SimpleBlockDefinition def = new SimpleBlockDefinition(name, type);
                    // Two classes that end up with the same name make Add throw ArgumentException.
                    definitions.Add(name, def);
                }
            }
        }

        public SimpleBlockDefinition(String name, Type type)
        {
            Name = name;
            ClassType = type;
            Entrypoints = new Dictionary<string, MethodInfo>();
            Parameters = new Dictionary<string, FieldOrPropertyInfo>();
            Results = new Dictionary<string, FieldOrPropertyInfo>();
            NeedInstance = false;

            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            var members = type.GetFieldsOrProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);

            foreach (var method in methods)
            {
                var att = method.GetCustomAttributes(typeof(BlockEntryAttribute), true).OfType<BlockEntryAttribute>().FirstOrDefault();
                var parameters = method.GetParameters();

                // Only methods with no parameters or exactly one IScriptContext parameter can be
                // entry points; SimpleBlock.InvokeEntrypoint relies on this.
                bool isValidEntrypoint = parameters.Length == 0 || (parameters.Length == 1 && parameters[0].ParameterType == typeof(IScriptContext));

                if (att != null)
                {
                    if (!isValidEntrypoint)
                        throw new SequenceException("Invalid entrypoint parameters");

                    if (!method.IsStatic)
                        NeedInstance = true;

                    // The attribute's name, or else the method name, becomes both the dictionary
                    // key and the name of the block's input connection.
                    Entrypoints.Add(att.Name == null ? method.Name : att.Name, method);
                }
            }

            if (!Entrypoints.Any())
                throw new SequenceException(String.Format("No entry point found in class block '{0}'", type.Name));

            // The shared return type decides how outputs are created and chosen: void gives one
            // "out", an enum gives its names, and a string needs a [BlockOutputs] list.
            ReturnType = Entrypoints.Values.First().ReturnType;
            if (!Entrypoints.Values.All(m => m.ReturnType == ReturnType))
                throw new SequenceException(String.Format("All entry points must have same return type in class block '{0}'", type.Name));

            if (!(ReturnType == typeof(void) || ReturnType == typeof(String) || ReturnType.IsEnum))
                throw new SequenceException(String.Format("Invalid entry point return type '{0}' in class block '{1}'. ", ReturnType.Name, type.Name));

            if (ReturnType.IsEnum)
            {
                OutputNames = Enum.GetNames(ReturnType);
            }
            else if (ReturnType == typeof(String))
            {
                var atts = (BlockOutputsAttribute[])type.GetCustomAttributes(typeof(BlockOutputsAttribute), true);

                if (atts.Length == 0)
                    throw new SequenceException(String.Format("Class '{0}' has string as entrypoint return type without declared [BlockOutputs].", type.Name));

                // Several BlockOutputs attributes are merged in order, e.g. ["A","B"] and ["C"]
                // give A, B, C.
                String[] outputNames = atts.SelectMany(o => o.OutputNames).ToArray();

                if (outputNames.Length == 0)
                    throw new SequenceException(String.Format("Class '{0}' has BlockOutputs without block names", type.Name));

                OutputNames = outputNames;
            }


            // A member can be both a parameter and a result when it carries both attributes.
            foreach (var member in members)
            {
                var att = member.GetCustomAttribute<BlockParameterAttribute>();
                var resAtt = member.GetCustomAttribute<BlockResultAttribute>();

                if (att != null)
                {
                    if (!member.IsStatic)
                        NeedInstance = true;

                    Parameters.Add(att.Name == null ? member.Name : att.Name, member);
                }
                if (resAtt != null)
                {
                    if (!member.IsStatic)
                        NeedInstance = true;

                    Results.Add(resAtt.Name == null ? member.Name : resAtt.Name, member);
                }
            }
        }


        public static SimpleBlockDefinition GetDefinition(String name)
        {
            // Throws KeyNotFoundException for an unknown name; the Get* lookups below return null
            // instead.
            return definitions[name];
        }

        public bool NeedInstance { get; private set; }
        public Type ReturnType { get; private set; }
        public Type ClassType { get; private set; }

        public FieldOrPropertyInfo GetParameter(String name)
        {
            if (!Parameters.ContainsKey(name))
                return null;
            return Parameters[name];
        }

        public FieldOrPropertyInfo GetResult(String name)
        {
            if (!Results.ContainsKey(name))
                return null;
            return Results[name];
        }

        public MethodInfo GetEntrypoint(String name)
        {
            if (!Entrypoints.ContainsKey(name))
                return null;
            return Entrypoints[name];
        }

        public String Name { get; private set; }
        public Dictionary<string, MethodInfo> Entrypoints { get; private set; }
        public Dictionary<string, FieldOrPropertyInfo> Parameters { get; private set; }
        public Dictionary<string, FieldOrPropertyInfo> Results { get; private set; }
        public IEnumerable<String> OutputNames { get; private set; }

        /// <summary>
        /// Returns the shared static collection, the same for every instance.
        /// </summary>
        public IEnumerable<SimpleBlockDefinition> Definitions
        {
            get { return definitions.Values; }
        }
    }
}
