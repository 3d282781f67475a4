/*
 * Base for SWF character definitions: keeps the owning file and character ID, and creates display
 * objects; Dispose does nothing unless overridden.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash {
    public abstract class CharacterDefinition {
        public SWFFile SwfFile { get; private set; }
        public int CharacterID;

        public CharacterDefinition(SWFFile swfFile, int charID) {
            SwfFile = swfFile;
            CharacterID = charID;
        }

        public abstract DisplayObject CreateInstance();
        public virtual void Dispose() {}
    }
}
