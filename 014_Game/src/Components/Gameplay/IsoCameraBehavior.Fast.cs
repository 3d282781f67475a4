/*
 * Gives outside code access to 29 of the camera's event, field and property slots by integer token
 * instead of by name. GetFastAccessToken turns a type-qualified member key into a token, and
 * SetFastValue and GetFastValue then read or write the member for that token. Keys this class does
 * not know go to BaseCameraBehavior, one level up. The token that comes back carries that level in
 * its upper bits. The token table and the two switches must use the same numbers for each member.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using System.Runtime.CompilerServices;
using System;
using Ixtarex.Engine;
using static Ixtarex.Engine.InputManager;
using Ixtarex.Atlas;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Data;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using Game.Inputs;
using Game.Components.Gameplay.Animations;
using Ixtarex.Aspects;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Atlas;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Components.Gameplay.Buildings.Productions;
using Ixtarex.Aspects;


namespace Game.Components.Gameplay {
    public partial class IsoCameraBehavior: IFastAccess {
        /// <summary>
        /// Key-to-token table, shared by all instances. It stays null until the first
        /// GetFastAccessToken call fills it and is never rebuilt after that.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Level 0 means the token belongs to this class. Any other level is passed to
        /// SetFastValueAtLevel with one level removed, so the lookup moves down one inheritance
        /// step. The value is cast to the member's exact type, so a boxed value of the wrong type
        /// fails at the cast. A token outside 1..29 throws FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) {
            if (level != 0) SetFastValueAtLevel(token, level - 1, value);
            else {
                switch (token) {
                    case 1: CameraBorderTouched = (EventHandler<CameraEventArgs>)value; break;
                    case 2: CameraBuildingSelected = (EventHandler<CameraEventArgs>)value; break;
                    case 3: CameraDoubleTap = (EventHandler<CameraEventArgs>)value; break;
                    case 4: CameraCenterZoom = (EventHandler<CameraEventArgs>)value; break;
                    case 5: CameraMove = (EventHandler<CameraEventArgs>)value; break;
                    case 6: CameraTransitionUpdate = (EventHandler<CameraTransitionEventArgs>)value; break;
                    case 7: CameraPostUpdate = (EventHandler)value; break;
                    case 8: InputHook = (InputHook)value; break;
                    case 9: OriginalMiddlePos = (Vector2)value; break;
                    case 10: MouseMoveSpeed = (Vector2)value; break;
                    case 11: MouseNavigateSafeRange = (Single)value; break;
                    case 12: originPos = (Vector3)value; break;
                    case 13: originPos2 = (Vector3)value; break;
                    case 14: wasTouchPressed = (Boolean)value; break;
                    case 15: wasTouch2Pressed = (Boolean)value; break;
                    case 16: tapTime = (Single)value; break;
                    case 17: DoubleTapEvt = (TapDetector)value; break;
                    case 18: lastTouchX = (CircularBuffered)value; break;
                    case 19: lastTouchY = (CircularBuffered)value; break;
                    case 20: lastTouchX2 = (CircularBuffered)value; break;
                    case 21: lastTouchY2 = (CircularBuffered)value; break;
                    case 22: PanningBoxMin = (Vector3)value; break;
                    case 23: PanningBoxMax = (Vector3)value; break;
                    case 24: AutoPanBorderWidthRatio = (Single)value; break;
                    case 25: PreferedZoomOnBuildingSelection = (Single)value; break;
                    case 26: DoubleTapSpacing = (Single)value; break;
                    case 27: DoubleTapHold = (Single)value; break;
                    case 28: DoubleTapMove = (Single)value; break;
                    case 29: MouseMiddleActivated = (Boolean)value; break;
                    default: throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// This mirrors SetFastValue with the same token numbers and level handling. Value-type
        /// members such as Vector2, Single or Boolean come back boxed as object.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) {
            object value;
            if (level != 0) value = GetFastValueAtLevel(token, level - 1);
            else {
                switch (token) {
                    case 1: value = CameraBorderTouched; break;
                    case 2: value = CameraBuildingSelected; break;
                    case 3: value = CameraDoubleTap; break;
                    case 4: value = CameraCenterZoom; break;
                    case 5: value = CameraMove; break;
                    case 6: value = CameraTransitionUpdate; break;
                    case 7: value = CameraPostUpdate; break;
                    case 8: value = InputHook; break;
                    case 9: value = OriginalMiddlePos; break;
                    case 10: value = MouseMoveSpeed; break;
                    case 11: value = MouseNavigateSafeRange; break;
                    case 12: value = originPos; break;
                    case 13: value = originPos2; break;
                    case 14: value = wasTouchPressed; break;
                    case 15: value = wasTouch2Pressed; break;
                    case 16: value = tapTime; break;
                    case 17: value = DoubleTapEvt; break;
                    case 18: value = lastTouchX; break;
                    case 19: value = lastTouchY; break;
                    case 20: value = lastTouchX2; break;
                    case 21: value = lastTouchY2; break;
                    case 22: value = PanningBoxMin; break;
                    case 23: value = PanningBoxMax; break;
                    case 24: value = AutoPanBorderWidthRatio; break;
                    case 25: value = PreferedZoomOnBuildingSelection; break;
                    case 26: value = DoubleTapSpacing; break;
                    case 27: value = DoubleTapHold; break;
                    case 28: value = DoubleTapMove; break;
                    case 29: value = MouseMiddleActivated; break;
                    default: throw new FastAccessException(token);
                }
            }

            return value;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads cannot both see a null
        /// map and build it twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level) {
            // The capacity of 29 equals the number of entries, so filling the table never makes it
            // grow. Each key pairs the assembly-qualified class name with a member name, and the
            // number it maps to must match the case labels above.
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(29) {
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "CameraBorderTouched"), 1 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "CameraBuildingSelected"), 2 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "CameraDoubleTap"), 3 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "CameraCenterZoom"), 4 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "CameraMove"), 5 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "CameraTransitionUpdate"), 6 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "CameraPostUpdate"), 7 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "InputHook"), 8 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "OriginalMiddlePos"), 9 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "MouseMoveSpeed"), 10 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "MouseNavigateSafeRange"), 11 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "originPos"), 12 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "originPos2"), 13 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "wasTouchPressed"), 14 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "wasTouch2Pressed"), 15 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "tapTime"), 16 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "DoubleTapEvt"), 17 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "lastTouchX"), 18 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "lastTouchY"), 19 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "lastTouchX2"), 20 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "lastTouchY2"), 21 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "PanningBoxMin"), 22 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "PanningBoxMax"), 23 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "AutoPanBorderWidthRatio"), 24 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "PreferedZoomOnBuildingSelection"), 25 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "DoubleTapSpacing"), 26 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "DoubleTapHold"), 27 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "DoubleTapMove"), 28 },
                { new FastTokenKey("[Game.dll]Game.Components.Gameplay.IsoCameraBehavior", "MouseMiddleActivated"), 29 } };
            // An unknown key goes to the base class with level + 1, so that class encodes its own
            // level. A key found here is tagged with the current level in bits 24 and up. For
            // example, MouseMoveSpeed at level 0 gives 10, and at level 1 gives 10 | (1 << 24) =
            // 16777226.
            int internalToken;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out internalToken)) internalToken = BaseCameraBehavior.GetFastAccessToken(fastTokenKey, level + 1);
            else internalToken |= level << 24;
            return internalToken;
        }
    }
}
