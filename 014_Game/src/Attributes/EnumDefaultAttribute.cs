/*
 * Marker attribute that may only be applied to fields and carries no data.
 */
using System;

namespace Game.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDefaultAttribute : Attribute
    {
        
    }
    
}
