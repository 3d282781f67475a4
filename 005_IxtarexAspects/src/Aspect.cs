using System;

namespace Ixtarex.Aspects
{
    public class Aspect
    {
        /// <summary>
        /// Empty hook body, so inserted interception calls cost only the call itself.
        /// </summary>
        public static void InvokeIntercept(MethodContext context)
        { }

        public static void InvokeIntercept()
        { }

        /// <summary>
        /// Whether the weaver keeps one aspect state per instance of the marked class.
        /// </summary>
        public enum AspectScope
        {
            Instance
        }

        /// <summary>
        /// The aspect weaver's id for a class; it carries no data at run time.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class IdAttribute : Attribute
        {
            public IdAttribute(uint id)
            { }
        }
    }
}
