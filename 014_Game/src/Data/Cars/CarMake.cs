/*
 * Binds the "CarMakes" table and defines its row type: a manufacturer record of plain text fields
 * for names, description, media paths, country, banner, flag and billboard colour. Rows are keyed
 * by CarMakeID.
 */
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Cars
{
    public static class CarMakes
    {
        private static GameDataTableDict<string, CarMake> _table = null;
        /// <summary>
        /// The table is looked up on first access and then cached. A null result is looked up again
        /// on the next access.
        /// </summary>
        public static GameDataTableDict<string, CarMake> Table { get { return (_table == null ? (_table = GameDatabase.FindDict<string, CarMake>("CarMakes")) : _table); } }
    }

    public class CarMake : BaseData, GenericElement<string>
    {
        /// <summary>
        /// Every field starts as an empty string, so a column the loader never sets reads as ""
        /// rather than null.
        /// </summary>
        string _carMakeID = string.Empty;
        string _name = string.Empty;
        string _nameCaps = string.Empty;
        string _desc = string.Empty;
        string _img = string.Empty;
        string _video = string.Empty;
        string _videoAsDLC = string.Empty;
        string _country = string.Empty;
        string _banner = string.Empty;
        string _flag = string.Empty;
        string _billboardColor = string.Empty;

        /// <summary>
        /// Exposes CarMakeID as the generic element key, so the two always match.
        /// </summary>
        public string Id { get { return CarMakeID; } }
        public string CarMakeID { get { return _carMakeID; } set { _carMakeID = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string NameCaps { get { return _nameCaps; } set { _nameCaps = value; } }
        public string Desc { get { return _desc; } set { _desc = value; } }
        public string Img { get { return _img; } set { _img = value; } }
        public string Video { get { return _video; } set { _video = value; } }
        public string VideoAsDLC { get { return _videoAsDLC; } set { _videoAsDLC = value; } }
        public string Country { get { return _country; } set { _country = value; } }
        public string Banner { get { return _banner; } set { _banner = value; } }
        public string Flag { get { return _flag; } set { _flag = value; } }
        public string BillboardColor { get { return _billboardColor; } set { _billboardColor = value; } }
    }
}
