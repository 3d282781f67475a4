/*
 * Shows one image inside a control by holding an ImageSprite child and swapping it for a fresh one
 * whenever the image is cleared or changed. Setting Img is the main entry point: it unloads the
 * old sprite, then starts LoadBitmap without waiting for it. LoadBitmap adds a fixed folder prefix
 * to the path and hands it to the sprite. In async mode each new sprite gets the stored width and
 * height up front. The Center methods move the sprite relative to the control's origin.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

using Ixtarex.Engine;
using Ixtarex.Util;

namespace UserInterface.Controls
{
    /// <summary>
    /// Owns exactly one ImageSprite child at a time. UnloadBitmap replaces that sprite rather than
    /// clearing it, so references taken from Bitmap or Image before an unload point at a sprite
    /// that is no longer a child.
    /// </summary>
    public class BitmapBase : Control
    {
        private string _img;
        private ImageSprite bitmap;
        public ImageSprite Bitmap
        {
            get { return bitmap; }
            private set { bitmap = value; }
        }

        private bool _async;
        private float _width;
        private float _height;
        public enum ScaleModeType
        {
            NoScale,
            NoScaleCentered,
            ExactFit
        }

        [Category("Properties")]
        [FileName("Img", "*.png;*.tga")]
        public string Img
        {
            get => _img;
            set
            {
                // After a load, _img holds the prefixed path. So setting the bare name again, such
                // as "a.png" against "Menus/assets/png/a.png", is not equal and causes an unload
                // and a reload.
                if(_img == value)
                {
                    return;
                }
                // Unloads when clearing the image or when replacing an existing one. Going from
                // empty to a name keeps the current sprite, which is still the untouched one made
                // by the constructor or by the last unload.
                if (string.IsNullOrEmpty(value) || !string.IsNullOrEmpty(_img))
                {
                    UnloadBitmap();
                }
                _img = value;
                // The load is not awaited, so callers cannot tell when the image has finished
                // loading.
                if (!string.IsNullOrEmpty(_img)) MoreAsync.FireAndForgetTask(LoadBitmap());
            }
        }

        public ImageSprite Image => bitmap;

        public bool Async
        {
            get => _async;
            set
            {
                _async = value;
                if (bitmap != null)
                {
                    bitmap.AsyncLoad = _async;
                }
            }
        }

        public BitmapBase() : this(null)
        {
        }

        /// <summary>
        /// Builds the first sprite the same way UnloadBitmap does. It then goes through the Img
        /// setter, so a non-empty img starts loading right away.
        /// </summary>
        public BitmapBase(String img, bool async = false, float width = 50f, float height = 50f)
        {
            _async = async;
            _width = width;
            _height = height;
            bitmap = new ImageSprite();
            bitmap.AsyncLoad = async;
            if (_async)
            {
                bitmap.Width = _width;
                bitmap.Height = _height;
            }
            bitmap.Name = "bitmap";
            AddChild(Bitmap);
            Img = img;
        }

        /// <summary>
        /// A non-empty argument replaces _img without unloading the current sprite. The prefix test
        /// uses Contains, so a path with the folder anywhere inside it is left unchanged.
        /// </summary>
        public async Task LoadBitmap(string img = null)
        {
            if (!string.IsNullOrEmpty(img))
            {
                _img = img;
            }
            if (string.IsNullOrEmpty(_img))
            {
                return;
            }
            if (!_img.Contains("Menus/assets/png/"))
            {
                _img = "Menus/assets/png/" + _img;
            }
            Bitmap.Path = _img;
            await Bitmap.LoadTask;
        }

        /// <summary>
        /// Reads the file into BitmapData and disposes it at once. The null-conditional covers
        /// FromFile returning null.
        /// </summary>
        public static void CacheBitmap(string img)
        {
            if (!string.IsNullOrWhiteSpace(img))
            {
                if (!img.Contains("Menus/assets/png/"))
                {
                    img = "Menus/assets/png/" + img;
                }
                var data = BitmapData.FromFile(img);
                data?.Dispose();
            }
        }

        public void UnloadBitmap()
        {
            if (bitmap != null)
            {
                RemoveChild(bitmap);
            }
            // Uses a new sprite rather than resetting the old one, with the same async setup and
            // name as the constructor.
            bitmap = new ImageSprite();
            bitmap.AsyncLoad = _async;
            if (_async)
            {
                bitmap.Width = _width;
                bitmap.Height = _height;
            }
            bitmap.Name = "bitmap";
            AddChild(Bitmap);
            _img = null;
        }

        public void Center()
        {
            // Offsets by half the sprite size so its middle sits at the control's origin: a 50 by
            // 40 sprite ends up at X -25, Y -20.
            Bitmap.X = Bitmap.Width * -0.5f;
            Bitmap.Y = Bitmap.Height * -0.5f;
        }

        public void CenterV()
        {
            // Center only vertical
            Bitmap.Y = Bitmap.Height * -0.5f;
        }

        public void CenterH()
        {
            // Center only horizontal
            Bitmap.X = Bitmap.Width * -0.5f;
        }
    }
}
