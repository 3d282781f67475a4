/*
 * Turns a ClanCompetitionComponent into a read-only UI snapshot of participants, active tasks, the
 * task list and our log, each wrapped in a view object. With a null component every list stays
 * empty, and Me and MyTask stay null.
 */
using Game.Components.Social;
using Game.Progression;
using System.Collections.Generic;
using System.Linq;

namespace UserInterface.Bridges.ClanCompetition
{
  public class BoardVO : VariableObject
  {
    private List<ParticipantVO> _participants = new List<ParticipantVO>();
    private ParticipantVO _me;

    private List<TaskVO> _tasks = new List<TaskVO>();
    private List<TaskVO> _tasksActive = new List<TaskVO>();
    private List<TaskVO> _tasksLog = new List<TaskVO>();
    private TaskVO _myTask;

    public IReadOnlyList<ParticipantVO> Participants => _participants;
    public ParticipantVO Me => _me;

    public IReadOnlyList<TaskVO> Tasks => _tasks;
    public IReadOnlyList<TaskVO> Actives => _tasksActive;
    public IReadOnlyList<TaskVO> Logs => _tasksLog;
    public TaskVO MyTask => _myTask;

    public BoardVO(ClanCompetitionComponent cmp, int localLevel, string myFedId)
    {
      if (cmp != null)
      {
        // Sorted by ascending score, so the lowest scorer comes first.
        _participants.AddRange(cmp.Participants.OrderBy(p => p.Score).Select(p => new ParticipantVO(p, p.Credential == myFedId, cmp.League.NumPlayerTasks)));
        _me = _participants.FirstOrDefault(p => p.IsMe);

        for (int i = 0, e = cmp.TasksActive.Count; i < e; i++)
        {
          ClanCompetitionComponent.TaskHandle task = cmp.TasksActive[i];
          if (task.Task != null)
          {
            // Only the task owned by myFedId gets OurTaskInfo as progress, which is what makes its
            // IsMine true.
            TaskVO vo = task.Task.Owner == myFedId ? _myTask = new TaskVO(cmp.OurTaskInfo, task, localLevel, cmp) : new TaskVO(task, localLevel, cmp);
            _tasksActive.Add(vo);
          }
        }

        _tasks.AddRange(cmp.Tasks.Select(t => new TaskVO(t, localLevel, cmp)));
        _tasksLog.AddRange(cmp.OurLogs.Select(t => new TaskVO(t, localLevel, cmp)));

        // Runs after both lists are built and links each active task and its owner both ways.
        // Participant stays null when no participant's credential matches the task's owner.
        _tasksActive.ForEach(t => { if ((t.Participant = _participants.FirstOrDefault(p => p.Info.Credential == t.Info.Owner)) != null) t.Participant.Task = t; });
      }
    }
  }
}
