namespace Ixtarex.Engine
{
    public static class LocalizationFormatterExtensions
    {
        /// <summary>
        /// Returns the world's single global localization formatter component.
        /// </summary>
        public static LocalizationFormatterComponent GetLocalizationFormatter(this World world)
        {
            return world.GetGlobalComponent<LocalizationFormatterComponent>();
        }
    }
}
