/*
 * Button characters are created as plain MovieClips that do not use this definition.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash {
    public class ButtonDefinition : CharacterDefinition {
        public ButtonDefinition(SWFFile swfFile, int charID) : base(swfFile, charID) {}

        public override DisplayObject CreateInstance() {
            return new MovieClip();
        }
    }
}
