/*
 * Holds the debug menu's items and the categories derived from them, and raises DataChanged for
 * listeners such as DebugMenu.
 */
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Ixtarex.Engine.UI.Diagnostics
{
    public class DebugMenuData
    {
        public delegate void DataChangedDelegate();
        public event DataChangedDelegate DataChanged;

        internal List<MenuItem> allItems = new List<MenuItem>();

        internal List<MenuCategory> allCategories = new List<MenuCategory>();

        public DebugMenuData()
        {
            // Every instance starts with the "All" category, which the menu treats as showing
            // every item.
            allCategories.Add(new MenuCategory("All"));
        }

        public void AddItem(MenuItem item)
        {
            allItems.Add(item);
            // A category is created the first time an item uses it and is shared by later items;
            // items themselves are appended without a duplicate check.
            MenuCategory category = allCategories.Find(cat => cat.Label == item.Category);
            if (category == null)
            {
                category = new MenuCategory(item.Category);
                allCategories.Add(category);
            }
        }

        public void OnDataChanged()
        {
            DataChanged?.Invoke();
        }
    }
}
