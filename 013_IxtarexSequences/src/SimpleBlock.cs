/*
 * Turns a plain class, described by a SimpleBlockDefinition, into a runnable action block. At
 * construction the block gets one input per entry point and one output per possible return value.
 * It also gets a result connection per result member, and a connection and/or editable property
 * per parameter member. Run then follows a fixed order: copy the evaluated parameters into the
 * object, call the entry point named after the input that fired, and copy the result members back
 * out. The entry point's return value picks the output that runs next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    public class SimpleBlock : ActionBlock
    {
        public SimpleBlock(String name)
        {
            // Throws KeyNotFoundException if no class with this name was registered by
            // SimpleBlockDefinition.
            definition = SimpleBlockDefinition.GetDefinition(name);

            // An object is needed whenever any entry point, parameter or result is non-static;
            // Activator needs a public parameterless constructor. For an all-static class instance
            // stays null and the reflection calls ignore it.
            if(definition.NeedInstance)
                instance = Activator.CreateInstance(definition.ClassType);

            CreateConnections();
        }

        /// <summary>
        /// Uses a caller-supplied object instead of creating one, even when the definition is
        /// all-static.
        /// </summary>
        public SimpleBlock(String name, Object instance)
        {
            definition = SimpleBlockDefinition.GetDefinition(name);
            this.instance = instance;

            CreateConnections();
        }

        private void CreateConnections()
        {
            foreach (string name in definition.Entrypoints.Keys)
                AddInput(name);

            // A void entry point can only continue one way, so it gets the single output "out".
            // String or enum return types get one output per declared name.
            if (definition.ReturnType == typeof(void))
                AddOutput("out");
            else
                foreach (string name in definition.OutputNames)
                    AddOutput(name);

            foreach (string name in definition.Results.Keys)
                AddResult(name, null);

            foreach (KeyValuePair<string, FieldOrPropertyInfo> info in definition.Parameters)
            {
                // Every member in definition.Parameters was registered because it carries this
                // attribute, so index 0 exists.
                BlockParameterAttribute[] attributes = info.Value.GetCustomAttributes<BlockParameterAttribute>();

                if (!attributes[0].AllowConnection && !attributes[0].AllowImmediate)
                    throw new SequenceException(String.Format("Parameter '{0}' in simple block '{1}' doesn't allow any access.", info.Key, definition.ClassType.Name));

                Connection parameterConnection = null;
                // The immediate-value property is linked to the parameter connection when both are
                // allowed. UseConnection picks which of the two the property starts out using.
                if (attributes[0].AllowConnection)
                    parameterConnection = AddParameter(info.Key, info.Value.FieldOrPropertyType, false);
                if (attributes[0].AllowImmediate)
                    AddProperty(info.Value.FieldOrPropertyType, info.Key, parameterConnection).UseConnection = attributes[0].DefaultConnectionVisibility;
            }

            // These lookups map an entry point's return value to an output connection. Only the
            // one matching ReturnType is filled.
            voidConnection = null;
            stringConnections = null;
            enumConnections = null;

            if (definition.ReturnType == typeof(void))
            {
                voidConnection = Connections.Where(c => c.Type == ConnectionType.Output).FirstOrDefault();
            }
            else if (definition.ReturnType == typeof(String))
            {
                stringConnections = new Dictionary<string, Connection>();
                foreach (Connection conn in Connections.Where(c => c.Type == ConnectionType.Output))
                    stringConnections.Add(conn.Name, conn);
            }
            else if (definition.ReturnType.IsEnum)
            {
                enumConnections = new Dictionary<int, Connection>();
                foreach (Connection conn in Connections.Where(c => c.Type == ConnectionType.Output))
                {
                    // Each output connection's name is matched to its position among the enum
                    // names, and the enum value at that position becomes the key. For enum { Ok =
                    // 1, Fail = 5 }, "Fail" is at index 1, so return value 5 selects the "Fail"
                    // output.
                    Array enumItems = Enum.GetValues(definition.ReturnType);
                    String[] enumNames = Enum.GetNames(definition.ReturnType);

                    int i = 0;
                    foreach (String name in enumNames)
                    {
                        if (name == conn.Name)
                            break;

                        i++;
                    }

                    enumConnections.Add((int)enumItems.GetValue(i), conn);
                }
            }
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // Parameters must be written before the call and results read after it; the object's
            // members are the only channel between the block and the class.
            SetParameters(context);
            // Input connections were created from entry point names, so the input's name selects
            // the method to call.
            InvokeEntrypoint(input.Name, context, result);
            SetResults(context);
        }

        private void SetParameters(IScriptContext context)
        {
            // Only properties whose names match a parameter member are copied. Each is evaluated
            // in the current context, so a property that uses its connection reads the linked
            // value.
            foreach(SequenceProperty property in Properties)
            {
                FieldOrPropertyInfo info = definition.GetParameter(property.Name);
                if(info != null)
                    info.SetValue(instance, property.Evaluate(context));
            }

            // A parameter that allows a connection but no immediate value has no property, so its
            // linked value is written from the parameter connection itself.
            foreach (Connection parameterConnection in GetParameterConnections().Where(c => GetProperty(c.Name) == null && (c.Connected || c.IsPublic)))
            {
                FieldOrPropertyInfo info = definition.GetParameter(parameterConnection.Name);
                if (info != null)
                    info.SetValue(instance, parameterConnection.GetValue(context));
            }
        }

        private void SetResults(IScriptContext context)
        {
            foreach (Connection resultConnection in Connections.Where(c => c.Type == ConnectionType.Result))
            {
                FieldOrPropertyInfo info = definition.GetResult(resultConnection.Name);
                if (info != null)
                {
                    // Every result member is read after each run, whichever entry point ran.
                    object resultValue = info.GetValue(instance);
                    resultConnection.SetValue(resultValue, context);
                }
            }
        }
        
        private void InvokeEntrypoint(String entryPointName, IScriptContext context, RunResult result)
        {
            var method = definition.GetEntrypoint(entryPointName);
            if (method != null)
            {
                object ret = null;
                // SimpleBlockDefinition only accepts entry points with no parameters or a single
                // IScriptContext parameter, so the context is passed when one parameter is
                // declared.
                if (method.GetParameters().Length == 1)
                    ret = method.Invoke(instance, new[] { context });
                else if(method.GetParameters().Length == 0)
                    ret = method.Invoke(instance, null);
                else
                    throw new SequenceException("Invalid entrypoint parameter count");

                Connection outCon = null;

                if (definition.ReturnType == typeof(void))
                    outCon = voidConnection;
                else if (definition.ReturnType == typeof(String))
                    outCon = stringConnections[(String)ret];
                else if (definition.ReturnType.IsEnum)
                    outCon = enumConnections[(int)ret];

                if (outCon == null)
                    throw new SequenceException("Error while invoking block");
                else
                    result.Set(outCon);
            }
            else
                throw new SequenceException("Error while invoking block");
        }

        public Type ClassType
        {
            get { return definition.ClassType; }
        }

        private Object instance;
        private SimpleBlockDefinition definition;
        
        private Connection voidConnection;
        private Dictionary<string, Connection> stringConnections;
        private Dictionary<int, Connection> enumConnections;
    }
}
