/*
 * A managed wrapper over a native billboard scene node. Every property and method calls the native
 * engine through P/Invoke, passing the handle from INativeReference.Self. ConstructNative creates
 * the native object and binds it with InitSelf. The Type and Orientation setters store the value
 * in a field and push it to native code, while their getters read it back from native code. The
 * component is not rendered itself, but it runs the native update step before each render.
 */
using System;
using System.Runtime;

using System.Runtime.InteropServices;

using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [ComponentAttribute( "Graphics/Geometry/Billboard" )]
    public class BillboardComponent : SceneNodeComponent, IFastAccess
    {
        
    /// <summary>
    /// All entry points use the Cdecl convention. Every one except the constructor takes the native
    /// self pointer as its first argument.
    /// </summary>
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern System.IntPtr BillboardComponent_Construct();
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern int BillboardComponent_GetBillboardType(System.IntPtr self);
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern void BillboardComponent_SetBillboardType(System.IntPtr self, System.Int32 type);
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern int BillboardComponent_GetBillboardOrientation(System.IntPtr self);
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern void BillboardComponent_SetBillboardOrientation(System.IntPtr self, System.Int32 orientation);
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern void BillboardComponent_GetFront(System.IntPtr self, System.IntPtr ret);
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern void BillboardComponent_SetFront(System.IntPtr self, System.IntPtr front);
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern void BillboardComponent_GetUp(System.IntPtr self, System.IntPtr ret);
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern void BillboardComponent_SetUp(System.IntPtr self, System.IntPtr up);
    [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl )] private static extern void BillboardComponent_Update_private(System.IntPtr self);

    /// <summary>
    /// The value passed to native code is the declaration index (None 0, Free 1, UpOnly 2), so
    /// reordering these members changes what the native side receives.
    /// </summary>
    public enum TypeEnum
    { 
        None,
        Free,
        UpOnly
    }

    /// <summary>
    /// These fields keep the last value given to the setters. The Type and Orientation getters read
    /// from native code, not from these fields.
    /// </summary>
    private TypeEnum type = TypeEnum.Free;
    private BillboardOrientation orientation = BillboardOrientation.ParallelToCameraAxis;

    public TypeEnum Type
    {
        get { return (TypeEnum)this.GetBillboardType(); }
        set
        {
            this.type = value;
            this.SetBillboardType((int)value);
        }
    }
 
    public BillboardOrientation Orientation
    {
        get { return (BillboardOrientation)this.GetBillboardOrientation(); }
        set
        {
            this.orientation = value;
            this.SetBillboardOrientation((int)value);
        }
    }

    /// <summary>
    /// Always false: this node does not draw anything itself.
    /// </summary>
    public override bool IsRenderable
    {
        get { return false; }
    }

    /// <summary>
    /// Runs the native update once for every render pass that reaches this component; renderInfo is
    /// not used.
    /// </summary>
    public override void OnBeforeRender( RenderInfo renderInfo )
    {
        this.Update_private();
    }

    /// <summary>
    /// Delegates to the handle constructor with a zero handle.
    /// </summary>
    public BillboardComponent()
    : this( System.IntPtr.Zero )
    {
    }

    public BillboardComponent( System.IntPtr sceneNode )
    : base ( sceneNode )
    {
    }

    /// <summary>
    /// Creates the native billboard and binds this wrapper to it. The Self pointer used by every
    /// other method comes from this binding.
    /// </summary>
    protected override void ConstructNative()
    {
        this.InitSelf( BillboardComponent.BillboardComponent_Construct(), true );
    }

    public int GetBillboardType()
    {
        return BillboardComponent.BillboardComponent_GetBillboardType( ((INativeReference)this).Self );
    }

    public void SetBillboardType(int type)
    {
        BillboardComponent.BillboardComponent_SetBillboardType( ((INativeReference)this).Self, type );
    }

    public int GetBillboardOrientation()
    {
        return BillboardComponent.BillboardComponent_GetBillboardOrientation( ((INativeReference)this).Self );
    }

    public void SetBillboardOrientation(int orientation)
    {
        BillboardComponent.BillboardComponent_SetBillboardOrientation( ((INativeReference)this).Self, orientation );
    }

    /// <summary>
    /// The getter passes the address of a local Vector3 for native code to fill in. The setter
    /// passes the address of its value parameter. Both addresses are stack memory, so native code
    /// must not keep them after the call returns.
    /// </summary>
    public unsafe Vector3 Front
    {
        get
        {
            Vector3 ret = new Vector3();
            BillboardComponent.BillboardComponent_GetFront( ((INativeReference)this).Self, (System.IntPtr)(&ret) );
            return ret;
        }
        set
        {
            BillboardComponent.BillboardComponent_SetFront( ((INativeReference)this).Self, (System.IntPtr)(&value) );
        }
    }

    public unsafe Vector3 Up
    {
        get
        {
            Vector3 ret = new Vector3();
            BillboardComponent.BillboardComponent_GetUp( ((INativeReference)this).Self, (System.IntPtr)(&ret) );
            return ret;
        }
        set
        {
            BillboardComponent.BillboardComponent_SetUp( ((INativeReference)this).Self, (System.IntPtr)(&value) );
        }
    }

    /// <summary>
    /// Runs the native per-frame update; OnBeforeRender calls it before each render.
    /// </summary>
    protected void Update_private()
    {
        BillboardComponent_Update_private( ((INativeReference)this).Self );
    }

    }
}
