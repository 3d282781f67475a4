/*
 * Lets callers read and write this menu's fields by number instead of by name, through
 * IFastAccess. A caller first turns a field key into a token with GetCrewCompetitionMenuFastToken,
 * which records how many class levels up the field is declared. The get and set methods take that
 * level and either pass the call to the base class with the level one lower, or, at level zero,
 * pick the field with a switch on the token. The numbers 1 to 12 in the static map, shared by
 * every instance, must match the cases of both switches.
 */
namespace UserInterface.Menus.CrewCompetition
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Ixtarex.Aspects;
    using Ixtarex.Engine.UI.Controls;
    using UserInterface.Widgets.FlatGrey;
    using TextBase = Controls.TextBase;

    public partial class CrewCompetitionMenu : IFastAccess
    {
        /// <summary>
        /// Built on first use by GetCrewCompetitionMenuFastToken and then shared by every instance; maps a field's key to its
        /// token for this class only.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A non-zero level means the field belongs to a base class, so the call goes up with
            // the level reduced by one; only at zero is the field one of this class's own.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch (token)
            {
                // Token 12 is the computed DirtTrackBridge property, which has no backing field,
                // so a write to it is accepted and dropped instead of throwing.
                case 12:
                    break;
                // Each cast must match the field's declared type: a value of another type throws
                // InvalidCastException, while null is stored as it is.
                case 1:
                    _window = (TopBarWindow)value;
                    break;
                case 2:
                    tf_dirtTrackStatus = (TextBase)value;
                    break;
                case 3:
                    tf_availableTasks = (TextBase)value;
                    break;
                case 4:
                    tf_task_label = (TextBase)value;
                    break;
                case 5:
                    _taskData = (global::UserInterface.Bridges.Market.TaskBoardVO)value;
                    break;
                case 6:
                    _leaderboardButton = (global::UserInterface.Widgets.FancyButton)value;
                    break;
                case 7:
                    mc_list_task = (ScrollableListView)value;
                    break;
                case 8:
                    mc_list_task_log = (ScrollableListView)value;
                    break;
                case 9:
                    mc_end_screen = (TaskEndScreen)value;
                    break;
                case 10:
                    mc_currentTaskBox = (CurrentTaskBox)value;
                    break;
                case 11:
                    _RefreshTimer = (Ixtarex.Engine.UI.Flash.Display.Timer)value;
                    break;
                // At level zero any token outside 1 to 12 is not a field of this class and fails
                // with FastAccessException.
                default:
                    throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);

            switch (token)
            {
                case 1:
                    return _window;
                case 2:
                    return tf_dirtTrackStatus;
                case 3:
                    return tf_availableTasks;
                case 4:
                    return tf_task_label;
                case 5:
                    return _taskData;
                case 6:
                    return _leaderboardButton;
                case 7:
                    return mc_list_task;
                case 8:
                    return mc_list_task_log;
                case 9:
                    return mc_end_screen;
                case 10:
                    return mc_currentTaskBox;
                case 11:
                    return _RefreshTimer;
                // Reading token 12 evaluates the property, so the bridge is looked up from Root on
                // every read and comes back null while Root is null.
                case 12:
                    return DirtTrackBridge;
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads can neither build the
        /// map twice nor read it while it is being filled.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetCrewCompetitionMenuFastToken(FastTokenKey fastTokenKey, int level)
        {
            int token;
            // Each key pairs the assembly-qualified class name with a member name. Each number
            // must equal the case for that field in both accessor switches, so adding a field
            // touches all three places.
            if (__FastAccessMap is null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(12)
                {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "_window")] = 1,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "tf_dirtTrackStatus")] = 2,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "tf_availableTasks")] = 3,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "tf_task_label")] = 4,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "_taskData")] = 5,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "_leaderboardButton")] = 6,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "mc_list_task")] = 7,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "mc_list_task_log")] = 8,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "mc_end_screen")] = 9,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "mc_currentTaskBox")] = 10,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "_RefreshTimer")] = 11,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CrewCompetition.CrewCompetitionMenu", "DirtTrackBridge")] = 12
                };

            // A key unknown here is looked up by the base one level further up. A known one gets its
            // depth in bits 24 and up, so token 5 found at level 2 gives 5 | (2 << 24) = 33554437;
            // tokens must stay below 2^24.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            // The result is either this class's token tagged with its level, or whatever the base
            // lookup returned for a field declared further up.
            return token;
        }

    }
}
