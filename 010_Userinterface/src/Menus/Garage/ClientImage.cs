/*
 * Draws a round client portrait inside an invisible 125-unit square. The square is used as a
 * layout reference, a grey background circle fills it, and a bitmap sits on top clipped by a
 * smaller circular mask, so a grey ring remains around the picture. The constructor builds all
 * children in one pass and then calls SetContent, which loads a fixed asset and fits and centres
 * it.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;


namespace UserInterface.Menus.Garage
{
    public class ClientImage : Sprite, IFastAccess
    {
        #region Fields
        /// <summary>
        /// Side of the bounds square and diameter of the background circle; the mask and image
        /// sizes are derived from it.
        /// </summary>
        private float _size = 125;
        /// <summary>
        /// Width of the grey ring left between the background edge and the masked image; the mask
        /// radius is 125 * 0.5 - 10 = 52.5.
        /// </summary>
        private float _borderSize = 10;
        
        #endregion

        #region Properties
        /// <summary>
        /// Bounds sprite, for fixing positions
        /// </summary>
        public Sprite bounds;
        private Sprite _bgCircle;
        private Sprite _imgMask;
        private BitmapBase _imgClient;
        #endregion
        public ClientImage()
        {
            Init();
        }
        #region Private functions

        private void Init()
        {
            #region Bound sprite
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0);
            bounds.Graphics.DrawRect(0, 0, _size, _size);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            this.AddChild(bounds);
            #endregion
            #region Bg circle

            _bgCircle = new Sprite();
            _bgCircle.Graphics.BeginFill(0x838D83);
            _bgCircle.Graphics.DrawCircle(0,0,_size * 0.5f);
            _bgCircle.Graphics.EndFill();
            this.AddChild(_bgCircle);
            // Circles are drawn around their local origin, so shifting by half the width (62.5)
            // centres the circle in the square.
            _bgCircle.X = bounds.X + _bgCircle.Width * 0.5f;
            _bgCircle.Y = bounds.Y + _bgCircle.Height * 0.5f;
            #endregion

            #region Client image

            _imgClient  = new BitmapBase();
            this.AddChild(_imgClient);
            #endregion

            #region Image mask
            _imgMask = new Sprite();
            _imgMask.Graphics.BeginFill(0);
            _imgMask.Graphics.DrawCircle(0,0,(_size) * 0.5f - _borderSize);
            _imgMask.Graphics.EndFill();
            this.AddChild(_imgMask);
            // The mask diameter is 105, so X = 52.5 + 10 = 62.5, the same centre as the background
            // circle.
            _imgMask.X = bounds.X + _imgMask.Width * 0.5f + _borderSize;
            _imgMask.Y = bounds.Y + _imgMask.Height * 0.5f + _borderSize;

            _imgClient.Mask = _imgMask;
            #endregion

            SetContent();
        }
        #endregion

        #region Public functions

        public void SetContent()
        {
            _imgClient.Img = UserInterface.Assets.tutorial.todo_button;
            _imgClient.Width = (_size - _borderSize);
            // Copies the horizontal scale to the vertical one, so the image keeps its aspect ratio
            // after its width is forced to 115.
            _imgClient.ScaleY = _imgClient.ScaleX;
            // Centres the image on the bounds, for example X = 62.5 - 115 * 0.5 = 5.
            _imgClient.X = bounds.X + bounds.Width * 0.5f - _imgClient.Width * 0.5f;
            _imgClient.Y = bounds.Y + bounds.Height * 0.5f - _imgClient.Height * 0.5f;
        }
        #endregion
    }
}
