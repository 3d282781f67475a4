/*
 * Exposes racing menu types, reusing MenuType rows but loading them from the "MenuTypesRacing"
 * dictionary on first access.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public class MenuTypesRacing
    {
        private static GameDataTableDict<string, MenuType> _table = null;

        public static GameDataTableDict<string, MenuType> Table
        {
            get
            {
                return _table ?? (_table = GameDatabase.FindDict<string, MenuType>("MenuTypesRacing"));
            }
        }
    }
}
