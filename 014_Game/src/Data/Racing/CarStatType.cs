/*
 * Names of the car stats: max speed, acceleration, grip and braking.
 */
using Ixtarex.Dlc;
using Game.Data.Racing;

namespace Game.Data.Racing
{
    public enum CarStatType
    {
        MaxSpeed,
        Acceleration,
        Grip,
        Braking,
    }
}
