/*
 * Turns a credential into a federation id. The async variant first prepares the client side for a
 * credential marked IsMe and then hands off to the synchronous resolver. That resolver reads the
 * session's FedId on clients and maps other credential types through server connections.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{ 
    public static class CredentialExtension
    {
        public static async Task<Credential> ResolveFedIdAsync(this Credential unresolvedFedId, World world, CancellationToken ct)
        {
            if (unresolvedFedId.IsMe && world.GetSynchronization().IsClient) //ismine
            {
                // A server-slave client awaits GetClientSessionAsync so that a Session exists
                // before the synchronous resolve reads it; the result itself is discarded. A local
                // client swaps in the anonymous credential instead.
                if (world.GetSynchronization().IsServerSlave) //server controlled client
                {
                    await world.GetAuthentication().GetClientSessionAsync(ct);
                }
                else //LocalClient
                {
                    unresolvedFedId = world.GetAuthentication().AnonymousCredential;
                }
            }
            
            return unresolvedFedId.ResolveFedId(world);
        }

        public static Credential ResolveFedId(this Credential unresolvedFedId, World world)
        {
            // Throws ArgumentException for an invalid credential and InvalidOperationException for
            // IsMe on a server.
            if (!unresolvedFedId.IsValid)
                throw new ArgumentException(string.Format("fedId {0} is not a valid credential", unresolvedFedId));

            Credential retFedId = unresolvedFedId;
            if (unresolvedFedId.IsMe) //ismine
            {
                if (world.GetSynchronization().IsClient) //client
                {
                    AuthenticationComponent authenticationManager = world.GetAuthentication();
                    Session session = world.GetAuthentication().Session;
                    // With no session and a client mode other than Offline, the IsMe credential is
                    // returned unchanged.
                    if (session != null)
                        retFedId = session.FedId;
                    else if (world.GetClient().CurrentClientMode == ClientComponent.ClientMode.Offline)
                        retFedId = authenticationManager.AnonymousCredential;
                }
                else //server
                    throw new InvalidOperationException("Fed id must be specified server side.");
            }
            else if (retFedId.CredentialType != CredentialType.FederationId) //if is not federationid
            {
                // Non-federation credentials map to the FedId of the matching server connection;
                // with no match the input is returned as is.
                Connection con = world.GetServer().Connections.ByCredential(retFedId);
                if (con != null)
                {
                    retFedId = con.FedId;
                }
            }
            else //it already has the correct id type
					retFedId = unresolvedFedId;

            return retFedId;
        }
    }
}
