/*
 * Builds file paths under a "Baked" folder for a component's precomputed data, and reads or writes
 * those files behind a header of two integers, Version then Hash. The header is stored either as a
 * binary prefix or as JSON properties. The base name comes from the world's current level path,
 * or, when the bakeable asks for it, from the source name of the root template's base-most
 * template. Creating a BakedData reads the header of an existing file right away, so IsDirty can
 * compare the stored Version and Hash with the values the caller expects. The write methods return
 * an open stream, or a JObject that is only written out when Commit is called.
 */
namespace Ixtarex.Engine
{
    using System;
    using System.IO;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public static class BakeableExtension
    {
        public static string GetBakedDataPath(this IBakeable bakeable)
        {
            // The cast throws InvalidCastException when the bakeable is not a Component.
            var component = (Component)bakeable;
            string baseFileName = component.World.CurrentLevelPath;
            if (bakeable.UseBaseFileName)
            {
                Ixtarex.Templates.TNode rootTemplate = component.World.Root.Template;
                // Walks the Base chain to the topmost template: a template C based on B, which is
                // based on A, ends on A.
                while (rootTemplate?.Base != null)
                    rootTemplate = rootTemplate.Base;
                if (rootTemplate?.SourceName != null) {
                    baseFileName = rootTemplate.SourceName;
                } else if (component.World.Root.Template?.SourceName != null) {
                    baseFileName = component.World.Root.Template.SourceName;
                }
            }
            // ChangeExtension swaps the level's extension for the component name, so
            // "Levels/Forest.level" with a component named "Lights" gives
            // "Baked/Levels/Forest.Lights".
            var file = Path.Combine("Baked", Path.ChangeExtension(baseFileName, component.Name));
            // Backslashes that Path.Combine may produce are turned into forward slashes, so the
            // path looks the same on every platform.
            return file.Replace('\\', '/');
        }

        public static string GetBakedDataPath(this IBakeable bakeable, string ext)
        {
            var component = (Component)bakeable;
            string baseFileName = component.World.CurrentLevelPath;
            if (bakeable.UseBaseFileName)
            {
                Ixtarex.Templates.TNode rootTemplate = component.World.Root.Template;
                while (rootTemplate?.Base != null)
                    rootTemplate = rootTemplate.Base;
                if (rootTemplate?.SourceName != null) {
                    baseFileName = rootTemplate.SourceName;
                } else if (component.World.Root.Template?.SourceName != null) {
                    baseFileName = component.World.Root.Template.SourceName;
                }
            }
            // This overload returns null instead of building a path when no base name is known.
            if (baseFileName == null)
                return null;
            var file = Path.Combine("Baked", Path.ChangeExtension(baseFileName, ext));
            return file.Replace('\\', '/');
        }
    }

    public class BakedData
    {
        private string filePath;
        public int Version { get; set; }
        public int Hash { get; set; }

        private BakedData(string filePath)
        {
            this.filePath = filePath;
            // Reads only the header, to fill Version and Hash, and then closes the stream straight
            // away.
            if (Exists) {
                Stream stream = Read();
                stream.Dispose();
            }
        }

        public static BakedData Create(string filePath)
        {
            return new BakedData(filePath);
        }

        public static BakedData Create(IBakeable bakeable)
        {
            return Create(bakeable.GetBakedDataPath());
        }

        public bool Exists { get { return TalrolinStream.Exists(filePath); } }

        public AssetStream Read()
        {
            
            var stream = AssetStream.OpenRead(filePath, false);
            // leaveOpen is true, so disposing the reader keeps the stream open, positioned just
            // after the 8 header bytes, for the caller to read the payload; the caller must
            // dispose it.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true)) {
                this.Version = reader.ReadInt32();
                this.Hash = reader.ReadInt32();
            }
            return stream;
        }

        public JObject ReadJson()
        {
            using (var reader = new JsonTextReader(new StreamReader(AssetStream.OpenRead(filePath, false))))
            {
                var r = JObject.Load(reader);
                // The JSON form must hold top-level "Version" and "Hash" properties; the whole
                // object is returned, header included.
                this.Version = (int)r["Version"];
                this.Hash = (int)r["Hash"];
                return r;
            }
        }

        public AssetStream Write(bool compressed = false)
        {
            // The header goes first; the caller writes the payload after it and must dispose the
            // returned stream.
            var stream = AssetStream.OpenWrite(filePath, compressed);
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true)) {
                writer.Write(this.Version);
                writer.Write(this.Hash);
            }
            return stream;
        }

        public CommittableJObject WriteJson()
        {
            // Nothing touches the file until Commit runs this action. Version and Hash are copied
            // into the object when it is created, so changes to this.Version made later are not
            // written.
            return new CommittableJObject((r) =>
            {
                using (var writer = new JsonTextWriter(new StreamWriter(AssetStream.OpenWrite(filePath, false))))
                {
                    writer.Formatting = Formatting.Indented;
                    r.WriteTo(writer);
                }
            }) { { "Version", this.Version }, { "Hash", this.Hash } };
        }

        /// <summary>
        /// JObject that carries its own save action, so callers fill it like any JObject and then
        /// call Commit.
        /// </summary>
        public class CommittableJObject : JObject
        {
            private Action<JObject> commit;

            internal CommittableJObject(Action<JObject> commit) {
                this.commit = commit;
            }

            public void Commit()
            {
                this.commit.Invoke(this);
            }
        }

        public bool IsDirty(int version, int hash)
        {
            // Dirty when the file is missing or when the header last read from it (by the
            // constructor, Read or ReadJson) differs from the given pair.
            return (!Exists || Version != version || Hash != hash);
        }
    }
}
