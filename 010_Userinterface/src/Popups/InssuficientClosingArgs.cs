/*
 * Carries three boolean flags, each false until the code that fills it sets them.
 */
namespace UserInterface.Popups
{
	public class InssuficientClosingArgs
	{
		public bool wasClosed       = false;
		public bool hadEnough       = false;
		public bool wasConfirmed    = false;
	}
}
