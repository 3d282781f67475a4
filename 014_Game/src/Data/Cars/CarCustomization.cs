/*
 * Describes car customization presets loaded from the "CustomizationPreset" table, along with the
 * livery data they draw on. A preset lists sticker packs and livery ids to exclude. LiveriesSets
 * filters the global livery-set list down to those packs and copies each set without the excluded
 * liveries. LiveriesList keeps each livery table in one static dictionary keyed by table name.
 * LiveryData finds a thumbnail file next to each livery image and falls back to the image itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Ixtarex.Engine.TableLoader;

using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Cars
{
    public static class CarCustomizations
    {
        private static GameDataTableDict<string, CarCustomization> _table = null;
        /// <summary>
        /// The table is fetched on first access and cached. A null result is fetched again on the
        /// next access.
        /// </summary>
        public static GameDataTableDict<string, CarCustomization> Table { get { return (_table == null ? (_table = GameDatabase.FindDict<string, CarCustomization>("CustomizationPreset")) : _table); } }
    }

    public class CarCustomization : BaseData, GenericElement<string>
    {
        /// <summary>
        /// Bit flags, one per customizable area. The grouped members below combine them by the kind
        /// of customization they allow.
        /// </summary>
        [Flags]
        public enum SpecialCustomization
        {
            None = 0,

            Hood = 1 << 0,
            Trunk = 1 << 1,

            FrontBumper = 1 << 2,
            BackBumper = 1 << 3,

            Rims = 1 << 4,
            Calipers = 1 << 5, //32

            Plate = 1 << 6,

            Body = 1 << 7,

            Livery = 1 << 8, //256

            Special = 1 << 9,

            FullColorCustomization = Body,
            ColorCustomization     = Rims | Calipers,
            CarbonFiberCustomization = Hood | Trunk | FrontBumper | BackBumper,
            StringCustomization = Plate,

            /// <summary>
            /// All covers bits 0 to 8 (value 511). Special (512) is not part of All.
            /// </summary>
            All = FullColorCustomization | ColorCustomization | CarbonFiberCustomization | StringCustomization | Livery
        }

        string  _presetId = "";
        string  _officialColor = String.Empty;
        bool    _customBodyColor = true;
        List<string> _stickerPacks = new List<string>();
        List<int> _stickerExceptions = new List<int>();
        /// <summary>
        /// Defaults to None, so a preset allows no sub-section until flags are set.
        /// </summary>
        SpecialCustomization _customizationSubSections = SpecialCustomization.None;

        /// <summary>
        /// Both fields are filled on first read of their property and then kept.
        /// </summary>
        List<LiverySet> _liveriesSets = null;
        CarColorsTable _carColors = null;

        public string   Id                  { get { return PresetID; } }
        public string   PresetID            { get { return _presetId; } set { _presetId = value; } }
        public string   OfficialColor       { get { return _officialColor; } set { _officialColor = value; } }
        /// <summary>
        /// True when any one of these holds: a non-empty official colour, a custom body colour, at
        /// least one sticker pack, or any sub-section flag. A null OfficialColor counts as empty
        /// because the lifted comparison yields false. CustomBodyColor starts true, so a preset
        /// with no data set still reports true.
        /// </summary>
        public bool     SupportCustomization{ get { return OfficialColor?.Length > 0 |
                                                            CustomBodyColor |
                                                            StickerPacks.Count > 0 |
                                                            CustomizationSubSections != SpecialCustomization.None; } }
        public bool     CustomBodyColor     { get { return _customBodyColor; } set { _customBodyColor = value; } }
        /// <summary>
        /// Builds a new flat list on each call, following the order of the sets and then the order
        /// of the liveries inside each set.
        /// </summary>
        public List<LiveryData> LiveriesDataUnsorted { get { return LiveriesSets.SelectMany(ls => ls.Liveries).ToList(); } }
        /// <summary>
        /// Keeps, in global list order, each set whose id is in StickerPacks, as a copy without the
        /// excepted livery ids. The result is cached on first read, so later changes to
        /// StickerPacks or StickerExceptions have no effect on it.
        /// </summary>
        public List<LiverySet> LiveriesSets { get { return _liveriesSets ?? (_liveriesSets = (from ls in LiveriesSetList.List
                                                                                              where StickerPacks.Contains(ls.Id)
                                                                                              select ls.CopyStripException(StickerExceptions)).ToList()); } }
        public List<string> StickerPacks    { get { return _stickerPacks; } set { _stickerPacks = value; } }
        public List<int> StickerExceptions { get { return _stickerExceptions; } set { _stickerExceptions = value; } }

        public CarColorsTable ColorTable
        {
            get
            {
                // Needs a non-null OfficialColor. An empty colour keeps the result null. A null
                // lookup result is tried again on the next read.
                if (_carColors == null && OfficialColor.Length > 0)
                {
                    _carColors = CarColorsTables.GetCarColorTable(OfficialColor);
                }
                return _carColors;
            }
        }
        public SpecialCustomization CustomizationSubSections { get { return _customizationSubSections; } set { _customizationSubSections = value; } }
    }
}

namespace Game.Data.Cars
{
    public class LiveriesList : DataList<LiveryData>
    {
        /// <summary>
        /// Shared by all instances. Each table name is fetched from the database once, and later
        /// callers get the same list object.
        /// </summary>
        static Dictionary<string, List<LiveryData>> _list = new Dictionary<string, List<LiveryData>>();

        public LiveriesList(string tableName) : base(tableName)
        {
        }

        public static List<LiveryData> GetList(string tableName)
        {
            // The first request for a name loads every row of that dictionary table and keeps only
            // the data objects.
            if (!_list.Keys.Contains(tableName))
                _list.Add(tableName, GameDatabase.FindDict<int, LiveryData>(tableName).GetValues().Select(d => d.Data).ToList());
            return _list[tableName];
        }
    }

    public class LiveryData : BaseData, GenericElement<int>
    {
        #region Properties

        public int      Id              { get; set; }
        public string   Name            { get; set; }
        public string   Path            { get; set; }

        public string PathThumbnail
        {
            get
            {
                // Every dot gets "_thumb" in front of it. For example "liv01.png" becomes
                // "liv01_thumb.png", and "a.b/c.png" becomes "a_thumb.b/c_thumb.png". If no such
                // file exists, the plain Path is returned.
                var pathThumb = Path.Replace(".", "_thumb.");
                return Ixtarex.Engine.TalrolinStream.Exists(pathThumb) ? pathThumb : Path;
            }
        }

        #endregion

        #region Constructors

        public LiveryData() : base() { }

        #endregion
    }
}
