/*
 * Describes a typed analytics event parameter: a name, a value type and an optional value whose
 * runtime type must match that value type. The Name setter checks the name's format, and the Value
 * setter checks the value's type and, for strings, its content. Predefined parameters are built
 * with isDefault true, which skips the name check, and they start without a value.
 */
using System;

namespace Ixtarex.Firebase.Analytics
{
    public struct EventParameter
    {
        /// <summary>
        /// Each type code is the byte value of a character literal. The extra members are aliases
        /// with the same values, so for example INT_PARAM and LONG compare equal.
        /// </summary>
        public enum E_Type : Byte
        {
            DOUBLE = (byte)'D',
            LONG = (byte)'L',
            STRING = (byte)'S',
            // The names the game's analytics helper uses for the same types.
            INT_PARAM = LONG,
            FLOAT_PARAM = DOUBLE,
            STRING_PARAM = STRING
        }

        private string name; /// The parameter name.
        public string Name
        {
            get { return name; }
            // Only the format check is applied here; unlike event names, parameter names are not
            // compared against a reserved list.
            private set
            {
                if (value != null && !isDefault)
                {
                    RegexUtil.CheckEventNameConformance(value);
                }

                name = value;
            }
        }

        private E_Type s; /// The value type.
        public E_Type ValueType
        {
            get { return s; }
            private set { s = value; }
        }

        private object valueObject; /// The value of the current instance.
        public Object Value
        {
            get { return valueObject; }
            // Types must match exactly with no numeric widening. With ValueType LONG, a boxed int
            // 5 throws, while 5L is accepted. Null is always accepted and clears the value.
            set
            {
                if (value != null)
                {
                    Type t = value.GetType();
                    if (E_Type.DOUBLE == ValueType && 
                        t != typeof(double))
                    {
                        throw new InvalidOperationException(
                            "Only accept 'double' as value type, but a " + t.Name + " was given !!");
                    }
                    else if (E_Type.LONG == ValueType && 
                             t != typeof(long))
                    {
                        throw new InvalidOperationException(
                            "Only accept 'long' as value type, but a " + t.Name + " was given !!");
                    }
                    else if (E_Type.STRING == ValueType && 
                             t != typeof(string))
                    {
                        throw new InvalidOperationException(
                            "Only accept 'string' as value type, but a " + t.Name + " was given !!");
                    }

                    // String values must also pass the value check, so "ga_level" is rejected
                    // while "level_ga" is accepted.
                    if (value != null && E_Type.STRING == ValueType)
                    {
                        RegexUtil.CheckParameterValueConformance(value as string);
                    }
                }

                valueObject = value;
            }
        }

        private bool isDefault;

        /// Constructor to be used internally when creating predefined parameter
        internal EventParameter(string name, E_Type valueType, bool isDefault) 
        {
            this.name = null;
            // The value type goes into the field before Value is set, because the Value setter
            // checks values against it.
            this.s = valueType;
            this.valueObject = null;
            this.isDefault = isDefault;

            // The predefined constructor sets no value; one can be assigned later through the
            // public Value setter.
            this.Name = name;
        }
        
        public EventParameter(string name, E_Type valueType, object value = null)
        {
            this.name = null;
            this.s = valueType;
            this.valueObject = null;
            this.isDefault = false;

            this.Name = name;
            this.Value = value;
        }
    }
}
