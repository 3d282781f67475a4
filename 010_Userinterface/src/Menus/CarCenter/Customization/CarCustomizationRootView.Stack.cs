using Ixtarex.Engine.UI.Controls;
using UserInterface.Menus.CarCenter.Customization.SubViews;
using UserInterface.Menus.CarCenter.Utils;

namespace UserInterface.Menus.CarCenter.Customization
{
    public partial class CarCustomizationRootView
    {
        /// <summary>
        /// Hooks each pushed sub-view's home button and colour callbacks to this view, and reports
        /// the inner stack running empty to the owner.
        /// </summary>
        private void OnStackChange(object sender, ViewsStackActionArgs<CarCustomizationSubView> args)
        {
            if (args.Action == ViewsStackActionArgs<CarCustomizationSubView>.ActionType.Push)
            {
                args.Target.OnToggleHomeButton = OnSubViewToggleHomeButton;
                if (args.Target is CarCustomizationBodySubView body) { body.onColorChanged = ColorChanged; }
                else if (args.Target is CarCustomizationOfficialColorsSubView officialColors) { officialColors.onColorChanged = ColorChanged; }
                else if (args.Target is CarCustomizationCustomColorsSubView customColors) { customColors.onColorChanged = ColorChanged; }
            }
            else if (_viewStack.Count == 0)
            {
                OnStackEmpty?.Invoke();
            }
        }
    }
}
