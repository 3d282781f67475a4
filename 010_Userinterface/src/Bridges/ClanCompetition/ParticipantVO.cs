/*
 * Wraps one competition participant for display. It adds whether this is the local player and the
 * per-player task limit from the caller; other values read straight through to the participant.
 */
using Game;
using Game.Components.PlayerProfile;
using Game.Components.Social;
using Game.Utils;

namespace UserInterface.Bridges.ClanCompetition
{
  public class ParticipantVO : VariableObject
  {
    private ClanCompetitionComponent.Participant _participant;
    private bool _isMe;

    private int _limit;

    public ClanCompetitionComponent.Participant Info => _participant;
    public bool IsMe => _isMe;

    public bool CanDelete => Info.CanDelete;
    public bool CanKick => Info.CanKick;

    /// <summary>
    /// Falls back to a localized default name when the participant has none.
    /// </summary>
    public string Name => Info.Name ?? "menu.DEFAULT_EMPIRE_NAME".LocString();
    public int Score => Info.Score;
    public int TaskCount => Info.TaskCount;
    public int TaskLimit => _limit;
    public TaskVO Task { get; internal set; }

    public ParticipantVO(ClanCompetitionComponent.Participant participant, bool isPlayer, int limit)
    {
      _participant = participant;
      _isMe = isPlayer;
      _limit = limit;
    }
  }
}
