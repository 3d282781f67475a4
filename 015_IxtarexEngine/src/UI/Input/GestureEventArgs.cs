/*
 * Handler delegates for gesture and transform input events, each taking a sender and its
 * arguments.
 */
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Input
{
    public delegate void GestureEventHandler(object sender, GestureEventArgs e);
    public delegate void TransformEventHandler(object sender, TransformInputEventArgs e);
}
