using Ixtarex.Util;

namespace Game.Components.PlayerProfile
{
    /// <summary>
    /// Raised when a shared profile section updates.
    /// </summary>
    public delegate void UpdateSharedProfileSectionDelegate(object sender, UpdateSharedProfileSectionEventArgs args);
}
