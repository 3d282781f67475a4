/*
 * Steps named Tickets, Helmets and Play, valued 0, 1 and 2 in declaration order.
 */
namespace UserInterface.Menus.EventMenu
{
    public enum SpeedControlStepState
    {
        Tickets,
        Helmets,
        Play,
    }
}
