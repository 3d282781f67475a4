/*
 * Anchoring contract: nine anchor points on a 3 by 3 grid, and an interface pairing an object and
 * its parent, a point on each, and an offset. IAnchored adds update, begin and end calls on top of
 * IAnchoredSlim.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utilities
{
    public enum EAnchorPoint
    {
        /// <summary>
        /// The points are ordered row by row, so value / 3 is the row and value % 3 the column; for
        /// example, Right = 5 gives row 1, column 2.
        /// </summary>
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public interface IAnchored : IAnchoredSlim
    {
        void UpdateAnchoring();
        void BeginAnchoring();
        void EndAnchoring();
    }

    public interface IAnchoredSlim
    {
        DisplayObject AnchoredObject { get; }
        DisplayObject AnchoredParent { get; set; }
        EAnchorPoint AnchorPoint { get; set; }
        EAnchorPoint ParentAnchorPoint { get; set; }
        Ixtarex.Engine.Vector2 AnchorOffset { get; set; }
        float AnchorOffsetX { get; set; }
        float AnchorOffsetY { get; set; }
    }
}
