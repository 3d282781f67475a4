/*
 * Property attribute holding one flag, AllowAlpha, which is true unless the bool constructor is
 * passed false.
 */
using System;

namespace Ixtarex.Util
{
	[AttributeUsage(AttributeTargets.Property)]
    public class ColorAttribute : Attribute
    {
        public ColorAttribute()
		{
			this.AllowAlpha = true;
		}

		public ColorAttribute(bool allowAlpha)
		{
			this.AllowAlpha = allowAlpha;
		}

        public bool AllowAlpha
		{
			get;
			set;
		}
    }
}
