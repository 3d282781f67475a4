/*
 * Base for components tied to one federation user. On creation it resolves the user's fed id in
 * the background. Once that id is valid it runs Init, then InitAsync, whose default registers the
 * component with Manager and raises Initialized. A PropertyChanged handler keeps FedId and Session
 * consistent and retries initialization whenever the fed id changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace EngineOnline.Engine
{
    public abstract class UserComponentBase : Component
    {
        private bool isInitialized = false;

        public event EventHandler Initialized;

        public event EventHandler Uninitialized;

        [TemplateIgnore(true)]
        public bool IsInitialized { get => isInitialized; set => NotifySet(ref isInitialized, value); }

        /// <summary>
        /// Credentials are compared by their string form, so distinct instances with the same id
        /// count as equal.
        /// </summary>
        public bool BelongsToLocalPlayer => (string)FedId == (string)World.GetAuthentication().FedId;

        OnlinePlatform.Credential fedId;
        [TemplateIgnore(true)]
        public OnlinePlatform.Credential FedId { get => fedId; private set => NotifySet(ref fedId, value); }

        OnlinePlatform.Session session;
        [TemplateIgnore(true)]
        public OnlinePlatform.Session Session { get => session; set => NotifySet(ref session, value); }

        [TemplateIgnore(true)]
        public ManagerBase Manager { get; set; }


        public UserComponentBase()
        {
            PropertyChanged += UserComponentBase_PropertyChanged;
        }

        protected virtual void Init()
        {
        }

        protected virtual Task InitAsync(CancellationToken ct)
        {
            // IsInitialized becomes true only through OnInitialized, which RegisterComponent
            // calls; an override that skips both lets Initialize run again.
            RegisterComponent();
            return Task.FromResult<object>(null);
        }

        public void RegisterComponent()
        {
            Manager?.RegisterComponent(this);
            OnInitialized();
        }

        public void UnregisterComponent()
        {
            Manager?.UnregisterComponent(this);
            OnUninitialized();
        }

        protected override void OnCreate()
        {
            // The fed id lookup is not awaited, so base.OnCreate runs before FedId is known.
            MoreAsync.FireAndForgetTask(OnCreateAsync(CancellationToken));
            base.OnCreate();
        }

        private async Task OnCreateAsync(CancellationToken ct)
        {
            FedId = await OnlinePlatform.Credential.Me.ResolveFedIdAsync(World, ct);

            Initialize();
        }

        void Initialize()
        {
            // Does nothing while FedId is invalid; the FedId change handler calls this again
            // later.
            if (FedId.IsValid && !IsInitialized)
            {
                Init();
                MoreAsync.FireAndForgetTask(InitAsync(CancellationToken));
            }
        }

        protected override void OnDestroy()
        {
            // Unregistering first raises Uninitialized while the change handler is still attached.
            UnregisterComponent();

            PropertyChanged -= UserComponentBase_PropertyChanged;

            base.OnDestroy();
        }

        protected void OnInitialized()
        {
            IsInitialized = true;

            Initialized?.Invoke(this, EventArgs.Empty);
        }

        protected void OnUninitialized()
        {
            IsInitialized = false;

            Uninitialized?.Invoke(this, EventArgs.Empty);
        }

        void UserComponentBase_PropertyChanged(Component sender, string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Session):
                    // Writes the field rather than the property, so NotifySet is bypassed and the
                    // FedId case below does not run.
                    if (Session != null)
                        fedId = Session.FedId;
                    break;
                case nameof(FedId):
                    if ((string)FedId != (string)Session?.FedId)
                    {
                        if ((string)World.GetAuthentication().FedId == (string)FedId)
                        {
                            // Again a field write, so the Session case is not re-entered.
                            session = World.GetAuthentication().Session;
                        }

                        Initialize();
                    }
                    break;
            }
        }
    }
}
