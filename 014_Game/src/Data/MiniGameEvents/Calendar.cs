namespace Game.Data.MiniGameEvents
{
    using Ixtarex.Engine;

    using MiniGameEvents;
    using Utils;

    /// <summary>
    /// Contains extension for easier access to events.
    /// </summary>
    public static class Calendar
    {
        /// <summary>
        /// Per-world static holder; Get passes true to the holder, whose effect is defined by
        /// SafeStatic.
        /// </summary>
        internal static readonly SafeStatic<SEMCalendar> SemCalendar = new SafeStatic<SEMCalendar>();

        public static SEMCalendar Get(World w) => SemCalendar.Get(w, true);
    }
}
