/*
 * Describes per-level car upgrade rows: how much each level adds to acceleration, top speed, grip
 * and braking, plus an unlock modifier and install time. Rows are grouped in lists loaded by table
 * name, and a static cache hands out one list per name so repeated requests share a single
 * instance.
 */
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;
using System.Collections.Generic;

namespace Game.Data.Racing
{
    public static class CarProgressionsDict
    {
        static Dictionary<string, CarProgressionList> _table = new Dictionary<string, CarProgressionList>();
        /// <summary>
        /// On a miss the list is built from the named table and stored, so later calls with the
        /// same name get the same object; a null name makes the dictionary lookup throw.
        /// </summary>
        public static CarProgressionList GetCarProgression(string tableName)
        {
            if (_table.ContainsKey(tableName))
            {
                return _table[tableName];
            }
            else
            {
                _table[tableName] = new CarProgressionList(tableName);
                return _table[tableName];
            }
        }
    }

    public class CarProgressionList : DataList<CarProgression>
    {
        public CarProgressionList(string tableName) : base(tableName) { }
    }

    public class CarProgression : BaseData, GenericElement<int>
    {
        public CarProgression()
        {
        }

        /// <summary>
        /// Copies each of the seven stored values, so the new row is independent of the source but
        /// equal to it field by field.
        /// </summary>
        public CarProgression(CarProgression carProgression)
        {
            LevelID = carProgression.LevelID;
            UnlockLevelMod = carProgression.UnlockLevelMod;
            AccelerationGain = carProgression.AccelerationGain;
            MaxSpeedGain = carProgression.MaxSpeedGain;
            GripGain = carProgression.GripGain;
            BrakingGain = carProgression.BrakingGain;
            InstallTimeSec = carProgression.InstallTimeSec;
        }

        /// <summary>
        /// The level number doubles as the row key.
        /// </summary>
        public int Id => LevelID;
        public int LevelID { get; set; }
        public int UnlockLevelMod { get; set; }
        public float AccelerationGain { get; set; }
        public float MaxSpeedGain { get; set; }
        public float GripGain { get; set; }
        public float BrakingGain { get; set; }
        public int InstallTimeSec { get; set; }
    }
}
