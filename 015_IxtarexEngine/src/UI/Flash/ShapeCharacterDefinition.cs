/*
 * Creates Shape instances for a shape character and answers local point hits by packing the
 * character ID and point into HitTestData for the owning SWF file's HitTest.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash {
    public class ShapeCharacterDefinition : CharacterDefinition {
        public ShapeCharacterDefinition(SWFFile swfFile, int charID) : base(swfFile, charID) {}

        public override DisplayObject CreateInstance() {
            return new Shape(this);
        }

        public bool PointTestLocal(float x, float y) {
            HitTestData hitTestData = new HitTestData();
            hitTestData.characterID = CharacterID;
            hitTestData.x = x;
            hitTestData.y = y;
            return SwfFile.HitTest(hitTestData);
        }
    }
}
