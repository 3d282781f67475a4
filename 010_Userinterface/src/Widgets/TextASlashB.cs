/*
 * Draws a value pair as "a / b" in one widget, using three single-line textfields: a right-aligned
 * left part, a fixed-width slash and a left-aligned right part. The constructor builds and adds
 * all three with a shared font, height and vertical alignment, and the style, filter, color, size
 * and font setters forward to them. Horizontal positions are computed only in SetValues, from the
 * alignment chosen at construction and the measured text widths. Call SetValues after
 * construction, and again after SetSize or a font size change, to lay the line out.
 */
using System;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Aspects;

namespace UserInterface.Widgets
{
	internal class TextASlashB : Control
	{
		private StyleSheet _styleSheet;

		private Filter[] _filters;

		private Textfield _a;

		private Textfield _b;

		private Textfield _slash;

		/// <summary>
		/// Fixed at construction; it picks which layout branch SetValues uses.
		/// </summary>
		private TextFormatAlign _align;

		// OUTPUTS:
		public StyleSheet StyleSheet
		{
	
			get
			{
				return _styleSheet;
			}
			
			
			set
			{
				// The value is stored and forwarded, and the same instance goes to all three
				// textfields.
				_styleSheet = value;
				_a.StyleSheet = _styleSheet;
				_b.StyleSheet = _styleSheet;
				_slash.StyleSheet = _styleSheet;
			
			}
			
    
		}
		
		
		
		public Filter[] Filters
		{
			
	
			get
			{
				return _filters;
			}
			
			
			set
			{
				// The same array reference is given to all three fields, not a separate array for
				// each.
				_filters = value;
				_a.Filters = _filters;
				_b.Filters = _filters;
				_slash.Filters = _filters;
			}
			
		}
		
		
		// Height of the "a" textfield
	
			public float TextHeight
		{
				
				get { return _a.TextHeight;  }
		}

		


		public TextASlashB( float width, float height, float slashWidth, string font = "rajdhani_semibold", int fontSize = 50, TextFormatAlign align = TextFormatAlign.Center, TextFormatVAlign vAlign = TextFormatVAlign.Middle)
		{
			_align = align;
			
			AnchorBounds = new Rectangle(0.0f, 0.0f, width, height);
			
			// The left "a" textfield
			_a = new Textfield();
			_a.Height = height;
			_a.FontSize = fontSize;
			_a.FontName = font;
			_a.TextColor = 0xFFFFFF;
			_a.Multiline = false;
			_a.AntiSpillType = AntiSpillType.None;
			_a.Align = TextFormatAlign.Right;
			_a.VAlign = vAlign;
			AddChild(_a);
			// The right "b" textfield
			_b = new Textfield();
			_b.Height = height;
			_b.FontSize = fontSize;
			_b.FontName = font;
			_b.Multiline = false;
			_b.TextColor = 0xFFFFFF;
			_b.AntiSpillType = AntiSpillType.None;
			_b.Align = TextFormatAlign.Left;
			_b.VAlign = vAlign;
			AddChild(_b);
			// The middle "/" textfield, always centered
			_slash = new Textfield();
			_slash.Width = slashWidth;
			_slash.Height = height;
			_slash.FontSize = fontSize;
			_slash.FontName = font;
			_slash.TextColor = 0xFFFFFF;
			_slash.AntiSpillType = AntiSpillType.None;
			_slash.Align = TextFormatAlign.Center;
			_slash.VAlign = vAlign;
			_slash.Text = "/";
			AddChild(_slash);
		}
		
		

		

		
		// Sets the same glow filter on all three textfields
		public void SetGlow(GlowFilter filter)
		{
			// Each field gets its own one-element array, and _filters is not updated, so the
			// Filters getter does not report this glow.
			_a.Filters = new Filter[] { filter };
			_slash.Filters = new Filter[] { filter };
			_b.Filters = new Filter[] { filter };
		}
		
		
		public void SetColors(UInt32 colorA, UInt32 colorB, UInt32 slashColor)
		{
			_a.TextColor = colorA;
			_b.TextColor = colorB;
			_slash.TextColor = slashColor;
		}
		
		
		// Resizes the anchor bounds and the textfields' height
		public void SetSize(float width, float height)
		{
			// Only sizes change here. X positions stay where the last SetValues put them, so call
			// SetValues again to lay the line out for the new width.
			AnchorBounds = new Rectangle(0.0f, 0.0f, width, height);
			
			_a.Height = height;
			_b.Height = height;
			_slash.Height = height;
		}
		
		
		public void SetFontSize(int fontSizeA, int fontSizeB)
		{
			// The slash keeps the font size it was given in the constructor.
			_a.FontSize = fontSizeA;
			_b.FontSize = fontSizeB;
		}
		
		
		public void SetYOffset(float YOffsetA = 0.0f, float YOffsetB = 0.0f)
		{
			// Adds to the current Y instead of setting it, so repeated calls accumulate.
			_a.Y += YOffsetA;
			_b.Y += YOffsetB;
		}
		
		///////////////////////////////////////////////////////////////
		///
		///  Sets the text for both a and b, checks where they should be placed
		///  and repositions them to be centered as one text
		///
		///////////////////////////////////////////////////////////////
		public void SetValues(string a, string b)
		{
			// Widen first so the new text is laid out on one line, not limited by the previous
			// fitted width, before it is measured.
			_a.Width = 2000;
			_b.Width = 2000;
			
			_a.HtmlText = a;
			_b.HtmlText = b;
			
			// Shrink each field to its first line's measured width plus 10 units of padding, so
			// the three fields sit edge to edge.
			_a.Width = _a.GetLineMetrics(0).Width + 10f;
			_b.Width = _b.GetLineMetrics(0).Width + 10f;
			
			
			
			// Example with anchor width 300, a 60, slash 20 and b 40. Right puts b at 260, the
			// slash at 240 and a at 180. Center gives a line of 120, so a is at 90, the slash at
			// 150 and b at 170.
			switch (_align)
			{
				
				case TextFormatAlign.Left:
					// a's X is not set in this branch, so the slash is placed at a's width
					// measured from 0.
					_slash.X = _a.Width;
					_b.X = _slash.X + _slash.Width;
					break;
				
				case TextFormatAlign.Right:
					_b.X = AnchorBounds.Width - _b.Width;
					_slash.X = _b.X - _slash.Width;
					_a.X = _slash.X - _a.Width;
					break;
				
				case TextFormatAlign.Center:
					float LineWidth = _a.Width + _slash.Width + _b.Width;
					_a.X = (AnchorBounds.Width / 2.0f) - LineWidth / 2.0f;
					_slash.X = _a.X + _a.Width;
					_b.X = _slash.X + _slash.Width;
					break;
			}
		}

	}
}
