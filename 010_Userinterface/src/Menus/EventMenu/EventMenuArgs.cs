/*
 * Holds one public integer score field and has no behaviour.
 */
namespace UserInterface.Menus.EventMenu
{
	public class EventMenuArgs
	{
		public int Score;
	}
}
