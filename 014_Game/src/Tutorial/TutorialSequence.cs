/*
 * Subscribes, once initialized, to authentication, inventory, player progression, the GameObject's
 * building production and layout editing, and re-raises what they report as its own scriptable
 * events. Initialization is explicit: InitTutorialSequence starts the base sequence and calls
 * Initialize once, guarded by the Initialized flag, and Uninitialize removes the same handlers.
 * Teardown happens from OnUpdate when the sequence reports completion, from OnStop, or from
 * OnDestroy. The federated id used to find the inventory is cached and searched for again whenever
 * it is missing or invalid. When Disabled is set, creation only logs a warning and the stop and
 * destroy hooks return early.
 */
using System;
using System.Linq;
using Game.Menus.Debug;
using Game.Components;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Token = Game.Data.Token;
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Utils.Extensions;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Aspects;
using Game.Utils;

namespace Game.Tutorial
{
    [Scriptable]
    public class TutorialSequence : TutorialSequenceBase, IFastAccess
    {

        [Scriptable]
        public class TokenChangeEventArgs : EventArgs
        {
            /// <summary>
            /// Lets the forwarding handlers below pass a Token straight to Invoke without building
            /// the args by hand.
            /// </summary>
            public static implicit operator TokenChangeEventArgs(Token t)
            {
                return new TokenChangeEventArgs(t);
            }
            public TokenChangeEventArgs(Token t) { token = t; }

            public Token token;
        }
        public LayoutManagement Inputs
        {
            // Not cached: the World is asked on each read, and Initialize and Uninitialize each
            // read it separately.
            get { return this.World.GetLayoutManagement(); }
        }
        #region Fields and Properties

        /// <summary>
        /// Cache behind FedId; null means nothing has been found yet.
        /// </summary>
        private Credential? fedId_;
        private ProductionComponent BuildingProductionListener = null;

        /// <summary>
        /// Walks the world root's GameComponents leaf-first and returns the first whose FedId is
        /// valid, or null when none is.
        /// </summary>
        private GameComponent FindValidOnlineSession()
        {
            return
                this.World.Root.FindComponents<GameComponent>(GameExt.FindDirection.Leaf).FirstOrDefault(c => c.FedId.IsValid);
        }

        public Credential? FedId
        {
            get
            {
                // A valid cached id is returned without searching. If the search finds nothing,
                // the cache becomes null and the next read searches again.
                if (fedId_ == null || !fedId_.Value.IsValid)
                {
                    fedId_ = FindValidOnlineSession()?.FedId;
                }

                return fedId_;
            }
            private set { fedId_ = value; }
        }

        /// <summary>
        /// Return inventory Tutorial component
        /// </summary>
        public InventoryComponent Inventory
        {
            get
            {
                // When no id is known, default(Credential) is passed in place of null.
                return this.World.GetProfileComponent<InventoryComponent>(FedId ?? default(Credential));
            }
        }

        /// <summary>
        /// Return Map component
        /// </summary>
        public MapComponent Map
        {
            get { return this.World.GetMap(); }
        }


        #endregion

        #region Events

        [Scriptable]
        public event EventHandler TutorialIsProfileLoaded;

        [Scriptable]
        public event EventHandler<TokenChangeEventArgs> TokenQueued;

        [Scriptable]
        public event EventHandler<TokenChangeEventArgs> TokenStarted;

        [Scriptable]
        public event EventHandler<TokenChangeEventArgs> TokenCompleted;

        [Scriptable]
        public event EventHandler<TokenChangeEventArgs> TokenClaimed;

        [Scriptable]
        public event EventHandler<TokenChangeEventArgs> InventoryTokenChanged;

        [Scriptable]
        public event EventHandler<EventArgs> OnCarInfoStateChanged;

        [Scriptable]
        public event EventHandler<EventArgs> InventoryFull;

        [Scriptable]
        public event EventHandler LayoutEditSuccess;

        [Scriptable]
        public event EventHandler LayoutEditFailure;

        #endregion

        protected override void OnCreate()
        {
            if (base.Disabled)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Warning,
              "Tutorials are disabled for this scene. Possible cause include : missing .seq file and TutorialUtilsComponent not found in " + TutorialComponent.UtilsPath,
              !World.Headless);
            }
            else
            {
                base.OnCreate();
            }
        }

        public override void OnUpdate()
        {
            // SequenceException from the base update is swallowed so the completion check below
            // still runs in the same frame.
            try
            {
                base.OnUpdate();
            }
            catch (SequenceException) { }

            // Both flags are cleared before Uninitialize and Dispose, so a later OnStop or
            // OnDestroy sees Initialized as false and does not remove the handlers a second time.
            if (Initialized && this.SequenceCompleted)
            {
                Initialized = false;
                this.SequenceCompleted = false;
                Uninitialize();
                Dispose();
            }
        }

        private void InventoryComponent_OnTokenChanged(Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
        {
            // Null tokens are dropped, and the old and new quantities and the reason are not
            // passed on.
            if (token != null)
            {
                InventoryTokenChanged?.Invoke(this, token);
            }
        }

        private void OnCarInfoStateChangedEvent(PlayerProgressionComponent.ICarInfo carInfo)
        {
            OnCarInfoStateChanged?.Invoke(this, new EventArgs());
        }

        private void OnClientErrorEvent(object sender, Utils.GameError args)
        {
            // Only InventoryFullGameError raises InventoryFull, with null args; every other client
            // error is ignored.
            var inventoryFull = args as InventoryComponent.InventoryFullGameError;
            if (inventoryFull != null)
            {
                InventoryFull?.Invoke(this, null);
            }
        }

        private void BuildingProductionListener_OnTokenQueued(ProductionComponent sender, Token token)
        {
            TokenQueued?.Invoke(this, token);
        }

        private void BuildingProductionListener_OnTokenStarted(ProductionComponent sender, Token token)
        {
            TokenStarted?.Invoke(this, token);
        }

        private void BuildingProductionListener_OnTokenCompleted(ProductionComponent sender, Token token)
        {
            TokenCompleted?.Invoke(this, token);
        }

        private void BuildingProductionListener_OnTokenClaimed(ProductionComponent sender, Token token)
        {
            TokenClaimed?.Invoke(this, token);
        }

        protected override void OnDestroy()
        {
            if (base.Disabled)
                return;
            // Base destroy runs first, then the handlers are removed if initialized. Unlike
            // OnStop, this path neither disposes nor clears Initialized.
            base.OnDestroy();

            if (Initialized)
            {
                Uninitialize();
            }
        }

        public override void OnActivate()
        {
            if (base.Disabled)
            { }
        }

        public override void OnStart()
        {
            // Only in play mode does the profile's SyncTutorialComponent get asked to
            // InitTutorials. The base start is not called here; it runs only through
            // InitTutorialSequence.
            if (this.World.PlayMode == PlayMode.Playing)
            {
                var syncComponent = World.GetProfileComponent<SyncTutorialComponent>();
                if (syncComponent != null)
                    syncComponent.InitTutorials();
            }

            if (base.Disabled)
            { }
        }

        public override void OnStop()
        {
            if (base.Disabled)
                return;
            // Only an initialized sequence is torn down, in this order: base stop, handler
            // removal, dispose, and then the flag is cleared.
            if (Initialized)
            {
                base.OnStop();

                Uninitialize();

                Dispose();
                Initialized = false;
            }
        }

        public void InitTutorialSequence()
        {
            if (base.Disabled)
                return;
            // The guard keeps repeated calls from starting the base sequence twice or adding each
            // handler again.
            if (!Initialized)
            {
                base.OnStart();
                // Register listeners for tutorial events (Inventory, GameLogic, etc...)
                Initialize();
                Initialized = true;
            }
        }

        private void Initialize()
        {
            try
            {
                // Authentication is watched only on non-headless worlds. If GetAuthentication
                // returns null there, the return leaves the whole method, so none of the handlers
                // below are attached even though the caller still sets Initialized.
                if (!World.Headless)
                {
                    var auth = World.GetAuthentication();
                    if (auth == null)
                        return;
                    auth.OpenSessionSucceded += Auth_OpenSessionSucceded;
                    var session = auth.Session;
                    if (session != null && session.IsOpen)
                    {
                        // A session that is already open is handled at once, so FedId and
                        // TutorialIsProfileLoaded do not wait for another session to open.
                        Auth_OpenSessionSucceded(auth, session);
                    }
                }

                // The inventory handler and the GameComponent.OnClientError handler are both added
                // inside the SafeLoader callback, which receives the inventory instance.
                InventoryComponent.SafeLoader.OnLoad(this, inv =>
                {
                    inv.OnTokenChanged += InventoryComponent_OnTokenChanged;
                    GameComponent.OnClientError += OnClientErrorEvent;
                });

                PlayerProgressionComponent.SafeLoader.OnLoad(this, prog =>
                {
                    prog.OnCarInfoStateChanged += OnCarInfoStateChangedEvent;
                });

                // Only a ProductionComponent on this same GameObject is listened to. Handlers on
                // any earlier listener are removed before the switch, so a second Initialize does
                // not leave two sets attached.
                var production = GameObject.GetComponent<ProductionComponent>();
                if (production != null)
                {
                    if (BuildingProductionListener != null)
                    {
                        BuildingProductionListener.OnTokenQueued -= BuildingProductionListener_OnTokenQueued;
                        BuildingProductionListener.OnTokenStarted -= BuildingProductionListener_OnTokenStarted;
                        BuildingProductionListener.OnTokenCompleted -= BuildingProductionListener_OnTokenCompleted;
                        BuildingProductionListener.OnTokenClaimedConfirmed -= BuildingProductionListener_OnTokenClaimed;
                    }

                    BuildingProductionListener = production;

                    if (BuildingProductionListener != null)
                    {
                        BuildingProductionListener.OnTokenQueued += BuildingProductionListener_OnTokenQueued;
                        BuildingProductionListener.OnTokenStarted += BuildingProductionListener_OnTokenStarted;
                        BuildingProductionListener.OnTokenCompleted += BuildingProductionListener_OnTokenCompleted;
                        BuildingProductionListener.OnTokenClaimedConfirmed += BuildingProductionListener_OnTokenClaimed;
                    }
                }

                if (Inputs != null)
                {
                    Inputs.OnExitEditMode += Inputs_OnExitEditMode;
                }
            }
            finally
            {
                
            }
        }




        /// <summary>
        /// SUCCESS satisfies tutorial steps; every other result is a failure.
        /// </summary>
        void Inputs_OnExitEditMode(LayoutManagement.MoveResult result, Data.Building building)
        {
            switch (result)
            {
                case LayoutManagement.MoveResult.SUCCESS:
                    LayoutEditSuccess?.Invoke(this, EventArgs.Empty);
                    break;
                default:
                    LayoutEditFailure?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }
        private void Uninitialize()
        {
            // Same early return as Initialize: with no authentication on a non-headless world,
            // none of the removals below run.
            if (!World.Headless)
            {
                var auth = World.GetAuthentication();
                if (auth == null)
                    return;
                auth.OpenSessionSucceded -= Auth_OpenSessionSucceded;
            }

            // Removal goes through the Inventory property, which is looked up by the current
            // FedId, and OnClientError is detached only when that lookup returns an inventory.
            if (Inventory != null)
            {
                Inventory.OnTokenChanged -= InventoryComponent_OnTokenChanged;
                GameComponent.OnClientError -= OnClientErrorEvent;
            }

            // GetInst returns the progression instance already held by the loader; when it is null
            // there is nothing to detach.
            var progression = PlayerProgressionComponent.SafeLoader.GetInst(this);
            if (progression != null)
            {
                progression.OnCarInfoStateChanged -= OnCarInfoStateChangedEvent;
            }

            if (BuildingProductionListener != null)
            {
                BuildingProductionListener.OnTokenQueued -= BuildingProductionListener_OnTokenQueued;
                BuildingProductionListener.OnTokenStarted -= BuildingProductionListener_OnTokenStarted;
                BuildingProductionListener.OnTokenCompleted -= BuildingProductionListener_OnTokenCompleted;
                BuildingProductionListener.OnTokenClaimedConfirmed -= BuildingProductionListener_OnTokenClaimed;
            }
            // Cleared so the next Initialize has no earlier listener to detach.
            BuildingProductionListener = null;

            if (Inputs != null)
            {
                Inputs.OnExitEditMode -= Inputs_OnExitEditMode;
            }
        }

        private void Auth_OpenSessionSucceded(AuthenticationComponent sender, Session session)
        {
            try
            {
                // The session's id replaces the cache even when it is invalid. The profile-loaded
                // log and event follow only for a valid id.
                FedId = session.FedId;
                if (FedId != null && FedId.Value.IsValid)
                {
                    TutorialCheatComponent.Print(
                        TutorialCheatComponent.TutorialLogLevels.Info,
                        string.Format("{0} Tutorial profile loaded on {1} : {2}", base.GameObject.Name, (World.Headless ? "Server" : "Client"), FedId)
                        ,
                        true);


                    TutorialIsProfileLoaded?.Invoke(this, EventArgs.Empty);
                }

            }
            finally
            {
            }
        }

        private void Client_GameComponentsSessionSet(object sender, GameClientComponent.SessionEventArgs e)
        {
            GameClientComponent client = sender as GameClientComponent;
            Session session = e.session;
            FedId = session.FedId;
            if (FedId != null && FedId.Value.IsValid)
            {
                TutorialCheatComponent.Print(
                   TutorialCheatComponent.TutorialLogLevels.Info,
                   string.Format("{0} Tutorial profile loaded on {1} : {2}", base.GameObject.Name, (World.Headless ? "Server" : "Client"), FedId)
                   ,
                true);

                TutorialIsProfileLoaded?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
