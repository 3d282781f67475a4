using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
	/// <summary>
	/// A list that shows only the items inside its view: the strategy of its settings places them
	/// and moves them, items that scroll out are freed and come back when they scroll in again.
	/// Dragging scrolls it, a released drag is thrown on and the list then settles with an item on
	/// the strategy's main position.
	/// </summary>
	public class ScrollableListView : ListView
	{
		public delegate void IndexChangeDelegate(object sender, ListViewIndexEventArgs e);
		public delegate void ItemDistanceDelegate(DisplayObject displayItem, float distance);

		/// <summary>
		/// Raised when another item comes onto the main position.
		/// </summary>
		public event IndexChangeDelegate IndexChanged;

		/// <summary>
		/// Called for every displayed item after each move, with its distance from the main
		/// position.
		/// </summary>
		public ItemDistanceDelegate ItemDistance;

		public ListSettings Setting { get; private set; }

		protected IListStrategy Strategy => Setting.Strategy;

		/// <summary>
		/// Index of the first displayed item. A looped list counts on past its ends, and
		/// DataIndex wraps such an index back into the data.
		/// </summary>
		protected int firstVisibleIndex;
		protected int mainIndex;

		private bool dragging;
		private int dragTouchID;
		private Vector2 lastStagePos;
		private int valueTarget;
		private bool toValue;
		private Vector2 lastDelta;

		private Vector2 throwDistance;
		private int throwUpdates;
		private int throwStep;
		private bool toNearest;
		private float lastRest = float.MaxValue;
		private bool ticking;

		/// <summary>
		/// Raised when a drag of the list ends.
		/// </summary>
		public event EventHandler StopDrag;

		/// <summary>
		/// While set, a touch on the list starts no drag.
		/// </summary>
		public bool IsLocked { get; set; }

		public Flash.Geom.Rectangle ViewBounds => Setting.ViewBounds;

		/// <summary>
		/// Stage position of the last drag step.
		/// </summary>
		protected Vector2 lastPos => lastStagePos;

		protected bool isMoving => dragging;

		protected bool isThrowing => throwUpdates > 0;

		/// <summary>
		/// The data index on the main position; setting it scrolls there, a ValueToValueMultiplier
		/// share of the way on each tick.
		/// </summary>
		public int Value
		{
			get { return DataIndex(mainIndex); }
			set
			{
				StopThrowEffect();
				StopToNearest();
				valueTarget = value;
				toValue = true;
				lastRest = float.MaxValue;
				UpdateTicking();
			}
		}

		public ScrollableListView() : this(new ListSettings(CreateStrategy(ListStrategies.LeftAligned), null, new Flash.Geom.Rectangle()))
		{
		}

		public ScrollableListView(ListSettings setting) : base(setting.ItemType)
		{
			Setting = setting;
			TouchBegin += OnTouchBegin;
			RemovedFromStage += OnRemovedFromStage;
		}

		public ScrollableListView(IListStrategy strategy, Type itemType, Flash.Geom.Rectangle listBounds, Flash.Geom.Rectangle? viewBounds = null,
			float itemScale = 1, int indexIncrement = 1, float rowSpacing = 0, float columnSpacing = 0, bool looped = false,
			float toNearestMultiplier = 0.1f, float valueToValueMultiplier = 0.1f, float throwMultiplier = 0.75f, float elasticBoundsDistance = 20f)
			: this(new ListSettings(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, rowSpacing, columnSpacing, looped,
				toNearestMultiplier, valueToValueMultiplier, throwMultiplier, elasticBoundsDistance))
		{
		}

		public ScrollableListView(ListStrategies strategy, Type itemType, Flash.Geom.Rectangle listBounds, Flash.Geom.Rectangle? viewBounds = null,
			float itemScale = 1, int indexIncrement = 1, float rowSpacing = 0, float columnSpacing = 0, bool looped = false,
			float toNearestMultiplier = 0.1f, float valueToValueMultiplier = 0.1f, float throwMultiplier = 0.75f, float elasticBoundsDistance = 20f)
			: this(CreateStrategy(strategy), itemType, listBounds, viewBounds, itemScale, indexIncrement, rowSpacing, columnSpacing, looped,
				toNearestMultiplier, valueToValueMultiplier, throwMultiplier, elasticBoundsDistance)
		{
		}

		private static IListStrategy CreateStrategy(ListStrategies strategy)
		{
			switch (strategy)
			{
				case ListStrategies.TopAligned: return new TopAlignedList();
				case ListStrategies.HorizontalCentered: return new HorizontalCenteredList();
				default: return new LeftAlignedList();
			}
		}

		protected int ConvertToDataIndex(int index)
		{
			return DataIndex(index);
		}

		protected int DataIndex(int index)
		{
			if (!Setting.Looped || ItemCount <= 0)
			{
				return index;
			}
			return ((index % ItemCount) + ItemCount) % ItemCount;
		}

		private bool HasIndex(int index)
		{
			return ItemCount > 0 && (Setting.Looped || (index >= 0 && index < ItemCount));
		}

		public override void DisplayList()
		{
			DisplayList(0);
		}

		/// <summary>
		/// Rebuilds the displayed items with the line of the given index on the main position.
		/// </summary>
		public void DisplayList(int index)
		{
			StopThrowEffect();
			StopToNearest();
			StopAnimateToValue();
			while (items.Count > 0)
			{
				RemoveDisplayItem(items.Count - 1);
			}

			Strategy.SetItemsHolder(holder);
			Strategy.SetListSetting(Setting);
			Strategy.SetItemCount(ItemCount);
			if (ItemCount <= 0)
			{
				return;
			}

			int increments = Math.Max(1, Setting.IndexIncrements);
			if (!Setting.Looped)
			{
				index = Math.Max(0, Math.Min(index, ItemCount - 1));
			}
			index -= ((index % increments) + increments) % increments;
			firstVisibleIndex = index;
			if (!AddBack(index))
			{
				return;
			}
			Fill();

			// An index near the end leaves the list past its end; it is brought back at once.
			if (Strategy.OutOfBoundsAtFront() || Strategy.OutOfBoundsAtBack())
			{
				Scroll(Strategy.GetNearestPos(), false);
			}
			SetMainIndex(index);
			ApplyItemDistance();
		}

		public DisplayObject[] GetAllDisplayItems()
		{
			return GetDisplayedItems();
		}

		public override int GetItemIndex(DisplayObject item)
		{
			int position = items.IndexOf(item);
			return position < 0 ? -1 : DataIndex(firstVisibleIndex + position);
		}

		public override DisplayObject GetItemByDataIndex(int index)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (DataIndex(firstVisibleIndex + i) == index)
				{
					return items[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Scrolls the items; at the ends the move stops, up to the elastic distance past them.
		/// </summary>
		public virtual void MoveItemsBy(Vector2 deltaPos)
		{
			Scroll(deltaPos, Setting.UseElasticBounds);
		}

		private void Scroll(Vector2 deltaPos, bool elastic)
		{
			if (items.Count == 0)
			{
				return;
			}
			Strategy.Move(deltaPos, firstVisibleIndex, mainIndex, elastic, out int newMainIndex);
			Fill();
			SetMainIndex(newMainIndex);
			ApplyItemDistance();
		}

		private void SetMainIndex(int index)
		{
			if (index == mainIndex)
			{
				return;
			}
			int previous = DataIndex(mainIndex);
			mainIndex = index;
			IndexChanged?.Invoke(this, new ListViewIndexEventArgs(DataIndex(index), previous));
		}

		private void ApplyItemDistance()
		{
			if (ItemDistance == null)
			{
				return;
			}
			foreach (var item in items)
			{
				ItemDistance(item, Strategy.GetItemDistance(item));
			}
		}

		#region Items in view

		/// <summary>
		/// Frees the items that left the view, then adds items at both ends while there is room.
		/// An item without size could never fill the view, so it ends the filling.
		/// </summary>
		private void Fill()
		{
			while (items.Count > 1 && Strategy.CanRemoveItemsFromFront())
			{
				RemoveDisplayItem(0);
				firstVisibleIndex++;
			}
			while (items.Count > 1 && Strategy.CanRemoveItemsFromBack())
			{
				RemoveDisplayItem(items.Count - 1);
			}

			while (Strategy.CanAddItemsToBack() && HasIndex(firstVisibleIndex + items.Count))
			{
				if (!AddBack(firstVisibleIndex + items.Count))
				{
					break;
				}
			}
			while (Strategy.CanAddItemsToFront() && HasIndex(firstVisibleIndex - 1))
			{
				if (!AddFront(firstVisibleIndex - 1))
				{
					break;
				}
				firstVisibleIndex--;
			}
		}

		/// <summary>
		/// The item from CreateItemFunction goes through the ItemData handlers, which may supply
		/// it themselves when the function gives none.
		/// </summary>
		private DisplayObject CreateItem(int dataIndex)
		{
			DisplayObject item = SetItem(CreateItemFunction?.Invoke(dataIndex), dataIndex);
			if (item == null)
			{
				return null;
			}
			if (item is InteractiveObject io)
			{
				io.TouchEnd -= OnItemTouchEnd;
				io.TouchTap -= OnItemTap;
				io.TouchHold -= OnItemHold;
				io.TouchEnd += OnItemTouchEnd;
				io.TouchTap += OnItemTap;
				io.TouchHold += OnItemHold;
			}
			if (item.Parent != holder)
			{
				holder.AddChild(item);
			}
			item.CanSave = false;
			return item;
		}

		/// <summary>
		/// Shows the item of the given list index at the back (addToEnd) or the front of the
		/// displayed items.
		/// </summary>
		protected virtual DisplayObject AddDisplayItem(int index, bool addToEnd)
		{
			DisplayObject item = CreateItem(DataIndex(index));
			if (item == null)
			{
				return null;
			}
			holder.SetChildIndex(item, addToEnd ? holder.NumChildren - 1 : 0);
			AddItem(item, addToEnd ? items.Count : 0);
			if (addToEnd)
			{
				Strategy.PlaceItemBack(item, index);
			}
			else
			{
				Strategy.PlaceItemFront(item, index);
			}
			return item;
		}

		/// <summary>
		/// Frees the displayed item at the given position among the displayed items.
		/// </summary>
		protected virtual void RemoveDisplayItem(int index)
		{
			RemoveItem(items[index], DataIndex(firstVisibleIndex + index));
		}

		private bool AddBack(int index)
		{
			DisplayObject item = AddDisplayItem(index, true);
			return item != null && (item.LocalBounds.Width > 0 || item.LocalBounds.Height > 0);
		}

		private bool AddFront(int index)
		{
			DisplayObject item = AddDisplayItem(index, false);
			return item != null && (item.LocalBounds.Width > 0 || item.LocalBounds.Height > 0);
		}

		#endregion

		#region Dragging, throw and settling

		private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
		{
			if (dragging || IsLocked || Stage == null)
			{
				return;
			}
			dragging = true;
			dragTouchID = touchEvent.TouchID;
			lastStagePos = touchEvent.StagePos;
			lastDelta = Vector2.Zero;
			StopThrowEffect();
			StopToNearest();
			StopAnimateToValue();
			// Followed on the stage, so the drag goes on when the finger leaves the list.
			Stage.CaptureTouchMove += OnStageTouchMove;
			Stage.CaptureTouchEnd += OnStageTouchEnd;
		}

		private Vector2 StageToHolder(Vector2 stagePos)
		{
			return holder.GlobalToLocal(Stage.LocalToGlobal(stagePos));
		}

		private void OnStageTouchMove(object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != dragTouchID)
			{
				return;
			}
			lastDelta = StageToHolder(touchEvent.StagePos) - StageToHolder(lastStagePos);
			lastStagePos = touchEvent.StagePos;
			MoveItemsBy(lastDelta);
		}

		private void OnStageTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != dragTouchID)
			{
				return;
			}
			EndDrag();
			throwDistance = Strategy.GetThrowPos(lastDelta, out throwUpdates);
			throwStep = 0;
			toNearest = true;
			lastRest = float.MaxValue;
			UpdateTicking();
		}

		private void EndDrag()
		{
			if (!dragging)
			{
				return;
			}
			dragging = false;
			Stage.CaptureTouchMove -= OnStageTouchMove;
			Stage.CaptureTouchEnd -= OnStageTouchEnd;
			StopDrag?.Invoke(this, EventArgs.Empty);
		}

		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			EndDrag();
			StopThrowEffect();
			StopToNearest();
			StopAnimateToValue();
		}

		/// <summary>
		/// True while the first item sits at the start of the view.
		/// </summary>
		public bool AtBeginning => Strategy.AtBeginning(firstVisibleIndex);

		/// <summary>
		/// True while the last item sits at the end of the view.
		/// </summary>
		public bool AtEnd
		{
			get
			{
				float offsetX, offsetY;
				return Strategy.AtEnd(firstVisibleIndex, out offsetX, out offsetY);
			}
		}

		/// <summary>
		/// Clips the list to its view bounds, so items scrolled out of the view are not drawn.
		/// </summary>
		public void AddMask()
		{
			AddMask(Setting.ViewBounds);
		}

		public void AddMask(Flash.Geom.Rectangle bounds)
		{
			var mask = new Sprites.RectangleSprite(bounds);
			AddChild(mask);
			Mask = mask;
		}

		public void StopThrowEffect()
		{
			throwUpdates = 0;
			UpdateTicking();
		}

		public void StopToNearest()
		{
			toNearest = false;
			UpdateTicking();
		}

		/// <summary>
		/// Settles the list with the nearest item on the main position.
		/// </summary>
		public void StartToNearest()
		{
			toNearest = true;
			lastRest = float.MaxValue;
			UpdateTicking();
		}

		public void StopAnimateToValue()
		{
			toValue = false;
			UpdateTicking();
		}

		private void UpdateTicking()
		{
			bool needed = throwUpdates > 0 || toNearest || toValue;
			if (needed && !ticking)
			{
				Ticker.Instance.Tick += OnTick;
			}
			else if (!needed && ticking)
			{
				Ticker.Instance.Tick -= OnTick;
			}
			ticking = needed;
		}

		/// <summary>
		/// A throw moves by throwDistance * (1 - m) * m^k at its step k, which adds up to the whole
		/// distance; settling then moves a ToNearestMultiplier share of the way on each tick.
		/// </summary>
		private void OnTick(object sender, EventArgs e)
		{
			if (throwUpdates > 0)
			{
				float m = Setting.ThrowMultiplier;
				MoveItemsBy(throwDistance * ((1f - m) * (float)Math.Pow(m, throwStep)));
				throwStep++;
				if (throwStep >= throwUpdates || Strategy.OutOfBoundsAtFront() || Strategy.OutOfBoundsAtBack())
				{
					throwUpdates = 0;
				}
			}
			else if (toValue)
			{
				// Ends like settling: under half a pixel left, or the rest stops shrinking.
				Vector2 rest = Strategy.GetValueToValuePos(valueTarget);
				if (rest.Length < 0.5f || Setting.ValueToValueMultiplier <= 0f || Setting.ValueToValueMultiplier >= 1f || rest.Length >= lastRest)
				{
					MoveItemsBy(rest);
					toValue = false;
					lastRest = float.MaxValue;
				}
				else
				{
					MoveItemsBy(rest * Setting.ValueToValueMultiplier);
					lastRest = rest.Length;
				}
			}
			else if (toNearest)
			{
				// Settling ends once the rest is under half a pixel, or when it stops shrinking
				// because the ends hold the items back.
				Vector2 rest = Strategy.GetNearestPos();
				if (rest.Length < 0.5f || Setting.ToNearestMultiplier <= 0f || Setting.ToNearestMultiplier >= 1f || rest.Length >= lastRest)
				{
					MoveItemsBy(rest);
					toNearest = false;
				}
				else
				{
					MoveItemsBy(rest * Setting.ToNearestMultiplier);
				}
				lastRest = rest.Length;
			}
			UpdateTicking();
		}

		#endregion
	}
}
