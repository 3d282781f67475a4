/*
 * Implements two scroll and slider widgets in one control, chosen by constructor. The first draws
 * a tinted track with a fill bar whose size and offset follow the listHeight, viewportHeight and
 * listPosition properties through UpdateVisuals. The second builds a horizontal slider from a
 * slot, a draggable handle, a highlight drawn from the slot start to the handle and an optional
 * percent label. Touches start on the control, drags and releases are tracked on the stage, and
 * each release snaps the handle to one of three positions and hands the result to GraphicsView by
 * the control's Name.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Sequences;

namespace UserInterface.Widgets
{
	internal class ScrollBar : Control
	{
        /// <summary>
        /// Setting the position passes the range 0 to listHeight minus viewportHeight to
        /// GameMath.Clamp, then redraws the fill.
        /// </summary>
        public float listPosition
        {
            get
            {
                return _listPosition;
            }
            set
            {
                _listPosition = GameMath.Clamp(value, 0, _listHeight - _viewportHeight);
                UpdateVisuals();
            }
        }

        /// <summary>
        /// Values of zero or below become 1, so the ratios in UpdateVisuals never divide by zero.
        /// </summary>
        public float listHeight
        {
            get
            {
                return _listHeight;
            }
            set
            {
                _listHeight = value;

                if (_listHeight <= 0)
                    _listHeight = 1;

                UpdateVisuals();
            }
        }

        public float viewportHeight
        {
            get
            {
                return _viewportHeight;
            }
            set
            {
                _viewportHeight = value;
                
                if (_viewportHeight <= 0)
                    _viewportHeight = 1;

                UpdateVisuals();
            }
        }


		public Sprite _slot;
		public Sprite _handle;
		public Sprite _effect;

		private Textfield _sliderValueShowed;
		private bool _isShowSliderValue;
		private float _widthSlotSlider;
		private float _heightSlotSlider;

		/// <summary>
		/// Stage position of the previous touch event; Move takes each drag step as the difference
		/// from it.
		/// </summary>
		private Vector2 _lastPos;
		public float _sliderValue;

		/// <summary>
		/// Pixel margins used by the touch hit tests: _deficitPosX widens the handle horizontally,
		/// _deficitPosY shifts the handle and slot areas down.
		/// </summary>
		public float _deficitHandleBg = 8;
		public float _deficitPosX = 20;
		public float _deficitPosY = 215;
		public float _handleSize = 24;

		/// <summary>
		/// _move records whether the current touch started on the handle; _captureInputs records
		/// that move events now arrive through the stage's capture phase.
		/// </summary>
		private bool _move = false;
		private bool _captureInputs = false;

		private const float _minRenderScaleValue = 0.5f;
		private const uint _efectColor = 0xCCFFFF; 

		private Rectangle _handleBound;
		private Rectangle _slotBound;
		private Rectangle _sliderEffectBound;

		NineSliceSprite _bg;
		NineSliceSprite _fill;
        private float _listHeight = 1;
        private float _viewportHeight = 1;
        private float _listPosition;

		/// <summary>
		/// Scrollbar mode: the background fills the whole anchor area and the fill is stacked above
		/// it.
		/// </summary>
		public ScrollBar(float width, float height, string img, uint bgColor, uint fillColor)
		{
			this.AnchorBounds = new Rectangle(0, 0, width, height);

			_bg = new NineSliceSprite(img, width, height, 0, 0, 0, 0);
            Utilities.Colorize.Tint(_bg, bgColor, 100);
			this.AddChild(_bg);

			// The fill starts at zero height; UpdateVisuals gives it its real size.
			_fill = new NineSliceSprite(img, width, 0, 0, 0, 0, 0);
         
            Utilities.Colorize.Tint(_fill, fillColor, 100);
			this.AddChild(_fill);     

            UpdateVisuals();

        }


		/// <summary>
		/// Slider mode: the handle starts at slotPosX plus sliderValue times the slot width, so
		/// slot 100, width 200 and value 0.5 put it at 200.
		/// </summary>
		public ScrollBar(string name, Sprite slot, Sprite handle, float slotPosX, float slotPosY, float sliderValue, float widthSlotSlider, float heightSlider, bool isShowSliderValue)
		{	
			this.Name = name;
			_slot = slot;
			_handle = handle;
			
            _widthSlotSlider = widthSlotSlider;
            _heightSlotSlider = heightSlider;
			
			_slot.X = slotPosX;
			_slot.Y = slotPosY;
			_handle.X = slotPosX + (sliderValue * _widthSlotSlider);
			_sliderValue = sliderValue;

			this._isShowSliderValue = isShowSliderValue;
            
			// Touch input is only listened for while the control is on the stage.
			this.AddedToStage += AddedToStageHandler;
		    this.RemovedFromStage += RemovedFromStageHandler;
			
			CreateSlider();
		}		

		public void CreateSlider()
		{
			_slot.Graphics.BeginFill(Color32.Black);
			_slot.Graphics.DrawRect(0, 0, _widthSlotSlider, _heightSlotSlider);
			_slot.Graphics.EndFill();
			this.AddChild(_slot);

            // The handle is raised by half of _handleSize and drawn _handleSize larger than the
            // slot height, so it overhangs the slot.
            _handle.Y = _slot.Y - (_handleSize / 2);
			_handle.Graphics.BeginFill(Color32.White);
			_handle.Graphics.DrawRect(0, 0, _heightSlotSlider + _handleSize, _heightSlotSlider + _handleSize);
			_handle.Graphics.EndFill();

			_effect = new Sprite();

			_effect.Graphics.BeginFill(_efectColor);
			// The highlight runs from the slot start to the handle, with its width held at zero
			// when the handle is left of the slot.
			_effect.Graphics.DrawRect(_slot.X, _slot.Y, (_handle.X - _slot.X > 0) ? (_handle.X - _slot.X) : 0, _heightSlotSlider);
			_effect.Graphics.EndFill();
			this.AddChild(_effect);

			if(_isShowSliderValue)
			{
				_sliderValueShowed = new Textfield()
				{
					Text = (50 + (_sliderValue * 100)).ToString() + "%",
					Width = 50,
					X = _handle.X,
					Y = _slot.Y - 75,
					Height = 86,
					FontName = "rajdhani_semibold",
					TextColor = 0x89B0F3,
					Align = TextFormatAlign.Center,
					VAlign = TextFormatVAlign.Middle,
					AntiSpillType = AntiSpillType.None,
					FontSize = 40
				};

				this.AddChild(_sliderValueShowed);
			}
			
            
			// The handle is added last so it draws over the slot, highlight and label.
			this.AddChild(_handle);
		}
		
		private void AddedToStageHandler(object sender, EventArgs e)
		{
			this.TouchBegin += TouchBeginHandler;
		}

		/// <summary>
		/// Stage handlers are removed too, so a drag in progress stops when the control leaves the
		/// stage.
		/// </summary>
		private void RemovedFromStageHandler(object sender, EventArgs e)
		{
			this.TouchBegin -= TouchBeginHandler;
			
			this.Stage.TouchMove -= TouchMoveHandler;
			this.Stage.TouchEnd -= TouchEndHandler;
		}

        
		/// <summary>
		/// Bounds are taken in this control's coordinates and cached for CheckMove, Move and
		/// CapHandlePos during the drag.
		/// </summary>
		private void TouchBeginHandler(object sender, TouchEventArgs e)
		{
			_handleBound = _handle.GetBounds(this);
			_slotBound = _slot.GetBounds(this);

			_move = CheckMove(e.StagePos);

			if (_move)
            {
				this.Stage.TouchMove += TouchMoveHandler;
			}

			// A tap inside the slot area, widened right by one handle width and down by
			// _deficitPosY, jumps the handle straight to the tap.
			if ((e.StagePos.X > _slotBound.Left) && (e.StagePos.X < _slotBound.Right + _handleBound.Width) &&
				(e.StagePos.Y > _slotBound.Top) && (e.StagePos.Y < _slotBound.Bottom + _deficitPosY))
			{
				_handle.X = e.StagePos.X;
				CapHandlePos();
				UpdateEffect();
			}

			_lastPos = e.StagePos;

            
			// TouchEnd is subscribed on every touch, even when no drag started, so each release
			// snaps and reports a setting.
			this.Stage.TouchEnd += TouchEndHandler;
		}

		/// <summary>
		/// True when the point lies within the handle's horizontal span widened by _deficitPosX on
		/// each side and within its vertical span moved down by _deficitPosY.
		/// </summary>
		private bool CheckMove(Vector2 lastPos)
        {
			return ((lastPos.X >= (_handleBound.Left - _deficitPosX)) && (lastPos.X <= (_handleBound.Right + _deficitPosX)) &&
					(lastPos.Y >= (_handleBound.Top + _deficitPosY)) && (lastPos.Y <= (_handleBound.Bottom + _deficitPosY)));
		}

		private void TouchMoveHandler(object sender, TouchEventArgs e)
		{     
            if (_move)
			{
                Move(e);
			}
		}

        /// <summary>
        /// The handle moves by the horizontal difference since the last event, limited to the
        /// slot's right end, and only while the touch stays over the slot span.
        /// </summary>
        private void Move(TouchEventArgs e)
        {
            Vector2 mouseDelta = e.StagePos - _lastPos;

            if (e.StagePos.X >= _slotBound.Left && e.StagePos.X <= _slotBound.Right + _handleBound.Width)
            {                
                if (_handle.X + mouseDelta.X <= _slot.X + _slot.Width)
                {
                    _handle.X += mouseDelta.X;
                }
                else
                {
                    _handle.X = _slot.X + _slot.Width;
                }

                if (_isShowSliderValue)
                {
                    UpdateSliderValue();
                }

                UpdateEffect();
            }

            CapHandlePos();
            _lastPos = e.StagePos;

           
			// Once a step is more horizontal than vertical, the handler moves from TouchMove to
			// CaptureTouchMove; after that StopImmediatePropaggation is called on every move
			// event.
			if (!_captureInputs && Math.Abs(mouseDelta.X) > Math.Abs(mouseDelta.Y))
			{
				this.Stage.TouchMove -= TouchMoveHandler;
				this.Stage.CaptureTouchMove += TouchMoveHandler;
				_captureInputs = true;
			}

			if (_captureInputs)
				e.StopImmediatePropaggation();            
        }
		
		private void UpdateEffect()
		{
			_effect.Graphics.Clear();
			_effect.Graphics.BeginFill(_efectColor);
			_effect.Graphics.DrawRect(_slot.X, _slot.Y, _handle.X - _slot.X, _heightSlotSlider);
			_effect.Graphics.EndFill();
		}

		private void TouchEndHandler(object sender, TouchEventArgs e)
		{            
            DetectUserSetting(this.Name);           
			UpdateEffect();
			this.Stage.CaptureTouchMove -= TouchMoveHandler;
			this.Stage.TouchMove -= TouchMoveHandler;
			this.Stage.TouchEnd -= TouchEndHandler;
			_captureInputs = false;
		}

		/// <summary>
		/// Clamps the handle to the cached slot bounds and clears the highlight when the handle
		/// reaches the slot start.
		/// </summary>
		private void CapHandlePos()
		{
			if (_handle.X < _slotBound.Left)
				_handle.X = _slotBound.Left;

			if (_handle.X > _slotBound.Right)
				_handle.X = _slotBound.Right;

			if (_handle.X <= _slot.X)
				_effect.Graphics.Clear();
		}
        
        /// <summary>
        /// The bar is hidden when the whole list fits. For example, list 400, viewport 100 and
        /// height 200 give a fill 50 high, and position 150 puts it at Y 75.
        /// </summary>
        private void UpdateVisuals()
        {
            if (_listHeight <= _viewportHeight)
            {
                this.Visible = false;
            }
            else
            {
                this.Visible = true;

                _fill.Height = (_viewportHeight / _listHeight) * this.AnchorBounds.Height;
                _fill.Y = (_listPosition / _listHeight) * this.AnchorBounds.Height;
            }
        }

        /// <summary>
        /// Snaps at the quarter points for every slider name. With slot X 100 and width 200, the
        /// thresholds are 150 and 250: a handle at 140 goes to 100 (GPU_LOW), 200 stays at 200
        /// (GPU_MEDIUM) and 260 goes to 300 (GPU_HIGH).
        /// </summary>
        private void DetectUserSetting(string typeSlider)
		{
			String setting = "";
		    const float _middleValue= 0.5f;
			float middleTinySlot = _slot.X + _widthSlotSlider / 2;
			float endTinySlot = _slot.X + _widthSlotSlider;
			float startCompareValue = _slot.X + _widthSlotSlider / 4;
			float endCompareValue = _slot.X + (_widthSlotSlider * 3) / 4;
            
			if(_handle.X < startCompareValue)
			{
				_handle.X = _slot.X;
				if(typeSlider == "GPU")
				{
					setting = "GPU_LOW";	
				}
			}
			else if(_handle.X >= startCompareValue && _handle.X <= endCompareValue)
			{
				_handle.X = middleTinySlot;
				if(typeSlider == "GPU")
				{
					setting = "GPU_MEDIUM";	
				}
            }
			else if(_handle.X > endCompareValue)
			{
				_handle.X = endTinySlot;
				if(typeSlider == "GPU")
				{
					setting = "GPU_HIGH";	
				}
			}

		    if (_isShowSliderValue)
		    {
		        UpdateSliderValue();
		    }

		    // The snapped fraction 0, 0.5 or 1 is offset by 0.5, so the render scale reported is
		    // 0.5, 1.0 or 1.5.
		    if (typeSlider == "RenderScale")
            {
                _sliderValue = (_handle.X - _slot.X) / _widthSlotSlider > 0 ? (_handle.X - _slot.X) / _widthSlotSlider : 0;
                Setting.Tabs.GraphicsView.Instance.UpdateRenderScaleUserSetting(_sliderValue + _middleValue);
            }
			else if(typeSlider == "GPU")
			{
                Setting.Tabs.GraphicsView.Instance.UpdateGPUUserSetting(setting);				
			}
		}
		

		/// <summary>
		/// The label follows the handle 15 pixels to its left, but only while the handle lies
		/// within the slot.
		/// </summary>
		private void UpdateSliderValue()
		{
			if((_handle.X >= _slot.X) && (_handle.X <= _slot.X + _slot.Width))
			{
				_sliderValueShowed.X = _handle.X - 15;
			}

		    // percent = (currentValue - minValue) / (percent step), percent step = maxValue - minValue = 1, minValue = 0
			 _sliderValue = (_handle.X - _slot.X) / _widthSlotSlider > 0 ? (_handle.X - _slot.X) / _widthSlotSlider : 0;
			// The fraction is shown as 50 plus 100 times its value, so 0 shows 50% and 1 shows
			// 150%, matching the render scale reported on release.
			_sliderValueShowed.Text = ((int)(50 + (_sliderValue * 100))).ToString() + "%"; 
		}        
	}
}
