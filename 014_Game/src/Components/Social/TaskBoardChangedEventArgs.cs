/*
 * Empty event arguments for task-board change notifications.
 */
using System;

namespace Game.Components.Social
{
    public class TaskBoardChangedEventArgs : EventArgs { }

}  // namespace Game.Components.Social
