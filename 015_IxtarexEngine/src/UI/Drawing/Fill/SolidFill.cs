/*
 * Paints shapes with one colour, raising Change only when Color is set to a different value.
 * BeginFill and EndFill pass straight through to Graphics.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;

namespace Ixtarex.Engine.UI.Drawing.Fill
{
    using Graphics = Ixtarex.Engine.UI.Flash.Display.Graphics;

    public class SolidFill : IGraphicsFill
    {
        private Color32 color;

        public Color32 Color { 
            get
            {
                return color;
            }
            set
            {
                if (!color.Equals(value))
                {
                    color = value;
                    Change?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public SolidFill()
            : this(Color32.Black)
        {
        }

        public SolidFill(Color32 color)
        {
            // Goes through the property, but no handler can be attached yet, so construction
            // raises nothing.
            this.Color = color;
        }

        public event EventHandler Change;

        public void BeginFill(Graphics g)
        {
            g.BeginFill(color);
        }

        public void EndFill(Graphics g)
        {
            g.EndFill();
        }
    }
}
