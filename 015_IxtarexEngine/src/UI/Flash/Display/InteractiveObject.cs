/*
 * Gives display objects pointer input, focus events, drag and drop and an optional hit shape, and
 * lets a keyed accessor read and write their members by integer token. Each Dispatch method hands
 * the base dispatcher selector functions that pull the matching handler from whichever target it
 * visits. A drag starts with BeginDragDrop, which stores a DragState and subscribes to the stage's
 * CaptureTouchMove and CaptureTouchEnd. Those handlers move the object and raise enter, leave,
 * over, drop and cancel events. EndDragDrop, called on touch end or when the object leaves the
 * stage, tears this down. Fast-access calls pass through levels, and any level of one or more is
 * forwarded to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Flash.Display
{
	/// <summary>
	/// Abstract base for display objects that can be hit, dragged and dropped on; it draws nothing
	/// of its own and only renders its hit shape when asked.
	/// </summary>
	public abstract class InteractiveObject : DisplayObject, IDraggable, IDroppable, IFastAccess
	{
		/// <summary>
		/// Starts as Rectangle.Invalid; assigning through HitRect also invalidates the cache, but
		/// the fast-access token 1 writes this field without doing so.
		/// </summary>
		private Geom.Rectangle hitRect = Geom.Rectangle.Invalid;

		/// <summary>
		/// Stays null until HitShape is first read, so a null here means no hit shape was ever
		/// requested; DoHitShape and Dispose rely on that.
		/// </summary>
		protected internal Graphics hitShape = null;

		/// <summary>
		/// Non-null exactly while a drag is in progress; BeginDragDrop and EndDragDrop use it as
		/// the guard against starting twice or ending twice.
		/// </summary>
		DragState dragState = null;

		public InteractiveObject () : base () { }

		public override void Dispose ()
		{
			// The base is disposed first, then the lazily created hit shape is released and
			// cleared so a later HitShape read would build a fresh one.
			base.Dispose ();
			if (hitShape != null) {
				hitShape.Dispose ();
				hitShape = null;
			}
		}

		/// <summary>
		/// Touch handling follows MouseEnabled, so turning mouse input off also stops touch
		/// handling; BeginDragDrop relies on this to keep the dragged object out of its own touch
		/// path.
		/// </summary>
		internal override bool CanHandleTouchEvents ()
		{
			return MouseEnabled;
		}

		#region Public Properites

		[Category ("Input")]
		public Geom.Rectangle HitRect {
			get { return hitRect; }
			set {
				hitRect = value;
				InvalidateCache ();
			}
		}

		/// <summary>
		/// Lazily creates a Graphics bound to this object on first read, so reading the property is
		/// enough to make DoHitShape start drawing it (when HitShapeVisible is set).
		/// </summary>
		public Graphics HitShape {
			get {
				if (hitShape == null) {
					hitShape = new Graphics (this);
				}
				return hitShape;
			}

		}

		[Category ("Input")]
		public bool HitShapeVisible { get; set; }

		[Category ("Input")]
		public bool MouseEnabled { get; set; } = true;

		[Category ("Input")]
		public bool AllowDrop { get; set; }

		/// <summary>
		/// During a drag this is the Translation captured when the drag began, which lets a handler
		/// snap the object back on cancel; outside a drag it is just the current Translation.
		/// </summary>
		public Vector3 DragOriginalTranslation {
			get {
				if (dragState == null) {
					return Translation;
				} else {
					return dragState.originalTranslation;
				}
			}
		}

		#endregion

		#region Public Events

		#region Mouse Events

		/// <summary>
		/// Each input kind below pairs a Capture event with a plain one, and its Dispatch method
		/// passes two selectors (capture handler, then plain handler) with this object as origin to
		/// DispatchCaptureEvent, which decides which targets are visited and in what order.
		/// </summary>
		public event MouseEventHandler CaptureMousePress;
		public event MouseEventHandler MousePress;
		public void DispatchMousePress (MouseEventArguments arg)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureMousePress; }),new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).MousePress; }), this, arg);
		}

		public event MouseEventHandler CaptureMouseRelease;
		public event MouseEventHandler MouseRelease;
		public void DispatchMouseRelease (MouseEventArguments arg)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureMouseRelease; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).MouseRelease; }), this, arg);
		}

		public event MouseEventHandler CaptureMouseMove;
		public event MouseEventHandler MouseMove;
		public void DispatchMouseMove (MouseEventArguments arg)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureMouseMove; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).MouseMove; }), this, arg);
		}

		public event MouseEventHandler CaptureMouseClick;
		public event MouseEventHandler MouseClick;
		public void DispatchMouseClick (MouseEventArguments arg)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureMouseClick; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).MouseClick; }), this, arg);
		}

		public event MouseEventHandler CaptureMouseHold;
		public event MouseEventHandler MouseHold;
		public void DispatchMouseHold (MouseEventArguments arg)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureMouseHold; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).MouseHold; }), this, arg);
		}

		public event MouseEventHandler CaptureMouseOver;
		public event MouseEventHandler MouseOver;
		public void DispatchMouseOver (MouseEventArguments arg)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureMouseOver; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).MouseOver; }), this, arg);
		}

		public event MouseEventHandler CaptureMouseOut;
		public event MouseEventHandler MouseOut;
		public void DispatchMouseOut (MouseEventArguments arg)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureMouseOut; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).MouseOut; }), this, arg);
		}

		public event MouseEventHandler CaptureMouseWheel;
		public event MouseEventHandler MouseWheel;
		public void DispatchMouseWheel (MouseEventArguments arg)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureMouseWheel; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).MouseWheel; }), this, arg);
		}

		#endregion

		#region Touch Events

		/// <summary>
		/// Touch events follow the same pattern as the mouse events, with TouchEventArgs as the
		/// argument passed through DispatchCaptureEvent.
		/// </summary>
		public event TouchEventHandler CaptureTouchBegin;
		public event TouchEventHandler TouchBegin;
		public void DispatchBeginTouch (TouchEventArgs touchEvent)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureTouchBegin; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).TouchBegin; }), this, touchEvent);
		}

		public event TouchEventHandler CaptureTouchEnd;
		public event TouchEventHandler TouchEnd;
		public void DispatchTouchEnd (TouchEventArgs touchEvent)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureTouchEnd; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).TouchEnd; }), this, touchEvent);
		}

		public event TouchEventHandler CaptureTouchMove;
		public event TouchEventHandler TouchMove;
		public void DispatchTouchMove (TouchEventArgs touchEvent)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureTouchMove; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).TouchMove; }), this, touchEvent);
		}

		public event TouchEventHandler CaptureTouchTap;
		public event TouchEventHandler TouchTap;
		public void DispatchTouchTap (TouchEventArgs touchEvent)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureTouchTap; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).TouchTap; }), this, touchEvent);
		}

		public event TouchEventHandler CaptureTouchHold;
		public event TouchEventHandler TouchHold;
		public void DispatchTouchHold (TouchEventArgs touchEvent)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureTouchHold; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).TouchHold; }), this, touchEvent);
		}

		public event TouchEventHandler CaptureTouchOver;
		public event TouchEventHandler TouchOver;
		public void DispatchTouchOver (TouchEventArgs touchEvent)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureTouchOver; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).TouchOver; }), this, touchEvent);
		}

		public event TouchEventHandler CaptureTouchOut;
		public event TouchEventHandler TouchOut;
		public void DispatchTouchOut (TouchEventArgs touchEvent)
		{
			DispatchCaptureEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).CaptureTouchOut; }), new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject).TouchOut; }), this, touchEvent);
		}

		#endregion

		#region Focus Events

		/// <summary>
		/// Focus events have no capture variant and go through DispatchEvent with a single
		/// selector; the ?. makes the selector yield null for targets that are not
		/// InteractiveObjects.
		/// </summary>
		public event FocusEventHandler FocusIn;
		public void DispatchFocusIn (FocusEventArgs focusEvent)
		{
			DispatchEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject)?.FocusIn; }), this, focusEvent);
		}

		public event FocusEventHandler FocusOut;
		public void DispatchFocusOut (FocusEventArgs focusEvent)
		{
			DispatchEvent (new FunctionDelegate ((EventDispatcher target) => { return (target as InteractiveObject)?.FocusOut; }), this, focusEvent);
		}

		#endregion

		#region DragDrop

		/// <summary>
		/// Ignored while a drag is already active. The touch position is converted to the parent's
		/// space and the offset from Translation is stored. For example, a touch at parent point
		/// (150, 80) on an object at (100, 50) gives offset (50, 30).
		/// </summary>
		public void BeginDragDrop (TouchEventArgs touchEvent, object data)
		{
			if (dragState != null) {
				return;
			}

			dragState = new DragState ();
			dragState.touchID = touchEvent.TouchID;
			dragState.offset = Parent.GlobalToLocal (Stage.LocalToGlobal (touchEvent.StagePos)) - new Vector2 (Translation.X, Translation.Y);
			dragState.originalTranslation = Translation;
			dragState.data = data;

			// Setting MouseEnabled to false makes CanHandleTouchEvents false for the dragged
			// object while it moves; EndDragDrop sets it back to true regardless of its earlier
			// value.
			MouseEnabled = false;
			// Subscribing on the Stage means moves and release are seen even when the finger is no
			// longer over this object.
			Stage.CaptureTouchMove += Stage_CaptureTouchMove;
			Stage.CaptureTouchEnd += Stage_CaptureTouchEnd;
			// Ensures the stage subscriptions are dropped if the object leaves the stage mid-drag;
			// EndDragDrop does not remove this handler, so it only unsubscribes itself when it
			// actually runs.
			RemovedFromStage += InteractiveObject_RemovedFromStage;
		}

		private void InteractiveObject_RemovedFromStage (object sender,EventArgs e)
		{
			EndDragDrop ();
			RemovedFromStage -= InteractiveObject_RemovedFromStage;
		}

		/// <summary>
		/// No-op when no drag is active. Clears the drop target and payload before releasing the
		/// state, then detaches the stage handlers added by BeginDragDrop.
		/// </summary>
		public void EndDragDrop ()
		{
			if (dragState == null) {
				return;
			}

			MouseEnabled = true;
			dragState.currentDropTarget = null;
			dragState.data = null;
			dragState = null;

			Stage.CaptureTouchMove -= Stage_CaptureTouchMove;
			Stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;
		}

		public event DragEventHandler DragEnter;
		public event DragEventHandler DragLeave;
		public event DragEventHandler DragOver;
		public event DragEventHandler DragDrop;
		public event DragEventHandler DragCancel;

		/// <summary>
		/// Only the touch that started the drag moves the object; other touches are ignored.
		/// </summary>
		void Stage_CaptureTouchMove (object sender,TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != dragState.touchID) {
				return;
			}

			var stagePos = Stage.LocalToGlobal (touchEvent.StagePos);
			// The stored offset keeps the grab point under the finger: with offset (50, 30), a
			// touch at parent point (200, 120) places the object at (150, 90); Z is reset to 0.
			Translation = new Vector3 (Parent.GlobalToLocal (stagePos) - dragState.offset, 0f);

			// A candidate drop target must allow drops and must not be the dragged object itself,
			// otherwise it counts as no target.
			InteractiveObject totest = Stage.GetObjectUnderPoint (stagePos) as InteractiveObject;
			if (totest != null) {
				if (totest.AllowDrop == false || totest == this) {
					totest = null;
				}
			}

			// On a change of target, the old target and the dragged object both get DragLeave with
			// one shared argument. The new target and the dragged object then both get DragEnter.
			// Each event is built with coordinates local to the target it concerns.
			if (totest != dragState.currentDropTarget) {
				if (dragState.currentDropTarget != null) {
					var leaveEvent = new DragEventArgs (this, dragState.currentDropTarget, dragState.currentDropTarget.GlobalToLocal (stagePos), dragState.data);
					dragState.currentDropTarget?.OnDragLeave (leaveEvent);
					OnDragLeave (leaveEvent);
				}

				dragState.currentDropTarget = totest;
				if (totest != null) {
					var enterEvent = new DragEventArgs (this, totest, totest.GlobalToLocal (stagePos), dragState.data);
					totest.OnDragEnter (enterEvent);
					OnDragEnter (enterEvent);
				}
			}

			// DragOver fires on every move while a target is current, including the move that
			// entered it, but only on the target, not on the dragged object.
			totest?.OnDragOver (new DragEventArgs (this, totest, totest.GlobalToLocal (stagePos), dragState.data));
		}

		/// <summary>
		/// Handles release of the dragging touch, decides between drop and cancel, then always ends
		/// the drag.
		/// </summary>
		void Stage_CaptureTouchEnd (object sender,TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != dragState.touchID) {
				return;
			}

			var stagePos = Stage.LocalToGlobal (touchEvent.StagePos);
			// The object under the release point is taken as is, without the self check used
			// during moves; with no object there, the event carries a null target and local point
			// Vector2.Zero.
			InteractiveObject target = Stage.GetObjectUnderPoint (stagePos) as InteractiveObject;
			Vector2 local = target != null ? target.GlobalToLocal (stagePos) : Vector2.Zero;
			var dropEvent = new DragEventArgs (this, target, local, dragState.data);
			// Drop is raised on the target and then on the dragged object, only if the target
			// allows drops; handlers signal success through dropEvent.Accept.
			if (target != null && target.AllowDrop) {
				target?.OnDragDrop (dropEvent);
				OnDragDrop (dropEvent);
			}

			// Cancel fires whenever the drop was not accepted, including when no drop was raised
			// because there was no target or it disallowed drops. A fresh argument object goes
			// first to any target (even one not allowing drops) and then to the dragged object.
			if (!dropEvent.Accept) {
				var cancelEvent = new DragEventArgs (this, target, local, dragState.data);
				target?.OnDragCancel (cancelEvent);
				OnDragCancel (cancelEvent);
			}

			// Called last so Stage, dragState and the payload are still available to every handler
			// above.
			EndDragDrop ();
		}

		/// <summary>
		/// The OnDrag methods are public so the dragged object can raise events on other
		/// InteractiveObjects acting as drop targets; each simply invokes its event if any handler
		/// is attached.
		/// </summary>
		public void OnDragEnter (DragEventArgs e)
		{
			DragEnter?.Invoke (this,e);
		}

		public void OnDragLeave (DragEventArgs e)
		{
			DragLeave?.Invoke (this,e);
		}

		public void OnDragOver (DragEventArgs e)
		{
			DragOver?.Invoke (this,e);
		}

		public void OnDragDrop (DragEventArgs e)
		{
			DragDrop?.Invoke (this,e);
		}

		public void OnDragCancel (DragEventArgs e)
		{
			DragCancel?.Invoke (this,e);
		}

		#endregion

		#endregion

		/// <summary>
		/// Intentionally draws nothing; visible content comes from subclasses or the hit shape path
		/// below.
		/// </summary>
		internal override void DoDisplay (IntPtr renderHandler,DisplayParams displayParams)
		{
			return;
		}

		/// <summary>
		/// Draws only a hit shape that has been created and marked visible. When a callback list is
		/// being collected, the draw is deferred by queuing a DisplayCallback with the mode
		/// switched to DoHitShape; otherwise it is drawn immediately.
		/// </summary>
		internal override void DoHitShape (IntPtr renderHandler,DisplayParams displayParams)
		{
			if (hitShape != null && HitShapeVisible) {
				if (displayParams.displayCallbackList != null) {
					displayParams.displayMode = DisplayMode.DoHitShape;
					displayParams.displayCallbackList.Add (new DisplayCallback (this, displayParams));
				} else {
					hitShape.DoDisplay (renderHandler, displayParams);
				}
			}
		}

		#region Fast Access

		/// <summary>
		/// Explicit interface entry points start at level 0, meaning tokens belonging to this
		/// class; higher levels are forwarded to the base.
		/// </summary>
		void IFastAccess.SetFastValue (int token, int level, object value) => SetFastValueAtLevel (token, level, value);
		object IFastAccess.GetFastValue (int token, int level) => GetFastValueAtLevel (token, level);

		/// <summary>
		/// Level 0 handles this class's tokens; any level of one or more is passed to the base with
		/// one level removed. Setting an event token replaces its whole handler list, and an
		/// unknown token throws FastAccessException.
		/// </summary>
		protected void SetFastValueAtLevel (int token, int level, object value)
		{
			if (level >= 1) {
				base.SetFastValueAtLevel (token, level - 1, value);
				return;
			}

			switch(token) {
				// Tokens 43 (HitShape) and 46 (DragOriginalTranslation) name getter-only members,
				// so writing them is silently ignored.
				case 43:	break;
				case 46:	break;
				// Tokens 1 and 2 write the backing fields directly, skipping the cache
				// invalidation of HitRect and the lazy creation of HitShape; token 42 goes through
				// the HitRect setter.
				case 1:	hitRect=(Geom.Rectangle)value;break;
				case 2:	hitShape=(Graphics)value;break;
				case 3:	CaptureMousePress=(MouseEventHandler)value;break;
				case 4:	MousePress=(MouseEventHandler)value;break;
				case 5:	CaptureMouseRelease=(MouseEventHandler)value;break;
				case 6:	MouseRelease=(MouseEventHandler)value;break;
				case 7:	CaptureMouseMove=(MouseEventHandler)value;break;
				case 8:	MouseMove=(MouseEventHandler)value;break;
				case 9:	CaptureMouseClick=(MouseEventHandler)value;break;
				case 10:	MouseClick=(MouseEventHandler)value;break;
				case 11:	CaptureMouseHold=(MouseEventHandler)value;break;
				case 12:	MouseHold=(MouseEventHandler)value;break;
				case 13:	CaptureMouseOver=(MouseEventHandler)value;break;
				case 14:	MouseOver=(MouseEventHandler)value;break;
				case 15:	CaptureMouseOut=(MouseEventHandler)value;break;
				case 16:	MouseOut=(MouseEventHandler)value;break;
				case 17:	CaptureMouseWheel=(MouseEventHandler)value;break;
				case 18:	MouseWheel=(MouseEventHandler)value;break;
				case 19:	CaptureTouchBegin=(TouchEventHandler)value;break;
				case 20:	TouchBegin=(TouchEventHandler)value;break;
				case 21:	CaptureTouchEnd=(TouchEventHandler)value;break;
				case 22:	TouchEnd=(TouchEventHandler)value;break;
				case 23:	CaptureTouchMove=(TouchEventHandler)value;break;
				case 24:	TouchMove=(TouchEventHandler)value;break;
				case 25:	CaptureTouchTap=(TouchEventHandler)value;break;
				case 26:	TouchTap=(TouchEventHandler)value;break;
				case 27:	CaptureTouchHold=(TouchEventHandler)value;break;
				case 28:	TouchHold=(TouchEventHandler)value;break;
				case 29:	CaptureTouchOver=(TouchEventHandler)value;break;
				case 30:	TouchOver=(TouchEventHandler)value;break;
				case 31:	CaptureTouchOut=(TouchEventHandler)value;break;
				case 32:	TouchOut=(TouchEventHandler)value;break;
				case 33:	FocusIn=(FocusEventHandler)value;break;
				case 34:	FocusOut=(FocusEventHandler)value;break;
				case 35:	DragEnter=(DragEventHandler)value;break;
				case 36:	DragLeave=(DragEventHandler)value;break;
				case 37:	DragOver=(DragEventHandler)value;break;
				case 38:	DragDrop=(DragEventHandler)value;break;
				case 39:	DragCancel=(DragEventHandler)value;break;
				case 40:	dragState=(DragState)value;break;
				case 41:	MouseEnabled=(bool)value;break;
				case 42:	HitRect=(Geom.Rectangle)value;break;
				case 44:	HitShapeVisible=(bool)value;break;
				case 45:	AllowDrop=(bool)value;break;
				default:throw new FastAccessException (token);
			}
		}

		/// <summary>
		/// Mirrors the setter's level forwarding and token numbering; unknown tokens throw
		/// FastAccessException.
		/// </summary>
		protected object GetFastValueAtLevel (int token, int level)
		{
			if (level >= 1) {
				return base.GetFastValueAtLevel (token, level - 1);
			}

			switch(token) {
				case 1:	return hitRect;
				// Token 2 returns the raw field and may be null, whereas token 43 reads HitShape
				// and so creates the Graphics if needed.
				case 2:	return hitShape;
				case 3:	return CaptureMousePress;
				case 4:	return MousePress;
				case 5:	return CaptureMouseRelease;
				case 6:	return MouseRelease;
				case 7:	return CaptureMouseMove;
				case 8:	return MouseMove;
				case 9:	return CaptureMouseClick;
				case 10:	return MouseClick;
				case 11:	return CaptureMouseHold;
				case 12:	return MouseHold;
				case 13:	return CaptureMouseOver;
				case 14:	return MouseOver;
				case 15:	return CaptureMouseOut;
				case 16:	return MouseOut;
				case 17:	return CaptureMouseWheel;
				case 18:	return MouseWheel;
				case 19:	return CaptureTouchBegin;
				case 20:	return TouchBegin;
				case 21:	return CaptureTouchEnd;
				case 22:	return TouchEnd;
				case 23:	return CaptureTouchMove;
				case 24:	return TouchMove;
				case 25:	return CaptureTouchTap;
				case 26:	return TouchTap;
				case 27:	return CaptureTouchHold;
				case 28:	return TouchHold;
				case 29:	return CaptureTouchOver;
				case 30:	return TouchOver;
				case 31:	return CaptureTouchOut;
				case 32:	return TouchOut;
				case 33:	return FocusIn;
				case 34:	return FocusOut;
				case 35:	return DragEnter;
				case 36:	return DragLeave;
				case 37:	return DragOver;
				case 38:	return DragDrop;
				case 39:	return DragCancel;
				case 40:	return dragState;
				case 41:	return MouseEnabled;
				case 42:	return HitRect;
				case 43:	return HitShape;
				case 44:	return HitShapeVisible;
				case 45:	return AllowDrop;
				case 46:	return DragOriginalTranslation;
				default:throw new FastAccessException (token);
			}
		}

		/// <summary>
		/// Built once on first lookup and shared by all instances; access goes through the
		/// synchronized static method below.
		/// </summary>
		static Dictionary<FastTokenKey,int> __FastAccessMap = null;

		/// <summary>
		/// Synchronized so that concurrent first calls cannot build or read the map while another
		/// thread is filling it.
		/// </summary>
		[MethodImpl (MethodImplOptions.Synchronized)]
		protected new static int GetFastTokenAtLevel (FastTokenKey fastTokenKey,int level)
		{
			// Keys combine an assembly-qualified type name with a member name; the values 1 to 46
			// match the switch cases in the getter and setter above.
			if (__FastAccessMap == null) {
				__FastAccessMap = new Dictionary<FastTokenKey,int> (46) {
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "hitRect"),				1},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "hitShape"),				2},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureMousePress"),		3},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MousePress"),			4},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureMouseRelease"),	5},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseRelease"),			6},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureMouseMove"),		7},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseMove"),				8},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureMouseClick"),		9},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseClick"),				10},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureMouseHold"),		11},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseHold"),				12},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureMouseOver"),		13},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseOver"),				14},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureMouseOut"),		15},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseOut"),				16},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureMouseWheel"),		17},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseWheel"),				18},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchBegin"),		19},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchBegin"),				20},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchEnd"),		21},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchEnd"),				22},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchMove"),		23},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchMove"),				24},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchTap"),		25},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchTap"),				26},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchHold"),		27},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchHold"),				28},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchOver"),		29},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchOver"),				30},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "CaptureTouchOut"),		31},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "TouchOut"),				32},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "FocusIn"),				33},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "FocusOut"),				34},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragEnter"),				35},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragLeave"),				36},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragOver"),				37},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragDrop"),				38},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragCancel"),			39},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "dragState"),				40},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "MouseEnabled"),			41},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "HitRect"),				42},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "HitShape"),				43},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "HitShapeVisible"),		44},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "AllowDrop"),				45},
					{new FastTokenKey ("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.InteractiveObject", "DragOriginalTranslation"),46},
				};
			}

			int tokenKeyValue;
			// A name not declared here is looked up in DisplayObject with the level raised by one,
			// so base-class tokens come back tagged with a deeper level.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out tokenKeyValue )) {
				tokenKeyValue = DisplayObject.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else {
    			// The level is stored from bit 24 upward above the token number. For example,
    			// token 5 at level 0 stays 5, while at level 1 it becomes 5 | 0x1000000, or
    			// 16777221.
    			tokenKeyValue |= (level << 24);
			}
			
			return tokenKeyValue;
		}
		#endregion

		/// <summary>
		/// Per-drag bookkeeping, created by BeginDragDrop and dropped by EndDragDrop.
		/// </summary>
		class DragState
		{
			/// <summary>
			/// Id of the touch that started the drag; move and end events from other touches are
			/// filtered out by comparing against it.
			/// </summary>
			public int touchID;
			/// <summary>
			/// Touch position minus Translation in parent space at drag start, subtracted from each
			/// new touch position to place the object.
			/// </summary>
			public Vector2 offset;
			public Vector3 originalTranslation;
			/// <summary>
			/// Caller-supplied payload passed unchanged into every DragEventArgs of this drag.
			/// </summary>
			public object data;
			/// <summary>
			/// Target that last received DragEnter, compared on each move to decide when to raise
			/// leave and enter; null when over nothing droppable.
			/// </summary>
			public InteractiveObject currentDropTarget = null;
		}
	}
}
