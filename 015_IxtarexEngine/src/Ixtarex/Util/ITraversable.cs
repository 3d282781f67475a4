/*
 * Recursive contract in which the implementing type lists children of its own type.
 */
using System.Collections.Generic;

namespace Ixtarex.Util
{
    public interface ITraversable<T> where T : ITraversable<T>
    {
        IEnumerable<T> Children { get; }
    }
}
