using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// Resolves the class, event and method names that blocks hold into reflection objects, and
    /// keeps what it found until the caches are cleared.
    /// </summary>
    public class SequenceReflection
    {
        private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        public static SequenceReflection Instance { get; } = new SequenceReflection();

        private readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
        private readonly ConcurrentDictionary<string, EventInfo> events = new ConcurrentDictionary<string, EventInfo>();
        private readonly ConcurrentDictionary<string, MethodInfo> methods = new ConcurrentDictionary<string, MethodInfo>();

        /// <summary>
        /// Takes a full type name and looks in the framework first, then in every application
        /// assembly; null when no assembly has it.
        /// </summary>
        public Type GetType(string className)
        {
            return this.types.GetOrAdd(className, name => Type.GetType(name)
                ?? AssemblyManager.GetAllAssemblies().Select(assembly => assembly.GetType(name)).FirstOrDefault(type => type != null));
        }

        /// <summary>
        /// A public event, instance or static; null when the class or the event is unknown.
        /// </summary>
        public EventInfo GetEvent(string className, string eventName)
        {
            return this.events.GetOrAdd(className + "." + eventName, key => this.GetType(className)?.GetEvent(eventName, MemberFlags));
        }

        /// <summary>
        /// The first public method of that name, instance or static; null when the class or the
        /// method is unknown.
        /// </summary>
        public MethodInfo GetMethod(string className, string methodName)
        {
            return this.methods.GetOrAdd(className + "." + methodName, key => this.GetType(className)?.GetMethods(MemberFlags).FirstOrDefault(method => method.Name == methodName));
        }

        public void ClearAllCaches()
        {
            this.types.Clear();
            this.events.Clear();
            this.methods.Clear();
        }
    }
}
