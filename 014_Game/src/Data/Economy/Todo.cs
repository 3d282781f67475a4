using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Data.Progression;
using Game.Utils.TokenTables;

namespace Game.Data.Economy
{
  /// <summary>
  /// Todo are client side system used to track the progress of player in the game and provide them daily objective with a reward.
  /// ToDo's are only occuring once
  /// </summary>
  public class Todo : MenuData, IUnlockable, Ixtarex.Engine.TableLoader.GenericElement<string>
  {
    #region TableLoader.GenericElement<string>

    /// Do NOT rename, excel header and database rely on key to parse value. Can be left empty in excel.
    public string TaskListID { get; set; } = string.Empty;

    /// Do NOT rename, excel header and database rely on key to parse value. Can be left empty in excel.
    public string RewardTableID { get; set; } = string.Empty;

    #endregion

    #region TableLoader.Members

    #region IUnlockable

    /// Do NOT rename, excel header and database rely on key to parse value.
    public Data.Cells.TokenCell UnlockTokenID { get; set; }
    /// Do NOT rename, excel header and database rely on key to parse value.
    public string UnlockProjectID { get; set; }
    /// Do NOT rename, excel header and database rely on key to parse value.
    public int UnlockLevel { get; set; }

    #endregion

    /// Do NOT rename, excel header and database rely on key to parse value. Can be left empty in excel.
    public string RequirementID { get; set; }

    #endregion

    #region Helpers

    public string Id => TaskListID;

    #endregion

    /// TaskList ID to use
    TaskList _taskList;
    /// <summary>
    /// Built once from TaskListID; later changes to the ID are ignored.
    /// </summary>
    public TaskList TaskList => _taskList ?? (_taskList = new TaskList(TaskListID));

    /// Id of generic table reward
    ITokenTable _rewardTable;
    /// <summary>
    /// Built once from RewardTableID, which may be empty.
    /// </summary>
    public ITokenTable RewardTable => _rewardTable ?? (_rewardTable = new TokenTable(RewardTableID));

    /// <summary>
    /// Null when the cell is unset.
    /// </summary>
    public Token UnlockToken => UnlockTokenID?.Data;

    public override string ToString()
    {
      return "Todo: " + Id;
    }
  }
}
