/*
 * Shows a vertically scrolling list of livery layers under a count label, with tap selection,
 * selection by index and drag-and-drop swapping of two layers. SetContent supplies the data, and
 * the list calls OnLiveryLibData to fill each visible LiveryView and hook its grab event. Show
 * attaches stage-wide touch handlers, and Hide or removal from the stage detaches them. While an
 * item is grabbed, touch moves track the finger, Advance scrolls the list when the finger is near
 * the top or bottom, and releasing over another visible item raises onSwapLiveries.
 */
using System;
using System.Collections.Generic;
using UserInterface;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Components.PlayerProfile;
using UserInterface.Controls;
using Ixtarex.Aspects;

namespace UserInterface.Menus.CarCenter
{
	[FastAccess]
	public class LiveryLayersView : Control, IFastAccess
	{
	    public delegate void OnLiverySelected (LiveryView livery);
	    public delegate void OnSwapLiveries (LiveryView first, LiveryView second);
	    public event OnLiverySelected onLiverySelected;
	    public event OnSwapLiveries onSwapLiveries;
	    /// <summary>
	    /// Data index of the selected livery, or -1 when none is selected.
	    /// </summary>
	    private int _selectedLivery = -1;
	    /// <summary>
	    /// Index passed to Select that waits for the list to stop scrolling, or -1 when nothing is
	    /// pending.
	    /// </summary>
	    private int _liveryToSelect = -1;

	    private ScrollingList _liveryLayers;
        private List<CustomizationComponent.Livery> _liverySet;
        private GrabbableLivery _grabbed;
	    private Vector2 _startPos;
		private TextBase _label;
		
		/// <summary>
		/// Latest drag position converted to the parent's coordinate space; Advance tests it
		/// against the scroll zones.
		/// </summary>
		private Vector2 _lastStagePos;
		private Rectangle _topZone;
		private Rectangle _bottomZone;

		/// <summary>
		/// True while a Select waits for the list to stop moving; taps and grabs are ignored
		/// meanwhile.
		/// </summary>
		private bool _listIsMoving = false;

		private const float _scrollSpeed = 55f;

		private const float _zoneHeight = 250f;
		private const float _liverySpacing = 5f;
	    private const float _listMargin = 23.5f;
	    private const float _listTopMargin = 40f;

		public LiveryLayersView (float width, float height)
		{
            this.AnchorBounds = new Rectangle(0, 0, width, height);
		    // Both zones are 250 tall; with a height of 800 the bottom zone covers Y 550 to 800.
		    _topZone = new Rectangle(0, 0, AnchorBounds.Width, _zoneHeight);
		    _bottomZone = new Rectangle(0, AnchorBounds.Height - _zoneHeight, AnchorBounds.Width, _zoneHeight);

		    _label = new TextBase();
		    _label.Name = "_label";
		    _label.FontSize = 30;
		    _label.Width = AnchorBounds.Width;
		    _label.Height = _listTopMargin;
		    _label.FontName = "rajdhani_semibold";
		    _label.TextColor = 0xC2F8FFu;
            _label.Align = TextFormatAlign.Center;
		    _label.VAlign = TextFormatVAlign.Bottom;
		    _label.Text = "1/50";
		    _label.MouseEnabled = false;
		    AddChild(_label);


            var liveryList = new ContainerControl();
		    // The 47 taken off the width equals the 23.5 margin on each side.
		    liveryList.AnchorBounds = new Rectangle(0, 0, width - 47f, height - _listTopMargin);
		    liveryList.X = _listMargin;
		    liveryList.Y = _listTopMargin;
            AddChild(liveryList);

            float liveryWidth = width - 47;
		    // These sizes are static, so every LiveryView becomes a square as wide as the list.
		    LiveryView.width = liveryWidth;
		    LiveryView.height = liveryWidth;

            var layout = new VerticalLayout();
            layout.HSpacing = _liverySpacing;
            layout.HAnchor = HorizontalAnchor.Center;
		    layout.VAnchor = VerticalAnchor.Top;
		    var innerBounds = new Rectangle(0, 0, liveryList.AnchorBounds.Width, liveryList.AnchorBounds.Height - 20);
		    var outerBounds = new Rectangle(0, -10000, liveryList.AnchorBounds.Width, liveryList.AnchorBounds.Height + 20000);
            // The mask is 15 shorter than the list area and clips items scrolled outside it.
            var _maskSprite = new RectangleSprite(new Rectangle(0, 0, liveryList.AnchorBounds.Width, liveryList.AnchorBounds.Height - 15), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
			_maskSprite.MouseEnabled = _maskSprite.MouseChildren = false;


			_liveryLayers = new ScrollingList(typeof(LiveryView))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = _maskSprite
            };
			_liveryLayers.AddChild(_maskSprite);
            _liveryLayers.ItemData += OnLiveryLibData;
            _liveryLayers.ItemTap += OnLiveryLibTap;
            _liveryLayers.MoveEnd += OnMoveEnd;
            liveryList.AddChild(_liveryLayers);

            // The view starts hidden, and Show later attaches the touch handlers.
            Visible = false;
			// Detaches the stage touch handlers when the view leaves the stage without Hide being
			// called.
			RemovedFromStage += OnRemoved;
        }

		private void OnRemoved(object sender, System.EventArgs e)
		{
			Stage.CaptureTouchBegin -= OnTouchBegin;
			Stage.CaptureTouchMove -= OnTouchMove;
			Stage.CaptureTouchEnd -= OnTouchEnd;
		}

        /// <summary>
        /// Resetting ItemCount can move the scroll position, so it is saved and restored
        /// afterwards. The label shows the count out of 50.
        /// </summary>
        public void SetContent(List<CustomizationComponent.Livery> liverySet)
        {
            _liverySet = liverySet;

            // save the position in list, set it again
			float savedPos = _liveryLayers.Position;
            _liveryLayers.ItemCount = _liverySet.Count;
			_liveryLayers.Position = savedPos;

			_label.Text = _liverySet.Count.ToString() + "/50";
        }

        public void Show()
        {
            Visible = true;
			Stage.CaptureTouchBegin += OnTouchBegin;
			Stage.CaptureTouchMove += OnTouchMove;
			Stage.CaptureTouchEnd += OnTouchEnd;
		}

        public void Hide()
        {
            Visible = false;
			Stage.CaptureTouchBegin -= OnTouchBegin;
			Stage.CaptureTouchMove -= OnTouchMove;
			Stage.CaptureTouchEnd -= OnTouchEnd;

			// We automatically release if the view is hidden midway (for other reasons than the view being destroyed)
			if (_grabbed != null)
			{
				_grabbed.Release();
				_grabbed = null;
			}
        }

		/// <summary>
		/// Scrolls the list to the index. An item that already exists is selected at once;
		/// otherwise the selection waits until OnMoveEnd. The previous selection is not deselected
		/// here.
		/// </summary>
		public void Select(int layerIndex)
		{
            DisplayObject item = _liveryLayers.GetItemByDataIndex(layerIndex);
			_liveryLayers.Value = layerIndex;
            _liveryToSelect = layerIndex;

            var liveryControl = _liveryLayers.GetItemByDataIndex(_liveryToSelect) as LiveryView;
            if (liveryControl != null)
            {
                // select already created item
                liveryControl.Select();
                onLiverySelected?.Invoke(liveryControl);
                _selectedLivery = _liveryToSelect;
                _liveryToSelect = -1;
            }
            else
            {
                // select livery after list is finished moving
                _listIsMoving = true;
            }
        }

		/// <summary>
		/// Completes a selection deferred by Select once scrolling ends, and clears the moving flag
		/// either way.
		/// </summary>
		private void OnMoveEnd(object sender, MoveEventArgs e)
		{
			_listIsMoving = false;

		    if (_liveryToSelect == -1)
                return;

		    var liveryControl = _liveryLayers.GetItemByDataIndex(_liveryToSelect) as LiveryView;
		    liveryControl.Select();
		    onLiverySelected?.Invoke(liveryControl);
		    _selectedLivery = _liveryToSelect;
		    _liveryToSelect = -1;

        }

        /// <summary>
        /// Deselects only the item currently displayed for that index, and raises no
        /// onLiverySelected event.
        /// </summary>
        public void DeselectAll()
        {
            if (_selectedLivery == -1)
                return;

            var liveryControl = _liveryLayers.GetItemByDataIndex(_selectedLivery) as LiveryView;
            liveryControl?.Deselect();

            _selectedLivery = -1;
        }

		private void OnLiveryLibHold(object sender, ListViewItemEventArgs e)
		{
		}
		
		private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
		{
			// Stored so that a grab starting later from this touch can use the original press
			// point.
			_startPos = touchEvent.StagePos;
		}

		private void OnTouchMove(object sender, TouchEventArgs touchEvent)
		{
			if (_grabbed != null)
			{
				// Converts from stage space to global space, then into the parent's local space.
				_lastStagePos = Stage.LocalToGlobal(touchEvent.StagePos);
				_lastStagePos = Parent.GlobalToLocal(_lastStagePos);
				_grabbed.Move(touchEvent.StagePos);
			}
		}

		private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (_grabbed != null)
			{
				// The icon's centre is read before Release, then matched against the other
				// displayed items. Only the first item that contains it receives the swap.
				Vector2 center = _grabbed.Icon.GetBounds(this).Center;
			    LiveryView first = _grabbed.Livery;
                _grabbed.Release();
				_grabbed = null;

				foreach (var item in _liveryLayers.GetDisplayedItems() )
				{
                    var livery = item as LiveryView;
				    if (livery == first)
				        continue;

					if (livery.GetBounds(this).ContainsPoint(center))
					{
					    onSwapLiveries?.Invoke(first, livery);
						break;
					}
				}
			}
		}

		/// <summary>
		/// A tap while a selection is pending is ignored. Tapping the selected index again
		/// deselects it and reports null; tapping another index moves the selection there.
		/// </summary>
		private void OnLiveryLibTap(object sender, ListViewItemEventArgs e)
		{
            if (_listIsMoving)
                return;
		    
            if (_selectedLivery != -1)
            {
                var item = _liveryLayers.GetItemByDataIndex(_selectedLivery) as LiveryView;
                item?.Deselect();
            }

			var livery = e.DisplayItem as LiveryView;

		    if (_selectedLivery != e.ItemIndex)
		    {
                livery.Select();
                onLiverySelected?.Invoke(livery);
                _selectedLivery = e.ItemIndex;
            }
            else
            {
			   livery.Deselect();
                onLiverySelected?.Invoke(null);
                _selectedLivery = -1;
            }
        }

        private void OnLiveryLibData(object sender, ListViewItemEventArgs e)
        {
            // set display livery content
            var livery = _liverySet[e.ItemIndex];
            var item = e.DisplayItem as LiveryView;
            // Display items are reused for different indices, so the handler is removed before
            // being added to keep exactly one subscription.
            item.OnGrabLivery -= OnGrabLivery;
            item.OnGrabLivery += OnGrabLivery;
            // The selected flag is passed here so a reused item shows the right state after
            // scrolling.
            item?.SetContent(livery.ImageData, (Ixtarex.Engine.Color)Ixtarex.Engine.Color32.FromARGB(livery.Color), e.ItemIndex, _selectedLivery == e.ItemIndex, null);
        }

		/// <summary>
		/// Only one livery can be grabbed at a time. The grab starts at the recorded touch-start
		/// point, stops the list's own scrolling and turns on Advance.
		/// </summary>
		private void OnGrabLivery (LiveryView item)
		{
			// exit if this is moving
		    if (_listIsMoving)
		        return;

		    if (_grabbed == null)
		    {
			    _lastStagePos = Stage.LocalToGlobal(_startPos);
			    _lastStagePos = Parent.GlobalToLocal(_lastStagePos);
			    _grabbed = item.GetGrabbable();
			    _grabbed.Grab(this, _startPos);
                _liveryLayers.StopMoving();

				NeedsAdvance = true;
			}
		}

        /// <summary>
        /// Runs every frame while a livery is grabbed and turns itself off after release.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);

			if (_grabbed != null)
			{
				NeedsAdvance = true;

				if (_topZone.ContainsPoint(_lastStagePos))
				{
					float deltaPos = Math.Max(_topZone.Y, _lastStagePos.Y);
					// Speed grows toward the top edge: with the zone at Y 0 and height 250, a
					// finger at Y 50 gives 1 - 50/250 = 0.8, so Position rises by 44 per frame.
					float scrollSpeed = 1f - (deltaPos / (_topZone.Y + _topZone.Height));

					if (_liveryLayers.PositionRatio > 0)
					{
						_liveryLayers.Position += scrollSpeed * _scrollSpeed;
					}
				}

				if (_bottomZone.ContainsPoint(_lastStagePos))
				{
					float deltaPos = Math.Min(_bottomZone.Y + _bottomZone.Height, _lastStagePos.Y);
					// Speed grows toward the bottom edge: with the zone at 550 to 800, a finger at
					// Y 750 gives (750 - 550)/250 = 0.8, so Position drops by 44 per frame.
					float scrollSpeed = (deltaPos - _bottomZone.Y) / _bottomZone.Height;

					if (_liveryLayers.PositionRatio < 1 )
					{
						_liveryLayers.Position -= scrollSpeed * _scrollSpeed;
					}
				}
			}
			else
			{
				NeedsAdvance = false;
			}
		}
	}
}
