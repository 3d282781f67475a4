/*
 * Loads an image file asynchronously into a child Bitmap and fits it into a target rectangle
 * according to a scale mode. Setting ImagePath or calling Load fetches BasePath + PrefixPath +
 * path. If a newer path was requested in the meantime, the result is dropped; otherwise the loader
 * resizes the bitmap, clears the placeholder fill and raises DoneLoading. Width and Height
 * assigned before the control has valid bounds are held in private fields and applied to the base
 * size only during Resize.
 */
#region Framework usings
using System;
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Templates;
using Ixtarex.Util;
#endregion

namespace Ixtarex.Engine.UI.Controls
{
    [Obsolete("Use Ixtarex.Engine.UI.Sprites.ImageSprite instead.")]
    public class ImageLoader : Control
    {
        public delegate void DoneLoadingDelegate(object sender, ImageLoadingResult result);

        public enum ScaleModes : int
        {
            SHOW_ALL = 0,
            EXACT_FIT = 1,
            NO_BORDER = 2,
            NO_SCALE = 3,
        }

        public event DoneLoadingDelegate DoneLoading;

        /// <summary>
        /// Pending size set while GetBounds(this) is not valid; a non-zero value is pushed to
        /// base.Width/Height in Resize and then reset to 0.
        /// </summary>
        private float alteredWidth = 0;
        private float alteredHeight = 0;

        protected string _imagePath;

        protected Bitmap bitmap;

        public ScaleModes ScaleMode { get; set; }

        public Rectangle Bounds { get; set; }

        public bool DisplayLoadingIcon { get; set; }

        /// <summary>
        /// Reads and writes the base width only once the control's own bounds are valid; before
        /// that it uses alteredWidth, so a width set early survives until Resize applies it.
        /// </summary>
        public override float Width
        {
            get
            {
                if (GetBounds(this).IsValid)
                {
                    return base.Width;
                }
                return alteredWidth;
            }
            set
            {
                if (GetBounds(this).IsValid)
                {
                    base.Width = value;
                }
                else
                {
                    alteredWidth = value;
                }
            }
        }

        /// <summary>
        /// Same deferral as Width, through alteredHeight.
        /// </summary>
        public override float Height
        {
            get
            {
                if (GetBounds(this).IsValid)
                {
                    return base.Height;
                }
                else
                {
                    return alteredHeight;
                }

            }
            set
            {
                if (GetBounds(this).IsValid)
                {
                    base.Height = value;
                }
                else
                {
                    alteredHeight = value;
                }
            }
        }

        public string PrefixPath { get; set; } = "";
        public string BasePath { get; set; }

        [FileName("ImagePath", "*.png;*.tga")]
        public virtual string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                // Only a changed path triggers a load; Load is started without being awaited, so
                // completion is reported through DoneLoading.
                if (_imagePath != value)
                {
                    _imagePath = value;
                    Load(value);
                }
            }
        }
        [TemplateIgnore(true)]
        public Bitmap Bitmap { get { return bitmap; } }

        public ImageLoader() : this(new Rectangle())
        {

        }

        /// <summary>
        /// The bounds constructor runs first, so bitmap exists before assigning ImagePath starts
        /// the load.
        /// </summary>
        public ImageLoader(string path, Rectangle bounds = new Rectangle()) : this(bounds)
        {
            ImagePath = path;
        }

        public ImageLoader(Rectangle bounds)
        {
            Bounds = bounds;

            // Without a usable target rectangle there is nothing to fit into, so the image keeps
            // its natural size.
            ScaleMode = Bounds.IsValid ? ScaleModes.SHOW_ALL : ScaleModes.NO_SCALE;

            bitmap = new Bitmap();
            AddChild(bitmap);

            AddLoadingIcon();
        }

        public virtual void AddLoadingIcon()
        {
            if (!DisplayLoadingIcon)
            {
                return;
            }

            Graphics.BeginFill(Color32.DarkGray);
            Graphics.DrawRect(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            Graphics.EndFill();
        }

        public virtual void RemoveLoadingIcon()
        {
            Graphics.Clear();
        }

        public virtual async Task<ImageLoadingResult> Load(string imgPath)
        {
            // Recorded before the await so the check after it can detect that another Load or
            // ImagePath change happened in between.
            _imagePath = imgPath;

            BitmapData data = await BitmapData.FromFileAsync(BasePath + PrefixPath + imgPath);

            // A newer path was requested while this load was pending; its load applies instead.
            if (_imagePath != imgPath)
            {
                return new ImageLoadingResult(false);
            }

            ImageLoadingResult result = new ImageLoadingResult(false);
            // A null result counts as failure; the previous bitmap data and the placeholder fill
            // are left as they were.
            if (data == null)
            {
                result.Success = false;
                if (DoneLoading != null)
                {
                    DoneLoading(this, result);
                }
                return result;
            }

            // Resetting the scale first makes Resize measure the new data at its unscaled size
            // instead of under the previous image's scale.
            bitmap.ScaleX = bitmap.ScaleY = 1;
            bitmap.BitmapData = data;
            Resize();
            RemoveLoadingIcon();

            result.Success = true;

            if (DoneLoading != null)
            {
                DoneLoading(this, result);
            }

            return result;
        }

        protected virtual void Resize()
        {
            // Bounds can be filled in late: from a pending width and height when both are
            // non-zero, otherwise from the control's current bounds.
            if (!Bounds.IsValid)
            {
                if (alteredWidth != 0 && alteredHeight != 0)
                    Bounds = new Rectangle(0, 0, alteredWidth, alteredHeight);
                else
                    Bounds = GetBounds(this);
            }
            // Still no usable rectangle: no placement, the pending sizes stay stored and no layout
            // update happens.
            if (!Bounds.IsValid)
            {
                return;
            }

            if (ScaleMode == ScaleModes.NO_SCALE)
            {
                bitmap.X = Bounds.X;
                bitmap.Y = Bounds.Y;

            }
            else if (ScaleMode == ScaleModes.EXACT_FIT)
            {
                bitmap.Width = Bounds.Width;
                bitmap.Height = Bounds.Height;
                bitmap.X = Bounds.X;
                bitmap.Y = Bounds.Y;
            }
            else
            {
                // Example: a 200x100 bitmap in 100x100 bounds has a ratio of 2 against 1, so
                // SHOW_ALL picks 100/200 = 0.5 (fits inside at 100x50, centred 25 down) while
                // NO_BORDER picks 100/100 = 1 (covers the box at 200x100, offset 50 left).
                float scale = 1;

                if (ScaleMode == ScaleModes.SHOW_ALL)
                {
                    if (bitmap.Width / bitmap.Height > Bounds.Width / Bounds.Height)
                    {
                        scale = Bounds.Width / bitmap.Width;
                    }
                    else
                    {
                        scale = Bounds.Height / bitmap.Height;
                    }
                }
                else if (ScaleMode == ScaleModes.NO_BORDER)
                {
                    if (bitmap.Width / bitmap.Height > Bounds.Width / Bounds.Height)
                    {
                        scale = Bounds.Height / bitmap.Height;
                    }
                    else
                    {
                        scale = Bounds.Width / bitmap.Width;
                    }
                }

                bitmap.ScaleX = bitmap.ScaleY = scale;
                // bitmap.Width and Height are read after the scale is set, so the centring offsets
                // use the size after scaling; a negative offset means the image overflows Bounds.
                bitmap.X = Bounds.X + (Bounds.Width - bitmap.Width) * 0.5f;
                bitmap.Y = Bounds.Y + (Bounds.Height - bitmap.Height) * 0.5f;
            }

            // Pending sizes are committed to the base control only now, after the bitmap has been
            // placed, and are cleared so the next Resize does not reuse them.
            if(alteredWidth != 0)
            {
                base.Width = alteredWidth;
                alteredWidth = 0;
            }

            if(alteredHeight != 0)
            {
                base.Height = alteredHeight;
                alteredHeight = 0;
            }
            UpdateLayout();
        }
    }
}
