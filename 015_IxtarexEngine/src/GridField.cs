/*
 * Stores a sparse 2D grid over any integer coordinates as one dense row-major array covering the
 * bounding box of its cells. Writes outside the box grow it through Reserve and Resize. Writes on
 * an edge call Trim, which shrinks the box past all-default edge rows and columns. Between
 * BeginUpdate and EndUpdate, default values still grow the box and trimming waits. Changed and
 * BoundsChanged are held as flags until EndUpdate. With SizeLocked, writes neither grow nor trim
 * the box.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public class GridField<T> : IEnumerable<T>
	{
		private int minX;
		private int minY;
		private int maxX;
		private int maxY;
		/// <summary>
		/// Bounds are inclusive and stride is the width. Cell (x, y) sits at (x - minX) + (y -
		/// minY) * stride; for example, minX -2, minY 3 and stride 5 put (0, 4) at index 7.
		/// </summary>
		private int stride;

		private bool updating;
		private bool boundsDirty;
		private bool valuesDirty;

		public event EventHandler Changed;
		public event EventHandler BoundsChanged;

		/// <summary>
		/// Null means empty: reads return default, and the next kept write allocates a 1x1 box.
		/// </summary>
		private T[] data;

		public bool SizeLocked { get; set;}

		public GridFieldBounds Bounds
		{
			get { return new GridFieldBounds { MinX = minX, MaxX = maxX, MinY = minY, MaxY = maxY }; }
		}

		/// <summary>
		/// Create a new copy of this grid field with cloned data
		/// </summary>
		/// <returns>Clone of this</returns>
		public GridField<T> Copy()
		{
			// Events, SizeLocked and batch state are not copied, and for a reference T the
			// elements themselves are shared.
			return new GridField<T>
			{
				data = (T[])this.data?.Clone(),
				minX = this.minX,
				minY = this.minY,
				maxX = this.maxX,
				maxY = this.maxY,
				stride = this.stride,
			};
		}

		public GridField()
		{
			data = null;
			minX = 0;
			minY = 0;
			maxX = 0;
			maxY = 0;
			stride = 0;
		}

		public T this[int x, int y]
		{
			get
			{
				// Reads outside the box return default and never grow it.
				if (data == null || x < minX || x > maxX || y < minY || y > maxY)
					return default(T);
				return data[(x - minX) + ((y - minY) * stride)];
			}
			set
			{
				if (data == null || x < minX || x > maxX || y < minY || y > maxY)
				{
					bool emptyValue = EqualityComparer<T>.Default.Equals(value, default(T));

					// Outside the box, a locked grid drops the write. Outside a batch, a default
					// value is also dropped, since it would only be trimmed away.
					if (SizeLocked || (emptyValue && (!updating)))
						return;

					Reserve(x, y);
				}

				// Writing the value already stored raises no event and skips trimming.
				if (EqualityComparer<T>.Default.Equals(data[(x - minX) + ((y - minY) * stride)], value))
					return;

				data[(x - minX) + (y - minY) * stride] = value;
				if (!updating && !SizeLocked)
				{
					// Only a write on an edge can leave an edge row or column empty, so only then
					// is Trim worth its scan.
					if (x == minX || x == maxX || y == minY || y == maxY)
						Trim();
				}
				OnChanged();
			}
		}

		public void Clear()
		{
			data = null;
			minX = 0;
			maxX = 0;
			minY = 0;
			maxY = 0;
			stride = 0;
			// The event fires in EndUpdate if a batch update is running, otherwise it is raised here.
			OnBoundsChanged();
		}

		private void Reserve(int x, int y)
		{
			var reserveBounds = new GridFieldBounds
			{
				MinX = x,
				MaxX = x,
				MinY = y,
				MaxY = y,
			};
			Reserve(reserveBounds);
		}

		public void Reserve(GridFieldBounds bounds)
		{
			// An empty grid allocates exactly the requested box. Otherwise the request is merged
			// with the current box, and Resize runs only if that grows it.
			if (data == null)
			{
				int desiredHeight = bounds.MaxY - bounds.MinY + 1;
				int desiredWidth = bounds.MaxX - bounds.MinX + 1;

				data = new T[desiredWidth * desiredHeight];
				minX = bounds.MinX;
				maxX = bounds.MaxX;
				minY = bounds.MinY;
				maxY = bounds.MaxY;
				stride = desiredWidth;
			}
			else
			{
				var desiredBounds = new GridFieldBounds
				{
					MinX = GameMath.Min(minX, bounds.MinX),
					MaxX = GameMath.Max(maxX, bounds.MaxX),
					MinY = GameMath.Min(minY, bounds.MinY),
					MaxY = GameMath.Max(maxY, bounds.MaxY),
				};

				var curBounds = Bounds;

				if (desiredBounds.MinX < curBounds.MinX
				    || desiredBounds.MaxX > curBounds.MaxX
				    || desiredBounds.MinY < curBounds.MinY
				    || desiredBounds.MaxY > curBounds.MaxY)
				{
					Resize(desiredBounds);
				}
			}
		}

		/// <summary>
		/// Resize can also shrink: cells in both boxes are copied, cells only in the new box start
		/// at default, and the rest are dropped.
		/// </summary>
		public void Resize(GridFieldBounds newBounds)
		{
			int newHeight = newBounds.MaxY - newBounds.MinY + 1;
			int newWidth = newBounds.MaxX - newBounds.MinX + 1;

			var oldLocalBounds = new GridFieldBounds
			{
				MinX = 0,
				MaxX = maxX - minX,
				MinY = 0,
				MaxY = maxY - minY,
			};
			var newLocalBounds = new GridFieldBounds
			{
				MinX = newBounds.MinX - minX,
				MaxX = newBounds.MaxX - minX,
				MinY = newBounds.MinY - minY,
				MaxY = newBounds.MaxY - minY,
			};

			var newData = new T[newHeight * newWidth];

			// Indices are local to the old minimum. For example, moving minX from 0 to -1 gives
			// offX = -1, so old column 0 lands at new column 1.
			int offX = newLocalBounds.MinX - oldLocalBounds.MinX;
			int offY = newLocalBounds.MinY - oldLocalBounds.MinY;

			int iStartX = GameMath.Max(oldLocalBounds.MinX, newLocalBounds.MinX);
			int iStartY = GameMath.Max(oldLocalBounds.MinY, newLocalBounds.MinY);
			int iEndX = GameMath.Min(oldLocalBounds.MaxX, newLocalBounds.MaxX);
			int iEndY = GameMath.Min(oldLocalBounds.MaxY, newLocalBounds.MaxY);

			for (int i = iStartX; i <= iEndX; ++i)
			{
				for (int j = iStartY; j <= iEndY; ++j)
				{
					newData[(i - offX) + ((j - offY) * newWidth)] = data[i + (j * stride)];
				}
			}

			data = newData;
			minX = newBounds.MinX;
			maxX = newBounds.MaxX;
			minY = newBounds.MinY;
			maxY = newBounds.MaxY;
			stride = newWidth;

			OnBoundsChanged();
		}

		public void Trim()
		{
			var currentBounds = Bounds;

			// Each edge moves inward while its row or column is all default but stops at one cell,
			// so an all-default grid keeps a 1x1 box instead of becoming empty.
			while (currentBounds.MinX < currentBounds.MaxX && IsEmptyColumn(currentBounds.MinX - minX))
				currentBounds.MinX++;
			while (currentBounds.MaxX > currentBounds.MinX && IsEmptyColumn(currentBounds.MaxX - minX))
				currentBounds.MaxX--;
			while (currentBounds.MinY < currentBounds.MaxY && IsEmptyRow(currentBounds.MinY - minY))
				currentBounds.MinY++;
			while (currentBounds.MaxY > currentBounds.MinY && IsEmptyRow(currentBounds.MaxY - minY))
				currentBounds.MaxY--;
			if (!currentBounds.Equals(Bounds))
				Resize(currentBounds);
		}

		/// <summary>
		/// Takes a local column index counted from minX; IsEmptyRow likewise takes a row counted
		/// from minY.
		/// </summary>
		private bool IsEmptyColumn(int x)
		{
			for (int i = 0; i <= maxY - minY; i++)
			{
				if (!EqualityComparer<T>.Default.Equals(data[x + (i * stride)], default(T)))
					return false;
			}
			return true;
		}

		private bool IsEmptyRow(int y)
		{
			for (int i = 0; i <= maxX - minX; i++)
			{
				if (!EqualityComparer<T>.Default.Equals(data[i + (y * stride)], default(T)))
					return false;
			}
			return true;
		}

		public void BeginUpdate()
		{
			updating = true;
		}

		/// <summary>
		/// One EndUpdate ends the batch however many BeginUpdate calls came before. It trims, then
		/// raises BoundsChanged (which also raises Changed), or only Changed.
		/// </summary>
		public void EndUpdate()
		{
			if (updating)
			{
				updating = false;
				if (!SizeLocked)
					Trim();
				if (boundsDirty)
					OnBoundsChanged();
				else if (valuesDirty)
					OnChanged();
				boundsDirty = false;
				valuesDirty = false;
			}
		}

		protected virtual void OnChanged()
		{
			if (updating)
				valuesDirty = true;
			else if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		protected virtual void OnBoundsChanged()
		{
			// In a batch the event is only recorded; outside one, listeners get BoundsChanged and
			// then Changed.
			if (updating)
			{
				boundsDirty = true;
			}
			else
			{
				if (BoundsChanged != null)
					BoundsChanged(this, EventArgs.Empty);
				OnChanged();
			}
		}

		#region IEnumerable
		public IEnumerator<T> GetEnumerator()
		{
			// Yields every cell in the box in row order, default cells included; an empty grid
			// yields nothing.
			if (data != null)
				return ((IEnumerable<T>)data).GetEnumerator();
			else
				return Enumerable.Empty<T>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
	}
}
