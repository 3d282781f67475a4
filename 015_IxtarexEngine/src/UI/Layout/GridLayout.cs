using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Ixtarex.Engine.UI.Layout
{
    /// <summary>
    /// Arranges the objects to align into fixed-size cells, filling rows left to right (Horizontal)
    /// or columns top to bottom (Vertical), and aligns each object inside its cell with the
    /// layout's anchors.
    /// </summary>
    public class GridLayout : UILayout
    {
        /// <summary>
        /// Layout orientation.
        /// </summary>
        public enum GridLayoutOrientation
        {
            Horizontal,

            Vertical
        }

        /// <summary>
        /// Each setter below returns early on an unchanged value, so assigning the same value never
        /// triggers a relayout.
        /// </summary>
        private GridLayoutOrientation orientation;
        private float cellWidth;
        private float cellHeight;

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        /// <value>
        /// The orientarion.
        /// </value>
        public GridLayoutOrientation Orientation
        {
            get { return orientation; }
            set
            {
                if (orientation == value)
                    return;

                orientation = value;
                TryUpdateLayout();
            }
        }

        /// <summary>
        /// Gets or sets the width of the cell.
        /// </summary>
        /// <value>
        /// The width of the cell.
        /// </value>
        /// <remarks>If the value is lower or equal to 1, it is used as the percentage relative to the layout's container width.</remarks>
        public float CellWidth
        {
            get { return cellWidth; }
            set
            {
                // A value of 1 or less is read as a fraction of the reference width, so 1 means a
                // full-width cell, not a one-unit cell.
                if (cellWidth == value)
                    return;

                cellWidth = value;
                TryUpdateLayout();
            }
        }

        /// <summary>
        /// Gets or sets the height of the cell.
        /// </summary>
        /// <value>
        /// The height of the cell.
        /// </value>
        /// <remarks>If the value is lower or equal to 1, it is used as the percentage relative to the layout's container height.</remarks>
        public float CellHeight
        {
            get { return cellHeight; }
            set
            {
                if (cellHeight == value)
                    return;

                cellHeight = value;
                TryUpdateLayout();
            }
        }

        /// <summary>
        /// Horizontal spacing between the objects.
        /// </summary>
        /// <value>
        /// The horizontal spacing.
        /// </value>
        [Browsable(false)]
        public override float HSpacing
        {
            get
            {
                return base.HSpacing;
            }

            set
            {
                base.HSpacing = value;
            }
        }

        /// <summary>
        /// Vertal spacing between the objects.
        /// </summary>
        /// <value>
        /// The vertical spacing.
        /// </value>
        [Browsable(false)]
        public override float VSpacing
        {
            get { return base.VSpacing; }
            set { base.VSpacing = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to automatically set the horizontal spacing.
        /// </summary>
        /// <value>
        /// True to enable automatic horizontal spacing, false if not.
        /// </value>
        [Browsable(false)]
        public override bool AutoHSpacing
        {
            get { return base.AutoHSpacing; }
            set { base.AutoHSpacing = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to automatically set the vertical spacing.
        /// </summary>
        /// <value>
        /// True to enable automatic vertical spacing, false if not.
        /// </value>
        [Browsable(false)]
        public override bool AutoVSpacing
        {
            get { return base.AutoVSpacing; }
            set { base.AutoVSpacing = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridLayout"/> class.
        /// </summary>
        public GridLayout()
        {
            // Grid cells are filled from the top-left corner, so objects default to the top-left
            // of their cell.
            VAnchor = VerticalAnchor.Top;
            HAnchor = HorizontalAnchor.Left;
        }

        /// <summary>
        /// Defines the update layout method.
        /// </summary>
        public override void UpdateLayout()
        {
            base.UpdateLayout();

            if (Container == null)
                return;

            IEnumerable<DisplayObject> objects = GetObjectsToAlign();
            Rectangle referenceBounds = GetReferenceBounds(Container);

            // Reference bounds that are not valid cannot produce cell sizes, so the layout throws
            // instead of placing objects.
            if (!referenceBounds.IsValid)
            {
                throw new Exception("Invalid reference bounds in GridLayout, exiting UpdateLayout()");
            }

            int row = 0;
            int column = 0;
            int i = 0;
            float cellWidth = CellWidth;
            float cellHeight = CellHeight;

            // Fractional cell sizes become absolute here: with CellWidth 0.25 and a reference
            // width of 800, each cell is 200 wide, giving 4 columns.
            if (cellWidth <= 1) cellWidth *= referenceBounds.Width;
            if (cellHeight <= 1) cellHeight *= referenceBounds.Height;

            int maxColumns = (int)Math.Floor(referenceBounds.Width / cellWidth);
            int maxRows = (int)Math.Floor(referenceBounds.Height / cellHeight);

            // At least one row and one column are kept, so a cell larger than the container still
            // yields a single-column or single-row grid instead of a division by zero in the
            // modulo below.
            maxColumns = Math.Max(1, maxColumns);
            maxRows = Math.Max(1, maxRows);

            var alignmentBounds = new Rectangle();
            foreach (DisplayObject obj in objects)
            {
                // Vertical fills down a column first: with maxRows 3, item index 4 lands at row 1,
                // column 1. Only the limit along the fill direction is applied; the other axis
                // keeps growing past the container.
                if (Orientation == GridLayoutOrientation.Vertical)
                {
                    row = i % maxRows;
                    column = (int)Math.Floor((float)i / maxRows);
                }
                else
                {
                    column = i % maxColumns;
                    row = (int)Math.Floor((float)i / maxColumns);
                }

                // Cell positions start at zero and are not offset by referenceBounds.X or Y.
                alignmentBounds.X = column * cellWidth;
                alignmentBounds.Y = row * cellHeight;
                alignmentBounds.Width = cellWidth;
                alignmentBounds.Height = cellHeight;

                // One rectangle is reused for every object, so Align is expected to read the
                // bounds without keeping a reference to them.
                Align(obj, alignmentBounds, VAnchor, HAnchor);
                ++i;
            }
        }
    }
}
