/*
 * Holds one public flag, wasButton, which stays false unless a caller sets it.
 */
using UserInterface.Managers;

namespace UserInterface.Popups
{
    public class DialogClosingArgs
    {
        public bool wasButton = false;
    }
}
