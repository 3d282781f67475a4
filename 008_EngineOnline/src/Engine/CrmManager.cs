/*
 * Base class for the CRM manager. On creation it fetches the client session without blocking, then
 * passes it to CreateUserObjectAsync. It announces CRM components loading and unloading as direct
 * routed events through the World, and forwards point-cut triggers to a user's CRM component.
 * Derived classes supply the standard data for a session and decide whether that session needs a
 * CRM.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine
{
    public abstract class CrmManager : ManagerBase
    {
        #region RoutedEvents
        public class CRMEventArgs : RoutedEventArgs
        {
            public readonly CRMComponent Crm;
            public CRMEventArgs(CRMComponent crm)
            {
                Crm = crm;
            }
        }
        /// <summary> Called when a CRM component has loaded </summary>
        public static readonly RoutedEvent<CRMEventArgs> CRMLoaded = new RoutedEvent<CRMEventArgs>(RoutingStrategy.Direct);
        /// <summary> Called when a CRM component has unloaded </summary>
        public static readonly RoutedEvent<CRMEventArgs> CRMUnloaded = new RoutedEvent<CRMEventArgs>(RoutingStrategy.Direct);
        #endregion


        #region Fields
        protected bool crmLoaded = false; //true if CRM has been loaded;
        private GameObject root; //root of the manager;
        #endregion


        #region Properties
        public bool Loaded { get { return crmLoaded; } set { NotifySet(ref crmLoaded, value); } }
        protected override GameObject ManagerRoot
        {
            get
            {
                // The Crm child is looked up once and then cached. If it is missing it is created,
                // so every later read returns the same object.
                if (root == null)
                {
                    var CrmRoot = GameObject.GetChildByName("Crm");

                    if (CrmRoot == null)
                    {
                        CrmRoot = GameObject.AddGameObject(null, "Crm");
                    }

                    root = CrmRoot;
                }
                return root;
            }
         }

        #endregion

        #region Methods

        /// <summary>
        /// Fetches the user's CRM component twice: first to raise the before-check notification,
        /// then as an IPointCut to trigger it. If the user has no such component, both steps do
        /// nothing.
        /// </summary>
        public void Pointcut(PointCutTrigger pointCutTrigger, OnlinePlatform.Credential fedId)
        {
            var before = GetUserComponent<CRMComponent>(fedId);
            before?.RaisePointcutBeforeItIsChecked(pointCutTrigger);

            IPointCut pointCut = GetUserComponent<CRMComponent>(fedId);
            if (pointCut != null)
                pointCut.TriggerPointCut(pointCutTrigger);
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // Initialisation is not awaited, so OnCreate returns before the session is available.
            InitAsync(CancellationToken).FireAndForgetTask();
        }

        private async Task InitAsync(CancellationToken ct)
        {
            var session = await World.GetAuthentication().GetClientSessionAsync(ct);
            await CreateUserObjectAsync(session, ct);
        }

        protected abstract CrmStandardData GetStandardData(OnlinePlatform.Session session);

        protected abstract bool NeedsCrmForSession(OnlinePlatform.Session session);

        public void OnCRMCreated(CRMComponent crm)
        {
            World.RaiseEvent(CRMLoaded, new CRMEventArgs(crm));
        }

        public void OnCRMUnloaded(CRMComponent crm)
        {
            World.RaiseEvent(CRMUnloaded, new CRMEventArgs(crm));
        }

        #endregion
    }
}
