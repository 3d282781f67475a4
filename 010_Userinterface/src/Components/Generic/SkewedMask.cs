/*
 * Draws a filled, optionally outlined parallelogram into the control's graphics. The bottom edge
 * spans 0 to ShapeWidth at y ShapeHeight, and the top edge is the same length shifted by Offset at
 * y 0. Each public setter stores its value and redraws at once.
 */
using System;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Components.Generic
{
    public class SkewedMask : ContainerControl
    {
        private Boolean _stroke = false;
        private Boolean _noFill = false;
        private Int32 _lineThickness;
        private uint _strokeColor = 0xFFFFFF;
        private uint _fillColor = 0;
        private Single _offset = 0;
        private Single _width;
        private Single _height;

        public Single Offset { get => _offset; set { _offset = value; Draw(); } }
        public Single ShapeWidth { get => _width; set { _width = value; Draw(); } }
        public Single ShapeHeight { get => _height; set { _height = value; Draw(); } }
        public uint FillColor { get => _fillColor; set { _fillColor = value; Draw(); } }
        public Boolean Stroke { get => _stroke; set { _stroke = value; Draw(); } }
        public uint StrokeColor { get => _strokeColor; set { _strokeColor = value; Draw(); } }
        public Int32 LineThickness { get => _lineThickness; set { _lineThickness = value; Draw(); } }
        /// <summary>
        /// Draws nothing until a property is set.
        /// </summary>
        public SkewedMask(){}

        public SkewedMask(Single width, Single height, Single offset = 0, Boolean stroke = false, uint strokeColor = 0xFFFFFF, Boolean noFill = false, Int32 lineThickness = 1, uint fillColor = 0)
        {
            _width = width;
            _height = height;
            _offset = offset;
            _stroke = stroke;
            _noFill = noFill;
            _lineThickness = lineThickness;
            _strokeColor = strokeColor;
            _fillColor = fillColor;

            // Fields are assigned directly rather than through the properties, so the shape is
            // drawn once instead of after every assignment.
            Draw();
        }

        public SkewedMask Clone()
        {
            // Carries over the no-fill flag too, which only the constructor can set.
            return new SkewedMask(_width, _height, _offset, _stroke, _strokeColor, _noFill, _lineThickness, _fillColor);
        }

        private void Draw()
        {
            // Clearing first keeps repeated redraws from stacking shapes.
            Graphics.Clear();

            if(!_noFill)
                Graphics.BeginFill(_fillColor);

            if (_stroke)
            {
                Graphics.LineStyle(_strokeColor, _lineThickness);
            }

            // With width 100, height 20 and offset 10, the path runs (0,20), (100,20), (110,0),
            // (10,0) and back to the start. A negative offset leans the top edge left.
            Graphics.MoveTo(0, _height);
            Graphics.LineTo(_width, _height);
            Graphics.LineTo(_width + _offset, 0);
            Graphics.LineTo(_offset, 0);
            Graphics.LineTo(0, _height);

            Graphics.EndFill();
        }
    }
}
