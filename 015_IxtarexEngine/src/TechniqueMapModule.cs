using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The technique maps of one or more technique map files: an XML root whose child elements
    /// are the maps, each named by its name attribute. The renderer loads the text that ToString
    /// writes.
    /// </summary>
    public class TechniqueMapModule
    {
        XName rootName;
        readonly Dictionary<string, XElement> maps = new Dictionary<string, XElement>();

        public IReadOnlyDictionary<string, XElement> Maps => maps;

        /// <summary>
        /// Throws XmlException for text that is not XML, and ArgumentNullException for a map
        /// without a name.
        /// </summary>
        public static TechniqueMapModule FromString(string text)
        {
            var root = XDocument.Parse(text).Root;
            var module = new TechniqueMapModule { rootName = root.Name };
            foreach (var map in root.Elements())
                module.maps[(string)map.Attribute("name")] = map;
            return module;
        }

        /// <summary>
        /// Adds the other module's maps; one of the same name replaces the map held so far.
        /// </summary>
        public void MergeWith(TechniqueMapModule other)
        {
            if (rootName == null)
                rootName = other.rootName;
            foreach (var pair in other.maps)
                maps[pair.Key] = new XElement(pair.Value);
        }

        public override string ToString()
        {
            return new XElement(rootName ?? "techniquemaps", maps.Values.Select(map => new XElement(map))).ToString();
        }
    }
}
