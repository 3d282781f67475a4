using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Preserve  class, variable, method.
    /// </summary>
    public sealed class PreserveAttribute : Attribute { }
}
