/*
 * Declares the layout vocabulary: orientation, anchors, anchor reference and scale modes. It also
 * declares contracts for layout engines, for layoutable objects, and for containers that supply
 * objects and bounds to align.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
    #region Enums

    public enum Orientation
    {
        None,
        Horizontal,
        Vertical
    }

    /// <summary>
    /// None is 0, so a default value means unanchored. The upper-case names and Middle are aliases
    /// that share a value, so parsing any of those spellings gives the same anchor, but converting
    /// a value back to text may yield any of its aliases.
    /// </summary>
    public enum VerticalAnchor
    {
        None,
        Top,
        Center,
        Bottom,
        Stretch,
        BoundsStretch,
        // Spellings the user interface writes.
        CENTER = Center,
        TOP = Top,
        BOTTOM = Bottom,
        Middle = Center,
        MIDDLE = Center
    }

    /// <summary>
    /// Uses the same alias scheme as the vertical anchor; STRETCH shares its value with Stretch.
    /// </summary>
    public enum HorizontalAnchor
    {
        None,
        Left,
        Center,
        Right,
        Stretch,
        BoundsStretch,
        // Spellings the user interface writes.
        CENTER = Center,
        RIGHT = Right,
        LEFT = Left,
        STRETCH = Stretch
    }

    public enum AnchorReference
    {
        Parent,
        Viewport,
        ReferenceResolution,
        SafeArea
    }

    public enum ScaleMode
    {
        NoScale,
        ExactFit,
        NoBorder,
        ShowAll,
        FitWidth,
        FitHeight,
        Stretch,
        NoScaleGlobal
    };

    #endregion Enums

    public interface ILayout
    {
        DisplayObjectContainer Container { get; set; }

        void UpdateLayout();

        void SuspendLayout();

        void ResumeLayout();
    }

    public interface ILayoutable
    {
        HorizontalAnchor HAnchor { get; set; }
        VerticalAnchor VAnchor { get; set; }
        AnchorReference AnchorReference { get; set; }
        Rectangle AnchorBounds { get; set; }
        /// <summary>
        /// Marked obsolete, so any use raises a compiler warning; Padding replaces both single-axis
        /// paddings.
        /// </summary>
        [Obsolete("Use Padding")]
        float HPadding { get; set; }
        [Obsolete("Use Padding")]
        float VPadding { get; set; }
        Borders Padding { get; set; }

        bool TryUpdateLayout();

        void UpdateLayout();

        void SuspendLayout();

        void ResumeLayout();

        event LayoutBeginDelegate LayoutBegin;

        event LayoutEndDelegate LayoutEnd;
    }

    public interface ILayoutContainer
    {
        IEnumerable<DisplayObject> GetObjectsToAlign();

        Rectangle GetLayoutBounds();
    }
}
