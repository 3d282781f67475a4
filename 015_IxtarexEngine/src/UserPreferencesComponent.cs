/*
 * Exposes user preferences as properties tagged with UserPreferenceAttribute and mirrors them in
 * the world's local storage, keyed by the attribute's Name. On creation it loads each tagged
 * property from storage, falling back to its current value, and raises OnUserPreferencesChanged
 * for properties marked NotifyChanged. NativeSetUserPreference writes both the property and
 * storage. NativeSaveUserPreferences persists storage and raises OnUserPreferencesSaved.
 * NativeRevertUserPreferences reloads storage and reapplies every tagged property.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ixtarex.Util;
using Ixtarex.Collections;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
    [ComponentAttribute("Game Definition/User Preferences")]
    public class UserPreferencesComponent : Component
    {
        protected class UserPreferenceAttribute : Attribute
        {
            public string Name { get; }

            public Boolean NotifyChanged { get; }
            /// <summary>
            /// CallerMemberName fills name with the member the attribute decorates, so the storage
            /// key for the property below is, for example, "MasterVolume".
            /// </summary>
            public UserPreferenceAttribute(
                bool notifyChanged = false,
                [CallerMemberName] string name = null)
            {
                Name = name;
                NotifyChanged = notifyChanged;
            }
        }

        public event EventHandler<PropertyInfo> OnUserPreferencesChanged;

        public event EventHandler OnUserPreferencesSaved;

        [UserPreferencesComponent.UserPreference(true)]
        public float MasterVolume { get; set; }

        [UserPreferencesComponent.UserPreference(true)]
        public float MusicVolume { get; set; }

        [UserPreferencesComponent.UserPreference(true)]
        public float SFXVolume { get; set; }

        [UserPreferencesComponent.UserPreference(true)]
        public float VOVolume { get; set; }

        protected override void OnCreate()
        {
            base.OnCreate();
            InitializeFromLocalStorage();
        }
        protected override void OnDestroy()
        {
           

            base.OnDestroy();
        }

        protected void InitializeFromLocalStorage()
        {
            // Without local storage, every property keeps its default value and no change events
            // are raised.
            if (this.World.GetLocalStorage() == null)
            {
                return;
            }

            var properties = GetType().GetProperties().Where(x => x.GetCustomAttributes().OfType<UserPreferenceAttribute>().FirstOrDefault() != null);
            UserPreferenceAttribute userPreferenceAttribute = null;

            foreach (var propInfo in properties)
            {
                userPreferenceAttribute = propInfo.GetCustomAttributes().OfType<UserPreferenceAttribute>().FirstOrDefault();
                // The stored value, or the current value when the key is absent, is converted to
                // the property type; for example, a stored double 0.5 becomes a float.
                propInfo.SetValue(this, Convert.ChangeType(this.World.GetLocalStorage().Get(userPreferenceAttribute.Name, propInfo.GetValue(this)), propInfo.PropertyType));

                if (userPreferenceAttribute.NotifyChanged)
                {
                    OnUserPreferencesChanged?.Invoke(this, propInfo);
                }
            }
        }

        private PropertyInfo GetPropertyForKey(string key)
        {
            // Matching uses the attribute's Name, not the reflected property name. When nothing
            // matches, the method returns null, which the setter treats as a no-op and the getter
            // returns as null.
            return GetType().GetProperties().Where(x =>
               x.GetCustomAttributes().OfType<UserPreferenceAttribute>().FirstOrDefault()?.Name == key
            ).FirstOrDefault();
        }

        protected void NativeSetUserPreference(string propertyName, object value)
        {
            PropertyInfo property = GetPropertyForKey(propertyName);

            if (property != null)
            {
                // Numeric values convert across numeric types, for example an int 1 into a float
                // 1.0. Any other type mismatch drops the value without touching storage or raising
                // events.
                if (property.PropertyType.IsNumeric() && value.GetType().IsNumeric())
                {
                    value = Convert.ChangeType(value, property.PropertyType);
                }
                else if (property.PropertyType != value.GetType())
                {
                    return;
                }
                
                property.SetValue(this, value, null);
                // Storage receives the converted value, so the persisted type matches the property
                // type.
                this.World.GetLocalStorage().Set(propertyName, JToken.FromObject(value));

                if (property.GetCustomAttributes().OfType<UserPreferenceAttribute>().FirstOrDefault().NotifyChanged)
                {
                    OnUserPreferencesChanged?.Invoke(this, property);
                }
            }
        }

        protected object NativeGetUserPreference(string propertyName)
        {
            PropertyInfo property = GetPropertyForKey(propertyName);

            if (property != null)
            {
                return property.GetValue(this);
            }
            return null;
        }

        protected void NativeSaveUserPreferences()
        {
            this.World.GetLocalStorage().Save();
            OnUserPreferencesSaved?.Invoke(this, EventArgs.Empty);
        }

        protected void NativeRevertUserPreferences()
        {
            // Load replaces the in-memory storage, and the re-read raises change events for
            // notifying properties even when their values did not change.
            this.World.GetLocalStorage().Load();
            InitializeFromLocalStorage();
        }
    }

    public static class UserPreferencesExtensions
    {
        public static UserPreferencesComponent GetUserPreferences(this World world)
        {
            return world.GetGlobalComponent<UserPreferencesComponent>();
        }
    }
}
