/*
 * Fills the token slots of every horizontal layout child, in order, from a list of rewards or
 * bundle items, and sizes those rows. Slots are numbered row by row, so one running count decides
 * which item each slot shows and which slots are hidden. Resize splits the height evenly among the
 * rows and lays each one out again.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Util;
using System.Linq;
using Game.Data.SemEvents;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    /// <summary>
    /// Class for displaying multiple reward tokens with layouts (consider horizontal vs other layouts)
    /// </summary>
    public class IAPTokenRowContainer : IAPResizableContainer
    {
        public IAPTokenRowContainer()
        {
            
        }

        /// <summary>
        /// testCount -1 fills as many slots as there are items; any other value fills exactly that
        /// many. Example with 3 items in two rows of 2 slots: at -1, row 0 shows items 0 and 1, row
        /// 1 shows item 2 and hides its last slot; with testCount 4, all four slots show and the
        /// fourth repeats items[0].
        /// </summary>
        public void SetContent(List<ScaledReward> items,bool displayQuantity = false, int testCount = -1, bool align = true)
        {
            var layouts = Children.Where(c => c is IAPTokenHorizontalLayout).ToList();
            // The count keeps running across rows, so rewards flow from one row into the next. A
            // slot past the limit is hidden, and a filled slot is made visible again here.
            for (int count = 0,j = 0,i = 0; i < layouts.Count; i++)
            {
                // j restarts for each row while count carries on, which sends the next item to the
                // first slot of the next row.
                j = 0;

                // Children that are not token views give null; they are skipped but still use up a
                // j index.
                IAPTokenView v = ((layouts[i] as IAPTokenHorizontalLayout)?.Children[j] as IAPTokenView);
                while (j < (layouts[i] as IAPTokenHorizontalLayout)?.NumChildren)
                {
                    if (v != null)
                    {
                        if ((testCount == -1 || count < testCount) && count < (testCount == -1 ? items.Count : testCount))
                        {
                            v.Visible = true;
                            if (count < items.Count)
                            {
                                v.SetContent(items[count]);
                            }
                            else
                            {
                                // Reached only when testCount is larger than the item list, so the
                                // extra slots repeat the first item; an empty list fails here.
                                v.SetContent(items[0]); //Initial default is one
                            }
                            
                            v.ShowQuantity = displayQuantity;
                            count++;
                        }
                        else
                        {
                            v.Visible = false;
                        }
                    }

                    j++;
                    if(j < (layouts[i] as IAPTokenHorizontalLayout)?.NumChildren)
                        v = ((layouts[i] as IAPTokenHorizontalLayout)?.Children[j] as IAPTokenView);
                }
                // Passing align false leaves each row's positions as they were before the
                // visibility changes.
                if(align)
                    (layouts[i] as Control).UpdateLayout();
            }
        }

        /// <summary>
        /// Same slot filling as the reward overload, with the same testCount rules, except that
        /// each row is always laid out again afterwards.
        /// </summary>
        public void SetContent(IReadOnlyList<Game.Components.CRM.BundleItem> items, bool displayQuantity = false, int testCount = -1)
        {
            var layouts = Children.Where(c => c is IAPTokenHorizontalLayout).ToList();
            for (int count = 0,j = 0,i = 0; i < layouts.Count; i++)
            {
                j = 0;
                
                IAPTokenView v = ((layouts[i] as IAPTokenHorizontalLayout)?.Children[j] as IAPTokenView);
                while (j < (layouts[i] as IAPTokenHorizontalLayout)?.NumChildren)
                {
                    
                    if (v != null)
                    {
                        if ((testCount == -1 || count < testCount) && count < (testCount == -1 ? items.Count : testCount))
                        {
                            v.Visible = true;
                            if (count < items.Count)
                            {
                                // Each bundle item is passed with 0 and an empty string as the
                                // extra arguments.
                                v.SetContent(items[count], 0,"");
                            }
                            else
                            {
                                v.SetContent(items[0], 0,""); //Initial default is one
                            }
                            v.ShowQuantity = displayQuantity;
                            count++;
                        }
                        else
                        {
                            v.Visible = false;
                        }
                    }

                    j++;
                    if(j < (layouts[i] as IAPTokenHorizontalLayout)?.NumChildren)
                        v = ((layouts[i] as IAPTokenHorizontalLayout)?.Children[j] as IAPTokenView);
                }

                (layouts[i] as Control).UpdateLayout();
            }
        }


        /// <summary>
        /// Resizes the container and splits its height between the horizontal layouts
        /// </summary>
        /// <param name="width">The real width size</param>
        /// <param name="height">The real height size</param>
        protected override void Resize(float width, float height)
        {
            base.Resize(width, height); //Call base class for  general resize

            var layouts = Children.Where(c => c is IAPTokenHorizontalLayout).ToList(); //Filter Horizontal layouts
            int numLayouts = layouts.Count;
            // Each row gets an equal share of the height: 300 split across 3 rows gives 100 per
            // row.
            float tokenHeight = height / numLayouts;
            for (var i = 0; i < numLayouts; i++)
            {
                IAPTokenHorizontalLayout layout = layouts[i] as IAPTokenHorizontalLayout;

                // Every row takes the full container width; only the height is divided.
                layout.ContainerWidth = width;
                layout.ContainerHeight = tokenHeight;
                layout.UpdateLayout();
            }
        }
    }
}
