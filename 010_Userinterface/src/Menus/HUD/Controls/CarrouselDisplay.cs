/*
 * Shows a list of display objects one at a time by cross-fading between them. AddItem fills
 * _listOfItem, which is created only when the control is first added to the stage, so AddItem and
 * Clear need that to have happened first. StartRotation schedules ShowNext after a 3000 delay.
 * ShowNext fades the old item out and the next one in, and the end of the fade-in calls Cycle,
 * which schedules ShowNext again. The loop runs until Clear, OnRemoved or another StartRotation
 * stops the delay and both tweens.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Utilities;

namespace UserInterface.Menus.HUD.Controls
{
    /// <summary>
    /// An easy class to rotate a list of item ( of the same type or not)
    /// </summary>
    public class CarrouselDisplay : ContainerControl, IFastAccess
    {
        /// <summary>
        /// This is the index in _listOfItem of the item currently faded in. It wraps back to 0
        /// after the last item.
        /// </summary>
        private int _currentItemIndex = 0;
        private Tween _currentItemAnim;
        private Tween _offItemAnim;
        private Tween _delay;

        /// <summary>
        /// Items stay children of this control for as long as they are in the list; only their
        /// Alpha decides which one is seen.
        /// </summary>
        private List<DisplayObject> _listOfItem;
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public CarrouselDisplay()
        {
            AddedToStage += Init;
            RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// Images are unloaded and the tweens are stopped before the list is emptied, so no pending
        /// ShowNext can index a list that has been cleared.
        /// </summary>
        public void Clear()
        {
            UnloadImages();
            _delay?.Stop();
            _offItemAnim?.Stop();
            _currentItemAnim?.Stop();
            _currentItemIndex = 0;
            _listOfItem.Clear();
            this.RemoveAllChildren();
        }

        public void AddItem(DisplayObject item)
        {
            // Only the first item keeps its own alpha. Later items start hidden until ShowNext
            // fades them in.
            if (_listOfItem.Count != 0)
            {
                item.Alpha = 0;
            }
            _listOfItem.Add(item);
            AddChild(item);
            var container = item as ContainerControl;
            if (container != null)
            {
                container.UpdateLayout();
            }
        }

        public void StartRotation()
        {
            // With a single item there is nothing to rotate, so no timer starts. Any earlier delay
            // or fade is stopped so that two chains cannot run side by side.
            if (_listOfItem.Count > 1)
            {
                _delay?.Stop();
                _offItemAnim?.Stop();
                _currentItemAnim?.Stop();
                _delay = Tween.DelayedCall(3000, ShowNext);
            }
        }

        private void ShowNext(object sender)
        {
            int prevcurrent = _currentItemIndex;
            _currentItemIndex++;
            // Example: with three items and the index at 2, the increment gives 3, which is
            // greater than 2, so the index wraps to 0.
            if (_currentItemIndex > _listOfItem.Count - 1)
            {
                _currentItemIndex = 0;
            }

            // The indexes are equal only when the list holds one item, and then no fade-out is
            // started.
            if (prevcurrent != _currentItemIndex)
            {
                var prevObject = _listOfItem[prevcurrent];
                _offItemAnim = Tween.To(prevObject, 750, new TweenProperties(new { Alpha = 0f }, 0, Quartic.EaseOut));
            }

            DisplayObject currentObject = _listOfItem[_currentItemIndex];
            _currentItemAnim = Tween.To(currentObject, 750, new TweenProperties(new { Alpha = 1f }, 100, Quartic.EaseOut)
            {
                OnComplete = Cycle
            });
            AddChild(currentObject);
        }

        /// <summary>
        /// Runs when the fade-in ends, so the 3000 wait counts from the end of each fade rather
        /// than its start.
        /// </summary>
        private void Cycle(object sender)
        {
            _delay = Tween.DelayedCall(3000, ShowNext);
        }

        /// <summary>
        /// The handler unsubscribes itself, so a later re-add to the stage does not replace the
        /// list and its items.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;
            _listOfItem = new List<DisplayObject>();
        }

        /// <summary>
        /// Only items that are containers are passed to MenuUtils.UnloadImages; plain display
        /// objects are left as they are.
        /// </summary>
        private void UnloadImages()
        {
            for (int i = 0; i < _listOfItem.Count; i++)
            {
                if(_listOfItem[i] is DisplayObjectContainer)
                    MenuUtils.UnloadImages(_listOfItem[i] as DisplayObjectContainer);
            }
        }

        /// <summary>
        /// Unlike Clear, this keeps the list, the children and the index. A later StartRotation
        /// resumes from the same item.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            UnloadImages();
            _offItemAnim?.Stop();
            _currentItemAnim?.Stop();
            _delay?.Stop();
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                SetFastValueAtLevel(token, level - 1, value);
            else
                switch (token)
                {
                    case 1:
                        _currentItemIndex = (int)value;
                        break;

                    case 2:
                        _currentItemAnim = (Tween)value;
                        break;

                    case 3:
                        _offItemAnim = (Tween)value;
                        break;

                    case 4:
                        _delay = (Tween)value;
                        break;

                    case 5:
                        _listOfItem = (List<DisplayObject>)value;
                        break;

                    default:
                        throw new FastAccessException(token);
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            return
                (level != 0) ? GetFastValueAtLevel(token, level - 1) :
                token == 1 ? (object)_currentItemIndex :
                token == 2 ? (object)_currentItemAnim :
                token == 3 ? (object)_offItemAnim :
                token == 4 ? (object)_delay :
                token == 5 ? (object)_listOfItem :
                throw new FastAccessException(token);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(5) {{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarrouselDisplay", "_currentItemIndex"), 1}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarrouselDisplay", "_currentItemAnim"), 2}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarrouselDisplay", "_offItemAnim"), 3}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarrouselDisplay", "_delay"), 4}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.Controls.CarrouselDisplay", "_listOfItem"), 5}};
            int result;
            // Tokens not in this class's map are looked up in ContainerControl with level + 1.
            // This class's own tokens carry the level from bit 24 upward.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1); else result |= (level << 24);
            return result;
        }
    }
}
