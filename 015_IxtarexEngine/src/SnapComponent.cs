/*
 * Editor-only snap marker holding a point type and radius, defaulting to Both and 2; the IntPtr
 * constructor ignores its argument and applies the same defaults.
 */
using System;
namespace Ixtarex.Engine
{
    [Component("Editor/Snap")]
    [EditorOnly]
    public class SnapComponent : Component
    {
        public SnapPointType PointType { get; set; }
        [Ixtarex.Util.Radius]
        public float Radius { get; set; }
        public SnapComponent()
        {
            PointType = SnapPointType.Both;
            Radius = 2f;
        }
        public SnapComponent(IntPtr unused) : this()
        {

        }
    }
}
