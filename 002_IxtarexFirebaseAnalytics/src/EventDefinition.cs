/*
 * Describes an analytics event as a name with lists of required and optional parameter names, and
 * checks these values as they are set. Each property has a private setter and is set only from the
 * constructors. The name goes through RegexUtil's reserved-name and format checks, and the two
 * parameter lists together may hold at most 25 names. Predefined events, created with isDefault
 * true, skip the name checks.
 */
using System;

namespace Ixtarex.Firebase.Analytics
{
    public struct EventDefinition
    {
        private string name;
        /// A string index for the custom event.
        public string Name
        {
            get { return name; }
            // Null names and predefined events skip validation. Otherwise a reserved name such as
            // "screen_view" is rejected before the format check runs.
            private set
            {
                if (value != null && !isDefault)
                {
                    RegexUtil.CheckForReservedEventName(value);
                    RegexUtil.CheckEventNameConformance(value);
                }
                name = value; 
            }
        }

        private bool isDefault;
        
        private string[] neededParameters;
        /// Needed for ease of use, since neededParameters has a private setter.
        public string[] NeededParameters
        {
            get { return neededParameters; }
            // The 25-name limit is checked only when the other list is already set. For example,
            // 20 needed plus 6 optional names gives 26 and throws. The constructors set
            // NeededParameters while optionalParameters is still null, so the check actually
            // happens in the OptionalParameters setter.
            private set
            {
                if (value != null &&
                    optionalParameters != null &&
                    value.Length + optionalParameters.Length > 25)
                {
                    throw new InvalidOperationException(name + " can't have more than 25 unique parameters supplied.");
                }

                neededParameters = value; 
            }
        }
        /// Needed for builtin predefined event.
        public int NeededParameterLength { get { return neededParameters?.Length ?? 0; } }
        
        private string[] optionalParameters;
        /// Needed for ease of use, since optionalParameters has a private setter.
        public string[] OptionalParameters
        {
            get { return optionalParameters; }
            private set
            {
                if (value != null &&
                    neededParameters != null &&
                    neededParameters.Length + value.Length > 25)
                {
                    throw new InvalidOperationException(name + " can't have more than 25 unique parameters supplied.");
                }
                optionalParameters = value; 
            }
        }
        /// Needed for builtin predefined event.
        public int OptionalParameterLength { get { return optionalParameters?.Length ?? 0; } }
        
        /// Constructor to be used internally when creating predefined event
        internal EventDefinition(string name, string[] neededParameters, string[] optionalParameters, bool isDefault)
        {
            // A struct constructor must assign every field before it can call property setters, so
            // the fields start as null and are then filled through the validating setters.
            this.name = null;
            this.neededParameters = null;
            this.optionalParameters = null;
            // isDefault is set before Name because the Name setter reads it to decide whether to
            // validate.
            this.isDefault = isDefault;
   
            this.Name = name;
            this.NeededParameters = neededParameters;
            this.OptionalParameters = optionalParameters;
        }

        public EventDefinition(string name, string[] neededParameters, string[] optionalParameters)
        {
            this.name = null;
            this.neededParameters = null;
            this.optionalParameters = null;
            this.isDefault = false;
            
            // Public construction always validates the name, because isDefault was set to false
            // just above.
            this.Name = name;
            this.NeededParameters = neededParameters;
            this.OptionalParameters = optionalParameters;
        }
    }
}
