using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Map;
using Game.Data.Misc;
using Ixtarex.Engine;

namespace Game.Visuals.GroundDecorations.Generic
{
    /* GroundDecoration
     * Contains logic for toggling modules on/off.
     * Contains module meta-data in a template setup, in order to get info about it when needed.
     * Because templates aren't instances, we need instances to be able to construct some gameplay elements.
     * For example, an instance has childrens, but the template does not.
     * 
     * In short words, the template will be updated via modifying an instance.
     * This instance isn't nessesarily on the map, but is the "master class" holding the meta-info of its
     * children.
     */
    public abstract class GroundDecoration : IDisposable
    {
        // Contains shared data across all decoration instances with the same type
        private class ModuleMetaInfo
        {
            // Templates paths 
            public string[] paths;

            public ModuleMetaInfo (int size)
            {
                paths = new string[size];
            }

            /// <summary>
            /// Shares the same paths array rather than copying it, so SetModule on one instance is
            /// seen by every instance of the type.
            /// </summary>
            public ModuleMetaInfo (ModuleMetaInfo other)
            {
                paths = other.paths;
            }
        }

        // Contains instance specific data. Uses shared data from the meta-info class.
        private class ModuleInfo : ModuleMetaInfo
        {
            // The synthesized modules (will be the same size as the shared module's path data in the meta-info class)
            public GameObject[] modules;

            public ModuleInfo(ModuleMetaInfo meta) : base(meta)
            {
                modules = new GameObject[paths.Length];
            }
        }

        private GroundComponent _owner;
        private Vector3 _pos;
        private GroundDecorationModuleTable _data;

        // Shared among decorations of the same type
        private static readonly Dictionary<Type, ModuleMetaInfo> s_modules = new Dictionary<Type, ModuleMetaInfo>();

        // Instance specific stuff
        private ModuleInfo _info;

        protected GroundDecoration(GroundComponent owner, Vector3 pos, string dataName)
        {
            _owner = owner;
            _pos = pos;
            _data = Game.Data.Misc.GroundDecorations.GetModulesTable(dataName);
            // GetType returns the most derived type, so subclasses get their own entry.
            _Init(this.GetType());
        }

        /// <summary>
        /// Modules go back to the pools rather than being destroyed. The instance is unusable
        /// afterwards because _info is null.
        /// </summary>
        public virtual void Dispose()
        {
            // Destroy modules
            ToggleOff(Enumerable.Range(0, _info.modules.Length).ToArray());

            // Free references
            _owner = null;
            _data = null;
            _info = null;
        }

        private void _Init(Type type)
        {
            ModuleMetaInfo metaInfo;
            if (s_modules.TryGetValue(type, out metaInfo))
            {
                // Module already initialized
                _info = new ModuleInfo(metaInfo);
            }
            else
            {
                // The size comes from the first instance's table. Every later instance uses this
                // same length.
                s_modules.Add(type, metaInfo = new ModuleMetaInfo(_data.Count));
                _info = new ModuleInfo(metaInfo);

                // Init module
                _InitModules();
            }
        }

        private void _InitModules()
        {
            for (int i = 0, c = _data.Count; i < c; i++)
            {
                // A null table row leaves a null path. Obtaining such a module yields null, so it
                // stays off.
                SetModule(i, _data[i]?.TemplatePath);
            }
        }

        protected void SetModule(int idx, string path)
        {
            _info.paths[idx] = path;
        }

        /// <summary>
        /// Does nothing if the module is already in the requested state, so repeated calls are
        /// harmless.
        /// </summary>
        private void _Toggle(bool visible, int index)
        {
            if (visible && _info.modules[index] == null)
            {
                // Create module
                _info.modules[index] = ObjPools.ObtainInstance(_owner.World, _info.paths[index], _pos);
            }
            else if (!visible && _info.modules[index] != null)
            {
                // Destroy module
                ObjPools.ReturnInstance(_owner.World, _info.paths[index], _info.modules[index]);
                _info.modules[index] = null;
            }
        }

        protected void Toggle(bool visible, params int[] indexes)
        {
            for (int i = 0, c = indexes.Length; i < c; i++)
            {
                _Toggle(visible, indexes[i]);
            }
        }

        protected void ToggleOn(params int[] indexes) => Toggle(true, indexes);
        protected void ToggleOff(params int[] indexes) => Toggle(false, indexes);

        /// <summary>
        /// Only indexes in refIndexes are touched. Each one is turned on if it appears in onIndexes
        /// and off otherwise, so an on index missing from the refs is ignored.
        /// </summary>
        protected void Toggle(int[] refIndexes, int[] onIndexes)
        {
            HashSet<int> onHash = new HashSet<int>(onIndexes);
            for (int i = 0, c = refIndexes.Length; i < c; i++)
            {
                _Toggle(onHash.Contains(refIndexes[i]), refIndexes[i]);
            }
        }
    }
}
