/*
 * Maps names of HUD members to integer tokens through a static dictionary that is built once and
 * shared by every HUD instance. The file also declares the currency enum HUD uses. GetHUDFastToken
 * is HUD's link in a chain of lookups. It answers for names declared on HUD and hands every other
 * name to TycoonHUDBase.GetFastTokenAtLevel, which carries the search further up. Callers pass the
 * level they start at. The token they receive holds both the member's index and the level at which
 * it was found, so the same name yields different tokens from different starting levels.
 */
using Game;
using Game.Data;
using Game.Social;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Components.Menus;
using UserInterface.Drawing;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using UserInterface.Widgets;
using System.Collections.Generic;
using UserInterface.Bridges;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Popups;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components.Gameplay.Buildings;
using static UserInterface.Menus.HUD.HUD;
using Game.Components;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using UserInterface.Components.Firebase;
using Component = Ixtarex.Engine.Component;
using Game.Components.Gameplay.Buildings.Orders.Generic;

namespace UserInterface.Menus.HUD
{
   internal partial class HUD : TycoonHUDBase, IFastAccess
   {
      #region FastAccess

      /// <summary>
      /// Builds the name-to-token table on first use and resolves a field name to a token.
      /// Synchronized so concurrent first callers cannot both build the map; the lock is on the
      /// type, shared with every other static synchronized method of HUD.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      protected static int GetHUDFastToken(FastTokenKey fastTokenKey, int level)
      {
         // The table is built once and then only read. Keys pair the declaring type with the
         // member name, so a renamed field stops matching and falls through to the base class.
         // Indices run 1 to 69 with no gaps, and the capacity of 69 equals the entry count, so
         // adding an entry without raising it only costs a resize.
         if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(69) {
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "selected")] = 1,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_gameplayBridgeInstance")] = 2,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_playerBridgeInstance")] = 3,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "mc_buildingEdition")] = 4,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_bottomBar")] = 5,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_playerTopBar")] = 6,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_hilightScreen")] = 7,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_hilightScreenAnim")] = 8,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_middleContainer")] = 9,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_playerVisitedTopBar")] = 10,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_homeButton")] = 11,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_homeFromShowroomButton")] = 12,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_shopButton")] = 13,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_shopButtonIco")] = 14,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_shopButtonIcoScale")] = 15,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_newShopItem")] = 16,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_editButton")] = 17,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_prodButton")] = 18,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_dailyQuestButton")] = 19,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_dailyQuestNotif")] = 20,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_bottomRightContainer")] = 21,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_clansButton")] = 22,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_clansNotif")] = 23,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_competitionButton")] = 24,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_friendsButton")] = 25,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_newFriends")] = 26,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "IsUpdateFrozen")] = 27,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_inviteFriendIcon")] = 28,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_removeFriendIcon")] = 29,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_inviteFriendButton")] = 30,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_removeFriendButton")] = 31,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_friendLevel")] = 32,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_friendName")] = 33,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_friendAvatar")] = 34,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_offerCaroussel")] = 35,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_social")] = 36,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_store")] = 37,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_blackBg")] = 38,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_blackBgPPMT")] = 39,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_shortKeysHintContainer")] = 40,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_cameraRef")] = 41,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_bubbles")] = 42,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_tutorialHighlight")] = 43,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_empireName")] = 44,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_notificationInbox")] = 45,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_hasCheckedLoadedMenuPush")] = 46,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_isLoading")] = 47,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "ForceHide")] = 48,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "IsGoingToLoad")] = 49,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_synchMenuQueue")] = 50,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_dynamicLinksHandler")] = 51,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "SWFComponent")] = 52,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "ClientComponent")] = 53,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_cinematicManager")] = 54,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "Interactions")] = 55,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "DailyQuestButton")] = 56,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "ClansButton")] = 57,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "CoinButton")] = 58,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_coinButton")] = 59,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "GemsButton")] = 60,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_gemsButton")] = 61,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "KeysButton")] = 62,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_keysButton")] = 63,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_xpButton")] = 64,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_surveyButton")] = 65,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_settingsButton")] = 66,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_eventManager")] = 67,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_camera")] = 68,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.HUD.HUD", "_currentEvent")] = 69
         };
         // On a hit, result receives the dictionary index. On a miss, it is overwritten by
         // whatever the base lookup returns, and that value is passed back untouched, with no
         // level bits added here. The base call runs while HUD's type lock is still held. Monitor
         // locks are reentrant, so code it reaches that synchronizes on the same type runs without
         // blocking on this thread. The map uses index initializers, so a repeated key would not
         // throw; the later assignment would silently replace the earlier index. Pairs such as
         // "CoinButton" and "_coinButton" differ by at least the leading underscore, so each gets
         // its own index.
         int result;
         // A name not declared here is passed to the base class with level raised by one, so each
         // step up the hierarchy adds one. A hit keeps the index in the low bits and puts level in
         // bits 24 and up: index 5 found one class below the caller gives 5 | (1 << 24) =
         // 16777221. Indices must therefore stay below 2^24, and level below 128 to keep the
         // result non-negative.
         if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = TycoonHUDBase.GetFastTokenAtLevel(fastTokenKey, level + 1); else result |= level << 24;
         // Example of a hit at level 0: "_camera" maps to 68, and 0 << 24 adds nothing, so 68 is
         // returned. The same name asked for at level 2 gives 68 | 33554432 = 33554500. Masking
         // the low 24 bits recovers 68, and shifting right by 24 recovers 2.
         return result;
      }
      #endregion

      /// <summary>
      /// Members keep their declared order, so Soft is 0, Hard 1 and Keys 2; reordering them
      /// changes any stored or compared numeric value.
      /// </summary>
      public enum HighligthCurreny
      {
         /// <summary>
         /// Soft is 0, the enum's default value, so a HighligthCurreny field that was never
         /// assigned reads as Soft.
         /// </summary>
         Soft,
         /// <summary>
         /// Hard is 1. A value compared or stored as a number depends on this position.
         /// </summary>
         Hard,
         /// <summary>
         /// Keys is 2, the last member. Casting any other int to this enum still succeeds and
         /// yields a value with no name, which no member will match.
         /// </summary>
         Keys
      }
   }
}
