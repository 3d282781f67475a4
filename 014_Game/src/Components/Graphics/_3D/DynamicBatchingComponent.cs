/*
 * Links a game object to the DynamicBatchingManager singleton so its sprite or mesh data can be
 * batched, and later removes that link. On activation it finds a BuildingComponent toward the
 * root, subscribes to its move, rotate, variant and layer events, and registers with the manager.
 * Each of those events sends data to the manager only when the world transform has actually
 * changed. Changing DataType or BDAE after creation rebuilds the data through UpdateData, and a
 * DataType change also installs a fresh Setting_cl subclass. ClearData, run on destroy, releases
 * the BDAE registration, each part's materials, selector, mesh and atlas texture, and the manager
 * registration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Utils.Extensions;
using Game.Components.Graphics._2D;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Utils;

namespace Game.Components.Graphics._3D
{
  [Component("Graphics/Dynamic Batching Component", false)]
  [KeepInHeadlessMode(false)]
  public partial class DynamicBatchingComponent : Ixtarex.Engine.Component, IFastAccess
  {
    private DynamicBatchingComponent.DataType_e DataType_internal = DynamicBatchingComponent.DataType_e.Sprite;
    /// <summary>
    /// Backing field for BDAE; written directly by fast-access token 2, which skips the setter's
    /// UpdateData call.
    /// </summary>
    private string bdae_internal = (string) null;
    /// <summary>
    /// Name of the BDAE currently registered with the manager; ClearData unregisters it only when
    /// RegisterBdaeStatus reports success, then resets it to null.
    /// </summary>
    public string PrevBDAE = (string) null;
    /// <summary>
    /// Default offset {0, 0, 1, 1}. The AtlasOffset getter returns this same array, so callers that
    /// change its elements change this component's state.
    /// </summary>
    private float[] AtlasOffset_internal = new float[4]
    {
      0.0f,
      0.0f,
      1f,
      1f
    };
    /// <summary>
    /// Replaced by the result of UnregisterBdae in ClearData, and forced to NOT_REGISTERED when no
    /// manager instance exists.
    /// </summary>
    public DynamicBatchingManager.RegisterBdaeStatus_e RegisterBdaeStatus = DynamicBatchingManager.RegisterBdaeStatus_e.NOT_REGISTERED;
    [TemplateIgnore(true)]
    public DynamicBatchingComponent.PartData[] PartDataArray = (DynamicBatchingComponent.PartData[]) null;
    private string OriginalTexture_internal = (string) null;
    private string CurrentTextureName_internal = (string) null;
    private string BatchingDataInfo_internal = (string) null;
    /// <summary>
    /// Atlas texture id passed to AtlasTextureManager.Unregister together with each part's
    /// RegisteredTextureId.
    /// </summary>
    private int CurrentTextureId = -1;
    /// <summary>
    /// True once OnActivate has run, which tells OnActivate and OnDeactivate that handlers may be
    /// attached to BuildingComponentCache. It is set even when no building was found.
    /// </summary>
    private bool EventRegistered = false;
    private BuildingComponent BuildingComponentCache = (BuildingComponent) null;
    /// <summary>
    /// Starts as a NaN-translation sentinel, so the first real world transform is seen as a change
    /// and triggers a transfer.
    /// </summary>
    private Transform m_cLastWorldTransform = DynamicBatchingComponent.GetUnitializedTransform();
    /// <summary>
    /// Value -1 means not registered with the manager; IsRegistered tests for values above -1.
    /// </summary>
    public int RegistrationId = -1;
    private DynamicBatchingComponent.Setting_cl _setting = (DynamicBatchingComponent.Setting_cl) null;
    /// <summary>
    /// Lazily built map from field or property key to fast-access token, shared by all instances.
    /// </summary>
    private static Dictionary<FastTokenKey, int> __FastAccessMap;

    /// <summary>
    /// Tokens from this class are handled at level 0. Higher levels are passed to the base class
    /// with the level reduced by one.
    /// </summary>
    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      if (level != 0)
        this.SetFastValueAtLevel(token, level - 1, value);
      else
        switch (token)
        {
          // Tokens 16 to 18 are the read-only OriginalTexture, CurrentTextureName and
          // BatchingDataInfo, so writing them is ignored rather than rejected.
          case 16:
            break;
          case 17:
            break;
          case 18:
            break;
          case 1:
            this.DataType_internal = (DynamicBatchingComponent.DataType_e) value;
            break;
          case 2:
            this.bdae_internal = (string) value;
            break;
          case 3:
            this.PrevBDAE = (string) value;
            break;
          case 4:
            this.RegisterBdaeStatus = (DynamicBatchingManager.RegisterBdaeStatus_e) value;
            break;
          case 5:
            this.OriginalTexture_internal = (string) value;
            break;
          case 6:
            this.CurrentTextureName_internal = (string) value;
            break;
          case 7:
            this.BatchingDataInfo_internal = (string) value;
            break;
          case 8:
            this.CurrentTextureId = (int) value;
            break;
          case 9:
            this.EventRegistered = (bool) value;
            break;
          case 10:
            this.BuildingComponentCache = (BuildingComponent) value;
            break;
          case 11:
            this.m_cLastWorldTransform = (Transform) value;
            break;
          case 12:
            this.RegistrationId = (int) value;
            break;
          case 13:
            this._setting = (DynamicBatchingComponent.Setting_cl) value;
            break;
          // Tokens 14, 15 and 19 go through the property setters and so trigger their side
          // effects. Tokens 1, 2 and 13 write the same data with no side effects.
          case 14:
            this.DataType = (DynamicBatchingComponent.DataType_e) value;
            break;
          case 15:
            this.BDAE = (string) value;
            break;
          case 19:
            this.Setting = (DynamicBatchingComponent.Setting_cl) value;
            break;
          default:
            throw new FastAccessException(token);
        }
    }

    /// <summary>
    /// Mirror of SetFastValue, except that tokens 16 to 18 return the read-only properties' values.
    /// </summary>
    object IFastAccess.GetFastValue(int token, int level)
    {
      if (level != 0)
        return this.GetFastValueAtLevel(token, level - 1);
      switch (token)
      {
        case 1:
          return (object) this.DataType_internal;
        case 2:
          return (object) this.bdae_internal;
        case 3:
          return (object) this.PrevBDAE;
        case 4:
          return (object) this.RegisterBdaeStatus;
        case 5:
          return (object) this.OriginalTexture_internal;
        case 6:
          return (object) this.CurrentTextureName_internal;
        case 7:
          return (object) this.BatchingDataInfo_internal;
        case 8:
          return (object) this.CurrentTextureId;
        case 9:
          return (object) this.EventRegistered;
        case 10:
          return (object) this.BuildingComponentCache;
        case 11:
          return (object) this.m_cLastWorldTransform;
        case 12:
          return (object) this.RegistrationId;
        case 13:
          return (object) this._setting;
        case 14:
          return (object) this.DataType;
        case 15:
          return (object) this.BDAE;
        case 16:
          return (object) this.OriginalTexture;
        case 17:
          return (object) this.CurrentTextureName;
        case 18:
          return (object) this.BatchingDataInfo;
        case 19:
          return (object) this.Setting;
        default:
          throw new FastAccessException(token);
      }
    }

    public DynamicBatchingComponent.DataType_e DataType
    {
      get
      {
        return this.DataType_internal;
      }
      set
      {
        // An unchanged type is ignored, so the existing Setting object and its values survive.
        if (this.DataType_internal == value)
          return;
        this.DataType_internal = value;
        // Before creation only the field changes; OnCreate builds the matching setting and the
        // data later.
        if (!this.Created)
          return;
        // CreateSetting always replaces the setting object, so values tuned on the previous one
        // are lost.
        this.CreateSetting();
        this.UpdateData();
      }
    }

    [FileName("Image 2D Set", "*.bdae")]
    public string BDAE
    {
      get
      {
        return this.bdae_internal;
      }
      set
      {
        // Ordinal string inequality; assigning the same name, or null twice, does nothing.
        if (!(this.bdae_internal != value))
          return;
        this.bdae_internal = value;
        if (!this.Created)
          return;
        this.UpdateData();
      }
    }

    public float[] AtlasOffset
    {
      get
      {
        return this.AtlasOffset_internal;
      }
    }

    [Texture]
    [Category("Data")]
    [Browsable(true)]
    public string OriginalTexture
    {
      get
      {
        return this.OriginalTexture_internal;
      }
    }

    [Browsable(true)]
    [TemplateIgnore(true)]
    [Category("RenderingInfo")]
    public string CurrentTextureName
    {
      get
      {
        return this.CurrentTextureName_internal;
      }
    }

    [Browsable(true)]
    [TemplateIgnore(true)]
    [Category("RenderingInfo")]
    public string BatchingDataInfo
    {
      get
      {
        return this.BatchingDataInfo_internal;
      }
    }

    protected override void OnCreate()
    {
      // A setting assigned before creation, for example through fast access, is kept rather than
      // rebuilt.
      if (this._setting == null)
        this.CreateSetting();
      this.UpdateData();
    }

    protected override void OnDestroy()
    {
      this.ClearData();
      base.OnDestroy();
    }

    public void ClearData()
    {
      // Without a manager the status is reset, which makes the next check skip UnregisterBdae, so
      // ClearData still runs when the manager is gone.
      if (DynamicBatchingManager.GetInstance() == null)
        this.RegisterBdaeStatus = DynamicBatchingManager.RegisterBdaeStatus_e.NOT_REGISTERED;
      if (this.PrevBDAE != null && DynamicBatchingManager.IsRegisterBdaeSuccess(this.RegisterBdaeStatus))
        this.RegisterBdaeStatus = DynamicBatchingManager.GetInstance().UnregisterBdae(this.PrevBDAE);
      this.PrevBDAE = (string) null;
      if (this.PartDataArray != null)
      {
        for (int index = 0; index < this.PartDataArray.Length; ++index)
        {
          DynamicBatchingComponent.PartData partData = this.PartDataArray[index];
          // The diffuse texture slot is cleared before MATERIAL is disposed further down.
          IMaterialParameter materialParameter = partData.MATERIAL.GetParameter("DiffuseSampler");
          if (materialParameter != null)
            materialParameter.SetValueTexture(IntPtr.Zero);
          if (partData.COLMAT != null)
          {
            partData.COLMAT.Dispose();
            partData.COLMAT = (Ixtarex.Engine.Material) null;
          }
          if (partData.SELECTOR != null)
          {
            ((Ixtarex.Engine.Component) partData.SELECTOR).GameObject.RemoveComponent((Ixtarex.Engine.Component) partData.SELECTOR);
            partData.SELECTOR.Dispose();
            partData.SELECTOR = (CustomSelector) null;
          }
          if (partData.MESH != null)
          {
            partData.MESH.ClearParts();
            partData.MESH.ClearMaterialCache(true);
            ((Ixtarex.Engine.Component) partData.MESH).SetEnabled(false);
            ((Ixtarex.Engine.Component) partData.MESH).GameObject.RemoveComponent((Ixtarex.Engine.Component) partData.MESH);
            ((SceneNodeComponent) partData.MESH).Dispose();
            partData.MESH = (MeshComponent) null;
          }
          partData.MATERIAL.Dispose();
          partData.MATERIAL = (Ixtarex.Engine.Material) null;
          if (SpriteAdvancedManager.GetInstance() != null)
            SpriteAdvancedManager.GetInstance().AtlasTextureManager.Unregister(this.CurrentTextureId, ref partData.RegisteredTextureId);
        }
        // Dropping the array makes a second ClearData call skip this loop.
        this.PartDataArray = (DynamicBatchingComponent.PartData[]) null;
      }
      if (!this.IsRegistered())
        return;
      this.Unregister();
    }

    private void Register()
    {
      DynamicBatchingManager.GetInstance()?.Register(this);
    }

    private void Unregister()
    {
      DynamicBatchingManager.GetInstance()?.Unregister(this);
    }

    private bool IsRegistered()
    {
      return this.RegistrationId > -1;
    }

    public override void OnActivate()
    {
      base.OnActivate();
      // Handlers are first removed from any previously cached building, so activating twice does
      // not attach them twice.
      if (this.EventRegistered && this.BuildingComponentCache != null)
      {
        this.BuildingComponentCache.OnMoved -= new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnMoving -= new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnRotated -= new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnVariantChanged -= new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnLayerChanged -= new EventHandler(this.OnMoveAndOrResize);
      }
      // Searches with FindDirection.Root and takes the first match; a null result leaves the
      // component registered but without movement events.
      this.BuildingComponentCache = this.GameObject.FindComponents<BuildingComponent>(GameExt.FindDirection.Root).FirstOrDefault<BuildingComponent>();
      if (this.BuildingComponentCache != null)
      {
        this.BuildingComponentCache.OnMoved += new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnMoving += new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnRotated += new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnVariantChanged += new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnLayerChanged += new EventHandler(this.OnMoveAndOrResize);
      }
      // Registration is guarded by RegistrationId, so repeated activation registers only once.
      if (!this.IsRegistered())
        this.Register();
      this.EventRegistered = true;
    }

    public override void OnDeactivate()
    {
      if (this.EventRegistered && this.BuildingComponentCache != null)
      {
        this.BuildingComponentCache.OnMoved -= new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnMoving -= new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnRotated -= new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnVariantChanged -= new EventHandler(this.OnMoveAndOrResize);
        this.BuildingComponentCache.OnLayerChanged -= new EventHandler(this.OnMoveAndOrResize);
      }
      this.EventRegistered = false;
      // Dropping the cache lets the next OnActivate look the building up again.
      this.BuildingComponentCache = (BuildingComponent) null;
      if (!this.IsRegistered())
        return;
      this.Unregister();
    }

    /// <summary>
    /// Shared handler for all five building events; the sender and arguments are ignored.
    /// </summary>
    public void OnMoveAndOrResize(object sender, EventArgs e)
    {
      this.OnUpdatePositionInternal();
    }

    public void OnUpdatePositionInternal()
    {
      // Inactive components ignore movement, and m_cLastWorldTransform is not updated in that
      // case.
      if (!this.Active)
        return;
      bool flag = false;
      flag = !this.GameObject.WorldTransform.Equals((object) this.m_cLastWorldTransform);
      // The new transform is stored before the early return, so the next event is compared against
      // the latest transform. For example, two OnMoving events at the same spot send data only
      // once.
      this.m_cLastWorldTransform = this.GameObject.WorldTransform;
      if (!flag)
        return;
      DynamicBatchingManager.GetInstance().TransferData(this);
    }

    private static Transform GetUnitializedTransform()
    {
      // NaN translation and scale cannot match any real transform, which guarantees that the first
      // comparison in OnUpdatePositionInternal reports a change.
      return new Transform()
      {
        Translation = Vector3.NaN,
        Scale = Vector3.NaN,
        Rotation = Quaternion.Identity
      };
    }

    [Category("EntryData")]
    public DynamicBatchingComponent.Setting_cl Setting
    {
      get
      {
        return this._setting;
      }
      set
      {
        // A value that is the same reference or compares equal is ignored. Unlike DataType, this
        // setter never calls UpdateData or TransferValidData.
        if (this._setting == value || this._setting != null && this._setting.Equals((object) value))
          return;
        this._setting = value;
        // A replacement setting is bound to this component so its own TransferValidData reaches
        // the manager.
        if (this._setting != null)
          this._setting.Owner = this;
      }
    }

    private void CreateSetting()
    {
      // Maps each DataType_e value to its settings class: Sprite uses the plain base class, and
      // each Mesh3d value uses its subclass with a ReflectionMultiplier.
      switch (this.DataType_internal)
      {
        case DynamicBatchingComponent.DataType_e.Sprite:
          this._setting = (DynamicBatchingComponent.Setting_cl) new DynamicBatchingComponent.Setting_cl();
          break;
        case DynamicBatchingComponent.DataType_e.Mesh3d_Scrn:
          this._setting = (DynamicBatchingComponent.Setting_cl) new DynamicBatchingComponent.SettingMesh3dScrn_cl();
          break;
        case DynamicBatchingComponent.DataType_e.Mesh3d_Sphr:
          this._setting = (DynamicBatchingComponent.Setting_cl) new DynamicBatchingComponent.SettingMesh3dSphr_cl();
          break;
      }
      this._setting.Owner = this;
    }

    /// <summary>
    /// Does nothing when no manager instance exists.
    /// </summary>
    protected void TransferValidData()
    {
      DynamicBatchingManager.GetInstance()?.TransferValidData(this);
    }

    /// <summary>
    /// Synchronized locks on the type, so concurrent first callers cannot build the map twice.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
    {
      if (DynamicBatchingComponent.__FastAccessMap == null)
      {
        const string typeKey = "[Game.dll]Game.Components.Graphics._3D.DynamicBatchingComponent";
        DynamicBatchingComponent.__FastAccessMap = new Dictionary<FastTokenKey, int>(19)
        {
          [new FastTokenKey(typeKey, "DataType_internal")] = 1,
          [new FastTokenKey(typeKey, "bdae_internal")] = 2,
          [new FastTokenKey(typeKey, "PrevBDAE")] = 3,
          [new FastTokenKey(typeKey, "RegisterBdaeStatus")] = 4,
          [new FastTokenKey(typeKey, "OriginalTexture_internal")] = 5,
          [new FastTokenKey(typeKey, "CurrentTextureName_internal")] = 6,
          [new FastTokenKey(typeKey, "BatchingDataInfo_internal")] = 7,
          [new FastTokenKey(typeKey, "CurrentTextureId")] = 8,
          [new FastTokenKey(typeKey, "EventRegistered")] = 9,
          [new FastTokenKey(typeKey, "BuildingComponentCache")] = 10,
          [new FastTokenKey(typeKey, "m_cLastWorldTransform")] = 11,
          [new FastTokenKey(typeKey, "RegistrationId")] = 12,
          [new FastTokenKey(typeKey, "_setting")] = 13,
          [new FastTokenKey(typeKey, "DataType")] = 14,
          [new FastTokenKey(typeKey, "BDAE")] = 15,
          [new FastTokenKey(typeKey, "OriginalTexture")] = 16,
          [new FastTokenKey(typeKey, "CurrentTextureName")] = 17,
          [new FastTokenKey(typeKey, "BatchingDataInfo")] = 18,
          [new FastTokenKey(typeKey, "Setting")] = 19
        };
      }
      int num;
      // Keys not found here are looked up in the base Component at level + 1. Found tokens carry
      // their level in the bits from 24 upward; for example, BDAE (15) at level 1 becomes 15 | (1
      // << 24) = 16777231.
      if (!DynamicBatchingComponent.__FastAccessMap.TryGetValue(fastTokenKey, out num))
        num = Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
      else
        num |= level << 24;
      return num;
    }

    /// <summary>
    /// Per-DataType options of the owning component. Subclasses call TransferValidData when a value
    /// changes so the manager sees the update.
    /// </summary>
    public class Setting_cl
    {
      [Browsable(false)]
      [TemplateIgnore(true)]
      public DynamicBatchingComponent Owner { get; set; }

      protected virtual void OnCreateInternal()
      {
      }

      /// <summary>
      /// Runs the subclass hook and then pushes data through the owner without checking Owner or
      /// Created, so Owner must already be set.
      /// </summary>
      public void OnCreate()
      {
        this.OnCreateInternal();
        this.Owner.TransferValidData();
      }

      /// <summary>
      /// Pushes data only once the owner exists and is created, so changes made while loading only
      /// update the value.
      /// </summary>
      protected void TransferValidData()
      {
        if (this.Owner == null || !this.Owner.Created)
          return;
        this.Owner.TransferValidData();
      }
    }

    /// <summary>
    /// State for one batched part, created elsewhere and fully released by ClearData.
    /// </summary>
    public class PartData
    {
      /// <summary>
      /// Value -1 means no atlas texture is registered for this part; the field is passed by ref to
      /// Unregister.
      /// </summary>
      public int RegisteredTextureId = -1;
      public Ixtarex.Engine.Material MATERIAL;
      public GlitchVertexDescriptor GVD;
      public Ixtarex.Engine.Material COLMAT;
      public MeshComponent MESH;
      public CustomSelector SELECTOR;
      public byte[][] VERTICES;
      public ushort[] INDICES;
      public int VertexCount;
      public int IndexCount;
    }

    public enum DataType_e
    {
      Sprite,
      Mesh3d_Scrn,
      Mesh3d_Sphr,
    }

    public class SettingMesh3dScrn_cl : DynamicBatchingComponent.Setting_cl
    {
      /// <summary>
      /// Default multiplier (0.5, 0, 0.5, 0) for screen-space 3D meshes.
      /// </summary>
      private Vector4 _reflectionMultiplier = new Vector4(0.5f, 0.0f, 0.5f, 0.0f);

      public Vector4 ReflectionMultiplier
      {
        get => this._reflectionMultiplier;
        set
        {
          // Assigning an equal vector does not trigger a data transfer.
          if (!(_reflectionMultiplier != value))
            return;
          this._reflectionMultiplier = value;
          TransferValidData();
        }
      }
    }

    public class SettingMesh3dSphr_cl : DynamicBatchingComponent.Setting_cl
    {
      /// <summary>
      /// The same default and change-only transfer rule as SettingMesh3dScrn_cl, kept as a separate
      /// type for spherical 3D meshes.
      /// </summary>
      private Vector4 _reflectionMultiplier = new Vector4(0.5f, 0.0f, 0.5f, 0.0f);

      public Vector4 ReflectionMultiplier
      {
        get => this._reflectionMultiplier;
        set
        {
          // Only a changed vector is stored and pushed to the owner through TransferValidData.
          if (!(_reflectionMultiplier != value))
            return;
          this._reflectionMultiplier = value;
          TransferValidData();
        }
      }
    }
  }
}
