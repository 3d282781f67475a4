/*
 * Extends Textfield with localization, value-change notification and anchor-based layout. Text can
 * come from StringID through the stage's localization service, and RefreshText runs again on stage
 * entry and on each language change. Each Text or HtmlText assignment can copy the measured
 * TextBounds into AnchorBounds, and it raises ValueChange when the value differs. Property changes
 * call TryUpdateLayout, which, unless layout is suspended, folds the legacy paddings into Padding
 * and runs the shared layout between the LayoutBegin and LayoutEnd events.
 */
using System;
using System.ComponentModel;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Controls
{
	using Flash.Display;
	using Flash.Geom;
	using Flash.Text;
	using Layout;

	[UIControl("TextField(Advanced)")]
	public class Textended : Textfield, ILocalized, IValueProvider, IValueProvider<string>, ILayoutable
	{
		private HorizontalAnchor hAnchor;
		private VerticalAnchor vAnchor;
		private float hPadding;
		private float vPadding;
		private Borders padding;

		/// <summary>
		/// Every instance that starts without a stylesheet shares this one, and replacing it
		/// affects only instances constructed afterwards.
		/// </summary>
		private static StyleSheet stylesheet = new StyleSheet();

		public static StyleSheet DefaultStyleSheet
		{
			get
			{
				return stylesheet;
			}
			set
			{
				stylesheet = value;
			}
		}

		public static AntiSpillType DefaultAntiSpill { get; set; }

		[Category("Anchor")]
		public AnchorReference AnchorReference 
		{
			get { return anchorReference; }
			set
			{
				if (anchorReference != value)
				{
					anchorReference = value;
					TryUpdateLayout();
				}
			}
		}

		[Category("Anchor")]
		public HorizontalAnchor HAnchor
		{
			get { return hAnchor; }
			set
			{
				if (hAnchor != value)
				{
					hAnchor = value;
					TryUpdateLayout();
				}
			}
		}

		[Category("Anchor")]
		public VerticalAnchor VAnchor
		{
			get { return vAnchor; }
			set
			{
				if (vAnchor != value)
				{
					vAnchor = value;
					TryUpdateLayout();
				}
			}
		}

		[Category("Anchor")]
		[Browsable(false)]
		[Obsolete("Use Padding")]
		public float HPadding
		{
			get
			{
				// A zero field falls back to the average of the left and right Padding, so 4 and 6
				// give 5.
				if (hPadding == 0.0f)
				{
					return (Padding.Left + Padding.Right) / 2.0f;
				}
				return hPadding;
			}
			set
			{
				hPadding = value;
				TryUpdateLayout();
			}
		}

		[Category("Anchor")]
		[Obsolete("Use Padding")]
		[Browsable(false)]
		public float VPadding
		{
			get
			{
				if (vPadding == 0.0f)
				{
					return (Padding.Top + Padding.Bottom) / 2.0f;
				}
				return vPadding;
			}
			set
			{
				vPadding = value;
				TryUpdateLayout();
			}
		}

		[Category("Anchor")]
		public Borders Padding
		{
			get { return padding; }
			set
			{
				padding = value;
				TryUpdateLayout();
			}
		}

		[Category("Anchor")]
		public Rectangle AnchorBounds
		{
			get { return anchorBounds; }
			set
			{
				if (anchorBounds != value)
				{
					anchorBounds = value;
					TryUpdateLayout();
				}
			}
		}

		protected bool CanDispatchLayoutEvents { get; set; } = true;

		private string cssClass = "default";

		protected bool IsLayoutSuspended { get; private set; }

		public Rectangle TextBounds
		{
			get
			{
				var line = GetLineMetrics(0);
				var rect = new Rectangle(line.X, line.Y, line.Width, line.Height);

				for (int i = 1; i < NumLines; ++i)
				{
					line = GetLineMetrics(i);
					rect.X = Math.Min(rect.X, line.X);
					rect.Width = Math.Max(rect.Width, line.Width);
					rect.Height = Math.Max(rect.Height, line.Y + line.Height);
				}

				var firstChar = GetCharBoundaries(0);
				rect.Y = Math.Min(rect.Y, firstChar.Y);

				rect = GlobalToLocal(LocalToGlobal(rect));

				return rect;
			}
		}
		public string CssClass
		{
			get
			{
				return cssClass;
			}
			set
			{
				cssClass = value;
				ApplyStyle();
			}
		}

		public bool SyncAnchorBoundsWithTextBounds { get; set; } = true;

		public Textended()
		{
			// The class defaults replace only an unset stylesheet or an unset anti-spill value.
			if (StyleSheet == null)
			{
				StyleSheet = DefaultStyleSheet;
				ApplyStyle();
			}
			if (AntiSpillType == AntiSpillType.None)
			{
				AntiSpillType = DefaultAntiSpill;
			}
			AddedToStage += AddedToStageHandler;
			RemovedFromStage += RemovedFromStageHandler;
		}

		private void ApplyStyle()
		{
			if (StyleSheet != null)
			{
				// A style with FontSize 0 is skipped, which leaves the current TextFormat
				// unchanged.
				var txt = StyleSheet.GetStyle(cssClass);
				if (txt.FontSize != 0)
				{
					TextFormat = txt;
				}
			}
		}

		private void AddedToStageHandler(object sender, EventArgs e)
		{
			// Layout follows the LayoutEnd of the nearest layoutable parent, or follows stage
			// resizes when there is no such parent.
			var parentLayout = GetParentOfType(typeof(ILayoutable)) as ILayoutable;
			if (parentLayout != null)
			{
				// Removing before adding keeps a single subscription when the control is added to
				// the stage more than once.
				parentLayout.LayoutEnd -= OnNeedUpdateLayout;
				parentLayout.LayoutEnd += OnNeedUpdateLayout;
			}
			else
			{
				Stage.StageResized -= OnNeedUpdateLayout;
				Stage.StageResized += OnNeedUpdateLayout;
			}

			if (Stage.World?.GetLocalization() != null)
			{
				Stage.World.GetLocalization().LanguageChanged += LanguageChangedHandler;
			}
			RefreshText();
			TryUpdateLayout();
		}

		private void RemovedFromStageHandler(object sender, EventArgs e)
		{
			var parentLayout = GetParentOfType(typeof(ILayoutable)) as ILayoutable;
			if (parentLayout != null)
			{
				parentLayout.LayoutEnd -= OnNeedUpdateLayout;
			}
			// This is unsubscribed whether or not a parent was found, so either subscription made
			// on entry is dropped.
			Stage.StageResized -= OnNeedUpdateLayout;

			if (Stage.World?.GetLocalization() != null)
			{
				Stage.World.GetLocalization().LanguageChanged -= LanguageChangedHandler;
			}
		}

		private void OnNeedUpdateLayout(object sender, EventArgs e)
		{
			TryUpdateLayout();
		}

		protected virtual void LanguageChangedHandler(Culture? from, Culture to)
		{
			RefreshText();
		}

		protected void TriggerChange<T>(T previousValue, T newValue, bool force = false)
		{
			// Compared with the static Equals, so null values on either side are handled.
			if (Equals(newValue, previousValue) && !force)
			{
				return;
			}
			// The event names its source by ValueID, or by Name when ValueID is null.
			ValueChange?.Invoke(this, new ValueChangeEventArgs<T>(ValueID ?? Name, previousValue, newValue));
		}

		public override string Text
		{
			get { return base.Text; }
			set
			{
				var previousText = base.Text;
				base.Text = value;
				if (SyncAnchorBoundsWithTextBounds) {
					// Assigning AnchorBounds triggers a layout only when the new bounds differ
					// from the old ones.
					AnchorBounds = TextBounds;
				}
				TriggerChange<String>(previousText, value);
			}
		}

		public string HtmlText
		{
			get { return base.HtmlText; }
			set
			{
				var previousText = HtmlText;
				base.HtmlText = value;
				if (SyncAnchorBoundsWithTextBounds) {
					AnchorBounds = TextBounds;
				}
				TriggerChange<String>(previousText, value);
			}
		}

		private string stringID;
		public string StringID
		{
			get
			{
				return stringID;
			}
			set
			{
				stringID = value;
				RefreshText();
			}
		}

		public virtual void RefreshText()
		{
			// With a StringID on stage, the localized HTML replaces the text. Otherwise the
			// current HtmlText or Text is assigned back to itself, which runs the anchor sync
			// again but raises no ValueChange because the value is equal.
			if (StringID != null && Stage != null)
			{
				if (Stage.World?.GetLocalization() != null) {
					HtmlText = Stage.World.GetLocalization().FormatString(new LocId(StringID), true);
				}
				else
				{
					// Without a localization service, the StringID itself is shown as plain text.
					Text = StringID;
				}
			}
			else if (HtmlText != null)
			{
				HtmlText = HtmlText;
			}
			else if (Text != null)
			{
				Text = Text;
			}
			else
			{
				Text = "";
			}
		}

		#region IValueProvider
		public string ValueID { get; set; }

		[Browsable(false)]
		public string Value {
			get { return HtmlText; }
			set { HtmlText = value; }
		}


		object IValueProvider.Value
		{
			get { return ControlValue; }
			set { ControlValue = value; }
		}

		protected virtual object ControlValue {
			get { return Value; }
			// A value that is not a string makes this cast throw, while null passes through.
			set { Value = (string)value; }
		}

		public event ValueChangeDelegate ValueChange;
		#endregion

		#region ILayoutable
		private AnchorReference anchorReference = AnchorReference.Viewport;
		private Rectangle anchorBounds = Rectangle.Invalid;

		/// <summary>
		/// Writes the fields directly, so the legacy padding is converted into Padding on the next
		/// UpdateLayout.
		/// </summary>
		public void Anchor(HorizontalAnchor anchor, float padding = 0.0f)
		{
			hAnchor = anchor;
			hPadding = padding;
			TryUpdateLayout();
		}

		public void Anchor(VerticalAnchor anchor, float padding = 0.0f)
		{
			vAnchor = anchor;
			vPadding = padding;
			TryUpdateLayout();
		}

		public void SetAnchors(VerticalAnchor vAnchor = VerticalAnchor.None, float vPadding = 0.0f, HorizontalAnchor hAnchor = HorizontalAnchor.None, float hPadding = 0.0f)
		{
			this.vAnchor = vAnchor;
			this.vPadding = vPadding;
			this.hAnchor = hAnchor;
			this.hPadding = hPadding;
			TryUpdateLayout();
		}

		public void SuspendLayout()
		{
			IsLayoutSuspended = true;
		}

		public void ResumeLayout()
		{
			// Clearing the flag does not run a layout, so changes made while suspended apply on
			// the next TryUpdateLayout.
			IsLayoutSuspended = false;
		}

		public bool TryUpdateLayout()
		{
			if (IsLayoutSuspended)
			{
				return false;
			}
			UpdateLayout();
			return true;
		}

		public virtual void UpdateLayout()
		{
			if (Stage == null)
			{
				return;
			}
			// Each legacy padding is folded into Padding once and then zeroed, so a later layout
			// does not convert it again. A padding set without its anchor stays pending.
			if ((vPadding != 0f) && (VAnchor != VerticalAnchor.None))
			{
				padding = this.ConvertPadding(0, vPadding);
				vPadding = 0f;
			}
			if ((hPadding != 0f) && (HAnchor != HorizontalAnchor.None))
			{
				// This starts from the Padding that the step above has just set and changes only
				// the left and right sides, so both legacy values are kept.
				padding = this.ConvertPadding(hPadding, 0);
				hPadding = 0f;
			}
			// Subclasses can clear CanDispatchLayoutEvents to run the layout without notifying any
			// listeners.
			if (CanDispatchLayoutEvents)
			{
				LayoutBegin?.Invoke(this, EventArgs.Empty);
			}
			LayoutExtensions.UpdateLayout(this);
			if (CanDispatchLayoutEvents)
			{
				LayoutEnd?.Invoke(this, EventArgs.Empty);
			}
		}

		public event LayoutBeginDelegate LayoutBegin;
		public event LayoutEndDelegate LayoutEnd;
		#endregion

		public void SetInitValue(string value)
		{
			// This goes through the HtmlText setter, so ValueChange fires if the text differs.
			this.HtmlText = value;
			if (SyncAnchorBoundsWithTextBounds)
			{
				this.AnchorBounds = TextBounds;
			}
		}
	}
}
