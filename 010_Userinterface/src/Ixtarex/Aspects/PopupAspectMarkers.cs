namespace Ixtarex.Aspects
{
    // Marker for the aspect weaver that popups name in [Aspect(typeof(...))]; like AspectAttribute
    // it carries no data at run time.

    /// <summary>
    /// Names the aspect that schedules a control's work to run after its Init.
    /// </summary>
    public sealed class AfterInitScheduler
    {
    }
}
