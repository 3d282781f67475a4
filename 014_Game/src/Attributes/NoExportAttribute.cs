/*
 * Internal marker attribute with no data; it declares no AttributeUsage, so any target is allowed.
 */
using System;

namespace Game.Attributes
{
    class NoExportAttribute : Attribute
    {

    }
}
