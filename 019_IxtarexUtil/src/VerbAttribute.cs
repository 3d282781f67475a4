/*
 * Marks methods as verbs and turns them into actions that can be invoked on an object. GetVerbs
 * walks the public instance methods of the object's type and keeps those that carry a
 * VerbAttribute, pass the composable and placement filters, return void and take no parameters.
 * For each one it yields a VerbInfo with a delegate bound to the object, a display name and a
 * default-action flag. VerbInfo then works out Enabled and Visible on every read, from the
 * method's EnabledIf, VisibleIf and VisibleIfNot attributes resolved against that same object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Util
{
    [AttributeUsage(AttributeTargets.Method)]
    public class VerbAttribute : Attribute
    {
        public class VerbInfo
        {
            /// <summary>
            /// Object the verb belongs to; Action is bound to it, and the Enabled and Visible
            /// lookups resolve property names against it.
            /// </summary>
            public object Instance;
            public string DisplayName;
            public string Description;
            public bool IsDefaultAction;
            public MethodInfo MethodInfo;
            public Action Action;

            /// <summary>
            /// Only EnabledIf is looked up. If that attribute is missing, or PropertyReference
            /// can't resolve its name, the verb counts as enabled; otherwise the resolved member's
            /// value is cast to bool.
            /// </summary>
            public bool Enabled
            {
                get
                {
                    EnabledIfAttribute att = (EnabledIfAttribute)MethodInfo.GetCachedAttributes(typeof(EnabledIfAttribute)).FirstOrDefault();
                    PropertyReference property = att != null ? new PropertyReference(Instance, att.PropertyName) : null;
                    if (property != null && !property.IsResolved)
                        property = null;

                    if (property == null)
                        return true;

                    return (bool)property.GetLocalValue();
                }
            }

            /// <summary>
            /// Checked afresh on each read, in this order: a resolved VisibleIf returns its value,
            /// otherwise a resolved VisibleIfNot returns the negation, otherwise the result is
            /// true. With both attributes present and VisibleIf resolving to false, the verb is
            /// hidden whatever VisibleIfNot says.
            /// </summary>
            public bool Visible
            {
                get
                {
                    VisibleIfAttribute attVis = (VisibleIfAttribute)MethodInfo.GetCachedAttributes(typeof(VisibleIfAttribute)).FirstOrDefault();
                    if (attVis != null)
                    {
                        PropertyReference property = new PropertyReference(Instance, attVis.PropertyName);
                        if (property != null && property.IsResolved)
                            return (bool)property.GetLocalValue();
                    }

                    VisibleIfNotAttribute attVisNot = (VisibleIfNotAttribute)MethodInfo.GetCachedAttributes(typeof(VisibleIfNotAttribute)).FirstOrDefault();
                    if (attVisNot != null)
                    {
                        PropertyReference property = new PropertyReference(Instance, attVisNot.PropertyName);
                        if (property != null && property.IsResolved)
                            return !(bool)property.GetLocalValue();
                    }

                    return true;
                }

            }
        }

        public VerbAttribute()
        {
            DisplayName = null; // We should use the actual method name in this case!
            ShowInContext = true;
            ShowInProperties = true;
            IsDefaultAction = false;
        }

        public VerbAttribute(string displayName)
        {
            DisplayName = displayName;
            ShowInContext = true;
            ShowInProperties = true;
            IsDefaultAction = false;
        }

        public VerbAttribute(string displayName, bool showInContext, bool showInProperties, bool isDefaultAction = false)
        {
            DisplayName = displayName;
            ShowInContext = showInContext;
            ShowInProperties = showInProperties;
            IsDefaultAction = isDefaultAction;
        }

        /// <summary>
        /// IsDefaultAction stays false here; GetVerbs instead reads the bool member named by
        /// defaultActionPropertyName on each instance.
        /// </summary>
        public VerbAttribute(string displayName, bool showInContext, bool showInProperties, string defaultActionPropertyName)
        {
            DisplayName = displayName;
            ShowInContext = showInContext;
            ShowInProperties = showInProperties;
            DefaultActionPropertyName = defaultActionPropertyName;
        }

        /// <summary>
        /// Runs lazily as an iterator, so nothing, including instance.GetType(), executes until
        /// enumeration starts; a null instance therefore throws on the first MoveNext rather than
        /// at the call.
        /// </summary>
        public static IEnumerable<VerbInfo> GetVerbs(object instance, bool inProperties, bool inContext, bool needComposable)
        {
            foreach (MethodInfo methodInfo in MoreReflection.GetMethodInfos(instance.GetType(), BindingFlags.Instance | BindingFlags.Public))
            {
                VerbAttribute att = methodInfo.GetCachedAttributes<VerbAttribute>(true).FirstOrDefault();
                if (att == null)
                    continue;

                ComposableAttribute attAnimatable = methodInfo.GetCachedAttributes<ComposableAttribute>(true).FirstOrDefault();
                if (attAnimatable == null && needComposable)
                    continue;

                // Skips a verb only when at least one placement was requested and the verb shows
                // in none of the requested ones. For example, inContext true, inProperties false
                // and ShowInContext false skips it, while passing both placements as false skips
                // nothing here.
                if (!(att.ShowInContext && inContext) && !(att.ShowInProperties && inProperties) && (inProperties || inContext))
                    continue;

                // Together with the parameter check below, this keeps only methods that fit the
                // Action signature, which CreateDelegate needs in order to build the Action.
                if (methodInfo.ReturnType != typeof(void))
                    continue;

                if (methodInfo.GetParameters().Length != 0)
                    continue;

                bool isDefaultAction;
                // The named member is read per instance, so the same method can be the default
                // action on one object and not on another.
                if (att.DefaultActionPropertyName != null)
                    isDefaultAction = (bool)PropertyReference.GetLocalValue(instance, att.DefaultActionPropertyName);
                else
                    isDefaultAction = att.IsDefaultAction;

                DescriptionAttribute attDesc = methodInfo.GetCachedAttributes<DescriptionAttribute>(true).FirstOrDefault();

                // A null or empty DisplayName falls back to the method name.
                yield return new VerbInfo
                {
                    MethodInfo = methodInfo,
                    Instance = instance,
                    Description = attDesc != null ? attDesc.Description : null,
                    DisplayName = string.IsNullOrEmpty(att.DisplayName) ? methodInfo.Name : att.DisplayName,
                    IsDefaultAction = isDefaultAction,
                    Action = (Action)methodInfo.CreateDelegate(typeof(Action), instance)
                };
            }
        }

        public bool ShowInContext
        {
            get;
            set;
        }

        public bool ShowInProperties
        {
            get;
            set;
        }

        public bool IsDefaultAction
        {
            get;
            set;
        }

        /// <summary>
        /// Private and set only by the fourth constructor; when it is null, GetVerbs uses
        /// IsDefaultAction instead.
        /// </summary>
        string DefaultActionPropertyName
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }
    }
}
