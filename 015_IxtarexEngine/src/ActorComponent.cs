/*
 * Makes this object follow a "role" object. After each update it copies local transforms from the
 * role's hierarchy onto matching objects in its own hierarchy, then snaps its own world position
 * and rotation to the role's. Setting Role does several things: it moves the Destroying
 * subscription to the new role, rebuilds the binding list by walking both hierarchies, and raises
 * RoleChangedEvent. Destroying or deactivating the component clears the role. Activation and
 * deactivation also raise routed events through World.
 */
namespace Ixtarex.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using Ixtarex.Util;

    [Scriptable]
    [Component("Animation/Cutscene/Actor", false)]
    public class ActorComponent : Component, IFastAccess
    {
        /// <summary>
        /// Clearing Role after base teardown removes the handler from the role's Destroying event
        /// and drops the bindings.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Role = null;
        }

        public class RoleChangedEventArgs : EventArgs
        {
            public readonly ActorComponent Actor;

            public RoleChangedEventArgs(ActorComponent actor)
            {
                Actor = actor;
            }
        }

        /// <summary>
        /// Direct routed events raised through World; their args carry this actor.
        /// </summary>
        public static readonly RoutedEvent<ActorActivatedEventArgs> ActorActivatedEvent = new RoutedEvent<ActorActivatedEventArgs>(RoutingStrategy.Direct);
        public static readonly RoutedEvent<ActorDeactivatedEventArgs> ActorDeactivatedEvent = new RoutedEvent<ActorDeactivatedEventArgs>(RoutingStrategy.Direct);

        RoleComponent role;

        public RoleComponent Role
        {
            get { return role; }
            set
            {
                // Assigning the current role again does nothing, so bindings are not rebuilt and
                // no event fires.
                if (role != value)
                {
                    if (role != null)
                    {
                        role.Destroying -= OnRoleDestroyed;
                    }
                    role = value;
                    if (role != null)
                    {
                        role.Destroying += OnRoleDestroyed;
                    }
                    // Resetting this gives AnimateAtFirstFrameOnly one more Animate call for the
                    // new role.
                    firstUpdateMade = false;
                    // UpdateBindings reads the field, so it must run after the assignment above.
                    UpdateBindings();
                    if (RoleChangedEvent != null)
                    {
                        RoleChangedEvent(this, new RoleChangedEventArgs(this));
                    }
                }
            }
        }

        public event EventHandler<RoleChangedEventArgs> RoleChangedEvent;

        /// <summary>
        /// These three flags choose which local transform parts each binding copies; only rotation
        /// is on by default.
        /// </summary>
        public bool AnimateChildPosition { get; set; }

        public bool AnimateChildRotation { get; set; } = true;

        public bool AnimateChildScale { get; set; }

        /// <summary>
        /// When true, OnPostUpdate animates only until the first Animate after each role change.
        /// </summary>
        public bool AnimateAtFirstFrameOnly { get; set; }

        bool firstUpdateMade;
        /// <summary>
        /// Pairs of (object in the role's hierarchy, matched object in this hierarchy), built by
        /// Bind. The list is null while no role is set.
        /// </summary>
        List<Tuple<GameObject, GameObject>> bindings;

        public override void OnPostUpdate()
        {
            if (!AnimateAtFirstFrameOnly || !firstUpdateMade)
                Animate();
        }

        public void Animate()
        {
            if (Role == null)
                return;

            // This is set only when a role exists, so with no role OnPostUpdate keeps calling
            // Animate, which returns here.
            firstUpdateMade = true;

            foreach (Tuple<GameObject, GameObject> binding in bindings)
            {
                if (AnimateChildPosition)
                    binding.Item2.LocalPosition = binding.Item1.LocalPosition;
                if (AnimateChildRotation)
                    binding.Item2.LocalRotation = binding.Item1.LocalRotation;
                if (AnimateChildScale)
                    binding.Item2.LocalScale = binding.Item1.LocalScale;
            }

            // The first binding normally pairs the two roots, so the root position and rotation
            // copied in the loop are replaced here by the role's world values.
            GameObject.WorldPosition = Role.GameObject.WorldPosition;
            GameObject.WorldRotation = Role.GameObject.WorldRotation;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            World.RaiseEvent(ActorActivatedEvent, new ActorActivatedEventArgs(this));
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // The role is cleared before the routed event is raised, so listeners already see Role
            // as null.
            Role = null;
            World.RaiseEvent(ActorDeactivatedEvent, new ActorDeactivatedEventArgs(this));
        }

        /// <summary>
        /// Recursively pairs source with target, then each child of source with a matched child of
        /// target. A child with no match is skipped with its whole subtree. Editor-only sources are
        /// not bound, but their children are still visited.
        /// </summary>
        void Bind(GameObject source, GameObject target)
        {
            if (bindings == null)
                bindings = new List<Tuple<GameObject, GameObject>>();

            if (!source.IsEditorOnly())
                bindings.Add(new Tuple<GameObject, GameObject>(source, target));

            foreach (GameObject sourceChild in source.Children)
            {
                GameObject target2 = FindTarget(sourceChild, target);
                if (target2 != null)
                {
                    Bind(sourceChild, target2);
                }
            }
        }

        /// <summary>
        /// First tries a child of targetParent with the same name. Otherwise it picks the first
        /// child of targetParent whose own children include the name of source's first child. For
        /// example, source "ArmL" with first child "Hand" matches a target "LeftArm" that has a
        /// child "Hand". It returns null when neither rule finds a match.
        /// </summary>
        GameObject FindTarget(GameObject source, GameObject targetParent)
        {
            GameObject target = targetParent.GetChildByName(source.Name, false);
            if (target != null)
                return target;

            if (source.ChildrenCount > 0)
            {
                string childName = source.Children.First().Name;
                foreach (GameObject potentialTarget in targetParent.Children)
                {
                    if (potentialTarget.Children.Select(y => y.Name).Contains(childName))
                        return potentialTarget;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds from scratch; call it after either hierarchy changes while the role stays the
        /// same.
        /// </summary>
        public void UpdateBindings()
        {
            bindings = null;
            if (role != null)
                Bind(role.GameObject, GameObject);
        }

        /// <summary>
        /// Clears through the property, so the handler is removed and RoleChangedEvent fires.
        /// </summary>
        private void OnRoleDestroyed(Component role)
        {
            this.Role = null;
        }
    }

    public class ActorActivatedEventArgs : RoutedEventArgs
    {
        public readonly ActorComponent Actor;

        public ActorActivatedEventArgs(ActorComponent actor)
        {
            Actor = actor;
        }
    }

    public class ActorDeactivatedEventArgs : RoutedEventArgs
    {
        public readonly ActorComponent Actor;

        public ActorDeactivatedEventArgs(ActorComponent actor)
        {
            Actor = actor;
        }
    }
}
