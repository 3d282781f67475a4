/*
 * Shows the first definition of a SWF file as a child named Swf. Setting Path always reloads, even
 * with the same value.
 */
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Sprites
{
    [UIControl("Swf(Flash)")]
    [Aspect]
    public class SwfSprite : BaseSprite
    {
        private string path = "";

        [FileName("FilePath", "*.swf")]
        public string Path
        {
            get => path;
            set
            {
                path = value;
                Load();
            }
        }

        [TemplateIgnore(true)]
        public DisplayObject Swf { get; set; }

        public SwfSprite()
        {
        }

        private void Load()
        {
            string text = "Swf";
            // Only a direct child named Swf is removed, so a reload replaces the previous instance
            // rather than adding another.
            if (GetChildByName(text)?.Parent == this)
            {
                RemoveChild(GetChildByName(text));
            }

            Swf = null;
            // Definition 0 is used; if it is not a MovieClipDefinition, Swf stays null.
            MovieClipDefinition movieClipDefinition = FlashEngine.Instance.GetFile(path).GetDefinition(0) as MovieClipDefinition;
            Swf = movieClipDefinition?.CreateInstance();
            if (Swf != null)
            {
                Swf.Name = text;
            }

            AddChild(Swf);
        }
    }
}
