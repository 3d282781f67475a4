/*
 * Routes GameObjects and components that carry a batchable tag to every active run-time batcher
 * whose label equals the tag's label. On activation it subscribes to the world's group of
 * TagBatchableComponent, so later tag additions and removals are forwarded, and it replays the
 * tags already in the group. On deactivation it unsubscribes and removes those tagged objects from
 * their matching batchers. It also keeps a public label list, filled from a world scan the first
 * time it activates with an empty list, which tags extend through AddLabel.
 */
using System.Linq;
using System.Runtime;
using System.Collections;
using System.Collections.Generic;

using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [ComponentAttribute( "Graphics/Batching/Batch System" )]
    [Util.HelpURLAttribute("https://wiki.example/display/PHANTOM/Run+Time+Batching")]
    [KeepInHeadlessMode(false)]
    [ComponentSystem( ComponentSystemCreationMode.Required )]
    public class BatchSystemComponent : Component, IFastAccess
    {
        #region Private Data
        /// <summary>
        /// Set in OnActivate and read in OnDeactivate, so OnDeactivate assumes OnActivate has run
        /// first.
        /// </summary>
        private ComponentGroup Batchables { get; set; }
        #endregion

        #region Component Interface
        public override void OnActivate()
        {
            this.Batchables = this.World.GetGroup<TagBatchableComponent>();
            this.Batchables.ComponentAdded   += this.OnTagAdded;
            this.Batchables.ComponentRemoved += this.OnTagRemoved;

            // Tags already in the group get no add event from this new subscription, so they are
            // pushed to their batchers here.
            if ( this.Batchables.Components.Any() )
            {
                this.OnTagsAdded( this.Batchables.Components, this.Batchables );
            }

            // The scan runs only while the list is empty, so a label added through AddLabel before
            // activation stops the scan. ScanLabels maps each label to itself, so the keys are the
            // labels.
            if ( Labels.Count == 0 )
            {
                foreach ( KeyValuePair<string, string> pair in BatchSystemComponent.ScanLabels(this.World) )
                {
                    this.Labels.Add( pair.Key );
                }
            }
        }

        public override void OnDeactivate()
        {
            this.Batchables.ComponentAdded   -= this.OnTagAdded;
            this.Batchables.ComponentRemoved -= this.OnTagRemoved;

            if ( this.Batchables.Components.Any() )
            {
                this.OnComponentsRemoved( this.Batchables.Components, this.Batchables );
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Matching uses string equality, which is case-sensitive: "Default" and "default" reach
        /// different batchers. The query is lazy and runs again on each foreach, so batchers
        /// activated later are found. Objects routed earlier are not re-sent to them.
        /// </summary>
        private IEnumerable<RunTimeBatcherComponent> Batchers(string label)
        {
            return this.World.EnumerateActiveComponents<RunTimeBatcherComponent>().Where( b => b.Label == label );
        }
        #endregion

        #region Tag Callbacks
        private void OnTagAdded( Component component, ComponentGroup group )
        {
            // The group holds TagBatchableComponent, so the cast is expected to succeed. The
            // GameObject goes to each batcher whose label matches.
            TagBatchableComponent component_BAK = component as TagBatchableComponent;

            foreach ( RunTimeBatcherComponent batcher in this.Batchers(component_BAK.Label) )
            {
                batcher.Add( component_BAK.GameObject );
            }
        }

        private void OnTagsAdded( IEnumerable<Component> components, ComponentGroup group )
        {
            foreach ( Component component in components )
            {
                TagBatchableComponent component_BAK = component as TagBatchableComponent;

                foreach ( RunTimeBatcherComponent batcher in this.Batchers(component_BAK.Label) )
                {
                    batcher.Add( component_BAK.GameObject );
                }
            }
        }

        private void OnTagRemoved( Component component, ComponentGroup group )
        {
            TagBatchableComponent component_BAK = component as TagBatchableComponent;

            foreach ( RunTimeBatcherComponent batcher in this.Batchers(component_BAK.Label) )
            {
                batcher.Remove( component_BAK.GameObject );
            }
        }

        /// <summary>
        /// Mirrors OnTagsAdded. The GameObject of each tag still in the group is removed from its
        /// matching batchers.
        /// </summary>
        private void OnComponentsRemoved( IEnumerable<Component> components, ComponentGroup group )
        {
            foreach ( Component component in components )
            {
                TagBatchableComponent component_BAK = component as TagBatchableComponent;

                foreach ( RunTimeBatcherComponent batcher in this.Batchers(component_BAK.Label) )
                {
                    batcher.Remove( component_BAK.GameObject );
                }
            }
        }
        #endregion

        #region Public API
        /// <summary>
        /// The setter is public, and Add does not dedupe, so the list can hold duplicates until
        /// AddLabel rebuilds it.
        /// </summary>
        public List<string> Labels { get; set; } = new List<string>();

        /// <summary>
        /// Appends the label, then rebuilds the list without duplicates, keeping first-occurrence
        /// order. For example, [A, B] plus A becomes [A, B, A] and then [A, B]. Labels then points
        /// to a new list instance.
        /// </summary>
        public void AddLabel(string label) {
            Labels.Add(label);
            Labels = Labels.Distinct().ToList();
        }

        /// <summary>
        /// When no active batcher has this label, nothing happens. The GameObject and Component
        /// overloads call the batcher's matching overload.
        /// </summary>
        public void Add( string label, GameObject go )
        {
            foreach ( RunTimeBatcherComponent batcher in this.Batchers(label) )
            {
                batcher.Add( go );
            }
        }

        public void Remove( string label, GameObject go )
        {
            foreach ( RunTimeBatcherComponent batcher in this.Batchers(label) )
            {
                batcher.Remove( go );
            }
        }

        public void Add( string label, Component component )
        {
            foreach ( RunTimeBatcherComponent batcher in this.Batchers(label) )
            {
                batcher.Add( component );
            }
        }

        public void Remove( string label, Component component )
        {
            foreach ( RunTimeBatcherComponent batcher in this.Batchers(label) )
            {
                batcher.Remove( component );
            }
        }

        /// <summary>
        /// Collects the union of labels from every tag and every batcher in the world, and the
        /// HashSet drops repeats. For example, tags "A", "A" and a batcher "B" give {A, B}. The
        /// result maps each label to itself, the same shape TagBatchableComponent.Labels returns.
        /// </summary>
        public static Dictionary<string, string> ScanLabels(World world) {
            HashSet<string> labels = new HashSet<string>();
            {
                ComponentGroup batchables = world.GetGroup<TagBatchableComponent>();
                foreach (Component tag in world.EnumerateGroupComponents(batchables)) {
                    TagBatchableComponent tag_BAK = tag as TagBatchableComponent;

                    labels.Add(tag_BAK.Label);
                }
            }
            {
                ComponentGroup batchers = world.GetGroup<RunTimeBatcherComponent>();
                foreach (Component batcher in world.EnumerateGroupComponents(batchers)) {
                    RunTimeBatcherComponent batcher_BAK = batcher as RunTimeBatcherComponent;

                    labels.Add(batcher_BAK.Label);
                }
            }

            // The dictionary's order follows the HashSet's enumeration order, not the order of
            // discovery.
            Dictionary<string, string> format = new Dictionary<string, string>();
            {
                foreach (string label in labels) {
                    format.Add(label, label);
                }
            }
            return format;
        }
        #endregion
    }
}
