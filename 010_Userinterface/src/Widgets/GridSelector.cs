/*
 * Lays out a list of T items as a fixed grid of T2 cells inside a ScrollingList, drawn over a
 * silver background. The grid is sized either from a wanted cell size, which gives a column count,
 * or from a given column count. The list requests cell contents through OnObjectSet, which passes
 * the matching item and its T2 cell to OnDataSet. Taps are passed on as indexes through
 * onObjectPicked. The caller's list is kept by reference, so after adding or removing items,
 * RefreshList must be called to resync the cell count.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using UserInterface.Controls;

namespace UserInterface.Widgets
{
    public abstract class GridSelector<T, T2> : ContainerControl where T2 : DisplayObject, new()
    {
        public delegate void OnObjectPickedArg(int index);

        public delegate void OnDataSetArg(GridSelector<T, T2> sender, T data, T2 displayObj);

        public OnObjectPickedArg onObjectPicked;

        public OnDataSetArg OnDataSet;

        protected List<T> _objects;

        private ScrollingList _list;

        private Sprite _bg;

        public float _cellSize { get; private set; }

        /// <summary>
        /// The optional setter is attached before Init runs, so it is already in place when Init
        /// sets the list's item count.
        /// </summary>
        public GridSelector(float width, float cellSize, float spacing, List<T> objects, OnDataSetArg dateSetter = null)
        {
            if (dateSetter != null)
            {
                this.OnDataSet += dateSetter;
            }
            Init(width, cellSize, spacing, objects);
        }

        public GridSelector(float width, float spacing, List<T> objects, int nbColumn, OnDataSetArg dateSetter = null)
        {
            if (dateSetter != null)
            {
                this.OnDataSet += dateSetter;
            }
            Init(width, spacing, objects, nbColumn);
        }

        /// <summary>
        /// Only the column count is kept from cellSize; the final cell size is computed again by
        /// the four-argument overload.
        /// </summary>
        protected void Init(float width, float cellSize, float spacing, List<T> objects)
        {
            // Example: width 500, cellSize 100, spacing 20 gives (int)(500/120) = 4 columns.
            // Rounding down, to at least one column, keeps the cells from overlapping.
            int nbColumn = GameMath.Max(1, (int)(width / (cellSize + spacing)));
            // Spacing is redistributed over nbColumn + 1 gaps, outer edges included: (500 - 400) /
            // 5 = 20 in the example above.
            spacing = (width - cellSize * nbColumn) / (nbColumn + 1);
            Init(width, spacing, objects, nbColumn);
        }

        /// <summary>
        /// nbColumn must be positive, since it divides both the row count and the cell width.
        /// </summary>
        protected void Init(float width, float spacing, List<T> objects, int nbColumn, bool setData = true)
        {
            this._objects = objects;
            // Rows are rounded up, so a partial last row still gets full height. An empty list
            // still gets one row.
            int nbLine = objects.Count > 0 ? (int)GameMath.Ceil((float)objects.Count / (float)nbColumn) : 1;
            // Example: width 500, spacing 20, 4 columns and 10 objects give 3 rows, a cell size of
            // (500 - 100) / 4 = 100 and a height of 100 * 3 + 20 * 4 = 380.
            _cellSize = (width - spacing * (nbColumn + 1)) / nbColumn;
            float inv = (_cellSize * nbLine + spacing * (nbLine + 1));
            AnchorBounds = new Rectangle(0.0f, 0.0f, width, inv);
            _bg = new Sprite();
            _bg.Graphics.BeginFill(Color32.Silver);
            _bg.Graphics.DrawRect(AnchorBounds);
            _bg.Graphics.EndFill();
            AddChild(_bg);

            GridLayout gridLayout = new GridLayout();
            gridLayout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            // The cell sizes are fractions of the list area, so the layout splits it evenly into
            // nbLine rows and nbColumn columns.
            gridLayout.CellHeight = 1.0f / (float)nbLine;
            gridLayout.CellWidth = 1.0f / (float)nbColumn;
            gridLayout.VSpacing = gridLayout.HSpacing = spacing;
            gridLayout.HAnchor = HorizontalAnchor.Stretch;
            gridLayout.VAnchor = VerticalAnchor.Stretch;

            // The list area is inset by one spacing on every side, so in the example it is 460 by
            // 340 at (20, 20).
            Rectangle listBounds = new Rectangle(spacing, spacing, width - 2.0f * spacing, inv - 2.0f * spacing);

            RectangleSprite rectangleSprite = new RectangleSprite(listBounds, Color32.White);
            // The rectangle is both the mask and a child of the list, and it ignores the mouse so
            // it does not catch taps meant for the cells.
            rectangleSprite.MouseEnabled = rectangleSprite.MouseChildren = false;
            _list = new ScrollingList(typeof(T2))
            {
                Layout = gridLayout,
                InnerBounds = listBounds,
                OuterBounds = listBounds,
                Mask = rectangleSprite,
            };
            _list.AddChild(rectangleSprite);
            _list.ItemData += OnObjectSet;
            _list.ItemTap += OnObjectSelected;
            AddChild(_list);
            // The item count is set only after both handlers are attached, so any item requests it
            // triggers already reach OnObjectSet.
            _list.ItemCount = this._objects.Count;
        }

        public void RefreshList()
        {
            _list.ItemCount = this._objects.Count;
        }

        private void OnObjectSet(object sender, ListViewItemEventArgs e)
        {
            // ElementAt indexes the shared list directly, so the list must not shrink below
            // ItemCount without RefreshList. A display item that is not a T2 reaches the setter as
            // null.
            OnDataSet?.Invoke(this, _objects.ElementAt(e.ItemIndex), e.DisplayItem as T2);
        }

        protected virtual void OnObjectSelected(object sender, ListViewItemEventArgs e)
        {
            onObjectPicked?.Invoke(e.ItemIndex);
        }
    }
}
