using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Use RadiusAttribute on an property of float type to display radius visual helper
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RadiusAttribute : Attribute
    {
        public RadiusAttribute()
        {
        }

        /// <summary>
        /// Set this to false to keep the marker but hide the helper.
        /// </summary>
        public bool EnableVisual { get; set; } = true;

        /// <summary>
        /// The default helper colour is opaque yellow: 255, 255, 0, 255.
        /// </summary>
        public byte R = 255;
        public byte G = 255;
        public byte B = 0;
        public byte A = 255;
    }
}
