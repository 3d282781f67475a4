using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Marks a field or property whose edited value is bounded, either by fixed numbers or by named
    /// sources resolved on the root object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// Use MinPropertySource and MaxPropertySource to bound value to variable minimum / maximum values
        /// The bounded property becomes read-only
        /// </summary>
        /// <param name="minPropertySource">Variable minimum</param>
        /// <param name="maxPropertySource">Variable maximum</param>
        public RangeAttribute(string minPropertySource, string maxPropertySource)
        {
            this.MinPropertySource = minPropertySource;
            this.MaxPropertySource = maxPropertySource;
        }

        /// <summary>
        /// Use RangePropertySource to bound the value using {Min, Max} = RangePropertySource
        /// The bounded property becomes read-only
        /// </summary>
        /// <param name="rangePropertySource">Variable range to limit value to {Min, Max}</param>
		public RangeAttribute(string rangePropertySource)
        {
            this.RangePropertySource = rangePropertySource;
        }

        /// <summary>
        /// Use MinRange and MaxRange to bound a value to static minimum and maximum bounds
        /// </summary>
        /// <param name="minRange">Static minimum</param>
        /// <param name="maxRange">Static maximum</param>
		[Obsolete()]
        public RangeAttribute(double minRange, double maxRange)
        {
            // The doubles are narrowed to float, so bounds beyond float precision are rounded when
            // stored.
            this.MinRange = (float)minRange;
            this.MaxRange = (float)maxRange;
        }

        /// <summary>
        /// Float bounds are stored as given; nothing here checks that minRange is not above
        /// maxRange.
        /// </summary>
        public RangeAttribute(float minRange, float maxRange)
        {
            this.MinRange = minRange;
            this.MaxRange = maxRange;
        }

        /// <summary>
        /// Every attribute containing the word 'Source' is a reference to a root-object variable or method
        /// </summary>
        public string MinPropertySource
        {
            get;
            private set;
        }

        public string MaxPropertySource
        {
            get;
            private set;
        }

        public string RangePropertySource
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays 0 when a source-based constructor was used, so callers must check the source
        /// strings before trusting MinRange and MaxRange.
        /// </summary>
        public float MinRange
        {
            get;
            private set;
        }

        public float MaxRange
        {
            get;
            private set;
        }
    }
}
