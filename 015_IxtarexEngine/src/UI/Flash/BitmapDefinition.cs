/*
 * Holds one bitmap character's pixel data, built from the texture the SWF file returns for the
 * character ID, and gives that same BitmapData to every Bitmap it creates.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash {
    public class BitmapDefinition : CharacterDefinition {
        private BitmapData bitmapData;

        public BitmapDefinition(SWFFile swfFile, int charID) : base(swfFile, charID) {
            NativeBitmapData invalidData = new NativeBitmapData();
            invalidData.InitFromTexture(swfFile.GetBitmapTexture(charID));
            bitmapData = new BitmapData(invalidData);
        }

        public override DisplayObject CreateInstance()
        {
            return new Bitmap(bitmapData, false);
        }

        public override void Dispose()
        {
            bitmapData.Dispose();
        }
    }
}
