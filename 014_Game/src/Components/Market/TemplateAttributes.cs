using System;

namespace Game.Components.Market
{
    /// <summary>
    /// Marks a component class whose state is kept in its template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property written to and read from the component's template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TemplatePropertyAttribute : Attribute
    {
    }
}
