namespace Ixtarex.Engine
{
    /// <summary>
    /// Extension entry point for reaching the world's global CRM manager.
    /// </summary>
    public static class CRMExtensions
    {
        /// <summary>
        /// Gets the CRM.
        /// </summary>
        /// <param name="world">The world.</param>
        public static CrmManager GetCRM(this World world)
        {
            // Resolves the CRM manager registered as a global component of the world.
            return world.GetGlobalComponent<CrmManager>();
        }
    }
}
