using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Popups;
using UserInterface.Utilities;

namespace UserInterface.Menus.EventMenu
{
    [Aspect]
    public class EventEndingSoonPopup : PopupBase
    {
        private Sprite _blackBg;
        private EventEndingSoonPopupUI _popup;

        /// <summary>
        /// Builds a dimmed full-viewport backdrop under the popup UI; tapping the backdrop closes
        /// the popup and cancels the race like the close button.
        /// </summary>
        public override void Show(PopupData data)
        {
            base.Show(data);

            _blackBg = Draw.DrawRectangle(LocalViewport, 0, null);
            _blackBg.Alpha = 0.8f;

            AddChild(_blackBg);

            // The cast yields null if the template loads as another type; the popup then shows
            // only the backdrop, still closable by tapping it.
            _popup = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/event_ending_soon_popup.ui") as EventEndingSoonPopupUI;
            if (_popup is not null)
            {
                AddChild(_popup);
                _popup.Init(data);
            }

            AddEventListeners();
        }

        private void AddEventListeners()
        {
            _blackBg.TouchTap += OnBackgroundClicked;
            if (_popup is not null) _popup.onClose += OnClosePopupClicked;
        }

        /// <summary>
        /// Mirrors AddEventListeners so both close handlers are detached when the base class tears
        /// down its listeners.
        /// </summary>
        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
            _blackBg.TouchTap -= OnBackgroundClicked;
            if (_popup is not null) _popup.onClose -= OnClosePopupClicked;
        }

        private void OnClosePopupClicked(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }

        private void OnBackgroundClicked(object sender, TouchEventArgs touchEvent)
        {
            Hide();
            (data?.Data as EventEndingSoonPopupArgs)?.CancelRace?.Invoke();
        }

        /// <summary>
        /// The back key closes the popup like its backdrop, so the race is cancelled as well.
        /// </summary>
        public override void OnBackKeyPress()
        {
            OnBackgroundClicked(null, null);
        }
    }

    public class EventEndingSoonPopupArgs
    {
        public System.Action StartRace;
        public System.Action CancelRace;
    }
}
