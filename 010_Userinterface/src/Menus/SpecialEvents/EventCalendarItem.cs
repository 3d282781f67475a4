/*
 * Builds one calendar entry for an event by loading a per-event UI template, falling back to a
 * default template, and fills it from the event data. Entries marked coming soon are shown but
 * take no mouse input.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System.Linq;

using Game.Data.MiniGameEvents;
using Game.Utils;
using Game.Data.SemEvents;

namespace UserInterface.Menus.SpecialEvents
{
    public class EventCalendarItem : ContainerControl
    {
        private const string _defaultTemplate = "Menus/UITemplates/tle/calendar_tle_box.ui";
        public CalendarItem Item { get; private set; }

        public void SetContent(IEvent data)
        {
            // Content is rebuilt from scratch, so calling this again replaces the previous entry
            // rather than stacking a second one.
            RemoveAllChildren();
            Item = CreateItem(data);
            Item.SetContent(data);
            AddChild(Item);
            // The wrapper takes the anchor bounds of the loaded entry so layout treats both as one
            // box.
            AnchorBounds = Item.AnchorBounds;

            MouseChildren = MouseEnabled = !Item.IsComingSoon;
        }

        private CalendarItem CreateItem(IEvent data)
        {
            // A missing data table, a null event or no matching id all give null here, which
            // selects the default template on the next line.
            RacingEventData eventData = RacingEventData.DataTable?.Where(ed => ed.Id == data?.EventDataId).FirstOrDefault();
            var template = eventData?.CalendarUX ?? _defaultTemplate;
            var item = DisplayObject.CreateFromFile(template) as CalendarItem;
            // If the chosen template loads as something other than a CalendarItem, the default
            // template is loaded instead.
            return item ?? DisplayObject.CreateFromFile(_defaultTemplate) as CalendarItem;
        }
    }
}
