/*
 * A debug component that links game code to a debug menu and an on-screen display, and adds static
 * debug commands and line-drawing helpers. One instance is found through GetInstance and cached in
 * a static field until that instance is destroyed. Game code asks the component to create, remove,
 * show or hide menu objects; it does nothing unless a listener has subscribed to the matching
 * event. For clipboard text, the component calls requestClipBoardValue and expects the handler to
 * write TextFromClipBoard before the call returns. The IFastAccess members read and write fields
 * by integer token, and GetFastAccessToken builds those tokens with the level in the top bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;


namespace Game.Components.DebugUtilities
{
    [Component("DebugUtilities/DebugComponent", false)]
    [KeepInHeadlessMode(false)]
    public class DebugComponent : Component,IFastAccess
    {
        /// <summary>
        /// Buffer that GetClipBoardValue clears and the requestClipBoardValue handler fills.
        /// </summary>
        public string TextFromClipBoard = "";
        /// <summary>
        /// Maps each text field name to the owner and property given when it was created; an entry
        /// is removed only through RemoveMenuObject.
        /// </summary>
        public Dictionary<string, ValueToUpdate> ValuesToUpdate { get; private set; } = new Dictionary<string, ValueToUpdate>();

        /// <summary>
        /// Cleared on the first OnUpdate; nothing else in this class reads it.
        /// </summary>
        private bool _firstUpdate = true;

        /// <summary>
        /// Each subscriber returns one piece of text; GetOnScreenDisplayText joins the pieces.
        /// </summary>
        public delegate string OnScreenDisplay();

        public enum TypeElement { Textfield }
        public enum TypeAction { Create, Update, Destroy, Show, Hide }

        /// <summary>
        /// Must set TextFromClipBoard synchronously, because GetClipBoardValue reads the field
        /// straight after invoking this.
        /// </summary>
        public Action requestClipBoardValue;

        private GlobalOnScreenDisplayComponent _buildInfoOSD;

        /// <summary>
        /// Multicast delegate; every method in its invocation list adds one separator-terminated
        /// part to the display text.
        /// </summary>
        public DebugComponent.OnScreenDisplay OnScreenDisplayHandler;

        /// <summary>
        /// Shared by all instances; OnDestroy clears it only when the destroyed instance is the
        /// cached one.
        /// </summary>
        private static DebugComponent _cachedDbgComponent;

        public event EventHandler<DgMObjectEventArgs> OnDebugMenuObjectAction;
        public event EventHandler<DgMObjectCreatedEventArgs> OnDebugMenuObjectCreated;
        public event EventHandler<DgMEventShowArgs> OnDebugMenuShow;

        /// <summary>
        /// Searches the world components only while the cache is null, so a failed search (no
        /// component, or WorldComponents null) returns null and is retried on the next call.
        /// </summary>
        public static DebugComponent GetInstance()
        {
            if (_cachedDbgComponent == null)
                _cachedDbgComponent = GameApplication.Instance.World.WorldComponents?.FindComponent<DebugComponent>(GameExt.FindDirection.Leaf);
            return _cachedDbgComponent;
        }

        /// <summary>
        /// Clearing the cache before base teardown stops GetInstance from returning a destroyed
        /// component.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_cachedDbgComponent == this)
                _cachedDbgComponent = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Defaults to true, so the dump commands below add ShowComponents unless it is switched
        /// off.
        /// </summary>
        [Debug("Debug")]
        public static bool DBG_DumpComponents { get; set; } = true;

        [Debug("Debug")]
        public static void DBG_DumpWorld()
        {
            // Each DBG_ command looks up the GameDllComponent from the world root and does nothing
            // when none is found, because of the ?. call.
            var gamedll = GameDll.World.Root.FindComponent<GameDllComponent>(GameExt.FindDirection.Leaf);
            GameDllComponent.EDumpOptions opts = GameDllComponent.EDumpOptions.NONE;
            if (DBG_DumpComponents)
                opts |= GameDllComponent.EDumpOptions.ShowComponents;
            gamedll?.DEBUG_DumpHierarchy(opts);
        }

        [Debug("Debug")]
        public static void DBG_DumpBuildings()
        {
            var gamedll = GameDll.World.Root.FindComponent<GameDllComponent>(GameExt.FindDirection.Leaf);
            GameDllComponent.EDumpOptions opts = GameDllComponent.EDumpOptions.NONE;
            if (DBG_DumpComponents)
                opts |= GameDllComponent.EDumpOptions.ShowComponents;
            // Dumps only the subtree under the root's "Buildings" child, with the same options as
            // DBG_DumpWorld.
            gamedll?.DEBUG_DumpHierarchyOf(GameDll.World.Root.GetChildByName("Buildings"), opts);
        }

        [Debug("Debug")]
        public static void DBG_FixCorruptions()
        {
            var gamedll = GameDll.World.Root.FindComponent<GameDllComponent>(GameExt.FindDirection.Leaf);
            gamedll?.DEBUG_FixBuildingsCorruption(GameDll.World.Root.GetChildByName("Buildings"));
        }

        [Debug("Debug")]
        public static void DBG_DumpExpansions()
        {
            var gamedll = GameDll.World.Root.FindComponent<GameDllComponent>(GameExt.FindDirection.Leaf);
            GameDllComponent.EDumpOptions opts = GameDllComponent.EDumpOptions.NONE;
            if (DBG_DumpComponents)
                opts |= GameDllComponent.EDumpOptions.ShowComponents;

            gamedll?.DEBUG_DumpHierarchyOf(GameDll.World.Root.GetChildByName("Expansions", true), opts);
        }

        [Debug("Debug")]
        public static void DBG_DestroyTemplates()
        {
            var gamedll = GameDll.World.Root.FindComponent<GameDllComponent>(GameExt.FindDirection.Leaf);
            gamedll?.DEBUG_CleanTemplates();
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Reuses a GlobalOnScreenDisplayComponent already on this GameObject and adds one only
            // if none exists, so repeated creation does not stack duplicates.
            _buildInfoOSD = GameObject.GetComponent<GlobalOnScreenDisplayComponent>();
            if (_buildInfoOSD == null)
            {
                _buildInfoOSD = GameObject.AddComponent<GlobalOnScreenDisplayComponent>();
            }
        }

        /// <summary>
        /// Only sets a static flag; the exception is thrown later from OnUpdate, inside the game
        /// loop.
        /// </summary>
        [Debug("Debug")]
        public static void ForceManagedCrash() { _forceCrash = true; }
        static bool _forceCrash = false;

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (_firstUpdate)
            {
                _firstUpdate = false;
            }

            // The flag is static, so whichever DebugComponent updates first throws. It is reset
            // before the throw so one request causes one crash, and the outer exception wraps an
            // inner one so handlers see a chained exception.
            if (_forceCrash)
            {
                _forceCrash = false;
                var innerException = new UncaughtException("This is a forced crash inner exception");
                throw new UncaughtException("This is a forced crash outer exception", innerException);
            }
        }

        [Debug("Debug")]
        public static void ForceNativeCrash()
        {
            string fileName = null;

            IntPtr file = NativeFileSystem.OpenFile(fileName, 0);
            GameObject rootGameObject = GetInstance().World.Root;

            System.IntPtr null_dummy = default(System.IntPtr);
            MeshComponent meshComponent = rootGameObject.AddComponent<MeshComponent>();
            meshComponent.SetMaterial(451234, null_dummy);
            meshComponent.OnRender(new RenderInfo());
        }

        /// <summary>
        /// Creates a new child of parent holding a mesh with two lines of half-length size, one
        /// along X and one along Z.
        /// </summary>
        public static GameObject DrawCross(GameObject parent, Vector3 position, Color32 color, float size = 1, Material material = null)

        {

            GameObject gameObject_new = parent.AddGameObject();

            MeshComponent meshComponent = gameObject_new.AddComponent<MeshComponent>();

            meshComponent.AllowImplicitBoundingBoxUpdate = true;

            // The line endpoints are taken around the new child's WorldPosition before the child
            // is moved, so both lines are built around its starting point.
            GeometryFactory.CreateLine(meshComponent, gameObject_new.WorldPosition + new Vector3(size, 0, 0), gameObject_new.WorldPosition + new Vector3(-size, 0, 0), color, material);

            GeometryFactory.CreateLine(meshComponent, gameObject_new.WorldPosition + new Vector3(0, 0, size), gameObject_new.WorldPosition + new Vector3(0, 0, -size), color, material);

            // Moving the object last places the finished cross at position.
            gameObject_new.WorldPosition = position;


            return gameObject_new;

        }

        /// <summary>
        /// Builds every cross into one existing mesh with a single CreateLines call instead of one
        /// call per line.
        /// </summary>
        public static void DrawCrosses(ref MeshComponent meshComponent, List<Vector3> positions, List<Color32> colors, float size = 1, Material material = null)
        {
            meshComponent.AllowImplicitBoundingBoxUpdate = true;
            var newPositions = new List<Vector3>();
            var newColors = new List<Color32>();

            // Each position adds six vertices: +X twice, -X, +Z, then -Z twice. For example, 3
            // positions give 18 vertices.
            foreach (var position in positions)
            {
                newPositions.Add(position + new Vector3(size, 0, 0));
                newPositions.Add(position + new Vector3(size, 0, 0)); //duplicate vertices to keep indices aligned
                newPositions.Add(position + new Vector3(-size, 0, 0));
                newPositions.Add(position + new Vector3(0, 0, size));
                newPositions.Add(position + new Vector3(0, 0, -size));
                newPositions.Add(position + new Vector3(0, 0, -size)); //duplicate vertices to keep indices aligned
            }

            // Each color adds six entries that line up with one position's six vertices, so colors
            // needs exactly one entry per position for the two arrays to have equal length.
            foreach (var color in colors)
            {
                newColors.Add(Color.Clear.ToColor32()); //0 color because duplicating indices
                newColors.Add(color);
                newColors.Add(color);
                newColors.Add(color);
                newColors.Add(color);
                newColors.Add(Color.Clear.ToColor32()); //0 color because duplicating indices
            }


            GeometryFactory.CreateLines(
                meshComponent, 
                newPositions.ToArray(),
                newColors.ToArray(),
                material);
        }
        
        /// <summary>
        /// Adds two lines to the given mesh without clearing it, so repeated calls collect crosses
        /// in the same mesh.
        /// </summary>
        public static void DrawCross(ref MeshComponent meshComponent, Vector3 position, Color32 color, float size = 1, Material material = null)

        {

            meshComponent.AllowImplicitBoundingBoxUpdate = true;

            GeometryFactory.CreateLine(meshComponent, position + new Vector3(size, 0, 0), position + new Vector3(-size, 0, 0), color, material);

            GeometryFactory.CreateLine(meshComponent, position + new Vector3(0, 0, size), position + new Vector3(0, 0, -size), color, material);
        }

        
        public static void DrawLine(ref MeshComponent meshComponent, Vector3 positionStart, Vector3 PositionEnd, Color32 color, Material material = null)

        {

            // Removes all earlier parts first, so the mesh shows only this one line after each
            // call, unlike DrawCross.
            meshComponent.ClearParts();

            meshComponent.AllowImplicitBoundingBoxUpdate = true;

            GeometryFactory.CreateLine(meshComponent, positionStart, PositionEnd, color, material);
        }

        /// <summary>
        /// Tokens 1 to 10 at level 0 match the map in GetFastAccessToken; any other level is passed to the base
        /// class with level reduced by one. Token 10 is read-only, so a write to it is ignored.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            switch (token)
            {
                case 1/*"TextFromClipBoard"*/:
                    TextFromClipBoard = (string)value;
                    break;
                case 2/*"requestClipBoardValue"*/:
                    requestClipBoardValue = (Action)value;
                    break;
                case 3/*"_buildInfoOSD"*/:
                    _buildInfoOSD = (GlobalOnScreenDisplayComponent)value;
                    break;
                case 4/*"OnScreenDisplayHandler"*/:
                    OnScreenDisplayHandler = (DebugComponent.OnScreenDisplay)value;
                    break;
                case 5/*"OnDebugMenuObjectAction"*/:
                    OnDebugMenuObjectAction = (EventHandler<DgMObjectEventArgs>)value;
                    break;
                case 6/*"OnDebugMenuObjectCreated"*/:
                    OnDebugMenuObjectCreated = (EventHandler<DgMObjectCreatedEventArgs>)value;
                    break;
                case 7/*"OnDebugMenuShow"*/:
                    OnDebugMenuShow = (EventHandler<DgMEventShowArgs>)value;
                    break;
                case 8/*"_firstUpdate"*/:
                    _firstUpdate = (bool)value;
                    break;
                case 9/*"ValuesToUpdate"*/:
                    ValuesToUpdate = (Dictionary<string, DebugComponent.ValueToUpdate>)value;
                    break;
                case 10/*"CanCreateTextFields"*/:
                    break;
                default:
                    throw new FastAccessException(token);
            }
            else base.SetFastValueAtLevel(token,level-1,value);
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object value;
            // Level 0 reads this class's fields by token. Higher levels go to the base class with
            // the level reduced by one.
            if (level == 0)
            switch (token)
            {
                case 1/*"TextFromClipBoard"*/:
                    value = TextFromClipBoard;
                    break;
                case 2/*"requestClipBoardValue"*/:
                    value = requestClipBoardValue;
                    break;
                case 3/*"_buildInfoOSD"*/:
                    value = _buildInfoOSD;
                    break;
                case 4/*"OnScreenDisplayHandler"*/:
                    value = OnScreenDisplayHandler;
                    break;
                case 5/*"OnDebugMenuObjectAction"*/:
                    value = OnDebugMenuObjectAction;
                    break;
                case 6/*"OnDebugMenuObjectCreated"*/:
                    value = OnDebugMenuObjectCreated;
                    break;
                case 7/*"OnDebugMenuShow"*/:
                    value = OnDebugMenuShow;
                    break;
                case 8/*"_firstUpdate"*/:
                    value = _firstUpdate;
                    break;
                case 9/*"ValuesToUpdate"*/:
                    value = ValuesToUpdate;
                    break;
                case 10/*"CanCreateTextFields"*/:
                    value = CanCreateTextFields;
                    break;
                default:
                    throw new FastAccessException(token);
            }
            else value = base.GetFastValueAtLevel(token,level-1);
            return value;
        }

		/// <summary>
		/// True when at least one listener is on OnDebugMenuObjectCreated, which is the same
		/// condition CreateTextField checks.
		/// </summary>
		public bool CanCreateTextFields => OnDebugMenuObjectCreated != null;

        public string GetClipBoardValue()
        {
            // Clearing first means the call returns "" when no handler is set or the handler
            // writes nothing.
            TextFromClipBoard = "";
            requestClipBoardValue?.Invoke();

            return TextFromClipBoard;
        }

        /// <summary>
        /// Raises the create event only when a listener exists; otherwise nothing is shown and
        /// valueToUpdate is not recorded.
        /// </summary>
        public void CreateTextField(string name, string text, Vector3 position, GameObject gameObjectToFollow = null, ValueToUpdate valueToUpdate = null, IDebugHudText dbgInterface = null)
        {
            if (OnDebugMenuObjectCreated != null)
            {
                OnDebugMenuObjectCreated?.Invoke(this, new DgMObjectCreatedEventArgs(TypeElement.Textfield, TypeAction.Create, name, text, position, gameObjectToFollow, valueToUpdate, dbgInterface));
                if (valueToUpdate != null)
                {
                    // Dictionary.Add throws on a duplicate or null name. By then the create event
                    // has already been raised.
                    ValuesToUpdate.Add(name, valueToUpdate);
                }
            }
        }

        /// <summary>
        /// Takes a 2D screen position and has no GameObject to follow; apart from that it works
        /// like the 3D overload.
        /// </summary>
        public void CreateTextField(string name, string text, Vector2 position, ValueToUpdate valueToUpdate = null, IDebugHudText dbgInterface = null)
        {
            if (OnDebugMenuObjectCreated != null)
            {
                OnDebugMenuObjectCreated?.Invoke(this, new DgMObjectCreatedEventArgs(TypeElement.Textfield, TypeAction.Create, name, text, position, valueToUpdate, dbgInterface));
                if (valueToUpdate != null)
                {
                    ValuesToUpdate.Add(name, valueToUpdate);
                }
            }
        }
        public void RemoveMenuObject(TypeElement TypeElement, string name)
        {
            // With no action listener the ValuesToUpdate entry stays in place, because the removal
            // sits inside this check.
            if (OnDebugMenuObjectAction != null)
            {
                OnDebugMenuObjectAction?.Invoke(this, new DgMObjectEventArgs(TypeElement, TypeAction.Destroy, name));
                if (ValuesToUpdate.ContainsKey(name))
                {
                    ValuesToUpdate.Remove(name);
                }
            }
        }
        /// <summary>
        /// Show and Hide send the same event, with true or false for visibility.
        /// </summary>
        public void Show()
        {
            if (OnDebugMenuShow != null)
            {
                OnDebugMenuShow?.Invoke(this, new DgMEventShowArgs(true));
            }
        }
        public void Hide()
        {
            if (OnDebugMenuShow != null)
            {
                OnDebugMenuShow?.Invoke(this, new DgMEventShowArgs(false));
            }
        }

        public bool HasActiveOnScreenDisplay()
        {
            // A null handler makes the whole expression null, and null > 0 is false, so this
            // returns false when no handler is set.
            return OnScreenDisplayHandler?.GetInvocationList()?.Count() > 0;
        }

        /// <summary>
        /// Needs a non-null OnScreenDisplayHandler, because GetInvocationList is called without a
        /// null check; call HasActiveOnScreenDisplay first.
        /// </summary>
        public string GetOnScreenDisplayText(string osd_separator = "\n")
        {
            string combinedOSD = "";
            var invocationList = OnScreenDisplayHandler.GetInvocationList();
            foreach (var invocation in invocationList)
                combinedOSD += string.Format("{0}{1}", invocation.Method?.Invoke(invocation.Target, null), osd_separator);

            return combinedOSD;
        }

        /// <summary>
        /// Pairs an object with a property name; ValuesToUpdate stores it under the name of its
        /// text field.
        /// </summary>
        public class ValueToUpdate
        {
            public object Owner { get; private set; }
            public string Property { get; private set; }

            public ValueToUpdate(object owner, string property)
            {
                Owner = owner;
                Property = property;
            }
        }

        /// <summary>
        /// Thrown by OnUpdate when a managed crash has been requested.
        /// </summary>
        public class UncaughtException : System.Exception
        {
            public UncaughtException() : base() {}
            public UncaughtException(string m) : base(m) {}
            public UncaughtException(string m, Exception e) : base(m, e) { }
        }
        /// <summary>
        /// Supplies the text a debug text field can show; it is passed on in the create event
        /// arguments.
        /// </summary>
        public interface IDebugHudText
        {
            string DEBUG_Text { get; }
        }

        /// <summary>
        /// Maps each declared-name key to its token from 1 to 10; it is built lazily on the first
        /// lookup.
        /// </summary>
        private static Dictionary<Ixtarex.Aspects.FastTokenKey,int> __FastAccessMap;
        /// <summary>
        /// Synchronized on a static method locks on the type, so the lazy map is built by only one
        /// thread.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(10){[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","TextFromClipBoard")]= 1,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","requestClipBoardValue")]= 2,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","_buildInfoOSD")]= 3,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","OnScreenDisplayHandler")]= 4,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","OnDebugMenuObjectAction")]= 5,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","OnDebugMenuObjectCreated")]= 6,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","OnDebugMenuShow")]= 7,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","_firstUpdate")]= 8,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","ValuesToUpdate")]= 9,[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.DebugUtilities.DebugComponent","CanCreateTextFields")]= 10};

            int fastAccessToken;
            // An unknown key is looked up in the base class at level + 1. A known key gets the
            // level in bits 24 and up, so TextFromClipBoard at level 2 gives 1 | (2 << 24) =
            // 33554433.
            if (!__FastAccessMap.TryGetValue(fastTokenKey,out fastAccessToken))
                fastAccessToken = GetFastTokenAtLevel(fastTokenKey,level + 1);
            else fastAccessToken |= level << 24;

            return fastAccessToken;
        }
    }
}
