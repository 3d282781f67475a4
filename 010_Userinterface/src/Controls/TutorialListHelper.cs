using Game.Tutorial;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Bridges;

namespace UserInterface.Controls
{
    /// <summary>
    /// Lets the tutorial point at one entry of a menu's list: the entry is scrolled to and
    /// highlighted. The entry's index and name are kept across a reset, so a menu that rebuilds its
    /// list can find the entry again and highlight it anew.
    /// </summary>
    public class TutorialListHelper
    {
        private MenuInteractions _interactions;
        private ScrollingList _list;
        private DisplayObject _highlighted;

        /// <summary>
        /// The name of the entry the tutorial asked for; null when none.
        /// </summary>
        public string TutorialHighlightName { get; private set; }

        public int TutorialHighlightIndex { get; private set; } = -1;

        /// <summary>
        /// Attaches the helper to the menu's list (known to the tutorial as menuType); an entry asked
        /// for before is highlighted at once.
        /// </summary>
        public void Init(MenuInteractions interactions, ScrollingList list, MenusTypes menuType)
        {
            _interactions = interactions;
            _list = list;
            if (TutorialHighlightIndex >= 0)
                SetTutorialHighlight(TutorialHighlightIndex, TutorialHighlightName);
        }

        public void SetTutorialHighlight(int index, string name)
        {
            ResetTutorialHighlight();
            TutorialHighlightIndex = index;
            TutorialHighlightName = name;
            if (_list == null || index < 0)
                return;
            _list.ScrollTo(index);
            _highlighted = _list.GetItemByDataIndex(index);
            if (_highlighted != null)
                _interactions?.Highlight(_highlighted, true, HighlightPriority.prio_tutorial);
        }

        /// <summary>
        /// Removes the highlight; the entry asked for stays known.
        /// </summary>
        public void ResetTutorialHighlight()
        {
            if (_highlighted != null)
                _interactions?.Highlight(_highlighted, false, HighlightPriority.prio_tutorial);
            _highlighted = null;
        }

        /// <summary>
        /// Removes the highlight and detaches the helper from the list.
        /// </summary>
        public void Clear()
        {
            ResetTutorialHighlight();
            TutorialHighlightIndex = -1;
            TutorialHighlightName = null;
            _list = null;
            _interactions = null;
        }
    }
}
