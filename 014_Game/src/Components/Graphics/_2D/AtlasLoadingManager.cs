/*
 * Loads sprite atlases into frame tables owned by the caller. ResearchAtlases reads atlas names
 * from a JSON file list. LoadAtlases walks such a list and, through LoadDictionnary, parses each
 * atlas's dictionary file into Frame2D objects. Each frame is appended to the frame list, its name
 * is mapped to its index there, and each atlas image path is recorded with its texture id. Every
 * atlas name goes into the static LoadedAtlases list whether or not its dictionary loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;


namespace Game.Components.Graphics._2D
{
    class AtlasLoadingManager
    {
        [Debug("Debug")]
        public static bool AtlasLoadingDebugLog
        {
            get;
            set;
        } = false;
        
        public static void DebugLog(String msg)
        {
            if (AtlasLoadingDebugLog)
            {
            }
        }

        /// <summary>
        /// The listing must parse as JSON with a "files" array of atlas names.
        /// </summary>
        public static string AtlasListFile { get; } = "Atlases/atlases.filelist";
        private static List<String> loadedAtlases = new List<String>();
        private static List<String> atlases = new List<String>();

        public static List<String> LoadedAtlases
        {
            get { return loadedAtlases; }
        }

        public static List<String> Atlases
        {
            get { return atlases; }
        }

        /// <summary>
        /// Appends every "files" entry to the list passed in and keeps what the list already holds.
        /// If the token is absent, SelectToken returns null and the foreach throws a
        /// NullReferenceException, which nothing here catches.
        /// </summary>
        public void ResearchAtlases(ref List<String> Atlases)
        {
            DebugLog("Loading atlas listing from  :  (" + AtlasListFile + ")");
            var jsonObject = FileUtils.LoadJsonFromFile(AtlasListFile);
            var filesJToken = jsonObject.SelectToken("files");
            foreach (var fileToken in filesJToken)
            {
                var file = fileToken.ToString();
                
                Atlases.Add(file);
            }
        }
        /// <summary>
        /// A null list returns at once. Loading the same names twice re-adds them to LoadedAtlases
        /// and hits duplicate frame names in Frame2DMap; LoadDictionnary's catch swallows that
        /// error.
        /// </summary>
        public void LoadAtlases(ref List<String> Atlases, ref Dictionary<String, int> Frame2DMap, ref List<Frame2D> FrameArray, ref Dictionary<String, int> AtlasArray)
        {
            DebugLog("LoadAtlases ");

            if (Atlases == null)
            {
                return;
            }

            foreach (String atlasIter in Atlases)
            {
                LoadDictionnary(atlasIter, ref Frame2DMap, ref FrameArray, ref AtlasArray);

                LoadedAtlases.Add(atlasIter);
            }
        }

        /// <summary>
        /// Only the bare file name is kept, so "packs/ui.json" gives "Atlases/ui/". Image paths in
        /// the dictionary are resolved against this folder.
        /// </summary>
        public string GetAtlasFolder(String atlas)
        {
            string atlasRootDirectory = "Atlases";
            var atlasName = Path.GetFileNameWithoutExtension(atlas);
            atlasName = atlasRootDirectory + "/" + atlasName + "/";
            return atlasName;
        }
        /// <summary>
        /// Same name stripping as GetAtlasFolder: "packs/ui.json" gives "Atlases/ui/ui.dictionary".
        /// </summary>
        public string GetAtlasPath(String atlas)
        {
            var atlasName = Path.GetFileNameWithoutExtension(atlas);
            atlasName = atlasName + "/" + atlasName + ".dictionary";
            return "Atlases/" + atlasName;
        }
        public void LoadDictionnary(String atlas, ref Dictionary<String, int> Frame2DMap, ref List<Frame2D> FrameArray, ref Dictionary<String, int> AtlasArray)
        {
            String DictionaryPath = GetAtlasPath(atlas);
            DebugLog(" Json parsing dictionnary:  (" + DictionaryPath + ")");

            // Any exception, such as malformed JSON, a missing key or a duplicate frame name,
            // silently ends this atlas. Frames already appended stay in the lists.
            try
            {
                if (TalrolinStream.Exists(DictionaryPath))
                {
                    var atlasDirectoryPath = GetAtlasFolder(atlas);

                    var jsonObject = FileUtils.LoadJsonFromFile(DictionaryPath);

                    var DictionaryJObject = jsonObject.SelectToken("atlas_dictionary");
                    if (DictionaryJObject != null)
                    {
                        foreach (var prop in DictionaryJObject.OfType<JProperty>())
                        {
                            string FrameName = prop.Name;
                            var frameData = prop.Value;

                            // Count is the number of properties in the frame object, so entries
                            // with fewer than five are skipped. The keys read below must exist or
                            // those reads throw, and a frame whose vertices come back null is
                            // skipped.
                            if (frameData != null && frameData.Count() >= 5)
                            {
                                int[] fp_uv = ((JArray)frameData["atlas_fp_uv"]).Select(jv => (int)jv).ToArray();
                                String atlasImagePath = frameData["atlas_image"].ToString();

                                int[] original_size = ((JArray)frameData["original_size"]).Select(jv => (int)jv).ToArray();
                                int[] trim_rect = ((JArray)frameData["trim_rect"]).Select(jv => (int)jv).ToArray();

                                int[] vertices = frameData.SafeGetArray("vertices", (int[])null);

                                if (vertices == null)
                                    continue;

                                String newAtlasImagePath = atlasDirectoryPath + atlasImagePath;

                                int frameNameId = QuickAccessTextureIdManager_cl.GetId(FrameName);
                                int AtlasImageId = QuickAccessTextureIdManager_cl.GetId(newAtlasImagePath);

                                var TempFrame = new Frame2D(FrameName, newAtlasImagePath, frameNameId, AtlasImageId, ref fp_uv, ref original_size, ref trim_rect, ref vertices);
                                FrameArray.Add(TempFrame);
                                // Stores the index of the frame just appended, so
                                // FrameArray[Frame2DMap[name]] returns it. Add throws if the name
                                // was already seen.
                                Frame2DMap.Add(FrameName, FrameArray.Count - 1);

                                // Many frames share one atlas image; only its first id is kept.
                                if (!AtlasArray.ContainsKey(newAtlasImagePath))
                                {
                                    AtlasArray[newAtlasImagePath] = AtlasImageId;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
