/*
 * A bitmap control tagged with a size flag and a data source and property selector, reusing the
 * enums nested in RelevantTextField.
 */
using UserInterface;
using UserInterface.Controls;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    public class RelevantBitmapBase : BitmapBase, IRelevant
    {
        public bool IsBig { get; set; } = true;
        /// <summary>
        /// Both selectors default to None, so an untagged bitmap has no source or property chosen.
        /// </summary>
        public RelevantTextField.EDataSource DataSource { get; set; } = RelevantTextField.EDataSource.None;
        public RelevantTextField.EDataProperty DataProperty { get; set; } = RelevantTextField.EDataProperty.None;
    }
}
