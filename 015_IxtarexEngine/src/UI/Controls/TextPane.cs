/*
 * Shows an array of HTML strings as a scrolling list, one Textfield per line. Setting Lines fixes
 * the item count, and the base list raises ItemData so that LineDataHandler fills each display
 * item from the array. While on stage, the pane listens to the shared Ticker and, when
 * AutoScrollSpeed is positive, moves the list upward on each tick.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Text;
using System;

namespace Ixtarex.Engine.UI.Controls
{
	using Flash.Geom;

	public class TextPane : ScrollableListView
	{
		private string[] lines;
		public string[] Lines
		{
			get
			{
				return lines;
			}
			set
			{
				lines = value;
				// A null array is not accepted here, because reading Length on it throws.
				ItemCount = lines.Length;
			}
		}

		public StyleSheet StyleSheet { get; set; }

		public TextFormat DefaultTextFormat { get; set; }

		public int LineSpacing { get; set; }

		private float autoScrollSpeed;
		public float AutoScrollSpeed
		{
			get
			{
				return autoScrollSpeed;
			}
			set
			{
				autoScrollSpeed = value;
			}
		}

		public TextPane(ListSettings setting) : base(setting)
		{
			ItemData += LineDataHandler;

			AddedToStage += AddedToStageHandler;
			RemovedFromStage += RemovedFromStageHandler;
		}

		private void AddedToStageHandler(object sender, EventArgs e)
		{
			Ticker.Instance.Tick += TimerHandler;
		}

		private void RemovedFromStageHandler(object sender, EventArgs e)
		{
			Ticker.Instance.Tick -= TimerHandler;
		}

		private void TimerHandler(object sender, EventArgs e)
		{
			if (autoScrollSpeed > 0f)
			{
				StopThrowEffect();
				StopToNearest();
				// The offset is speed times Dt/1000, negated. For example, speed 60 with Dt 50
				// moves the items by -3 on y.
				MoveItemsBy(new Vector2(0f, autoScrollSpeed * (Ticker.Instance.Dt / 1000f) * (-1f)));
			}
		}

		protected virtual void LineDataHandler(object sender, ListViewItemEventArgs e)
		{
			var line = (Textfield)e.DisplayItem;
			line.Name = "Line" + e.ItemIndex;
			line.Width = Setting.ViewBounds.Width;
			line.TextFormat = DefaultTextFormat;
			line.StyleSheet = StyleSheet;
			line.HtmlText = lines[e.ItemIndex];
			line.Height = line.TextHeight + LineSpacing;
			e.DisplayItem = line;
		}
    }
}
