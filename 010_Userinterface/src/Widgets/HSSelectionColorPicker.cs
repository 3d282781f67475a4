/*
 * A grid selector whose cells are Sprites, each filled with one Color32 from the list. Both
 * constructors hand SetObjectData to GridSelector as the routine that draws a cell.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Widgets
{
    class HSSelectionColorPicker : GridSelector<Color32, Sprite>
    {
        public HSSelectionColorPicker(float width, float spacing, List<Color32> colors, int nbColumn)
            : base(width, spacing, colors, nbColumn, SetObjectData)
        {
        }

        public HSSelectionColorPicker(float width, float cellSize, float spacing, List<Color32> colors)
            : base(width, cellSize, spacing, colors, SetObjectData)
        {
        }

        /// <summary>
        /// Fills a square whose side is the picker's _cellSize from the sprite's origin, so a cell
        /// size of 40 gives a 40 by 40 block.
        /// </summary>
        private static void SetObjectData(GridSelector<Color32, Sprite> picker, Color32 color, Sprite obj)
        {
            obj.Graphics.BeginFill(color);
            obj.Graphics.DrawRect(0, 0, picker._cellSize, picker._cellSize);
            obj.Graphics.EndFill();
        }
    }
}
