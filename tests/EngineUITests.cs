using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Display;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Xunit;

namespace Tests
{
	[Collection("GameApplication")]
	public class EngineUITests : IDisposable
	{
		private readonly SynchronizationContext previous = SynchronizationContext.Current;

		/// <summary>
		/// Display objects report their creation to the menus' engine, which the application's menu
		/// manager makes and disposes: each test runs in an application of its own (headless).
		/// </summary>
		public EngineUITests()
		{
			GameApplication.Destroy();
			GameSynchronizationContext.Join(UserInterfaceSetUp.LevelPlaying(GameApplication.Create(new GameApplication.Arguments { Headless = true }).World));
		}

		public void Dispose()
		{
			GameApplication.Destroy();
			SynchronizationContext.SetSynchronizationContext(previous);
		}

		/// <summary>
		/// A leaf of a given size whose hit area is its whole rectangle.
		/// </summary>
		public class Box : InteractiveObject
		{
			private readonly Rectangle size;

			public Box() : this(100, 40) { }

			public Box(float width, float height)
			{
				size = new Rectangle(0, 0, width, height);
				HitRect = size;
			}

			public override Rectangle UpdateLocalBounds() => size;
		}

		/// <summary>
		/// The engine's hit test, with a ray straight down the Z axis onto a stage point.
		/// </summary>
		static DisplayObject HitTest(DisplayObjectContainer root, float x, float y)
		{
			var raycaster = (IRaycaster)Activator.CreateInstance(typeof(IRaycaster).Assembly.GetType("Ixtarex.Engine.UI.Display.DefaultRaycaster"), nonPublic: true);
			return raycaster.Raycast(root, new Line3(new Vector3(x, y, -100), new Vector3(x, y, 0)), SelectionFlags.None);
		}

		[Fact]
		public void DisplayListIsLaidOutAndHitTested()
		{
			var root = new DisplayObjectContainer { X = 20 };
			var boxes = new[] { new Box(), new Box(), new Box() };
			foreach (var box in boxes)
			{
				root.AddChild(box);
			}

			// Three 40 high boxes with 10 between them, centred in 200: they start at 30, 80, 130.
			boxes.Distribute(new Rectangle(0, 0, 100, 200), vertical: VerticalAnchor.Center, vSpacing: 10);
			Assert.Equal(new[] { 30f, 80f, 130f }, boxes.Select(b => b.Y));
			Assert.Equal(new Rectangle(0, 30, 100, 140), root.LocalBounds);

			// The root is moved 20 to the right, so stage x 70 is x 50 inside it.
			Assert.Same(boxes[1], HitTest(root, 70, 100));
			Assert.Same(boxes[2], HitTest(root, 70, 169));
			Assert.Null(HitTest(root, 70, 75));
			Assert.Null(HitTest(root, 10, 100));

			// A hidden child is passed over, and without MouseChildren the container takes the hit.
			boxes[1].Visible = false;
			Assert.Null(HitTest(root, 70, 100));
			root.MouseChildren = false;
			Assert.Same(root, HitTest(root, 70, 50));
		}

		[Fact]
		public void AChildMovedBesideAnotherLandsNextToIt()
		{
			var root = new DisplayObjectContainer();
			var a = new Box();
			var b = new Box();
			var c = new Box();
			root.AddChild(a);
			root.AddChild(b);
			root.AddChild(c);

			// A child already in the list, moved in front of the last one, ends on top.
			Assert.Equal(2, root.AddChildAt(a, c));
			Assert.Equal(new DisplayObject[] { b, c, a }, root.Children);
			// Moved behind a later sibling, it stands just below that sibling.
			Assert.Equal(1, root.AddChildAt(b, a, behind: true));
			Assert.Equal(new DisplayObject[] { c, b, a }, root.Children);
		}

		[Fact]
		public void EventsAreCapturedDownToTheTargetAndBubbleBackUp()
		{
			var log = new List<string>();
			var root = new DisplayObjectContainer { Name = "root" };
			var mid = new DisplayObjectContainer { Name = "mid" };
			var leaf = new Box { Name = "leaf" };
			root.AddChild(mid);
			mid.AddChild(leaf);
			TouchEventHandler Logger(string phase) => (sender, e) =>
			{
				Assert.Same(leaf, e.Target);
				Assert.Same(leaf, sender);
				log.Add(phase + " " + ((DisplayObject)e.CurrentTarget).Name);
			};
			root.CaptureTouchBegin += Logger("capture");
			mid.CaptureTouchBegin += Logger("capture");
			leaf.TouchBegin += Logger("at");
			mid.TouchBegin += Logger("bubble");
			root.TouchBegin += Logger("bubble");

			leaf.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN));
			Assert.Equal(new[] { "capture root", "capture mid", "at leaf", "bubble mid", "bubble root" }, log);

			// Stopping in the middle of the bubbling spares the root.
			log.Clear();
			TouchEventHandler stop = (sender, e) => e.StopPropaggation();
			mid.TouchBegin += stop;
			leaf.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN));
			Assert.Equal(new[] { "capture root", "capture mid", "at leaf", "bubble mid" }, log);

			// Stopping in the capture phase reaches neither the target nor the bubbling.
			log.Clear();
			root.CaptureTouchBegin += stop;
			leaf.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN));
			Assert.Equal(new[] { "capture root" }, log);

			// Stopping at once also skips the target's later handlers.
			var other = new Box();
			var calls = new List<int>();
			other.TouchTap += (s, e) => { calls.Add(1); e.StopImmediatePropaggation(); };
			other.TouchTap += (s, e) => calls.Add(2);
			other.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP));
			Assert.Equal(new[] { 1 }, calls);

			// Focus events have no capture phase but still bubble to the parents.
			var focused = new List<object>();
			mid.FocusIn += (s, e) => focused.Add(e.CurrentTarget);
			leaf.DispatchFocusIn(new FocusEventArgs());
			Assert.Equal(new object[] { mid }, focused);
		}

		[Fact]
		public void DistributeFillsOrPacksTheReferenceBounds()
		{
			var root = new DisplayObjectContainer();
			var boxes = new[] { new Box(20, 40), new Box(20, 40), new Box(20, 40) };
			foreach (var box in boxes)
			{
				root.AddChild(box);
				box.X = 7;
			}
			var bounds = new Rectangle(0, 0, 100, 200);

			// Automatic spacing spreads the free height over the gaps: (200 - 120) / 2 = 40.
			boxes.Distribute(bounds, vertical: VerticalAnchor.Top, autoVSpacing: true);
			Assert.Equal(new[] { 0f, 80f, 160f }, boxes.Select(b => b.Y));

			// A bottom anchor packs with the given spacing against the bottom edge: 200 - 140 = 60.
			boxes.Distribute(bounds, vertical: VerticalAnchor.Bottom, vSpacing: 10);
			Assert.Equal(new[] { 60f, 110f, 160f }, boxes.Select(b => b.Y));

			// An axis without anchor is left alone.
			Assert.All(boxes, b => Assert.Equal(7f, b.X));

			// Horizontal centring with automatic spacing fills the width: gaps of (100 - 60) / 2.
			boxes.Distribute(bounds, horizontal: HorizontalAnchor.Center, autoHSpacing: true);
			Assert.Equal(new[] { 0f, 40f, 80f }, boxes.Select(b => b.X));
		}

		[Fact]
		public void ListSelectionFollowsTouchesOnItsItems()
		{
			var list = new ListView(typeof(Box));
			var selected = new List<int>();
			var deselected = new List<int>();
			list.ItemSelect += (s, e) => selected.Add(e.ItemIndex);
			list.ItemDeselect += (s, e) => deselected.Add(e.ItemIndex);
			list.ItemCount = 3;
			DisplayObject[] items = list.GetDisplayedItems();
			Assert.Equal(3, items.Length);
			Action<int> touch = i => ((InteractiveObject)items[i]).DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END));

			// One selectable item: a new touch drops the oldest selection.
			touch(2);
			touch(0);
			Assert.Equal(new[] { 2, 0 }, selected);
			Assert.Equal(new[] { 2 }, deselected);
			Assert.Equal(0, list.SelectedIndex);

			// Touching the selection again keeps it, unless DeselectWhenSelected is set.
			touch(0);
			Assert.Equal(new[] { 2, 0 }, selected);
			list.DeselectWhenSelected = true;
			touch(0);
			Assert.Equal(new[] { 2, 0 }, deselected);
			Assert.Equal(ListView.INVALID_INDEX, list.SelectedIndex);

			// Two selectable items without DeselectOldest: a third touch is refused.
			list.MaxSelectableItems = 2;
			list.DeselectOldest = false;
			touch(1);
			touch(2);
			touch(0);
			Assert.Equal(new[] { 1, 2 }, list.SelectedIndexes);
		}

		[Fact]
		public void ViewsStackRunsTheActionsItsCallbacksAskForInTurn()
		{
			var views = new ViewsStack<DisplayObjectContainer> { DefaultContainer = new DisplayObjectContainer() };
			var a = new DisplayObjectContainer();
			var b = new DisplayObjectContainer();
			var c = new DisplayObjectContainer();
			var d = new DisplayObjectContainer();

			// Unshift on an empty stack adds the view.
			views.Unshift(a);
			Assert.Equal(new[] { a }, views);

			// A switch asked while a push is told to the listeners replaces the pushed view only.
			views.Change = (s, e) => { if (e.Target == b) views.Switch(c); };
			views.Push(b);
			Assert.Equal(new[] { a, c }, views);

			// A push asked while the last view is popped by PopAll runs once it is gone.
			views.Change = null;
			views.Pop();
			views.Change = (s, e) => { if (e.Action == ViewsStackActionArgs<DisplayObjectContainer>.ActionType.PopAll) views.Push(d); };
			views.PopAll();
			Assert.Equal(new[] { d }, views);
		}

		public class Point
		{
			public float X { get; set; }
			public float ScaleX { get; set; }
		}

		[Fact]
		public void TweenKeysFindTheirPropertyWhateverTheCase()
		{
			var target = new Point();
			var tween = Ixtarex.Engine.UI.Animation.Tween.To(target, 500f, new { x = 50f, ScaleX = 2f });
			tween.Kill(true);
			Assert.Equal(50f, target.X);
			Assert.Equal(2f, target.ScaleX);
		}
	}
}
