/*
 * Draws one SWF shape character. In edit mode DoDisplay only queues a DisplayCallback. Otherwise
 * it fills RenderShapeData with the inherited matrix, color transform and character ID and hands
 * it to the shape's SWF file. Hit tests use the definition's local point test, and bounds come
 * from the SWF file.
 */
using Ixtarex.Aspects;
using System;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public class Shape : DisplayObject, IFastAccess
    {
        internal ShapeCharacterDefinition ShapeDef { get; set; }

        public Shape(ShapeCharacterDefinition shapeDef)
        {
            ShapeDef = shapeDef;
        }

        internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams)
        {
            if (displayParams.displayCallbackList != null)    // edit
            {
                displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
            }
            else
            {
                RenderShapeData renderData = new RenderShapeData();
                renderData.matrix       = displayParams.matrix;
                renderData.colorTransform = displayParams.colorTransform;
                renderData.characterID  = ShapeDef.CharacterID;
                ShapeDef.SwfFile.Render(renderHandler, renderData);
            }
        }

        // returns topmost object that should commit mouse events
        internal override DisplayObject GetTopMost(Vector2 localPos)
        {
            // The point must already be in the shape's local coordinates; a miss gives null.
            if (ShapeDef.PointTestLocal(localPos.X, localPos.Y))
                return this;

            return null;
        }

        public override Rectangle UpdateLocalBounds()
        {
            return ShapeDef.SwfFile.GetBound(ShapeDef.CharacterID);
        }
    }
}
