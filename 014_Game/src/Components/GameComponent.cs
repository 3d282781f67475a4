/*
 * Serves as the common base for game components: it binds scheduler calls to the component's World
 * and resolves player-profile components. It also tracks readiness and builds failure results that
 * report errors to listeners. In OnPostStart, the subclass's ReadinessReq is copied into a private
 * mask, requirements that are already met are cleared, and a scene-load handler is subscribed for
 * any that remain. When the mask reaches NONE, OnReady runs and the component subscribes to
 * GameClientComponent.LoadRequested. Either that event or OnStop then runs OnUnready and marks the
 * component UNREADY again. Properties carrying a TemplateOverride attribute are found by
 * reflection once per type and cached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using Game.Attributes;
using Game.Components.Gameplay.Conditions.Contexts;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

using Settings = Game.Components.Settings;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Market;
using Game.Components.CRM;

namespace Game.Components
{
   [Component("/", true)]
   public abstract class GameComponent : Component, IFastAccess
   {
      public delegate void FederationRequestFailedDelegate(object sender, FederationRequestFailedEventArgs args);
      public event FederationRequestFailedDelegate FederationRequestFailed;
      public static event GameErrorHandler OnClientError;

      /// <summary>
      /// UNREADY is its own bit, so the private mask cannot equal NONE before OnPostStart, after
      /// OnStop or after a load request, whatever requirements are set.
      /// </summary>
      [Flags]
      protected enum EReadinessReq
      {
         SceneLoaded = 1,
         SynchronizationReady = 2,

         NONE = 0,
         UNREADY = 128,
      }
      /// <summary>
      /// Subclasses set the requirements they wait for; the value is read only in OnPostStart, so
      /// changing it later takes effect at the next post-start.
      /// </summary>
      protected EReadinessReq ReadinessReq { get; set; } = EReadinessReq.NONE;
      /// <summary>
      /// Starts as UNREADY so IsReady is false until OnPostStart has evaluated the requirements.
      /// </summary>
      private EReadinessReq _readinessReq = EReadinessReq.UNREADY;


      #region Scheduler
      /// <summary>
      /// Each scheduler overload hands the component's own World to Scheduler together with the
      /// handler.
      /// </summary>
      protected uint ScheduleUpdate(DateTime when, Scheduler.UpdateHandler handler)
         => Scheduler.ScheduleUpdate(when, handler, this.World);
      protected uint ScheduleUpdate(TimeSpan delay, Scheduler.UpdateHandler handler)
         => Scheduler.ScheduleUpdate(delay, handler, this.World);
      protected uint ScheduleUpdate(double seconds, Scheduler.UpdateHandler handler)
         => Scheduler.ScheduleUpdate(seconds, handler, this.World);
      protected void CancelUpdate(ref uint updateId)
         => Scheduler.CancelUpdate(ref updateId);
      protected void CancelUpdate(uint updateId)
         => Scheduler.CancelUpdate(updateId);
      protected void CancelUpdate(Scheduler.UpdateHandler handler)
         => Scheduler.CancelUpdate(handler);
      #endregion

      #region Standard Components
      public Settings.GreaseSettingsComponent Settings => GameApplication.Instance.Settings.GetComponent<Settings.GreaseSettingsComponent>();
      public PlayerProfileComponent Player => _GetProfileCmp<PlayerProfileComponent>();
      public PlayerProgressionComponent PlayerProgression => _GetProfileCmp<PlayerProgressionComponent>();
      public RacingProgression RacingrProgression => _GetProfileCmp<RacingProgression>();
      public Gameplay.MiniGames.racing.SkillComponent SkillComponent => _GetProfileCmp<Gameplay.MiniGames.racing.SkillComponent>();
      public MarketComponent MarketCmp => _GetProfileCmp<MarketComponent>();
      /// <summary>
      /// When no profile object holds an InventoryComponent, the inventory comes from
      /// InventoryComponent.SafeLoader instead, so this can differ from PlayerInventory.
      /// </summary>
      public InventoryComponent LocalInventory => _GetProfileCmp<InventoryComponent>() ?? InventoryComponent.SafeLoader.GetInst(this);
      public InventoryComponent Inventory => LocalInventory;
      public InventoryComponent PlayerInventory => World.GetInventoryProfile();
      public InboxComponent PlayerInbox => World.GetInboxProfile();
      public GameCrmComponent CRM => World.GetGameCRM();
      public GameDlcComponent DLC => World.GetGameDLC();
      public GameTleComponent TLE => World.GetGameTLE();
      public Map.MapComponent Map => World.GetMap();
      /// <summary>
      /// Looks first on the profile object for this component's FedId, then on the parameterless
      /// profile object; it returns null when neither exists or neither has a T.
      /// </summary>
      private T _GetProfileCmp<T>() where T: Component
      {
         var profile = World.GetProfileGameObject(FedId);
         var comp = profile?.GetComponent<T>();
         if(comp == null)
         {
            var dProfile = World.GetProfileGameObject();
            comp = dProfile?.GetComponent<T>();
         }
         return comp;
      }
      #endregion
      public bool PostStarted => GetStatus(StatusFlags.PostStarted);
      public bool FastLoading => World?.CustomLevelArguments?.FastLoad ?? false;
      public virtual bool VisitedPlayer => World.GetGameClient()?.VisitedPlayer ?? false;
      public bool IsNPC => World.GetGameClient()?.VisitAI ?? false;
      /// <summary>
      /// Uses the PlayerProfileComponent on this GameObject only when its FedId is valid; otherwise
      /// it falls back to the scene credential.
      /// </summary>
      public virtual EngineOnline.OnlinePlatform.Credential FedId => (GameObject?.GetComponent<PlayerProfileComponent>()?.FedId.IsValid ?? false ) ? GameObject.GetComponent<PlayerProfileComponent>().FedId : SceneFedId;
      public virtual EngineOnline.OnlinePlatform.Credential SceneFedId => World.SceneCredential();
      /// <summary>
      /// Compares the string forms of both credentials, so two distinct credential objects with
      /// equal text count as the local player.
      /// </summary>
      public virtual bool IsLocalPlayer => (string)World.LocalCredential() == (string)FedId;
      public bool IsSceneLoaded => World.IsSceneLoaded();
      /// <summary>
      /// The world's synchronization decides; without one the component runs as a client.
      /// </summary>
      public bool IsServer => World != null && Ixtarex.Engine.SceneExtentions.IsServer(World);
      public bool IsClient => !IsServer;
      /// <summary>
      /// This is constant, so a SynchronizationReady requirement is always cleared on the spot in
      /// _CheckForReadiness.
      /// </summary>
      public bool IsSyncReady => true;
      public bool IsReady => _readinessReq == EReadinessReq.NONE;
      /// <summary>
      /// Setting true while the scene is loaded calls the handler immediately without storing the
      /// flag, so the getter stays false. Otherwise the handler is removed before being re-added,
      /// which keeps repeated true assignments from subscribing it twice.
      /// </summary>
      protected bool NeedOnSceneLoaded
      {
         get => _needOnSceneLoaded;
         set
         {
            if(value && IsSceneLoaded)
            {
               World_LoadedScene(World, null);
            }
            else
            {
               _needOnSceneLoaded = value;
               World.LoadedScene -= World_LoadedScene;
               if(value)
               {
                  World.LoadedScene += World_LoadedScene;
               }
            }
         }
      }
      private bool _needOnSceneLoaded = false;
      /// <summary>
      /// In standalone mode, every property tagged as overridden is marked overridden at
      /// construction; the per-type cache keeps reflection to once per concrete type.
      /// </summary>
      protected GameComponent()
      {
         if (MainLoop.IsStandalone)
         {
            var cType = GetType();
            var propsWithOverrideAttr = GetTypeCachedTemplateOverrides(cType);

            foreach (var propInfo in propsWithOverrideAttr)
               if(propInfo != null)
                  MarkPropAsOverridden(propInfo.Name, true, true);
         }
         GameDll.DEBUG_MonitorRef(this);
      }

      /// <summary>
      /// Refreshes every BaseContextComponent found through the Leaf search. With forceRegister,
      /// each one re-registers its conditions before refreshing.
      /// </summary>
      protected void RefreshConditionContexts(bool forceRegister = false)
      {
         var clientContexts = GameObject.FindComponents<BaseContextComponent>(
             GameExt.FindDirection.Leaf
             );

         clientContexts.ForEach(c =>
         {
            if (forceRegister)
            {
               c.ForceReRegisterConditions();
            }
            c.RefreshAll();
         });
      }

      public virtual ContextualValue CreateContextualValue(params object[] args) => new ContextualValue(Player, this, args);

      /// <summary>
      /// The target defaults to this component. With the default standaloneOnly, nothing is marked
      /// outside standalone mode.
      /// </summary>
      protected void MarkPropAsOverridden(string propertyName, bool overridden = true, bool standaloneOnly = true, ITemplatable obj = null)
      {
         if(obj == null)
         {
            obj = this;
         }

         if (!standaloneOnly || MainLoop.IsStandalone)
         {
            obj.SetTemplateOverride(TName.PropertyName(propertyName), overridden);
         }
      }

      protected void SetSyncDirty(string propertyName, bool dirty = true)
      {
         GameExt.SetDirty(this, propertyName, dirty);
      }

      #region Standard Callbacks
      /// <summary>
      /// Runs for the LoadedScene event and, with null args, directly from NeedOnSceneLoaded; empty
      /// scenes never reach OnSceneLoaded.
      /// </summary>
      private void World_LoadedScene(object sender, EventArgs e)
      {
         if (!World.IsEmptyScene())
         {
            OnSceneLoaded();
         }
      }
      protected virtual void OnSceneLoaded() { }
      protected virtual void OnDataChanged() { }
      // Called when a data source has been updated
      private void DataReloaded(GameDatabase db)
      {
         OnDataReloaded(db);

         // Post state changed
         OnChanged();
      }
      protected virtual void OnDataReloaded(GameDatabase db) { }
      /// <summary>
      /// Example: ReadinessReq = SceneLoaded | SynchronizationReady (3) with the scene not loaded.
      /// The sync bit is cleared, leaving 1, and _SceneLoaded is subscribed, so OnReady waits; when
      /// the scene loads the mask drops to 0 and OnReady fires. Copying ReadinessReq also drops the
      /// UNREADY bit.
      /// </summary>
      private void _CheckForReadiness()
      {
         _readinessReq = ReadinessReq;

         if((_readinessReq & EReadinessReq.SceneLoaded) != 0)
         {
            if (IsSceneLoaded)
            {
               _readinessReq &= ~EReadinessReq.SceneLoaded;
            }
            else
            {
               World.LoadedScene += _SceneLoaded;
            }
         }

         if((_readinessReq & EReadinessReq.SynchronizationReady) != 0)
         {
            if(IsSyncReady)
            {
               _readinessReq &= ~EReadinessReq.SynchronizationReady;
            }
         }

         _CheckToCallOnReady();
      }
      /// <summary>
      /// Unsubscribes the pending scene handler, calls OnUnready only if the component had become
      /// ready, then sets UNREADY.
      /// </summary>
      private void _CheckForUnreadiness()
      {
         if((_readinessReq & EReadinessReq.SceneLoaded) != 0)
         {
            World.LoadedScene -= _SceneLoaded;
         }

         _CheckToCallOnUnready();

         _readinessReq = EReadinessReq.UNREADY;
      }
      /// <summary>
      /// Removes itself first so it fires at most once per readiness check.
      /// </summary>
      private void _SceneLoaded(object sender, EventArgs e)
      {
         World.LoadedScene -= _SceneLoaded;
         _readinessReq &= ~EReadinessReq.SceneLoaded;

         _CheckToCallOnReady();
      }
      private void _SyncReady()
      {
         _readinessReq &= ~EReadinessReq.SynchronizationReady;
         _CheckToCallOnReady();
      }
      /// <summary>
      /// The LoadRequested subscription is static and made before OnReady, so a load request can
      /// reach this component from then until it is unready.
      /// </summary>
      private void _CheckToCallOnReady()
      {
         if(_readinessReq == EReadinessReq.NONE)
         {
            GameClientComponent.LoadRequested += _LoadRequested;
            OnReady();
         }
      }
      private void _CheckToCallOnUnready()
      {
         if (_readinessReq == EReadinessReq.NONE)
         {
            GameClientComponent.LoadRequested -= _LoadRequested;
            OnUnready();
         }
      }
      /// <summary>
      /// Example: after OnReady, a load request runs OnUnready and sets UNREADY. A later OnStop
      /// then finds the mask non-NONE and does not call OnUnready a second time.
      /// </summary>
      private void _LoadRequested(object sender, EventArgs e)
      {
         _CheckToCallOnUnready();
         _readinessReq |= EReadinessReq.UNREADY;
      }
      protected virtual void OnReady() { }
      protected virtual void OnUnready() { }
      #endregion

      #region Safe Run
      private RunSafeGuard _defaultRunGuard;
      /// <summary>
      /// Created lazily on first use; OnPostStart and OnStop clear it only if it exists.
      /// </summary>
      private RunSafeGuard _DefaultRunGuard => _defaultRunGuard ?? (_defaultRunGuard = new RunSafeGuard());

      protected bool TryRun(Func<Task> f, Action callback = null) => _DefaultRunGuard.TryRun(f, callback);
      protected Task<bool> TryRunAsync(Func<Task> f) => _DefaultRunGuard.TryRunAsync(f);
      protected void RunOrQueue(Func<Task> f, Action callback = null) => _DefaultRunGuard.RunOrQueue(f, callback);
      protected Task RunOrQueueAsync(Func<Task> f) => _DefaultRunGuard.RunOrQueueAsync(f);
      #endregion

      #region Error Management
      private void _PrintGameError(string message)
      {
         
      }

      protected OpResult ReturnSuccess() => OpResult.Success;
      /// <summary>
      /// A null message returns the shared OpResult.Failure; any other message builds a new result
      /// carrying it.
      /// </summary>
      protected OpResult ReturnFailure(string errorMsg = null) => errorMsg == null ? OpResult.Failure : new OpResult(errorMsg);
      /// <summary>
      /// Raises the error to OnClientError listeners before wrapping it in the result.
      /// </summary>
      protected OpResult ReturnFailure(GameError error)
      {
         RaiseGameError(error);

         return new OpResult(error);
      }

      protected RequestResponse RespondError(string errorMsg = null) => new RequestResponse { Status = RequestResponse.RequestStatus.Failure, ErrorMessage = errorMsg };
      protected T RespondErrorT<T>(string errorMsg = null) where T : RequestResponse, new()
      {
         T response = new T();
         response.Status = RequestResponse.RequestStatus.Failure;
         response.ErrorMessage = errorMsg;

         return response;
      }
      /// <summary>
      /// A null message keeps whatever ErrorMessage the response already had.
      /// </summary>
      protected T RespondErrorT<T>(T response, string errorMsg = null) where T : RequestResponse, new()
      {
         response.Status = RequestResponse.RequestStatus.Failure;
         response.ErrorMessage = errorMsg ?? response.ErrorMessage;

         return response;
      }
      protected RequestResponse RespondError(GameError error) => RespondErrorT<RequestResponse>(new RequestResponse(), error);
      protected T RespondErrorT<T>(GameError error) where T : RequestResponse, new() => RespondErrorT(new T(), error);
      /// <summary>
      /// Raises the error, marks the response failed and copies the error's message, keeping the
      /// old one when the error or its message is null. It then attaches the error, which may be
      /// null.
      /// </summary>
      protected T RespondErrorT<T>(T response, GameError error) where T : RequestResponse, new()
      {
         RaiseGameError(error);
         RespondErrorT(response, error?.Message);
         response.Error = error;

         return response;
      }

      /// <summary>
      /// Invokes the static OnClientError through the application context's Send, with this
      /// component as sender; it does nothing if no handler is attached.
      /// </summary>
      public void RaiseGameError(GameError error)
      {
         GameApplication.Instance.Context.Send(x => OnClientError?.Invoke(this, error), null);
      }

      protected void OnFederationRequestFailed(FederationRequestFailedEventArgs args)
      {
          FederationRequestFailed?.Invoke(this, args);
      }
      #endregion

      /// <summary>
      /// Guard work left from an earlier run is cleared before readiness is evaluated. The named
      /// visual and camera-offset children are then excluded from saving.
      /// </summary>
      public override void OnPostStart()
      {
         base.OnPostStart();

         _defaultRunGuard?.ClearAll();
         _CheckForReadiness();

         var visualChild = GameObject.GetChildByName("Visual");
         if (visualChild != null)
            visualChild.SetCanSave(false);
         var buildingVisualChild = GameObject.GetChildByName("Building_Visual");
         if (buildingVisualChild != null)
            buildingVisualChild.SetCanSave(false);
         var selectionChild = GameObject.GetChildByName("Camera_Selection_Offset");
         if (selectionChild != null)
            selectionChild.SetCanSave(false);
      }

      /// <summary>
      /// Unreadiness is handled before the guard is cleared and before base.OnStop, so OnUnready
      /// runs while the component is still started.
      /// </summary>
      public override void OnStop()
      {
         _CheckForUnreadiness();
         _defaultRunGuard?.ClearAll();

         base.OnStop();
      }

      #region DEV
      private void _DEBUG_Print(string msg)
      {
         Console.ForegroundColor = ConsoleColor.Cyan;
         Console.WriteLine(msg);
         Console.ResetColor();
      }
      private void _DEBUG_SyncPrint(string msg)
      {
         _DEBUG_Print(msg);
      }
      /// <summary>
      /// Prefixes every message with "[Client]" and writes it to the console in cyan.
      /// </summary>
      protected void DEBUG_Print(string msg , bool forceSyncIt = false)
      {
         msg = "[Client] " + msg;
         _DEBUG_SyncPrint(msg);
      }
      protected void DEBUG_Dump(string filePath, StringBuilder sb, string header = null)
      {
         
      }
      #endregion

      #region Fast access
      // GameComponent keeps no fast-access member of its own, so it adds no level to the chain:
      // its subclasses reach Component's members through these as through Component's own.
      protected void SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);
      protected object GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);
      protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level) => GetFastTokenAtLevel(fastTokenKey, level);
      #endregion

      #region Reflection Optimization
      /// <summary>
      /// Static and keyed by concrete type, so all instances of one subclass share one list.
      /// </summary>
      private static Dictionary<Type, List<PropertyInfo>> s_cachedTemplateOverrides = new Dictionary<Type, List<PropertyInfo>>();

      /// <summary>
      /// The first call for a type scans its public and non-public instance properties and keeps
      /// those whose TemplateOverride attribute has Overridden set. An empty list is cached too, so
      /// types without any are not scanned again.
      /// </summary>
      private static List<PropertyInfo> GetTypeCachedTemplateOverrides(Type type)
      {
         if (!s_cachedTemplateOverrides.ContainsKey(type))
         {
            s_cachedTemplateOverrides[type] = new List<PropertyInfo>();

            foreach (var propInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
               var overrideAttr = propInfo.GetCustomAttribute<TemplateOverrideAttribute>();
               if (overrideAttr != null && overrideAttr.Overridden)
               {
                  s_cachedTemplateOverrides[type].Add(propInfo);
               }
            }
         }

         return s_cachedTemplateOverrides[type];
      }
      #endregion
   }
}
