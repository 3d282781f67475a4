using Ixtarex.Engine;
using Ixtarex.Engine.Math;
using System.Collections.Generic;
using Ixtarex.Aspects;

namespace Game.Components.Graphics._3D
{
  // The menu name will be Custome Components by default, so if you want to override it add the line below
  // Set the menu path to Graphics/ Online Static Batching Component
  [Ixtarex.Engine.Component("Graphics/Online Static Batching Component", false)]
  [Ixtarex.Engine.KeepInHeadlessMode(false)]
  public class OnlineStaticBatchingComponent : Ixtarex.Engine.Component, IFastAccess
  {
    #region Life Cycle Methods

    ///<summary>
    /// Callback for when component is first created.
    ///</summary>
    protected override void OnCreate()
    {
      // To be extended by component class as required
      base.OnCreate();
    }

    #region Destroy

    ///<summary>
    /// Callback for when component is first destroyed.
    ///</summary>
    protected override void OnDestroy()
    {
      // To be extended by component class as required
      base.OnDestroy();
    }

    #endregion

    ///<summary>
    /// Callback for when component is first Activated.
    ///</summary>
    public override void OnActivate()
    {
      // Registration follows activation, so only active components are batched.
      Register();
    }

    ///<summary>
    /// Callback for when component is Deactivated.
    ///</summary>
    public override void OnDeactivate()
    {
      // Must mirror Register so deactivated objects leave the batch.
      Unregister();
    }

    #endregion

    #region Component Methods

    private void Register()
    {
      // With no manager instance, registering silently does nothing.
      OnlineStaticBatchingManager manager = OnlineStaticBatchingManager.GetInstance();
      if (manager != null)
      {
        manager.RegisterForBatching(this);
      }
    }

    private void Unregister()
    {
      // With no manager instance, unregistering also silently does nothing.
      OnlineStaticBatchingManager manager = OnlineStaticBatchingManager.GetInstance();
      if (manager != null)
      {
        manager.UnregisterForBatching(this);
      }
    }

    #endregion
    #region IFastAccess Support
    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      // A nonzero level goes to the base class with the level reduced by one; this class handles
      // no tokens of its own.
      if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); }
      else
      {
        switch (token)
        {
          default: break;
        }
      }
    }

    object IFastAccess.GetFastValue(int token, int level)
    {
      // A nonzero level goes to the base class; level 0 always returns null here.
      if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
      else
      {
        switch (token)
        {
          default: return null;
        }
      }
    }

  #pragma warning disable 0169
    static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
  #pragma warning restore 0169
    /// <summary>
    /// Synchronized, so the lazy map creation and the lookup happen under one lock; a cached token
    /// gets the level ORed into the bits from 24 upward.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] protected static int GetOnlineStaticBatchingComponentFastToken(FastTokenKey fastTokenKey, int level) { if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0); int token; if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1); else token |= (level << 24); return token; }

    #endregion
  }
}
