/*
 * Marks a class as a component system and records its creation mode, which defaults to Required
 * when no argument is given.
 */
using System;


namespace Ixtarex.Engine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentSystemAttribute : Attribute
    {
        public ComponentSystemAttribute(ComponentSystemCreationMode createMode = ComponentSystemCreationMode.Required)
        {
            CreateMode = createMode;
        }
        public ComponentSystemCreationMode CreateMode 
        {
            get;set;
        }
    }
}
