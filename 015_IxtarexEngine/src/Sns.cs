namespace Ixtarex.Engine
{
    /// <summary>
    /// These elements are in the same order than those in Anubis
    /// </summary>
    public enum Sns
    {
        /// <summary>
        /// The member order sets the numeric values, so the order must be kept.
        /// </summary>
        Facebook,
        GameCenter,
        GooglePlayGames,
        Msn
    }
}
