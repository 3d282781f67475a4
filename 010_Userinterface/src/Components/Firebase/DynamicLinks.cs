/*
 * Turns Firebase dynamic links into UI navigation through a lazily created singleton. Init
 * subscribes to incoming links; each link's "menu" query value picks a menu type or a popup. The
 * result is kept as lastContent and given once to HandleDynamicLink subscribers. A subscriber
 * added later gets any content still held, so links that arrive before the UI listens are not
 * lost.
 */
using Game.Components.Gameplay.Buildings.Events;
using Game.Utils;
using Ixtarex.Firebase.DynamicLinks;
using System;
using System.Web;
using UserInterface.Menus;
using UserInterface.Menus.EventMenu;
using UserInterface.Menus.SpecialEvents;
using UserInterface.Menus.Store;
using UserInterface.Popups;
using UserInterface.Popups.Params;
using static Game.Components.Gameplay.MiniGames.Events.EventComponent;

using static Game.Utils.LocStringExtensions;

namespace UserInterface.Components.Firebase
{
    /// <summary>
    /// A default instance has both members null, and the code treats that as "nothing to deliver".
    /// </summary>
    public struct DynamicLinkContent
    {
        public Type menuDirection { get; }
        public PopupData popupData { get; }

        public DynamicLinkContent(Type menu, PopupData popup)
        {
            menuDirection = menu;
            popupData = popup;
        }
    }

    class DynamicLinks
    {
        private static readonly Lazy<DynamicLinks> m_instance = new Lazy<DynamicLinks>(() => new DynamicLinks());

        public delegate void HandleDynamicLinkDelegate(DynamicLinkContent content);
        private HandleDynamicLinkDelegate InternalHandler = null;

        /// <summary>
        /// Holds the most recent link, so the deferred retry in the "event" case handles whatever
        /// link arrived last.
        /// </summary>
        private PendingDynamicLinkData pendingDynamicLinkData = null;

        private EventManagerComponent eventManager = null;

        private DynamicLinkContent lastContent = new DynamicLinkContent();
        public static DynamicLinks Instance { get { return m_instance.Value; } }

        /// <summary>
        /// Adding a handler replays held content at once, which covers links that arrived before
        /// anyone subscribed.
        /// </summary>
        public event HandleDynamicLinkDelegate HandleDynamicLink
        {
            add
            {
                InternalHandler += value;
                TriggerEvent();
            }
            remove
            {
                InternalHandler -= value;
            }
        }

        /// <summary>
        /// eventManager may still be null here; the "event" case deals with that. The handler is
        /// attached before pending links are forwarded, so any link delivered through
        /// OnNewDynamicLink in response reaches this class.
        /// </summary>
        public void Init()
        {
            eventManager = EventManagerComponent.SafeLoader.Client;
            FirebaseDynamicLinksManager.Instance.Init();
            FirebaseDynamicLinksManager.Instance.OnNewDynamicLink += OnNewDynamicLink;
            FirebaseDynamicLinksManager.Instance.ForwardPendingDynamicLinks(true);
        }

        public void Stop()
        {
            FirebaseDynamicLinksManager.Instance.OnNewDynamicLink -= OnNewDynamicLink;
        }

        private void TriggerEvent()
        {
            if (InternalHandler != null)
            {
                // Content is delivered once and then reset to empty, so another subscriber does
                // not receive the same link again.
                if (lastContent.menuDirection != null || lastContent.popupData != null)
                {
                    InternalHandler?.Invoke(lastContent);
                    lastContent = new DynamicLinkContent();
                }
            }
        }

        private void OnNewDynamicLink(PendingDynamicLinkData pendingDynamicLink)
        {
            if (pendingDynamicLink == null)
            {
                return;
            }

            // Links that come with an exception message, or without a link, are ignored.
            if (pendingDynamicLink.exceptionMessage == null && pendingDynamicLink.link != null)
            {
                Type menuDirection = null;
                PopupData popupData = null;

                // Only the "menu" query parameter is read; unknown or missing values fall to
                // default and produce nothing.
                Uri uri = new Uri(pendingDynamicLink.link);
                var values = HttpUtility.ParseQueryString(uri.Query);
                var menu = values.Get("menu");

                this.pendingDynamicLinkData = pendingDynamicLink;
                switch (menu)
                {
                    case "shop":
                        // While IAP is being removed, a "coming soon" popup replaces the store
                        // menu.
                        if (Game.Utils.GameUtils.IsRemovingIAP)
                        {
                            GenericPopupData popupParams = new GenericPopupData()
                            {
                                descFontSize = 60,
                                footerHeight = 0,
                            };

                            popupData = new PopupData(typeof(GenericPopup), popupParams);

                            popupData.title = "menu.STORE".LocString();
                            popupData.desc = "menu.STORE_COMING_SOON".LocString();
                        }
                        else
                        {
                            menuDirection = typeof(StoreMenu);
                        }
                        break;
                    case "event":
                        if (eventManager != null)
                        {
                            Game.Components.Gameplay.MiniGames.Events.EventComponent currEvent = eventManager.ActiveEvent;
                            // An active event that is not Completed opens EventMenu; otherwise,
                            // for example after the event completes, CalendarMenu opens.
                            if (currEvent != null && currEvent.State != EEventState.Completed && currEvent.Active)
                            {
                                menuDirection = typeof(EventMenu);
                            }
                            else
                            {
                                menuDirection = typeof(CalendarMenu);
                            }
                        }
                        else
                        {
                            // With no event manager loaded yet, nothing is delivered now; once the
                            // client loads, the manager is stored and the stored link is processed
                            // again, this time taking the branch above.
                            EventManagerComponent.SafeLoader.OnClientLoad((evtMgr) =>
                            {
                                eventManager = evtMgr;
                                this.OnNewDynamicLink(pendingDynamicLinkData);
                            }, null);
                        }
                        break;
                    default:
                        break;
                }

                if (menuDirection != null || popupData != null)
                {
                    lastContent = new DynamicLinkContent(menuDirection, popupData);
                    TriggerEvent();
                }
            }
        }
    }
}
