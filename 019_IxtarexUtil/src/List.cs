/*
 * Attributes for fields and properties that carry list-editing permissions and null or empty
 * allowances as flags. Each flag can be set only inside its own class, through the constructor,
 * and the code here only stores the flags for whatever later reads the attributes.
 */
using System;

namespace Ixtarex.Util
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ListAttribute : Attribute
    {
        /// <summary>
        /// All three permissions default to true, so a bare List attribute allows add, remove and
        /// move, and each one can be turned off by passing false.
        /// </summary>
        public ListAttribute(bool canAddItems = true, bool canRemoveItems = true, bool canMoveItems = true)
        {
            this.CanAddItems = canAddItems;
            this.CanRemoveItems = canRemoveItems;
            this.CanMoveItems = canMoveItems;
        }

        public bool CanAddItems
        {
            get;
            private set;
        }

        public bool CanRemoveItems
        {
            get;
            private set;
        }

        public bool CanMoveItems
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Marker with no members, so only its presence on a field or property carries meaning.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CanAddItemsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowEmptyAttribute : Attribute
    {
        /// <summary>
        /// This attribute and the two below follow the same pattern: leaving out the argument sets
        /// Allow to true.
        /// </summary>
        public AllowEmptyAttribute(bool allowEmpty = true)
        {
            this.Allow = allowEmpty;
        }

        public bool Allow
        {
            get;
            private set;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowNullAttribute : Attribute
    {
        public AllowNullAttribute(bool allowNull = true)
        {
            this.Allow = allowNull;
        }

        public bool Allow
        {
            get;
            private set;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowNullItemAttribute : Attribute
    {
        public AllowNullItemAttribute(bool allowNull = true)
        {
            this.Allow = allowNull;
        }

        public bool Allow
        {
            get;
            private set;
        }
    }
}
