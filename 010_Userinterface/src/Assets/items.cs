/*
 * Maps each fusion part image to a relative path under the items folder, one static string
 * property per part. Every name and file follows the pattern Fusion_Stat_Rarity_Part. The stat is
 * one of Acceleration, Armor, Handling, Nitro or TopSpeed, and the rarity is one of Common, Rare
 * or Unique. The properties are static with public setters, so an assignment anywhere replaces the
 * path for all readers for the rest of the process.
 */
namespace UserInterface.Assets
{
    /// <summary>
    /// All members are static; the class only groups the paths under the name items.
    /// </summary>
    public class items
    {
        /// <summary>
        /// Constructing an instance is allowed, but the object has no data of its own.
        /// </summary>
        public items()
        {
        }

        /// <summary>
        /// The property name and the file name are identical apart from the .png extension. For
        /// example, Fusion_Acceleration_Common_FeedLine reads
        /// items/Fusion_Acceleration_Common_FeedLine.png. All files sit directly in items, with no
        /// subfolder.
        /// </summary>
        public static string Fusion_Acceleration_Common_FeedLine { get; set; } = "items/Fusion_Acceleration_Common_FeedLine.png";
        public static string Fusion_Acceleration_Common_FuelInjector { get; set; } = "items/Fusion_Acceleration_Common_FuelInjector.png";
        public static string Fusion_Acceleration_Common_TimingChain { get; set; } = "items/Fusion_Acceleration_Common_TimingChain.png";
        public static string Fusion_Acceleration_Rare_Differential { get; set; } = "items/Fusion_Acceleration_Rare_Differential.png";
        public static string Fusion_Acceleration_Rare_Sensor { get; set; } = "items/Fusion_Acceleration_Rare_Sensor.png";
        public static string Fusion_Acceleration_Unique_SuperCharger { get; set; } = "items/Fusion_Acceleration_Unique_SuperCharger.png";
        /// <summary>
        /// The counts per stat are not equal. Armor lists three Common, two Rare and two Unique
        /// parts, seven in all. Each other stat lists three, two and one, six in all, giving 31
        /// properties across the class.
        /// </summary>
        public static string Fusion_Armor_Common_AdjustableLSD { get; set; } = "items/Fusion_Armor_Common_AdjustableLSD.png";
        public static string Fusion_Armor_Common_Driveshaft { get; set; } = "items/Fusion_Armor_Common_Driveshaft.png";
        public static string Fusion_Armor_Common_TurboKit { get; set; } = "items/Fusion_Armor_Common_TurboKit.png";
        public static string Fusion_Armor_Rare_Intercooler { get; set; } = "items/Fusion_Armor_Rare_Intercooler.png";
        public static string Fusion_Armor_Rare_RollBars { get; set; } = "items/Fusion_Armor_Rare_RollBars.png";
        public static string Fusion_Armor_Unique_Alternator { get; set; } = "items/Fusion_Armor_Unique_Alternator.png";
        public static string Fusion_Armor_Unique_Ram { get; set; } = "items/Fusion_Armor_Unique_Ram.png";
        public static string Fusion_Handling_Common_Battery { get; set; } = "items/Fusion_Handling_Common_Battery.png";
        public static string Fusion_Handling_Common_Springs { get; set; } = "items/Fusion_Handling_Common_Springs.png";
        public static string Fusion_Handling_Common_Tires { get; set; } = "items/Fusion_Handling_Common_Tires.png";
        public static string Fusion_Handling_Rare_Struts { get; set; } = "items/Fusion_Handling_Rare_Struts.png";
        public static string Fusion_Handling_Rare_Suspension { get; set; } = "items/Fusion_Handling_Rare_Suspension.png";
        public static string Fusion_Handling_Unique_PerformanceChip { get; set; } = "items/Fusion_Handling_Unique_PerformanceChip.png";
        public static string Fusion_Nitro_Common_Computer { get; set; } = "items/Fusion_Nitro_Common_Computer.png";
        public static string Fusion_Nitro_Common_Pump { get; set; } = "items/Fusion_Nitro_Common_Pump.png";
        public static string Fusion_Nitro_Common_RacingPedals { get; set; } = "items/Fusion_Nitro_Common_RacingPedals.png";
        public static string Fusion_Nitro_Rare_Additive { get; set; } = "items/Fusion_Nitro_Rare_Additive.png";
        public static string Fusion_Nitro_Rare_BrakePad { get; set; } = "items/Fusion_Nitro_Rare_BrakePad.png";
        public static string Fusion_Nitro_Unique_Gears { get; set; } = "items/Fusion_Nitro_Unique_Gears.png";
        public static string Fusion_TopSpeed_Common_Fan { get; set; } = "items/Fusion_TopSpeed_Common_Fan.png";
        public static string Fusion_TopSpeed_Common_Piston { get; set; } = "items/Fusion_TopSpeed_Common_Piston.png";
        public static string Fusion_TopSpeed_Common_SteelValve { get; set; } = "items/Fusion_TopSpeed_Common_SteelValve.png";
        public static string Fusion_TopSpeed_Rare_Header { get; set; } = "items/Fusion_TopSpeed_Rare_Header.png";
        public static string Fusion_TopSpeed_Rare_StrutBar { get; set; } = "items/Fusion_TopSpeed_Rare_StrutBar.png";
        public static string Fusion_TopSpeed_Unique_Motor { get; set; } = "items/Fusion_TopSpeed_Unique_Motor.png";
    }
}
