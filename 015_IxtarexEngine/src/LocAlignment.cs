namespace Ixtarex.Engine
{
    /// <summary>
    /// Horizontal alignment of a localized string, written into the markup as a span's "align" value.
    /// </summary>
    public class LocAlignment
    {
        public static readonly LocAlignment Default = new LocAlignment("left");

        readonly string value;

        LocAlignment(string value)
        {
            this.value = value;
        }

        public static explicit operator string(LocAlignment alignment)
        {
            return alignment?.value;
        }

        public override string ToString()
        {
            return value;
        }
    }
}
