/*
 * Reads a DLC table of contents from the toc.json entry of a zip archive and turns its parallel
 * JSON arrays into one FileInfo record per file, plus folder names, archive names and tag lists.
 * FromFile does all the parsing. It returns null rather than throwing when the file or entry is
 * missing, when required keys are absent, when the four required per-file arrays differ in length,
 * or on any exception. After parsing, ResolveFeatures fills the derived per-file fields, and an
 * empty-string tag listing every file index is added.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;

namespace Ixtarex.Dlc
{
    // A class holding the toc.json content.
    class TOC
    {
        /// <summary>
        /// Zip entry name holding the JSON; a zip without it yields null.
        /// </summary>
        private const String TocEntry = "toc.json";

        /// <summary>
        /// Not read from toc.json; FromFile leaves it null.
        /// </summary>
        public string AssetName { get; set; }
        /// <summary>
        /// Null when the key is missing or its value is not a string.
        /// </summary>
        public string Revision { get; private set; }
        /// <summary>
        /// Built from the "archives" array; only Name is filled by FromFile, Url stays null.
        /// </summary>
        public ArchiveMetadata[] Archives { get; private set; }
        public string[] Folders { get; private set; }
        /// <summary>
        /// One record per "fileNames" entry in the same order, so index i matches element i of
        /// every per-file JSON array.
        /// </summary>
        public FileInfo[] Files { get; private set; }
        /// <summary>
        /// Integer arrays copied from the JSON tags, plus the empty-string key added after parsing,
        /// which lists every file index.
        /// </summary>
        public Dictionary<string, int[]> Tags { get; private set; }

        public struct ArchiveMetadata
        {
            public string Url;
            public string Name;
        }


        /// <summary>
        /// acceptPartial relaxes only the second group of required keys below; the first group is
        /// needed either way.
        /// </summary>
        public static TOC FromFile(string zipFilename, bool acceptPartial = false)
        {
            // Bad casts, index overruns and conversion overflows all end in the empty catch and
            // give null.
            try
            {
                // A missing path returns null before ZipFile.OpenRead is reached.
                if (!File.Exists(zipFilename))
                    return null;

                using (ZipArchive zip = ZipFile.OpenRead(zipFilename))
                {
                    ZipArchiveEntry tocEntry = zip.GetEntry(TOC.TocEntry);
                    if (tocEntry == null)
                        return null;
                    using (var s = tocEntry.Open())
                    {
                        using (var jsonReader = new JsonTextReader(new StreamReader(s)))
                        {
                            // The whole document is loaded into memory; a root that is not a JSON
                            // object throws and is caught.
                            var json = JObject.Load(jsonReader);
                            JToken _;
                            // Accept Partial is only used to read the tag list, otherwise we should have ALL THE INFORMATIONS
                            // and fail without. 
                            bool minimalInfo = json.TryGetValue("fileCRCs", out _) &&
                                               json.TryGetValue("folders", out _) &&
                                               json.TryGetValue("fileFolders", out _) &&
                                               json.TryGetValue("fileOriginalSizes", out _) &&
                                               json.TryGetValue("fileNames", out _);
                            // Example: a TOC with the five keys above but no "offsets"-style data
                            // loads with acceptPartial true and gives null with it false.
                            bool completeInfo = json.TryGetValue("revision", out _) &&
                                                json.TryGetValue("archives", out _) &&
                                                json.TryGetValue("fileArchives", out _) &&
                                                json.TryGetValue("fileOffsets", out _) &&
                                                json.TryGetValue("fileSizes", out _) &&
                                                json.TryGetValue("tags", out _);
                            if (!minimalInfo || (!acceptPartial && !completeInfo))
                                return null;
                            
                            TOC toc = new TOC();
                            // The revision, archives, per-file archive/offset/size and tags keys
                            // may be missing from a partial TOC; they are then left empty or zero.
                            var jsonRevision = json["revision"] as JValue;
                            // Value as string yields null, not an exception, for a non-string
                            // value such as a number.
                            toc.Revision = jsonRevision != null ? jsonRevision.Value as string : null;

                            var jsonArchives = json["archives"] as JArray ?? new JArray();
                            toc.Archives = new ArchiveMetadata[jsonArchives.Count];
                            for (int i = 0; i < jsonArchives.Count; ++i)
                            {
                                // Each element must be a JValue; a nested array or object makes
                                // the cast throw and the load fail.
                                toc.Archives[i] = new ArchiveMetadata() {
                                    Name = ((JValue)jsonArchives[i]).Value as string };
                            }
                            // The key is known to exist, but a non-array value makes this null and
                            // Count throws, so the load returns null.
                            var jsonFolder = json["folders"] as JArray;
                            toc.Folders = new string[jsonFolder.Count];
                            for (int i = 0; i < jsonFolder.Count; ++i)
                            {
                                toc.Folders[i] = ((JValue)jsonFolder[i]).Value as string;
                            }

                            var jsonFileNames = json["fileNames"] as JArray;
                            var jsonFileFolders = json["fileFolders"] as JArray;
                            var jsonFileCRCs = json["fileCRCs"] as JArray;
                            var jsonFileOriginalSizes = json["fileOriginalSizes"] as JArray;
                            // Only these four required arrays are length-checked here.
                            if (jsonFileNames.Count != jsonFileFolders.Count ||
                                jsonFileNames.Count != jsonFileCRCs.Count ||
                                jsonFileNames.Count != jsonFileOriginalSizes.Count) return null;
                            // These may be null on a partial TOC; when present but shorter than
                            // fileNames the loop throws and the load fails, and extra elements are
                            // ignored.
                            var jsonFileArchives = json["fileArchives"] as JArray;
                            var jsonFileOffsets = json["fileOffsets"] as JArray;
                            var jsonFileSizes = json["fileSizes"] as JArray;
                            toc.Files = new FileInfo[jsonFileNames.Count];
                            for (int i = 0; i < jsonFileNames.Count; ++i)
                            {
                                // Convert accepts numeric strings and rounds fractional numbers;
                                // out-of-range values throw, e.g. a CRC of -1 overflows ToUInt32
                                // and the whole load returns null.
                                toc.Files[i] = new FileInfo()
                                {
                                    Name = ((JValue)jsonFileNames[i]).Value as string,
                                    Folder = Convert.ToInt32(((JValue)jsonFileFolders[i]).Value),
                                    OriginalSize = Convert.ToInt32(((JValue)jsonFileOriginalSizes[i]).Value),
                                    CRC = Convert.ToUInt32(((JValue)jsonFileCRCs[i]).Value),
                                    Archive = jsonFileArchives != null ? Convert.ToInt32(((JValue)jsonFileArchives[i]).Value) : 0,
                                    Offset = jsonFileOffsets != null ? Convert.ToInt32(((JValue)jsonFileOffsets[i]).Value) : 0,
                                    Size = jsonFileSizes != null ? Convert.ToInt32(((JValue)jsonFileSizes[i]).Value) : 0
                                };
                            }
                            var jsonTags = json["tags"] as JObject ?? new JObject();
                            toc.Tags = new Dictionary<string, int[]>();
                            foreach(var tag in jsonTags.Properties())
                            {
                                // A tag whose value is not an array gives null here, and Count
                                // then throws.
                                var entries = tag.Value as JArray;
                                int[] values = new int[entries.Count];
                                for (int i = 0; i < entries.Count; ++i)
                                {
                                    // Converts the JValue through IConvertible; an element that is
                                    // not a JValue becomes null, which Convert.ToInt32 turns into
                                    // 0 instead of failing.
                                    values[i] = Convert.ToInt32(entries[i] as JValue);
                                }
                                // A JSON tag named "" is replaced below by the default tag.
                                toc.Tags[tag.Name] = values;
                            }

                            // Must run after Files is filled, since it rewrites each record.
                            toc.ResolveFeatures();

                            // Default tag which is everything
                            var list = new List<int>(toc.Files.Length);
                            for (int i = 0; i < toc.Files.Length; ++i) list.Add(i);
                            // OrderBy is stable, so files sharing an archive keep index order;
                            // e.g. Archive values 2, 0, 1 for files 0, 1, 2 give [1, 2, 0].
                            toc.Tags[""] = list.OrderBy(x => toc.Files[x].Archive).ToArray();

                            return toc;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gives every file OutputName equal to Name and Weight 0.
        /// </summary>
        private void ResolveFeatures()
        {
            for (int i = 0; i < Files.Length; ++i)
            {
                // FileInfo is a struct, so this is a copy; the write back below is what stores the
                // changes.
                var file = Files[i];
                file.OutputName = file.Name;
                file.Weight = 0;
                Files[i] = file;
            }
        }
    }
}
