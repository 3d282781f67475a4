/*
 * Holds the configuration handed to a list control: its strategy, item type, bounds, spacing, item
 * scale, tuning multipliers, index step and looping flag, with defaults filled in by the
 * constructor.
 */
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Controls.List;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show these settings as expandable
    /// sub-properties of the control that owns them.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ListSettings
    {
        public IListStrategy Strategy { get; set; }
		public Type ItemType { get; set; }
        public Rectangle ViewBounds { get; set; }

        public Rectangle ListBounds { get; set; }
        
        public float ColumnSpacing { get; set; }
	    public float ElasticBoundsDistance { get; set; }
        
        public float ItemScale { get; set; }
        public float RowSpacing { get; set; }

        public float ToNearestMultiplier { get; set; }
        public float ValueToValueMultiplier { get; set; }
        public float ThrowMultiplier { get; set; }
        public int IndexIncrements { get; set; }
        
        public bool Looped { get; set; }
	    /// <summary>
	    /// Computed only in the constructor, so later changes to Looped or ElasticBoundsDistance
	    /// through their setters do not update it.
	    /// </summary>
	    public bool UseElasticBounds { get; private set; }

        public ListSettings(
			IListStrategy strategy,
			Type itemType,	         
			Rectangle listBounds,
            Rectangle? viewBounds = null,
            float itemScale = 1.0f,		
	        int indexIncrement = 1,
			float rowSpacing = 0.0f,
            float columnSpacing = 0.0f,
            bool looped = false,
            float toNearestMultiplier = 0.1f,   
            float valueToValueMultiplier = 0.1f,  
            float throwMultiplier = 0.75f,
            float elasticBoundsDistance = 20.0f)
        {
            Strategy = strategy;
            ItemType = itemType;
            ListBounds = listBounds;
            // When no view bounds are given, the view covers exactly the list bounds.
            ViewBounds = viewBounds ?? listBounds;
            ItemScale = itemScale;
            // A zero or negative step is forced to 1, so 0 and -3 both become 1.
            IndexIncrements = indexIncrement > 0 ? indexIncrement : 1;
            RowSpacing = rowSpacing;
            ColumnSpacing = columnSpacing;
            Looped = looped;
            ToNearestMultiplier = toNearestMultiplier;
            ValueToValueMultiplier = valueToValueMultiplier;
            ThrowMultiplier = throwMultiplier;
            ElasticBoundsDistance = elasticBoundsDistance;
            // Elastic bounds apply only to a non-looped list with a positive distance: the
            // defaults (20, not looped) give true, and looped always gives false.
            UseElasticBounds = elasticBoundsDistance > 0.0f && !looped;
        }
    }
}
