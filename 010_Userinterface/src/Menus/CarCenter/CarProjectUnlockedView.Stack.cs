/*
 * Reacts to pushes and pops on the car detail view stack. Pushed child views get their callbacks
 * wired to this view. When the stack has emptied, the orbit camera is restored.
 */
using Ixtarex.Engine.UI.Controls;
using UserInterface.Menus.CarCenter.Utils;

namespace UserInterface.Menus.CarCenter
{
    internal partial class CarProjectUnlockedView
    {
        /// <summary>
        /// Hooks each pushed view's callbacks to this view; once a pop empties the stack, orbiting
        /// is switched back on, and a customization opened as the starting point closes the view.
        /// </summary>
        private void OnStackChange(object sender, ViewsStackActionArgs<CarDetailView> args)
        {
            // The type tests run in order, and the first match wins, so a view matching two of
            // them would only get the first wiring.
            if (args.Action == ViewsStackActionArgs<CarDetailView>.ActionType.Push)
            {
                if (args.Target is Customization.CarCustomizationRootView customization)
                {
                    customization.OnStackEmpty = OnCustomizationStackEmpty;
                    customization.OnToggleHomeButton = OnCustomizationToggleHomeButton;
                    customization.onColorChanged = ColorChanged;
                }
                else if (args.Target is CameraOrbitView orbitView)
                {
                    orbitView.ToggleCloseButton = OnToggleCloseButtonCalled;
                }
                else if (args.Target is Menus.CareerMenu.CareerCarSelectionView carSelection)
                {
                    carSelection.OnSelectCar = UpdateCarFromCarSelection;
                }
            }
            else if (args.Action == ViewsStackActionArgs<CarDetailView>.ActionType.Pop && _carDetailViewStack.Count == 0)
            {
                // Orbiting is turned back on with the current paint, and the three remaining
                // arguments are null.
                onOrbitTransition?.Invoke(true, _carPaint, null, null, null);
                if (_customizationIsStartingPoint || _carSelectIsStartingPoint)
                {
                    // Both flags are cleared before OnStackEmpty runs, so the close fires once per
                    // starting point, and a handler that reopens the view starts with cleared
                    // flags.
                    _customizationIsStartingPoint = _carSelectIsStartingPoint = false;
                    OnStackEmpty?.Invoke();
                }
            }
        }
    }
}
