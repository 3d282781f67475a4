/*
 * Gives token-based read and write access to the fields of BuildingProgress, without reflection,
 * chained through the base classes by a level number. GetBuildingProgressFastToken turns a (type,
 * field name) key into an integer token. A field declared here maps to 1–12, with the caller's
 * level packed into the bits from 24 up, and any other key is passed to MenuBase one level higher.
 * SetFastValue and GetFastValue receive a token and a level. At level 0 they switch on the token
 * against this class's fields, and at any other level they hand the request to the base with the
 * level reduced by one.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UserInterface.Menus.Buildings {
    using Game.Components.Gameplay.Buildings.Generic;
    using Ixtarex.Aspects;
    using UserInterface.Widgets;
    using UserInterface.Menus.Buildings;
    using Game;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Controls;
    using UserInterface.Controls;
    internal sealed partial class BuildingProgress : MenuBase, IFastAccess {
        /// <summary>
        /// Each case casts the boxed value to the field's type. A value of the wrong type throws
        /// InvalidCastException, and a null for one of the DateTime fields throws when it is
        /// unboxed. Any token outside 1–12 at level 0 throws FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) {
            if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
            else
            switch (token) {
                case 1:
                    this._building = (BuildingComponent)value;
                    break;
                case 2:
                    this._timer = (Timer)value;
                    break;
                case 3:
                    this._endTime = (System.DateTime)value;
                    break;
                case 4:
                    this._startTime = (System.DateTime)value;
                    break;
                case 5:
                    this._time = (TextWithIcon)value;
                    break;
                case 6:
                    this._payAmount = (TextWithIcon)value;
                    break;
                case 7:
                    this._free = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 8:
                    this._containerBox = (EditButtonBox)value;
                    break;
                case 9:
                    this._watchAdsButton = (FancyButton)value;
                    break;
                case 10:
                    this._skipButton = (FancyButton)value;
                    break;
                case 11:
                    this._buttonsContainer = (ContainerControl)value;
                    break;
                case 12:
                    this._gameAdsComponent = (GameAdsComponent)value;
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Uses the same token numbers as SetFastValue, and the two DateTime fields come back
        /// boxed.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            else
            switch (token) {
                case 1:
                    return this._building;
                case 2:
                    return this._timer;
                case 3:
                    return this._endTime;
                case 4:
                    return this._startTime;
                case 5:
                    return this._time;
                case 6:
                    return this._payAmount;
                case 7:
                    return this._free;
                case 8:
                    return this._containerBox;
                case 9:
                    return this._watchAdsButton;
                case 10:
                    return this._skipButton;
                case 11:
                    return this._buttonsContainer;
                case 12:
                    return this._gameAdsComponent;
                default:
                    throw new FastAccessException(token);
            }
        }
        #region __FastAccessInternal
        /// <summary>
        /// Built on the first call and then kept; because it is static, every instance shares the
        /// one map.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads making the first call
        /// at once cannot both build the map.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int GetBuildingProgressFastToken(FastTokenKey fastTokenKey, int level) {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(12) {
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_building")] = 1,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_timer")] = 2,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_endTime")] = 3,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_startTime")] = 4,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_time")] = 5,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_payAmount")] = 6,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_free")] = 7,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_containerBox")] = 8,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_watchAdsButton")] = 9,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_skipButton")] = 10,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_buttonsContainer")] = 11,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.BuildingProgress", "_gameAdsComponent")] = 12,
            };
            // Example: the key for _timer at level 0 yields 2, and the same key asked at level 2
            // yields 2 | (2 << 24) = 33554434. A key not listed here is looked up in MenuBase with
            // level + 1, because that field is declared one class further up.
            int value;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value)) value = MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else value |= level << 24;
            return value;
        }
        #endregion
    }
}
