/*
 * Extends the pop-up component so that each popup shown, closed or redirected is recorded as a
 * "popUps" analytics event carrying the player's progress, the popup id and the action taken.
 * Shown and closed popups are also raised to listeners through OnPopupShown and OnPopupClosed,
 * after the base handling and the event record. Closing a popup also tells the game CRM component
 * to close the current triggered action's popup. A debug region adds a menu entry that enters a
 * test CRM section.
 */
using EngineOnline.Engine;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Utils.Extensions;
using System;

namespace Game
{
    public class GamePopUpsComponent : PopUpsComponent
    {
        /// <summary>
        /// Carries the id of the popup that was shown or closed.
        /// </summary>
        public class PopupEventArgs : EventArgs
        {
            public string PopupId { get; private set; }

            public PopupEventArgs(string popupId)
            {
                PopupId = popupId;
            }
        }

        public event EventHandler<PopupEventArgs> OnPopupShown = null;
        public event EventHandler<PopupEventArgs> OnPopupClosed = null;

        #region Debug
        [Debug("Menus")]
        public static void ShowTestScreen()
        {
            // Reached through the global world's CRM, since this static debug entry has no
            // instance of its own.
            var popupManager = GameDll.World.GetCRM().GetUserComponent<GamePopUpsComponent>();
            popupManager.TriggerTestPPMT();
        }

        /// <summary>
        /// Stopping does nothing here; the base stop work runs only when the component is
        /// destroyed, just before base destruction.
        /// </summary>
        public override void OnStop()
        {
        }

        protected override void OnDestroy()
        {
            base.OnStop();
            base.OnDestroy();
        }

        public void TriggerTestPPMT()
        {
            GameCrmComponent crm = World.GetCRM().GetUserComponent<GameCrmComponent>();

            // Without a game CRM component the test section is not entered.
            if (crm != null)
                crm.EnterSection("test_PPMT");
        }
        #endregion

        protected override void PopupClosed(object sender, string popUpId)
        {
            base.PopupClosed(sender, popUpId);

            // The CRM is given the id from the current triggered action, not the popUpId passed
            // in.
            if (CurrentTriggeredAction != null)
            {
                GameCrmComponent gameCrm = World.GetCRM().GetUserComponent<GameCrmComponent>();
                if(gameCrm != null)
                    gameCrm.ClosePopup(CurrentTriggeredAction.Action.PopupId);
            }

            GameEvent progressEvent = (GameEvent)new GameEvent("popUps")
                .AddPlayerProgress(World)
                .AddParam("popupID", popUpId)
                .AddParam("popupAction", "close");
            progressEvent.Record();
            // Listeners are raised only after the analytics event has been recorded.
            if (OnPopupClosed != null)
            {
                OnPopupClosed(sender, new PopupEventArgs(popUpId));
            }
        }

        protected override void PopupShown(object sender, string popUpUrl, string popUpId)
        {
            base.PopupShown(sender, popUpUrl, popUpId);
            GameEvent progressEvent = (GameEvent)new GameEvent("popUps")
                .AddPlayerProgress(World)
                .AddParam("popupID", popUpId)
                .AddParam("popupAction", "shown");
            progressEvent.Record();
            if (OnPopupShown != null)
            {
                OnPopupShown(sender, new PopupEventArgs(popUpId));
            }
        }

        /// <summary>
        /// When no triggered action is current, the redirect event is recorded with an empty
        /// PopupId.
        /// </summary>
        protected override void PopupRedirection(object sender, string redirection)
        {
            base.PopupRedirection(sender, redirection);

            GameEvent progressEvent = (GameEvent)new GameEvent("popUps")
                .AddPlayerProgress(World)
                .AddParam("popupID", CurrentTriggeredAction != null ? CurrentTriggeredAction.Action.PopupId : string.Empty)
                .AddParam("popupAction", "redirect")
                .AddParam("redirectLocation", redirection);
            progressEvent.Record();
        }
    }
}
