using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace Ixtarex.Engine.UI.Drawing.Fill
{
    using Graphics = Ixtarex.Engine.UI.Flash.Display.Graphics;

    /// <summary>
    /// Interface for fill objects that can be used in combination with a <see cref="Graphics" /> object.
    /// </summary>
    public interface IGraphicsFill
    {
        /// <summary>
        /// Start defining the fill.
        /// </summary>
        /// <param name="g">The <see cref="Graphics"/> object the fill should start on.</param>
        void BeginFill(Graphics g);

        /// <summary>
        /// Finish defining the fill.
        /// </summary>
        /// <param name="g">The <see cref="Graphics"/> object the fill should end on.</param>
        void EndFill(Graphics g);

        /// <summary>
        /// Event triggered when any of the fill object composing pieces changes value.
        /// </summary>
        event EventHandler Change;
    }
}
