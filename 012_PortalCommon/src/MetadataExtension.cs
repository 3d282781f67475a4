/*
 * Stores a client id string in RPC call metadata under one fixed key, and reads it back with a
 * caller-supplied default for when the key is absent.
 */
using Ixtarex.Rpc.Core;

namespace Portal.Common
{
    public static class MetadataExtension
    {
        private const string ClientIdKey = "client_id";

        public static void SetClientId(this MetadataCollection metadata, string clientId)
        {
            metadata.Add(ClientIdKey, clientId);
        }

        public static string GetClientId(this MetadataCollection metadata, string defaultClientId)
        {
            return metadata.ContainsKey(ClientIdKey) ? metadata.GetString(ClientIdKey) : defaultClientId;
        }
    }
}
