/*
 * Marker attribute for fields and properties that holds no data.
 */
using System;

namespace Ixtarex.Util
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ScaleVectorAttribute : Attribute
    {
		public ScaleVectorAttribute()
		{
		}
	}
}
