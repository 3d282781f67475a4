/*
 * Read-only holder pairing a parsed JSON token with its response date and entity tag;
 * ObjectResponse<T> copies these three values to build a typed result.
 */
using System;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class JsonResponse
    {
        public JToken Token { get; private set; }
        public DateTimeOffset Date { get; private set; }
        public EntityTagHeaderValue Etag { get; private set; }

        public JsonResponse( JToken token, DateTimeOffset date, EntityTagHeaderValue etag )
        {
            Token = token;
            Date = date;
            Etag = etag;
        }
    }
}
