/*
 * Shows popups one at a time per slot. There is one regular slot and one overlay slot, and data
 * that cannot be shown yet waits in a first-in-first-out queue. ShowPopup builds the popup from
 * data.Type, drops it if it is no longer relevant, and attaches it to a layer. The layer is
 * data.layer if set, otherwise one chosen by popup type. ShowPopup also subscribes ClosePopup to
 * the popup's close event. ClosePopup detaches the popup from the same layer, frees its slot and
 * asks _NextPopup for the next queued entry. When the queue runs dry, MenuInteractions is told the
 * popup state is Empty.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System.Collections.Generic;
using UserInterface.Popups;
using System;
using Ixtarex.Logs;
using UserInterface.Menus;
using Ixtarex.Util;
using UserInterface.Bridges;
using UserInterface.Utilities;
using UserInterface.Popups.IAPBundlePopup;
using Game.Components.Utils;
namespace UserInterface.Managers
{
	public class PopupManager
	{
		public delegate void PopupManagerEvent();
		/// <summary>
		/// These are public delegate fields, not events, so outside code can also assign or replace
		/// them; each is invoked only after a null check.
		/// </summary>
		public PopupManagerEvent OnPopupQueueChange;

		public delegate void PopupShownEvent(PopupData data);
		public PopupShownEvent OnPopupShown;

		public delegate void PopupPostShownEvent(PopupData data);
		public PopupPostShownEvent OnPopupPostShown;

		public delegate void OnCurrentPopupClose(PopupEventArgs e);
		public OnCurrentPopupClose CurrentPopupClose;

		/// <summary>
		/// Holds entries whose slot was busy when ShowPopup was called, in arrival order.
		/// </summary>
		private Queue<PopupData> _queue;
		
		public int QueueCount
		{
			get { return _queue.Count; }
		}

		public PopupBase CurrentPopup		{ get; private set; }
		public PopupBase CurrentOverlayPopup{ get; private set; }

		public RootManager Root {get;private set;}

        #region CONSTRUCTOR
        public PopupManager(RootManager root)
		{
			Root = root;
			_queue = new Queue<PopupData>();
			RegisterListeners();
		}

		#endregion

		private void RegisterListeners ()
		{
		}

        /// <summary>
        /// Rebuilds the queue, keeping every entry whose Type is not exactly popupType, in order.
        /// For example, [A, B, A] with A gives [B]. An empty queue returns early without raising
        /// OnPopupQueueChange.
        /// </summary>
        public void ClearQueueFrom(Type popupType)
		{
			Queue<PopupData> newQueue = new Queue<PopupData>();

            if (_queue.Count == 0)
            {
                return;
            }

            PopupData popup = _queue.Dequeue();

            while (popup != null)
			{
				if (popup.Type != popupType)
				{
					newQueue.Enqueue(popup);
				}

				if (_queue.Count == 0)
					popup = null;
                else
                    popup = _queue.Dequeue();
			}

			_queue = newQueue;

			if (null != OnPopupQueueChange)
				OnPopupQueueChange();
		}

		public void ClearQueue ()
		{
			// Unlike ClearQueueFrom, this does not raise OnPopupQueueChange.
			_queue.Clear();
		}

		public void ShowPopup(PopupData data)
		{
			// Both notifications fire on every call, including calls whose data ends up queued or
			// is dropped as no longer relevant.
			if (null != OnPopupQueueChange)
				OnPopupQueueChange();

			if(null != OnPopupShown)
				OnPopupShown(data);

			// Overlay data needs a free overlay slot, and regular data needs a free regular slot.
			// Otherwise the data is queued, so a second overlay waits even when the regular slot
			// is empty.
			if(data.IsOverlay && null == CurrentOverlayPopup)
			{
				if(data.HasTemplate)
				{
					CurrentOverlayPopup = DisplayObject.Create(data.Type) as PopupBase;
				}
				else
				{
					CurrentOverlayPopup = (PopupBase)SuperActivator.CreateInstance(data.Type);
				}
				// Root is given to the popup before StillRelevant is read.
				CurrentOverlayPopup.Root = Root;
				
				if(CurrentOverlayPopup.StillRelevant)
				{
					// Opening is reported with 1 here; ClosePopup reports 4 for the same popup
					// name.
					HUDTrackerUtils.Tracker?.CustomEvent(CurrentOverlayPopup.Name, "", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MENU_OPEN, 1);
					
					// Layer priority: explicit data.layer, then the IAP layer, the tutorial layer
					// for dialogs, then the general popup layer. ClosePopup checks in the same
					// order so it removes from the same parent.
					if(null != data.layer)
					{
						data.layer.AddChild(CurrentOverlayPopup);
					}
					else if (CurrentOverlayPopup is IAPPopup)
                    {
						Root.LayerIAP.AddChild(CurrentOverlayPopup);
                    }
					else if (CurrentOverlayPopup is DialogPopup)
					{
						Root.LayerTutorial.AddChild(CurrentOverlayPopup);
					}
					else
					{
						Root.LayerPopUps.AddChild(CurrentOverlayPopup);
					}

					CurrentOverlayPopup.Show(data);
					CurrentOverlayPopup.PopupClose += ClosePopup;

					// last code line cannot be called in overridable Show()
					if(null != OnPopupPostShown)
						OnPopupPostShown(data);
				}
				else
                {
					// An irrelevant popup is never added to a layer. Its slot is cleared and the
					// next queued entry is tried.
					CurrentOverlayPopup = null;
					_NextPopup();
				}
			}
			else if(null == CurrentPopup && !data.IsOverlay)
			{
				if(data.HasTemplate)
				{
					CurrentPopup = DisplayObject.Create(data.Type) as PopupBase;
				}
				else
				{
					CurrentPopup = (PopupBase)SuperActivator.CreateInstance(data.Type);
				}
				CurrentPopup.Root = Root;
				
				if(CurrentPopup.StillRelevant)
				{
					HUDTrackerUtils.Tracker?.CustomEvent(CurrentPopup.Name, "", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MENU_OPEN, 1);
					
					if(null != data.layer)
					{
						data.layer.AddChild(CurrentPopup);
					}
                    else if (CurrentPopup is IAPPopup)
                    {
						Root.LayerIAP.AddChild(CurrentPopup);
                    }
					else if (CurrentPopup is DialogPopup)
					{
						Root.LayerTutorial.AddChild(CurrentPopup);
					}
					else
					{
						Root.LayerPopUps.AddChild(CurrentPopup);
					}
					CurrentPopup.Show(data);
					CurrentPopup.PopupClose += ClosePopup;

					// last code line cannot be called in overridable Show()
					if(null != OnPopupPostShown)
						OnPopupPostShown(data);
				}
				else
                {
					CurrentPopup = null;
					// _NextPopup calls back into ShowPopup, so a run of irrelevant entries is
					// skipped one after another in the same call chain.
					_NextPopup();
				}
			}
			else
			{
				_queue.Enqueue(data);
			}
		}

		private void _NextPopup ()
		{
			if (_queue.Count == 0)
			{
                Root?.GetBridge<MenuInteractions>().PopupStateChanged(MenuInteractions.PopupStates.Empty);
				return;
			}

			PopupData d = _queue.Dequeue();
			// If the slot this entry needs is still taken, ShowPopup puts it at the back of the
			// queue again.
			this.ShowPopup(d);
		}

		public void ClosePopup(PopupBase popup)
		{
			// The overlay slot is matched by reference. Any other popup passed in clears the
			// regular slot, if one is showing.
			if(null != CurrentOverlayPopup && popup == CurrentOverlayPopup)
			{
				CurrentOverlayPopup.PopupClose -= ClosePopup;
				HUDTrackerUtils.Tracker?.CustomEvent(CurrentOverlayPopup.Name, "", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MENU_OPEN, 4);
				CurrentPopupClose?.Invoke(CurrentOverlayPopup.GetClosingArgs());
				// Layer removal happens only while the popup is still on the stage.
				if (CurrentOverlayPopup.Stage != null)
				{
					if (CurrentOverlayPopup.data.layer != null)
					{
						CurrentOverlayPopup.data.layer.RemoveChild(CurrentOverlayPopup);
					}
					else if (CurrentOverlayPopup is IAPPopup)
					{
						Root.LayerIAP.RemoveChild(CurrentOverlayPopup);
					}
					else if (CurrentOverlayPopup is DialogPopup)
					{
						Root.LayerTutorial.RemoveChild(CurrentOverlayPopup);
					}
					else
					{
						Root.LayerPopUps.RemoveChild(CurrentOverlayPopup);
					}
				}
				
				CurrentOverlayPopup = null;
			}
			else if(null != CurrentPopup)
			{
				HUDTrackerUtils.Tracker?.CustomEvent(CurrentPopup.Name, "", Game.Components.Utils.HUDTrackerComponent.MenuEventType.MENU_OPEN, 4);
				CurrentPopupClose?.Invoke(CurrentPopup.GetClosingArgs());
				// The regular path also needs data to be set before it reads data.layer.
				if (CurrentPopup.Stage != null && CurrentPopup.data != null)
				{
					if (CurrentPopup.data.layer != null)
					{
						CurrentPopup.data.layer.RemoveChild(CurrentPopup);
					}
					else if (CurrentPopup is IAPPopup)
					{
						Root.LayerIAP.RemoveChild(CurrentPopup);
					}
					else if (CurrentPopup is DialogPopup)
					{
						Root.LayerTutorial.RemoveChild(CurrentPopup);
					}
					else
					{
						Root.LayerPopUps.RemoveChild(CurrentPopup);
					}
				}
				
				CurrentPopup = null;
			}
			

			if (null != OnPopupQueueChange)
				OnPopupQueueChange();

			// Runs after either slot is freed, so the next entry may be regular or overlay data.
			_NextPopup ();
		}

		public void ClearAllPopup()
		{
			// The queue is emptied first. If hiding leads back into ClosePopup, _NextPopup then
			// finds nothing to show.
			_queue.Clear();

			if (CurrentPopup != null)
			{
				CurrentPopup.Hide();
			}

			if (CurrentOverlayPopup != null)
			{
				// This overlay type is ended with CancelTransaction instead of Hide.
				if (CurrentOverlayPopup is InsufficientResourcesPopup)
				{
					(CurrentOverlayPopup as InsufficientResourcesPopup).CancelTransaction();
				}
				else
				{
					CurrentOverlayPopup.Hide();
				}
			}
			
		}
		
		public MenuInteractions.PopupStates GetPopupState()
		{
			// Anything waiting or on screen in either slot counts as populated.
			if(_queue.Count > 0 || CurrentPopup != null || CurrentOverlayPopup != null)
			{
				return MenuInteractions.PopupStates.Populated;
			}
			else
			{
				return MenuInteractions.PopupStates.Empty;
			}
		}
	}
}
