using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// A named value of a block. It is either a [BlockProperty] member of the block, or a value of
    /// its own that a parameter connection of the same name can supply instead.
    /// </summary>
    public class SequenceProperty
    {
        private readonly FieldOrPropertyInfo member;
        private readonly Block block;
        private object immediateValue;
        private object defaultValue;

        /// <summary>
        /// Property backed by a member of the block; its value is the member's value.
        /// </summary>
        public SequenceProperty(FieldOrPropertyInfo member, string name, Type type, Block block, string description, int order, bool serializable, bool hideInPropertyGrid)
            : this(type, name, null, block, description, order)
        {
            this.member = member;
            this.Serializable = serializable;
            this.HideInPropertyGrid = hideInPropertyGrid;
        }

        /// <summary>
        /// Property holding its own value; with a connection, the connection is used while it is
        /// linked or public.
        /// </summary>
        public SequenceProperty(Type type, string name, Connection connection, Block block = null, string description = "", int order = -1)
        {
            this.PropertyType = type;
            this.Name = name;
            this.Connection = connection;
            this.block = block;
            this.Description = description;
            this.Order = order;
            this.Serializable = true;
            this.UseConnection = connection != null;

            // Value types start at their default, e.g. 0 for an int; nullable and reference
            // types start at null.
            this.defaultValue = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            this.immediateValue = this.defaultValue;
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public string Description { get; private set; }
        public int Order { get; private set; }
        public bool Serializable { get; private set; }
        public bool HideInPropertyGrid { get; private set; }

        public Connection Connection { get; private set; }

        /// <summary>
        /// When false, the immediate value is used even if the connection is linked.
        /// </summary>
        public bool UseConnection { get; set; }

        public object ImmediateValue
        {
            get { return this.member != null ? this.member.GetValue(this.block) : this.immediateValue; }
            set
            {
                if (this.member != null)
                {
                    this.member.SetValue(this.block, value);
                }
                else
                {
                    this.immediateValue = value;
                }
            }
        }

        public object DefaultValue
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; }
        }

        public bool IsDefaultValue()
        {
            return object.Equals(this.ImmediateValue, this.DefaultValue);
        }

        /// <summary>
        /// The connection's value, converted to the property type, while the connection is in use
        /// and linked or public; the immediate value otherwise.
        /// </summary>
        public object Evaluate(IScriptContext context)
        {
            if (this.UseConnection && this.Connection != null && (this.Connection.Connected || this.Connection.IsPublic))
            {
                return ConvertTo(this.Connection.GetValue(context), this.PropertyType);
            }

            return this.ImmediateValue;
        }

        /// <summary>
        /// Reads a value from its saved text, invariant culture. Empty lists are saved as null and
        /// come back empty; lists of strings are saved joined by commas.
        /// </summary>
        public static object ParseAs(Type type, string value)
        {
            Type valueType = Nullable.GetUnderlyingType(type) ?? type;
            bool isStringList = typeof(IEnumerable<string>).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(List<string>));

            if (value == null || (value.Length == 0 && valueType != type))
            {
                if (isStringList)
                {
                    return new List<string>();
                }

                return valueType == type && type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (type == typeof(string))
            {
                return value;
            }

            if (isStringList)
            {
                return value.Split(',').ToList();
            }

            if (typeof(CustomField).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type, value);
            }

            if (valueType.IsEnum)
            {
                return Enum.Parse(valueType, value);
            }

            return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            Type valueType = Nullable.GetUnderlyingType(type) ?? type;

            if (valueType.IsEnum)
            {
                return value is string ? Enum.Parse(valueType, (string)value) : Enum.ToObject(valueType, value);
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(valueType))
            {
                return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            }

            return value;
        }
    }

    /// <summary>
    /// Typed property holding its own value.
    /// </summary>
    public class SequenceProperty<T> : SequenceProperty
    {
        public SequenceProperty(string name, Connection connection, Block block, string description = "", int order = -1)
            : base(typeof(T), name, connection, block, description, order)
        {
        }

        public new T ImmediateValue
        {
            get { return Cast(base.ImmediateValue); }
            set { base.ImmediateValue = value; }
        }

        public new T DefaultValue
        {
            get { return Cast(base.DefaultValue); }
            set { base.DefaultValue = value; }
        }

        public new T Evaluate(IScriptContext context)
        {
            return Cast(base.Evaluate(context));
        }

        private static T Cast(object value)
        {
            return value == null ? default(T) : (T)value;
        }
    }
}
