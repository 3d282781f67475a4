/*
 * Provides the shared transform and change-notification logic for fills that paint with a texture
 * matrix. Setting Translation, Scale or Rotation rebuilds Matrix2D through UpdateMatrix. The
 * Matrix2D setter raises Change only when the matrix actually differs, while a ScaleMode change
 * always raises it. Derived fills read Matrix2D, ScaleMode and Region when they begin a fill.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using System;

namespace Ixtarex.Engine.UI.Drawing.Fill
{
    using Graphics = Ixtarex.Engine.UI.Flash.Display.Graphics;

    public abstract class BitmapBasedFill : IGraphicsFill
    {
        public event EventHandler Change;

        [Ixtarex.Templates.TemplateIgnore(true)]
        [System.ComponentModel.Browsable(false)]
        public Matrix Matrix2D { get { return matrix2D; } 
            set
            {
                // Setting Matrix2D directly leaves scale, translation and rotation untouched, so
                // the next UpdateMatrix call replaces it.
                if (!matrix2D.Equals(value))
                {
                    matrix2D = value;
                    Change?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        internal Matrix matrix2D = Matrix.Identity;
        internal Vector2 scale = new Vector2(1, 1);
        internal Vector2 translation = new Vector2(0, 0);
        internal float rotation = 0;
        private ScaleMode scaleMode;

        public Vector2 Translation
        {
            get { return translation; }
            set
            {
                translation = value;
                UpdateMatrix();
            }
        }

        public Vector2 Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
                UpdateMatrix();
            }
        }

        public float Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                rotation = value;
                UpdateMatrix();
            }
        }

        public ScaleMode ScaleMode
        {
            get
            {
                return scaleMode;
            }
            set
            {
                scaleMode = value;
                // Raises Change even when the mode is unchanged.
                FillChanged();
            }
        }

        private Rectangle region;
        internal Rectangle Region { get { return region; } }
        /// <summary>
        /// Changing the region raises no Change event.
        /// </summary>
        internal void SetRegion(Rectangle value) { region = value; }

        public BitmapBasedFill()
        {
        }

        /// <summary>
        /// Updates this.matrix2D based on other transformations. (Rotation, translation, scale)
        /// </summary>
        internal void UpdateMatrix()
        {
            // Rotation is held in degrees and converted to radians here, so a value of 90 becomes
            // about 1.5708.
            Matrix2D = Matrix.ScaleRotationTranslationMatrix(new Vector3(scale, 0f), new Vector3(0, 0, rotation * ((float)System.Math.PI / 180f)), new Vector3(translation, 0f));
        }

        public abstract void BeginFill(Graphics g);

        public abstract void EndFill(Graphics g);

        internal void FillChanged()
        {
            Change?.Invoke(this, EventArgs.Empty);
        }
    }
}
