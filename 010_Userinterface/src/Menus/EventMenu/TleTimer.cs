/*
 * Shows an event countdown: SetContent formats a TimeSpan with MenuUtils.GetEventTime and writes
 * it into the label of the tle_timer template. The three sprite and text fields are reachable
 * through IFastAccess by keys 1 to 3. __GetFastTokenIndex maps their type-qualified names to those
 * keys and sends any other name to ContainerControl one level up.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
namespace UserInterface.Menus.EventMenu
{
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\EventMenu\\TleTimer.cs", "", 10)]
    [UIAsset("Menus/UITemplates/tle/tle_timer.ui")]
    public class TleTimer : ContainerControl, IFastAccess
    {
        private NineSliceSprite bg;
        private TextBase label;
        private ImageSprite icon;
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        public TleTimer()
        {
        }

        /// <summary>
        /// Only the label changes; label must already be assigned before the first call, as nothing
        /// in this class creates it.
        /// </summary>
        public void SetContent(System.TimeSpan timeToDisplay)
        {
            label.Text = MenuUtils.GetEventTime(timeToDisplay, "");
        }
        private void InitializeEvents()
        {
        }

        void IFastAccess.SetFastValue(int fastTokenKey, int level, object value)
        {
            // A positive level marks a base-class key, which is passed on with the level lowered
            // by one.
            if (level > 0) { SetFastValueAtLevel(fastTokenKey, level - 1, value); return; }
            switch (fastTokenKey)
            {
                case 1:
                    bg = (NineSliceSprite)value;
                    break;
                case 2:
                    label = (TextBase)value;
                    break;
                case 3:
                    icon = (ImageSprite)value;
                    break;
                // Keys other than 1 to 3 at this level throw instead of being ignored.
                default: throw new FastAccessException(fastTokenKey);
            }
        }

        object IFastAccess.GetFastValue(int fastTokenKey, int level)
        {
            if (level > 0) return GetFastValueAtLevel(fastTokenKey, level - 1);
            switch (fastTokenKey)
            {
                case 1:
                    return bg;
                case 2:
                    return label;
                case 3:
                    return icon;
                default: throw new FastAccessException(fastTokenKey);
            }
        }

        /// <summary>
        /// Synchronized locks on the type, so only one thread at a time can build the map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int __GetFastTokenIndex(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                const string typeKey = "[UserInterface.dll]UserInterface.Menus.EventMenu.TleTimer";
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(3)
                {
                    [new FastTokenKey(typeKey, "bg")] = 1,
                    [new FastTokenKey(typeKey, "label")] = 2,
                    [new FastTokenKey(typeKey, "icon")] = 3
                };
            }
            int index;
            // A hit packs the level above the low 24 bits: "label" at level 0 is 2, and at level 2
            // it is 2 | (2 << 24) = 33554434.
            if (__FastAccessMap.TryGetValue(fastTokenKey, out index))
                return index | (level << 24);
            return ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
        }
    }
}
