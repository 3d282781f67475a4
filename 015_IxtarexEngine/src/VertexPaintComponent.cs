/*
 * Applies stored vertex colors to meshes once a scene has loaded: a JSON array of entries, each
 * holding a mesh path and base64 color bytes, is read from Filename. Each entry whose path
 * resolves to a MeshComponent under the world root gets its Color0 attribute unshared and
 * overwritten. The scene-loaded handler is attached in OnStart and removed in OnStop, so loading
 * happens only between those two calls.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;

namespace Ixtarex.Engine
{
    [Component("Graphics/Vertex Paint", false)]
    public class VertexPaintComponent : Component
    {
        private struct VertexColorData
        {
            public string Path { get; set; }
            public string Colors { get; set; }
        }

        [FileName("Vertex color", "*.vc", MustExist = false)]
        public string Filename { get; set; } = "";

        [Browsable(false)]
        [TemplateIgnore(true)]
        public List<MeshComponent> PaintedMesh
        {
            get;
            set;
        } = new List<MeshComponent>();

        public override void OnStart()
        {
            base.OnStart();
            this.World.LoadedScene += this.Scene_LoadedScene;
        }

        public override void OnStop()
        {
            base.OnStop();
            this.World.LoadedScene -= this.Scene_LoadedScene;
        }

        public void Scene_LoadedScene(object sender, EventArgs e)
        {
            InitMeshVertexColor();
        }

        private void InitMeshVertexColor()
        {
            // A blank name or a missing file leaves every mesh untouched.
            if (string.IsNullOrWhiteSpace(Filename))
            {
                return;
            }

            string path = GameApplication.GetAbsolutePath(Filename);

            if (!File.Exists(path))
            {
                return;
            }

            using (StreamReader reader = new StreamReader(FileExtensions.ReadAsStream(path)))
            {
                JArray jsonArray = JArray.Parse(reader.ReadToEnd());
                VertexColorData[] vertexColorDatas = new VertexColorData[jsonArray.Count];
                // All entries are parsed before any mesh is changed, so an element that is not a
                // JSON object throws from the cast before any colors are written.
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    JObject jsonObject = (JObject)jsonArray[i];
                    vertexColorDatas[i] = new VertexColorData { Path = (string)jsonObject["Path"], Colors = (string)jsonObject["Colors"] };
                }
                foreach (VertexColorData vertexColorData in vertexColorDatas)
                {
                    MeshComponent meshComponent = this.World.Root.FindComponent<MeshComponent>(vertexColorData.Path);
                    // Entries whose path finds no mesh are skipped.
                    if (meshComponent != null)
                    {
                        meshComponent.UnsharedVertexAttribute(VertexAttributes.Color0);
                        byte[] bytes = Convert.FromBase64String(vertexColorData.Colors);
                        // Each four bytes become one Color32, taken in file order; leftover bytes
                        // are dropped, so 10 bytes give 2 colors.
                        Color32[] colors = new Color32[bytes.Length / 4];
                        for (int i = 0; i < colors.Length; i++)
                        {
                            colors[i] = new Color32(bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3]);
                        }
                        meshComponent.SetAllVertexColors(colors, MeshVertexOptions.None);
                    }
                }
            }
        }

        [Verb("Save")]
        public void Save()
        {

        }
    }
}
