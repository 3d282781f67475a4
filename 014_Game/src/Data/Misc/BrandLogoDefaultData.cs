/*
 * Defines a row that tags an image index and a colour index with a placement, plus two static
 * readers over separate tables that share this row type: "DefaultBrandLogo" and "HenryBrandLogo".
 * Each reader caches its table on first access and exposes the first row for each placement.
 */
using Ixtarex.Engine.TableLoader;
using System.Linq;
using Game.Utils;
using Game.Data.Generic;

namespace Game.Data.Misc
{
    public class BrandLogoDefaultData : BaseData, GenericElement<string>
    {
        public enum IconPlacement
        {
            Background = 0,
            Foreground = 1
        }

        /// <summary>
        /// Id is computed from Placement, so it is either "Background" or "Foreground", and two
        /// rows with the same placement share an Id.
        /// </summary>
        public string Id { get { return Placement.ToString(); } }

        public IconPlacement Placement { get; set; }
        public int Image { get; set; }
        public int Colour { get; set; }
    }

    static public class BrandLogoDefault
    {
        static GameDataTableList<BrandLogoDefaultData> _table;
        static GameDataTableList<BrandLogoDefaultData> Table
        {
            get { return _table == null ? _table = GameDatabase.FindList<BrandLogoDefaultData>("DefaultBrandLogo") : _table; }
        }

        static public BrandLogoDefaultData BackgroundDefault
        {
            // Returns the first Background row in table order. It returns null when the table is
            // missing or has no such row, and later rows with the same placement are ignored.
            get { return Table?.Where(d => (d.Placement == BrandLogoDefaultData.IconPlacement.Background))?.FirstOrDefault(); }
        }
        static public BrandLogoDefaultData IconDefault
        {
            get { return Table?.Where(d => (d.Placement == BrandLogoDefaultData.IconPlacement.Foreground))?.FirstOrDefault(); }
        }
    }

    static public class BrandLogoHenry
    {
        static GameDataTableList<BrandLogoDefaultData> _table;
        static GameDataTableList<BrandLogoDefaultData> Table
        {
            // Works like BrandLogoDefault but caches a separate table in its own field, so the two
            // are loaded and held independently.
            get { return _table == null ? _table = GameDatabase.FindList<BrandLogoDefaultData>("HenryBrandLogo") : _table; }
        }

        static public BrandLogoDefaultData Background
        {
            get { return Table?.Where(d => (d.Placement == BrandLogoDefaultData.IconPlacement.Background))?.FirstOrDefault(); }
        }
        static public BrandLogoDefaultData Icon
        {
            get { return Table?.Where(d => (d.Placement == BrandLogoDefaultData.IconPlacement.Foreground))?.FirstOrDefault(); }
        }
    }

}
