/*
 * Scene-node component that builds a display-object root and attaches it to the stage of the first
 * active SWFComponent. Setting File or RootClassName only flags a rebuild; the next OnUpdate or
 * OnEditorUpdate destroys the old root and creates the new one. The root comes from a named type,
 * a .ui file or the first SWF definition, tried in that order. Deactivation and destruction tear
 * the root down through the application context, and activation asks for a rebuild only when no
 * root exists.
 */
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using Ixtarex.Aspects;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{

public abstract class UIRootComponent : SceneNodeComponent
{
    /// <summary>
    /// Rebuild request consumed by UpdateCreate; set by the File and RootClassName setters and by
    /// OnActivate.
    /// </summary>
    protected bool shouldCreate = false;
    protected SWFFile swfFile;
    protected DisplayObjectContainer root;

    protected SWFFile SWFFile
    {
        get
        {
            // Lazy fallback: a null field, including the null that the File setter stores for
            // names not ending in .swf, yields the engine's default SWF file.
            if (swfFile == null) swfFile = FlashEngine.Instance.DefaultSWFFile;
            return swfFile;
        }
        set { swfFile = value; }
    }

    Stage Stage => root?.Stage;

    private string file;
    [FileName("GameSWF", "*.swf;*.ui")]
    public string File
    {
        get { return file; }
        set
        {
            if (file != value)
            {
                file = value;
                // Only names ending in .swf, in any letter case, load a SWF; others such as
                // "menu.ui" leave the default SWF in place and are handled in CreateRoot.
                SWFFile = !string.IsNullOrEmpty(file) && file.ToLower().EndsWith(".swf") ? FlashEngine.Instance.GetFile(file) : null;
                shouldCreate = true;
            }
        }
    }

    private string rootClassName;
    public string RootClassName
    {
        get { return rootClassName; }
        set
        {
            if (rootClassName != value)
            {
                // Empty strings are stored as null so that CreateRoot falls through to the file
                // branches.
                rootClassName = !string.IsNullOrEmpty(value) ? value : null;
                shouldCreate = true;
            }
        }
    }

    public string RenderLayers
    {
        get { return UserData.RenderLayers; }
        set { UserData.RenderLayers = value; }
    }
    
    /// <summary>
    /// The native scene node is made inside the base constructor argument, before the instance
    /// exists, which is why CreateSceneNode_private is static; the node is then bound to the game
    /// object, culled dynamically and placed on the Menu render layer.
    /// </summary>
    protected UIRootComponent() : base(CreateSceneNode_private())
    {
        BindSceneNode(((INativeReference)GameObject).Self);
        UserData.CullMode = SceneNodeCullMode.DynamicVisible;
        UserData.AddLayer(World.RenderLayer.Menu.ToInt());
    }

    protected virtual SWFComponent FindSWFComponent()
    {
        var swfComponent = GameObject.World.EnumerateActiveComponents<SWFComponent>().FirstOrDefault();
        // A component whose Stage is not ready counts as missing, and CreateRoot then does
        // nothing.
        if (swfComponent == null || swfComponent.Stage == null)
            return null;
        return swfComponent;
    }

    public event EventHandler RootCreated;
    protected internal virtual void CreateRoot()
    {
        var sceneUI = FindSWFComponent();
        // shouldCreate is already cleared at this point, so a missing stage is not retried until
        // File, RootClassName or activation asks again.
        if (sceneUI == null)
            return;
        if (rootClassName != null)
        {
            Type type = null;
            // The first assembly that knows the name wins; an instance that is not a
            // DisplayObjectContainer leaves root null.
            foreach (var assembly in ComponentAssemblies.Assemblies)
            {
                type = assembly.GetType(rootClassName);
                if(type != null)
                {
                    break;
                }
            }
            if (type != null)
                root = SuperActivator.CreateInstance(type) as DisplayObjectContainer;
        }
        else if (File != null && File.EndsWith(".ui"))
        {
            root = DisplayObject.CreateFromFile(File);
        }
        else
        {
            // Uses the definition with id 0 only when it is a movie clip definition.
            var definition = SWFFile.GetDefinition(0) as MovieClipDefinition;
            if (definition != null)
                root = definition.CreateInstance() as MovieClip;
        }
        if (root != null)
        {
            root.Name = "root_" + Name;
            sceneUI.Stage.AddChild(root);
        }
        // Raised whenever a stage was found, even when no root could be built.
        RootCreated?.Invoke(this, null);
    }

    public event EventHandler RootDestroyed;
    internal virtual void DestroyRoot()
    {
        if (root != null)
        {
            // The teardown is handed to the application context's Send; RootDestroyed fires inside
            // it, after root is cleared.
            GameApplication.Instance.Context.Send(_ =>
            {
                root.Stage = null;
                root.Parent.RemoveChild(root);
                root.Dispose();
                root = null;
                RootDestroyed?.Invoke(this, null);
            }, null);
        }
    }

    protected virtual void Advance()
    {
    }

    void UpdateCreate()
    {
        if (shouldCreate)
        {
            // Cleared before rebuilding so an empty or failed CreateRoot is not repeated every
            // frame.
            shouldCreate = false;
            DestroyRoot();
            CreateRoot();
        }
    }

    public override void OnUpdate()
    {
        UpdateCreate();
        Advance();
    }

    public override void OnEditorUpdate()
    {
        // In the editor the root is rebuilt but Advance is not called.
        UpdateCreate();
    }

    protected override void OnDestroy()
    {
        DestroyRoot();
    }

    public override void OnActivate()
    {
        // Rebuild only if no root survived; OnDeactivate normally destroys it.
        shouldCreate = root == null;
    }

    public override void OnDeactivate()
    {
        DestroyRoot();
    }

    
    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr UIRootComponent_Construct();
    protected override void ConstructNative()
    {
        InitSelf(UIRootComponent_Construct());
    }

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr UIRootComponent_CreateSceneNode_private();
    protected static IntPtr CreateSceneNode_private()
    {
        return UIRootComponent_CreateSceneNode_private();
    }

    [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
    static extern void UIRootComponent_BindSceneNode(IntPtr self, IntPtr gameObject);
    public void BindSceneNode(IntPtr gameObject)
    {
        UIRootComponent_BindSceneNode(Self, gameObject);
    }
}
}
