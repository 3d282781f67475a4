/*
 * Contract for anything that exposes an integer weight.
 */
namespace Game.Data.Generic
{
    public interface IWeighted
    {
        int Weight { get; }
    }
}
