namespace Ixtarex.Engine
{
    /// <summary>
    /// Extra settings applied to a formatted string: its alignment, its direction and how it is
    /// formatted. Null alignment or direction means the default one.
    /// </summary>
    public class LocParams
    {
        public static LocParams Default
        {
            get { return new LocParams(LocAlignment.Default, LocDirection.Default, LocFormattingType.Smart); }
        }

        public LocAlignment Alignment { get; set; }
        public LocDirection Direction { get; set; }
        public LocFormattingType FormattingType { get; set; }

        public LocParams(LocAlignment alignment, LocDirection direction, LocFormattingType formattingType)
        {
            Alignment = alignment;
            Direction = direction;
            FormattingType = formattingType;
        }
    }
}
