/*
 * Shows one display object from a list at a time and steps through the list in a loop, raising
 * onValueChanged with the new index on every switch. _index is -1 until the first item is added,
 * and Next and Previous do nothing while it is.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Widgets
{
    class Carousel : Control, IFastAccess
    {
        public delegate void OnValueChanged(int index);
        public event OnValueChanged onValueChanged;

        public int currentIndex => _index;

        private ContainerControl _visualsContainer;

        private List<DisplayObject> _items = new List<DisplayObject>();
        private int _index = -1;

        public Carousel(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            _visualsContainer = new ContainerControl();
            _visualsContainer.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(_visualsContainer);
        }

        public void AddItem(DisplayObject item)
        {
            _items.Add(item);
            // Only the first item added is shown and announced. Later items are appended behind it
            // without changing the display.
            if (_index == -1)
            {
                _index = 0;
                SetVisuals(_items[0]);
                onValueChanged?.Invoke(_index);
            }
        }

        public void Next()
        {
            if (_index == -1)
                return;

            _index++;
            // Wraps around: with 3 items, Next from index 2 goes to 0, and Previous from 0 goes to
            // 2.
            if (_index >=  _items.Count)
            {
                _index = 0;
            }
            SetVisuals(_items[_index]);
            onValueChanged?.Invoke(_index);
        }

        public void Previous()
        {
            if (_index == -1)
                return;

            _index--;
            if (_index < 0)
            {
                _index = _items.Count - 1;
            }
            SetVisuals(_items[_index]);
            onValueChanged?.Invoke(_index);
        }

        private void SetVisuals(DisplayObject visuals)
        {
            // The container holds at most the one shown item, so removing child 0 takes the
            // previous item off before the new one goes in.
            if (_visualsContainer.NumChildren > 0)
            {
                _visualsContainer.RemoveChildAt(0);
            }

            _visualsContainer.AddChild(visuals);
            visuals.X = 0;
            visuals.Y = 0;
        }
    }
}
