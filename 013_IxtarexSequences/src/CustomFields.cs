/*
 * String wrapper types that let block properties carry a string while marking, through the
 * wrapper's type, what kind of name it holds. Each wrapper converts implicitly from a string and
 * explicitly back to one, and its text cannot change after construction. CombinedPropertyField can
 * also split a combined name into its parts, and ClassField resolves its name to a Type once, when
 * it is constructed.
 */
using System;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    public class CustomField
    {
        public CustomField(String value)
        {
            Value = value;
        }
        /// <summary>
        /// Lets a plain string be assigned where a CustomField is expected; each subclass declares
        /// its own pair so that the conversion produces that subclass rather than a base
        /// CustomField.
        /// </summary>
        public static implicit operator CustomField(String value)
        {
            return new CustomField(value);
        }
        /// <summary>
        /// Reads Value without a check, so converting a null CustomField throws.
        /// </summary>
        public static explicit operator String(CustomField customField)
        {
            return customField.Value;
        }
        public override string ToString()
        {
            return Value;
        }
        
        public String Value { get; private set; }
    }

    public class InstanceField : CustomField
    {
        public InstanceField() : base("") { }
        public InstanceField(String value) : base(value) { }
        public static implicit operator InstanceField(String value)
        {
            return new InstanceField(value);
        }
        public static explicit operator String(InstanceField instanceField)
        {
            return instanceField.Value;
        }
    }

    public class CombinedPropertyField : CustomField
    {
        public CombinedPropertyField() : base("") { }
        public CombinedPropertyField(String value) : base(value) { }
        public static implicit operator CombinedPropertyField(String value)
        {
            return new CombinedPropertyField(value);
        }
        public static explicit operator String(CombinedPropertyField combinedPropertyField)
        {
            return combinedPropertyField.Value;
        }

        /// <summary>
        /// Splits "instance:class.property" into three slots: the text before the first colon, then
        /// the part after the colon split at its last dot. For example, "door:Game.Door.Open" gives
        /// "door", "Game.Door" and "Open"; with no colon, or no dot after the colon, slots 1 and 2
        /// stay null, and a null input leaves all three null.
        /// </summary>
        public static string[] GetPropertyFields(string combinedName)
        {
            string[] outArray = new string[3];
            if (combinedName != null)
            {
                string[] splitInstanceAndProperty = combinedName.Split(new char[] { ':' }, 2);
                // Split returns at least one element for any non-null string, so this branch is
                // taken whenever the input is non-null.
                if (splitInstanceAndProperty.Length != 0)
                {
                    outArray[0] = splitInstanceAndProperty[0];
                    if (splitInstanceAndProperty.Length > 1)
                    {
                        // LastIndexOf keeps dotted namespaces in the class part and leaves only
                        // the final segment as the property name.
                        int classNameSize = splitInstanceAndProperty[1].LastIndexOf(".");
                        if (classNameSize != -1)
                        {
                            outArray[1] = splitInstanceAndProperty[1].Substring(0, classNameSize);
                            outArray[2] = splitInstanceAndProperty[1].Substring(classNameSize + 1, splitInstanceAndProperty[1].Length - classNameSize - 1);
                        }
                    }
                }
            }

            return outArray;
        }
    }


    public class ClassField : CustomField
    {
        public ClassField(String value) : base(value)
        {
            UpdateClassType();
        }

        public static implicit operator ClassField(String value)
        {
            return new ClassField(value);
        }

        public static explicit operator String(ClassField classField)
        {
            return classField.Value;
        }

        /// <summary>
        /// Runs only from the constructor, and since Value cannot change, ClassType stays as first
        /// resolved: null for null or empty text, otherwise whatever SequenceReflection returns for
        /// the name.
        /// </summary>
        private void UpdateClassType()
        {
            ClassType = null;
            if (!String.IsNullOrEmpty(Value))
            {
                ClassType = SequenceReflection.Instance.GetType(Value);
            }
        }

        public Type ClassType { get; private set; }
    }

    public class PropertyField : CustomField
    {
        public PropertyField(String value) : base(value) { }
        public static implicit operator PropertyField(String value)
        {
            return new PropertyField(value);
        }
        public static explicit operator String(PropertyField propertyField)
        {
            return propertyField.Value;
        }
    }
    public class MethodField : CustomField
    {
        public MethodField(String value) : base(value) { }
        public static implicit operator MethodField(String value)
        {
            return new MethodField(value);
        }
        public static explicit operator String(MethodField methodField)
        {
            return methodField.Value;
        }
    }
    public class EventField : CustomField
    {
        public EventField(String value) : base(value) { }
        public static implicit operator EventField(String value)
        {
            return new EventField(value);
        }
        public static explicit operator String(EventField eventField)
        {
            return eventField.Value;
        }
    }
    public class EnumTypeField : CustomField
    {
        public EnumTypeField(String value) : base(value) { }
        public static implicit operator EnumTypeField(String value)
        {
            return new EnumTypeField(value);
        }
        public static explicit operator String(EnumTypeField enumField)
        {
            return enumField.Value;
        }
    }
    public class EnumValueField : CustomField
    {
        public EnumValueField(String value) : base(value) { }
        public static implicit operator EnumValueField(String value)
        {
            return new EnumValueField(value);
        }
        public static explicit operator String(EnumValueField enumField)
        {
            return enumField.Value;
        }
    }
}
