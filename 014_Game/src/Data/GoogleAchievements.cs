/*
 * Maps each achievement row, keyed by its achievement ID, to a gameplay task that can be checked
 * for progress. The table is looked up once from the database and then kept.
 */
using System;

using Game.Data.Progression;
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public static class GoogleAchievements
    {
        static GameDataTableDict<string, GoogleAchievement> _table;

        public static GameDataTableDict<string, GoogleAchievement> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, GoogleAchievement>("GoogleAchievements")); }
        }
    }

    public class GoogleAchievement : MenuData, GenericElement<string>
    {
        public string Id => GoogleAchievementID;

        public Task.EType Type { get; set; } = Task.EType.UNKNOWN;
        public string ParamID { get; set; }
        public int Amount { get; set; }

        public string GoogleAchievementID
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a new Task on every call from the row's type, parameter and amount, with an empty
        /// token table. Callers should not expect the same instance back twice.
        /// </summary>
        public Task GetTask()
        {
            return new Task(Type, ParamID, Amount, new TokenTable());
        }
    }
}
