/*
 * Builds a horizontal bar of car-class tabs, optionally led by an "All" tab with null data, and
 * reports selections through the TabSelected delegate. Init creates the tabs once from the
 * car-class table. A class gets a tab only if at least one car of that class is shown in the car
 * center and has a token. _tabList keeps the tabs in display order, and every index passed to
 * TabSelected or to SelectTab(int) refers to that list, so with the All tab present the first
 * class sits at index 1. Tapping a locked tab does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;
using static UserInterface.Widgets.FancyButton;
using UserInterface.Widgets.FlatGrey;

//----------------------------
using System.Runtime.CompilerServices;

namespace UserInterface.Menus.Racing
{
	public class CarClassTabsContainer : ContainerControl
	{
		
		/// <summary>
		/// Stays -1 until a tab is selected.
		/// </summary>
		private int _selectedTab = -1;
		private bool _hasAllTab = false;
		public CarClassTabsContainer(float width, float height, float tabSpacing = 20, bool hasAllTab = false)
		{
			_width = width;
			_height = height;
			_tabSpacing = tabSpacing;
			_hasAllTab = hasAllTab;
			
			Init();
		}

		public void LockAllTabs()
		{
			foreach (var tab in _tabList)
			{
				// Index 0 stays unlocked: this is the All tab when present, otherwise the first
				// class tab.
				if(tab == _tabList[0])
					continue;
				tab.Locked = true;
			}
		}

		public void LockTab(string tabID, bool isLocked = true)
		{
			// tabID must match a built tab. Otherwise IndexOf(null) returns -1 and the list
			// indexer throws.
			var index = _tabList.IndexOf(_tabList.Where(x => x.Data != null && x.Data.CarClassID == tabID).FirstOrDefault());
			_tabList[index].Locked = isLocked;
		}
		
		public void SelectTab(string tabID)
		{
			// Unlike SelectTab(int), this overload leaves the Selected flags of the other tabs
			// unchanged.
			_selectedTab = _tabList.IndexOf(_tabList.Where(x => x.Data != null && x.Data.CarClassID == tabID).FirstOrDefault());
			_tabList[_selectedTab].Selected = true;
			TabSelected?.Invoke(_selectedTab, _tabList[_selectedTab].Data);
		}

		public void SelectTab(int index)
		{
			UnSelectAll();
			_selectedTab = index;
			_tabList[_selectedTab].Selected = true;
			TabSelected?.Invoke(_selectedTab, _tabList[_selectedTab].Data);
		}
		
		private float ComputeProgressionRacingByClass(CarClass carClass)
		{
			RacingProgression racingProgression = GameExt.GetRacingProgression(GameApplication.Instance.World);
			// Adds the third tuple element of the class's progression for basic events to that for
			// car events.
			return racingProgression.GetRaceRogression(carClass, ChapterType.BasicEvents).Item3 + racingProgression.GetRaceRogression(carClass, ChapterType.CarEvents).Item3;
		}
		private void Init()
		{
			AnchorBounds = new Rectangle(0, 0, _width, _height);

			var itemsCount = CarClasses.Table.Count;
			// The width is divided among every class in the table, including classes later skipped
			// for having no cars, and the All tab is not counted. For example, a width of 900 with
			// 6 classes gives 150 per tab.
			var tabWidth = AnchorBounds.Width / itemsCount;

			_tabList = new List<RaceEntryPointTab>();

			// Add All tab first
			if(_hasAllTab)
			{
				var tab = new RaceEntryPointTab(tabWidth, 75, 48);
				tab.SetContent(null);
				tab.TouchTap += OnTapTab;
				AddChild(tab);
				tab.Name = "ClassTab";
				_tabList.Add(tab);
			}

			// Add class tabs
			for(var i = 0; i < itemsCount; i++)
			{
				var tab = new RaceEntryPointTab(tabWidth, 75, 48);
				var data = CarClasses.Table.ElementAt(i);
				var carsList = Cars.Table.Where(c => 
					c.CarClass.Id == data.Id && c.ShowInCarCenter && c.Token != null).ToList();
				
				//If we have cars in the class let's create the tab.
				if (carsList.Count != 0)
				{
					tab.SetContent(data);
					tab.TouchTap += OnTapTab;
					AddChild(tab);
					tab.Name = "ClassTab";

					_tabList.Add(tab);
				}
			}

			var hlayout = new HorizontalLayout();
			hlayout.HSpacing = _tabSpacing;
			hlayout.HAnchor = HorizontalAnchor.CENTER;
			hlayout.VAnchor = VerticalAnchor.CENTER;
			hlayout.Container = this;
			hlayout.UpdateLayout();

			// After layout, the width is replaced by the laid-out content width, while the height
			// stays as given.
			AnchorBounds = new Rectangle(0, 0, Width, _height);
		}

		private void OnTapTab(object sender, TouchEventArgs touchEvent)
		{
			var tab = touchEvent.CurrentTarget as RaceEntryPointTab;
			if(!tab.Locked)
			{
				UnSelectAll();
				_selectedTab = _tabList.IndexOf(tab);
				tab.Selected = true;
				TabSelected?.Invoke(_selectedTab, tab.Data);
			}
		}

		private void UnSelectAll()
		{
			for(var i = 0; i < _tabList.Count; i++)
			{
				_tabList[i].Selected = false;
			}
		}

		//----------------------------------------------------------------------
		public delegate void OnTabSelected(int index, CarClass carClass);

		//----------------------------------------------------------------------
		public OnTabSelected TabSelected;

		//----------------------------------------------------------------------
		private float _width;
		private float _height;
		private List<RaceEntryPointTab> _tabList;
		private float _tabSpacing;

	}
}
