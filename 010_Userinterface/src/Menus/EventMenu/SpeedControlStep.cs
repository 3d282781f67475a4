/*
 * Shows one numbered step card of a speed-control flow, laid out by the template named in the
 * class attribute and filled by SetContent for one SpeedControlStepState. The first SetContent
 * call runs Init, which builds a notification badge in code and seeds it from the stored HasNotif
 * value, so HasNotif may be set before or after that call. The IFastAccess members read and write
 * each field by an integer key. __GetFastTokenIndex turns a type-qualified field name into that
 * key and hands names it does not own to the base class one level up.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;
namespace UserInterface.Menus.EventMenu
{
    [UIAsset("Menus/UITemplates/tle/speed_control/speed_control_menu_step.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\EventMenu\\SpeedControlStep.cs", "", 21)]
    public class SpeedControlStep : ContainerControl, IFastAccess
    {
        /// <summary>
        /// Null until the first SetContent runs Init, so any use before then must allow for null.
        /// </summary>
        private Notification _notif;
        /// <summary>
        /// Setting this before SetContent has run only stores the value; Init applies it when it
        /// creates the notification on first SetContent.
        /// </summary>
        public bool HasNotif
        {
            get
            {
                return _hasNotif;
            }
            set
            {
                _hasNotif = value;
                _notif?.SetValue(value);
            }
        }
        /// <summary>
        /// Guards Init so the badge is created and added once, however many times SetContent runs.
        /// </summary>
        private bool _initialized = false;
        private bool _hasNotif = false;

        private NineSliceSprite bg;
        private ImageSprite glow;
        private NineSliceSprite btn;
        private NineSliceSprite number_bg;
        private ImageSprite building;
        private ImageSprite icon;
        private TextBase step_number;
        private TextBase desc;
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        public SpeedControlStep()
        {
            // Fixed 724 by 268 layout bounds for the card.
            AnchorBounds = new Rectangle(0f, 0f, 724f, 268f);
        }

        public void SetContent(SpeedControlStepState state)
        {
            if (!_initialized)
            {
                Init();
            }
            // Each case writes only what it sets, and nothing is reset between calls, so reusing
            // one card keeps earlier changes: after Play, a later Tickets call leaves the icon
            // hidden and the glow and button tinted. A state with no case changes nothing here.
            switch (state)
            {
                case (SpeedControlStepState.Tickets):
                    desc.Text = "Earn tickets by completing garage orders";
                    step_number.Text = "1";
                    // Only the Tickets step swaps the icon image; Helmets keeps whatever image the
                    // icon already has.
                    icon.Path = "Menus/assets/png/" + UserInterface.Assets.tle.token_ticket_blue;
                    Colorize.Tint(icon, 0xffffff, 1F);
                    icon.X = 120;
                    // The icon is tinted white at full strength, moved to x 120 and shrunk to a
                    // quarter in both axes.
                    icon.ScaleX = icon.ScaleY = 0.25F;
                    break;
                case (SpeedControlStepState.Helmets):
                    desc.Text = "Use tickets to employ drivers at the race shop";
                    step_number.Text = "2";
                    break;
                case (SpeedControlStepState.Play):
                    // The text carries an inline font tag setting RACES to size 43, so desc must
                    // render such markup for it to show as intended.
                    desc.Text = "Use drivers for <font size= '43'>RACES</font>";
                    step_number.Text = "3";
                    // The last step has no icon; instead glow and btn get the 0x8DFFFD tint at
                    // 0.75 and 0.85 strength.
                    icon.Visible = false;
                    Colorize.Tint(glow, 0x8DFFFD, 0.75F);
                    Colorize.Tint(btn, 0x8DFFFD, 0.85F);
                    break;
            }
        }
        /// <summary>
        /// Called from the first SetContent only; it marks the card initialized before building the
        /// badge.
        /// </summary>
        private void Init()
        {
            _initialized = true;
            // The notification is created in code rather than by the template and starts with the
            // current HasNotif value.
            _notif = new Notification(60f, -1, "rajdhani_semibold", false, 0U, 0);
            _notif.SetValue(_hasNotif);
            this.AddChild(_notif);
        }
        private void InitializeEvents()
        {
        }

        /// <summary>
        /// Writes one field by the key __GetFastTokenIndex handed out; a positive level means the
        /// key belongs to a base class, so the call is passed down with the level lowered by one.
        /// </summary>
        void IFastAccess.SetFastValue(int fastTokenKey, int level, object value)
        {
            if (level > 0) { SetFastValueAtLevel(fastTokenKey, level - 1, value); return; }
            switch (fastTokenKey)
            {
                case 1:
                    _notif = (Notification)value;
                    break;
                case 2:
                    _initialized = (bool)value;
                    break;
                case 3:
                    _hasNotif = (bool)value;
                    break;
                case 4:
                    bg = (NineSliceSprite)value;
                    break;
                case 5:
                    glow = (ImageSprite)value;
                    break;
                case 6:
                    btn = (NineSliceSprite)value;
                    break;
                case 7:
                    number_bg = (NineSliceSprite)value;
                    break;
                case 8:
                    building = (ImageSprite)value;
                    break;
                case 9:
                    icon = (ImageSprite)value;
                    break;
                case 10:
                    step_number = (TextBase)value;
                    break;
                case 11:
                    desc = (TextBase)value;
                    break;
                case 12:
                    // Key 12 goes through the HasNotif setter and so also updates a live badge,
                    // while key 3 writes _hasNotif alone and leaves the badge as it was.
                    HasNotif = (bool)value;
                    break;
                default: throw new FastAccessException(fastTokenKey);
            }
        }

        /// <summary>
        /// Mirrors SetFastValue with the same keys and level handling; key 12 reads the property,
        /// which returns the same value as key 3.
        /// </summary>
        object IFastAccess.GetFastValue(int fastTokenKey, int level)
        {
            if (level > 0) return GetFastValueAtLevel(fastTokenKey, level - 1);
            switch (fastTokenKey)
            {
                case 1:
                    return _notif;
                case 2:
                    return _initialized;
                case 3:
                    return _hasNotif;
                case 4:
                    return bg;
                case 5:
                    return glow;
                case 6:
                    return btn;
                case 7:
                    return number_bg;
                case 8:
                    return building;
                case 9:
                    return icon;
                case 10:
                    return step_number;
                case 11:
                    return desc;
                case 12:
                    return HasNotif;
                default: throw new FastAccessException(fastTokenKey);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads cannot build the map
        /// at once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int __GetFastTokenIndex(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                // Names are qualified by assembly and full type name, so a field of the same name
                // in another class gives a different key.
                const string typeKey = "[UserInterface.dll]UserInterface.Menus.EventMenu.SpeedControlStep";
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(12)
                {
                    [new FastTokenKey(typeKey, "_notif")] = 1,
                    [new FastTokenKey(typeKey, "_initialized")] = 2,
                    [new FastTokenKey(typeKey, "_hasNotif")] = 3,
                    [new FastTokenKey(typeKey, "bg")] = 4,
                    [new FastTokenKey(typeKey, "glow")] = 5,
                    [new FastTokenKey(typeKey, "btn")] = 6,
                    [new FastTokenKey(typeKey, "number_bg")] = 7,
                    [new FastTokenKey(typeKey, "building")] = 8,
                    [new FastTokenKey(typeKey, "icon")] = 9,
                    [new FastTokenKey(typeKey, "step_number")] = 10,
                    [new FastTokenKey(typeKey, "desc")] = 11,
                    [new FastTokenKey(typeKey, "HasNotif")] = 12
                };
            }
            int index;
            // A found key keeps its index in the low 24 bits and the level above them: "desc"
            // asked for at level 1 gives 11 | (1 << 24) = 16777227.
            if (__FastAccessMap.TryGetValue(fastTokenKey, out index))
                return index | (level << 24);
            // Names this class does not declare are looked up in ContainerControl with the level
            // raised by one, matching the level - 1 step in SetFastValue and GetFastValue.
            return ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
        }
    }
}
