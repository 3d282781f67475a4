/*
 * Numeric highlight priority levels that step by five, leaving room for levels in between.
 */
namespace UserInterface.Bridges
{
    public enum HighlightPriority
    {
        prio_base = 0,
        prio_redirect = 5,
        prio_tutorial = 10,
    }
}
