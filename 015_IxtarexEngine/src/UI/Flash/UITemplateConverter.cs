/*
 * Template converter for display objects: instances come from the requested type's parameterless
 * constructor and are named after the template node.
 */
using System;
using Ixtarex.Templates;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash
{
    public class UITemplateConverter : DefaultConverter
    {
        public UITemplateConverter() : base(typeof(DisplayObject))
        {
        }

        protected override object CreateInstance(Type type, TNode node, TemplateContext context)
        {
            var displayObject = Activator.CreateInstance(type) as DisplayObject;

            displayObject.Name = node.Name.Name;

            return displayObject;
        }
    }
}
