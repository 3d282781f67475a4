using Game.Components.DebugUtilities;
using Game.Components.Util;
using Game.Data;
using Game.Data.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;
using Ixtarex.Dlc;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GLUD = Ixtarex.Engine.UI.Diagnostics;

namespace Game.Components
{
    [Component("Settings/", false)]
    [FastAccess]
    public class GameDllComponent : Ixtarex.Engine.Component
    {
        public static readonly SafeLoader<GameDllComponent> SafeLoader = new SafeLoader<GameDllComponent>();

        static DateTime s_clientLastUpdate;

        [Category("DataScope"), Browsable(true)]
        public BaseData.EDataScopeFlag ActiveDataScope { get; set; } = BaseData.EDataScopeFlag.ClientDefault;

        [Browsable(true)]
        public bool EnableSave 
        {
            get { return GameDll.SaveEnabled; }
            set { GameDll.SaveEnabled = value; }
        }

        #region Component methods

        protected override void OnCreate()
        {
            EngineOnline.EngineOnlineDll.OnCreate();
            base.OnCreate();
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
            EngineOnline.EngineOnlineDll.OnCreate();
            Util.UnfoldBlocker.Init();
            SafeLoader.RaiseLoad(this);
        }

        public override void OnStop()
        {
            EngineOnline.EngineOnlineDll.OnStop();
            Scheduler.CancelAllUpdates();
            SafeLoader.ClearInstance(this);
            _DEBUG_HideOSD();
            base.OnStop();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            Scheduler.HandleQueuedUpdates();
            GameDll.DEBUG_PrintLeaks();
            _DEBUG_Update();
        }

        #endregion

        #region OSD

        void _DEBUG_ShowOSD()
        {
            var dbg = DebugComponent.GetInstance();
            if (dbg != null)
            {
                dbg.OnScreenDisplayHandler -= _DEBUG_OnScreenDisplay;
                dbg.OnScreenDisplayHandler += _DEBUG_OnScreenDisplay;
            }
        }
        void _DEBUG_HideOSD()
        {
            var dbg = DebugComponent.GetInstance();
            if (dbg != null)
            {
                dbg.OnScreenDisplayHandler -= _DEBUG_OnScreenDisplay;
            }
        }
        string _DEBUG_OnScreenDisplay()
        {
            var now = DateTime.Now;
            return string.Format("Client: {0}\n", (now - s_clientLastUpdate).TotalSeconds);
        }
        void _DEBUG_Update()
        {
            s_clientLastUpdate = DateTime.Now;
        }

        #endregion

        #region DebugCommands

#if !GAME_DEMO

        [GLUD.Debug("Profiling")]
        public static void DEBUG_GarbageCollect()
        {
            Console.WriteLine("Garbage collecting...");
            GameDll.DEBUG_GarbageCollect();
        }

        [GLUD.Debug("Profiling")]
        public static async void DEBUG_GarbageCollectDelayed()
        {
            Console.WriteLine("Garbage collecting... (in 5 sec.)");
            await Task.Delay(TimeSpan.FromSeconds(5));
            DEBUG_GarbageCollect();
        }

        [GLUD.Debug("Profiling")]
        public static void DEBUG_FlushPools()
        {
            Visuals.ObjPools.FlushPools();
            Visuals.ObjPools.FlushTemplates();
        }

        [Flags]
        public enum EDumpOptions
        {
            NONE = 0,

            AllPositions = 1,
            NonZeroPosition = 1 << 1,
            SmartPosition = 1 << 2,
            MemSizes = 1 << 3,
            ShowComponents = 1 << 4,
            SkipIrrelevants = 1 << 5,

            DEFAULT = SmartPosition | ShowComponents,
        }

        void _DEBUG_DumpHierarchyOf(GameObject go, EDumpOptions options)
        {
        }

        public void DEBUG_DumpHierarchy(EDumpOptions options = EDumpOptions.DEFAULT)
        {
            _DEBUG_DumpHierarchyOf(World.Root, options);
        }

        public void DEBUG_DumpHierarchyOf(GameObject go, EDumpOptions options = EDumpOptions.DEFAULT)
        {
            _DEBUG_DumpHierarchyOf(go, options);
        }

        public void DEBUG_CleanTemplates()
        {
            World.Root.FindObjectsByPredicate(GameExt.FindDirection.Leaf, delegate (GameObject go)
            {
                ((ITemplatable)go).Template = null;
                return false;
            });
        }

        static int? _GetMemUsageOf(object o)
        {
            return null;
        }

        public void DEBUG_FixBuildingsCorruption(GameObject root)
        {
            const string kPrefix = "tycoon_building_";

            var badBuildings = root.Children.Where((c) => c.Template == null && c.Name.StartsWith(kPrefix));
            foreach (var bad in badBuildings)
            {
                var sharpPos = bad.Name.IndexOf('#');
                var name = sharpPos == -1 ? bad.Name : bad.Name.Substr(0, sharpPos); // assuming name is of the form "tycoon_building_XYZ#..."
                var dataName = name.Substring(kPrefix.Length);
                var buildingData = Data.Buildings.Table.Where((d) => d.Id.Contains(dataName)).FirstOrDefault();
                if (buildingData is object)
                {
                    Console.WriteLine("Fixing '" + bad.Name + "' with data '" + dataName + "' using template '" + buildingData.TemplatePath + "'.");
                    var template = TObject.FromFile(buildingData.TemplatePath);
                    var ctx = new TemplateContext();
                    var tmpPos = bad.LocalPosition;
                    ctx["World"] = bad.World;
                    template?.ApplyTo(bad, (ApplyOptions)3, ctx);
                    bad.LocalPosition = tmpPos;
                }
            }
        }

        static void _DEBUG_PrintObject(GameObject go, TextWriter writer, string indent, EDumpOptions options, string label = null)
        {
            writer.WriteLine(string.Format("{0}{1} {2}: S={3,-5}, WS={4,-5}, A={5,-5}, E={6,-5}, U={7,-5}", indent, go.Name, label == null ? string.Empty : label + " ", go.CanSave, go.WillBeSaved(), go.Active, go.Enabled, go.Untemplated));

            if (options.HasFlag(EDumpOptions.AllPositions) || options.HasFlag(EDumpOptions.NonZeroPosition) && go.WorldPosition != Vector3.Zero || options.HasFlag(EDumpOptions.SmartPosition) && go.LocalPosition != Vector3.Zero)
            {
                writer.WriteLine(string.Format("{0}    › Position : <{1}, {2}, {3}> => <{4}, {5}, {6}>", indent, go.LocalPosition.X, go.LocalPosition.Y, go.LocalPosition.Z, go.WorldPosition.X, go.WorldPosition.Y, go.WorldPosition.Z));
            }
            if (options.HasFlag(EDumpOptions.MemSizes))
            {
                var memSize = _GetMemUsageOf(go);
                if (memSize != null)
                {
                    writer.WriteLine($"{indent}    › Mem : {memSize}");
                }
            }
        }

        // Dump hierarchy of gameObject
        public static void DEBUG_PrintHierarchy(GameObject go, TextWriter writer, int level = 0, EDumpOptions options = EDumpOptions.DEFAULT)
        {
            if (go != null)
            {
                string indent = new string(' ', level * 4);
                writer = writer ?? Console.Out;

                var isIrrelevant = options.HasFlag(EDumpOptions.SkipIrrelevants) && (go.Name.Contains("Materials")
                                                                                  || go.Name.Contains("Defaults")
                                                                                  || go.Name.Contains("ART_TEMPLATE")
                                                                                  || go.Name.Contains("MenuRoom")
                                                                                  || go.Name.Contains("Animated_Props")
                                                                                  || go.Name.Contains("Tycoon_Temp_Building")
                                                                                  || go.Name.Contains("Tutorials")
                                                                                  || go.Name.Contains("grid_highlight")
                                                                                  || go.Name.Contains("GarageCars")
                                                                                  || go.Name.Contains("TrafficCars")
                                                                                  || go.Name.Contains("Scene Components")
                                                                                  || go.Name.Contains("Level Components"));

                if (isIrrelevant)
                {
                    _DEBUG_PrintObject(go, writer, indent, options, "(TRUNCATED)");
                    return;
                }

                if (!options.HasFlag(EDumpOptions.ShowComponents) || go.ComponentsCount == 0)
                {
                    _DEBUG_PrintObject(go, writer, indent, options);
                }
                else
                {
                    var maxLen = go.Name.Length;
                    var cs = go.Components.Select((c) =>
                    {
                        var cn = c.GetType().Name + "('" + c.Name + "')";
                        var cis = string.Format("S={0,-5}, WS={1,-5}, A={2,-5}, E={3,-5}", c.CanSave, c.WillBeSaved(), c.Active, c.Enabled);
                        var ci = (c as IDumpableObject)?.DumpInfo;
                        maxLen = Math.Max(maxLen, cn.Length);
                        isIrrelevant = options.HasFlag(EDumpOptions.SkipIrrelevants) && (isIrrelevant
                                                                                      || c is Game.Components.Gameplay.Buildings.ObstructionComponent
                                                                                      || c is Game.Components.Map.MapExpansionComponent
                                                                                      || c is MeshComponent);
                        return (cn, c, cis, ci);
                    }).ToList();

                    if (isIrrelevant)
                    {
                        _DEBUG_PrintObject(go, writer, indent, options, "(TRUNCATED)");
                        return;
                    }

                    _DEBUG_PrintObject(go, writer, indent, options, "~~~~~~"+new string('~', maxLen-go.Name.Length));
                    for (int i = 0, e = cs.Count; i != e; ++i)
                    {
                        var t = cs[i];
                        writer.WriteLine(indent + "    *" + t.cn + " ." + new string('.', maxLen - t.cn.Length) + " : " + t.cis);
                        if (t.ci != null)
                        {
                            if (!t.ci.Contains(Environment.NewLine))
                            {
                                writer.WriteLine(indent + "     {" + t.ci + "}");
                            }
                            else
                            {
                                writer.WriteLine(indent + "     {");
                                foreach (var line in t.ci.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                                    writer.WriteLine(indent + "        " + line);
                                writer.WriteLine(indent + "     }");
                            }
                        }
                    }
                }

                writer.Flush();
                go.Children.ForEach((c) => DEBUG_PrintHierarchy(c, writer, level + 1, options));
            }
        }

#endif // !GAME_DEMO

        #endregion


        public interface IDumpableObject
        {
            string DumpInfo { get; }
        }
    }

    public class FederationRequestFailedEventArgs : EventArgs
    {
        public OnlineRequestFailedException Exception { get; }

        public FederationRequestFailedEventArgs(OnlineRequestFailedException exception)
        {
            Exception = exception;
        }
    }
}
