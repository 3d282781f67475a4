/*
 * Wraps a clan competition task handle for display, reading most values live from the handle's
 * task on each access. The constructor that takes an ITask also stores progress, which is what
 * marks the task as the local player's own.
 */
using Game.Components.Social;
using System;

namespace UserInterface.Bridges.ClanCompetition
{
  public class TaskVO : VariableObject
  {
    private ClanCompetitionComponent _cmp;
    private ClanCompetitionComponent.TaskHandle _handle;
    private int _playerLevel;

    public ClanCompetitionComponent.ClanTask Info => _handle.Task;
    public Game.Progression.ITask Progress { get; private set; }
    public ParticipantVO Participant { get; internal set; }

    public int Id => Info.Index;
    public int Quantity => Info.GetTaskGoal(_cmp);
    public int Points => Info.TaskScore;
    public int UnlockLevel => Info.TaskLevel;
    public string Image => Info.TaskImage;
    public string Title => Info.TaskName;
    public string Description => Info.GetTaskDesc(_cmp);

    public TimeSpan TimeLeft => Info.TimeLeft;
    public bool HasExpired => Info.TimeLeft <= TimeSpan.Zero;

    public bool IsEmpty => Info.IsEmpty;
    public bool IsAvailable => Info.IsAvailable;
    /// <summary>
    /// Compares against the level captured at construction. For example, a task that unlocks at 12
    /// stays locked for a TaskVO built with level 11 until a new one is made.
    /// </summary>
    public bool IsLocked => UnlockLevel > _playerLevel;
    public bool IsActive => Info.IsTaken;
    public bool HasFailed => Info.WasCancelled;
    public bool HasCompleted => Info.WasCompleted;
    public bool IsMine => Progress != null;
    /// <summary>
    /// Only an own task can be completed or cancelled, and exactly one of the two holds: completed
    /// progress allows completing, otherwise cancelling.
    /// </summary>
    public bool CanBeCompleted => IsMine && Progress.IsCompleted;
    public bool CanBeCancelled => IsMine && !Progress.IsCompleted;

    public TaskVO(ClanCompetitionComponent.TaskHandle handle, int playerLevel, ClanCompetitionComponent cmp)
    {
      _cmp = cmp;
      _handle = handle;
      _playerLevel = playerLevel;
    }

    public TaskVO(Game.Progression.ITask taskInfo, ClanCompetitionComponent.TaskHandle handle, int playerLevel, ClanCompetitionComponent cmp) : this(handle, playerLevel, cmp)
    {
      Progress = taskInfo;
    }
  }
}
