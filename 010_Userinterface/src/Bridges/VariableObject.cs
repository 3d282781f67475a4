/*
 * Abstract base for UI data objects, shown expandable in property editors.
 */
using Ixtarex.Engine.UI.Data;
using System.ComponentModel;

namespace UserInterface.Bridges
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class VariableObject
    {
        public VariableObject()
        {
        }
    }
}
