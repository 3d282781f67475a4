/*
 * Shows a dimmed backdrop over the whole viewport with the how-to-play template on top of it, and
 * hides the popup when the backdrop is tapped or the template raises its close callback. Show
 * builds the backdrop, loads and initialises the template, then wires the listeners, and
 * RemoveBaseEventListeners removes the same subscriptions.
 */
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Popups;
using UserInterface.Utilities;

namespace UserInterface.Menus.EventMenu
{

    public class HowToPlayPopup : PopupBase
    {

        private Sprite _blackBg;

        private HowToPlayPopupUI _popup;

        public override void Show(PopupData data)
        {
            base.Show(data);

            // The backdrop is added before the template, so it sits underneath and catches taps
            // outside the template.
            _blackBg = Draw.DrawRectangle(LocalViewport, 0x152E43);
            _blackBg.Alpha = 0.8f;

            AddChild(_blackBg);

            // The cast yields null if the file does not load as a HowToPlayPopupUI; only the
            // backdrop is shown then.
            _popup = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/how_to_play.ui") as HowToPlayPopupUI;
            if (_popup != null)
            {
                AddChild(_popup);
                _popup.Init();
            }

            AddEventListeners();
        }

        private void AddEventListeners()
        {
            _blackBg.TouchTap += OnClosePopupClicked;
            if (_popup != null)
                _popup.onClose += OnClosePopupClicked;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
           _blackBg.TouchTap -= OnClosePopupClicked;

            if (_popup != null)
                _popup.onClose -= OnClosePopupClicked;
        }

        /// <summary>
        /// Its signature fits both TouchTap and the template's OnClose delegate, so one handler
        /// serves both.
        /// </summary>
        private void OnClosePopupClicked(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }
    }
}
