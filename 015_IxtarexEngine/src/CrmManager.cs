using Ixtarex.Aspects;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

#if !UNITY
namespace Ixtarex.Engine
{
    /// <seealso cref="Ixtarex.Engine.ManagerBase" />
    public abstract class CrmManager : ManagerBase
    {
        /// <summary>
        /// The CRM was loaded.
        /// </summary>
        public static readonly RoutedEvent<CRMEventArgs> CRMLoaded = new RoutedEvent<CRMEventArgs>(RoutingStrategy.Bubble);
        /// <summary>
        /// The CRM was unloaded.
        /// </summary>
        public static readonly RoutedEvent<CRMEventArgs> CRMUnloaded = new RoutedEvent<CRMEventArgs>(RoutingStrategy.Bubble);

        protected bool crmLoaded = false;
        private GameObject root;

        [SyncReliable(SyncAttribute.DirtyAttributeMode.NotifySet)]
        public bool Loaded { get { return crmLoaded; } set { NotifySet(ref crmLoaded, value); } }

        [RemoteAttribute(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server, true)]
        public void Pointcut(PointCutTrigger pointCutTrigger, Credential fedId)
        {
            GetUserComponent<CRMComponent>(fedId)?.RaisePointcutBeforeItIsChecked(pointCutTrigger);
            if (RemoteCall(true).CheckAndInvoke(pointCutTrigger, fedId))
                return;
            ((IPointCut)GetUserComponent<CRMComponent>(fedId))?.TriggerPointCut(pointCutTrigger);
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            World.AddHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileLoaded);
            World.AddHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileUnloaded, ProfileUnloaded);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            World.RemoveHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileLoaded);
            World.RemoveHandler<ProfileComponent.ProfileEventArgs>(ProfileComponent.ProfileUnloaded, ProfileUnloaded);
        }

        private void ProfileLoaded(object sender, ProfileComponent.ProfileEventArgs e)
        {
            if (World.IsServer())
            {
                MoreAsync.FireAndForgetTask(TryCreateCrmAsync(e.Profile.Session, CancellationToken));
            }
        }

        private void ProfileUnloaded(object sender, ProfileComponent.ProfileEventArgs e)
        {
            if (e.Profile.FedId.IsValid)
            {
                GetUserGameObject(e.Profile.FedId)?.Destroy();
            }
            else if (e.Profile.Session?.FedId.IsValid == true)
            {
                GetUserGameObject(e.Profile.Session.FedId)?.Destroy();
            }
        }

        private async Task TryCreateCrmAsync(Session session, CancellationToken ct)
        {
            await CreateUserObjectAsync(session, ct);
        }

        protected abstract CrmStandardData GetStandardData(Session session);

        public void OnCRMCreated(CRMComponent crm)
        {
             World.RaiseEvent(CRMLoaded, new CRMEventArgs(crm));
        }

        public void OnCRMUnloaded(CRMComponent crm)
        {
            World.RaiseEvent(CRMUnloaded, new CRMEventArgs(crm));
        }

        protected override GameObject ManagerRoot => root ?? (root = (GameObject.GetChildByName("Crm") ?? GameObject.AddGameObject(null, "Crm")));
        
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Loaded")
            {
                World.GetSynchronization().RequestSynchronization();
            }
        }

        public class CRMEventArgs : RoutedEventArgs
        {
            public readonly CRMComponent Crm;
            
            public CRMEventArgs (CRMComponent crm)
            {
                Crm = crm;
            }
        }

        protected abstract bool NeedsCrmForSession(Session session);
    }
}
#endif
