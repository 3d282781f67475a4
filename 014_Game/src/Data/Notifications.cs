/*
 * Describes rows of the local notification table and exposes that table, keyed by ID. The type and
 * building type are stored as text and turned into enums each time they are read.
 */
using System;

using Game.Data;
using Game.Data.Generic;
using Game.Utils;
using Game.Data.Cells;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public static class Notifications
    {
        static GameDataTableDict<string, LocalNotificationData> _localNotificationTable;

        public static GameDataTableDict<string, LocalNotificationData> LocalNotificationTable
        {
            get { return _localNotificationTable ?? (_localNotificationTable = GameDatabase.FindDict<string, LocalNotificationData>("LocalNotifications")); }
        }
    }

    public class LocalNotificationData : BaseData, GenericElement<string>
    {
        public enum EType
        {
            ProductionComplete,
            AllProductionComplete,
            BuildingReady,
            CalendarReward,
            OrderReady,
            OrderStarts,
            OrderEnds,
            Retention,
            RetentionKeys,
            RetentionUpgrade,
            ShopRefresh,
        }

        public string Id => ID;

        public string ID { get; set; }
        public string NotifID { get; set; }
        public string TypeID { get; set; }
        /// <summary>
        /// Parses TypeID on every read, ignoring case, so "productioncomplete" gives
        /// ProductionComplete. A null or unknown name makes Enum.Parse throw.
        /// </summary>
        public EType Type => (EType)Enum.Parse(typeof(EType), TypeID, true);
        public string Message { get; set; }
        public string BuildingID { get; set; } = string.Empty;
        public string BuildingTypeID { get; set; }
        /// <summary>
        /// An empty or null BuildingTypeID means UNKNOWN. Any other text must name a Building.EType
        /// value, or Enum.Parse throws.
        /// </summary>
        public Building.EType BuildingType => string.IsNullOrEmpty(BuildingTypeID) ? Building.EType.UNKNOWN : (Building.EType)Enum.Parse(typeof(Building.EType), BuildingTypeID, true);
        public int TimeParam { get; set; }
        public int MinDelay { get; set; }
        public bool Enabled { get; set; }
    }
}
