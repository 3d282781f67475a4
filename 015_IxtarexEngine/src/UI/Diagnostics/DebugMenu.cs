/*
 * Builds a full-screen debug menu with a strip of category buttons, a filter text box, a
 * scrollable and masked grid of item controls, and OK, Cancel and Apply buttons. Entries come from
 * a DebugMenuData, and the menu listens to its DataChanged event while that source is assigned.
 * UpdateData sizes the category list and then calls UpdateItems, which rebuilds the filtered,
 * sorted list that ItemDataHandler reads by index. A source is attached when the menu first
 * reaches the stage and on each Push, and is detached on Pop or removal; tap handling is
 * subscribed only between Push and Pop. Init has to run before the update methods do anything,
 * because they return early while the list views are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Layout;


namespace Ixtarex.Engine.UI.Diagnostics
{
    public class DebugMenu : Menu
    {
        /// <summary>
        /// Dim backdrop that Init inserts at child index 0, so it draws under everything;
        /// UpdateLayout stretches it over the viewport.
        /// </summary>
        Sprite background;

        private DebugMenuData data;
        /// <summary>
        /// Swapping the source moves the DataChanged subscription from the old object to the new
        /// one and refreshes the lists at once. Assigning the same object does nothing, and
        /// assigning null only detaches.
        /// </summary>
        public DebugMenuData Data 
        { 
            get => data;
            set
            {
                if (data != value)
                {
                    if (data != null)
                        data.DataChanged -= UpdateData;
                    data = value;
                    if (data != null)
                    {
                        data.DataChanged += UpdateData;
                        UpdateData();
                    }
                }
            }
        }

        /// <summary>
        /// Items that pass the current category and filter, sorted by label. UpdateItems rebuilds
        /// it and ItemDataHandler indexes it, so its size must match listViewItems.ItemCount.
        /// </summary>
        List<MenuItem> filteredItems;

        ScrollableListView listViewItems, listViewCategories;

        Textfield txtFilter;

        Button btnClose, btnCancel, btnApply;

        /// <summary>
        /// Setting a category re-filters the items right away. The value is compared with item and
        /// button labels, and "All" turns category filtering off.
        /// </summary>
        public string Category 
        { 
            get => currentCategory;
            set
            {
                currentCategory = value;
                UpdateItems();
            }
        }
        private string currentCategory = "All";

        Color32 defaultBackColor = new Color32(Color32.Gray, 128);

        /// <summary>
        /// Init reads this when it builds the layout, so later changes do not resize controls that
        /// already exist.
        /// </summary>
        protected float MenuScale = 1;
        
        public DebugMenu()
        {
            // Setup of data and menu events waits until the menu is on the stage; see
            // DebugMenu_AddedToStage.
            AddedToStage += DebugMenu_AddedToStage;
        }

        protected override void Init()
        {
            background = CreateBackground(Stage.LocalViewport, new Color32(Color32.Black, 192));
            AddChildAt(background, 0);

            //Create the Category List View
            Rectangle cat_bounds = new Rectangle(0, 0, Stage.LocalViewport.Width, 50 * MenuScale);
            // A one-row strip of category buttons, 50 * MenuScale high, with at most one button
            // selected.
            ListSettings cat_params = new ListSettings(new LeftAlignedList(), typeof(Button), cat_bounds, cat_bounds, MenuScale, 1);
            listViewCategories = new ScrollableListView(cat_params);
            listViewCategories.Y = 60 * MenuScale;
            listViewCategories.MaxSelectableItems = 1;
            listViewCategories.ItemData += CategoryDataHandler;
            AddChild(listViewCategories); 

            //Create the Items List View
            float item_view_Y = listViewCategories.Y + cat_bounds.Height + 10;
            // The item grid fills the space from below the category strip to the bottom of the
            // viewport. At MenuScale 1 it starts at 60 + 50 + 10 = 120, so on a 720-high viewport
            // it is 600 high.
            float list_height = Stage.LocalViewport.Height - item_view_Y;
            Rectangle panel_bounds = new Rectangle(0, 0, Stage.LocalViewport.Width, list_height);
            // One column per 400 * MenuScale pixels of width, truncated. A 1280-wide viewport
            // gives 3 columns at scale 1 and 1 column at scale 2. The 400 matches the backdrop
            // width that ItemDataHandler gives each item.
            int columnCount =(int)(Stage.LocalViewport.Width / 400.0f / MenuScale);
            ListSettings item_params = new ListSettings(new TopAlignedList(), typeof(MenuItem), panel_bounds, panel_bounds, MenuScale, columnCount);
            listViewItems = new ScrollableListView(item_params);
            listViewItems.Y = item_view_Y;
            listViewItems.MaxSelectableItems = 1;
            listViewItems.CreateItemFunction = ItemCreationHandler;
            listViewItems.ItemData += ItemDataHandler;
            // The same rectangle serves both as a visible backdrop and as the mask that clips
            // scrolled items to the panel area.
            var maskSprite = CreateBackground(panel_bounds, defaultBackColor);
            maskSprite.Y = item_view_Y;
            AddChild(maskSprite);
            listViewItems.Mask = maskSprite;
            AddChild(listViewItems);

            //Create the "Filter" label
            var text_format = GetTextFormat();
            // The font is scaled once here. The filter label, the filter box and the three buttons
            // share this TextFormat object, while category labels get an unscaled one from
            // GetTextFormat.
            text_format.FontSize = (int)(text_format.FontSize * MenuScale);
            Textfield txtField = new Textfield();
            txtField.Width = 100 * MenuScale;
            txtField.Height = 50 * MenuScale;
            txtField.TextFormat = text_format;
            txtField.Align = TextFormatAlign.Left;
            txtField.Text = "Filter:";
            txtField.X = 10;
            AddChild(txtField);

            //Create the Filter text field
            {
                txtFilter = new Textfield();
                txtFilter.Width = 250 * MenuScale;
                txtFilter.Height = 50 * MenuScale;
                txtFilter.TextFormat = txtField.TextFormat;
                txtFilter.TextfieldType = TextfieldType.Input;
                txtFilter.TextChanged += TxtFilter_TextChanged;
                // Places the input box 5 pixels after the rendered width of the label text, not
                // after the label's fixed 100 * MenuScale width.
                txtFilter.X = txtField.X + txtField.TextWidth + 5;
                AddChild(CreateBackground(txtFilter.LocalBounds, defaultBackColor));
                AddChild(txtFilter);
            }

            //Create the "OK" Button
            {
                var text_sprite = new Textfield();
                text_sprite.Width = 80 * MenuScale;
                text_sprite.Height = 50 * MenuScale;
                text_sprite.TextFormat = text_format;
                btnClose = new Button();
                btnClose.Name = btnClose.Label = "OK";
                btnClose.LabelSprite = text_sprite;
                // The backdrop goes in at index 0 so it sits under the label sprite.
                btnClose.AddChildAt(CreateBackground(btnClose.LocalBounds, defaultBackColor), 0);
                // All three buttons are anchored to the right edge. With paddings of 260 *
                // MenuScale, 150 * MenuScale and 10, they read OK, Cancel, Apply from left to
                // right.
                btnClose.SetAnchorHelper(
                    vAnchor: null,
                    hAnchor: HorizontalAnchor.Right,
                    bottomPadding: null,
                    rightPadding: 260 * MenuScale
                    );
                AddChild(btnClose);
            }

            //Create the "Cancel" Button
            {
                var text_sprite = new Textfield();
                text_sprite.Width = 80 * MenuScale;
                text_sprite.Height = 50 * MenuScale;
                text_sprite.TextFormat = text_format;
                btnCancel = new Button();
                btnCancel.Name = btnCancel.Label = "Cancel";
                btnCancel.LabelSprite = text_sprite;
                btnCancel.AddChildAt(CreateBackground(btnCancel.LocalBounds, Color32.FromARGB(0xFF_A5_00_00)), 0);
                btnCancel.SetAnchorHelper(
                    vAnchor: null,
                    hAnchor: HorizontalAnchor.Right,
                    bottomPadding: null,
                    rightPadding: 150 * MenuScale
                    );
                AddChild(btnCancel);
            }

            //Create the "Apply" Button
            {
                var text_sprite = new Textfield();
                text_sprite.Width = 80 * MenuScale;
                text_sprite.Height = 50 * MenuScale;
                text_sprite.TextFormat = text_format;
                btnApply = new Button();
                btnApply.Name = btnApply.Label = "Apply";
                btnApply.LabelSprite = text_sprite;
                btnApply.AddChildAt(CreateBackground(btnApply.LocalBounds, defaultBackColor), 0);
                btnApply.SetAnchorHelper(
                    vAnchor: null,
                    hAnchor: HorizontalAnchor.Right,
                    bottomPadding: null,
                    rightPadding: 10
                    );
                AddChild(btnApply);
            }
        }

        private void DebugMenu_AddedToStage(object sender, EventArgs e)
        {
            // Assigning the singleton refreshes the lists only if it differs from the current
            // Data. The explicit UpdateData below covers the case where it was already assigned.
            Data = ReflectionDebugMenuData.Instance;
            UpdateData();

            // Unsubscribing makes this setup run once per instance, since nothing in this class
            // subscribes it again after removal.
            AddedToStage -= DebugMenu_AddedToStage;
            RemovedFromStage += DebugMenu_RemovedFromStage;

            Push += DebugMenu_Push;
            Pop += DebugMenu_Pop;
        }

        protected void DebugMenu_RemovedFromStage(object sender, EventArgs e)
        {
            //Do Not Handle Open/Close here, Defer it to the Menu stack that called Push
            Data = null;
            // Drops every handler this class may have attached, so a removed menu no longer reacts
            // to taps or menu events.
            RemovedFromStage -= DebugMenu_RemovedFromStage;
            TouchTap -= DebugMenu_TouchTap;
            Push -= DebugMenu_Push;
            Pop -= DebugMenu_Pop; 
        }

        private void TxtFilter_TextChanged(object sender, EventArgs args)
        {
            // Each change to the text re-runs the full filter and redraws the list.
            UpdateItems();
        }

       

        private void DebugMenu_Push(object sender, MenuEventArgs e)
        {
            UpdateLayout();
            // This is paired with the removal in DebugMenu_Pop, so balanced Push and Pop calls
            // leave a single tap subscription while the menu is open.
            TouchTap += DebugMenu_TouchTap;
            // A DebugMenuData passed as the push parameter replaces the current source. Otherwise
            // the singleton is used, but only when no source is set yet.
            if (e.Param is DebugMenuData)
            {
                Data = (DebugMenuData)e.Param;
            }
            else if (data == null)
            {
                Data = ReflectionDebugMenuData.Instance;
            }
        }

        private void DebugMenu_Pop(object sender, EventArgs e)
        {
            TouchTap -= DebugMenu_TouchTap;
            Data = null;
        }
        
        private void DebugMenu_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The sender is treated as the tapped control, and taps whose sender is not a Button
            // are ignored.
            Button button = sender as Button;
            if (button != null)
            {
                if (button == btnClose)
                {
                    // OK saves values through the singleton, whatever source Data holds, and then
                    // closes the menu.
                    ReflectionDebugMenuData.Instance.Save();
                    MenuStack.Pop();
                    return;
                }
                else if (button == btnCancel)
                {
                    // Cancel closes the menu without saving.
                    MenuStack.Pop();
                    return;
                }
                else if (button == btnApply)
                {
                    // Apply saves and keeps the menu open, re-filtering and redisplaying the item
                    // list.
                    ReflectionDebugMenuData.Instance.Save();
                    UpdateItems();
                    return;
                }
                // Any other button is matched by label against the categories. For example, a tap
                // on a button labelled "Audio" sets Category to "Audio"; a label with no matching
                // category does nothing.
                MenuCategory newCategory = data.allCategories.Find(it => it.Label == button.Label);
                if (newCategory != null)
                {
                    Category = newCategory.Label;
                    return;
                }
            }
        }

        private void UpdateData()
        {
            // Before Init there are no views, so nothing is updated.
            if (listViewCategories == null)
                return;
            // The count includes the "All" entry that DebugMenuData adds first.
            listViewCategories.ItemCount = data.allCategories.Count;
            UpdateItems();
        }

        private void UpdateItems()
        {
            if (listViewItems == null)
                return;
            // Keeps items in the current category, or every item when the category is "All", whose
            // label contains the filter text regardless of case. An empty filter keeps all items,
            // because IndexOf of an empty string returns 0. For example, category "Audio" with
            // filter "VOL" keeps "Master Volume". The result is ordered by label.
            filteredItems = new List<MenuItem>(data.allItems.Where(item => (item.Category == currentCategory || currentCategory == "All") && (item.Label.ToLower().IndexOf(txtFilter.Text.ToLower()) >= 0)).OrderBy(item => item.Label));
            // ItemCount is set only after filteredItems has been replaced, so ItemDataHandler
            // never indexes past the new list.
            listViewItems.ItemCount = filteredItems.Count;
            listViewItems.DisplayList();
            //Update the Category colors
            foreach (Button button in listViewCategories.GetAllDisplayItems())
            {
                Textfield label = button.LabelSprite as Textfield;
                // The active category's button is shown in green and the others in white.
                label.TextColor32 = (button.Label == currentCategory) ? Color32.Green : Color32.White;
            }
        }

        protected void ItemDataHandler(object sender, ListViewItemEventArgs e)
        {
            // e.ItemIndex indexes filteredItems, so that list must be current whenever the view
            // asks for data.
            Control control = filteredItems[e.ItemIndex].CreateControl();
            var bounds = control.LocalBounds;
            // The backdrop is 400 wide before scaling. Once the control is scaled, it spans 400 *
            // MenuScale, which is the column width used in Init.
            bounds.Width = 400;
            var back = CreateBackground(bounds, defaultBackColor);
            back.Name = "mc_background";
            control.AddChildAt(back, 0);

            // scale the control
            control.ScaleX = control.ScaleY = MenuScale;
            e.DisplayItem = control;
        }

        protected DisplayObject ItemCreationHandler(int itemIndex, params object[] args)
        {
            return null;
        }

        protected void CategoryDataHandler(object sender, ListViewItemEventArgs e)
        {
            // e.ItemIndex runs over allCategories because UpdateData set ItemCount to the size of
            // that list.
            MenuCategory category = data.allCategories[e.ItemIndex];

            // The category view was built with typeof(Button), so it supplies a Button, which may
            // be reused for another index.
            Button button = (Button)e.DisplayItem;
            button.Name = "Category" + e.ItemIndex;
            Textfield label = button.LabelSprite as Textfield;
            // A reused button already has a label, while a new one gets an unscaled 200 x 50
            // label.
            if (label == null)
            {
                label = new Textfield();
                label.Width = 200;
                label.TextFormat = GetTextFormat();
                label.Height = 50;
                button.LabelSprite = label;
            }
            button.Label = category.Label;
            // Checking by name keeps a recycled button from getting a second backdrop.
            if (button.GetChildByName("mc_background") == null)
            {
                var back = CreateBackground(button.LocalBounds, new Color32(Color32.Gray, 64));
                back.Name = "mc_background";
                button.AddChildAt(back, 0);
            }
            e.DisplayItem = button;
        }

        protected Sprite CreateBackground(Rectangle rect, Color32 color)
        {
            Sprite sprite = new Sprite();
            sprite.Graphics.Clear();
            sprite.Graphics.BeginFill(color);
            sprite.Graphics.DrawRect(rect);
            sprite.Graphics.EndFill();
            // Turning off mouse input on the sprite and its children keeps backdrops from catching
            // taps meant for the controls.
            sprite.MouseEnabled = false;
            sprite.MouseChildren = false;
            return sprite;
        }

        static public TextFormat GetTextFormat()
        {
            // A new object is returned on each call, so callers such as Init can change FontSize
            // without affecting anyone else.
            return new TextFormat()
            {
                Align = TextFormatAlign.Center,
                Valign = TextFormatVAlign.Center,
                Color32 = Color32.White,
                FontSize = 20
            };
        }

        public override void UpdateLayout()
        {
            base.UpdateLayout();
            // background stays null until Init runs.
            if (background != null)
            {
                // Converts the stage viewport into this menu's coordinates, so the backdrop covers
                // the whole screen even when the menu is moved or scaled.
                var local = GlobalToLocal(Stage.GlobalViewport);
                background.X = local.X;
                background.Y = local.Y;
                background.Width = local.Width;
                background.Height = local.Height;
            }
        }
    }
}
