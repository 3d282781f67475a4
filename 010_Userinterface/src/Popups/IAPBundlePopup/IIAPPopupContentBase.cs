/*
 * Contract for popup content that exposes its close button as a FancyButton.
 */
namespace UserInterface.Popups.IAPBundlePopup
{
    public interface IIAPPopupContentBase
    {
        UserInterface.Widgets.FancyButton CloseButton { get; }
    }
}
