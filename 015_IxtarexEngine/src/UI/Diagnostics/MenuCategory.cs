/*
 * Holds a debug-menu category's label, set once at construction and read-only afterwards.
 */
namespace Ixtarex.Engine.UI.Diagnostics
    {
    public class MenuCategory
        {
        public string Label { get; private set; }

        public MenuCategory(string label)
            {
            this.Label = label;
            }
        }
    }
