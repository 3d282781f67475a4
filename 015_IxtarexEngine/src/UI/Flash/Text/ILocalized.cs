namespace Ixtarex.Engine.UI.Flash.Text
{
    /// <summary>
    /// Interface for classes that support text localization.
    /// </summary>
    public interface ILocalized
    {
        /// <summary>
        /// Gets or sets the text in the control.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets or sets the text id to be used for localization. When set to a non-<c>null</c> value, Text is replaced by
        /// the localized equivalent. When set back to <c>null</c>, Text returns to its last value set.
        /// </summary>
        string StringID { get; set; }

        /// <summary>
        /// Defines the method used to refresh the text.
        /// </summary>
        void RefreshText();
    }
}
