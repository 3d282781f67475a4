/*
 * Carries a building component plus data and theme ids, both defaulting to empty strings.
 */
using Game.Components;

namespace UserInterface.Menus.Specializations
{
    public class SpecializationsMenuArgs
    {
        public GameComponent building;
        public string dataId = string.Empty;
        public string selectedThemeId = string.Empty;
    }
}
