/*
 * Holds a user property name and string value and checks each through RegexUtil as it is set.
 * Predefined properties skip the name checks, but their values are still checked. Unlike the event
 * types, both setters are public, so the checks also apply to assignments made after construction.
 */
namespace Ixtarex.Firebase.Analytics
{
    public struct UserProperty
    {
        private string name;
        /// The user property name.
        public string Name
        {
            get { return name; }
            // Null names and predefined properties skip both the reserved-name and the format
            // checks.
            set
            {
                if (value != null && !isDefault)
                {
                    RegexUtil.CheckForReservedUserPropertyName(value);
                    RegexUtil.CheckUserPropertyNameConformance(value);
                }

                name = value;
            }
        }

        private string valueString;
        /// The value of the user property.
        public string Value
        {
            get { return valueString; }
            // Null clears the value without any check; any other string must pass the
            // user-property value pattern.
            set
            {
                if (value != null)
                {
                    RegexUtil.CheckUserPropertyValueConformance(value);
                }

                valueString = value;
            }
        }
        
        private bool isDefault;

        /// Constructor to be used internally when creating predefined user property
        internal UserProperty(string name)
        {
            this.name = null;
            this.valueString = null;
            this.isDefault = true;

            this.Name = name;
        }
        
        public UserProperty(string name, string value = null)
        {
            this.name = null;
            this.valueString = null;
            this.isDefault = false;

            // Name is validated before Value, so a bad name throws before the value is checked.
            this.Name = name;
            this.Value = value;
        }
    }
}
