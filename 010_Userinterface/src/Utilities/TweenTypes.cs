/*
 * Contract for a tween that exposes Update and Kill with completion, tag and repeat fields, plus
 * an enum naming the axes, and a callback taking the tween and a parameter.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utilities
{
    public interface ITween
    {
        bool IsComplete { get; set; }
        int TagNum { get; set; }
        int Repeat { get; set; }
        DisplayObject Target { get; set; }
        void Update();
        void Kill();
    }

    public enum ScaleAxis
    {
        ScaleX,
        ScaleY,
    }

    public delegate void TweenDelegate(ITween tween, object param);
}
