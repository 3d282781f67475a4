namespace Ixtarex.UILib.Input
{
    /// <summary>
    /// This is a struct, so a copy read from a configuration does not change the configuration's
    /// own value.
    /// </summary>
    public struct HoldConfiguration
    {
        // Minimum necessary to be considered a hold
        // units in milliseconds
        public float DurationMin { get; set; }

        // Maximum allowed to be considered a hold, in pixels
        // units in pixels
        public float DisplacementMax { get; set; }
    }
}
