/*
 * A table cell that keeps the raw value it was given and converts it to a Color32. A Color32 is
 * used as it is, and a string that parses as hex is decoded. Any other value, including a string
 * that is not hex, goes through Convert.ToUInt32 and is read as ARGB.
 */
using System;

using Ixtarex.Engine;

using static Game.Utils.SmartTableLoader;


namespace Game.Data.Generic.Cells
{
    public class ColourCell : ISmartCell
    {
        #region Properties

        public object Value { get; private set; }

        public Color32 Colour { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts as white, since the white colour itself goes through SetValue.
        /// </summary>
        public ColourCell()
            :this(Color32.White)
        {
        }

        public ColourCell(object value)
        {
            SetValue(value);
        }

        public ColourCell(ColourCell other)
        {
            Value = other.Value;
            Colour = other.Colour;
        }

        #endregion

        #region SwitchableCell Functions

        public void SetValue(object v)
        {
            // Value is set before the conversion. If the conversion throws, the error is swallowed
            // and Colour keeps its previous value, so Value and Colour can then disagree.
            try
            {
                Value = v;
                switch (v)
                {
                    case Color32 color32: { Colour = color32; } break;
                    case string strHex when Color32.TryParseHex(strHex, out Color32 c32): { Colour = c32; } break;
                    default:
                        {
                            // A non-hex string is parsed as a decimal number here. For example
                            // "4278190080" becomes the integer 0xFF000000.
                            uint vInt = Convert.ToUInt32(v);
                            Colour = Color32.FromARGB(vInt);
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Object Functions

        public override string ToString()
        {
            return string.Format("{0} : '{1}'={2}", GetType().Name, Value, Colour);
        }

        #endregion
    }
}
