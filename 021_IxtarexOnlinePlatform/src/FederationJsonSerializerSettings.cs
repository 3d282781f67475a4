/*
 * Serializer settings that replace existing member values on deserialization and register the
 * credential and custom-property converters.
 */
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    public class FederationJsonSerializerSettings : JsonSerializerSettings
    {
        public FederationJsonSerializerSettings()
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace;
            Converters.Add(new CredentialConverter());
            Converters.Add(new ICustomPropertiesConverter());
        }
    }
}
