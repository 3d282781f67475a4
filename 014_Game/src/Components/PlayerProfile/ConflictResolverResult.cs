/*
 * Carries one choice about the local profile, fixed once in the constructor.
 */
namespace Game.Components.PlayerProfile
{

    public class ConflictResolverResult
    {

        public enum ResolverResult
        {
            DiscardLocalProfile,
            DiscardLocalProfileAndReload
        }

        /// <summary>
        /// With no argument the result is DiscardLocalProfile, the variant without a reload.
        /// </summary>
        public ConflictResolverResult(
            ResolverResult result = ResolverResult.DiscardLocalProfile)
        {
            Result = result;
        }

        public ResolverResult Result { get; }

    }
}
