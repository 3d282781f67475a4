/*
 * Tracks the components of a World whose type passes a selector, keeping scene-ordered members in
 * one set and the rest in another. Initialize seeds both sets from the World's current tree.
 * OnComponentAdded and OnComponentRemoved then keep them current, raising the change events only
 * when a set actually changed. Components yields the ordered part first, then the unordered part.
 * Key gives value equality over a lookup object plus the active-only flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Ixtarex.Collections;

namespace Ixtarex.Engine
{
    public class ComponentGroup
    {
        internal ComponentGroup(World world, Func<Type, bool> typeSelector, object key, ComponentGroupOptions options)
        {
            // Replaces the field initializer's set with one sorted by
            // GameObject.ComponentSceneOrderComparer.
            this.orderedComponents = new OrderedSet<Component>(new GameObject.ComponentSceneOrderComparer());

            this.World = world;

            // The options are bit flags: IncludeInactives clears ActiveOnly, Permanent sets
            // Permanent, and Ordered calls MakeOrdered after the other properties are set.
            this.ActiveOnly = (options & ComponentGroupOptions.IncludeInactives) == 0;
            this.Permanent = (options & ComponentGroupOptions.Permanent) != 0;
            this.TypeSelector = typeSelector;
            this.KeyObject = key;
            this.Ordered = false;

            if ((options & ComponentGroupOptions.Ordered)!=0)
            {
                MakeOrdered();
            }
        }

        /// <summary>
        /// Fills the sets directly without raising ComponentAdded. Candidates are components whose
        /// GroupTable already lists this group; inactive ones are considered only when ActiveOnly
        /// is false.
        /// </summary>
        internal void Initialize()
        {
            //INFO: Sometimes it's possible that World.Root is null (see AssemblyManager.ReplaceStaticDataTryIterateGame)
            //Use an empty list in these cases
            var allComponents = (World.Root != null) ? (
                ActiveOnly ? World.Root.AllActiveComponents.Where(c => c.GroupTable.Contains(this)) : 
                             World.Root.AllComponents.Where(c => c.GroupTable.Contains(this))) :
                            Enumerable.Empty<Component>();

            foreach (var component in allComponents)
            {
                // A component flagged Unordered stays out of the scene-ordered set even in an
                // ordered group. The add and remove handlers below use the same rule to pick the
                // set.
                if (!this.Ordered || component.GetFlag(Component.FlagsType.Unordered))
                    this.unorderedComponents.Add(component);
                else
                    this.orderedComponents.Add(component);
            }
        }

        internal void OnComponentAdded(Component component)
        {
            if (!this.Ordered || component.GetFlag(Component.FlagsType.Unordered))
            {
                // The event fires only when Add reports a new member, so a repeated notification
                // for the same component raises nothing.
                if (this.unorderedComponents.Add(component))
                {
                    componentAdded?.Invoke(component, this);
                }
            }
            else
            {
                if(this.orderedComponents.Add(component))
                {
                    componentAdded?.Invoke(component, this);
                }
            }
        }

        internal void OnComponentRemoved(Component component)
        {
            if (!this.Ordered || component.GetFlag(Component.FlagsType.Unordered))
            {
                if (this.unorderedComponents.Remove(component))
                {
                    componentRemoved?.Invoke(component, this);
                }
            }
            else
            {
                if(this.orderedComponents.Remove(component))
                {
                    componentRemoved?.Invoke(component, this);
                }
            }
        }


        /// <summary>
        /// Returns a set itself when only one part applies. When both sets are in use, the result
        /// is the ordered members followed by the unordered ones.
        /// </summary>
        public IEnumerable<Component> Components
        {
            get
            {
                if (!Ordered)
                {
                    return  unorderedComponents;
                }
                else if(unorderedComponents.Count==0)
                {
                    return orderedComponents;
                }
                else
                {
                    return orderedComponents.Concat(unorderedComponents);
                }
            }
        }


        /// <summary>
        /// Value key for a group, made of the lookup object and the active-only setting, compared
        /// structurally through the nested EqualityComparer.
        /// </summary>
        public struct Key
        {
            bool activeOnly;
            IStructuralEquatable keys;

            public Key(object key, bool activeOnly)
            {
                this.activeOnly = activeOnly;
                // A key that is already structural, such as a multi-element Tuple, is compared
                // element by element. Any other object is wrapped in a one-element Tuple so both
                // cases share the same comparison.
                if (key is IStructuralEquatable)
                {
                    this.keys = (IStructuralEquatable)key;
                }
                else
                {
                    this.keys = Tuple.Create<object>(key);
                }
            }

            #region EqualityComparer

            public class EqualityComparer : IEqualityComparer<Key>
            {
                public bool Equals(Key x, Key y)
                {
                    return x.keys.Equals(y.keys, EqualityComparer<object>.Default) && x.activeOnly == y.activeOnly;
                }

                public int GetHashCode(Key obj)
                {
                    // Uses the multiply-and-add scheme with 17 and 23. For activeOnly true the
                    // result is (391 + 1) * 23 plus the structural hash of the keys.
                    return (unchecked(17 * 23) + obj.activeOnly.GetHashCode()) * 23 + obj.keys.GetHashCode(EqualityComparer<object>.Default);
                }
            }

            #endregion
        }


        #region ChangeEvents
        /// <summary>
        /// The explicit accessors store subscriptions in the private delegate fields, which
        /// HasHandlers inspects and the notification methods invoke.
        /// </summary>
        public event Action<Component, ComponentGroup> ComponentAdded
        {
            add
            {
                componentAdded += value;
            }
            remove
            {
                componentAdded -= value;
            }
        }

        public event Action<Component, ComponentGroup> ComponentRemoved
        {
            add
            {
                componentRemoved += value;
            }
            remove
            {
                componentRemoved -= value;
            }
        }
        #endregion

        Action<Component, ComponentGroup> componentAdded;
        Action<Component, ComponentGroup> componentRemoved;

        #region Data
        OrderedSet<Component> orderedComponents = new OrderedSet<Component>();
        UnorderedSet<Component> unorderedComponents = new UnorderedSet<Component>();
        #endregion

        #region Methods
        /// <summary>
        /// Becoming ordered is one-way, and repeat calls do nothing. Members not flagged Unordered
        /// are first copied into the ordered set, then removed from the unordered set in a separate
        /// loop over the ordered set.
        /// </summary>
        internal void MakeOrdered()
        {
            if (Ordered)
                return;

            Ordered = true;

            foreach (var component in unorderedComponents)
            {
                if (!component.GetFlag(Component.FlagsType.Unordered))
                {
                    orderedComponents.Add(component);
                }
            }

            foreach (var component in orderedComponents)
            {
                unorderedComponents.Remove(component);
            }
        }

        internal void MakePermanent()
        {
            Permanent = true;
        }

        /// <summary>
        /// Matches types whose same-named method is an override. GetBaseDefinition returns the
        /// original base declaration, so its declaring type differs only when some class in the
        /// hierarchy overrides it. A type that merely inherits an un-overridden method, or declares
        /// it first, fails.
        /// </summary>
        public static Func<Type, bool> CreateMethodSelector(MethodInfo method)
        {
            return (Type t) =>
            {
                var methodInfo = t.GetMethod(method.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

                return methodInfo != null && methodInfo.GetBaseDefinition().DeclaringType != methodInfo.DeclaringType;
            };
        }

        public static Func<Type, bool> CreateTypeSelector(Type type)
        {
            return (Type t) => type.IsAssignableFrom(t);
        }

        /// <summary>
        /// Matches a type when any of the given groups does. The enumerable is read again on every
        /// call.
        /// </summary>
        public static Func<Type, bool> CreateAggregateSelector(IEnumerable<ComponentGroup> groups)
        {
            return (Type t) => groups.Any(g => g.Match(t));
        }

        public bool Match(Type type)
        {
            // A group with no selector matches no type.
            return TypeSelector?.Invoke(type)??false;
        }
        #endregion

        #region Properties
        Func<Type, bool> TypeSelector
        {
            get;set;
        }
        #endregion Properties

        #region Convenience
        public bool ActiveOnly
        {
            get;private set;
        }

        public bool Permanent
        {
            get;private set;
        }

        public bool Ordered
        {
            get;private set;
        }

        public object KeyObject
        {
            get;private set;
        }

        public World World
        {
            get;private set;
        }

        public bool HasHandlers
        {
            get
            {
                return componentAdded != null || componentRemoved != null;
            }
        }

        #endregion
    }
}
