/*
 * Names a system type that a class depends on. AllowMultiple lets one class list several such
 * types.
 */
using System;
namespace Ixtarex.Engine
{

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequiredSystemAttribute : Attribute
    {
        public RequiredSystemAttribute(Type systemType)
        {
            SystemType = systemType;
        }
        public Type SystemType
        {
            get;set;
        }
    }
}
