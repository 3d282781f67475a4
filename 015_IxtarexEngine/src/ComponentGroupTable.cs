/*
 * Keeps, for one component type in a World, the set of groups whose selector matches that type, so
 * ComponentGroup can test membership with Contains. The set is seeded from World.Groups at
 * construction, then follows the World's group-added and group-removed events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    public class ComponentGroupTable
    {
        internal ComponentGroupTable(World world, Type type)
        {
            this.World = world;
            this.Type = type;
            // Computed once here, so AsUngroupableComponent needs no per-call type check.
            this.isUngroupableComponent = typeof(IUngroupableComponent).IsAssignableFrom(this.Type);

            this.groups = new HashSet<ComponentGroup>();

            //Get all existing groups from the world
            this.World.ComponentGroupAdded += World_ComponentGroupAdded;
            this.World.ComponentGroupRemoved += World_ComponentGroupRemoved; ;
            foreach(var group in this.World.Groups)
            {
                if (group.Match(this.Type))
                {
                    this.groups.Add(group);
                }
            }
        }

        public static ComponentGroupTable FromType(World world, Type type)
        {
            return world.GetGroupTable(type);
        }

        void World_ComponentGroupAdded(ComponentGroup group)
        {
            if(group.Match(this.Type))
            {
                this.groups.Add(group);
            }
        }

        /// <summary>
        /// Removes unconditionally, because HashSet.Remove just returns false for a group that
        /// never matched.
        /// </summary>
        void World_ComponentGroupRemoved(ComponentGroup group)
        {
            this.groups.Remove(group);
        }

        public Type Type
        {
            get;private set;
        }

        public World World
        {
            get;private set;
        }

        /// <summary>
        /// Returns null for types that don't implement IUngroupableComponent. Otherwise the cast
        /// relies on the component being of this table's Type.
        /// </summary>
        public IUngroupableComponent AsUngroupableComponent(Component component)
        {
            if (!this.isUngroupableComponent)
                return null;
            return (IUngroupableComponent)component;
        }

        bool isUngroupableComponent;

        [PassCheckSum]
        public IEnumerable<ComponentGroup> Groups
        {
            get
            {
                return this.groups;
            }
        }

        public bool Contains(ComponentGroup group)
        {
            return this.groups.Contains(group);
        }

        HashSet<ComponentGroup> groups;
    }
}
