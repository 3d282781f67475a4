/*
 * Provides the relative paths of the notification images under the notification folder, one static
 * string property each, with a public setter that replaces the path for every reader. Nothing here
 * loads, checks or caches the images; a property only returns its string.
 */
namespace UserInterface.Assets
{
    public class notification
    {
        /// <summary>
        /// The constructor does nothing and there are no instance members, so creating an object
        /// gains nothing over reading the properties through the type.
        /// </summary>
        public notification()
        {
        }

        /// <summary>
        /// Each path is the folder, then the property name, then .png, with no subfolder. For
        /// example, notification_ads reads notification/notification_ads.png.
        /// </summary>
        public static string notification_ads { get; set; } = "notification/notification_ads.png";
        public static string bg_notification_slot { get; set; } = "notification/bg_notification_slot.png";
        public static string cartouche { get; set; } = "notification/cartouche.png";
        public static string circle3Dshadow { get; set; } = "notification/circle3Dshadow.png";
        public static string notification_achievement { get; set; } = "notification/notification_achievement.png";
        public static string notification_car { get; set; } = "notification/notification_car.png";
        public static string notification_race_event { get; set; } = "notification/notification_race_event.png";
        public static string notification_complete_event { get; set; } = "notification/notification_complete_event.png";
        public static string notification_fuel { get; set; } = "notification/notification_fuel.png";
        public static string notification_complete { get; set; } = "notification/notification_complete.png";
        /// <summary>
        /// The helmet images come in three color variants, blue, red and yellow, each read through
        /// its own property.
        /// </summary>
        public static string notification_helmet_blue { get; set; } = "notification/notification_helmet_blue.png";
        public static string notification_helmet_red { get; set; } = "notification/notification_helmet_red.png";
        public static string notification_helmet_yellow { get; set; } = "notification/notification_helmet_yellow.png";
        public static string notification_new { get; set; } = "notification/notification_new.png";
        public static string notification_race { get; set; } = "notification/notification_race.png";
        /// <summary>
        /// The race medal images follow the same scheme with bronze, gold and silver, next to the
        /// plain notification_race two lines above.
        /// </summary>
        public static string notification_race_bronze { get; set; } = "notification/notification_race_bronze.png";
        public static string notification_race_gold { get; set; } = "notification/notification_race_gold.png";
        public static string notification_race_silver { get; set; } = "notification/notification_race_silver.png";
        public static string notification_red { get; set; } = "notification/notification_red.png";
        public static string notification_softcurrency { get; set; } = "notification/notification_softcurrency.png";
        public static string notification_ticket { get; set; } = "notification/notification_ticket.png";
        public static string notification_timer { get; set; } = "notification/notification_timer.png";
        public static string notification_upgrade { get; set; } = "notification/notification_upgrade.png";
    }
}
