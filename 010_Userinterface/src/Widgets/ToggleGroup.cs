/*
 * Keeps a list of Toggle controls mutually exclusive: at most one is on, its index is
 * currentIndex, and onToggleChanged reports each change of selection. Each added toggle's
 * onValueChanged routes back through OnToggleValueChanged, which turns a toggle switching on into
 * SelectToggle and undoes a forbidden deselect.
 */
using System.Collections.Generic;

namespace UserInterface.Widgets
{
    public class ToggleGroup
    {
        public delegate void OnToggleChanged(int index);
        public OnToggleChanged onToggleChanged;

        private List<Toggle> _toggles = new List<Toggle>();
        private bool _allowNoSelection;

        public int currentIndex { get; private set; } = -1;
        public int Count { get => _toggles.Count; }

        public ToggleGroup(bool allowNoSelection = false)
        {
            _allowNoSelection = allowNoSelection;
        }

        public Toggle GetToggleByIndex(int index)
        {
            // Both bounds are checked; an index outside the list returns null.
            if (index >= 0 && index < _toggles.Count)
            {
                return _toggles[index];
            }
            else
            {
                return null;
            }
        }

        public void AddToggle(Toggle toggle)
        {
            // Only the first toggle of a group that forbids empty selection starts on; every later
            // toggle, and any toggle when empty selection is allowed, starts off.
            toggle.isOn = _toggles.Count == 0 && !_allowNoSelection;

            if (toggle.isOn)
            {
                currentIndex = 0;
            }

            // A copy of the position for the handler, so each toggle reports its own index.
            var index = _toggles.Count;
            toggle.onValueChanged += (isOn) =>
            {
                OnToggleValueChanged(index, isOn);
            };

            _toggles.Add(toggle);
        }

        public void SelectToggle(int index, bool dispatchChange = true)
        {
            if (index != currentIndex && index < _toggles.Count)
            {
                Toggle oldToggle = null;

                if (currentIndex != -1)
                    oldToggle = _toggles[currentIndex];

                // currentIndex changes before the isOn writes below. Any onValueChanged those
                // writes raise then reaches OnToggleValueChanged as a no-op: the new toggle
                // matches currentIndex and is on, and the old one differs and is off.
                currentIndex = index;

                if (dispatchChange)
                {
                    onToggleChanged?.Invoke(currentIndex);
                }

                if (currentIndex != -1)
                    _toggles[currentIndex].isOn = true;

                if (oldToggle != null)
                    oldToggle.isOn = false;
            }
        }

        private void OnToggleValueChanged(int toggleIndex, bool isOn)
        {
            if (toggleIndex == currentIndex)
            {
                if (!isOn)
                {
                    // if _allowNoSelection is false then deselecting the current toggle is not allowed
                    if (_allowNoSelection)
                        SelectToggle(-1);
                    else
                        _toggles[toggleIndex].isOn = true;
                }
            }
            else
            {
                if (isOn)
                {
                    SelectToggle(toggleIndex);
                }
            }
        }
    }
}
