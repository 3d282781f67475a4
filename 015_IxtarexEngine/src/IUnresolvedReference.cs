/*
 * A reference that reports whether it is valid and resolves to an object on request.
 */
namespace Ixtarex.Engine
{
    public interface IUnresolvedReference
    {
        bool Valid { get; }
        object Resolve();
    }

}
