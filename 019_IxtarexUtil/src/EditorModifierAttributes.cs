/*
 * Property attributes that name a convert and a revert function, optionally with the type holding
 * them; the unit subclass instead carries a numeric unit or the name of a property that supplies
 * one, plus the unit's reciprocal.
 */
using System;

namespace Ixtarex.Util
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EditorModifierAttribute : Attribute
    {
        public string convertFunction;
        public string revertFunction;
        public Type containerClassType;

        /// <summary>
        /// Lets subclasses skip the function names, which leaves all three fields null.
        /// </summary>
        protected EditorModifierAttribute() { }
        public EditorModifierAttribute(string conversionFunction, string reversionFunction, Type containerClass = null)
        {
            convertFunction = conversionFunction;
            revertFunction = reversionFunction;
            containerClassType = containerClass;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EditorUnitModifierAttribute : EditorModifierAttribute
    {
        public string propertyName;
        public Type propertyContainerClassType;

        public EditorUnitModifierAttribute(int unit)
        {
            this.Unit = unit;
        }
        public EditorUnitModifierAttribute(float unit)
        {
            this.Unit = unit;
        }

        public EditorUnitModifierAttribute(string propertyName, Type containerClass = null)
        {
            this.propertyName = propertyName;
            propertyContainerClassType = containerClass;
        }

        public float Unit
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed on each read: a Unit of 4 gives 0.25, and a Unit of 0 gives positive infinity
        /// under float division.
        /// </summary>
        public float InvUnit
        {
            get { return 1.0f / Unit; }
        }
    }
}
