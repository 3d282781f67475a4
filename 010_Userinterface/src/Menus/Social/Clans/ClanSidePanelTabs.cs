/*
 * Keeps tab buttons paired by index with content objects, showing one content object at a time and
 * placing the visible buttons in a layout container. Each pair is registered through AddTab.
 * Tapping a button or calling SelectTab switches which content is shown. HideTab and ShowTab
 * change only which buttons sit in the container.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.Social.Clans
{
	public class ClanSidePanelTabs
	{
		private ContainerControl _tabsContainer;

		/// <summary>
		/// Buttons and content are appended together in AddTab, so the same index in this list and
		/// in _tabsContent always refers to one tab.
		/// </summary>
		private List<ClanSidePanelTabItem> _tabsButtons = new List<ClanSidePanelTabItem>();
		/// <summary>
		/// Buttons currently placed in the container; its own order doesn't matter because
		/// UpdateTabs re-adds them in _tabsButtons order.
		/// </summary>
		private List<ClanSidePanelTabItem> _visibleTabsButtons = new List<ClanSidePanelTabItem>();
		private List<DisplayObject> _tabsContent = new List<DisplayObject>();
				
		public ClanSidePanelTabs(ContainerControl layout)
		{
			_tabsContainer = layout;
		}
		
		/// <summary>
		/// The selected button is made non-interactable so it can't be tapped again; e.g. index 1
		/// of 3 shows content 1 and leaves buttons 0 and 2 tappable.
		/// </summary>
		private void ShowContent(int index)
		{
			for (int i = 0; i < _tabsContent.Count; i++)
			{
				_tabsContent[i].Visible = (i == index);
				_tabsButtons[i].interactable = (i != index);
			}
		}

		public void AddTab(ClanSidePanelTabItem tab, DisplayObject content)
		{
			_tabsButtons.Add(tab);
			_visibleTabsButtons.Add(tab);

			_tabsContent.Add(content);

			tab.MouseEnabled = true;
			tab.MouseChildren = false;

			tab.TouchTap += OnTabClicked;
			
			// Only the first tab added starts selected, with its content visible and its button
			// disabled.
			content.Visible = _tabsContent.Count == 1;			
			tab.interactable = _tabsButtons.Count != 1;
		}

		public void SelectTab(ClanSidePanelTabItem tabButton)
		{
            int index = _tabsButtons.IndexOf(tabButton);
			if (index >= 0)
			{
				ShowContent(index);
			}
		}

		private void OnTabClicked(object sender, TouchEventArgs touchEvent)
		{						
			if (sender is ClanSidePanelTabItem tabButton)
			{				
				SelectTab(tabButton);
			}
		}
		
		public void HideTab(ClanSidePanelTabItem tabButton)
		{
			// Hiding a button leaves the shown content unchanged, even if that button's content is
			// the one displayed.
			_visibleTabsButtons.Remove(tabButton);
			UpdateTabs();
		}

		public void ShowTab(ClanSidePanelTabItem tabButton)
		{
			if (_visibleTabsButtons.Contains(tabButton))
			{
				return;
			}
					
			_visibleTabsButtons.Add(tabButton);

			UpdateTabs();
		}

		/// <summary>
		/// Does nothing without a container; otherwise it rebuilds the children from scratch so the
		/// visible buttons keep their registration order.
		/// </summary>
		private void UpdateTabs()
		{
			if (_tabsContainer == null)
				return;


			_tabsContainer.RemoveAllChildren();

			for (int i = 0; i < _tabsButtons.Count; i++)
			{
				ClanSidePanelTabItem tabButton = _tabsButtons[i];
				if (_visibleTabsButtons.Contains(tabButton))
				{
					_tabsContainer.AddChild(tabButton);
				}
			}
			
			_tabsContainer.UpdateLayout();
		}
	}
}
