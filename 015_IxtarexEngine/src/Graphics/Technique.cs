/*
 * Declares an empty Technique class in the engine graphics namespace.
 */
using Ixtarex.Templates;

namespace Ixtarex.Engine.Graphics
{
    class Technique
    {
    }
}
