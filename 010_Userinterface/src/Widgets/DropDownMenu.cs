/*
 * Shows the chosen string in a tappable item and opens a scrolling list of all the strings below
 * it. SetContent sizes the hidden list from the control's bounds, wires the list's data and tap
 * events, and puts a default-label item in SelectedOptionContainer. Tapping that item toggles the
 * list. Tapping a row or setting SelectedIndex goes through SelectItem, which rebuilds the shown
 * item, reports its text to onItemSelected and hides the list. IsDisabled recolours the sprites
 * and stops the shown item from opening the list.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Logs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Widgets
{
    /// <summary>
    /// SetContent needs ListContainer and SelectedOptionContainer assigned; the three sprites are
    /// needed only by UpdateVisuals.
    /// </summary>
    [UIAsset("Menus/UITemplates/components/dropdown_container.ui")]
    public class DropDownMenu : Control
    {
        [Category("Sprites")]
        public ContainerControl ListContainer { get; set; }
        [Category("Sprites")]
        public ContainerControl SelectedOptionContainer { get; set; }
        [Category("Sprites")]
        public BitmapBase ArrowSprite { get; set; }
        [Category("Sprites")]
        public BitmapBase WhiteSprite { get; set; }
        [Category("Sprites")]
        public NineSliceSprite BackgroundSprite { get; set; }

        #region Public variables
        public bool IsDisabled
        {
            get { return isDisabled; }
            set
            {
                isDisabled = value;
                UpdateVisuals();
            }
        }

        /// <summary>
        /// The setter goes through SelectItem, so any index outside 0..Count-1, such as -1, shows
        /// the default label, reports null to onItemSelected and closes the list.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selected; }
            set { SelectItem(value); }
        }
        #endregion Public variables

        #region Callbacks
        public delegate void OnItemSelected(string item);
        /// <summary>
        /// Invoked on every selection, including those made through SelectedIndex, with the item
        /// text, or null when nothing is selected.
        /// </summary>
        public OnItemSelected onItemSelected;
        #endregion Callbacks

        #region Private variables
        ScrollableListView _listView;
        DropDownItem _selectedItem;
        bool isDisabled;
        int _selected = -1;
        string _defaultLabel;
        List<string> _items;
        private const float _margins = 10f;
        private const float _itemSpacing = 5f;
        #endregion Private variables

        #region Constructor
        public DropDownMenu() { }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Must run after AnchorBounds is set, because all item and list sizes come from the
        /// control's bounds. It must also run before SelectedIndex is used, because SelectItem
        /// reads _items and _selectedItem.
        /// </summary>
        public void SetContent(float menuMaxHeight, string defaultLabel, List<string> items = null)
        {
            _defaultLabel = defaultLabel;
            _items = items;
            if (_items == null)
            {
                _items = new List<string>();
            }

            // The item size is stored on the DropDownItem type, so all items share it; a 200 x 50
            // control gives items 180 wide and 30 tall.
            DropDownItem.width = AnchorBounds.Width - _margins * 2f;
            DropDownItem.height = (AnchorBounds.Height - 20f);

            // Total list height is the item count times height plus spacing, minus the last
            // spacing: 4 items of 30 give 4 * 35 - 5 = 135, so the menu height is min(155,
            // menuMaxHeight).
            float itemHeight = _items.Count * (DropDownItem.height + _itemSpacing) - _itemSpacing;
            float menuHeight = Math.Min(itemHeight + _margins * 2f, menuMaxHeight);
            ListContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, menuHeight);
            ListContainer.Y = AnchorBounds.Height;
            ListContainer.Visible = false;

            // The scroll view fills the menu minus the margins on every side and is placed at
            // (_margins, _margins).
            Rectangle size = new Rectangle(0f, 0f, AnchorBounds.Width - _margins * 2f, menuHeight - _margins * 2f);
            ListSettings _listSettings = new ListSettings(new TopAlignedList(), typeof(DropDownItem), size, null, 1f, 1, _itemSpacing);
            _listView = new ExtendedScrollableList(_listSettings);
            _listView.X = _margins;
            _listView.Y = _margins;
            _listView.MaxSelectableItems = 1;
            _listView.AddMask(new Rectangle(0, -65, size.Width, size.Height + 65f)); //something weird with Scrollrect thats making mask invalid therefore this is needed.
            ListContainer.AddChild(_listView);

            _listView.ItemData += OnItemData;
            _listView.ItemTap += OnItemTapped;
            _listView.ItemCount = _items.Count;

            // The first shown item carries the default label while _selected stays -1; tapping it
            // opens or closes the list.
            _selectedItem = new DropDownItem();
            _selectedItem.SetContent(_defaultLabel);
            SelectedOptionContainer.AddChild(_selectedItem);
            _selectedItem.TouchTap += onTouchTap;
        }

        void onTouchTap(object s, TouchEventArgs args)
        {
            ToggleMenu();
        }

        /// <summary>
        /// Toggles if the dropdown menu is visible or not.
        /// </summary>
        public void ToggleMenu()
        {
            ListContainer.Visible = !ListContainer.Visible;
        }

        /// <summary>
        /// Shows the dropdown menu.
        /// </summary>
        public void ShowMenu()
        {
            ListContainer.Visible = true;
        }

        /// <summary>
        /// Hides the dropdown menu.
        /// </summary>
        public void HideMenu()
        {
            ListContainer.Visible = false;
        }

        /// <summary>
        /// Handles a tapped item and selects it.
        /// </summary>
        /// <param name="e">The event data holding the index of the tapped item.</param>
        private void OnItemTapped(object sender, ListViewItemEventArgs e)
        {
            SelectItem(e.ItemIndex);
        }


        /// <summary>
        /// Handles the data of a given item.
        /// </summary>
        /// <param name="e">The event data holding the index of the item to handle.</param>
        private void OnItemData(object sender, ListViewItemEventArgs e)
        {
            // A display item the list already holds is reused by changing its text, and a new one
            // is made only when none is given; a display item of another type is left unchanged.
            var item = _items[e.ItemIndex];
            if (e.DisplayItem == null)
            {
                e.DisplayItem = new DropDownItem(item);
            }
            else
            {
                var content = (e.DisplayItem as DropDownItem);
                content?.SetContent(item);
            }
        }

        /// <summary>
        /// Selects a new item in the dropdown menu
        /// </summary>
        /// <param name="index">The index of the item to select.</param>
        private void SelectItem(int index)
        {
            // The shown item is replaced rather than relabelled: the container is emptied and a
            // new DropDownItem is built for the chosen text or for the default label.
            SelectedOptionContainer.RemoveAllChildren();

            _selectedItem.RemoveAllChildren();
            if (index < 0 || index >= _items.Count)
            {
                _selected = -1;
                _selectedItem = new DropDownItem(_defaultLabel);
            }               
            else
            {
                _selected = index;
                _selectedItem = new DropDownItem(_items[_selected]);
            }

            // While disabled the new item is greyed out and gets no tap handler.
            if (isDisabled) _selectedItem.Disable();
            else _selectedItem.TouchTap += onTouchTap;
            SelectedOptionContainer.AddChild(_selectedItem);

            string content = _selected != -1? _items[_selected] : default;
            onItemSelected?.Invoke(content);
            HideMenu();
        }

        private void UpdateVisuals()
        {
            // Until all three sprites are assigned, setting IsDisabled changes only the flag.
            if (BackgroundSprite == null || ArrowSprite == null || WhiteSprite == null) return;

            // The disabled state swaps to the grey background, tints the arrow and white sprites,
            // greys out the shown item and detaches its tap handler.
            if(isDisabled)
            {
                BackgroundSprite.ImagePath = "Menus/assets/png/newUIAssets/nine_slice/textfield_grey.png";
                Colorize.Tint(ArrowSprite, 0x32353C, 100);
                Colorize.Tint(WhiteSprite, 0x646060, 100);
                if (_selectedItem != null)
                {
                    _selectedItem.Disable();
                    _selectedItem.TouchTap -= onTouchTap;
                }
            }
            else
            {
                BackgroundSprite.ImagePath = "Menus/assets/png/newUIAssets/nine_slice/textfield.png";
                Colorize.Tint(ArrowSprite, 0x111D3F, 100);
                Colorize.ClearColorTransform(WhiteSprite);
                if(_selectedItem != null)
                {
                    _selectedItem.Enable();
                    // Removing before adding leaves a single subscription when the control is
                    // enabled again while the handler is already attached.
                    _selectedItem.TouchTap -= onTouchTap;
                    _selectedItem.TouchTap += onTouchTap;
                }
            }
        }
        #endregion Methods
    }
}
