/*
 * Lists stencil buffer update operations, numbered implicitly from Keep = 0 to Invert = 7.
 */
namespace Ixtarex.Engine
{
    public enum StencilOperation
    {
        Keep,
        Zero,
        Replace,
        Increment,
        IncrementWrap,
        Decrement,
        DecrementWrap,
        Invert,
    }
}
