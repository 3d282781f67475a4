/*
 * Builds a full-width tab bar in which each tab owns a content object. AddTab gives each tab an
 * index equal to its position in TabsContainer and also stores it in a dictionary by that index.
 * Selecting a tab shows its content, hides the content of the other tabs in the container and
 * makes the selected tab non-interactable. SetTabVisible takes a tab out of the container or puts
 * it back at its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Widgets
{
    [UIAssetAttribute("Menus/UITemplates/components/full_width_tabs_container.ui")]
    public class FullWidthTabsContainer : ContainerControl
    {
        public delegate void OnTabChanged(int index);

        public OnTabChanged onTabChanged;
        /// <summary>
        /// Holds every added tab by index, including tabs currently removed from the container, so
        /// they can be restored.
        /// </summary>
        private Dictionary<int, FullWidthTab> tabsDictionary;

        [System.ComponentModel.Category("Sprites")]
        public ContainerControl TabsContainer { get; set; }

        public FullWidthTabsContainer()
        {
            tabsDictionary = new Dictionary<int, FullWidthTab>();
        }

        public void AddTab(string text, DisplayObject content)
        {
            FullWidthTab tab = DisplayObject.Create<FullWidthTab>();
            tab.Label.Text = text;
            tab.onTabSelected += tabChanged;
            this.TabsContainer.AddChild(tab);
            // The index is the child count after adding, so with no hidden tabs the indices run 0,
            // 1, 2 in order of adding. Dictionary.Add throws if that index is already taken.
            tab.Index = this.TabsContainer.Children.Length - 1;
            tab.Content = content;
            tabsDictionary.Add(tab.Index, tab);
        }

        private void tabChanged(int index)
        {
            // Only tabs currently in the container are visited; the content of a hidden tab is
            // left as it is.
            foreach (FullWidthTab child in this.TabsContainer.Children)
            {
                child.interactable = child.Index != index;
                child.Content.Visible = child.Index == index;
            }
            onTabChanged?.Invoke(index);
        }

        public void SelectTab(int index)
        {
            if (!tabsDictionary.ContainsKey(index)) return;

            tabChanged(index);
        }

        public void SetTabVisible(int index, bool visible)
        {
            if (!tabsDictionary.ContainsKey(index)) return;

            // The content is hidden on every call, both when showing and when hiding the tab.
            tabsDictionary[index].Content.Visible = false;

            if (visible && !this.TabsContainer.Children.Contains(tabsDictionary[index]))
            {
                // If the index lies past the current count, the tab is appended; otherwise it is
                // inserted at its index to restore its place in the row.
                if (this.TabsContainer.Children.Length <= index)
                {
                    this.TabsContainer.AddChild(tabsDictionary[index]);
                }
                else
                {
                    this.TabsContainer.AddChildAt(tabsDictionary[index], index);
                }
            }
            else if (!visible)
            {
                this.TabsContainer.RemoveChild(tabsDictionary[index]);
            }
            UpdateLayout();
        }
    }
}
