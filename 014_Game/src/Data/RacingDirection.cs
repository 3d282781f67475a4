/*
 * Racing direction, either forward or backward, with forward as default.
 */
namespace Game.Data
{
    public enum RacingDirection
    {
        forward,
        backward
    }
}
