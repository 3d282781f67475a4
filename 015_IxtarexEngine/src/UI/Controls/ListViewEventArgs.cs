/*
 * Event argument types for list views: ListViewItemEventArgs carries a data index, its datum and
 * its display item, and ListViewIndexEventArgs carries a current and a previous index. Data can be
 * set only inside the assembly, while handlers can write DisplayItem, which ListView.SetItem reads
 * back after raising ItemData.
 */
using System;

using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
	public class ListViewItemEventArgs : EventArgs
	{
		public int ItemIndex { get => itemIndex; private set => itemIndex = value; }
		private int itemIndex;

		public object Data { get => data; internal set => data = value; } 
		private object data;

		public DisplayObject DisplayItem { get => displayItem; set => displayItem = value; }
		private DisplayObject displayItem;

		public ListViewItemEventArgs(int itemIndex)
		{
			ItemIndex = itemIndex;
		}
	}

	public class ListViewIndexEventArgs : EventArgs
	{
		public int CurrentIndex { get; private set; }
		public int PreviousIndex { get; private set; }

		public ListViewIndexEventArgs(int currentIndex, int previousIndex)
		{
			this.CurrentIndex = currentIndex;
			this.PreviousIndex = previousIndex;
		}
	}
}
