/*
 * Defines a text format value, and a style sheet that maps style names to formats and can render
 * them as CSS-like text. TextFormat stores its colour as a Color32, exposed directly and as an
 * ARGB integer whose alpha is forced opaque. ToCSS walks the map and writes one rule per style,
 * emitting only the properties that are set.
 */
using System.ComponentModel;

namespace Ixtarex.Engine.UI.Flash.Text
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public struct TextFormat
    {
        private Color32 color;

        public Color32 Color32
        {
            get { return color; }
            set { color = value; }
        }

        public uint Color
        {
            get { return 0xFF000000 | color.ToARGB(); } // alpha is always forced to opaque

            // Setting forces alpha as well, so 0x00FF0000 is stored as 0xFFFF0000.
            set { color = Ixtarex.Engine.Color32.FromARGB(0xFF000000 | value); }
        }

        public string FontName { get; set; }

        public int FontSize { get; set; }

        public int Leading { get; set; }

        public int LetterSpacing { get; set; }

        public TextFormatAlign Align { get; set; }

        public TextFormatVAlign Valign { get; set; }

        [Ixtarex.Util.ForceEnumList(Ixtarex.Util.ForceEnumListAttribute.ViewTypes.Auto)]
        public TextDirection Direction { get; set; }
    }


    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StyleSheet
    {
        private System.Collections.Generic.Dictionary<string, TextFormat> formats = new System.Collections.Generic.Dictionary<string, TextFormat>();

        public StyleSheet() {}

        /// <summary>
        /// Replaces any existing entry of that name, so setting a style twice keeps the last
        /// format.
        /// </summary>
        public void SetStyle(string styleName, TextFormat textFormat)
        {
            if (formats.ContainsKey(styleName))
                formats.Remove(styleName);

            formats.Add(styleName, textFormat);
        }

        /// <summary>
        /// An unknown name returns the default TextFormat value, whose FontName is null and
        /// FontSize zero, instead of throwing.
        /// </summary>
        public TextFormat GetStyle(string styleName)
        {
            TextFormat format;
            formats.TryGetValue(styleName, out format);

            return format;
        }

        public void Clear()
        {
            formats.Clear();
        }

        public string ToCSS()
        {
            var retVal = "";

            foreach (var pair in formats)
            {
                var format = pair.Value;
                // Each style becomes a class selector; the selector line ends at the brace without
                // a newline, while each property line ends with one.
                retVal += "." + pair.Key + " {";

                if (format.FontName != null && format.FontName.Length > 0)
                    retVal += "  font-family: " + format.FontName + ";\n";

                // Colour is written as eight hex digits in alpha, red, green, blue order, so
                // A=255, R=16, G=32, B=48 gives #FF102030; zero alpha omits the property.
                if (format.Color32.A > 0)
                    retVal += "  color: #" + format.Color32.A.ToString("X2") + format.Color32.R.ToString("X2") + format.Color32.G.ToString("X2") + format.Color32.B.ToString("X2") + ";\n";

                if (format.FontSize > 0)
                    retVal += "  font-size: " + format.FontSize + ";\n";

                // Alignment values outside the four listed cases add nothing, and the same holds
                // for vertical values outside the three below.
                switch (format.Align)
                {
                    case TextFormatAlign.Left:
                        retVal += "  align: left;\n";
                        break;
                    case TextFormatAlign.Right:
                        retVal += "  align: right;\n";
                        break;
                    case TextFormatAlign.Center:
                        retVal += "  align: center;\n";
                        break;
                    case TextFormatAlign.Justify:
                        retVal += "  align: justify;\n";
                        break;
                }

                switch (format.Valign)
                {
                    case TextFormatVAlign.Top:
                        retVal += "  vertical-align: top;\n";
                        break;
                    case TextFormatVAlign.Bottom:
                        retVal += "  vertical-align: bottom;\n";
                        break;
                    case TextFormatVAlign.Center:
                        retVal += "  vertical-align: middle;\n";
                        break;
                }

                if (format.LetterSpacing != 0)
                    retVal += "  letter-spacing: " + format.LetterSpacing + ";\n";

                // Auto omits the property; any other value besides RightToLeft is written as ltr.
                if (format.Direction != TextDirection.Auto)
                    retVal += "  direction: " + (format.Direction == TextDirection.RightToLeft ? "rtl" : "ltr") + ";\n";

                retVal += "}\n";
            }

            return retVal;
        }
    }
}
