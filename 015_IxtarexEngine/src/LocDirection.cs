namespace Ixtarex.Engine
{
    /// <summary>
    /// Text direction of a localized string, written into the markup as a span's "dir" value.
    /// </summary>
    public class LocDirection
    {
        public static readonly LocDirection Default = new LocDirection("ltr");
        public static readonly LocDirection RightToLeft = new LocDirection("rtl");

        readonly string value;

        LocDirection(string value)
        {
            this.value = value;
        }

        public static explicit operator string(LocDirection direction)
        {
            return direction?.value;
        }

        public override string ToString()
        {
            return value;
        }
    }
}
