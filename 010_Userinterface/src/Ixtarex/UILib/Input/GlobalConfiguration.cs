/*
 * Holds two static input tuning values that only this assembly can read.
 */
using Ixtarex.Engine;

namespace Ixtarex.UILib.Input
{
    internal class GlobalConfiguration
    {
        internal static float referenceUpdateInterval = 33.3333321f;
        internal static float minimumDisplacement = 0.01f;
    }
}
