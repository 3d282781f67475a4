/*
 * Builds a horizontal row of radio buttons and reports which one is chosen through
 * onSelectedChanged. AddBtn creates each button, gives it its position in the row as its index,
 * and lays the row out centered with 20 units between buttons inside an inner container. A
 * selection can come from code calling SelectBtn or from a tap on a button. Both paths mark at
 * most one button as selected and then call the delegate with the stored index.
 */
namespace UserInterface.Menus.CarCenter.Customization.Components
{
    using UserInterface.Controls;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Layout;
    using System.Collections.Generic;
    using EventHandler = System.EventHandler;

    internal class CarCustomizationHorizontalRadioBox : Control
    {
        public delegate void OnSelectedChanged(int index);
        public OnSelectedChanged onSelectedChanged;
        ContainerControl _horizontalBox;

        private List<CarCustomizationRadioBtn> _btnList;
        HorizontalLayout _layout;
        /// <summary>
        /// Counts the buttons added so far and becomes the next button's index, so indices run 0,
        /// 1, 2 in insertion order and match positions in _btnList.
        /// </summary>
        int _count                      = 0;
        int _selectedItemIndex          = 0;
        public CarCustomizationHorizontalRadioBox(float width, float height)
        {
            this.AnchorBounds = new Rectangle(0, 0, width, height);
            // Init copies AnchorBounds to the inner container, so the bounds must be set before
            // this call.
            Init();

            RemovedFromStage += Destroy;
        }

        public void AddBtn(string text)
        {
            var btn = new CarCustomizationRadioBtn();
            btn.SetContent(text, _count);
            btn.TouchTap += OnBtnSelected;
            _btnList.Add(btn);
            _horizontalBox.AddChild(btn);
            // The row is laid out again after every add so it stays centered; adding three buttons
            // lays it out three times.
            _layout.UpdateLayout();
            _count++;
        }

        public void SelectBtn(int index)
        {
            // Only the upper bound is checked. An index below zero matches no button, so every
            // button is cleared and the earlier stored index is passed to the delegate.
            if (index < _btnList.Count)
            {
                foreach (CarCustomizationRadioBtn btn in _btnList)
                {
                    btn.Selected = (btn.Index == index);
                    if (btn.Selected)
                    {
                        _selectedItemIndex = btn.Index;
                    }
                }
                // Fires even when the requested index was already selected.
                onSelectedChanged?.Invoke(_selectedItemIndex);
            }
        }

        private void OnBtnSelected(object sender, TouchEventArgs touchEvent)
        {    
            foreach (CarCustomizationRadioBtn btn in _btnList)
            {
                // CurrentTarget is the tapped button because this handler is attached to each
                // button's TouchTap in AddBtn. Tapping the already selected button again still
                // fires the delegate.
                btn.Selected = (btn == touchEvent.CurrentTarget);
                if (btn.Selected)
                {
                    _selectedItemIndex = btn.Index;
                }
            }
            onSelectedChanged?.Invoke(_selectedItemIndex);
        }


        public void AddBtn(List<string> btnList)
        {
            // Each string is added through the single-button overload, so indices continue from
            // any buttons added before.
            foreach (string str in btnList)
            {
                AddBtn(str);
            }
        }
        
        private void Destroy(object sender, System.EventArgs e)
        {
            RemovedFromStage -= Destroy;
        }

        private void Init()
        {
            _btnList = new List<CarCustomizationRadioBtn>();
            _layout = new HorizontalLayout();
            _layout.VSpacing = 0;
            _layout.HSpacing = 20;
            _layout.HAnchor = HorizontalAnchor.Center;
            _layout.VAnchor = VerticalAnchor.Middle;


            _horizontalBox = new ContainerControl();
            _horizontalBox.AnchorBounds = AnchorBounds;
            AddChild(_horizontalBox);
            _layout.Container = _horizontalBox;
        }

    }
}
