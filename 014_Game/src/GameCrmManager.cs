/*
 * Supplies the game-specific hooks of the base CRM manager: a lazily resolved "Crm" container
 * object, per-session standard data read from the player's profile, and a rule that every session
 * needs CRM. TryCreateCrmAsync passes straight through to the base per-session user object
 * creation.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using static EngineOnline.OnlinePlatform.Messaging.GiftData;
using System.Threading.Tasks;
using System;
using System.Threading;
using Game.Components;
using Game.Components.PlayerProfile;
using Ixtarex.Dlc;
using Ixtarex.Logs;

namespace Game
{
    public class GameCrmManager : CrmManager
    {
        private GameObject managerRoot;
        protected override GameObject ManagerRoot
        {
            get
            {
                // The result is cached, so the child lookup and creation run only until a non-null
                // object is found; an existing "Crm" child is reused instead of adding a second
                // one.
                if (managerRoot == null)
                {
                    managerRoot = GameObject.GetChildByName("Crm", false);
                    if (managerRoot == null)
                    {
                        managerRoot = GameObject.AddGameObject(null, "Crm",default(System.Nullable<Ixtarex.Engine.Vector3>),default(System.Nullable<Ixtarex.Engine.Quaternion>),CreateOptions.None,(IProgress<float>)null);
                    }
                }
                return managerRoot;
            }
        }

        protected override CrmStandardData GetStandardData(Session session)
        {
            return World.GetPlayerProfile(session.Credential).CrmStandardData;
        }

        protected override bool NeedsCrmForSession(Session session)
        {
            // Unconditional, so no session is ever skipped.
            return true;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public async Task<GameObject> TryCreateCrmAsync(Session session, CancellationToken ct)
        {
            return await CreateUserObjectAsync(session, ct);
        }
    }
}
