/*
 * Declares a property-change handler taking System.ComponentModel's PropertyChangedEventArgs,
 * which resolves ahead of the imported delegate here.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ixtarex.Sequences
{
    public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);

}
