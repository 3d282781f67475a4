/*
 * Places a display object so that a chosen anchor point of it sits at a chosen anchor point of a
 * parent, plus an offset, working in absolute coordinates and converting back to the object's
 * parent space. Every setter on Anchoring reapplies the placement at once. Between BeginAnchoring
 * and EndAnchoring, changes are only recorded and applied in a single pass at the end.
 * AnchoringScope wraps that pair in a using block.
 */
namespace UserInterface.Utilities
{
	using System;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Geom;
	using Ixtarex.Engine.UI.Animation;
	using Ixtarex.Engine.UI.Animation.Easing;
	using Ixtarex.Engine.UI.Controls;
	using Game.Utils;
	
	using UserInterface.Controls;

	public class Anchoring : IAnchored
	{
		/// <summary>
		/// The object and the explicit parent are both held through WeakRef wrappers, so IsValid is
		/// the check to make before anchoring.
		/// </summary>
		public DisplayObject AnchoredObject => _obj.Target;
		public bool IsValid => AnchoredObject != null;

		public DisplayObject AnchoredParent
		{
			// Falls back to the object's own display parent when no explicit parent has been set.
			get {
				DisplayObject parent = _parent.Target;
				if (parent == null) {
					parent = AnchoredObject?.Parent;
				}
				return parent;
			}
			set
			{
				// Compared against the effective parent, fallback included, so assigning the
				// parent already returned stores nothing and triggers no update.
				if(value != AnchoredParent)
				{
					_parent.Target = value;
					UpdateAnchoring();
				}
			}
		}

		public EAnchorPoint AnchorPoint {
			get => _ap;
			set { _ap = value; UpdateAnchoring(); }
		}

		public EAnchorPoint ParentAnchorPoint{
			get => _pap;
			set { _pap = value; UpdateAnchoring(); }
		}

		public Vector2 AnchorOffset{
			get => _offset;
			set { _offset = value; UpdateAnchoring(); }
		}

		public float AnchorOffsetX{
			get => _offset.X;
			set { _offset.X = value;	UpdateAnchoring(); }
		}

		public float AnchorOffsetY{
			get => _offset.Y;
			set { _offset.Y = value;	UpdateAnchoring(); }
		}

		private WeakRef<DisplayObject> _obj = new WeakRef<DisplayObject>(null);
		private WeakRef<DisplayObject> _parent = new WeakRef<DisplayObject>(null);
		private EAnchorPoint _ap = EAnchorPoint.TopLeft;
		private EAnchorPoint _pap = EAnchorPoint.TopLeft;
		private Vector2 _offset = Vector2.Zero;

		private bool _edit = false;
		private bool _pending = false;

		public Anchoring(DisplayObject obj)
		{
			_obj.Target = obj;
		}

		/// <summary>
		/// Reads one of nine points of the bounding box in absolute coordinates: edges for the
		/// sides, the centre for the middle values.
		/// </summary>
		private Vector2 _GetAbsPos(DisplayObject obj, EAnchorPoint anchor)
		{
			switch(anchor)
			{
				case EAnchorPoint.TopLeft:
					return new Vector2(obj.AbsoluteBounds.Left, obj.AbsoluteBounds.Top);
				case EAnchorPoint.Top:
					return new Vector2(obj.AbsoluteBounds.Center.X, obj.AbsoluteBounds.Top);
				case EAnchorPoint.TopRight:
					return new Vector2(obj.AbsoluteBounds.Right, obj.AbsoluteBounds.Top);

				case EAnchorPoint.Left:
					return new Vector2(obj.AbsoluteBounds.Left, obj.AbsoluteBounds.Center.Y);
				case EAnchorPoint.Center:
					return obj.AbsoluteBounds.Center;
				case EAnchorPoint.Right:
					return new Vector2(obj.AbsoluteBounds.Right, obj.AbsoluteBounds.Center.Y);

				case EAnchorPoint.BottomLeft:
					return new Vector2(obj.AbsoluteBounds.Left, obj.AbsoluteBounds.Bottom);
				case EAnchorPoint.Bottom:
					return new Vector2(obj.AbsoluteBounds.Center.X, obj.AbsoluteBounds.Bottom);
				case EAnchorPoint.BottomRight:
					return new Vector2(obj.AbsoluteBounds.Right, obj.AbsoluteBounds.Bottom);
			}
			// Reached only for an anchor value none of the cases match, which yields the origin.
			return Vector2.Zero;
		}

		private void _SetAbsPos(DisplayObject obj, EAnchorPoint anchor, Vector2 pos)
		{
			// Builds the absolute rectangle the object should occupy. For example, pos (200, 100)
			// with BottomRight and a size of 80 by 30 gives X 120, Y 70.
			Rectangle boundsAlreadyBuiltWithAbsoluteCoordinates = obj.AbsoluteBounds;
			switch(anchor)
			{
				case EAnchorPoint.TopLeft:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y;
					break;
				case EAnchorPoint.Top:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X - boundsAlreadyBuiltWithAbsoluteCoordinates.Width / 2;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y;
					break;
				case EAnchorPoint.TopRight:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X - boundsAlreadyBuiltWithAbsoluteCoordinates.Width;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y;
					break;
				case EAnchorPoint.Left:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y - boundsAlreadyBuiltWithAbsoluteCoordinates.Height / 2;
					break;
				case EAnchorPoint.Center:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X - boundsAlreadyBuiltWithAbsoluteCoordinates.Width / 2;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y - boundsAlreadyBuiltWithAbsoluteCoordinates.Height / 2;
					break;
				case EAnchorPoint.Right:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X - boundsAlreadyBuiltWithAbsoluteCoordinates.Width;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y - boundsAlreadyBuiltWithAbsoluteCoordinates.Height / 2;
					break;
				case EAnchorPoint.BottomLeft:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y - boundsAlreadyBuiltWithAbsoluteCoordinates.Height;
					break;
				case EAnchorPoint.Bottom:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X - boundsAlreadyBuiltWithAbsoluteCoordinates.Width / 2;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y - boundsAlreadyBuiltWithAbsoluteCoordinates.Height;
					break;
				case EAnchorPoint.BottomRight:
					boundsAlreadyBuiltWithAbsoluteCoordinates.X = pos.X - boundsAlreadyBuiltWithAbsoluteCoordinates.Width;
					boundsAlreadyBuiltWithAbsoluteCoordinates.Y = pos.Y - boundsAlreadyBuiltWithAbsoluteCoordinates.Height;
					break;
			}

			// Converts into the parent's local space when there is a parent. Only X and Y are
			// written back; the object's size is never changed here.
			Rectangle bounds = obj.Parent != null ? obj.Parent.GlobalToLocal(boundsAlreadyBuiltWithAbsoluteCoordinates) : boundsAlreadyBuiltWithAbsoluteCoordinates;
			obj.X = bounds.X;
			obj.Y = bounds.Y;
		}

		public void UpdateAnchoring()
		{
			// While a batch is open, only notes that an update is owed so EndAnchoring can run it
			// once.
			if(_pending)
			{
				_edit = true;
				return;
			}

			if(AnchoredParent != null)
			{
				// Example: the parent's Center at (400, 300) with offset (0, -50) and a Bottom
				// anchor puts the object's bottom-centre at (400, 250).
				_SetAbsPos(AnchoredObject, AnchorPoint, _offset + _GetAbsPos(AnchoredParent, ParentAnchorPoint));
			}
		}
		/// <summary>
		/// A single flag, not a counter: the first EndAnchoring closes the batch even after several
		/// BeginAnchoring calls.
		/// </summary>
		public void BeginAnchoring() {
			_pending = true;
		}
		public void EndAnchoring()
		{
			_pending = false;
			// Applies the placement only if some setter ran during the batch.
			if (_edit) {
				_edit = false;
				UpdateAnchoring();
			}
		}
	}

	public class AnchoringScope : IDisposable
	{
		/// <summary>
		/// May be null; both the constructor and Dispose tolerate that and do nothing.
		/// </summary>
		private IAnchored _anchored;

		public IAnchoredSlim A => _anchored;

		public AnchoringScope(IAnchored anchored)
		{
			_anchored = anchored;
			_anchored?.BeginAnchoring();
		}

		/// <summary>
		/// Implemented explicitly, so it runs through a using block or a cast to IDisposable.
		/// </summary>
		void IDisposable.Dispose() {
			_anchored?.EndAnchoring();
		}
	}
}
