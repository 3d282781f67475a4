/*
 * Loads menu type rows from the "MenuTypes" game data dictionary on first access and describes
 * each row. Each row also carries a list of sub-menu types, named by SubMenuTypesID and built on
 * first read. Menu types compare and hash by MenuTypeID, and sub-menu types hash by SubMenuTypeID.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public class MenuTypes
    {
        private static GameDataTableDict<string, MenuType> _table = null;

        public static GameDataTableDict<string, MenuType> Table
        {
            get
            {
                // The result is cached once found; if the lookup returns null, nothing is stored
                // and the lookup repeats on the next access.
                return _table ?? (_table = GameDatabase.FindDict<string, MenuType>("MenuTypes"));
            }
        }
    }

    public class MenuType : BaseData, GenericElement<string>
    {
        public string FriendlyMenuType { get; set; } = string.Empty;

        public string MenuTypeID { get; set; } = string.Empty;

        public string SubMenuTypesID { get; set; } = string.Empty;

        public string MenuNameID { get; set; } = string.Empty;

        public int MenuOrder { get; set; } = 0;

        public int ReopenShop { get; set; } = 0;

        public int RemoveNotifOnBuy { get; set; } = 0;

        public string Id
        {
            get
            {
                return MenuTypeID;
            }
        }

        SubMenuTypes _subMenuTypes;

        public SubMenuTypes SubMenuTypes
        {
            get
            {
                // Built from SubMenuTypesID the first time it is read; changing SubMenuTypesID
                // afterwards does not rebuild it.
                return _subMenuTypes ?? (_subMenuTypes = new SubMenuTypes(SubMenuTypesID));
            }
        }

        // necessary for dictionaries
        public override bool Equals(object obj)
        {
            MenuType type = obj as MenuType;
            // False for null or for any object that is not a MenuType; otherwise equal when the
            // Ids match by ordinal string comparison.
            return type?.Id.Equals(Id) ?? false;
        }

        // necessary for dictionaries
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

    }

    public class SubMenuTypes : DataList<SubMenuType>
    {
        public SubMenuTypes() : base()
        {
        }

        public SubMenuTypes(string tableName) : base(tableName)
        {
        }
    }

    public class SubMenuType : BaseData, GenericElement<string>
    {
        public string SubMenuTypeID { get; set; } = string.Empty;

        public string MenuNameID { get; set; } = string.Empty;

        public bool IsInventory { get; set; }

        public string Id
        {
            get
            {
                return SubMenuTypeID;
            }
        }

        // necessary for dictionaries
        public override int GetHashCode()
        {
            // The hash follows SubMenuTypeID through Id.
            return Id.GetHashCode();
        }
    }
}
