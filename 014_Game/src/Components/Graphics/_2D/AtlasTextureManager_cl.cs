/*
 * Keeps a reference-counted cache of textures keyed by integer ids, which
 * QuickAccessTextureIdManager_cl maps to and from path strings. Register loads a texture on its
 * first reference, or revives one that is waiting for cleanup. Unregister decrements the count
 * and, at zero, queues the id with the current timestamp instead of freeing it at once. Update
 * advances that timestamp and disposes queued textures that have gone unused for long enough, or
 * all of them when forced. Loading replaces empty paths, missing files and failed loads with
 * solid-color textures, and a path of the prefix followed by '#' is read as a hex color.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Components.Graphics._2D
{
#pragma warning disable CS0219 // Variable is assigned but its value is never used
    public class AtlasTextureManager_cl
    {
#region Members
        /// <summary>
        /// Marks a path as a color. The '#' after it is kept in the substring handed to
        /// TryParseHex.
        /// </summary>
        const string TexturePrefix = "Texture2D:";
        /// <summary>
        /// Counts calls to Update. It is copied into an entry when that entry's count drops to
        /// zero, and Update compares against it to age the entry.
        /// </summary>
        int CurrentTimeStamp = 0;
        /// <summary>
        /// Entries stay in this map while they wait for cleanup, so GetTexture still returns them
        /// until Update removes them.
        /// </summary>
        Dictionary<int, TextureData_cl> StringToTextureDataMap = new Dictionary<int, TextureData_cl>();
        /// <summary>
        /// Ids whose ReferenceCount reached zero. Register removes an id from here if it is
        /// referenced again before Update disposes it, so the texture is not reloaded.
        /// </summary>
        HashSet<int> TextureDataSetToClean = new HashSet<int>();
        public class TextureData_cl
        {
            public int  ReferenceCount = 0;
            public int  TimeStamp = 0;
            public Texture2D Tex = null;
        }

#endregion
#region Method



        public void Init()
        {

        }

        /// <summary>
        /// Disposes every cached texture whatever its reference count, then empties both
        /// collections. The values are copied to an array first.
        /// </summary>
        public void Deinit()
        {
            TextureData_cl[] Array = StringToTextureDataMap.Values.ToArray();

            for (int i = 0; i < Array.Length; ++i)
            {
                TextureData_cl Value = Array[i];

                Value.Tex.Dispose();
                Value.Tex = null;
            }

            TextureDataSetToClean.Clear();
            StringToTextureDataMap.Clear();
        }

        /// <summary>
        /// Always returns a usable clamped texture: cyan for an empty or null path and for a load
        /// that throws, and red when the file does not exist.
        /// </summary>
        public static Texture2D LoadTextureFromPath(string path)
        {
            Texture2D tex = null;
            if (path == null || path == "")
            {
                tex = Texture2D.FromSolidColor(Color32.Cyan, PixelFormat.RGBA8);
                //Loading invalid texture
            }
            else
            {
                if (TalrolinStream.Exists(path))
                {
                    try
                    {
                        // The cast is inside the try, so a file that loads as some other texture
                        // type also falls into the cyan fallback.
                        tex = (Texture2D)Texture.FromFile(path, 0);
                    }
                    catch
                    {
                        tex = Texture2D.FromSolidColor(Color.Cyan, PixelFormat.RGBA8);
                        //Loading not found Texture
                    }
                }
                else
                {
                    tex = Texture2D.FromSolidColor(Color.Red, PixelFormat.RGBA8);
                }
            }

            tex.WrapMode = TextureWrap.Clamp;

            return tex;
        }


        /// <summary>
        /// Resolves a registered string. Null or empty gives black and "Texture2D:#..." gives a
        /// solid color. Any other string is loaded as a file, with red for both a missing file and
        /// a failed load.
        /// </summary>
        Texture2D LoadTextureFromColorOrPath(string path)
        {
            Texture2D tex = null;
            if (path == null || path == "")
            {
                tex = Texture2D.FromSolidColor(Color32.Black, PixelFormat.RGBA8);
            }
            else if (path.StartsWith(TexturePrefix + "#"))
            {
                //if contains the header (avoid Atlas convention...)
                Color32 c = Color32.Green;
                // The bool result is not checked, so c holds whatever TryParseHex writes through
                // its out parameter.
                Color32.TryParseHex(path.Substring(TexturePrefix.Length), out c);
                tex = Texture2D.FromSolidColor(c, PixelFormat.RGBA8);
            }
            else
            {
                if (TalrolinStream.Exists(path))
                {
                    try
                    {
                        tex = (Texture2D)Texture.FromFile(path, 0);
                    }
                    catch
                    {
                        tex = Texture2D.FromSolidColor(Color.Red, PixelFormat.RGBA8);
                        //Loading not found Texture
                    }
                }
                else
                {
                    tex = Texture2D.FromSolidColor(Color.Red, PixelFormat.RGBA8);
                    //Loading invalid texture
                }
            }
            tex.WrapMode = TextureWrap.Clamp;
            return tex;
        }

        /// <summary>
        /// regPathId is the caller's own slot. A value above zero means this caller already holds a
        /// reference, so the call does nothing. Otherwise the caller's slot takes pathId and the
        /// count rises. For example, two holders registering id 5 leave its ReferenceCount at 2.
        /// </summary>
        public void Register(int pathId, ref int regPathId)
        {
            if (regPathId > 0)
            {
                return;
            }

            regPathId = pathId;

            if (StringToTextureDataMap.ContainsKey(pathId))
            {
                if (TextureDataSetToClean.Contains(pathId))
                {
                    TextureDataSetToClean.Remove(pathId);
                }
                var tdata = StringToTextureDataMap[pathId];
                tdata.ReferenceCount++;
            }
            else
            {
                // The id is turned back into its string here, so pathId must come from
                // QuickAccessTextureIdManager_cl.GetId. An unknown id yields "" and therefore a
                // black texture.
                string path = QuickAccessTextureIdManager_cl.GetString(pathId);
                Texture2D tex = null;
                tex = LoadTextureFromColorOrPath(path);

                StringToTextureDataMap[pathId] = new TextureData_cl()
                {
                    ReferenceCount = 1,
                    Tex = tex
                };
            }
        }

        /// <summary>
        /// A slot of -1 means this caller has already released its reference. The slot is reset
        /// only when pathId is cached; an unknown id leaves it unchanged.
        /// </summary>
        public void Unregister(int pathId, ref int regPathId)
        {
            if (regPathId == -1)
            {
                return;
            }

            if (StringToTextureDataMap.ContainsKey(pathId))
            {
                var tdata = StringToTextureDataMap[pathId];
                tdata.ReferenceCount--;

                // The texture is not disposed here. It is timestamped and queued so that Update
                // can free it later.
                if (tdata.ReferenceCount == 0)
                {
                    TextureDataSetToClean.Add(pathId);
                    tdata.TimeStamp = CurrentTimeStamp;
                }

                regPathId = -1;
            }
            else
            {

            }
        }


        /// <summary>
        /// Returns null for ids that are not cached. An id queued for cleanup still returns its
        /// texture.
        /// </summary>
        public Texture2D GetTexture(int pathId)
        {
            if (StringToTextureDataMap.ContainsKey(pathId))
            {
                return StringToTextureDataMap[pathId].Tex;
            }
            else
            {
                return null;
            }
        }


        public string GetTextureName(int pathId)
        {
            if (StringToTextureDataMap.ContainsKey(pathId))
            {
                return StringToTextureDataMap[pathId].Tex.Name;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// For example, an entry released when CurrentTimeStamp was 100 is disposed on the Update
        /// that raises the counter to 1601. The `|` evaluates both operands, and force bypasses the
        /// age check.
        /// </summary>
        public void Update(bool force = false)
        {
            CurrentTimeStamp++;

            if (TextureDataSetToClean.Count > 0)
            {
                // The set is copied first because entries are removed from it inside the loop.
                int[] Keys = TextureDataSetToClean.ToArray();

                foreach (var k in Keys)
                {
                    TextureData_cl tdata = StringToTextureDataMap[k];

                    if (CurrentTimeStamp > tdata.TimeStamp + 1500 | force)
                    {
                        TextureDataSetToClean.Remove(k);
                        StringToTextureDataMap.Remove(k);
                        tdata.Tex.Dispose();
                        tdata.Tex = null;
                    }
                }
            }
        }

#endregion
    }

    /// <summary>
    /// Assigns each distinct non-empty string a sequential id starting at 0, and looks strings up
    /// again by id. Entries are never removed.
    /// </summary>
    public static class QuickAccessTextureIdManager_cl
    {
#region Members

        private static Dictionary<string, int> s_cStringToIntMap = new Dictionary<string, int>();
        private static List<string> s_cIdtoStringMap = new List<string>();

#endregion

#region Methods
        public static int GetId(string s)
        {
            if (s == null) { return -1;}
            if (s.Length == 0) { return -1; }

            if (!s_cStringToIntMap.ContainsKey(s))
            {
                // The new id is the list count before Add, so list index and id always match. For
                // example, "a" gives 0, "b" gives 1, and "a" again gives 0.
                s_cStringToIntMap[s] = s_cIdtoStringMap.Count;
                s_cIdtoStringMap.Add(s);
            }
            return s_cStringToIntMap[s];
        }
        public static string GetString(int i)
        {
            // Negative or unassigned ids, including the -1 returned for null or empty strings, map
            // to "".
            if (i > -1 && i < s_cIdtoStringMap.Count)
            {
                return s_cIdtoStringMap[i];
            }
            return "";
        }
        #endregion
    }
#pragma warning restore CS0219 // Variable is assigned but its value is never used 

}
