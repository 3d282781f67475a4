/*
 * Keeps a stack of car detail views and, after each change, hides or shows views beneath the top
 * according to their IsKeepingBelowVisible flags.
 */
using Ixtarex.Engine.UI.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Menus.CarCenter.Utils
{
    public class CarDetailViewStack: ViewsStack<CarDetailView>
    {
        public CarDetailViewStack(): base()
        {
            Change += OnChange;
        }

        void OnChange(object sender, ViewsStackActionArgs<CarDetailView> args)
        {
            HideViewsBelow();
        }

        void HideViewsBelow()
        {
            if (Count <= 0) { return; }

            bool visible = Top.IsKeepingBelowVisible;
            bool isAnyRecentlyOpenedHidden = false;
            // Counts down from just below the top; once a view that doesn't keep views below
            // visible is passed, every lower view is hidden.
            for (int i = Count - 2; i >= 0; --i)
            {
                this[i].Visible = visible && !isAnyRecentlyOpenedHidden;
                if (!this[i].IsKeepingBelowVisible) { isAnyRecentlyOpenedHidden = true; }
            }
        }
    }
}
