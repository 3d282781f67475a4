/*
 * Two attributes for fields and properties: one names a root-object source to search and says
 * whether root items are allowed, and the other holds component search flags.
 */
using System;
using System.Linq;

namespace Ixtarex.Util
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    [NonCollection]
    public class SearchAttribute : Attribute
    {
        /// <summary>
        /// The source string is stored exactly as given, and AllowRootItems stays false unless the
        /// second argument says otherwise.
        /// </summary>
        public SearchAttribute(string searchPropertySource, bool allowRootItems = false)
        {
            this.SearchPropertySource = searchPropertySource;
            this.AllowRootItems = allowRootItems;
        }

        /// <summary>
        /// Every attribute containing the word 'Source' is a root-object variable or method
        /// </summary>
        public string SearchPropertySource
        {
            get;
            private set;
        }

        public bool AllowRootItems
        {
            get;
            private set;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ComponentSearchAttribute : Attribute
    {
        /// <summary>
        /// Leaving out the argument selects ComponentSearchFlags.All.
        /// </summary>
        public ComponentSearchAttribute(ComponentSearchFlags flags = ComponentSearchFlags.All)
        {
            this.Flags = flags;
        }

        public ComponentSearchFlags Flags
        {
            get;
            private set;
        }
    }
}
