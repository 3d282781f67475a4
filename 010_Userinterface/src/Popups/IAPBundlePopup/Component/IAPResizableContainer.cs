/*
 * Container that holds its own width and height and derives its anchor bounds from them. Setting
 * either dimension calls the virtual Resize with the other stored value, then redraws. ShowBounds
 * either fills the bounds with a black rectangle or clears the drawing. ForceNoResize is only
 * stored here, for subclasses to read.
 */
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface;
using FastAccess = Ixtarex.Aspects.FastAccessAttribute;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Game;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    public class IAPResizableContainer : ContainerControl
    {
        /// <summary>
        /// No initial values, so both start at 0 until set.
        /// </summary>
        protected float _width;
        protected float _height;

        protected bool _forceNoResize = false;
        public bool ForceNoResize
        {
            get { return _forceNoResize; }
            set { _forceNoResize = value; }
        }
        private bool _showBounds = false;
        public bool ShowBounds { get => _showBounds; set { _showBounds = value; UpdateGraphics(); } }
        public float ContainerWidth
        {
            get => _width;
            set
            {
                _width = value;
                // The other dimension is passed as stored. Setting a width of 200 before any
                // height gives 200 by 0 bounds.
                Resize(_width, _height);
            }
        }
        public float ContainerHeight
        {
            get => _height;
            set
            {
                _height = value;
                Resize(_width, _height);
            }
        }
        public IAPResizableContainer()
        {
        }
        /// <summary>
        /// Virtual so subclasses can add layout. An override should still set the anchor bounds,
        /// which UpdateGraphics reads.
        /// </summary>
        protected virtual void Resize(float width, float height)
        {
            _width = width;
            _height = height;
            AnchorBounds = new Rectangle(0, 0, _width, _height);
            UpdateGraphics();
        }

        protected void UpdateGraphics()
        {
            // Draws with the current anchor bounds, so Resize sets them before calling this.
            if (_showBounds)
            {
                Graphics.BeginFill(0x000000);
                Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height);
                Graphics.EndFill();
            }
            else
            {
                Graphics.Clear();
            }
        }
    }
}
