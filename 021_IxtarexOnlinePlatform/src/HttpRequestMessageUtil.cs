/*
 * Builds a separate HttpRequestMessage with the same method, URI, version, properties and headers,
 * plus a buffered copy of the body.
 */
using System;
using System.Net.Http;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Ixtarex.OnlinePlatform
{
    internal static class HttpRequestMessageUtil
    {
        public static HttpRequestMessage Clone(this HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Content = Clone(request.Content),
                Version = request.Version
            };

            // Property entries are added as they are, so the clone and the original refer to the
            // same property objects.
            foreach (var prop in request.Properties)
            {
                clone.Properties.Add(prop);
            }

            foreach (var header in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            
            return clone;
        }

        public static HttpContent Clone(this HttpContent content)
        {
            if (content == null)
            {
                return null;
            }

            // Blocks until the whole body is copied into memory, then rewinds the buffer so the
            // new StreamContent reads from the first byte instead of from the end.
            var buffer = new System.IO.MemoryStream();
            content.CopyToAsync(buffer).Wait();
            buffer.Position = 0;
            
            var clone = new StreamContent(buffer);
            foreach (var header in content.Headers)
            {
                clone.Headers.Add(header.Key, header.Value);
            }
            
            return clone;
        }
    }
}
