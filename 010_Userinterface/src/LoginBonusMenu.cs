/*
 * Drives the daily login reward calendar menu. OnPush reads the player's
 * GameRewardCalendarComponent and joins each unexpired player calendar with its RewardsCalendar
 * row and its RewardCalendarDays table to build CalendarData. From that it creates one tab per
 * calendar, fills a scrolling grid of day cells, and shows either the standard or the premium left
 * panel with a countdown that Advance ticks down. Claiming a reward marks the selected day and
 * moves to the next tab that still has a reward, or closes the menu; closing and the back key
 * claim all rewards first. OnPop releases visuals, cleans up calendars and may show a premium
 * rebuy popup and an IAP popup. Init must run before OnPush, because OnPush uses the list view,
 * tab bar and glow tweens that Init creates.
 */
using Game;
using Game.Components;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Ixtarex;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Extensions;
using Game.Data.Misc;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using Ixtarex.Logs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.LoginBonus.component;
using UserInterface.Popups;
using UserInterface.Popups.IAPBundlePopup;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Popups.PremiumPassesOfferPopup;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
#line hidden

namespace UserInterface
{
    namespace Menus.LoginBonus
    {
        #region Header
        /// <summary>
        /// Menu class bound to the login bonus UI template through UIAsset. Every named child
        /// looked up by the GUI properties below is expected to come from that template. The class
        /// also implements IFastAccess, so its fields can be read and written by integer token.
        /// Each token is resolved through GetLoginBonusMenuFastToken, with a level counting how
        /// many base classes up the hierarchy the member lives.
        /// </summary>
        [Ixtarex.Engine.UI.Flash.Display.UIAsset("Menus/UITemplates/login_bonus/LoginBonusMenu.ui"), Ixtarex.Engine.UI.Flash.Display.UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\LoginBonus\\LoginBonusMenu.cs", "", 42)]
        internal class LoginBonusMenu : UserInterface.Controls.MenuBase, global::Ixtarex.Aspects.IFastAccess
        {
            ///<summary>Adds or changes field value for a key. Level duplicates class hierarchy level. Will throw <see cref="Ixtarex.Aspects.FastAccessException"/> if field does not exist</summary>
            void global::Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
            {
                // A non-zero level means the member belongs to a base class, so the call is
                // forwarded with the level reduced by one until it reaches the class that owns the
                // token.
                if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
                // Tokens 21 to 47 are getter-only properties that look up template children, so a
                // write to them is accepted and ignored. Tokens 1 to 20 are real fields. A value
                // of the wrong type fails on the cast with InvalidCastException, and any other
                // token throws FastAccessException.
                switch (token)
                {
                    case 21: break;
                    case 22: break;
                    case 23: break;
                    case 24: break;
                    case 25: break;
                    case 26: break;
                    case 27: break;
                    case 28: break;
                    case 29: break;
                    case 30: break;
                    case 31: break;
                    case 32: break;
                    case 33: break;
                    case 34: break;
                    case 35: break;
                    case 36: break;
                    case 37: break;
                    case 38: break;
                    case 39: break;
                    case 40: break;
                    case 41: break;
                    case 42: break;
                    case 43: break;
                    case 44: break;
                    case 45: break;
                    case 46: break;
                    case 47: break;
                    case 1: _stageBounds = (Ixtarex.Engine.UI.Flash.Geom.Rectangle)value; break;
                    case 2: _blocker = (Ixtarex.Engine.UI.Sprites.RectangleSprite)value; break;
                    case 3: _countDownTime = (System.TimeSpan)value; break;
                    case 4: _caledarItemListView = (Ixtarex.Engine.UI.Controls.ScrollingList)value; break;
                    case 5: _calendarsList = (List<global::UserInterface.Menus.LoginBonus.CalendarData>)value; break;
                    case 6: _calendarsToggleGroup = (UserInterface.Widgets.ToggleGroup)value; break;
                    case 7: _calendarsTabBarContainer = (Ixtarex.Engine.UI.Controls.ContainerControl)value; break;
                    case 8: _tabBarLayout = (Ixtarex.Engine.UI.Layout.HorizontalLayout)value; break;
                    case 9: _currentCalendarIndex = (int)value; break;
                    case 10: _3dCharHolder = (Ixtarex.Engine.UI.Flash.Media.WorldDisplay)value; break;
                    case 11: _3dChar = (Ixtarex.Engine.UI.VFX.VFX)value; break;
                    case 12: _buttonGlowAnim = (Ixtarex.Engine.UI.Animation.Tween)value; break;
                    case 13: displayPlayerProgression = (List<Game.Components.PlayerProfile.GameRewardCalendarComponent.PlayerCalendarProgression>)value; break;
                    case 14: _notificationName = (string)value; break;
                    case 15: _calendarFadeInOut = (Ixtarex.Engine.UI.Animation.Tween)value; break;
                    case 16: IAPItemData = (Game.Components.CRM.GameItemData)value; break;
                    case 17: _premiumButtonGlowAnim = (Ixtarex.Engine.UI.Animation.Tween)value; break;
                    case 18: _isRebuyAlreadyShown = (bool)value; break;
                    case 19: _profile = (Game.Components.PlayerProfile.PlayerProfileComponent)value; break;
                    case 20: _rewards = (Game.Components.PlayerProfile.GameRewardCalendarComponent)value; break;
                    default: throw new global::Ixtarex.Aspects.FastAccessException(token);
                }
            }
            ///<summary>Returns field value for a key. Level duplicates class hierarchy level. Will throw <see cref="Ixtarex.Aspects.FastAccessException"/> if field does not exist</summary>
            object global::Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
            {
                object value;
                // Same level forwarding as SetFastValue: only level 0 is answered here, and higher
                // levels go to the base class with level minus one.
                if (level != 0) { value = base.GetFastValueAtLevel(token, level - 1); return value; }
                // Value-type fields such as _countDownTime, _currentCalendarIndex and
                // _isRebuyAlreadyShown come back boxed. Tokens 21 to 47 run the child-lookup
                // getters, so they return null when the template lacks the named child.
                switch (token)
                {
                    case 1: value = _stageBounds; break;
                    case 2: value = _blocker; break;
                    case 3: value = _countDownTime; break;
                    case 4: value = _caledarItemListView; break;
                    case 5: value = _calendarsList; break;
                    case 6: value = _calendarsToggleGroup; break;
                    case 7: value = _calendarsTabBarContainer; break;
                    case 8: value = _tabBarLayout; break;
                    case 9: value = _currentCalendarIndex; break;
                    case 10: value = _3dCharHolder; break;
                    case 11: value = _3dChar; break;
                    case 12: value = _buttonGlowAnim; break;
                    case 13: value = displayPlayerProgression; break;
                    case 14: value = _notificationName; break;
                    case 15: value = _calendarFadeInOut; break;
                    case 16: value = IAPItemData; break;
                    case 17: value = _premiumButtonGlowAnim; break;
                    case 18: value = _isRebuyAlreadyShown; break;
                    case 19: value = _profile; break;
                    case 20: value = _rewards; break;
                    case 21: value = this._mainContainer; break;
                    case 22: value = this._window; break;
                    case 23: value = this._leftPanel; break;
                    case 24: value = this._rightPanel; break;
                    case 25: value = this._calendarHintsLabel; break;
                    case 26: value = this._claimButton; break;
                    case 27: value = this._btnBgGlow; break;
                    case 28: value = this._eventBitmap; break;
                    case 29: value = this._countDownContainer; break;
                    case 30: value = this._countDownValue; break;
                    case 31: value = this._countDownTitle; break;
                    case 32: value = this._promotedBpContainer; break;
                    case 33: value = this._firstPromotedBp; break;
                    case 34: value = this._secondPromotedBp; break;
                    case 35: value = this._promotedBpHintLabel; break;
                    case 36: value = this._promotedBpCarLongNameLabel; break;
                    case 37: value = this._completedContainer; break;
                    case 38: value = this._premiumLeftPanel; break;
                    case 39: value = this._claimPremiumButton; break;
                    case 40: value = this._premiumButtonGlowImg; break;
                    case 41: value = this._premiumCalendarBg; break;
                    case 42: value = this._premiumImg; break;
                    case 43: value = this._premiumTitle; break;
                    case 44: value = this._premiumSubTitle; break;
                    case 45: value = this._premiumCountDownContainer; break;
                    case 46: value = this._premiumCountDownValue; break;
                    case 47: value = this._premiumRemainingDays; break;
                    default: throw new global::Ixtarex.Aspects.FastAccessException(token);
                }
                return value;
            }

            /// <summary>
            /// Synchronized on a static method locks on the type, so two threads cannot both see a
            /// null map and build it twice.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            protected static int GetLoginBonusMenuFastToken(global::Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
            {
                // The map is built lazily on the first call and then shared by all instances. Its
                // capacity of 47 matches the 47 entries, one per field or GUI property, numbered
                // in the same order as the switch cases in SetFastValue and GetFastValue.
                if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int>(47)
                {
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_stageBounds")] = 1,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_blocker")] = 2,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_countDownTime")] = 3,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_caledarItemListView")] = 4,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_calendarsList")] = 5,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_calendarsToggleGroup")] = 6,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_calendarsTabBarContainer")] = 7,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_tabBarLayout")] = 8,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_currentCalendarIndex")] = 9,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_3dCharHolder")] = 10,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_3dChar")] = 11,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_buttonGlowAnim")] = 12,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "displayPlayerProgression")] = 13,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_notificationName")] = 14,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_calendarFadeInOut")] = 15,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "IAPItemData")] = 16,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumButtonGlowAnim")] = 17,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_isRebuyAlreadyShown")] = 18,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_profile")] = 19,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_rewards")] = 20,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_mainContainer")] = 21,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_window")] = 22,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_leftPanel")] = 23,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_rightPanel")] = 24,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_calendarHintsLabel")] = 25,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_claimButton")] = 26,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_btnBgGlow")] = 27,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_eventBitmap")] = 28,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_countDownContainer")] = 29,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_countDownValue")] = 30,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_countDownTitle")] = 31,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_promotedBpContainer")] = 32,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_firstPromotedBp")] = 33,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_secondPromotedBp")] = 34,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_promotedBpHintLabel")] = 35,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_promotedBpCarLongNameLabel")] = 36,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_completedContainer")] = 37,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumLeftPanel")] = 38,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_claimPremiumButton")] = 39,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumButtonGlowImg")] = 40,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumCalendarBg")] = 41,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumImg")] = 42,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumTitle")] = 43,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumSubTitle")] = 44,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumCountDownContainer")] = 45,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumCountDownValue")] = 46,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.LoginBonus.LoginBonusMenu", "_premiumRemainingDays")] = 47,
                };
                int token;
                // A key this class does not own is looked up in MenuBase one level higher. For a
                // key it does own, the level is packed into bit 24 and above. For example,
                // _currentCalendarIndex (9) at level 2 gives 9 | (2 << 24) = 33554441, and the low
                // bits still hold 9 because every local token is at most 47.
                if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                    token = UserInterface.Controls.MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
                else token |= (level << 24);
                return token;
            }

            #region GUI elements
            /// <summary>
            /// Every GUI property below walks the display tree by child name on each access, with
            /// no caching. The chain runs MainContainer, then TopBarWindow, then the window
            /// content, then LeftPanel, RightPanel or PremiumLeftPanel, then deeper children. A
            /// missing child or a child of another type yields null through the "as" casts, and the
            /// next step in the chain then fails.
            /// </summary>
            private global::Ixtarex.Engine.UI.Controls.ContainerControl _mainContainer
            {
                get { return (this.GetChildByName("MainContainer") as global::Ixtarex.Engine.UI.Controls.ContainerControl); }
            }

            private global::UserInterface.Widgets.FlatGrey.TopBarWindow _window
            {
                get { return ((this._mainContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("TopBarWindow") as global::UserInterface.Widgets.FlatGrey.TopBarWindow); }
            }

            private global::Ixtarex.Engine.UI.Controls.ContainerControl _leftPanel
            {
                get { return ((this._window.content as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("LeftPanel") as global::Ixtarex.Engine.UI.Controls.ContainerControl); }
            }

            private global::Ixtarex.Engine.UI.Controls.ContainerControl _rightPanel
            {
                get { return ((this._window.content as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("RightPanel") as global::Ixtarex.Engine.UI.Controls.ContainerControl); }
            }

            private global::UserInterface.Controls.TextBase _calendarHintsLabel
            {
                get { return ((this._rightPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CalendarHintsLabel") as global::UserInterface.Controls.TextBase); }
            }
            
            /// <summary>
            /// LeftPanel and PremiumLeftPanel each hold children with the same names, such as
            /// "ClaimButton", "ButtonGlowImg" and "CountDownContainer". The parent used in each
            /// getter is what tells the standard controls from the premium ones.
            /// </summary>
            private global::UserInterface.Popups.IAPBundlePopup.Component.IAPButton _claimButton
            {
                get { return ((this._leftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("ClaimButton") as global::UserInterface.Popups.IAPBundlePopup.Component.IAPButton); }
            }
            
            private global::UserInterface.Controls.BitmapBase _btnBgGlow
            {
                get { return ((this._leftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("ButtonGlowImg") as UserInterface.Controls.BitmapBase); }
            }
            
            private global::UserInterface.Controls.BitmapBase _eventBitmap
            {
                get { return ((this._leftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CustomCalendarBitmap") as global::UserInterface.Controls.BitmapBase); }
            }

            private global::Ixtarex.Engine.UI.Controls.ContainerControl _countDownContainer
            {
                get { return ((this._leftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CountDownContainer") as global::Ixtarex.Engine.UI.Controls.ContainerControl); }
            }
            
            private global::UserInterface.Widgets.TextWithIcon _countDownValue
            {
                get { return ((this._countDownContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CountDownValue") as global::UserInterface.Widgets.TextWithIcon); }
            }
            
            private global::UserInterface.Controls.TextBase _countDownTitle
            {
                get { return ((this._countDownContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CountDownTitle") as global::UserInterface.Controls.TextBase); }
            }
            
            private global::Ixtarex.Engine.UI.Controls.ContainerControl _promotedBpContainer
            {
                get { return ((this._leftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("PromotedBluePrintContainer") as global::Ixtarex.Engine.UI.Controls.ContainerControl); }
            }
            
            private global::UserInterface.Components.Generic.MediumBlueprint _firstPromotedBp
            {
                get { return ((this._promotedBpContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("MediumBlueprint1") as UserInterface.Components.Generic.MediumBlueprint); }
            }
            
            private global::UserInterface.Components.Generic.MediumBlueprint _secondPromotedBp
            {
                get { return ((this._promotedBpContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("MediumBlueprint2") as UserInterface.Components.Generic.MediumBlueprint); }
            }
            
            private global::UserInterface.Controls.TextBase _promotedBpHintLabel
            {
                get { return ((this._promotedBpContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("HintLabel") as global::UserInterface.Controls.TextBase); }
            }
            
            private global::UserInterface.Controls.TextBase _promotedBpCarLongNameLabel
            {
                get { return ((this._promotedBpContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CarLongNameLabel") as global::UserInterface.Controls.TextBase); }
            }

            private global::Ixtarex.Engine.UI.Controls.ContainerControl _completedContainer
            {
                get { return ((this._rightPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CompletedContainer") as global::Ixtarex.Engine.UI.Controls.ContainerControl); }
            }

            private global::Ixtarex.Engine.UI.Controls.ContainerControl _premiumLeftPanel
            {
                get { return ((this._window.content as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("PremiumLeftPanel") as global::Ixtarex.Engine.UI.Controls.ContainerControl); }
            }

            private global::UserInterface.Popups.IAPBundlePopup.Component.IAPButton _claimPremiumButton
            {
                get { return ((this._premiumLeftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("ClaimButton") as global::UserInterface.Popups.IAPBundlePopup.Component.IAPButton); }
            }

            private global::UserInterface.Controls.BitmapBase _premiumButtonGlowImg
            {
                get { return ((this._premiumLeftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("ButtonGlowImg") as UserInterface.Controls.BitmapBase); }
            }

            /// <summary>
            /// The name lookups are used as they stand: this property resolves the child "Bg",
            /// while _premiumImg below resolves "CalendarBg".
            /// </summary>
            private global::UserInterface.Controls.BitmapBase _premiumCalendarBg
            {
                get { return ((this._premiumLeftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("Bg") as UserInterface.Controls.BitmapBase); }
            }

            private global::UserInterface.Controls.BitmapBase _premiumImg
            {
                get { return ((this._premiumLeftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CalendarBg") as UserInterface.Controls.BitmapBase); }
            }

            private global::UserInterface.Controls.TextBase _premiumTitle
            {
                get { return ((this._premiumLeftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("Title") as global::UserInterface.Controls.TextBase); }
            }

            private global::UserInterface.Controls.TextBase _premiumSubTitle
            {
                get { return ((this._premiumLeftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("SubTitle") as global::UserInterface.Controls.TextBase); }
            }

            private global::Ixtarex.Engine.UI.Controls.ContainerControl _premiumCountDownContainer
            {
                get { return ((this._premiumLeftPanel as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CountDownContainer") as global::Ixtarex.Engine.UI.Controls.ContainerControl); }
            }

            private global::UserInterface.Widgets.TextWithIcon _premiumCountDownValue
            {
                get { return ((this._premiumCountDownContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("CountDownValue") as global::UserInterface.Widgets.TextWithIcon); }
            }

            private global::UserInterface.Controls.TextBase _premiumRemainingDays
            {
                get { return ((this._premiumCountDownContainer as global::Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer).GetChildByName("RemainingDays") as global::UserInterface.Controls.TextBase); }
            }

            private Ixtarex.Engine.UI.Flash.Geom.Rectangle _stageBounds;
            /// <summary>
            /// Starts at zero. Only InitCountdownTimer gives it a real value, and Advance then
            /// subtracts elapsed frame time from it.
            /// </summary>
            private System.TimeSpan _countDownTime = new System.TimeSpan();
            private Ixtarex.Engine.UI.Sprites.RectangleSprite _blocker;
            private Ixtarex.Engine.UI.Controls.ScrollingList _caledarItemListView;
            /// <summary>
            /// One entry per calendar that passed the filters in OnPush. Its index is the tab
            /// index, the list view's data source and the index into displayPlayerProgression.
            /// </summary>
            private List<CalendarData> _calendarsList;
            /// <summary>
            /// Holds one toggle per tab. Selecting a toggle raises onToggleChanged, which
            /// OnToggleChanged handles once OnPush has subscribed.
            /// </summary>
            private UserInterface.Widgets.ToggleGroup _calendarsToggleGroup = new global::UserInterface.Widgets.ToggleGroup(false);
            private const float _itemsSpacing = 10f;
            private const float _itemsVSpacing = 10f;
            private const float _leftPanelCharImgHeight = 595f;
            /// <summary>
            /// Fixed height given to _eventBitmap when it shows a 2D calendar image. Its width then
            /// follows by copying the vertical scale.
            /// </summary>
            private const float _leftPanelImgHeight = 864f;
            private global::Ixtarex.Engine.UI.Controls.ContainerControl _calendarsTabBarContainer;
            private Ixtarex.Engine.UI.Layout.HorizontalLayout _tabBarLayout;
            /// <summary>
            /// Index of the tab now shown. It is used to index _calendarsList and
            /// displayPlayerProgression, and also _rewards.PlayerCalendars in the claim eligibility
            /// checks.
            /// </summary>
            private int _currentCalendarIndex;
            /// <summary>
            /// Holds the optional 3D calendar VFX inside the standard left panel. It is created
            /// once per instance, and OnPop disposes of it.
            /// </summary>
            private global::Ixtarex.Engine.UI.Flash.Media.WorldDisplay _3dCharHolder = new global::Ixtarex.Engine.UI.Flash.Media.WorldDisplay();
            private global::Ixtarex.Engine.UI.VFX.VFX _3dChar;
            private Ixtarex.Engine.UI.Animation.Tween _buttonGlowAnim;
            /// <summary>
            /// Gets one entry for each calendar that OnPush adds to _calendarsList, in the same
            /// order. OnClaim and OnToggleChanged therefore read the calendar ID at
            /// _currentCalendarIndex from here.
            /// </summary>
            private List<Game.Components.PlayerProfile.GameRewardCalendarComponent.PlayerCalendarProgression> displayPlayerProgression = new List<Game.Components.PlayerProfile.GameRewardCalendarComponent.PlayerCalendarProgression>();
            /// <summary>
            /// The child name given to each tab's notification icon in CreateTabButtonState. The
            /// same name is passed to SetIcoVisibility to show or hide that icon.
            /// </summary>
            private string _notificationName = "notificationIco";
            private Ixtarex.Engine.UI.Animation.Tween _calendarFadeInOut;
            /// <summary>
            /// When set by the code that opens this menu, OnPop shows an IAPPopup with this item
            /// after the menu closes.
            /// </summary>
            public GameItemData IAPItemData;
            private Ixtarex.Engine.UI.Animation.Tween _premiumButtonGlowAnim;
            /// <summary>
            /// Keeps PremiumCalendarCompletionAndRebuy to at most one rebuy popup per menu
            /// instance, even when several completed premium calendars are checked.
            /// </summary>
            private bool _isRebuyAlreadyShown = false;
            private Game.Components.PlayerProfile.PlayerProfileComponent _profile;
            private Game.Components.PlayerProfile.GameRewardCalendarComponent _rewards;
            /// <summary>
            /// Static, so it is set from ServerTime.Now when the type is first initialized and is
            /// shared by every instance of the menu.
            /// </summary>
            private static DateTime _loginTime = ServerTime.Now;

            private static global::System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
            #endregion

            #region Menu logic
            /// <summary>
            /// Effective login time for every reward call. It returns the later of the stored value
            /// and ServerTime.Now, so a value moved into the future by NextLoginDay wins until real
            /// server time passes it. For example, if the stored value is an hour old, the current
            /// server time is returned.
            /// </summary>
            private static DateTime LoginTime
            {
                get
                {
                    return _loginTime <= ServerTime.Now ? ServerTime.Now : _loginTime;
                }

                set
                {
                    _loginTime = value;
                }
            }
            
            public LoginBonusMenu()
            {
                IsKeepingBelowVisible = true; // Keeps background menus from hiding
            }

            #region InitFunctions

            protected override void Init()
            {
                // Base initialization runs first so that LocalViewport and the template children
                // exist before they are used.
                base.Init();
                this._stageBounds = LocalViewport;

                // A black full-viewport rectangle at 20% alpha is inserted at child index 0, so it
                // sits behind all menu content and dims whatever is below.
                this._blocker = new RectangleSprite(_stageBounds, Color32.Black, Color32.Black);
                _blocker.Alpha = 0.2f;
                AddChildAt(_blocker, 0);

                // The main container is shrunk and shifted down by the HUD top bar height so the
                // window is laid out only in the area under the top bar.
                _mainContainer.AnchorBounds = new Rectangle(.0f, .0f, _stageBounds.Width, _stageBounds.Height - HUD.HUD.topBarHeight);
                _mainContainer.X = _stageBounds.X;
                _mainContainer.Y = _stageBounds.Y + HUD.HUD.topBarHeight;

                // The window is centred in its parent, and UpdateLayout applies that at once,
                // before the panel bounds are read below.
                this._window.AnchorReference = AnchorReference.Parent;
                this._window.HAnchor = HorizontalAnchor.Center;
                this._window.VAnchor = VerticalAnchor.Center;
                this._window.UpdateLayout();
                this._window.closeButton.onClick += OnClose;

                // The tab bar is clipped by an 80-pixel-high mask 1287 wide at X 177, while the
                // tab container itself is 1308 wide. Both are inserted at index 0, so the
                // container ends up below the mask in child order. AddTab divides the 1308 width
                // evenly among the calendars.
                RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, 1287f, 80f));
                mask.X = 177;
                _rightPanel.AddChildAt(mask, 0);

                _calendarsTabBarContainer = new ContainerControl();
                _calendarsTabBarContainer.AnchorBounds = new Rectangle(0f, 0f, 1308f, 80f);
                _calendarsTabBarContainer.X = 177;
                _calendarsTabBarContainer.Mask = mask;

                _rightPanel.AddChildAt(_calendarsTabBarContainer, 0);
                _tabBarLayout = new HorizontalLayout();
                _tabBarLayout.HSpacing = 5;
                _tabBarLayout.HAnchor = HorizontalAnchor.Left;
                _tabBarLayout.Container = _calendarsTabBarContainer;

                // Grid cells are 165 high with 10-pixel gaps. The cell width of 0.1428 is close to
                // one seventh.
                GridLayout gridLayout = new GridLayout();
                gridLayout.Orientation = GridLayout.GridLayoutOrientation.Horizontal;
                gridLayout.HSpacing = 10f;
                gridLayout.VSpacing = 10f;
                gridLayout.HAnchor = HorizontalAnchor.Left;
                gridLayout.VAnchor = VerticalAnchor.Top;
                gridLayout.CellHeight = 165f;
                gridLayout.CellWidth = 0.1428f;

                // List bounds come from the right panel's anchor bounds. For a panel 1500 by 900,
                // the inner bounds are 1320 by 620, and the outer bounds are 1330 by 740 starting
                // 20 above the list origin. The list mask then starts 160 down and covers the full
                // panel width at the outer height.
                Rectangle innerBounds = new Rectangle(0, 0, _rightPanel.AnchorBounds.Width - 180f, _rightPanel.AnchorBounds.Height - 280f);
                var outerboundsHeight = _rightPanel.AnchorBounds.Height - 160f;
                Rectangle outerBounds = new Rectangle(0f, -20f, _rightPanel.AnchorBounds.Width - 170f, outerboundsHeight);
                RectangleSprite listMask = new RectangleSprite(new Rectangle(0, 160, _rightPanel.AnchorBounds.Width, outerBounds.Height));
                // The mask is made non-interactive so it does not take taps meant for the day
                // cells.
                listMask.MouseChildren = listMask.MouseEnabled = false;
                // The background is kept at alpha 0.0001 and placed at index 0 of the list, behind
                // the cells. The list therefore has a filled area over its whole height without it
                // being visible.
                RectangleSprite listBackground = new RectangleSprite(new Rectangle(0, 0, _rightPanel.AnchorBounds.Width, outerBounds.Height), Color32.Red);
                listBackground.Alpha = 0.0001f;
                _caledarItemListView = new ScrollingList(typeof(CalendarItemView))
                {
                    Layout = gridLayout,
                    InnerBounds = innerBounds,
                    OuterBounds = outerBounds,
                    Mask = listMask
                };
                // The list creates CalendarItemView cells and pulls their content through
                // ItemData. It reports taps through ItemTap.
                _caledarItemListView.ItemData += ItemData;
                _caledarItemListView.ItemTap += ItemTap;
                _caledarItemListView.X = 170;
                _caledarItemListView.Y = 200;
                _rightPanel.AddChild(listMask);
                _caledarItemListView.AddChildAt(listBackground, 0);
                _rightPanel.AddChildAt(_caledarItemListView, 0);

                // Both claim buttons share OnClaim. OnPush and OnToggleChanged decide which one is
                // usable by setting its Interactable flag, and SetCalendarLeftPanel decides which
                // one is visible.
                this._claimButton.SetLabel(Game.Utils.LocStringExtensions.LocString("menu.CLAIM"));
                this._claimButton.onClick += OnClaim;
                this._claimPremiumButton.SetLabel(Game.Utils.LocStringExtensions.LocString("menu.CLAIM"));
                this._claimPremiumButton.onClick += OnClaim;

                _3dCharHolder.MouseChildren = false;
                _3dCharHolder.MouseEnabled = false;
                // The 3D holder ignores mouse input and is inserted into the left panel at the
                // position of _eventBitmap, so a 3D character and the 2D image share the same
                // spot.
                _leftPanel.AddChildAt(_3dCharHolder, _eventBitmap);

                // The glow image fades to alpha 0.1 over 1200 ms and back, endlessly. Only the
                // standard glow starts playing here. The premium tween waits for
                // SetCalendarLeftPanel or a Resume in OnPush.
                _buttonGlowAnim = new Tween(_btnBgGlow, 1200f,
                    new TweenProperties(
                    new { Alpha = 0.1f }, 0f, Sine.EaseInOut));
                _buttonGlowAnim.Loop = true;
                _buttonGlowAnim.Yoyo = true;
                _buttonGlowAnim.Play();

                _premiumButtonGlowAnim = new Tween(_premiumButtonGlowImg, 1200f,
                    new TweenProperties(
                    new { Alpha = 0.1f }, 0f, Sine.EaseInOut));
                _premiumButtonGlowAnim.Loop = true;
                _premiumButtonGlowAnim.Yoyo = true;
            }

            private void ItemTap(object sender, ListViewItemEventArgs e)
            {
                // Tapping the day cell that is selected, meaning claimable today, acts exactly
                // like pressing the claim button.
                CalendarItemView item = e.DisplayItem as CalendarItemView;
                if (item.IsSelected)
                    OnClaim();
            }

            private void ItemData(object sender, ListViewItemEventArgs e)
            {
                // The list asks for each cell's content by index, and the content comes from the
                // current calendar's Days. ItemCount must therefore equal that calendar's
                // Days.Count, which OnPush and OnToggleChanged both set before the list fills.
                CalendarItemView item = e.DisplayItem as CalendarItemView;
                item.SetContent(_calendarsList[_currentCalendarIndex].Days[e.ItemIndex]);
            }
            #endregion

            protected override void OnPop(object sender, EventArgs e)
            {
                // The 3D VFX is unloaded through the menu that loaded it, and the field is
                // cleared. Its holder is then disposed.
                if (_3dChar != null)
                {
                    this.UnloadVFX(ref _3dChar);
                    _3dChar = null;
                }

                _3dCharHolder?.Dispose();

                if (_calendarFadeInOut != null)
                {
                    _calendarFadeInOut.Stop();
                    _calendarFadeInOut = null;
                }

                if (_buttonGlowAnim != null)
                {
                    _buttonGlowAnim.Stop();
                    _buttonGlowAnim = null;
                }

                // Setting ItemCount to zero and removing the list and button handlers stops any
                // further callback into this menu after it is popped.
                _caledarItemListView.ItemCount = 0;
                _caledarItemListView.ItemData -= ItemData;
                _caledarItemListView.ItemTap -= ItemTap;

                _claimButton.onClick -= OnClaim;
                _claimPremiumButton.onClick -= OnClaim;

                // The profile is looked up again from the game world rather than from _profile.
                // CleanupCalendars then receives the same LoginTime that the rest of the menu
                // used.
                var profile = Game.Components.PlayerProfile.ProfileComponentsExtension.GetPlayerProfile(Game.GameDll.World);
                var rewards = profile.GetComponent<GameRewardCalendarComponent>();
                rewards?.CleanupCalendars(LoginTime);

                // Stops Advance from ticking the countdown now that the menu is hidden. The
                // DAILY_LOGIN state change is reported through the null-conditional Interactions.
                NeedsAdvance = false;
                Interactions?.StateChanged(MenusTypes.DAILY_LOGIN
                 , MenuInteractions.MenuStates.Hidden);

                // Base popping finishes first. Only after that are the premium rebuy check and the
                // optional IAP popup shown, so those popups appear once this menu has gone.
                base.OnPop(sender, e);

                PremiumCalendarsCompletionAndRebuy();

                if (IAPItemData != null && Root != null)
                    Root.PopupManager.ShowPopup(new PopupData(typeof(UserInterface.Popups.IAPBundlePopup.IAPPopup), IAPItemData));
            }

            /// <summary>
            /// Called every frame while NeedsAdvance is true, and it sets the flag back each time
            /// to keep ticking.
            /// </summary>
            public override void Advance(ref TimeSpan dt)
            {
                base.Advance(ref dt);
                NeedsAdvance = true;

                // The countdown loses the frame time. For example, 5 s left minus a 16 ms frame
                // leaves 4.984 s. Once it reaches zero or below, the standard countdown title and
                // value are hidden.
                _countDownTime -= dt;
                if (_countDownTime.Ticks <= 0)
                {
                    _countDownValue.Text = "LOG BACK IN FOR YOUR REWARD";
                    _countDownTitle.Visible = _countDownValue.Visible = false;
                }
                else
                    _premiumCountDownValue.Text = _countDownValue.Text = UserInterface.Utilities.TextUtilities.LocalizedFormatTime(_countDownTime);
            }

            protected override void OnPush(object sender, MenuEventArgs e)
            {
                base.OnPush(sender, e);

                // The profile and reward component are kept in _profile and _rewards for the later
                // checks in this menu.
                _profile = ProfileComponentsExtension.GetPlayerProfile(base.Stage.World);
                _rewards = _profile.GetComponent<GameRewardCalendarComponent>();

                // The menu closes straight away when the player has no reward calendar component
                // or it is still locked. OnClose still runs ClaimAll before popping.
                if (_rewards == null || !_rewards.Unlocked)
                {
                    OnClose();
                    return;
                }

                // CheckLogin receives LoginTime before any calendar is read, so the progressions
                // used below are already up to date for this login.
                _rewards?.CheckLogin(LoginTime);

                if (_rewards.PlayerCalendars.Count == 0)
                {
                    OnClose();
                    return;
                }

                // The claim button stays disabled until the eligibility check below decides
                // whether today's reward is available.
                _claimButton.Interactable = false;
                _calendarsList = new List<CalendarData>();
                var calendarTitles = new List<string>();

                // Each player calendar is kept only if it is not expired on the login date, has a
                // row in RewardsCalendar, and has a days table. Skipping on any of these keeps
                // _calendarsList and displayPlayerProgression the same length and in the same
                // order.
                foreach (var calendarProgression in _rewards.PlayerCalendars)
                {
                    if (calendarProgression.IsExpired(LoginTime.Date))
                        continue;

                    var calendar = RewardsCalendar.Table.Where(c => c.CalendarID == calendarProgression.CalendarID).FirstOrDefault();
                    
                    if (calendar == null)
                        continue;

                    var calendarData = new CalendarData();
                    calendarData.Asset3D = calendar.Asset3D;
                    calendarData.CalendarID = calendar.CalendarID;
                    calendarData.Image = calendar.Image;
                    calendarData.Title = calendar.Title;
                    calendarData.Subtitle = calendar.Subtitle;
                    calendarData.TabTitle = calendar.TabName;
                    calendarData.PremiumBG = calendar.Background;
                    calendarData.PromotedBluePrint = calendar.BlueprintID.ToToken();
                    calendarData.IsPremium = _rewards.IsPremiumCalendar(calendar.CalendarID);
                    calendarData.RemainingDays = _rewards.GetRemainingDays(calendar.CalendarID);
                    calendarData.UnlockToken = calendar.UnlockToken;

                    // The progression is added to displayPlayerProgression only after the days
                    // table has been found, so a calendar with no days adds neither a progression
                    // entry nor a tab.
                    var dataTable = RewardCalendarDays.GetCalendarDays(calendarProgression.CalendarID);

                    if (dataTable == null)
                        continue;

                    displayPlayerProgression.Add(calendarProgression);

                    foreach (RewardCalendarDays dayData in dataTable)
                    {
                        // A day is selected when it is the progression's current day and the last
                        // login was on a different date from LoginTime. Days below the current day
                        // are claimed. For example, with Day 3 and a last login yesterday, days 1
                        // and 2 are claimed and day 3 is selected. With a last login today, day 3
                        // is not selected.
                        var selected = (calendarProgression.Day == dayData.Day && calendarProgression.LastLogin.Date != LoginTime.Date);
                        var claimed = calendarProgression.Day > dayData.Day ? true : false;

                        calendarData.Days.Add(new CalendarItemData
                        {
                            TokenData = dayData.Reward.ToToken(),

                            TokenQuantity = _rewards.GetTokenAmountScaled(dayData.Reward.ToToken(), dayData.Amount),
                            DayNumber = dayData.Day,
                            IsClaimed = claimed,
                            IsSelected = selected,
                            IsSpecial = dayData.IsSpecial
                        });
                    }

                    _calendarsList.Add(calendarData);
                    calendarTitles.Add(calendar.TabName.LocString());
                }

                // Eligibility here is read from the first player calendar. The same value drives
                // the visibility of both glow images and whether both claim buttons can be
                // pressed.
                _btnBgGlow.Visible = _claimButton.Interactable = _premiumButtonGlowImg.Visible = _claimPremiumButton.Interactable = _rewards.PlayerCalendars.Count > 0 && _rewards.HasReward(_rewards.PlayerCalendars[0].CalendarID, LoginTime);

                // When a reward is available, both glow images start fully visible and their
                // tweens resume. Otherwise both tweens pause and both glows are set to alpha 0.
                if (_claimButton.Interactable)
                {
                    _premiumButtonGlowImg.Alpha = _btnBgGlow.Alpha = 1f;
                    _buttonGlowAnim.Resume();
                    _premiumButtonGlowAnim.Resume();
                }
                else
                {
                    _buttonGlowAnim.Pause();
                    _btnBgGlow.Alpha = 0f;

                    _premiumButtonGlowAnim.Pause();
                    _premiumButtonGlowImg.Alpha = 0f;
                }

                // The countdown is started from the first player calendar, the same one used for
                // the eligibility check above.
                InitCountdownTimer(_rewards.PlayerCalendars[0].CalendarID);

                // When there is exactly one tab, it is built as a unique tab, with all three
                // states using the selected look.
                for (int i = 0; i < calendarTitles.Count; i++)
                {
                    AddTab(i, calendarTitles[i], calendarTitles.Count == 1);
                }

                var hasNotification = new List<bool>();
                // Each tab's notification icon shows whether the player calendar at the same index
                // has a reward available at LoginTime.
                for (int i = 0; i < _calendarsToggleGroup.Count; i++)
                {
                    hasNotification.Add(_rewards.HasReward(_rewards.PlayerCalendars[i].CalendarID, LoginTime));
                    _calendarsToggleGroup.GetToggleByIndex(i).SetIcoVisibility(this._notificationName, hasNotification[i]);
                }
                // The handler is attached only after all tabs exist, so the toggles added during
                // setup do not run OnToggleChanged.
                _calendarsToggleGroup.onToggleChanged += OnToggleChanged;

                // The first calendar is shown by default: the list gets its day count, and the
                // left panel and hint label are set from it.
                _currentCalendarIndex = 0;
                _caledarItemListView.ItemCount = _calendarsList[0].Days.Count;
                SetCalendarLeftPanel(0);

                _calendarHintsLabel.Text = _calendarsList[0].Title.LocString();

                // If the first tab has no reward but another tab does, the first tab with a reward
                // is selected instead. FindIndex returns -1 when no tab has one, and then nothing
                // changes.
                if (!hasNotification[0] && hasNotification.FindIndex(c => c) != -1)
                    _calendarsToggleGroup.SelectToggle(hasNotification.FindIndex(c => c), true);

                // The completed overlay is set for the calendar now shown before the menu reports
                // itself as shown.
                CheckCalendarCompletion(_rewards);

                Interactions.StateChanged(MenusTypes.DAILY_LOGIN
                    , MenuInteractions.MenuStates.Shown);
            }

            /// <summary>
            /// Refreshes every tab's notification icon and, when goToNextTab is set, moves on to
            /// the next tab that still has a reward. OnClaim calls it after a successful claim.
            /// </summary>
            private void UpdateTabsNotifications(bool goToNextTab = false)
            {
                Game.Components.PlayerProfile.PlayerProfileComponent profile = ProfileComponentsExtension.GetPlayerProfile(base.Stage.World);
                Game.Components.PlayerProfile.GameRewardCalendarComponent calendars = profile?.GetComponent<GameRewardCalendarComponent>();

                var hasNotification = new List<bool>();
                for (int i = 0; i < _calendarsToggleGroup.Count; i++)
                {
                    hasNotification.Add(calendars.HasReward(calendars.PlayerCalendars[i].CalendarID, LoginTime));
                    _calendarsToggleGroup.GetToggleByIndex(i).SetIcoVisibility(this._notificationName, hasNotification[i]);
                }

                if (goToNextTab)
                {
                    int newCalendarIndex = -1;
                    // The search runs from the current tab to the last tab, then wraps from the
                    // first tab up to the one before the current. For example, with four tabs,
                    // current index 2 and a reward only at index 0, indices 2 and 3 fail and the
                    // wrap finds 0.
                    for (int i = this._currentCalendarIndex; i < hasNotification.Count; i++)
                    {
                        if (hasNotification[i])
                        {
                            newCalendarIndex = i;
                            break;
                        }
                    }

                    if (newCalendarIndex == -1)
                    {
                        for (int i = 0; i < this._currentCalendarIndex; i++)
                        {
                            if (hasNotification[i])
                            {
                                newCalendarIndex = i;
                                break;
                            }
                        }
                    }

                    // The calendar just claimed is checked for premium completion before moving
                    // on, so a rebuy popup can appear as soon as its last day is claimed.
                    PremiumCalendarCompletionAndRebuy(_calendarsList[_currentCalendarIndex]);  
                    // With a target tab, the list fades to transparent over 300 ms and
                    // OnFadeCompleted receives the index. With no tab left to claim, the menu
                    // closes through OnClose.
                    if (newCalendarIndex != -1)
                        _calendarFadeInOut = Tween.To(_caledarItemListView, 300f,
                          new TweenProperties(
                          new { Alpha = 0 }, 1300f, Sine.EaseInOut)
                          { OnComplete = OnFadeCompleted, OnCompleteParam = newCalendarIndex });
                    else
                        OnClose();
                }
            }

            private void OnFadeCompleted(object calendarIndex)
            {
                // The tween passes its parameter as an object, so the index is unboxed here.
                // Selecting the toggle then leads into OnToggleChanged.
                _calendarsToggleGroup.SelectToggle((int)calendarIndex, true);
            }

            private void SetCalendarLeftPanel(int calendarIndex)
            {   
                // Premium calendars show the premium panel, hide the standard one and swap which
                // glow tween runs. The subtitle is formatted with the calendar's day count, and
                // the remaining-days text with RemainingDays.
                if (_calendarsList[calendarIndex].IsPremium)
                {
                    _premiumLeftPanel.Visible = true;
                    _leftPanel.Visible = false;
                    _premiumButtonGlowAnim.Play();
                    _buttonGlowAnim.Pause();
                    _premiumCalendarBg.Img = _calendarsList[calendarIndex].PremiumBG;
                    _premiumImg.Img = _calendarsList[calendarIndex].Image;
                    _premiumTitle.Text = _calendarsList[calendarIndex].TabTitle.LocString().ToLocalUpper();
                    _premiumSubTitle.Text = _calendarsList[calendarIndex].Subtitle.LocString(_calendarsList[calendarIndex].Days.Count).ToLocalUpper();
                    _premiumRemainingDays.Text = "menu.REMAINING_DAYS".LocString(_calendarsList[calendarIndex].RemainingDays);
                }
                else
                {
                    _premiumLeftPanel.Visible = false;
                    _leftPanel.Visible = true;
                    _premiumButtonGlowAnim.Pause();
                    _buttonGlowAnim.Play();
                    // The same car is set on both blueprint widgets. The blueprint container is
                    // shown only when the calendar has a promoted blueprint token.
                    Token promotedBluePrint = _calendarsList[calendarIndex].PromotedBluePrint;
                    if (promotedBluePrint != null)
                    {
                        Car car = promotedBluePrint.ToCarBP();
                        _firstPromotedBp.SetContent(car);
                        _secondPromotedBp.SetContent(car);
                        _promotedBpCarLongNameLabel.Text = car.LongName.LocString().ToLocalUpper();
                    }
                    _promotedBpContainer.Visible = promotedBluePrint != null;

                    // A calendar with a 3D asset loads it as a VFX placed 60 to the right and 10
                    // below the countdown container. It loops, is drawn at a fixed scale and hides
                    // the 2D image.
                    if (!string.IsNullOrEmpty(_calendarsList[calendarIndex].Asset3D))
                    {
                        Vector2 localCountdownCointainer = new Vector2(_countDownContainer.X, _countDownContainer.Y);
                        Vector2 globalCountdownCointainer = (Root.Stage as DisplayObject).LocalToGlobal(localCountdownCointainer);

                        _3dChar = this.LoadVFX(_calendarsList[calendarIndex].Asset3D, VFXManager.ReleaseMode.Unload);
                        // If the VFX cannot be loaded, the fallback tutorial character image is
                        // shown instead, and the method returns before any 3D setup.
                        if (_3dChar == null)
                        {
                            _eventBitmap.Img = UserInterface.Assets.tutorial.menuchar_gwen;
                            _eventBitmap.Visible = true;

                            return;
                        }
                        _3dChar.X = _countDownContainer.X + 60;
                       _3dChar.Y = _countDownContainer.Y + 10;

                        _3dChar.Loop = true;
                        float scale = 0.5972222f;
                        _3dChar.ScaleX = _3dChar.ScaleY= scale;
                        _3dCharHolder.AddChild(_3dChar);

                        _eventBitmap.Visible = false;
                    }
                    else
                    {
                        // A calendar without a 3D asset first unloads any earlier VFX. It then
                        // shows its own image, or the fallback tutorial image when no image is
                        // named.
                        if (_3dChar != null)
                        {
                            this.UnloadVFX(ref _3dChar);
                            _3dChar = null;
                        }
                        _eventBitmap.Img = !string.IsNullOrEmpty(_calendarsList[calendarIndex].Image) ? _calendarsList[calendarIndex].Image : UserInterface.Assets.tutorial.menuchar_gwen;
                        // If the named image produced no bitmap data, the fallback image replaces
                        // it.
                        if (_eventBitmap.Bitmap.BitmapData == null)
                            _eventBitmap.Img = UserInterface.Assets.tutorial.menuchar_gwen;
                        // The height is fixed to _leftPanelImgHeight and the vertical scale is
                        // copied to the horizontal one, which keeps the image's aspect ratio.
                        _eventBitmap.Height = _leftPanelImgHeight;
                        _eventBitmap.ScaleX = _eventBitmap.ScaleY;
                        _eventBitmap.Visible = true;
                    }
                }
            }

            private void InitCountdownTimer(string calendarID)
            {
                var profile = ProfileComponentsExtension.GetPlayerProfile(base.Stage.World);
                var rewards = profile?.GetComponent<GameRewardCalendarComponent>();
                if (rewards == null)
                {
                }
                else
                {
                    // The time to the calendar's next reward decides whether the countdown runs.
                    // Zero or more shows the countdown and enables Advance, and a zero value hides
                    // on the next tick. A negative value hides it and stops ticking.
                    _countDownTime = rewards.TimeToNextReward(calendarID, LoginTime);
                    if (_countDownTime.Ticks >= 0)
                    {
                        this._countDownValue.Text = UserInterface.Utilities.TextUtilities.LocalizedFormatTime(_countDownTime);
                        _countDownTitle.Visible = _countDownValue.Visible = true;

                        NeedsAdvance = true;
                    }
                    else
                    {
                        _countDownTitle.Visible = _countDownValue.Visible = false;

                        _countDownValue.Text = "LOG BACK IN FOR YOUR REWARD";
                        NeedsAdvance = false;
                    }
                }
            }

            private void OnToggleChanged(int index)
            {
                // A fade still running from UpdateTabsNotifications is stopped, so its completion
                // callback cannot select a tab a second time.
                if (this._calendarFadeInOut != null && this._calendarFadeInOut.IsRunning())
                {
                    this._calendarFadeInOut.Stop();
                    this._calendarFadeInOut = null;
                }

                // The current 3D character is unloaded before the panel is rebuilt.
                // SetCalendarLeftPanel loads a new one if the new calendar has a 3D asset.
                if (this._3dChar != null)
                {
                    this.UnloadVFX(ref this._3dChar);
                    this._3dChar = null;
                }

                // The list is hidden while its item count, the panel and the labels change, then
                // faded back in over 600 ms at the end.
                _caledarItemListView.Alpha = 0f;
                _currentCalendarIndex = index;
                // The completion check runs before ItemCount is set, so any IsClaimed reset is
                // already in the data when the cells refill.
                CheckCalendarCompletion(_rewards);
                _caledarItemListView.ItemCount = _calendarsList[_currentCalendarIndex].Days.Count;
                
                // Eligibility is recomputed for the newly selected index, with the same glow and
                // button handling as in OnPush.
                _btnBgGlow.Visible = _claimButton.Interactable = _premiumButtonGlowImg.Visible = _claimPremiumButton.Interactable = _rewards.PlayerCalendars.Count > 0 && _rewards.HasReward(_rewards.PlayerCalendars[_currentCalendarIndex].CalendarID, LoginTime);
                if (_claimButton.Interactable)
                {
                    _premiumButtonGlowImg.Alpha = _btnBgGlow.Alpha = 1f;
                    _buttonGlowAnim.Resume();
                    _premiumButtonGlowAnim.Resume();
                }
                else
                {
                    _buttonGlowAnim.Pause();
                    _btnBgGlow.Alpha = 0f;

                    _premiumButtonGlowAnim.Pause();
                    _premiumButtonGlowImg.Alpha = 0f;
                }
                // The countdown uses the progression at the same index as _calendarsList, because
                // the two lists are filled together in OnPush.
                InitCountdownTimer(displayPlayerProgression[_currentCalendarIndex].CalendarID);
                SetCalendarLeftPanel(_currentCalendarIndex);
                 
                _calendarHintsLabel.Text = _calendarsList[_currentCalendarIndex].Title.LocString();

                _calendarFadeInOut = Tween.To(_caledarItemListView, 600f,
                         new TweenProperties(
                         new { Alpha = 1 }, 0f, Sine.EaseInOut));
            }

            private void CheckCalendarCompletion(GameRewardCalendarComponent rewards)
            {
                // A completed calendar shows the completed overlay, and all of its days have
                // IsClaimed cleared in the shared CalendarData. The cells drawn under the overlay
                // then show no claimed mark.
                _completedContainer.Visible = rewards.IsCompleted(_calendarsList[_currentCalendarIndex].CalendarID);
                if (_completedContainer.Visible)
                {
                    foreach (var item in _calendarsList[_currentCalendarIndex].Days)
                    {
                        item.IsClaimed = false;
                    }
                }
            }

            private void PremiumCalendarsCompletionAndRebuy()
            {
                // The calendar list is null when OnPush closed the menu before building it, so
                // there is nothing to check.
                if (_calendarsList != null)
                {
                    foreach (CalendarData item in _calendarsList)
                    {
                        PremiumCalendarCompletionAndRebuy(item);
                    }
                }
            }

            private void PremiumCalendarCompletionAndRebuy(CalendarData item)
            {
                // A rebuy popup is shown only for a premium calendar that is completed, and only
                // if no rebuy popup was shown yet by this menu. A non-completed calendar is only
                // logged.
                if (item.IsPremium)
                {
                    if (_rewards.IsCompleted(item.CalendarID) && !_isRebuyAlreadyShown)
                    {
                        // The first active IAP store component in the world is used, and it must
                        // have a non-empty PremiumBundle. A missing component or an empty bundle
                        // is logged as an error and no popup is shown.
                        GameIapStoreComponent gameIap = base.Stage.World.EnumerateActiveComponents<GameIapStoreComponent>(ComponentGroupOptions.Default).FirstOrDefault();
                        if (gameIap != null)
                        { 
                            if (gameIap?.PremiumBundle != null && gameIap?.PremiumBundle.Count != 0)
                            {
                                // The flag is set before the popup is shown, so any later premium
                                // calendar checked by the same menu adds no second popup.
                                _isRebuyAlreadyShown = true;
                                PopupData popupData = new PopupData(typeof(PremiumPassRebuyBasePopup), null);
                                // The popup receives the token whose ID matches the calendar's
                                // unlock token, or null if none matches. It is marked as no longer
                                // on offer, and it cannot be closed with the back button.
                                popupData.Data = new PremiumPassRebuyBasePopupArgs()
                                {
                                    CalendarToken = Tokens.Table.Where(t => t.ID == item.UnlockToken).FirstOrDefault(),
                                    OfferStillAvailable = false

                                };
                                popupData.HasTemplate = true;
                                popupData.closeOnBackButton = false;
                                Root.PopupManager.ShowPopup(popupData) ;
                            }
                            else
                            {
                                Ixtarex.Log.Error("GameIapStoreComponent Rebuy is not found", "UI");
                            }
                        }
                        else
                        {
                            Ixtarex.Log.Error("GameIapStoreComponent is not found", "UI");
                        }
                    }
                    else
                    {
                        Log.Info("The Calendar " + item.CalendarID + " isnt finished", "UI");
                    }
                }
            }

            private void AddTab(int i, string calendarName, bool isUnique)
            {
                // Each tab gets an equal share of the tab bar width. For example, 1308 / 3
                // calendars gives 436 per tab.
                var tempTabButton = isUnique ? CreateUniqueTabButton(_calendarsTabBarContainer.AnchorBounds.Width / _calendarsList.Count, _calendarsTabBarContainer.AnchorBounds.Height, calendarName)
                    : CreateTabButton(_calendarsTabBarContainer.AnchorBounds.Width / _calendarsList.Count, _calendarsTabBarContainer.AnchorBounds.Height, calendarName);

                // The toggle index follows the order of the calls, so tab i matches
                // _calendarsList[i]. The layout is recomputed after each tab is added.
                _calendarsToggleGroup.AddToggle(tempTabButton);
                _calendarsTabBarContainer.AddChild(tempTabButton);

                _tabBarLayout.UpdateLayout();
            }

            private void OnClaim()
            {
                // The reward is unlocked only when the current index has a progression entry and
                // the stage has a world.
                if (displayPlayerProgression != null && _currentCalendarIndex < displayPlayerProgression.Count)
                {
                    Ixtarex.Engine.World world = base.Stage.World;
                    if (world == null)  
                    {
                    }
                    else
                    {
                        var profile = ProfileComponentsExtension.GetPlayerProfile(world);
                        var comp = profile?.GetComponent<GameRewardCalendarComponent>();
                        comp?.UnlockReward(displayPlayerProgression[_currentCalendarIndex].CalendarID, LoginTime);
                    }
                }
                // Only the standard claim button and its glow are disabled here, whichever panel
                // is showing.
                _btnBgGlow.Visible = _claimButton.Interactable = false;
                _buttonGlowAnim.Pause();
                _btnBgGlow.Alpha = 0f;

                // The selected day is the one that can be claimed today. If there is none, nothing
                // is refreshed and no tab change happens.
                var selected = _calendarsList[_currentCalendarIndex].Days.Where(item => item.IsSelected).FirstOrDefault();
                if (selected == null)
                {
                }
                else
                {
                    // The day's flags are changed in the shared data, and the list is refreshed to
                    // redraw the cells. The countdown then restarts for the next reward, and
                    // UpdateTabsNotifications moves to the next tab or closes the menu.
                    selected.IsSelected = false;
                    selected.IsClaimed = true;

                    _caledarItemListView.RefreshItems();
                    InitCountdownTimer(displayPlayerProgression[_currentCalendarIndex].CalendarID);

                    UpdateTabsNotifications(true);
                }
            }

            public override void OnBackKeyPress()
            {
                // Pending rewards are claimed before the base back-key handling runs.
                ClaimAll();
                base.OnBackKeyPress();
            }

            private void OnClose()
            {
                // Every way this menu closes itself runs through here, so rewards are claimed
                // before the menu stack is popped.
                ClaimAll();
                this.MenuStack.Pop();
            }

            private void ClaimAll()
            {
                var world = base.Stage.World;
                if (world == null)
                {
                }
                else
                {
                    var profile = ProfileComponentsExtension.GetPlayerProfile(world);
                    var comp = profile?.GetComponent<GameRewardCalendarComponent>();
                    // All rewards are claimed at LoginTime. Nothing happens without a world, a
                    // profile or a calendar component.
                    comp?.ClaimAllRewards(LoginTime);
                }
            }

            private void ShowCelebrationVFX()
            {
                // The celebration effect gets its own world display inside the right panel. The
                // claim VFX is centred on that panel and played from time 0 at normal speed.
                WorldDisplay world = new WorldDisplay();
                _rightPanel.AddChild(world);


                Ixtarex.Engine.UI.VFX.VFX vfx = this.LoadVFX("3d/VFX/ui/UI_claim.tx");
                vfx.X = _rightPanel.Width * 0.5f;
                vfx.Y = _rightPanel.Height * 0.5f;
                vfx.NeedsAdvance = true;
                vfx.AnimatorComponent.TimeScale = 1;
                vfx.AnimatorComponent.Time = 0;


                world.AddChild(vfx);
            }

            #region Helper Functions

            /// <summary>
            /// Used when there is only one calendar. The active, inactive and permanent states are
            /// all built with the selected art, a height of 200 and no notification icon, so the
            /// single tab always looks selected.
            /// </summary>
            private Toggle CreateUniqueTabButton(float width, float height, string name)
            {
                var inactiveState = CreateTabButtonState(width, 200f, name, 0x2E4765u, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_selected, false, true);
                var activeState = CreateTabButtonState(width, 200f, name, 0x2E4765u, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_selected, false, true);
                var permanentState = CreateTabButtonState(width, 200f, name, 0x2E4765u, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_selected, false, true);

                Toggle toggle = new Toggle(width, height, activeState, inactiveState, permanentState, permanentState);
                toggle.MouseChildren = false;
                toggle.Name = "CalendarUniqueTab";

                return toggle;
            }

            /// <summary>
            /// Inactive tabs use the not-selected art and carry a notification icon, and the
            /// permanent state is the same look tinted as pressed. The active state uses the
            /// selected art at height 200, with no notification icon.
            /// </summary>
            private Toggle CreateTabButton(float width, float height, string name)
            {
                var inactiveState = CreateTabButtonState(width, height, name, 0x61ACE1u, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_notselected);
                var activeState = CreateTabButtonState(width, 200f, name, 0x2E4765u, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_selected, false, true);
                var permanentState = CreateTabButtonState(width, height, name, 0x61ACE1u, "Menus/assets/png/" + UserInterface.Assets.common.tab_top_notselected, true);

                Toggle toggle = new Toggle(width, height, activeState, inactiveState, permanentState, permanentState);
                toggle.MouseChildren = false;
                toggle.Name = "CalendarTab";

                return toggle;
            }

            private ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, bool pressed = false, bool selected = false)
            {
                ContainerControl container = new ContainerControl();
                container.AnchorBounds = new Rectangle(0, 0, width, height);

                NineSliceSprite background;
                // Selected backgrounds are 50 wider and shifted 50 left, and other backgrounds 20
                // wider and shifted 20 left. Each tab's art therefore reaches under its neighbour
                // to the left. The nine-slice insets match these widths.
                if (selected)
                {
                    background = new NineSliceSprite(bgImg, width + 50f, height, 0, 50f, 0, 50f);
                    background.X = -50f;
                }
                else
                {
                    background = new NineSliceSprite(bgImg, width + 20f, height, 0, 20f, 0, 20f);
                    background.X = -20f;
                }
                
                container.AddChild(background);
                background.MouseEnabled = background.MouseChildren = false;
                if (pressed)
                {
                    Colorize.Tint(background, 0, 20);
                }

                // Selected states have no icon and leave the tab width minus 35 for text. Other
                // states reserve room for the icon instead.
                float availableTextSpace = width - 35f;

                // The icon is named _notificationName so that SetIcoVisibility can show or hide it
                // by name. For an 80-high, 436-wide tab, it is scaled to 70 high with its aspect
                // kept. If it is then 70 wide, it sits at X 341 and leaves 346 for text.
                if (!selected)
                {
                    var progressStatus = new BitmapBase();
                    progressStatus.Name = this._notificationName;
                    progressStatus.Img = "Menus/assets/png/" + UserInterface.Assets.common.notification_new;
                    progressStatus.Height = height - 10f;
                    progressStatus.ScaleX = progressStatus.ScaleY;
                    progressStatus.X = width - progressStatus.Width - 25f;
                    progressStatus.Y = 5f;
                    container.AddChild(progressStatus);
                    availableTextSpace = width - 20f - progressStatus.Width;
                }


                // A single-line, upper-cased label starts 20 in, is centred vertically and takes
                // its height from the tab bar container. That container must therefore exist
                // before tabs are built, which Init ensures.
                Textfield text_label = new Textfield();
                text_label.FontName = "Raleway_SemiBoldItalic";
                text_label.TextColor = textColor;
                text_label.X = 20f;
                text_label.Align = TextFormatAlign.Left;
                text_label.VAlign = TextFormatVAlign.Center;
                text_label.AntiSpillType = AntiSpillType.None | AntiSpillType.None;
                text_label.FontSize = 35;
                text_label.Width = availableTextSpace;
                text_label.Height = _calendarsTabBarContainer.AnchorBounds.Height;
                text_label.Text = text.ToLocalUpper();
                text_label.Multiline = false;
                container.AddChild(text_label);

                return container;
            }

            #endregion
            #endregion

            #region debug

            /// <summary>
            /// Debug command that moves the effective login time forward by one day. LoginTime is
            /// read first, so the added day starts from the later of the stored value and the
            /// current server time, and repeated calls stack.
            /// </summary>
            [Debug("Debug")]
            public static void NextLoginDay()
            {
                LoginTime += new TimeSpan(1, 0, 0, 0);
            }
            #endregion

        }
    }
    #endregion Actual Code
}
