/*
 * A horizontal slider sprite made of a tinted background, a fill bar, a dragger and a
 * near-transparent touch area. The children are built the first time the sprite is added to the
 * stage. Touch listeners are attached on each add and removed on each removal. A touch on the
 * bounds sprite starts tracking stage-wide moves until a touch ends. Each position is clamped into
 * the bounds and turned into PcentValue and Value, then ValueChange fires.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls;

using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Aspects;
using UserInterface.Utilities;

namespace UserInterface.Components.Generic
{
    public class ValueSlider : Sprite, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Value is converted to a fraction by dividing by MaxValue alone; MinValue only sets a
        /// lower limit and a reset position.
        /// </summary>
        public int MaxValue, MinValue;
        public uint _fillColor, _bgColor;
        public OnValueChange ValueChange;
        public Sprite bounds;

        private BitmapBase _bg;
        private BitmapBase _fill;
        private BitmapBase _dragger;

        private string _bgPath, _fillPath, _draggerPath;
        private Rectangle _size;
        private Rectangle _boundSize;

        private float _offsetY;

        private float _pcentValue, _value;
        private float _draggerSize;

        /// <summary>
        /// The width of BoundSize limits how far UpdatePosition lets the dragger travel.
        /// </summary>
        public Rectangle BoundSize
        {
            get { return _boundSize;}
        }

        public BitmapBase Bg
        {
            get
            {
                return _bg;
            }
        }

        public BitmapBase Fill
        {
            get
            {
                return _fill;
            }
        }

        /// <summary>
        /// Needs the children from ElementsSetup, so it can only be set after the first add to the
        /// stage. Example: MaxValue 100, width 200, value 25 gives fraction 0.25, and the dragger
        /// and fill both end at x 50.
        /// </summary>
        public float Value
        {
            get { return _value; }

            set
            {
                _value = value;
                _pcentValue = _value / MaxValue;

                if (_value != MinValue)
                {
                    _dragger.X = _size.Width * _pcentValue;
                    _fill.Width = _size.Width * _pcentValue;
                }
                else
                {
                    _dragger.X = 0;
                    // The fill is kept one unit wide instead of zero at the minimum.
                    _fill.Width = 1;
                }
            }
        }

        /// <summary>
        /// Updates the fraction, the clamped Value and the fill width, but leaves the dragger where
        /// it is; UpdatePosition relies on this after it has placed the dragger itself. Example:
        /// fraction 0.5 with MaxValue 100 and MinValue 10 gives Value 50; fraction 0.05 gives 5,
        /// raised to 10.
        /// </summary>
        public float PcentValue
        {
            get { return _pcentValue; }

            set
            {
                _pcentValue = value;
                
                _value = _pcentValue * MaxValue;

                if(_value < MinValue)
                    _value = MinValue;

                if (value != 0)
                {
                    _fill.Width = _size.Width * _pcentValue;
                }
                else
                {
                    _fill.Width = 1;
                }
            }
        }

        /// <summary>
        /// Same as PcentValue, but it also moves the dragger, for setting the slider from code.
        /// </summary>
        public float ForceValue
        {
            get { return _pcentValue; }

            set
            {
                _pcentValue = value;
                
                _value = _pcentValue * MaxValue;

                if(_value < MinValue)
                    _value = MinValue;

                if (value != 0)
                {
                    _dragger.X = _size.Width * value;
                    _fill.Width = _size.Width * value;
                }
                else
                {
                    _dragger.X = 0;
                    _fill.Width = 1;
                }
            }
        }

        public delegate void OnValueChange();

        public ValueSlider(Rectangle boundSize, Rectangle size, string bgPath, string fillPath, string draggerPath, float offsetY = 0, float draggerSize = 40, uint fillColor = 0x000000, uint bgColor = 0x000000)
        {
            this._size = size;
            this._bgPath = bgPath;
            this._fillPath = fillPath;
            this._draggerPath = draggerPath;

            this._offsetY = offsetY;

            this._draggerSize = draggerSize;

            this._fillColor = fillColor;
            this._bgColor = bgColor;

            this._boundSize = boundSize;

            AddedToStage += Init;
        }

        /// <summary>
        /// The null check makes later re-adds reuse the existing children and only reattach
        /// listeners.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            if (_bg == null)
                ElementsSetup();
            AddBaseEventListeners();
        }

        void ElementsSetup()
        {
            _bg = new BitmapBase();
            _bg.Img = _bgPath;
            AddChild(_bg);

            _bg.MouseEnabled = _bg.MouseChildren = false;
            _bg.Width = _size.Width;
            _bg.Height = _size.Height;

            Colorize.Tint(_bg, _bgColor);

            _fill = new BitmapBase();
            _fill.Img = _fillPath;
            AddChild(_fill);

            _fill.MouseEnabled = _fill.MouseChildren = false;
            _fill.Width = _size.Width;
            _fill.Height = _size.Height;

            Colorize.Tint(_fill, _fillColor);

            _dragger = new BitmapBase();
            _dragger.Img = _draggerPath;
            // After centring, only the height is set, and ScaleX copies ScaleY, so the dragger
            // keeps its aspect ratio at the requested size.
            _dragger.Center();
            _dragger.Height = _draggerSize;
            _dragger.ScaleX = _dragger.ScaleY;
            AddChild(_dragger);
            _dragger.MouseEnabled = _dragger.MouseChildren = false;

            //Center the slider by taking the height of the bg and dividing it by 2, then offsetting it via the _offsetY [float] variable
            _dragger.Y = _bg.Height * 0.5f + _offsetY;

            bounds = new Sprite();
            bounds.Graphics.BeginFill(0x000000);
            bounds.Graphics.DrawRect(0, 0, _boundSize.Width, _boundSize.Height);
            bounds.Graphics.EndFill();
            // The bounds sprite is drawn last so it lies on top and receives TouchBegin; its low
            // alpha keeps it almost invisible.
            bounds.Alpha = 0.01f;

            AddChild(bounds);
        }

        void AddBaseEventListeners()
        {
            RemovedFromStage += Destroy;
            this.bounds.TouchBegin += OnTouchBegin;
            // Touch end is caught on the stage, so releasing outside the slider still stops the
            // drag.
            this.Stage.CaptureTouchEnd += OnTouchEnd;
        }

        private void Destroy(object sender, EventArgs e)
        {
            RemoveBaseEventListeners();
        }

        void RemoveBaseEventListeners()
        {
            RemovedFromStage -= Destroy;
            this.bounds.TouchBegin -= OnTouchBegin;
            this.Stage.CaptureTouchEnd -= OnTouchEnd;
            // Move tracking is removed too, in case the slider leaves the stage in the middle of a
            // drag.
            this.Stage.TouchMove -= OnTouchMove;
        }

        void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            this.Stage.TouchMove -= OnTouchMove;
        }

        void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            UpdatePosition(touchEvent.GlobalPos);
            // Moves are tracked on the stage, not on bounds, so dragging past the edges keeps
            // updating the value, clamped below.
            this.Stage.TouchMove += OnTouchMove;
        }

        void OnTouchMove(object sender, TouchEventArgs touchEvent)
        {
            UpdatePosition(touchEvent.GlobalPos);
        }

        /// <summary>
        /// Converts the touch to the dragger's parent space and clamps it to the bounds span. The
        /// fraction is then taken against _size.Width, not the bounds width. Example: bounds at 0
        /// with width 200, size width 200 and a touch at local x 250 put the dragger at 200, giving
        /// PcentValue 1 and Value equal to MaxValue.
        /// </summary>
        void UpdatePosition(Vector2 pos)
        {
            float localPos = _dragger.Parent.GlobalToLocal(pos).X;

            if (localPos > bounds.X && localPos < bounds.X + bounds.Width)
            {
                _dragger.X = localPos;
            }
            else
            {
                if (localPos < bounds.X)
                    _dragger.X = bounds.X;

                if (localPos > bounds.X + bounds.Width)
                    _dragger.X = bounds.X + bounds.Width;
            }

            PcentValue = _dragger.X / _size.Width;
            if (ValueChange != null)
                ValueChange();
        }
    }


}
