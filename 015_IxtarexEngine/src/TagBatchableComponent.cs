/*
 * A tag that marks a GameObject for run-time batching under a label. The label is registered with
 * the world's BatchSystemComponent whenever it is set, and offered in the editor as an editable
 * choice from that system's list. In the editor, child GameObject and component additions and
 * removals under the tagged object are forwarded to the batch system with the current label. This
 * forwarding is active from activation until OnStart, and again after OnStop. Every call to the
 * batch system uses a null check, so without one these steps do nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime;

using System.Collections.Generic;
using Ixtarex.Templates;

using Ixtarex.Aspects;

using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Util.HelpURLAttribute("https://wiki.example/display/PHANTOM/Run+Time+Batching")]
    [KeepInHeadlessMode(false)]
    [ComponentAttribute( "Graphics/Batching/Tag Batchable" )]
    public class TagBatchableComponent : TagComponent, IFastAccess
    {
        #region Private Properties
        /// <summary>
        /// The label used until one is set; the Label setter is bypassed here, so it is not
        /// registered with the batch system.
        /// </summary>
        private string label = "Default";

        /// <summary>
        /// Hides the Label field in the editor while the tag's Ignore flag is set.
        /// </summary>
        private bool IsLabelVisible
        {
            get
            {
                return !this.Ignore;
            }
        }
        #endregion

        #region Public API
        public TagBatchableComponent() { }
        /// <summary>
        /// Goes through the Label setter, so the label is also added to the batch system's list.
        /// </summary>
        public TagBatchableComponent( string label )
        {
            this.Label = label;
        }

        [Description( "Batch the Game Object with all Batcher that match this Label." )]
        [Util.VisibleIf("IsLabelVisible")]
        [Util.ChoiceAttribute("Labels", Editable = true)]
        public string Label
        {
            get
            {
                return this.label;
            }

            // Stores the value, then registers it through AddLabel, which drops duplicates.
            // Objects already given to batchers under the old label stay in those batchers.
            set
            {
                this.label = value;
                this.World.WorldComponents.GetComponent<BatchSystemComponent>()?.AddLabel(value);
            }
        }

        /// <summary>
        /// Without a batch system it falls back to a full world scan. Otherwise it copies the
        /// system's list into a label-to-itself dictionary. Dictionary.Add throws ArgumentException
        /// if that list holds a duplicate, which can happen when Labels is set directly.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        private Dictionary<string, string> Labels
        {
            get
            {
                BatchSystemComponent component = this.World.WorldComponents.GetComponent<BatchSystemComponent>();
                if (component == null) {
                    return BatchSystemComponent.ScanLabels(this.World);
                } else {
                    Dictionary<string, string> format = new Dictionary<string, string>();
                    foreach (string label in component.Labels) {
                        format.Add(label, label);
                    }
                    return format;
                }
            }
        }
        #endregion

        #region Component Interface
        /// <summary>
        /// Subscriptions are made only in the editor, and OnDeactivate removes the same four.
        /// </summary>
        public override void OnActivate()
        {
            if ( MainLoop.IsEditor )
            {
                this.GameObject.AnyChildGameObjectAdded   += this.GameObject_AnyChildGameObjectAdded;
                this.GameObject.AnyChildGameObjectRemoved += this.GameObject_AnyChildGameObjectRemoved;
                this.GameObject.AnyChildComponentAdded    += this.GameObject_AnyChildComponentAdded;
                this.GameObject.AnyChildComponentRemoved  += this.GameObject_AnyChildComponentRemoved;
            }
        }

        public override void OnDeactivate()
        {
            if ( MainLoop.IsEditor )
            {
                this.GameObject.AnyChildGameObjectAdded   -= this.GameObject_AnyChildGameObjectAdded;
                this.GameObject.AnyChildGameObjectRemoved -= this.GameObject_AnyChildGameObjectRemoved;
                this.GameObject.AnyChildComponentAdded    -= this.GameObject_AnyChildComponentAdded;
                this.GameObject.AnyChildComponentRemoved  -= this.GameObject_AnyChildComponentRemoved;
            }
        }

        /// <summary>
        /// Detaches the child listeners in the editor while running. OnStop reattaches them, so the
        /// listening is off between OnStart and OnStop. Each += here must stay paired with a -= to
        /// avoid duplicate handlers.
        /// </summary>
        public override void OnStart()
        {
            if ( MainLoop.IsEditor )
            {
                this.GameObject.AnyChildGameObjectAdded   -= this.GameObject_AnyChildGameObjectAdded;
                this.GameObject.AnyChildGameObjectRemoved -= this.GameObject_AnyChildGameObjectRemoved;
                this.GameObject.AnyChildComponentAdded    -= this.GameObject_AnyChildComponentAdded;
                this.GameObject.AnyChildComponentRemoved  -= this.GameObject_AnyChildComponentRemoved;
            }
        }

        public override void OnStop()
        {
            if ( MainLoop.IsEditor )
            {
                this.GameObject.AnyChildGameObjectAdded   += this.GameObject_AnyChildGameObjectAdded;
                this.GameObject.AnyChildGameObjectRemoved += this.GameObject_AnyChildGameObjectRemoved;
                this.GameObject.AnyChildComponentAdded    += this.GameObject_AnyChildComponentAdded;
                this.GameObject.AnyChildComponentRemoved  += this.GameObject_AnyChildComponentRemoved;
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Editor-only objects are skipped. The label is read when the event fires, so a label
        /// change affects only later children.
        /// </summary>
        private void GameObject_AnyChildGameObjectAdded( object sender, GameObjectListItemArgs e )
        {
            if ( !e.GameObject.IsEditorOnly() )
            {
                this.World.WorldComponents.GetComponent<BatchSystemComponent>()?.Add( this.Label, e.GameObject );
            }
        }

        private void GameObject_AnyChildGameObjectRemoved( object sender, GameObjectListItemArgs e )
        {
            if ( !e.GameObject.IsEditorOnly() )
            {
                this.World.WorldComponents.GetComponent<BatchSystemComponent>()?.Remove( this.Label, e.GameObject );
            }
        }

        /// <summary>
        /// Uses the Component overload, so the batch system forwards the component itself rather
        /// than its GameObject.
        /// </summary>
        private void GameObject_AnyChildComponentAdded( object sender, ComponentListItemArgs e )
        {
            if ( !e.Component.IsEditorOnly() )
            {
                this.World.WorldComponents.GetComponent<BatchSystemComponent>()?.Add( this.Label, e.Component );
            }
        }

        private void GameObject_AnyChildComponentRemoved( object sender, ComponentListItemArgs e )
        {
            if ( !e.Component.IsEditorOnly() )
            {
                this.World.WorldComponents.GetComponent<BatchSystemComponent>()?.Remove( this.Label, e.Component );
            }
        }
        #endregion
    }
}
