using System.ComponentModel;

namespace Ixtarex.Engine.UI.Flash.Text
{
    /// <summary>
    /// Provides information about a text line.
    /// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public struct TextLineMetrics
    {
		/// <summary>
		/// The fields are private and have no setters, so a TextLineMetrics built in C# stays all
		/// zeros; only a filled instance carries real values.
		/// </summary>
		private float ascent;
		
		/// <summary>
        /// Defines the distance, in pixels, between the baseline of the text line and the highest 
		/// character ascender in the font.
        /// </summary>
		public float Ascent { get { return ascent; } }

		private float descent;

		/// <summary>
        /// Defines the distance, in pixels, between the baseline of the text line and the lowest 
		/// character descender in the font.
        /// </summary>
		public float Descent { get { return descent; } }

		private float x;

		/// <summary>
        /// Defines the x position.
        /// </summary>
		public float X { get { return x; } }

		private float y;

		/// <summary>
        /// Defines the y position.
        /// </summary>
		public float Y { get { return y; } }

		private float width;

		/// <summary>
        /// Defines the width of the line, in pixels.
        /// </summary>
		public float Width { get { return width; } }

		private float height;

		/// <summary>
        /// Defines the height of the line, in pixels.
        /// </summary>
		public float Height { get { return height; } }

		/// <summary>
		/// Together with charCount this gives the span of characters on this line. For example, an
		/// index of 12 and a count of 5 cover characters 12 to 16.
		/// </summary>
		private int charIndex;

		/// <summary>
		/// Defines the index of the first character in the text field.
		/// </summary>
		public int CharIndex { get { return charIndex; } }

		private int charCount;

		/// <summary>
		/// Defines the number of characters in the text field.
		/// </summary>
		public int CharCount { get { return charCount; } }
    }
}
