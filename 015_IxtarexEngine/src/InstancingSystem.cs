/*
 * A scene component that holds engine-wide switches for dynamic and static mesh instancing and
 * pushes them into the World, its active MeshComponents and its TagStaticMeshNode components. The
 * flags live in static fields, so every instance and the TagStaticMeshNode code read the same
 * values. Changing a property only acts when the value differs; it then calls the World setters
 * and walks the active components. On every scene load the current flags are reapplied, so newly
 * loaded components match. The static debug properties find the global instance lazily and forward
 * to the instance properties.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Templates;
using Ixtarex.Util;
using Component = Ixtarex.Engine.Component;
using HelpURLAttribute = Ixtarex.Util.HelpURLAttribute;

namespace Ixtarex.Engine
{
    [Component("Graphics/Instancing/Instancing System", false)]
    [KeepInHeadlessMode(false)]
    [ComponentSystem(ComponentSystemCreationMode.Required)]
    [HelpURL("https://docs.example/display/PHANTOM/Run+Time+Batching")]
    public class InstancingSystem : Component, IDisposable
    {
        private bool errorLogs;

        /// <summary>
        /// Shared across all instances; TagStaticMeshNode reads DynamicEnabled and StaticEnabled
        /// directly when deciding mesh state.
        /// </summary>
        public static bool DynamicEnabled = false;
        public static bool StaticEnabled = false;
        /// <summary>
        /// Set in OnCreate; TagStaticMeshNode's default validation requires it, so without an
        /// active IWorldRenderer that validation rejects every mesh.
        /// </summary>
        public static bool UseWorldRenderer = false;

        public bool UseDynamicInstancing
        {
            get { return DynamicEnabled; }
            set
            {
                if (DynamicEnabled != value)
                {
                    DynamicEnabled = value;

                    SetAllMeshesInstanciable(value);
                    World.SetUseInstancing(value, errorLogs);

                }


            }
        }
        
        
        public bool UseStaticInstancing
        {
            get { return StaticEnabled; }
            set
            {
                if (StaticEnabled != value)
                {
                    StaticEnabled = value;
                    World.SetUseStaticInstancing(value, errorLogs);
                    SetAllTagStaticInstanciable(value);

                }


            }
        }

        [TemplateIgnore(true)]
        public bool ErrorLogs
        {
            get { return errorLogs; }
            set
            {
                if (errorLogs != value)
                {
                    errorLogs = value;
                    // Reapplies the current dynamic flag so the World receives the new logging
                    // setting, since SetUseInstancing takes both arguments.
                    World.SetUseInstancing(DynamicEnabled, value);

                }

            }
        }


        protected override void OnCreate()
        {
            base.OnCreate();
            // Evaluated once at creation: true when at least one active IWorldRenderer exists;
            // renderers added later do not update it.
            UseWorldRenderer = World.EnumerateActiveComponents<IWorldRenderer>().Count() > 0;
            World.LoadedScene += World_LoadedScene;
        }

        public void Dispose()
        {
            // Undoes OnCreate's subscription and drops the static instancing nodes the World
            // built.
            World.ClearStaticInstancingNodes();
            World.LoadedScene -= World_LoadedScene;

        }



        private void World_LoadedScene(object sender, World.LoadingEventArgs e)
        {
            World.SetUseInstancing(DynamicEnabled, errorLogs);
            SetAllMeshesInstanciable(DynamicEnabled);
            SetAllTagStaticInstanciable(StaticEnabled);




        }

        private void SetAllMeshesInstanciable(bool value)
        {

            foreach (var meshComponent in World.EnumerateActiveComponents<MeshComponent>())
            {
                // When disabling, static meshes are skipped so they keep the state
                // TagStaticMeshNode gave them; e.g. value false with IsStatic true leaves the mesh
                // unchanged, while value true reaches every mesh.
                if (value || !meshComponent.IsStatic )
                  meshComponent.SetIsInstanciable(value);
            }
        }

        private void SetAllTagStaticInstanciable(bool value)
        {
            foreach (TagStaticMeshNode item in World.EnumerateActiveComponents<TagStaticMeshNode>())
            {
                if (value)
                    item.OnActivate();
                else
                    item.OnDeactivate();

            }
        }
        private static bool s_useInstancing;
        private static bool s_useStaticInstancing;
        private static bool s_errorLogsInstancing;
        private static InstancingSystem s_instancingSystem;
        [Debug("Graphics")]
        public static bool SUseInstancing
        {
            get { return s_useInstancing; }
            set

            {

                s_useInstancing = value;
                // The lookup is cached after the first success; if no global InstancingSystem
                // exists the value is still stored and the lookup is retried on the next set.
                if (s_instancingSystem == null)
                {
                    s_instancingSystem = GameApplication.Instance.World.GetGlobalComponent<InstancingSystem>();
                }

                if (s_instancingSystem != null)
                    s_instancingSystem.UseDynamicInstancing = value;
            }

        }
        
        [Debug("Graphics")]
        public static bool SUseStaticInstancing
        {
            get { return s_useStaticInstancing; }
            set

            {
                s_useStaticInstancing = value;
                if (s_instancingSystem == null)
                {
                    s_instancingSystem = GameApplication.Instance.World.GetGlobalComponent<InstancingSystem>();
                }

                if (s_instancingSystem != null)
                    s_instancingSystem.UseStaticInstancing = value;
            }

        }

       

        public static bool SErrorLogsInstancing
        {
            get { return s_errorLogsInstancing; }
            set
            {
                s_errorLogsInstancing = value;
                if (s_instancingSystem == null)
                {
                    s_instancingSystem = GameApplication.Instance.World.GetGlobalComponent<InstancingSystem>();
                }

                if (s_instancingSystem != null)
                    s_instancingSystem.ErrorLogs = value;
            }

        }

    }
}
