/*
 * Draws a bitmap as a nine-slice sprite. A BitmapDataSlicer holds the image, the four border
 * insets and the target size, and renders them into Graphics. Property setters change the slicer
 * and call NeedsRedraw. NeedsRedraw draws at once when the sprite has a Stage, and otherwise
 * defers one draw to the AddedToStage event. Image paths go through SetImage, where a
 * BeforeFileLoad handler may substitute another existing path before the bitmap is loaded.
 */
using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Drawing;
using Ixtarex.Engine.UI.Drawing.Fill;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Sprites
{
    [UIControl("Sprites/NineSlice")]
    [Aspect]
    public class NineSliceSprite : BaseSprite
    {
        /// <summary>
        /// Owns the image, the border insets and the output size; the size, border and bitmap
        /// properties below read or write through it.
        /// </summary>
        private BitmapDataSlicer slicer = new BitmapDataSlicer();

        private string imagePath;

        [Browsable(false)]
        public override float Width
        {
            get => base.Width;
            set
            {
                // Sizes are compared after rounding, so 100.3 and 99.6 both round to 100 and the
                // set is ignored. Math.Round sends halves to the even number, so 100.5 also counts
                // as 100.
                if (Math.Round(slicer.Width) == Math.Round(value))
                {
                    return;
                }
                slicer.Width = value;
                NeedsRedraw();
            }
        }
        [Browsable(false)]
        public override float Height
        {
            get => base.Height;
            set
            {
                // Same rounded comparison as Width, applied to the slicer height.
                if (Math.Round(slicer.Height) == Math.Round(value))
                {
                    return;
                }
                slicer.Height = value;
                NeedsRedraw();
            }
        }

        private bool debugDraw;
        /// <summary>
        /// Set by NeedsRedraw and read by OnAddedToStage to decide whether a deferred draw is due.
        /// </summary>
        private bool needsRedraw;


        /// <summary>
        /// Raised by SetImage before loading; the handler's return value can redirect the load to
        /// another path.
        /// </summary>
        public event BeforeFileLoadDelegate BeforeFileLoad;

        [Browsable(false)]
        public BitmapData BitmapData
        {
            get => slicer.BitmapData;
            set => SetBitmapData(value);
        }

        [FileName(nameof(ImagePath), "*.png;*.tga")]
        [Category("Configuration")]
        public string ImagePath
        {
            get => imagePath;
            // SetImage stores the path and may replace it with a redirected one; a redraw is then
            // scheduled.
            set
            {
                imagePath = value;
                SetImage(imagePath);
                NeedsRedraw();
            }
        }

        [Category("Configuration")]
        public float BorderTop
        {
            get => slicer.Borders.Top;
            set
            {
                slicer.Borders.Top = value;
                NeedsRedraw();
            }
        }
        [Category("Configuration")]
        public float BorderRight
        {
            get => slicer.Borders.Right;
            set
            {
                slicer.Borders.Right = value;
                NeedsRedraw();
            }
        }
        [Category("Configuration")]
        public float BorderBottom
        {
            get => slicer.Borders.Bottom;
            set
            {
                slicer.Borders.Bottom = value;
                NeedsRedraw();
            }
        }
        [Category("Configuration")]
        public float BorderLeft
        {
            get => slicer.Borders.Left;
            set
            {
                slicer.Borders.Left = value;
                NeedsRedraw();
            }
        }


        public NineSliceSprite()
        {
        }

        public NineSliceSprite(string filename = "", float width = 0, float height = 0, float borderTop = 0, float borderRight = 0, float borderBottom = 0, float borderLeft = 0)
        {
            // Draw is called directly at the end rather than through NeedsRedraw, so the sprite
            // renders even before it has a Stage.
            SetImage(filename);

            // A zero width or height leaves the slicer's own size unchanged.
            if (width != 0)
            {
                slicer.Width = width;
            }

            if (height != 0)
            {
                slicer.Height = height;
            }

            // Replaces the whole border rectangle, so any border that is not passed becomes 0.
            slicer.Borders = new Flash.Geom.Rectangle()
            {
                Top = borderTop,
                Right = borderRight,
                Bottom = borderBottom,
                Left = borderLeft
            };

            Draw();
        }


        public void Resize(float width, float height)
        {
            // Exact float comparison: only a call with identical dimensions is skipped.
            if (width == slicer.Width && height == slicer.Height)
            {
                return;
            }

            slicer.Resize(width, height);
            Draw();
        }

        private void SetImage(string filename)
        {
            imagePath = filename;
            // An empty path clears the bitmap and redraws without raising BeforeFileLoad.
            if (imagePath == "")
            {
                SetBitmapData(null);
                Draw();
                return;
            }

            string path = imagePath;
            if (BeforeFileLoad != null)
            {
                // The handler receives the original path and whether TalrolinStream finds it. With
                // several handlers subscribed, only the last one's return value is used.
                LoadingResult loadingResult = new LoadingResult(TalrolinStream.Exists(imagePath));
                loadingResult.Path = imagePath;

                path = BeforeFileLoad(this, loadingResult);
                // The returned path is adopted only if it is non-empty and exists; otherwise the
                // original imagePath is loaded.
                if (!string.IsNullOrEmpty(path) && TalrolinStream.Exists(path))
                {
                    imagePath = path;
                }
            }

            SetBitmapData(BitmapData.FromFile(imagePath));
        }

        private void SetBitmapData(BitmapData bitmapData)
        {
            slicer.BitmapData = bitmapData;
            NeedsRedraw();
        }

        private void NeedsRedraw()
        {
            needsRedraw = true;

            // On stage the redraw happens synchronously.
            if (Stage != null)
            {
                Draw();
                return;
            }

            if (Stage == null)
            {
                // Removing before adding keeps at most one subscription, however many changes
                // happen while the sprite is off stage.
                AddedToStage -= OnAddedToStage;
                AddedToStage += OnAddedToStage;
            }
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            // Unsubscribes first, so the handler runs once per deferral.
            AddedToStage -= OnAddedToStage;

            if (needsRedraw)
            {
                Draw();
            }
        }

        private void Draw()
        {
            // In debug mode a translucent cyan outline is set before the slicer draws, and the
            // centre slice is then overlaid in translucent red.
            if (debugDraw)
            {
                Graphics.LineStyle(new Color32(Color32.Cyan, 64), 0.5f);
            }

            slicer.Update(Graphics);

            if (debugDraw)
            {
                Graphics.BeginFill(new Color32(Color32.Red, 64));
                Graphics.LineStyle(Color32.Red, 0.5f);
                Graphics.DrawRect(slicer.GetCenterRectangle());
                Graphics.EndFill();
            }

            // Bounds and layout are refreshed after every draw, debug overlay included.
            UpdateLocalBounds();
            TryUpdateLayout();
        }
    }
}
