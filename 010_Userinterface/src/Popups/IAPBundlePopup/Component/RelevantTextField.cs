/*
 * A text control tagged with a format-string ID, a data source and a property of that source; the
 * nested enums it declares are also used by RelevantBitmapBase.
 */
using System.ComponentModel;
using UserInterface.Controls;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    public class RelevantTextField : TextBase, IRelevant
    {
        /// <summary>
        /// None is the first member, so the default enum value 0 equals None.
        /// </summary>
        public enum EDataSource
        {
            None,
            Car,
            Bundle,
            PlayerProfile,
        }

        public enum EDataProperty
        {
            None,

            CarImage,
            CarBeautyShot,
            CarMake,
            CarClass,
            PlayerLevel,
            BlueprintToken,
            CarPr,
            Name,
        }


        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string FormatStringID { get; set; } = "";
        public RelevantTextField.EDataSource DataSource { get; set; } = RelevantTextField.EDataSource.None;
        public RelevantTextField.EDataProperty DataProperty { get; set; } = RelevantTextField.EDataProperty.None;
    }
}
