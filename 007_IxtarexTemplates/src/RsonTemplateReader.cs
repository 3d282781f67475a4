/*
 * Reads Rson templates by giving the stream, source name and excluded layers to the shared JSON
 * reader with the Rson format.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Ixtarex.Templates
{
    public class RsonTemplateReader : JsonTemplateReader
    {
        public RsonTemplateReader(Stream stream, string sourceName, List<string> excludeLayers)
            : base(stream, sourceName, JsonTemplateFormat.Rson, excludeLayers)
        {
        }
    }
}
