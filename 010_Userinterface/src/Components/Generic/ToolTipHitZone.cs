/*
 * Provides an almost transparent filled area that carries tooltip data through IToolTippable. Its
 * shape is a rectangle, or, with a nonzero offset, a parallelogram whose top edge is shifted
 * sideways by the offset. Changing HitzoneWidth or HitzoneHeight redraws the shape at once.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Components.Generic
{
    public class ToolTipHitZone : ContainerControl, IToolTippable
    {
        private float _offset;
        private float _width;
        private float _height;
        public IToolTipData TooltipData { get; set; }

        public float HitzoneWidth { get { return _width; } set { _width = value; Draw(); } }
        public float HitzoneHeight { get { return _height; } set { _height = value; Draw(); } }

        public ToolTipHitZone()
        {
            _width = 100;
            _height = 100;
            // Offset is set only by the constructors, so the kind of shape is fixed once the zone
            // is built.
            _offset = 0;
            TooltipData = null;
            Draw();
        }

        public ToolTipHitZone(float width, float height, IToolTipData tooltipData = null, float offset = 0)
        {
            _width = width;
            _height = height;
            _offset = offset;
            TooltipData = tooltipData;
            Draw();
        }

        private void Draw()
        {
            if (_offset == 0)
            {
                Graphics.Clear();
                Graphics.BeginFill(0x000000);
                Graphics.DrawRect(0, 0, _width, _height);
                Graphics.EndFill();
                // Alpha is kept just above zero, so the fill is practically invisible rather than
                // fully transparent.
                Alpha = 0.001F;
            }
            else
            {
                Graphics.Clear();
                Graphics.BeginFill(0x000000);
                {
                    // Traces bottom-left, bottom-right, top-right and top-left. For example, width
                    // 100, height 50 and offset 20 give (0,50), (100,50), (120,0) and (20,0).
                    Graphics.MoveTo(0, _height);
                    Graphics.LineTo(_width, _height);
                    Graphics.LineTo(_width + _offset, 0);
                    Graphics.LineTo(_offset, 0);
                    Graphics.LineTo(0, _height);
                }
                Graphics.EndFill();
                Alpha = 0.001F;
            }
        }

    }
}
