/*
 * Lets a component name a data source and a property, both taken from RelevantTextField's enums.
 */
namespace UserInterface.Popups.IAPBundlePopup.Component
{
    public interface IRelevant
    {
        RelevantTextField.EDataSource DataSource { get; set; }
        RelevantTextField.EDataProperty DataProperty { get; set; }
    }
}
