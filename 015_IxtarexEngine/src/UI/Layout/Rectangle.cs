/*
 * Handler delegates for the start and end of a layout pass, taking plain EventArgs.
 */
using System;

namespace Ixtarex.Engine.UI.Layout
{
    public delegate void LayoutBeginDelegate(object sender, EventArgs e);
    public delegate void LayoutEndDelegate(object sender, EventArgs e);
}
