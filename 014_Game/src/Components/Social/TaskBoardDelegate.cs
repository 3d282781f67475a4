/*
 * Declares a void delegate taking a sender object and TaskBoardChangedEventArgs.
 */
namespace Game.Components.Social {
    public delegate void TaskBoardChangedDelegate(object sender, TaskBoardChangedEventArgs args);
}
