namespace Ixtarex.Aspects
{
    /// <summary>
    /// Carries no members here; projects deriving from this library may add their own.
    /// </summary>
    public class MethodContext
    {
        // ASPECT WRITERS: PLEASE keep this class EMPTY on aspect projects, so it does not
        // overwrite changes made to the MethodContext on derivative projects!
    }
}
