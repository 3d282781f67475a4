/*
 * Keeps a stack of customization sub-views and, after every change, recomputes which views beneath
 * the top stay visible, using each view's IsKeepingBelowVisible flag.
 */
using Ixtarex.Engine.UI.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Menus.CarCenter.Utils
{
    public class CarCustomizationSubViewStack : ViewsStack<CarCustomizationSubView>
    {
        
        public CarCustomizationSubViewStack() : base()
        {
            Change += OnChange;
        }

        void OnChange(object sender, ViewsStackActionArgs<CarCustomizationSubView> args)
        {
            HideViewsBelow();
        }

        void HideViewsBelow()
        {
            // An empty stack has no Top, so nothing is done.
            if (Count <= 0) { return; }

            bool visible = Top.IsKeepingBelowVisible;
            bool isAnyRecentlyOpenedHidden = false;
            // Walks down from just under the top; after passing any view that doesn't keep views
            // below visible, all lower ones hide. E.g. top keeps, [1] doesn't: [1] shown, [0]
            // hidden.
            for (int i = Count - 2; i >= 0; --i)
            {
                this[i].Visible = visible && !isAnyRecentlyOpenedHidden;
                if (!this[i].IsKeepingBelowVisible) { isAnyRecentlyOpenedHidden = true; }
            }
        }

    }

}
