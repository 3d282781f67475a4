/*
 * Sizes and tints the sprites that make up a rounded, patterned panel background described by a UI
 * template. Setting Color1 or Color2 retints, and setting BackgroundSize resizes, whichever
 * sprites are assigned at that moment. Sprites assigned later are not updated until a setter runs
 * again. Color1 drives the first colour layer and the gradient, and Color2 drives the second
 * layer.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Sprites;
using System.ComponentModel;
using UserInterface.Utilities;


namespace UserInterface.Components.Generic
{
    [UIAsset("Menus/UITemplates/components/triangles_pattern_background.ui")]
    public class TrianglesPatternBackground : ContainerControl
    {
        [Category("Sprites")]
        public NineSliceSprite BackgroundColor1 { get; set; }
        [Category("Sprites")]
        public NineSliceSprite BackgroundColor2 { get; set; }
        [Category("Sprites")]
        public RectangleSprite TrianglesPattern { get; set; }
        [Category("Sprites")]
        public ImageSprite BackgroundGradient { get; set; }

        /// <summary>
        /// Corner size shared by the pattern's rounded corners, the width of the first colour layer
        /// and the placement of the gradient.
        /// </summary>
        private float _roundedCornerSize = 32;

        private Color32 _color1;
        private Color32 _color2;
        private Vector2 _size;

        [Category("Properties")]
        public Color32 Color1 { get => _color1; set { _color1 = value; UpdateColor(); } }
        [Category("Properties")]
        public Color32 Color2 { get => _color2; set { _color2 = value; UpdateColor(); } }
        [Category("Properties")]
        public Vector2 BackgroundSize { get => _size; set { _size = value; UpdateSize(); } }

        private void UpdateColor()
        {
            if (BackgroundColor1 != null)
            {
                // Clears any earlier color transform before tinting, so each tint starts from a
                // cleared state.
                Colorize.ClearColorTransform(BackgroundColor1);
                Colorize.Tint(BackgroundColor1, _color1);
            }

            if (BackgroundGradient != null)
            {
                Colorize.ClearColorTransform(BackgroundGradient);
                Colorize.Tint(BackgroundGradient, _color1);
            }

            if (BackgroundColor2 != null)
            {
                Colorize.ClearColorTransform(BackgroundColor2);
                Colorize.Tint(BackgroundColor2, _color2);
            }
        }

        private void UpdateSize()
        {
            // Background color included rounded borders
            if (BackgroundColor1 != null)
            {
                // The first layer covers only the rounded end: twice the corner size, which is 64
                // units at the default of 32, at the full height.
                BackgroundColor1.Width = _roundedCornerSize * 2;
                BackgroundColor1.Height = _size.Y;
            }

            if (BackgroundColor2 != null)
            {
                BackgroundColor2.Width = _size.X;
                BackgroundColor2.Height = _size.Y;
            }

            if (TrianglesPattern != null)
            {
                TrianglesPattern.RoundedCornersEllipseWidth = TrianglesPattern.RoundedCornersEllipseHeight = _roundedCornerSize;
                TrianglesPattern.Width = _size.X;
                TrianglesPattern.Height = _size.Y;
            }

            if (BackgroundGradient != null)
            {
                // Scale is reset first, so the sizes below are applied to the unscaled image.
                BackgroundGradient.ScaleX = BackgroundGradient.ScaleY = 1;
                // Width takes the panel height, and Height takes the panel width less one corner.
                // For a 400 by 100 panel this gives Width 100, Height 368 and X 384.
                BackgroundGradient.Width = _size.Y;
                BackgroundGradient.X = _size.X - _roundedCornerSize * 0.5f;
                BackgroundGradient.Height = _size.X - _roundedCornerSize;
            }
        }
    }
}
