using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Text
{
    /// <summary>
    /// Helper methods for automating detection and fixing of spill of textfield elements.
    /// </summary>
    public class AntiSpill
    {
        public const float SpillSpaceBuffer = 5f;
        /// <summary>
        /// Shared measuring field, reused across calls and not thread-safe.
        /// </summary>
        private static Textfield tfRef;

        private static Textfield GetRefTextField()
        {
            if (tfRef == null)
                tfRef = new Textfield();

            return tfRef;
        }

        /// <summary>
        /// AS line-breaking works weird. <br />
        /// For a single-line textfield:<br />
        /// - if textWidth > width, it's spilling;<br />
        /// - if textWidth &lt;= width, it's not, unless NumLines > 1 (in which case we'll count the spill).<br />
        /// For a multiline textfield:<br />
        /// - if textHeight > height, it's spilling;<br />
        /// - else consider it as not spilling.<br />
        /// </summary>
        public static bool IsSpilling(Textfield tf)
        {
            return (!tf.Multiline && (tf.TextWidth > tf.Width || tf.NumLines > 1)) || (tf.Multiline && tf.TextHeight > tf.Height);
        }

        /// <summary>
        /// AntiSpillType is set to None during the work so that size changes made here do not set
        /// off processing again, and is always put back afterwards.
        /// </summary>
        public static void Process(Textfield tf)
        {
            AntiSpillType type = tf.AntiSpillType;
            tf.AntiSpillType = AntiSpillType.None; // need to anchor the spill state

            if (type == AntiSpillType.Squeeze)
            {
                // Squeeze starts from an unscaled field of the same on-screen size, e.g. width 100
                // at scale 0.5 becomes width 50 at scale 1.
                if (tf.ScaleX != 1 || tf.ScaleY != 1)
                {
                    float oldWidth = tf.Width * tf.ScaleX;
                    float oldHeight = tf.Height * tf.ScaleY;

                    tf.ScaleX = tf.ScaleY = 1;
                    tf.Width = oldWidth;
                    tf.Height = oldHeight;
                }
            }

            if (!IsSpilling(tf))
            {
                // anchor restored
                tf.AntiSpillType = type;
                return;
            }

            switch (type)
            {
                case AntiSpillType.Squeeze:
                    Squeeze(tf);
                    break;

                case AntiSpillType.Expand:
                    Expand(tf);
                    break;

                case AntiSpillType.ReduceFont:
                    ReduceFont(tf);
                    break;
            }

            // anchor restored
            tf.AntiSpillType = type;
        }
		
        private static void Squeeze(Textfield tf)
        {
            // we alter the size to correctly count the proper text lines and use scale to fit it into the box
            if (tf.Multiline)
            {
                float oldHeight = tf.Height;
                tf.Height = tf.TextHeight + SpillSpaceBuffer;
                // Example: old height 40 and text height 75 give a height of 80 and ScaleY 0.5, so
                // the field still looks 40 high.
                tf.ScaleY = oldHeight / (tf.TextHeight + SpillSpaceBuffer); // we assume we only operate on non-scaled textfields
            }
            else
            {
                float oldWidth = tf.Width;
                // The field is widened before measuring so that TextWidth reflects the text on one
                // line, not wrapped.
                tf.Width = (tf.Width * tf.NumLines) + SpillSpaceBuffer;
                tf.ScaleX = oldWidth / (tf.TextWidth + SpillSpaceBuffer);
                tf.Width = tf.TextWidth + SpillSpaceBuffer;
            }
        }

        private static void Expand(Textfield tf)
        {
            // (multiline: line count is irrelevant) we expand textfield to count for spilling characters though we don't actually check how many lines were spilled
            if (tf.Multiline)
            {
                tf.Height = tf.TextHeight + SpillSpaceBuffer;
            }
            else
            {
                // The first assignment widens the field so the text lays out on one line; the
                // second trims it to the measured width.
                tf.Width = (tf.TextWidth * tf.NumLines) + SpillSpaceBuffer;
                tf.Width = tf.TextWidth + SpillSpaceBuffer;
            }
        }

        private static void ReduceFont(Textfield tf)
        {
            if (tf.Multiline)
            {
                if (tf.TextHeight <= tf.Height)
                    return;

                // textfield is nonzero
                if (tf.Height > 0)
                {
                    // we create an auxiliary TextField to measure the size of the HTML once applied on a textfield with standard size
                    Textfield aux = GetRefTextField();
                    aux.HtmlText = ""; 
                    aux.Width = tf.Width;
                    aux.Height = tf.Height;
                    aux.AntiSpillType = AntiSpillType.None;
                    aux.Multiline = true;
                    aux.TextFormat = tf.TextFormat;
                    aux.HtmlText = tf.HtmlText;
                    // The loop grows aux until the text fits; ratio is then the share of that size
                    // that tf really has, and the font is scaled down by it.
                    float ratio = tf.Height / aux.Height;

                    // we don't know our ratio yet so we expand the textfield until the text in it fits into height
                    while (aux.TextHeight > aux.Height && ratio * tf.TextFormat.FontSize > 1)
                    {
                        float factor = 0.1f;
                        aux.Width += aux.Width * factor;
                        aux.Height += aux.Height * factor;
                        ratio = tf.Height / aux.Height;
                    }

                    // starting point: the ideal font size, from now on the algorithm is similar to non-multiline version of ReduceFont
                    int size = GameMath.Max(1, GameMath.FloorInt(ratio * tf.TextFormat.FontSize));
                    // The size is then stepped down one point at a time until the text fits or the
                    // size reaches 1.
                    tf.HtmlText = "<font size=\"" + size + "\">" + tf.HtmlText + "</font>";
                    while (tf.TextHeight > tf.Height && size > 1)
                    {
                        --size;
                        tf.HtmlText = "<font size=\"" + size + "\">" + aux.HtmlText + "</font>";
                    }
                    return;
                }
            }

            float unitWidth = 1;
            float extraWidth = 16;
            float fSize = tf.FontSize;
            string html = tf.HtmlText;
            TextFormat tfmt = tf.TextFormat;

            Textfield refField = GetRefTextField();
            refField.HtmlText = ""; 
            refField.Width = 50000; // Flash restriction
            refField.TextFormat = tfmt;
            refField.Text = "W";
            extraWidth = refField.TextWidth + 2; // extra space to compensate incorrect measurements on some device
            refField.HtmlText = html;
            // Example: width 200, text 380 plus extra 20 gives 0.5, so a 24 pt font becomes 12 pt.
            // Values of 1 or more mean it already fits and nothing changes.
            unitWidth = tf.Width / (refField.TextWidth + extraWidth);
            if (unitWidth < 1 && unitWidth > 0)
            {
                fSize = (float)Math.Floor(tfmt.FontSize * unitWidth);
                tf.HtmlText = "<font size=\"" + (int)fSize + "\">" + html + "</font>";

                // double check
                if (!tf.Multiline && tf.NumLines > 1 && fSize > 1)
                {
                    tf.HtmlText = "<font size=\"" + (int)(fSize - 1) + "\">" + html + "</font>";
                }
            }
        }
    }
}
