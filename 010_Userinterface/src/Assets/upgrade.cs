/*
 * Static, settable paths for upgrade screen images, each under the upgrade folder. Any code can
 * repoint an image by assigning a new string.
 */
namespace UserInterface.Assets
{
    using Ixtarex.Engine.UI.Flash.Display;

    public class upgrade
    {
        public static string bg_required_material {get; set;} = "upgrade/bg_required_material.png";
        public static string bg_upgrade_slot {get; set;} = "upgrade/bg_upgrade_slot.png";
        public static string stat_full {get; set;} = "upgrade/stat_full.png";
        public static string upgrade_popup_separator {get; set;} = "upgrade/upgrade_popup_separator.png";
    }
}
