/*
 * Carries a single public string that identifies a slide.
 */
namespace UserInterface.Popups.RaceTutorial
{
    public class PopupSlideData
    {
       public string SlideId;
    }
}
