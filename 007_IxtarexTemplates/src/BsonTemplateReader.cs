/*
 * Reads BSON templates by giving the stream, source name and excluded layers to the shared JSON
 * reader with the Bson format.
 */
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json.Bson;

namespace Ixtarex.Templates
{
    public class BsonTemplateReader : JsonTemplateReader
    {
        public BsonTemplateReader(Stream stream, string sourceName, List<string> excludeLayers)
            : base(stream, sourceName, JsonTemplateFormat.Bson, excludeLayers)
        {
        }
    }
}
