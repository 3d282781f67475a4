/*
 * Shows one display object for each entry of a data source inside a holder sprite, and tracks
 * which entries are selected. Setting DataSource clears the selection and sets ItemCount, whose
 * setter fires ItemCountSet and calls DisplayList. DisplayList returns every current item to the
 * pool, then creates items in index order through CreateItemFunction, stores them and lets SetItem
 * push data and fire ItemData. The display type for each index comes from data-type bindings,
 * falling back to ItemType, which a DefaultItemSprite sets. Touch handlers on each interactive
 * item map it back to its index and raise list-level events, and touch end also updates the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Data.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Utils;
using Ixtarex.Templates;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Controls
{
	public class ListView : ContainerControl, IList, ILayoutContainer
	{
		/// <summary>
		/// Display items in data-index order: a position in this list is the data index used by
		/// GetItemIndex and GetItemByDataIndex.
		/// </summary>
		protected internal List<DisplayObject> items = new List<DisplayObject>();
		private DisplayObjectsPool<DisplayObject> itemsPool = new DisplayObjectsPool<DisplayObject>();
		/// <summary>
		/// Maps a data type to the display type used for it; BindItemTypeToDataType fills it and
		/// DefaultGetItemType reads it.
		/// </summary>
		private Dictionary<Type, Type> itemTypeByDataType = new Dictionary<Type, Type>();

		[TemplateIgnore(true)]
		public int ItemCount
		{
			get => itemCount;

			// Setting any value, even the current one, rebuilds every displayed item through
			// OnItemCountSet.
			set
			{
				itemCount = value;
				OnItemCountSet();
			}
		}

		protected int itemCount;

		[System.ComponentModel.Browsable(false)]
		[TemplateIgnore(true)]
		public IDataListSource DataSource
		{
			get => dataSource;
			
			// The value must be non-null for the base OnDataSourceChange, which reads its Count.
			set
			{
				var old = dataSource;
				dataSource = value;
				OnDataSourceChange(dataSource, old);
			}
		}

		protected IDataListSource dataSource;

		#region Selection logic
		[TemplateIgnore(true)]
		[System.ComponentModel.Browsable(false)]
		public int[] SelectedIndexes
		{
			// Returns a copy, so changing the array does not alter the selection.
			get => selectedIndexes.ToArray();
			set => SetSelectedIndexes(value); 
		}
		
		/// <summary>
		/// When true, touching an already selected item deselects it, as handled in
		/// AddSelectedIndex.
		/// </summary>
		public bool DeselectWhenSelected { get; set; }
		/// <summary>
		/// Caps the selection: 0 or below makes touch selection do nothing, and SetSelectedIndexes
		/// looks only at the first this many array entries.
		/// </summary>
		public int MaxSelectableItems { get; set; } = 1;
		/// <summary>
		/// When the cap is reached, true drops the earliest selection to make room; false ignores
		/// the new touch.
		/// </summary>
		public bool DeselectOldest { get; set; } = true;

		[TemplateIgnore(true)]
		[System.ComponentModel.Browsable(false)]
		public int SelectedIndex
		{
			// Gives the earliest remaining selection, or INVALID_INDEX when there is none.
			get
			{
				if (selectedIndexes.Count > 0)
				{
					return selectedIndexes[0];
				}

				return INVALID_INDEX;
			}

			// Replaces the whole selection; a negative value, including INVALID_INDEX, just clears
			// it.
			set => SetSelectedIndexes(new int[] { value });
		}
		/// <summary>
		/// Kept in selection order, oldest first, which SelectedIndex and DeselectOldest rely on.
		/// </summary>
		public List<int> selectedIndexes = new List<int>();
		protected List<int> deselectedIndexes = new List<int>();
		#endregion //Selection logic

		public event EventHandler			ItemCountSet;
		public event ItemCreatedDelegate	ItemCreated;
		public event ItemDisposedDelegate	ItemDisposed;
		public event ItemDataDelegate		ItemData;
		public event ItemHoldDelegate		ItemHold;
		public event ItemSelectDelegate		ItemSelect;
		public event ItemDeselectDelegate	ItemDeselect;
		public event ItemTapDelegate		ItemTap;
		public event ItemTapDelegate		ItemTouchEnd;
		/// <summary>
		/// Returns the display item for a data index, or null when none can be made.
		/// </summary>
		public delegate DisplayObject CreateItemDelegate(int itemIndex, params object[] args);

		/// <summary>
		/// Replaceable factory; Init sets it to DefaultCreateItemFunction, and AddDisplayItem falls
		/// back to that when it returns null.
		/// </summary>
		public ListView.CreateItemDelegate CreateItemFunction;

		/// <summary>
		/// Parent of all item display objects; a Sprite child named "holder" added later replaces
		/// it in OnChildAdded.
		/// </summary>
		protected Sprite holder;

		[Browsable(false)]
		[TemplateIgnore(true)]
		public Type ItemType { get; private set; }

		[Category("Sprites")]
		public DisplayObject DefaultItemSprite
		{ 
			get => GetSprite("DefaultItemSprite");

			set => SetSprite(value, "DefaultItemSprite");
		}

		/// <summary>
		/// int.MinValue is negative, so SetSelectedIndexes skips it.
		/// </summary>
		public static readonly int INVALID_INDEX = int.MinValue;

		public ListView() : this(null) { }

		public ListView(Type itemType)
		{
			ItemType = itemType;
			MaxSelectableItems = 1;
			Init();
		}

		/// <summary>
		/// Registers DefaultItemSprite as a managed sprite so that OnManagedSpriteAdded is called
		/// for it.
		/// </summary>
		protected override IEnumerable<string> GetManagedSpritesNames()
		{
			return base.GetManagedSpritesNames().Concat(new string[]
			{
				"DefaultItemSprite",
			});
		}

		protected virtual void Init()
		{
			// The holder is added before the ChildAdded handler is attached, so this first holder
			// does not pass through OnChildAdded.
			holder = new ItemsHolder();
			holder.Name = "holder";
			AddChild(holder);

			CreateItemFunction = DefaultCreateItemFunction;
			ChildAdded += OnChildAdded;
		}

		/// <summary>
		/// The selection is cleared without raising ItemDeselect; ItemCount then triggers a full
		/// rebuild.
		/// </summary>
		protected virtual void OnDataSourceChange(IDataListSource dataSource, IDataListSource previousDataSource)
		{
			selectedIndexes.Clear();
			ItemCount = dataSource.Count;
		}

		/// <summary>
		/// Lets a template or caller swap the items holder: a new Sprite child named "holder"
		/// removes the current holder and takes its place, while the current holder itself and
		/// non-Sprite children with that name are ignored.
		/// </summary>
		void OnChildAdded(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
		{
			if (eventArgs.Child.Name == "holder")
			{
				if (eventArgs.Child == holder) { return; }
				if (!(eventArgs.Child is Sprite)) { return; }
				if (holder != null) RemoveChild(holder);
				holder = (Sprite)eventArgs.Child;
			}
		}

		/// <summary>
		/// The default item sprite acts as a prototype: its runtime type becomes ItemType, and it
		/// is hidden so it does not show beside the real items.
		/// </summary>
		protected override void OnManagedSpriteAdded(DisplayObject sprite, string spriteName)
		{
			base.OnManagedSpriteAdded(sprite, spriteName);
			if (spriteName == "DefaultItemSprite")
			{
				ItemType = sprite.GetType();
				sprite.Visible = false;
			}
		}

		/// <summary>
		/// The first binding for a data type wins; later calls for the same type are ignored.
		/// </summary>
		public void BindItemTypeToDataType<T>(Type dataType) where T : DisplayObject
		{
			if (itemTypeByDataType.ContainsKey(dataType))
			{
				return;
			}

			itemTypeByDataType[dataType] = typeof(T);
		}

		/// <summary>
		/// Returns null when no item type resolves; otherwise takes an instance of that type from
		/// the pool and passes args on.
		/// </summary>
		public virtual DisplayObject DefaultCreateItemFunction(int itemIndex, params object[] args)
		{
			var itemType = DefaultGetItemType(itemIndex);
			if (itemType == null) { return null; }
			return itemsPool.GetObject(itemType, args);
		}

		/// <summary>
		/// Inserting at index keeps items aligned with data indexes; DisplayList calls this with i
		/// equal to the number of items so far.
		/// </summary>
		protected internal virtual void AddItem(DisplayObject item, int index)
		{
			items.Insert(index, item);
		}

		/// <summary>
		/// An itemIndex of -1 means look it up; the index is only reported in ItemDisposed. The
		/// item goes back to the pool, leaves the holder and the list, and loses its touch
		/// handlers, so it raises no list events while pooled.
		/// </summary>
		protected internal virtual void RemoveItem(DisplayObject item, int itemIndex = -1)
		{
			if (itemIndex == -1)
			{
				itemIndex = GetItemIndex(item);
			}
			itemsPool.FreeObject(item);
			holder.RemoveChild(item);
			items.Remove(item);
			if (item is InteractiveObject itm)
			{
				itm.TouchEnd -= OnItemTouchEnd;
				itm.TouchTap -= OnItemTap;
				itm.TouchHold -= OnItemHold;
			}

			if (ItemDisposed != null)
			{
				ItemDisposed(this, new ListViewItemEventArgs(itemIndex) { DisplayItem = item });
			}
		}

		/// <summary>
		/// Resolution order: an exact binding for the runtime type of the data, then the first
		/// binding found whose key is a base type or interface of it, then ItemType. For example,
		/// with only object bound, a string datum matches in the IsAssignableFrom pass. Null data
		/// or no data source gives ItemType.
		/// </summary>
		public virtual Type DefaultGetItemType(int itemIndex)
		{
			// First, try to identify the type of visual element needed from the binding table
			var data = DataSource?.ElementAt(itemIndex);
			var dataType = data?.GetType();
			if (dataType == null) { return ItemType; }

			if (itemTypeByDataType.ContainsKey(dataType))
			{
				return itemTypeByDataType[dataType];
			}

			// If there are no direct types specified, walk through item type array to see any child types of
			//		visual elements that could be used to represent the current type
			var bindingType = itemTypeByDataType.FirstOrDefault((t) => { return t.Key.IsAssignableFrom(dataType); });
			// A default KeyValuePair, with a null key and value, means no binding matched.
			if (!bindingType.Equals(default(KeyValuePair<Type, Type>)))
			{
				return bindingType.Value;
			}

			// If there are no type definition for the specified item data, return the base item type
			return ItemType;
		}


		/// <summary>
		/// Builds and wires the item for a data index: the custom factory, then the default one if
		/// that returned null, then ItemCreated, touch handlers and parenting. Returns null when
		/// both factories fail.
		/// </summary>
		protected virtual DisplayObject AddDisplayItem(int dataIndex)
		{
			var item = CreateItemFunction?.Invoke(dataIndex);
			if (item == null)
			{
				// Delegates compare by target and method, so the default factory is not called a
				// second time when it is the one that just returned null.
				if (CreateItemFunction != new CreateItemDelegate(this.DefaultCreateItemFunction))
				{
					item = this.DefaultCreateItemFunction(dataIndex);
				}

				// Null is returned when no item type can be found. DisplayList then stops adding
				// items, so the list keeps data indexes in order.
				if (item == null)
				{
					return null;
				}
			}

			if (ItemCreated != null)
			{
				ItemCreated(this, new ListViewItemEventArgs(dataIndex) { DisplayItem = item, Data = DataSource?.ElementAt(dataIndex) });
			}

			if (item is InteractiveObject)
			{
				InteractiveObject io = (InteractiveObject)item;
				// Unsubscribing first means a pooled item that still holds these handlers does not
				// get them twice.
				io.TouchEnd -= OnItemTouchEnd;
				io.TouchTap -= OnItemTap;
				io.TouchHold -= OnItemHold;
				io.TouchEnd += OnItemTouchEnd;
				io.TouchTap += OnItemTap;
				io.TouchHold += OnItemHold;
			}

			// A pooled item may already sit in the holder, so it is only added when its parent
			// differs.
			if (item.Parent != holder)
			{
				holder.AddChild(item);
			}
			item.CanSave = false;
			return item;
		}

		/// <summary>
		/// The index is the position of the item in items, or -1 if it is absent; ItemTouchEnd
		/// fires before the selection changes.
		/// </summary>
		protected void OnItemTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			InteractiveObject io = (InteractiveObject)touchEvent.CurrentTarget;
			int index = GetItemIndex(io);
			if (ItemTouchEnd != null)
			{
				ItemTouchEnd(this, new ListViewItemEventArgs(index) { DisplayItem = io, Data = DataSource?.ElementAt(index) });
			}

			// Touch end is the only input path into selection; taps and holds only raise events.
			AddSelectedIndex(index);
		}
		
		protected void OnItemTap(object sender, TouchEventArgs touchEvent)
		{
			InteractiveObject io = (InteractiveObject)touchEvent.CurrentTarget;
			int index = GetItemIndex(io);
			if (ItemTap != null)
			{
				ItemTap(this, new ListViewItemEventArgs(index) { DisplayItem = io, Data = DataSource?.ElementAt(index) });
			}
		}

		protected void OnItemHold(object sender, TouchEventArgs touchEvent)
		{
			InteractiveObject io = (InteractiveObject)touchEvent.CurrentTarget;
			int index = GetItemIndex(io);

			if (ItemHold != null)
			{
				ItemHold?.Invoke(this, new ListViewItemEventArgs(index) { DisplayItem = io, Data = DataSource?.ElementAt(index) });
			}
		}

		/// <summary>
		/// ItemCountSet fires before the rebuild, so its handlers see the new count but still the
		/// old items.
		/// </summary>
		protected void OnItemCountSet()
		{
			if (ItemCountSet != null)
			{
				ItemCountSet(this, new EventArgs());
			}
			DisplayList();
		}

		#region IItemsContainer
		/// <summary>
		/// Layout aligns the displayed items in data order.
		/// </summary>
		IEnumerable<DisplayObject> ILayoutContainer.GetObjectsToAlign() => this.items;

		/// <summary>
		/// Takes the first valid one of AnchorBounds, LocalViewport and the control's own bounds.
		/// When a holder exists and the list is on the stage, it converts that rectangle through
		/// global space into holder coordinates, where the items live.
		/// </summary>
		Rectangle ILayoutContainer.GetLayoutBounds()
		{
			var bounds = Rectangle.Invalid;
			if (this.AnchorBounds.IsValid)
			{
				bounds = this.AnchorBounds;
			}
			else if (this.LocalViewport.IsValid)
			{
				bounds = this.LocalViewport;
			}
			else
			{
				bounds = this.GetBounds(this);
			}

			if (this.holder != null && Stage != null)
			{
				bounds = this.holder.GlobalToLocal(LocalToGlobal(bounds));
			}

			return bounds;
		}
		#endregion

		#region Selection logic

		/// <summary>
		/// It changes selections and calls the callbacks to notify the user when the stage items' selections are changed, caused by
		/// API function call
		/// </summary>
		/// <param name="indexes"></param>
		protected void SetSelectedIndexes(int[] indexes)
		{
			// Every current selection is removed, oldest first, with one ItemDeselect each, before
			// any new ItemSelect is raised.
			while (selectedIndexes.Count > 0)
			{
				int tmpIndex = selectedIndexes[0];
				selectedIndexes.RemoveAt(0);
				DeselectItemAt(tmpIndex);
			}
			for (int i = 0; i < indexes.Length; i++)
			{
				// The cap applies to the array position, not to the count of accepted entries:
				// with MaxSelectableItems 2 and {-1, 3, 5}, only 3 is kept. Equal values are each
				// added.
				if (i < MaxSelectableItems && indexes[i] >= 0)
				{
					int tmpIndex = indexes[i];
					selectedIndexes.Add(tmpIndex);
					SelectItemAt(tmpIndex);
				}
			}
		}

		/// <summary>
		/// Handles single item select or deselect, when added or removed from selectableItems array, based on current selection state
		/// </summary>
		/// <param name="index"></param>
		protected void AddSelectedIndex(int index)
		{
			// Example with MaxSelectableItems 2, DeselectOldest true and selection {1, 4}:
			// touching 7 deselects 1 and gives {4, 7}; touching 4 changes nothing unless
			// DeselectWhenSelected is set, in which case 4 is removed.
			if (MaxSelectableItems <= 0)
			{
				return;
			}
			if (selectedIndexes.Contains(index) && DeselectWhenSelected)
			{
				selectedIndexes.Remove(index);
				DeselectItemAt(index);
				return;
			}
			if (!selectedIndexes.Contains(index))
			{
				if (selectedIndexes.Count < MaxSelectableItems)
				{
					selectedIndexes.Add(index);
					SelectItemAt(index);
				}
				else if (DeselectOldest)
				{
					int oldIndex = selectedIndexes[0];
					selectedIndexes.Remove(oldIndex);
					DeselectItemAt(oldIndex);
					selectedIndexes.Add(index);
					SelectItemAt(index);
				}
			}
		}
		/// <summary>
		/// Only raises ItemDeselect, so the visual state is up to the handlers; DisplayItem is null
		/// when no item is shown at that index.
		/// </summary>
		protected void DeselectItemAt(int index)
		{
			if (ItemDeselect != null)
			{
				ItemDeselect(this, new ListViewItemEventArgs(index) { DisplayItem = GetItemByDataIndex(index), Data = DataSource?.ElementAt(index) });
			}
		}
		protected void SelectItemAt(int index)
		{
			if (ItemSelect != null)
			{
				ItemSelect(this, new ListViewItemEventArgs(index) { DisplayItem = GetItemByDataIndex(index), Data = DataSource?.ElementAt(index) });
			}
		}
		#endregion //Selection logic

		/// <summary>
		/// Returns the display item the ItemData handlers left in the event, which may replace
		/// the given one.
		/// </summary>
		protected virtual DisplayObject SetItem(DisplayObject item, int index)
		{
			// Data is pushed only into items that implement IListDataHandler, and only when the
			// datum is non-null.
			var dataItem = dataSource?.ElementAt(index);
			if (item is IListDataHandler && dataItem != null)
			{
				(item as IListDataHandler).SetData(dataItem);
			}

			//Fires always, with or without data object.
			if (ItemData != null)
			{
				ListViewItemEventArgs e = new ListViewItemEventArgs(index) { DisplayItem = item, Data = dataItem };
				ItemData?.Invoke(this, e);
				// Handlers may replace e.DisplayItem; that replacement is returned, not stored in
				// items.
				return e.DisplayItem;
			}
			return item;
		}

		/// <summary>
		/// Full rebuild: items are removed last-first, so each index passed to RemoveItem is the
		/// current position of that item. They are then recreated from 0 to itemCount - 1, and the
		/// layout is updated.
		/// </summary>
		public virtual void DisplayList()
		{
			//Remove items
			while (items.Count > 0)
			{
				RemoveItem(items[items.Count - 1], items.Count - 1);
			}
			DisplayObject item;

			//Add items
			for (int i = 0; i < itemCount; i++)
			{
				item = AddDisplayItem(i);
				if (item == null)
				{
					// No items after the first failed index are created; with itemCount 5 and
					// index 2 failing, only items 0 and 1 are shown.
					break;
				}
				AddItem(item, i);
				SetItem(item, i);
			}

			TryUpdateLayout();
		}

		public virtual int GetItemIndex(DisplayObject item)
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Works because items are stored in data-index order; returns null when the index is out
		/// of range.
		/// </summary>
		public virtual DisplayObject GetItemByDataIndex(int index)
		{
			return items.ElementAtOrDefault(index);
		}

		public virtual DisplayObject[] GetDisplayedItems()
		{
			return items.ToArray();
		}

		protected bool IsIndexOutOfRange(int index)
		{
			return index < 0 || index >= items.Count;
		}

		/// <summary>
		/// Reapplies the data and raises ItemData again for an item still in the list; items that
		/// are not found are ignored.
		/// </summary>
		public void RefreshItem(DisplayObject item)
		{
			int itemIndex = GetItemIndex(item);
			if (itemIndex != -1)
			{
				SetItem(item, itemIndex);
			}
		}

		public void RefreshItems()
		{
			// Iterates over a copy, so ItemData handlers that change items do not break the loop.
			foreach (var item in GetDisplayedItems())
			{
				RefreshItem(item);
			}
		}

		/// <summary>
		/// Like RefreshItem, but looked up by data index; an out-of-range index does nothing.
		/// </summary>
		public void RefreshItemAtIndex(int dataIndex)
		{
			var item = GetItemByDataIndex(dataIndex);
			if (item != null)
			{
				SetItem(item, dataIndex);
			}
		}
	}
}
