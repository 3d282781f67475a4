/*
 * Holds a transfer code and its expiry, read from the JSON keys "value" and "expiration"; the
 * empty constructor leaves Code null and Expiration at DateTime.MinValue.
 */
using System;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class TransferCode
    {
        public string Code { get; private set; }
        public DateTime Expiration { get; private set; }
        public TransferCode() { }
        public TransferCode( JObject jobject )
        {
            Code = jobject.SafeGetString( "value" );
            Expiration = jobject.SafeGetDateTime( "expiration" );
        }
    }
}
