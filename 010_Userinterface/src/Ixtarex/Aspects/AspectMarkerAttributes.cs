using System;

namespace Ixtarex.Aspects
{
    // Markers that steer the aspect and fast-access weaver over the user interface; like
    // AspectAttribute they carry no data at run time.

    [AttributeUsage(AttributeTargets.All)]
    public class FastFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastComponentAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastAccessByNameAttribute : Attribute
    {
        public FastAccessByNameAttribute(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastAccessProviderAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastTokenSupportAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastDataAccessAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a member the game's script interface reaches.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class GApiAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a field filled from the loaded layout's element of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class AutoFillAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a layout element (template, path) that may be missing from the loaded layout.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class UIOptionalAttribute : Attribute
    {
        public UIOptionalAttribute(string template, string path)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class EngineCopyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DataAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ReplaceAspectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AspectClassTransformationAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the type ("[Module]Namespace.Name,[:Extension]") the weaver adapts the class to.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class AdaptToAttribute : Attribute
    {
        public AdaptToAttribute(string target)
        {
        }
    }

    /// <summary>
    /// The weaver and version that produced the marked code.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class OriginalCodeAttribute : Attribute
    {
        public OriginalCodeAttribute(string origin, string version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AuditedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class GenerateReactivePropertiesAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastAccessPropertiesAttribute : Attribute
    {
    }

    /// <summary>
    /// How the weaver caches the fast-access tokens of the marked type.
    /// </summary>
    public enum TokenCache
    {
        None,
        Case
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AspectOptionsAttribute : Attribute
    {
        public TokenCache Cache { get; set; }
    }
}
