/*
 * Provides the cached CarMakes table of car makes, with display name, image, description, videos
 * and country.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public class CarMakes
    {
        public static GameDataTableDict<string, CarMake> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, CarMake>("CarMakes")); }
        }

        private static GameDataTableDict<string, CarMake> _table = null;
    }

    public class CarMake : BaseData, GenericElement<string>
    {
        /// <summary>
        /// Two makes are equal when their ids match, and the hash uses the same id, so separate
        /// instances sharing a CarMakeID collapse in sets and dictionaries. Anything that is not a
        /// CarMake is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherCarMake = obj as CarMake;

            return otherCarMake?.Id.Equals(Id) ?? false;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public string Id
        {
            get { return CarMakeID; }
        }

        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Changing this changes Id and the hash, so a make already stored in a hash set would no
        /// longer be found.
        /// </summary>
        public string CarMakeID { get; set; } = string.Empty;
        public string Img { get; set; } = string.Empty;
        public string Desc { get; set; } = string.Empty;
        public string Video { get; set; } = string.Empty;
        public string VideoAsDLC { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
    }
}
