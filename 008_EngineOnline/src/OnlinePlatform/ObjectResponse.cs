/*
 * Wraps a typed value with the date and entity tag of its source response. One constructor
 * converts a JsonResponse token with ToObject<T> and copies its metadata; the other supplies a
 * fallback value stamped with the current UTC time and no tag.
 */
using System;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class ObjectResponse<T>
    {
        public T Value { get; private set; }
        public DateTimeOffset Date { get; private set; }
        public EntityTagHeaderValue Etag { get; private set; }

        public ObjectResponse( JsonResponse response )
        {
            Value = response.Token.ToObject<T>();
            Date = response.Date;
            Etag = response.Etag;
        }

        public ObjectResponse( T defaultValue )
        {
            Value = defaultValue;
            Date = DateTime.UtcNow;
            Etag = null;
        }
    }
}
