/*
 * Base class for UI controls: it keeps anchor and padding settings, raises a value-change event,
 * optionally manages named sprites, and re-runs layout whenever a layout setting changes. Setters
 * call TryUpdateLayout, which does nothing while layout is suspended and otherwise calls
 * UpdateLayout. UpdateLayout needs a Stage, converts any legacy single-value padding, then runs
 * LayoutExtensions.UpdateLayout between LayoutBegin and LayoutEnd. When added to the stage, a
 * control listens to LayoutEnd of an ILayoutable parent, or to StageResized if there is none, so
 * layout cascades down the tree. A SpritesManager is created only when a subclass supplies managed
 * sprite names.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Ixtarex.Engine.UI.Controls
{
	/// <summary>Base class for all UI controls.</summary>
	[FastAccessToken]
	public abstract class Control : MovieClip, IValueProvider, ILayoutable
	{
		/// <summary>
		/// These constants and two-way implicit conversions let code written against
		/// Control.HAnchorType.Left and similar names keep resolving to the HorizontalAnchor
		/// values.
		/// </summary>
		[Obsolete("Ixtarex.Engine.UI.Controls.Control.HAnchorType was moved to Ixtarex.Engine.UI.Layout.HorizontalAnchor")]
		public struct HAnchorType
		{
			public const HorizontalAnchor None = HorizontalAnchor.None;
			public const HorizontalAnchor Left = HorizontalAnchor.Left;
			public const HorizontalAnchor Center = HorizontalAnchor.Center;
			public const HorizontalAnchor Right = HorizontalAnchor.Right;
			public const HorizontalAnchor Stretch = HorizontalAnchor.Stretch;

			private HorizontalAnchor value;

			public static implicit operator HorizontalAnchor(HAnchorType v)  { return v.value; }
			public static implicit operator HAnchorType(HorizontalAnchor v) { return new HAnchorType { value = v }; }
		}

		[Obsolete("Ixtarex.Engine.UI.Controls.Control.VAnchorType was moved to Ixtarex.Engine.UI.Layout.VerticalAnchor")]
		public struct VAnchorType
		{
			public const VerticalAnchor None = VerticalAnchor.None;
			public const VerticalAnchor Top = VerticalAnchor.Top;
			public const VerticalAnchor Center = VerticalAnchor.Center;
			public const VerticalAnchor Bottom = VerticalAnchor.Bottom;
			public const VerticalAnchor Stretch = VerticalAnchor.Stretch;

			private VerticalAnchor value;

			public static implicit operator VerticalAnchor(VAnchorType v) { return v.value; }
			public static implicit operator VAnchorType(VerticalAnchor v) { return new VAnchorType { value = v }; }
		}

		[Obsolete("Ixtarex.Engine.UI.Controls.Control.AnchorReferenceType was moved to Ixtarex.Engine.UI.Layout.AnchorReference")]
		public struct AnchorReferenceType
		{
			public const AnchorReference Parent = AnchorReference.Parent;
			public const AnchorReference Viewport = AnchorReference.Viewport;
			public const AnchorReference ReferenceResolution = AnchorReference.ReferenceResolution;

			private AnchorReference value;

			public static implicit operator AnchorReference(AnchorReferenceType v) { return v.value; }
			public static implicit operator AnchorReferenceType(AnchorReference v) { return new AnchorReferenceType { value = v }; }
		}

		/// <summary>
		/// Stays null unless GetManagedSpritesNames returns at least one name, so every use goes
		/// through a null check.
		/// </summary>
		SpritesManager spritesManager;
		HorizontalAnchor hAnchor;
		VerticalAnchor vAnchor;
		/// <summary>
		/// Legacy single-value paddings. A nonzero value is pending until UpdateLayout folds it
		/// into padding and resets it to 0.
		/// </summary>
		float hPadding;
		float vPadding;
		Borders padding;

		public string ValueID { get; set; }

		public event ValueChangeDelegate ValueChange;

		/// <summary>
		/// Explicit interface member that forwards to ControlValue, so subclasses change what
		/// IValueProvider reads and writes by overriding that property.
		/// </summary>
		object IValueProvider.Value
		{
			get { return ControlValue; }
			set { ControlValue = value; }
		}

		/// <summary>
		/// The base property only stores the value and raises no event. Subclasses call
		/// TriggerChange to notify listeners.
		/// </summary>
		protected virtual object ControlValue { get; set; }

		[System.ComponentModel.Category("Anchor")]
		[Util.ForceEnumList(Util.ForceEnumListAttribute.ViewTypes.DropDown)]
		public AnchorReference AnchorReference
		{
			get { return anchorReference; }
			set
			{
				// Assigning the same reference again skips the layout pass.
				if (anchorReference != value)
				{
					anchorReference = value;
					TryUpdateLayout();
				}
			}
		}

		[System.ComponentModel.Category("Anchor")]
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

		[System.ComponentModel.Category("Anchor")]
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

		[System.ComponentModel.Category("Anchor")]
		[System.Obsolete("Use Padding")]
		[System.ComponentModel.Browsable(false)]
		public float HPadding
		{
			get
			{
				// While no legacy value is pending, this reports the average of the two borders.
				// For example, Left 10 and Right 20 give 15.
				if(hPadding == 0)
				{
					return (Padding.Left + Padding.Right) / 2;
				}
				return hPadding;
			}
			set
			{
				// Unlike the anchor setters, this has no equality check, so every assignment runs
				// layout.
				hPadding = value;
				TryUpdateLayout();
			}
		}

		[System.Obsolete("Use Padding")]
		[System.ComponentModel.Category("Anchor")]
		[System.ComponentModel.Browsable(false)]
		public float VPadding
		{
			get
			{
				if (vPadding == 0)
				{
					return (Padding.Top + Padding.Bottom) / 2;
				}
				return vPadding;
			}
			set
			{
				vPadding = value;
				TryUpdateLayout();
			}
		}

		[System.ComponentModel.Category("Anchor")]
		public Borders Padding
		{
			get { return padding; }
			set
			{
				padding = value;
				TryUpdateLayout();
			}
		}


		[System.ComponentModel.Category("Anchor")]
		public Rectangle AnchorBounds
		{
			get { return anchorBounds; }
			set 
			{
				// The field starts as Rectangle.Invalid, so assigning Invalid changes nothing
				// until other bounds have been set.
				if (anchorBounds != value)
				{
	                anchorBounds = value;
					TryUpdateLayout();
				}
			}
		}

		public event LayoutBeginDelegate LayoutBegin;
		public event LayoutEndDelegate LayoutEnd;

		/// <summary>
		/// A plain flag, not a counter: one ResumeLayout clears any number of SuspendLayout calls.
		/// </summary>
		protected bool IsLayoutSuspended
		{
			get;
			private set;
		}

		string[] managedSpritesNames = new string[] { };
		/// <summary>
		/// Unless changed, anchors are resolved against the viewport.
		/// </summary>
		AnchorReference anchorReference = AnchorReference.Viewport;
		Rectangle anchorBounds = Rectangle.Invalid;
		/// <summary>
		/// When false, UpdateLayout still positions this control but raises neither event, so
		/// children listening to LayoutEnd are not laid out.
		/// </summary>
		protected bool CanDispatchLayoutEvents { get; set; } = true;


		public Control()
		{
			// GetManagedSpritesNames is virtual and called here, so an override runs before the
			// subclass constructor body and must not rely on fields that body sets.
			var names = GetManagedSpritesNames();
			if (names.Count() > 0)
			{
				spritesManager = new SpritesManager(this, names);
				spritesManager.SpriteAdded += OnManagedSpriteAdded;
				spritesManager.SpriteRemoved += OnManagedSpriteRemoved;
			}

			AddedToStage += AddedToStageHandler;
			RemovedFromStage += RemovedFromStageHandler;
		}

		protected virtual IEnumerable<string> GetManagedSpritesNames() { return managedSpritesNames; }

		protected DisplayObject GetSprite(string spriteName)
		{
			// Managed slots are checked first. Unmanaged names, an empty slot, or no manager fall
			// back to a child lookup by name.
			DisplayObject sprite = spritesManager?.GetSprite(spriteName);
			if(sprite == null)
			{
				sprite = GetChildByName(spriteName);
			}
			return sprite;
		}

		protected void SetSprite(DisplayObject sprite, string spriteName)
		{
			// SetSprite returns false for a name outside the managed list, and the sprite is then
			// added as a plain child only if it has no parent yet.
			if (spritesManager == null ||
				!spritesManager.SetSprite(sprite, spriteName))
			{
				if (sprite?.Parent == null)
				{
					AddChild(sprite);
				}
			}
		}

		/// <summary>
		/// Hook called through the manager's SpriteAdded delegate, wired in the constructor. The
		/// base does nothing.
		/// </summary>
		protected virtual void OnManagedSpriteAdded(DisplayObject sprite, string spriteName)
		{

		}

		protected virtual void OnManagedSpriteRemoved(DisplayObject sprite, string spriteName)
		{

		}

		void AddedToStageHandler(object sender, EventArgs e)
		{
			ILayoutable l = GetParentOfType(typeof(ILayoutable)) as ILayoutable;
			if (l != null)
			{
				// Removing before adding keeps repeated stage additions from subscribing the
				// handler twice.
				l.LayoutEnd -= OnNeedUpdateLayout;
				l.LayoutEnd += OnNeedUpdateLayout;
			}
			else
			{
				// A control with no layoutable parent follows stage resizes instead.
				Stage.StageResized -= OnNeedUpdateLayout;
				Stage.StageResized += OnNeedUpdateLayout;
			}

			// Layout is run here because UpdateLayout returns early while Stage is null, so
			// changes made off-stage take effect now.
			TryUpdateLayout();
		}

		void RemovedFromStageHandler(object sender, EventArgs e)
		{
			ILayoutable l = GetParentOfType(typeof(ILayoutable)) as ILayoutable;
			if (l != null)
			{
				l.LayoutEnd -= OnNeedUpdateLayout;
			}

			// Removing a handler that was never added is harmless for C# events, so this runs
			// whatever branch was taken on add.
			Stage.StageResized -= OnNeedUpdateLayout;
		}

		void OnNeedUpdateLayout(object sender, EventArgs e)
		{
			TryUpdateLayout();
		}

		/// <summary>
		/// Example: TriggerChange(3, 3) raises nothing, TriggerChange(3, 3, true) raises, and
		/// TriggerChange(3, 4) raises.
		/// </summary>
		protected void TriggerChange<T>(T previousValue, T newValue, bool force = false)
		{
			// The default equality comparer handles null values. Force raises the event even when
			// the value has not changed.
			if (EqualityComparer<T>.Default.Equals(newValue, previousValue) && !force)
				return;
			// Listeners identify the source by ValueID, or by Name when no ValueID was set.
			ValueChange?.Invoke(this, new ValueChangeEventArgs<T>(ValueID ?? Name, previousValue, newValue));
		}
			

		[Obsolete("Use SetAnchorHelper")]
		public void Anchor(HorizontalAnchor anchor, float padding = 0)
		{
			// Writes the fields directly, bypassing the property setters. The padding goes into
			// the legacy field and is converted on the next UpdateLayout.
			hAnchor = anchor;
			hPadding = padding;
			TryUpdateLayout();
		}

		[Obsolete("Use SetAnchorHelper")]
		public void Anchor(VerticalAnchor anchor, float padding = 0)
		{
			vAnchor = anchor;
			vPadding = padding;
			TryUpdateLayout();
		}

		[Obsolete("Use SetAnchorHelper")]
		public void SetAnchors(VerticalAnchor vAnchor = VerticalAnchor.None, float vPadding = 0,
			HorizontalAnchor hAnchor = HorizontalAnchor.None, float hPadding = 0)
		{
			this.vAnchor = vAnchor;
			this.vPadding = vPadding;
			this.hAnchor = hAnchor;
			this.hPadding = hPadding;
			TryUpdateLayout();
		}

		/// <summary>
		/// Only arguments that are given change anything, and everything is written to fields so
		/// there is a single layout pass. For example, SetAnchorHelper(hAnchor:
		/// HorizontalAnchor.Left, leftPadding: 5) changes only the horizontal anchor and the left
		/// border.
		/// </summary>
		public void SetAnchorHelper(VerticalAnchor? vAnchor = null, HorizontalAnchor? hAnchor = null, 
									float? topPadding = null, float? bottomPadding = null, 
									float? leftPadding = null, float? rightPadding = null)
		{
			if (vAnchor.HasValue)
			{
				this.vAnchor = vAnchor.Value;
			}

			if (hAnchor.HasValue)
			{
				this.hAnchor = hAnchor.Value;
			}

			if (topPadding.HasValue)
			{
				padding.Top = topPadding.Value;
			}

			if (bottomPadding.HasValue)
			{
				padding.Bottom = bottomPadding.Value;
			}

			if (leftPadding.HasValue)
			{
				padding.Left = leftPadding.Value;
			}

			if (rightPadding.HasValue)
			{
				padding.Right = rightPadding.Value;
			}

			TryUpdateLayout();
		}

		public bool TryUpdateLayout()
		{
			// Returns false without discarding anything: the stored settings are applied on the
			// next pass that is not suspended.
			if (IsLayoutSuspended)
				return false;

			UpdateLayout();
			return true;
		}

		public void SuspendLayout()
		{
			IsLayoutSuspended = true;
		}

		public void ResumeLayout()
		{
			// Does not lay out by itself. Call TryUpdateLayout afterwards to apply changes made
			// while suspended.
			IsLayoutSuspended = false;
		}

		public virtual void UpdateLayout()
		{
			// Off-stage nothing happens. AddedToStageHandler runs layout once the control is on a
			// stage.
			if (Stage == null)
				return;

			// Legacy single-value padding is turned into Borders once and the old field is
			// cleared. If both are set, the horizontal conversion starts from the Padding that the
			// vertical one has just set, so the vertical result is kept.
			if(vPadding != 0 && VAnchor != VerticalAnchor.None) 
			{
				// Conversion happens only while the matching anchor is not None. Otherwise the
				// legacy value stays pending and the obsolete getters keep returning it.
				padding = this.ConvertPadding(0, vPadding);
				vPadding = 0;
			}

			if (hPadding != 0 && HAnchor != HorizontalAnchor.None)
			{
				padding = this.ConvertPadding(hPadding, 0);
				hPadding = 0;
			}

			if (CanDispatchLayoutEvents)
			{
				// Child controls subscribe to this control's LayoutEnd when they join the stage,
				// so raising it lays out descendants after this control has been positioned.
				LayoutBegin?.Invoke(this, EventArgs.Empty);
			}

			LayoutExtensions.UpdateLayout(this);

			if (CanDispatchLayoutEvents)
			{
				LayoutEnd?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Show and Hide are empty hooks in the base, so calling them on a plain Control has no
		/// effect.
		/// </summary>
		public virtual void Show()
		{

		}

		public virtual void Hide()
		{

		}


		#region Deprecated code

		[Obsolete("Now accessed through the GetManagedSpritesNames method")]
		public virtual IEnumerable<string> DefaultSpritesNames { get { return GetManagedSpritesNames(); } }

		#endregion
	}
}
