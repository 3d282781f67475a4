/*
 * Paints shapes with an image loaded from a file path, optionally tiled. Assigning Path loads a
 * BitmapData, and a BeforeFileLoad handler may redirect the path first. Assigning BitmapData
 * directly bypasses loading. Both routes raise Change through FillChanged. BeginFill combines the
 * inherited Matrix2D with a scale-mode matrix that maps the bitmap's bounds onto Region.
 */
using Ixtarex.Engine.UI.Drawing.Fill;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Drawing.Fill
{
    using Graphics = Ixtarex.Engine.UI.Flash.Display.Graphics;

    public class BitmapFill : BitmapBasedFill, IImageLoader
    {
        private BitmapData bitmapData;
        /// <summary>
        /// This value is only for internal purpose.
        /// </summary>
        [TemplateIgnore(true)]
        [System.ComponentModel.Browsable(false)]
        public BitmapData BitmapData 
        { 
            get 
            {
                return bitmapData;
            }
            set
            {
                bitmapData = value;
                FillChanged();
            }
        }

        private bool repeat;

        [FileName("FilePath", "*.png;*.tga")]
        public string Path
        {
            get 
            {
                // Returns an empty string when no bitmap is loaded or the bitmap has no path.
                return bitmapData?.Path ?? "";
            }
            set
            {
                BitmapData = string.IsNullOrEmpty(value) ? null : GetBitmapDataFromFile(value);
            }
        }

        public bool Repeat 
        {
            get
            {
                return repeat;
            }
            set
            {
                repeat = value;
                FillChanged();
            }
        }

        public event BeforeFileLoadDelegate BeforeFileLoad;

        /// <summary>
        /// An empty path leaves BitmapData null, so this fill draws nothing until a path or bitmap
        /// is set.
        /// </summary>
        public BitmapFill() : this("")
        {
        }

        public BitmapFill(string path)
        {
            // Runs before any caller can subscribe to BeforeFileLoad, so a path given here is
            // loaded without consulting the hook.
            Path = path;
        }

        public override void BeginFill(Graphics g)
        {
            // With no bitmap, no fill is begun, but EndFill still calls g.EndFill.
            if (bitmapData != null)
            {
                Matrix m2D = Matrix2D;
                if (ScaleMode != ScaleMode.NoScale && ScaleMode != ScaleMode.NoScaleGlobal)
                {
                    // The NoScale modes keep Matrix2D as is. Every other mode multiplies it by the
                    // matrix that GetScaleModeMatrix builds from the bitmap's own bounds, Region
                    // and the mode.
                    m2D *= new Rectangle(0, 0, bitmapData.Width, bitmapData.Height).GetScaleModeMatrix(Region,  ScaleMode);
                }

                g.BeginBitmapFill(bitmapData, m2D, repeat);
            }
        }

        public override void EndFill(Graphics g)
        {
            g.EndFill();
        }

        private BitmapData GetBitmapDataFromFile(string path)
        {
            string realPath = path;

            if (BeforeFileLoad != null)
            {
                // The handler receives the requested path and whether it exists. With several
                // subscribers, only the last one's return value is used.
                LoadingResult result = new LoadingResult(TalrolinStream.Exists(path));
                result.Path = path;
                realPath = BeforeFileLoad(this, result);
                // The returned path replaces the requested one only if it is non-empty and exists.
                // Otherwise the original path is loaded.
                if (!string.IsNullOrEmpty(realPath) && TalrolinStream.Exists(realPath))
                {
                    path = realPath;
                }
            }

            return BitmapData.FromFile(path);
        }
    }
}
