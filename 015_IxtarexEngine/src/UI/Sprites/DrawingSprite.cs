/*
 * Base for vector-drawn sprites. Subclasses supply the geometry through UpdateRegion, DrawShape
 * and UpdateSize, while this class owns the stroke settings and a pluggable IGraphicsFill and runs
 * the whole draw sequence in Draw. Any change to stroke, anti-aliasing or fill calls NeedsRedraw,
 * which draws at once on a stage and otherwise waits for AddedToStage. A needsRedraw flag also
 * makes Advance repaint on the next tick. The obsolete Fill* properties map colour and bitmap
 * settings onto the Fill object, replacing it when its type does not match.
 */
using System;
using System.ComponentModel;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Drawing.Fill;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Sprites
{
	public abstract class DrawingSprite : BaseSprite
	{
		private Color32 lineColor;

		private float lineThickness;

		private IGraphicsFill graphicsFill;

		/// <summary>
		/// Set by NeedsRedraw and cleared only in Advance after a draw, so a pending repaint lasts
		/// until the next tick.
		/// </summary>
		private bool needsRedraw;

		[Category("Configuration - Stroke")]
		public Color32 LineColor
		{
			get
			{
				return lineColor;
			}
			set
			{
				lineColor = value;
				NeedsRedraw();
			}
		}

		[Category("Configuration - Stroke")]
		[Browsable(false)]
		public uint LineColorARGB
		{
			get
			{
				return lineColor.ToARGB();
			}
			set
			{
				lineColor = Color32.FromARGB(value);
			}
		}

		[Category("Configuration - Stroke")]
		public float LineThickness
		{
			get
			{
				return lineThickness;
			}
			set
			{
				lineThickness = value;
				NeedsRedraw();
			}
		}

		[Category("Configuration - Stroke")]
		public bool EnableAntiAliasing
		{
			get
			{
				return base.Graphics.EnableAntiAliasing;
			}
			set
			{
				base.Graphics.EnableAntiAliasing = value;
				NeedsRedraw();
			}
		}

		[Category("Configuration - Fill")]
		public IGraphicsFill Fill
		{
			get
			{
				return graphicsFill;
			}
			set
			{
				// Handlers are detached from the previous fill before the swap, so the old fill
				// can no longer trigger redraws or path redirection on this sprite.
				if (graphicsFill != null)
				{
					graphicsFill.Change -= OnFillChange;
					if (graphicsFill is IImageLoader)
					{
						(graphicsFill as IImageLoader).BeforeFileLoad -= OnBeforeFileLoad;
					}
				}
				graphicsFill = value;
				if (graphicsFill != null)
				{
					graphicsFill.Change += OnFillChange;
				}
				// Image-loading fills forward their BeforeFileLoad through OnBeforeFileLoad to
				// this sprite's own event.
				if (graphicsFill is IImageLoader)
				{
					(graphicsFill as IImageLoader).BeforeFileLoad += OnBeforeFileLoad;
				}
				NeedsRedraw();
			}
		}

		[Browsable(false)]
		[Obsolete("FillColor is Obsolete, please use Fill = new SolidFill(color32)")]
		[Category("Configuration - Fill")]
		public Color32 FillColor
		{
			get
			{
				if (Fill is SolidFill)
				{
					return (Fill as SolidFill).Color;
				}
				return Color32.Black;
			}
			set
			{
				if (Fill is SolidFill)
				{
					(Fill as SolidFill).Color = value;
				}
				else
				{
					Fill = new SolidFill(value);
				}
			}
		}

		[Category("Configuration - Fill")]
		[Obsolete("FillColorARGB is Obsolete, please use Fill = new SolidFill(color32)")]
		[Browsable(false)]
		public uint FillColorARGB
		{
			get
			{
				if (Fill is SolidFill)
				{
					return (Fill as SolidFill).Color.ToARGB();
				}
				// Non-solid fills report 0 here, whereas FillColor reports Color32.Black.
				return 0u;
			}
			set
			{
				FillColor = Color32.FromARGB(value);
			}
		}

		[Category("Configuration - Fill")]
		[Obsolete("FillBitmapData is Obsolete, please use Fill = new BitmapFill()")]
		[Browsable(false)]
		public BitmapData FillBitmapData
		{
			get
			{
				return (Fill as BitmapFill)?.BitmapData;
			}
			set
			{
				if (Fill is BitmapFill)
				{
					(Fill as BitmapFill).BitmapData = value;
				}
				else
				{
					Fill = new BitmapFill
					{
						BitmapData = value
					};
				}
			}
		}

		[Category("Configuration - Fill")]
		[Obsolete("FillBitmapFile is Obsolete, please use Fill = new BitmapFill(path)")]
		[Browsable(false)]
		[FileName("FilePath", "*.png;*.tga")]
		public string FillBitmapFile
		{
			get
			{
				return FillBitmapData?.Path ?? "";
			}
			set
			{
				if (Fill is BitmapFill)
				{
					// With a bitmap fill, an empty path drops the image and switches to a default
					// SolidFill.
					if (value == "")
					{
						Fill = new SolidFill();
					}
					else
					{
						(Fill as BitmapFill).Path = value;
					}
				}
				else
				{
					Fill = new BitmapFill(value);
				}
			}
		}

		[Obsolete("FillMatrix2D is Obsolete, please use Fill = new BitmapFill()")]
		[Category("Configuration - Fill")]
		[Browsable(false)]
		public Matrix FillMatrix2D
		{
			get
			{
				return (Fill as BitmapBasedFill)?.Matrix2D ?? Matrix.Identity;
			}
			set
			{
				if (Fill is BitmapBasedFill)
				{
					(Fill as BitmapBasedFill).Matrix2D = value;
				}
			}
		}

		[Category("Configuration - Fill")]
		[Obsolete("RepeatFill is Obsolete, please use Fill = new BitmapFill() { Repeat = value }")]
		[Browsable(false)]
		public bool RepeatFill
		{
			get
			{
				return (Fill as BitmapFill)?.Repeat ?? false;
			}
			set
			{
				if (Fill is BitmapFill)
				{
					(Fill as BitmapFill).Repeat = value;
				}
			}
		}

		[Obsolete("Gradient is Obsolete, please use Fill = new GradientFill()")]
		[Category("Configuration - Fill")]
		[Browsable(false)]
		public GradientFill Gradient
		{
			get
			{
				return Fill as GradientFill;
			}
			set
			{
				Fill = value;
			}
		}

		[Browsable(false)]
		public override float Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				// The subclass rebuilds its geometry for the new width and current height and
				// redraws before the base width is stored; the height is then written back
				// unchanged.
				UpdateSize(value, Height);
				Draw();
				base.Width = value;
				base.Height = Height;
			}
		}

		[Browsable(false)]
		public override float Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				UpdateSize(Width, value);
				Draw();
				base.Height = value;
				base.Width = Width;
			}
		}

		[Browsable(false)]
		public event BeforeFileLoadDelegate BeforeFileLoad;

		protected DrawingSprite(Color32 lineColor, Color32 fillColor, float lineThickness = 1f)
		{
			// The fill goes through the Fill setter so its Change handler is wired; line colour
			// and thickness go straight into the fields, which requests no further redraw.
			Fill = new SolidFill(fillColor);
			this.lineColor = lineColor;
			this.lineThickness = lineThickness;
		}

		protected DrawingSprite(Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1f)
		{
			Fill = new BitmapFill
			{
				BitmapData = fillBitmapData,
				Matrix2D = fillMatrix2D,
				Repeat = repeatFill
			};
			this.lineColor = lineColor;
			this.lineThickness = lineThickness;
		}

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			// Performs a pending redraw once per tick. For example, a LineColor change on a staged
			// sprite draws at once and leaves the flag set, so the next Advance draws again and
			// clears it.
			if (needsRedraw)
			{
				Draw();
				needsRedraw = false;
			}
		}

		protected abstract void UpdateRegion();

		protected virtual void DrawShape()
		{
		}

		protected virtual void UpdateSize(float width, float height)
		{
		}

		protected void NeedsRedraw()
		{
			needsRedraw = true;
			if (Stage != null)
			{
				Draw();
			}
			else if (Stage == null)
			{
				// Removing before adding keeps a single subscription however many changes arrive
				// while off stage.
				base.AddedToStage -= OnAddedToStage;
				base.AddedToStage += OnAddedToStage;
			}
		}

		protected void Draw()
		{
			// The region is updated before drawing, and the fill is begun before the line style
			// and shape so the shape is filled. It is ended before bounds and layout are
			// recomputed from the finished graphics.
			base.Graphics.Clear();
			UpdateRegion();
			if (Fill != null)
			{
				Fill.BeginFill(base.Graphics);
			}
			base.Graphics.LineStyle(LineColor, LineThickness);
			DrawShape();
			if (Fill != null)
			{
				Fill.EndFill(base.Graphics);
			}
			UpdateLocalBounds();
			TryUpdateLayout();
		}

		private void OnAddedToStage(object sender, EventArgs e)
		{
			// One-shot handler: it unsubscribes itself and draws only if a change is still
			// pending, leaving the flag for Advance to clear.
			base.AddedToStage -= OnAddedToStage;
			if (needsRedraw)
			{
				Draw();
			}
		}

		private string OnBeforeFileLoad(object sender, LoadingResult loadingInfos)
		{
			// With no subscriber or a null answer, the fill keeps its original path.
			return this.BeforeFileLoad?.Invoke(this, loadingInfos) ?? loadingInfos.Path;
		}

		private void OnFillChange(object sender, EventArgs e)
		{
			NeedsRedraw();
		}
	}
}
