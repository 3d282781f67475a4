/*
 * Six competition task kinds, numbered 0 to 5 in declaration order.
 */
namespace Game.Data.Economy
{
    public enum ECompetitionTaskType
    {
        AssignableToken,
        TransformedToken,
        AtomicOrder, 
        RaceWin,
        RaceCarServicing,
        Random,
    }
}
