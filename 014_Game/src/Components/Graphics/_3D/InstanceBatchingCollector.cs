/*
 * Keeps a mesh collector in the batching manager's registry while it is active, grouped under a
 * rule ID chosen from the manager's batch process name map. Activation registers it and
 * deactivation unregisters it. Changing RuleID while active unregisters and then registers again,
 * so the manager picks up the new rule. GetManager is virtual, and the registration paths skip
 * their work when it returns null. The IFastAccess members expose the same fields and properties
 * by numeric token and hand tokens of other levels to the base class.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;
using Ixtarex.Engine.Math;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Game.Utils;

namespace Game.Components.Graphics._3D
{
    [Component("Graphics/InstanceBatchingCollector")]
    [KeepInHeadlessMode(false)]
    public class InstanceBatchingCollector : MeshComponentCollector, FastAccessMapping<InstanceBatchingCollector,  InstanceBatchingManager.InstanceBatchingCollectorData>.IFastAccessRegistryField, IFastAccess
    {
        /// <summary>
        /// Returns the shared manager instance; subclasses can override it to supply another
        /// manager, and null turns registration off.
        /// </summary>
        protected virtual  InstanceBatchingManager GetManager() => InstanceBatchingManager.GetInstance();
        [Browsable(false)]
        [TemplateIgnore(true)]
        public FastAccessMapping<InstanceBatchingCollector, InstanceBatchingManager.InstanceBatchingCollectorData>.Registry REG { get; set; }

 
        public override void OnActivate()
        {
            base.OnActivate();
            // Registration comes after the base activation, and OnDeactivate unregisters before
            // the base deactivation, so the collector is registered only within its active period.
            Register();

         }

        public override void OnDeactivate()
        {
            Unregister();
            base.OnDeactivate();
        }


        private void Register()
        {
            InstanceBatchingManager manager = GetManager();
            if (manager != null)
            {
                manager.Register(this);
            }
        }

        private void Unregister()
        {
            InstanceBatchingManager manager = GetManager();
            if (manager != null)
            {
                // Checking first avoids unregistering a collector that was never added, e.g. when
                // the manager was null at activation.
                if (manager.IsRegistered(this))
                {
                    manager.Unregister(this);
                }
            }
        }

        /// <summary>
        /// Without a manager this is a new empty dictionary, so any RuleID then falls back to an
        /// empty string.
        /// </summary>
        public Dictionary<string, string> BatchProcessNameMap => GetManager()?.BatchProcessNameMap ?? new Dictionary<string, string>();

        private string RuleID_Internal = "";
        [ChoiceAttribute("BatchProcessNameMap")]
        public string RuleID
        {
            get { return RuleID_Internal; }
            set
            {
                // Only a real change does anything; setting the current ID again does not
                // re-register.
                if (RuleID_Internal != value)
                {
                    // Null and IDs missing from the map are stored as an empty string; e.g. with a
                    // map holding only "Trees", setting "Rocks" stores "".
                    if (value != null && BatchProcessNameMap.ContainsKey(value))
                    {
                        RuleID_Internal = value;
                    }
                    else
                    {
                        RuleID_Internal= "";
                    }

                    //reregister
                    InstanceBatchingManager manager = GetManager();
                    if (manager != null)
                    {
                        // An inactive collector only stores the ID; OnActivate registers it later.
                        if (Active)
                        {
                            // Removing the old entry first means the collector is never registered
                            // twice.
                            if (manager.IsRegistered(this))
                            {
                                manager.Unregister(this);
                            }

                            // A null or empty ID leaves an active collector unregistered.
                            if (value != null && value.Length > 0)
                            {
                                manager.Register(this);
                            }
                        }
                    }
                  

                }
            }
        }

        [TemplateIgnore(true)]
        [Category("RenderingInfo")]
        [Browsable(true)]
        public List<string> BatchingDataInfo { get; set; } = new List<string>();

        void global::Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
            case 1:
                this.RuleID_Internal = (string)value;
                break;
            case 2:
                this.REG = (FastAccessMapping<InstanceBatchingCollector, InstanceBatchingManager.InstanceBatchingCollectorData>.Registry)value;
                break;
            case 3:
                // BatchProcessNameMap is computed and has no setter, so writes for token 3 are
                // discarded.
                break;
            case 4:
                this.RuleID = (string)value;
                break;
            case 5:
                this.BatchingDataInfo = (List<string>)value;
                break;
            default:
                {
                    throw new global::Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }

        object global::Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
            case 1:
                return this.RuleID_Internal;
            case 2:
                return this.REG;
            case 3:
                return this.BatchProcessNameMap;
            case 4:
                return this.RuleID;
            case 5:
                return this.BatchingDataInfo;
            default:
                {
                    throw new global::Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }

        private static System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetInstanceBatchingCollectorFastToken(global::Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // Built lazily under the method's lock; each of the five keys pairs this type's name
            // with one member name.
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int>(5)
            {
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.InstanceBatchingCollector", "RuleID_Internal")] = 1,
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.InstanceBatchingCollector", "REG")] = 2,
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.InstanceBatchingCollector", "BatchProcessNameMap")] = 3,
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.InstanceBatchingCollector", "RuleID")] = 4,
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.InstanceBatchingCollector", "BatchingDataInfo")] = 5,
            };
            int token;
            // Keys not in this map go to MeshComponentCollector with the level raised by one; a
            // hit is tagged with the level in bits 24 and up, e.g. token 5 at level 1 becomes
            // 0x01000005.
            if (!(__FastAccessMap.TryGetValue(fastTokenKey, out token))) return MeshComponentCollector.had(fastTokenKey, level + 1); token |= level << 24;
            return token;
        }
    }
}
