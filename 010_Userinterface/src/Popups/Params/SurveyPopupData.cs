/*
 * Holds the address, texts, button label and opened flag that a survey popup is shown with.
 */
namespace UserInterface.Popups.Params
{
    class SurveyPopupData
    {
        public string url;
        public string title;
        public string subtitle;
        public string desc;
        public string button;
        public bool markAsOpened;
    }
}
