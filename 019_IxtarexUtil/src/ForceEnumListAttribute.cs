/*
 * Attribute for fields and properties that stores one ViewTypes choice (Auto, DropDown or Radio),
 * set only by its constructor.
 */
using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Forces a certain view on an enum
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ForceEnumListAttribute : Attribute
    {
		/// <summary>
		/// Auto is the first member, so it is the value of an unassigned ViewTypes.
		/// </summary>
		public enum ViewTypes
		{
            Auto,
			DropDown,
			Radio
		}

        public ForceEnumListAttribute(ViewTypes type)
        {
            this.ViewType = type;
        }

        public ViewTypes ViewType
        {
            get;
            private set;
        }
    }
}
