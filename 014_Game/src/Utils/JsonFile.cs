/*
 * Holds one object of type T in Data and saves it as JSON through SaveStream, optionally passing
 * the text through GameUtils compression. By default the constructor loads at once. Load replaces
 * Data, and Save writes whatever Data holds, so changes stay in memory until Save is called.
 */
using Ixtarex.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Game.Utils
{
    public class JsonFile<T> where T : new()
    {
        private bool _isCompressed;

        public string Path { get; }
        public T Data { get; set; }

        /// <summary>
        /// compress must match how the file was written, since Load chooses the decoding from this
        /// flag and not from the file contents.
        /// </summary>
        public JsonFile(string path, bool autoLoad = true, bool compress = true)
        {
            _isCompressed = compress;

            Path = path;
            if (autoLoad)
            {
                Load();
            }
            else
            {
                Data = new T();
            }
        }

        public void Load()
        {
            string content = null;

            using (var stream = SaveStream.OpenRead(Path))
            {
                if (stream.IsOpen)
                {
                    if (_isCompressed)
                    {
                        content = GameUtils.Decompress(stream);
                    }
                    else
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            content = sr.ReadToEnd();
                        }
                    }
                }
            }

            // When the stream does not open, content stays null, and Data becomes a fresh new T()
            // rather than an error being raised.
            if (content == null)
            {
                Data = new T();
            }
            else
            {
                Data = JsonConvert.DeserializeObject<T>(content);
            }
        }

        public void Save()
        {
            // The JSON is indented. The compressed path writes the bytes from GameUtils.Compress
            // straight to the stream.
            string content = JsonConvert.SerializeObject(Data, Formatting.Indented);

            using (var stream = SaveStream.OpenWrite(Path))
            {
                if (stream.IsOpen)
                {
                    if (_isCompressed)
                    {
                        byte[] compressed = GameUtils.Compress(content);
                        stream.Write(compressed, 0, compressed.Length);
                    }
                    else
                    {
                        using (var sw = new StreamWriter(stream))
                        {
                            sw.Write(content);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Built from the Data held in memory, not read again from the file.
        /// </summary>
        public JObject ToJObject() => JObject.FromObject(Data);
    }
}
