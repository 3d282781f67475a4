/*
 * Declares engine-wide option enums for particle animation timing, play state, language change
 * results, skinning, snap points, sprite borders, sprite techniques, storage errors and visibility
 * profiling. Every member has an explicit value and each enum starts at 0, so its first member is
 * what default yields, e.g. NoError for StorageError and Automatic for ParticleAnimationSchedule.
 */
namespace Ixtarex.Engine
{
    /// <summary>
    /// When particle animations are advanced.
    /// </summary>
    public enum ParticleAnimationSchedule
    {
        Automatic = 0,
        OnUpdate = 1,
        OnRender = 2
    }

    /// <summary>
    /// Play state of the game.
    /// </summary>
    public enum PlayMode
    {
        Playing = 0,
        PlayingPaused = 1,
        PlayingStep = 2,
        Loading = 3,
        Stopped = 4,
        MATCH = 5
    }

    /// <summary>
    /// Result of a language change request.
    /// </summary>
    public enum SetLanguageResult
    {
        Success = 0,
        Failed = 1,
        /// <summary>
        /// SameLanguage is its own result, apart from both Success and Failed.
        /// </summary>
        SameLanguage = 2
    }

    public enum SkinningMode
    {
        Software = 0,
        Hardware = 1
    }

    public enum SnapPointType
    {
        Male = 0,
        Female = 1,
        /// <summary>
        /// Both is the separate value 2, not Male | Female, which would give 1.
        /// </summary>
        Both = 2
    }

    public enum SpriteBordersFormat
    {
        Pixels = 0,
        UV = 1
    }

    public enum SpriteBordersNormalization
    {
        /// <summary>
        /// None is 0, so an unset normalization means no normalization.
        /// </summary>
        None = 0,
        Min = 1,
        Average = 2,
        Max = 3
    }

    public enum SpriteBordersType
    {
        Margin = 0,
        Padding = 1
    }

    public enum SpriteTechnique
    {
        AlphaBlend = 0,
        Additive = 1,
        Opaque = 2,
        Premultiplied = 3
    }

    /// <summary>
    /// Errors reported by storage operations.
    /// </summary>
    public enum StorageError
    {
        NoError = 0,
        CannotSave = 1,
        CannotDelete = 2,
        InvalidParams = 3,
        CannotUpdate = 4
    }

    public enum VisibilityProfileElementType
    {
        Object = 0,
        DrawCall = 1,
        Polygon = 2
    }

    public enum VisibilityProfileMode
    {
        Efficiency = 0,
        Range = 1,
        Normalized = 2
    }

    public enum VisibilityRayCastImportance
    {
        High = 0,
        Medium = 1,
        Low = 2
    }
}
