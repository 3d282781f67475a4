/*
 * Handler delegates for drag, focus, mouse and touch events, each taking a sender and its
 * arguments; frame scripts receive only the movie clip.
 */
namespace Ixtarex.Engine.UI.Flash.Display
{
    public delegate void DragEventHandler(object sender, DragEventArgs e);
    public delegate void FocusEventHandler(object sender, FocusEventArgs e);
    public delegate void FrameScript(MovieClip movie);
    public delegate void MouseEventHandler(object sender, MouseEventArguments mouseEvent);
    public delegate void TouchEventHandler(object sender, TouchEventArgs touchEvent);
}
