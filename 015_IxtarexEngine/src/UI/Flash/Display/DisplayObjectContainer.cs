namespace Ixtarex.Engine.UI.Flash.Display {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using Ixtarex.Aspects;
	using Ixtarex.Engine.UI.Flash.Geom;

	/// <summary>
	/// Children are kept in display order, and each child's cachedIndex must match its list
	/// position, so every reorder ends with UpdateIndexes.
	/// </summary>
	public class DisplayObjectContainer : InteractiveObject, IFastAccess {
		/// <summary>
		/// Code-added children get depths at or above this value, so they stay apart from lower
		/// depths placed by a playlist; an empty container hands out 16384 first.
		/// </summary>
		private const int ADJUST_DEPTH_VALUE = 16384;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public delegate void DisplayListEventHandler(DisplayObjectContainer sender, DisplayListEventArgs eventArgs);
		public event DisplayListEventHandler ChildAdded;
		public event DisplayListEventHandler ChildRemoved;

		[Category("Input")]
		public bool MouseChildren { get; set; }

		public int NumChildren { get { return children.Count; } }

		private List<DisplayObject> children = new List<DisplayObject>();

		public DisplayObject[] Children { get { return children.ToArray(); } }

		public DisplayObjectContainer() {
			MouseChildren = true;
		}

		/// <summary>
		/// A child already in this container is moved to the last slot; any other child is detached
		/// from its old parent first and then appended.
		/// </summary>
		public void AddChild(DisplayObject child) {
			Diagnostic.Diagnostic.LogOnSecondarythread();
			if (child.Parent != this) {
				if (child.Parent != null) {
					child.Parent.RemoveChild(child);
				}
				AddChildAt(child, NumChildren);
			} else {
				AddChildAt(child, children.Count - 1);
			}
		}

		/// <summary>
		/// Adds a child DisplayObject instance to this DisplayObjectContainer instance. The child is added at the index position specified. An index of 0 represents the back (bottom) of the display list for this DisplayObjectContainer object.
		/// For example, the following example shows three display objects, labeled a, b, and c, at index positions 0, 2, and 1, respectively:
		/// When you use the addChildAt() method and specify an index position that already exists in the display list, the child that currently occupies that position and all higher positions are moved up one level in the child list.
		/// If you add a child that is already a child of a different display object the display object is removed from the child list of the other display object.
		/// </summary>
		/// <param name="child"></param>
		/// <param name="index"></param>
		public void AddChildAt(DisplayObject child, int index) {
			Diagnostic.Diagnostic.LogOnSecondarythread();
			if (child.Parent != this) {
				if (child.Parent != null) {
					child.Parent.RemoveChild(child);
				}

				// Clearing the flag stops AddDisplayObject from writing this child into a
				// same-named field.
				child.AddedByPlaylist = false;	// It's added by the code
				// The child is given a fresh depth above all others, so it never replaces an
				// existing child; its list position is set right after.
				AddDisplayObject(child, GetHighestDepth(), true, null, null, child.BlendMode, 1f, 0);
				// AddDisplayObject inserted the child in depth order, so it is taken out and put
				// back at the requested index; an index past the end is clamped to the end.
				children.Remove(child);	// Remove it from the depth order
				index = Math.Min(children.Count, index);
				children.Insert(index, child);	// put it in the newly given order
				UpdateIndexes();

				if(ChildAdded != null){
					ChildAdded(this, new DisplayListEventArgs(child));
				}
			} else {
				// A child that is already here is only reordered, and no ChildAdded event is
				// raised.
				SetChildIndex(child, index);
			}
		}

		/// <summary>
		/// !!! Not from Flash API !!!
		/// Adds a child DisplayObject instance to this DisplayObjectContainer at a specific sibling position.
		/// </summary>
		/// <param name="child"></param>
		/// <param name="sibling"></param>
		/// <param name="behind"></param>
		/// <returns></returns>
		public int AddChildAt(DisplayObject child, DisplayObject sibling = null, bool behind = false) {
			// A sibling that belongs to another container is ignored, and the call falls back to
			// adding at the front or the back.
			if (sibling != null && sibling.Parent == this) {
				var index = GetChildIndex(sibling);
				if (child.Parent == this && GetChildIndex(child) < index) index--;
				// Adding in front means the slot just after the sibling, so the sibling stays
				// below the new child.
				if (!behind) index++;
				AddChildAt(child, index);
			}
			else if (behind) {
				AddChildAt(child, 0);
			}
			else {
				AddChild(child);
			}

			// This is the final index after any clamping or reordering.
			return GetChildIndex(child);
		}

		/// <summary>
		/// Removes the specified child DisplayObject instance from the child list of the DisplayObjectContainer instance.
		/// The parent property of the removed child is set to null, and the object is garbage collected if no other references to the child exist.
		/// </summary>
		/// <param name="child"></param>
		public void RemoveChild(DisplayObject child) {
			RemoveDisplayObject(child);
		}

		/// <summary>
		/// Removes a child DisplayObject from the specified index position in the child list of the DisplayObjectContainer. The parent property of the removed child is set to null, and the object is garbage collected if no other references to the child exist. The index positions of any display objects above the child in the DisplayObjectContainer are decreased by 1.
		/// </summary>
		/// <param name="index"></param>
		public void RemoveChildAt(int index) {
			RemoveDisplayObjectAtIndex(index);
		}

		/// <summary>
		/// Removes all existing child DisplayObject instances from this DisplayObjectContainer instance.
		/// </summary>
		public void RemoveAllChildren() {
			while (children.Count > 0) RemoveChildAt(0);
		}

		/// <summary>
		/// Walks breadth first and does not include this container; a child is returned when it is
		/// a T, and its children are still searched when it is not.
		/// </summary>
		public IEnumerable<T> EnumerateAllChildren<T>() where T : DisplayObject {
			if (children.Count == 0) yield break;

			var q = new Queue<DisplayObject>();
			foreach (var child in children) {
				q.Enqueue(child);
			}

			while (q.Count > 0) {
				var child = q.Dequeue();
				if (typeof(T).IsAssignableFrom(child.GetType())) yield return child as T;

				var container = child as DisplayObjectContainer;
				if (container != null) {
					foreach (var c in container.children) {
						q.Enqueue(c);
					}
				}
			}
		}

		/// <summary>
		/// Returns the child display object that exists at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public DisplayObject GetChildAt(int index) {
			return children[index];
		}

		/// <summary>
		/// Returns the index position of a child DisplayObject instance.
		/// </summary>
		/// <param name="child"></param>
		/// <returns></returns>
		public int GetChildIndex(DisplayObject child) {
			return children.IndexOf(child);
		}

		/// <summary>
		/// Changes the position of an existing child in the display object container.
		/// </summary>
		/// <param name="child"></param>
		/// <param name="index"></param>
		public void SetChildIndex(DisplayObject child, int index) {
			Diagnostic.Diagnostic.LogOnSecondarythread();
			var currentIndex = GetChildIndex(child);
			// A child not in this list is ignored; the index is not clamped, so a value above
			// Count throws.
			if (currentIndex != index && currentIndex != -1) {
				children.RemoveAt(currentIndex);
				children.Insert(index, child);
				UpdateIndexes();
			}
		}

		private void UpdateIndexes() {
			Diagnostic.Diagnostic.LogOnSecondarythread();
			for (int i = 0; i < children.Count; ++i) {
				children[i].cachedIndex = i;
			}
		}

		/// <summary>
		/// (Not standard ActionScript API)
		/// Sorts this container's children according to the provided comparator function.
		/// </summary>
		public void SortChildren(IComparer<DisplayObject> func) {
			Diagnostic.Diagnostic.LogOnSecondarythread();
			children.Sort(func);
			UpdateIndexes();
		}

		/// <summary>
		/// Returns the child display object instance that exists with the specified name. If more than one child display object has the specified name, the method returns the first object in the child list.
		/// The getChildAt() method is faster than the getChildByName() method. The getChildAt() method accesses a child from a cached array, whereas the getChildByName() method has to traverse a linked list to access a child.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public DisplayObject GetChildByName(string name) {
			foreach(var child in children) {
				if (child.Name == name) return child;
			}

			return null;
		}

		/// <summary>
		/// The first child of that name, as T; null when it is missing or of another type.
		/// </summary>
		public T GetChildByName<T>(string name) where T : DisplayObject {
			return GetChildByName(name) as T;
		}

		/// <summary>
		/// Returns the topmost interactive DisplayObject instance under the point specified by the screenX and screenY parameters.
		/// An interactive object is one that is enabled to receive user input through the mouse or keyboard, such as a Sprite or SimpleButton DisplayObject.
		/// </summary>
		/// <param name="screenPos">An object containing two properties: x and y, which are the x and y coordinates of the point.</param>
		/// <returns></returns>
		public DisplayObject GetObjectUnderPoint(Vector2 screenPos) {
			return GetObjectUnderPoint(screenPos, SelectionFlags.None);
		}

		public DisplayObject GetObjectUnderPoint(Vector2 screenPos, SelectionFlags selectionFlags) {
			// The ray starts at the viewport centre, set back by the camera distance, and ends at
			// the screen point on the z = 0 plane, matching a perspective view.
			var ray = new Line3();
			ray.Start = new Vector3(
				(Stage.GlobalViewport.Width / 2f),
				(Stage.GlobalViewport.Height / 2f), 
				-Stage.Component.CameraDistance
			);
			ray.End = new Vector3(screenPos.X, screenPos.Y, 0);

			return Stage.Component.Raycaster.Raycast(this, ray, selectionFlags);
		}

		/// <summary>
		/// With no children, or only children below 16384, this returns 16384; otherwise it returns
		/// the highest depth plus one.
		/// </summary>
		protected int GetHighestDepth() {
			var highest = ADJUST_DEPTH_VALUE - 1;
			foreach(var child in children) {
				if (child.Depth > highest) {
					highest = child.Depth;
				}
			}

			return highest + 1;
		}

		/// <summary>
		/// Returns the index of the child with this exact depth, or else the first index whose
		/// depth is higher, or else Count. This assumes the children are sorted by depth.
		/// </summary>
		protected int GetDisplayIndex(int depth) {
			var found = false;
			var i = children.Count;	// default insert position

			for (var ci = 0; ci < children.Count; ++ci) {
				if (children[ci].Depth == depth) {
					return ci;
				}

				if (!found && children[ci].Depth > depth) {
					i = ci;	// Found position to insert
					found = true;
				}
			}

			return i;
		}

		protected DisplayObject GetDisplayObjectAtDepth(int depth) {
			var i = GetDisplayIndex(depth);
			if (i < 0 || i >= children.Count || children[i].Depth != depth) {
				return null;
			}
			return children[i];
		}

		protected void AddDisplayObject(DisplayObject child, int depth, bool replace, Matrix? matrix, ColorTransform? cxform, BlendMode blendMode, 
			float ratio, int clipDepth) {
			var i = GetDisplayIndex(depth);
			// With replace set, a child already holding this depth is removed first, and the new
			// child takes its slot.
			if (replace && i >= 0 && i < children.Count && children[i].Depth == depth) {
				RemoveDisplayObjectAtIndex(i);
			}

			child.Depth = depth;
			child.ClipDepth = clipDepth;
			child.BlendMode = blendMode;

			child.Parent = this;
			children.Insert(i, child);
			UpdateIndexes();

			// If this method is called from a playlist when setting Name is be valid, then in Flash Player, an instance name would also be generated and assigned to our object...
			if (child.Name != null && child.AddedByPlaylist) {
				// Note: since Flash playlist doesn't give you any indication about the hierarchy of your DisplayObjects, you have to mangle the C#
				// class fields so the field type doesn't include the inner classes, since we can't know those in advance
				var field = GetType().GetField(child.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
				if (field != null && field.FieldType.IsSubclassOf(typeof(DisplayObject))) {
					field.SetValue(this, child);
				}
			}

			if (matrix.HasValue || cxform.HasValue) {
				if (matrix.HasValue) child.Matrix = matrix.Value;
				if (cxform.HasValue) child.ColorTransform = cxform.Value;
			}
			// Setting the stage last means the child already has its parent and transforms when
			// the stage is assigned.
			child.Stage = Stage;
			InvalidateCache();
		}

		protected void MoveDisplayObject(int depth, Matrix? matrix, ColorTransform? cxform, float ratio, int clipDepth) {
			var i = GetDisplayIndex(depth);
			if (i < 0 || i >= children.Count) {
				return;
			}

			var child = children[i];
			// A found index whose depth differs is only an insert position, so there is nothing to
			// move.
			if (child.Depth != depth) {
				return;
			}

			if (matrix.HasValue || cxform.HasValue) {
				if (matrix.HasValue) child.Matrix = matrix.Value;
				if (cxform.HasValue) child.ColorTransform = cxform.Value;
			}
		}

		protected void ReplaceDisplayObject(DisplayObject child, int depth, Matrix? matrix, ColorTransform? cxform, BlendMode blendMode, 
			float ratio, int clipDepth) {
			// An index in range does not mean the depth matches; a near depth still gives
			// currentChild and its transform is reused.
			var i = GetDisplayIndex(depth);
			if (i < 0 || i >= children.Count) {
				AddDisplayObject(child, depth, true, matrix, cxform, blendMode, ratio, clipDepth);
				return;
			}

			var currentChild = children[i];
			var objectMatrix = currentChild.Matrix;
			var objectColorTransform = currentChild.ColorTransform;

			AddDisplayObject(child, depth, true, matrix, cxform, blendMode, ratio, clipDepth);
			// A missing matrix or colour transform keeps the values of the object being replaced,
			// not the defaults.
			child.Matrix = matrix.HasValue ? matrix.Value : objectMatrix;
			child.ColorTransform = cxform.HasValue ? cxform.Value : objectColorTransform;
		}

		/// <summary>
		/// Removes the specified display object from this container, if it is one of its children.
		/// </summary>
		/// <param name="child"></param>
		protected void RemoveDisplayObject(DisplayObject child) {
			int index = children.IndexOf(child);
			if (index >= 0) {
				RemoveDisplayObjectAtIndex(index);
			}
		}

		/// <summary>
		/// An id of -1 removes the first child at this depth; any other id is searched only among
		/// consecutive children sharing the depth.
		/// </summary>
		protected void RemoveDisplayObject(int depth, int id) {
			if (children.Count == 0) {
				return;
			}

			var i = GetDisplayIndex(depth);

			if (i < 0 || i >= children.Count || children[i].Depth != depth) {
				return;
			}

			if (id != -1) {
				for (; i < children.Count; ++i) {
					if (children[i].ID == id) {
						break;
					}

					if (i + 1 >= children.Count || children[i + 1].Depth != depth) {
						return;
					}
				}
			}

			RemoveDisplayObjectAtIndex(i, true);
		}

		protected void RemoveDisplayObjectAtIndex(int index, bool resetField = false) {
			Diagnostic.Diagnostic.LogOnSecondarythread();
			var child = children[index];
			// The child is detached before it leaves the list, so ChildRemoved handlers see it
			// with no parent and depth 0.
			child.Stage = null;
			child.Parent = null;
			child.Depth = 0;
			child.ClipDepth = 0;

			children.RemoveAt(index);
			UpdateIndexes();

			// If this method is called from a playlist when setting Name is be valid, then in Flash Player, an instance name would also be generated and assigned to our object...
			if (child.AddedByPlaylist && resetField && child.Name != null) {
				// Note: since Flash playlist doesn't give you any indication about the hierarchy of your DisplayObjects, you have to mangle the C#
				// class fields so the field type doesn't include the inner classes, since we can't know those in advance
				var field = GetType().GetField(child.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
				if (field != null && field.FieldType.IsSubclassOf(typeof(DisplayObject))) {
					field.SetValue(this, null);
				}
			}
			InvalidateCache();

			if(ChildRemoved != null){
				ChildRemoved(this, new DisplayListEventArgs(child));
			}
		}

		internal override bool PreRender() {
			// A hidden container reports success and does not prepare its children.
			if (!Visible) return true;

			foreach (var child in children) {
				if (!child.PreRender()) return false;
			}

			return true;
		}

		internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams) {
			var hasMask = false;
			var maskDepth = 0;

			// Update BlendMode
			var changeBlendMode = BlendMode != displayParams.blendMode && displayParams.blendMode == BlendMode.Normal;

			if (changeBlendMode) {
				var childParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, BlendMode, false, displayParams.displayCallbackList, DisplayMode.SetBlendMode);
				displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));
			}

			// Display children
			foreach (var child in children) {
				if (child.Visible && child.Alpha != 0 && !child.IsMask) {
					// A clip layer covers the children up to its ClipDepth; the first child beyond
					// that depth turns the mask off.
					if (hasMask && child.Depth > maskDepth) {
						hasMask = false;
						var childParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, BlendMode.Normal, false, displayParams.displayCallbackList, DisplayMode.DisableMask);
						displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));
					}

					// A child with ClipDepth above 0 is itself the mask, so its drawing is wrapped
					// in Begin/EndSubmitMask and is not shown.
					if (child.ClipDepth > 0) {
						var childParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, BlendMode.Normal, false, displayParams.displayCallbackList, DisplayMode.BeginSubmitMask);
						displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));
					}

					if (child.Mask != null) {
						// When both are cached as bitmaps, the mask is queued as a normal display,
						// not as a stencil submission.
						if (child.CacheAsBitmap && child.Mask.CacheAsBitmap) {
							// build object mask first
							var childParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, BlendMode.Normal, false, displayParams.displayCallbackList, DisplayMode.Normal);
							displayParams.displayCallbackList.Add(new DisplayCallback(child.Mask, childParams));
							child.Display(displayParams);
						}
						else {
							var childParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, BlendMode.Normal, false, displayParams.displayCallbackList, DisplayMode.BeginSubmitMask);
							displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));

							// Not merggable with ClispDepth render test because of the context begin/end mask issues !
							var maskParams = new DisplayParams();
							// This checks the Mask's Parent, so a mask that lives
							// in another container uses its own parent's absolute matrix.
							if (child.Mask.Parent == this || child.Mask.Parent == null) {
								maskParams.matrix = displayParams.matrix;
							}
							else {
								maskParams.matrix = child.Mask.Parent.GetAbsoluteMatrix();
							}
							maskParams.colorTransform = ColorTransform.Identity;
							maskParams.matrixHasChanged = displayParams.matrixHasChanged;
							maskParams.displayCallbackList = displayParams.displayCallbackList;
							child.Mask.Display(maskParams);

							// childParams is a struct copy, so each queued callback keeps its own
							// display mode.
							childParams.displayMode = DisplayMode.EndSubmitMask;
							displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));

							child.Display(displayParams);

							childParams.displayMode = DisplayMode.DisableMask;
							displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));
						}
					}
					else {
						child.Display(displayParams);
					}

					if (child.ClipDepth > 0) {
						var childParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, BlendMode.Normal, false, displayParams.displayCallbackList, DisplayMode.EndSubmitMask);
						displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));
						maskDepth = child.ClipDepth;
						hasMask = true;
					}
				}
			}

			// The hit shape is added after all children and before any open clip is closed.
			DoHitShape(renderHandler, displayParams);

			// Close the clip if needed
			if (hasMask) {
				var childParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, BlendMode.Normal, false, displayParams.displayCallbackList, DisplayMode.DisableMask);
				displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));
			}

			if (changeBlendMode) {
				var childParams = new DisplayParams(Matrix.Identity, ColorTransform.Identity, displayParams.blendMode, false, displayParams.displayCallbackList, DisplayMode.SetBlendMode);
				displayParams.displayCallbackList.Add(new DisplayCallback(this, childParams));
			}
		}

		internal override void UpdateWorldMatrices() {
			base.UpdateWorldMatrices();
			foreach (var child in children) {
				// Hidden, fully transparent and mask children are skipped, the same as when
				// drawing.
				if (child.Visible && child.Alpha != 0 && !child.IsMask) {
					child.UpdateWorldMatrices();
				}
			}
		}

		public override Rectangle UpdateLocalBounds() {
			// Starts as an inverted rectangle, so with no valid child bounds the result stays
			// inverted.
			var bounds = new Rectangle(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
			foreach (var child in children) {
				if (child.WorldBounds.IsValid) bounds.Expand(child.WorldBounds);
			}
			return bounds;
		}

		internal override void SetStage(Stage value) {
			// Iterates a copy, because assigning Stage to a child may change this list.
			foreach (var child in children.ToArray()) {
				child.Stage = value;
			}
			base.SetStage(value);
		}

		public override void Dispose() {
			base.Dispose();
			Diagnostic.Diagnostic.LogOnSecondarythread();
			foreach (var child in children) {
				child.Dispose();
			}
			children.Clear();
		}

		void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);
		object IFastAccess.GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);

		protected new void SetFastValueAtLevel(int token, int level, object value) {
			// A level above 0 is passed up to the base class with one fewer level; level 0 is this
			// class.
			if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
			else switch (token) {
				// NumChildren is derived from the list, so writing it does nothing.
				case (5):
					break;
				case (1):
			ChildAdded = (DisplayListEventHandler)value;
					break;
				case (2):
			ChildRemoved = (DisplayListEventHandler)value;
					break;
				case (3):
			children = (List<DisplayObject>)value;
					break;
				case (4):
			MouseChildren = (bool)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}

		protected new object GetFastValueAtLevel(int token, int level) {
			return (level != 0) ? base.GetFastValueAtLevel(token, level - 1) : token switch {
					1 => ChildAdded,
					2 => ChildRemoved,
					3 => children,
					4 => MouseChildren,
					5 => NumChildren,
					_ => throw new FastAccessException(token)
			};
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected new static int GetFastTokenAtLevel(FastTokenKey fastTokenKey, int level) {
			if (__FastAccessMap == null) {
				__FastAccessMap = new Dictionary<FastTokenKey, int>(5) {
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer", "ChildAdded")] = 1,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer", "ChildRemoved")] = 2,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer", "children")] = 3,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer", "MouseChildren")] = 4,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer", "NumChildren")] = 5
				};
			}

			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) {
				token = InteractiveObject.GetFastTokenAtLevel(fastTokenKey, level + 1);
			} else {
				// The inheritance level goes in bits 24 and up, and the member id in the low bits;
				// for example MouseChildren at level 1 is 4 | 1 << 24.
				token |= level << 24;
			}
			return token;
		}
	}
}
