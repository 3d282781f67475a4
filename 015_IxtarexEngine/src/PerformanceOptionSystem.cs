using System.Collections.Generic;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Joins the performance option providers with the appliers. The options of all providers are
    /// merged into one [fullpath -> value] set, a later provider overriding an earlier one on the same
    /// path; each option that is new or changed is passed to every applier. An applier added later
    /// gets all current options at once. Providers and appliers can register as soon as the system
    /// is constructed, before its OnCreate.
    /// </summary>
    public class PerformanceOptionSystem : ISystem
    {
        private readonly List<IPerformanceOptionProvider> providers = new List<IPerformanceOptionProvider>();
        private readonly List<IPerformanceOptionApplier> appliers = new List<IPerformanceOptionApplier>();

        /// <summary>
        /// The options as last passed to the appliers.
        /// </summary>
        private readonly Dictionary<string, object> currentOptions = new Dictionary<string, object>();

        void ISystem.OnCreate()
        {
            ApplyChangedOptions();
        }

        void ISystem.OnUpdate(double dt)
        {
            // Providers change their dictionaries in place, so changes are found by comparing.
            ApplyChangedOptions();
        }

        void ISystem.OnDestroy()
        {
            providers.Clear();
            appliers.Clear();
            currentOptions.Clear();
        }

        public void AddProvider(IPerformanceOptionProvider provider)
        {
            if (provider == null || providers.Contains(provider))
                return;
            providers.Add(provider);
            ApplyChangedOptions();
        }

        /// <summary>
        /// The options already applied stay as they are.
        /// </summary>
        public void RemoveProvider(IPerformanceOptionProvider provider)
        {
            providers.Remove(provider);
        }

        public void AddApplier(IPerformanceOptionApplier applier)
        {
            if (applier == null || appliers.Contains(applier))
                return;
            appliers.Add(applier);
            foreach (var option in currentOptions)
            {
                applier.ApplyPerformanceOption(option.Key, option.Value);
            }
        }

        public void RemoveApplier(IPerformanceOptionApplier applier)
        {
            appliers.Remove(applier);
        }

        private void ApplyChangedOptions()
        {
            var merged = new Dictionary<string, object>();
            foreach (var provider in providers.ToArray())
            {
                var options = provider.Options;
                if (options == null)
                    continue;
                foreach (var option in options)
                {
                    merged[option.Key] = option.Value;
                }
            }

            foreach (var option in merged)
            {
                object current;
                if (currentOptions.TryGetValue(option.Key, out current) && Equals(current, option.Value))
                    continue;

                currentOptions[option.Key] = option.Value;
                foreach (var applier in appliers.ToArray())
                {
                    applier.ApplyPerformanceOption(option.Key, option.Value);
                }
            }
        }
    }
}
