/*
 * Draws a bar whose filled length follows a 0–1 value, either jumping to a new value or animating
 * toward it over time while a delta sprite marks the changed span. Setting Value records where the
 * bar was shown and when, then either jumps at once or subscribes to the ticker, whose callback
 * moves displayedProgress step by step and calls Update to resize the sprites. Update needs
 * barFullSize, which EvaluateOrientation takes from the bar sprite when that sprite is added or
 * the control reaches the stage; until then Update does nothing. Stage events drop and restore the
 * ticker subscription so an unfinished animation resumes after re-adding.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Drawing.Fill;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.ComponentModel;
using System.Linq;

namespace Ixtarex.Engine.UI.Controls
{
	[UIControl("Controls/ProgressBar")]
	public class ProgressBar : Control, IValueProvider<float>, IValueProvider
    {        
        /// <summary>
        /// NaN means the bar's full length is not known yet; Update returns early while it stays
        /// NaN.
        /// </summary>
        private float barFullSize = float.NaN;
        public enum Orientation
        {
            Horizontal,
            Vertical
        }
        
        private Orientation orientation;
        private DisplayObject barSprite;
		private DisplayObject barDeltaSprite;
		        
        private float progress;
        /// <summary>
        /// Where the running animation started; it is also the base for the delta sprite's size.
        /// </summary>
        private float previousDisplayedProgress;
        private float displayedProgress;
        /// <summary>
        /// Ticker time at the last value change; the animation measures its progress from it.
        /// </summary>
        private float startFillTime;

        [Category("Configuration")]
        public Orientation FillOrientation
        {
            get { return orientation; }
            set { orientation = value; }
        }
        
        public float Value
        {
            get => progress;
            set => OnValueSet(value);
        }

        [Category("Configuration")]
        public float FillDuration { get; set; }

        [Category("Configuration")]
        public EaseDelegate Ease { get; set; }
                            
        [Category("Sprites")]
        [UISprite("EditorBackgroundSprite", typeof(ProgressBar))]
        public DisplayObject BackgroundSprite
        {
            get => GetSprite("BackgroundSprite");
            set => SetSprite(value, "BackgroundSprite");
        }
                
        [Category("Sprites")]
        [UISprite("EditorBarSprite", typeof(ProgressBar))]
        public DisplayObject BarSprite
        {
            get => barSprite;
            set => SetSprite(value, "BarSprite");
        }                        

        [Category("Sprites")]
        public DisplayObject BarDeltaSprite
        {
            get => barDeltaSprite;
            set => SetSprite(value, "BarDeltaSprite");
        }
                
        /// <summary>
        /// Replaceable factories for the editor default sprites, named by the UISprite attributes
        /// on the sprite properties.
        /// </summary>
        public static Func<DisplayObject> EditorBackgroundSprite { get; set; } = DefaultEditorBackgroundSprite;
        public static Func<DisplayObject> EditorBarSprite { get; set; } = DefaultEditorBarSprite;

        private static DisplayObject DefaultEditorBackgroundSprite()
        {
	        var sprite = new RectangleSprite()
	        {
		        RoundedCornersEllipseWidth = 20.0f,
		        RoundedCornersEllipseHeight = 20.0f,
				Width = 260.0f,
				Height = 50.0f,
		        Fill = new SolidFill(Color32.DarkGray),
	        };

			sprite.SetTemplateOverride("RoundedCornersEllipseWidth");
			sprite.SetTemplateOverride("RoundedCornersEllipseHeight");
			sprite.SetTemplateOverride("Size");
			sprite.SetTemplateOverride("Fill");
			return sprite;
		}

        private static DisplayObject DefaultEditorBarSprite()
        {
	        var sprite = new RectangleSprite()
	        {
		        RoundedCornersEllipseWidth = 20.0f,
		        RoundedCornersEllipseHeight = 20.0f,
				Width = 260.0f,
				Height = 50.0f,
		        Fill = new SolidFill(Color32.Green),
	        };

	        sprite.SetTemplateOverride("RoundedCornersEllipseWidth");
			sprite.SetTemplateOverride("RoundedCornersEllipseHeight");
			sprite.SetTemplateOverride("Size");
			sprite.SetTemplateOverride("Fill");
			return sprite;
		}

        /// <summary>
        /// Chains to the parameterless constructor first so the stage handlers are attached; Update
        /// is a no-op unless a bar sprite has given a size.
        /// </summary>
        public ProgressBar(DisplayObject backgroundSprite = null, DisplayObject barSprite = null, DisplayObject barDeltaSprite = null) : this()
        {
            SetSprites(backgroundSprite, barSprite, barDeltaSprite);
            Update();
        }

        /// <summary>
        /// The longer side picks the orientation and gives the full size, e.g. 260×50 gives
        /// Horizontal with a full size of 260; equal sides give Vertical. Invalid bounds leave both
        /// values unchanged.
        /// </summary>
        public void EvaluateOrientation()
        {
	        if (barSprite != null)
	        {
		        if (barSprite.LocalBounds.IsValid)
		        {
			        orientation = barSprite.Width > barSprite.Height ? Orientation.Horizontal : Orientation.Vertical;
			        barFullSize = Math.Max(barSprite.Width, barSprite.Height);
		        }
	        }
        }

        public ProgressBar()
        {
			AddedToStage += OnAddedToStage;
	        RemovedFromStage += OnRemovedFromStage;
		}

		private void OnAddedToStage(object sender, EventArgs e)
		{
			// Detaches itself so it runs once per stage entry; OnRemovedFromStage attaches it
			// again.
			AddedToStage -= OnAddedToStage;

			if (float.IsNaN(barFullSize))
			{
				EvaluateOrientation();
			}

			// Restarts an animation that had not reached its target; removing before adding keeps
			// the handler from being attached twice.
			if (displayedProgress != progress)
			{
				Ticker.Instance.Tick -= OnUpdateDisplayedValue;
				Ticker.Instance.Tick += OnUpdateDisplayedValue;
			}
		}

        private void OnRemovedFromStage(object sender, EventArgs e)
		{
			AddedToStage += OnAddedToStage;
						
			Ticker.Instance.Tick -= OnUpdateDisplayedValue;
        }
        
        /// <summary>
        /// endAnim is true on the last animation frame and hides the delta sprite.
        /// </summary>
        private void Update(bool endAnim = false)
        {
            if (float.IsNaN(barFullSize))
            {
                return;
            }
            
            // Clamps the shown value, so 1.3 draws a full bar and -0.2 draws none.
            float p = Math.Min(Math.Max(displayedProgress, 0.0f), 1.0f);
            
            float barFillSize = barFullSize * p;           
            
            DisplayObject barFillSprite = barSprite;
            DisplayObject barDeltaSprite = this.barDeltaSprite;
            
            // set bar fill size
            if (barFillSprite != null)
            {
                barFillSprite.Visible = p > 0;
                
                if (barFillSprite.Visible)
                {
                    if (orientation == Orientation.Horizontal)
                    {
                        barFillSprite.Width = barFillSize;
                    }
                    else
                    {
                        // A vertical bar grows upward with its bottom edge fixed: Y 0 and height
                        // 100 give bottom 100, so a fill of 40 ends at Y 60.
                        float bottom = barFillSprite.Y + barFillSprite.Height;
                        barFillSprite.Height = barFillSize;
                        barFillSprite.Y = bottom - barFillSize;
                    }
                }
            }         
                        
            // set bar delta size and position
            if (barDeltaSprite != null)
            {
                float progressDelta = displayedProgress - previousDisplayedProgress;
                
                
                // Requires a fill sprite because the delta's position is taken from the fill
                // sprite's edge.
                barDeltaSprite.Visible = progressDelta != 0.0f && !endAnim && barFillSprite != null;
                
                if (barDeltaSprite.Visible)
                {
                    if (orientation == Orientation.Horizontal)
                    {
                        barDeltaSprite.Width = barFullSize * Math.Abs(progressDelta);
                        
                        if (progressDelta > 0)
                        {
                            // When growing, the delta covers the newest end of the fill: fill X 0,
                            // width 130, full 260 and delta 0.25 give width 65 at X 65.
                            barDeltaSprite.X = barFillSprite.X + barFillSprite.Width - barDeltaSprite.Width;
                        }
                        else if (progressDelta < 0)
                        {
                            // When shrinking, the delta sits just past the fill's end and shows
                            // the part that was lost.
                            barDeltaSprite.X = barFillSprite.X + barFillSprite.Width;
                        }
                    }
                    else
                    {
                        barDeltaSprite.Height = barFullSize * Math.Abs(progressDelta);

                        if (progressDelta > 0)
                        {
                            // Vertical fill grows upward, so a growing delta is placed at the top
                            // of the fill.
                            barDeltaSprite.Y = barFillSprite.Y;
                        }
                        else if (progressDelta < 0)
                        {
                            barDeltaSprite.Y = barFillSprite.Y - barDeltaSprite.Height;
                        }
                    }
                }                        
            }
        }

        private void OnValueSet(float value)
        {
			float oldValue = progress;
			
            // The new animation starts from what is currently shown, so a value set mid-animation
            // continues from the current point without a jump.
            previousDisplayedProgress = displayedProgress;
            progress = value;
            startFillTime = (float)Ticker.Instance.GetElapsedTime();

            // Removed first so that repeated sets never stack subscriptions.
            Ticker.Instance.Tick -= OnUpdateDisplayedValue;

            // A zero or negative FillDuration shows the new value at once.
            if (FillDuration > 0)
            {
                Ticker.Instance.Tick += OnUpdateDisplayedValue;
            }
            else
            {
                displayedProgress = progress;
            }
            
            Update();

            // The change event receives the previous target, not the value that was being
            // displayed.
            this.TriggerChange(oldValue, value);			
		}

		private void OnUpdateDisplayedValue(object sender, EventArgs e)
        {
            // Time scales with distance: FillDuration 2 from 0.2 to 0.7 gives 1 second.
            var fillTime = FillDuration * Math.Abs(progress - previousDisplayedProgress);
            var normalizedTime = ((float) Ticker.Instance.GetElapsedTime() - startFillTime) / fillTime;
            
            var factor = normalizedTime;
            if (Ease != null)
            {
                // Ease is called as (time, start 0, change 1, duration 1), so it maps the
                // normalized time to a 0–1 factor.
                factor = (float) Ease(normalizedTime, 0.0, 1.0, 1.0);
            }
            displayedProgress = previousDisplayedProgress + factor* (progress - previousDisplayedProgress);

            // When the animation ends, it snaps to the exact target and stops ticking.
            if (normalizedTime >= 1.0f)
            {
                Ticker.Instance.Tick -= OnUpdateDisplayedValue;
                displayedProgress = progress;
            }
            
            Update(normalizedTime >= 1.0f);
        }

        protected override System.Collections.Generic.IEnumerable<string> GetManagedSpritesNames()
        {
	        // Registers the three sprite names so the base control manages them and reports their
	        // addition or removal.
	        return base.GetManagedSpritesNames().Concat(new[] {"BackgroundSprite", "BarSprite", "BarDeltaSprite"});
        }

        protected override void OnManagedSpriteAdded(DisplayObject sprite, string spriteName)
        {
	        base.OnManagedSpriteAdded(sprite, spriteName);

	        if (spriteName == "BarSprite")
	        {
		        barSprite = sprite;
		        // A new bar sprite recomputes the orientation and the full length from its bounds.
		        EvaluateOrientation();
	        }
	        else if (spriteName == "BarDeltaSprite")
	        {
		        barDeltaSprite = sprite;
	        }
        }

        protected override void OnManagedSpriteRemoved(DisplayObject sprite, string spriteName)
        {
	        base.OnManagedSpriteRemoved(sprite, spriteName);

	        if (spriteName == "BarSprite")
	        {
		        // Only the field is cleared; barFullSize keeps its last value.
		        barSprite = null;
	        }
	        else if (spriteName == "BarDeltaSprite")
	        {
		        barDeltaSprite = null;
	        }
        }

        /// <summary>
        /// Null arguments are skipped, so sprites that are already set stay in place.
        /// </summary>
        private void SetSprites(DisplayObject backgroundSprite = null, DisplayObject barSprite = null, DisplayObject barDeltaSprite = null)
        {
            if (backgroundSprite != null)
            {
                SetSprite(backgroundSprite, "BackgroundSprite");
            }
          
            if (barSprite != null)
            {
                SetSprite(barSprite, "BarSprite");
            }
                      
            if (barDeltaSprite != null)
            {
                SetSprite(barDeltaSprite, "BarDeltaSprite");
            }
        }

        public void SetInitValue(float value)
        {
            // Sets every value at once, with no animation and no change event; a zero delta keeps
            // the delta sprite hidden.
            progress = displayedProgress = previousDisplayedProgress = value;
            Update();
        }

        protected override object ControlValue
        {
            get => Value;
            // The unboxing cast needs a boxed float; a boxed double or int throws
            // InvalidCastException.
            set => Value = (float)value;
        }

        [Browsable(false)]
        [Obsolete("Use Value property instead of Percent.")]
        public float Percent
        {
            // Returns the target value, not the value currently displayed.
            get => progress;
            set => Value = value;
        }

        [Obsolete]
        [Browsable(false)]
        public bool IsFillMoving { get; set; }
    }
}
