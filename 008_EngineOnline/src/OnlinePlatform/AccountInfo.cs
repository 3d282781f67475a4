/*
 * Holds one account's list of credentials and a single FedId credential, assigned together through
 * the constructor and read-only to other code afterward.
 */
using System.Collections.Generic;

namespace EngineOnline.OnlinePlatform
{
    public class AccountInfo
    {
        public IReadOnlyList<Credential> Credentials { get; private set; }
        public Credential FedId { get; private set; }
        public AccountInfo() { }
        public AccountInfo(IReadOnlyList<Credential> credentials, Credential fedId)
        {
            Credentials = credentials;
            FedId = fedId;
        }
    }
}
