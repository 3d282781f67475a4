/*
 * Gives token-based read and write access to the members of EditButtonBox, chained to
 * ContainerControl by a level number. GetEditButtonBoxFastToken maps a (type, member name) key to
 * tokens 1–10, packing the level into the bits from 24 up, and sends unknown keys to
 * ContainerControl with level + 1. Tokens 1–4 name the four backing fields, which can be both
 * written and read. Tokens 5–10 name the read-only properties: writes to them are accepted and
 * ignored, while reads return the property's value.
 */
#pragma warning disable
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UserInterface.Menus.Buildings {
    using Menus.Buildings;
    using Ixtarex.Aspects;
    using Ixtarex.Engine.UI.Sprites;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Controls;
    using UserInterface.Controls;
    public partial class EditButtonBox : ContainerControl, IFastAccess {
        /// <summary>
        /// Writes to tokens 5–10 end in a bare break, so setting Bg, CostBox or the others changes
        /// nothing and raises no error. Only tokens outside 1–10 throw.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) {
            if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
            else
            switch (token) {
                case 5:
                    break;
                case 6:
                    break;
                case 7:
                    break;
                case 8:
                    break;
                case 9:
                    break;
                case 10:
                    break;
                case 1:
                    this.bg = (NineSliceSprite)value;
                    break;
                case 2:
                    this.instruction = (TextBase)value;
                    break;
                case 3:
                    this.buildingname = (TextBase)value;
                    break;
                case 4:
                    this.edite_mode_bottom_cost = (ContainerControl)value;
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Tokens 9 and 10 are not stored in fields; each read searches the cost box for the child
        /// by name.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            else
            switch (token) {
                case 1:
                    return this.bg;
                case 2:
                    return this.instruction;
                case 3:
                    return this.buildingname;
                case 4:
                    return this.edite_mode_bottom_cost;
                case 5:
                    return this.Bg;
                case 6:
                    return this.Instruction;
                case 7:
                    return this.BuildingName;
                case 8:
                    return this.CostBox;
                case 9:
                    return this.ico;
                case 10:
                    return this.tf_value;
                default:
                    throw new FastAccessException(token);
            }
        }
        #region __FastAccessInternal
        /// <summary>
        /// Filled on the first call and shared by every instance.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// The lock on the type keeps two concurrent first calls from both building the map.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int GetEditButtonBoxFastToken(FastTokenKey fastTokenKey, int level) {
            // Example: "CostBox" at level 0 gives 8, and at level 1 it gives 8 | (1 << 24) =
            // 16777224.
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(10) {
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "bg")] = 1,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "instruction")] = 2,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "buildingname")] = 3,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "edite_mode_bottom_cost")] = 4,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "Bg")] = 5,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "Instruction")] = 6,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "BuildingName")] = 7,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "CostBox")] = 8,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "ico")] = 9,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditButtonBox", "tf_value")] = 10,
            };
            int value;
            // A key not in the map belongs to a base class, so the search moves to
            // ContainerControl one level up.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value)) value = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else value |= level << 24;
            return value;
        }
        #endregion
    }
}
