/*
 * Turns a credential meaning "me" into the logged-in session's fed id and returns other
 * credentials unchanged. The async form first awaits the client session, then calls the
 * synchronous resolve.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine
{
    public static class CredentialExtension
    {
        public static async Task<Credential> ResolveFedIdAsync(this Credential unresolvedFedId, World world, CancellationToken ct)
        {
            if (unresolvedFedId.IsMe)
            {
                // Awaited only for its effect; the returned value is discarded, and ResolveFedId
                // then reads Session itself.
                await world.GetAuthentication().GetClientSessionAsync(ct);
            }

            return unresolvedFedId.ResolveFedId(world);
        }

        public static Credential ResolveFedId(this Credential unresolvedFedId, World world)
        {
            // Invalid credentials are rejected before any resolution, including in the async path,
            // which reaches this after its await.
            if (!unresolvedFedId.IsValid)
                throw new ArgumentException($"fedId {unresolvedFedId} is not a valid credential");

            Credential resolvedFedId = unresolvedFedId;
            if (unresolvedFedId.IsMe)
            {
                Session session = world.GetAuthentication().Session;
                if (session != null)
                {
                    resolvedFedId = session.FedId;
                }
                else
                {
                    // not logged in yet, return unresolved fedid (my)
                    resolvedFedId = unresolvedFedId;
                }
            }
            else
            {
                resolvedFedId = unresolvedFedId;
            }
            
            // The result differs from the input only when it is "me" and a session exists; for
            // example, "me" with no session comes back as itself.
            return resolvedFedId;
        }
    }
}
