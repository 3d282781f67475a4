/*
 * Read-only car performance values: acceleration, braking, top speed, grip and maximum drift
 * force.
 */
using Ixtarex.Dlc;
using Ixtarex.Util;
using Ixtarex.VSS;

namespace Game.Data.Cars
{
    public interface ICarStats
    {
        float Acceleration { get; }
        float Braking { get; }
        float TopSpeed { get; }
        float Grip { get; }
        float MaxForceDrift { get; }
    }
}
