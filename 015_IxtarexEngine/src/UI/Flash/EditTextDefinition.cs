/*
 * Wraps the parsed edit-text data for one character; each created Textfield receives this
 * definition, from which Data can be read.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine.UI.Flash {
    public class EditTextDefinition : CharacterDefinition {
        public EditTextDefinitionData Data { get; private set; }

        public EditTextDefinition(SWFFile swfFile, EditTextDefinitionData data, int charID) : base(swfFile, charID) {
            Data = data;
        }

        public override DisplayObject CreateInstance() {
            return new Textfield(this);
        }
    }
}
