/*
 * Draws a circular progress indicator from two image-based arcs, a background arc and a fill arc,
 * each built when the control is first added to the stage and placed in its own container. Both
 * arcs share the start angle, the direction and the span set by TotalAngle. The fill covers Ratio
 * of that span, and setting Ratio later rescales the fill arc that already exists. Paths, colours
 * and angles are read only when the arcs are built, so they must be set before the control reaches
 * the stage.
 */
using System;
using System.ComponentModel;
using Ixtarex.Aspects;
using ConditionalAttribute = System.Diagnostics.ConditionalAttribute;
using Ixtarex.Engine;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.Drawing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Utils;
using Ixtarex.Util;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using TextFormat = Ixtarex.Engine.UI.Flash.Text.TextFormat;

namespace UserInterface.Components.Menus
{
    [UIAsset("Menus/UITemplates/menu/event_menu/circular_progress_bar.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Components\\Menus\\CircularProgressBar.cs", "", 15)]
    public class CircularProgressBar : ContainerControl
    {

        public CircularProgressBar()
        {
            this.AddedToStage += OnAddedToStage;
            this.RemovedFromStage += OnRemovedFromStage;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            RemovedFromStage -= OnRemovedFromStage;
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            // Unsubscribing here means the arcs are built only on the first addition to the stage;
            // later additions keep the arcs already made.
            AddedToStage -= OnAddedToStage;
            // Any arc left from an earlier build is removed before a new one is made, so the
            // container never holds two backgrounds.
            if (_circularBG != null)
            {
                BGContainer.RemoveChild(_circularBG);
                _circularBG = null;
            }

            if (BGImgPath != null)
            {
                // The background starts one degree further along and gets an extra 0.005 of ratio,
                // so it reaches slightly beyond the span; for TotalAngle 270 its ratio is 0.75 +
                // 0.005 = 0.755.
                _circularBG = new CircularBar(BGImgPath, StartedAngle + 1f, 100, 0.0f);
                _circularBG.Clockwise = ClockWise;
                _circularBG.Ratio = (TotalAngle / 360.0f) + 0.005f;
                Colorize.Tint(_circularBG, BGColor);
                BGContainer.AddChild(_circularBG);
            }

            if (_circularFill != null)
            {
                FillContainer.RemoveChild(_circularFill);
                _circularFill = null;
            }

            if (FillImgPath != null)
            {
                _circularFill = new CircularBar(FillImgPath, StartedAngle, 100, 0.0f);
                _circularFill.Clockwise = ClockWise;
                // Ratio is scaled by the span's share of a full turn: Ratio 0.5 with TotalAngle
                // 180 gives 0.5 * 0.5 = 0.25 of the circle.
                _circularFill.Ratio = Ratio * (TotalAngle / 360.0f);
                Colorize.Tint(_circularFill, FillColor);
                FillContainer.AddChild(_circularFill);
            }
        }

        [Category("Sprites")]
        public ContainerControl BGContainer { get; set; }

        [Category("Sprites")]
        public ContainerControl FillContainer { get; set; }

        [FileName("Img", "*.png;*.tga")]
        [Category("Properties")]
        public string FillImgPath { get; set; }

        [FileName("Img", "*.png;*.tga")]
        [Category("Properties")]
        public string BGImgPath { get; set; }

        [Category("Properties")]
        public Color32 BGColor { get; set; }

        [Category("Properties")]
        public Color32 FillColor { get; set; }

        [Category("Properties")]
        public bool ClockWise { get; set; } = true;

        [Category("Properties")]
        public float StartedAngle { get; set; }

        [Category("Properties")]
        public float TotalAngle { get; set; }

        /// <summary>
        /// Before the first stage addition there is no fill yet; the stored value is then picked up
        /// when the fill is built.
        /// </summary>
        private void UpdateRatio()
        {
            if (_circularFill != null)
                _circularFill.Ratio = Ratio * (TotalAngle / 360.0f);
        }

        [Category("Properties")]
        public float Ratio
        {
            get { return _ratio; }
            set
            {
                _ratio = value;
                UpdateRatio();
            }
        }

        /// <summary>
        /// Backing value for Ratio, read again when the fill arc is created.
        /// </summary>
        private float _ratio;
        private CircularBar _circularBG;
        private CircularBar _circularFill;
    }
}
