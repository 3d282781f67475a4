namespace Ixtarex.Engine
{
    /// <summary>
    /// A post process that sets the global exposure parameters itself. While one is active, the
    /// post-process chain binds no neutral exposure.
    /// </summary>
    public interface IExposureHandler
    {
    }
}
