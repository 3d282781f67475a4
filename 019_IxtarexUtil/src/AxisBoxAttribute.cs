using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Use AxisBoxAttribute on an property of Vector2F or Box2F type to display box visual helper
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AxisBoxAttribute : Attribute
    {
        /// <summary>
        /// Default helper colour is opaque purple (127, 0, 127, 255).
        /// </summary>
        public AxisBoxAttribute()
        {
        }

		/// <summary>
		/// Kept as a separate setting from the R, G, B and A bytes.
		/// </summary>
		public string Color
		{
			get;
			set;
		}

        public byte R = 127;
        public byte G = 0;
        public byte B = 127;
        public byte A = 255;
    }
}
