using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using System;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Attribute used to mark a sprite contained in a control prefab together with the function that creates it
    /// </summary>
    public class UISpriteAttribute : Attribute
    {
        /// <summary>
        /// This is null when the named member does not hold a Func&lt;DisplayObject&gt;.
        /// </summary>
        public Func<DisplayObject> Create;
        /// <summary>
        /// A value of -1 means no child index is given.
        /// </summary>
        public int ChildIndex { get; set; } = -1;
        
        /// <summary>
        /// Fetches the function that creates the DisplayObject from a public static field or property of the passed class
        /// </summary>
        /// <param name="callerFunction">Name of the public static field or property holding the function that creates the DisplayObject</param>
        /// <param name="callerType">The type containing that field or property</param>
        public UISpriteAttribute(string callerFunction, Type callerType)
        {
            // The member must be public and static, because it is read with a null instance.
            var fieldOrProp = MoreReflection.GetFieldOrProperty(callerType, callerFunction, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            Create = fieldOrProp.GetValue(null) as Func<DisplayObject>;
        }
    }
}
