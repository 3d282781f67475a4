using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils;
using Game.Utils.TokenTables;

namespace Game.Data.Economy
{
  /// <summary>
  /// ResearchProject are single use commodity acquired to light up project on the research tree. 
  /// </summary>
  public class ResearchProject : MenuData, IUnlockable, Ixtarex.Engine.TableLoader.GenericElement<string>
  {
    /// Id of generic table reward
    private ITokenTable _rewardTable;

    #region TableLoader.GenericElement<string>

    /// Do NOT rename, excel header and database rely on key to parse value.
    public string Id => ID;

    /// Do NOT rename, excel header and database rely on key to parse value. Can be left empty in excel.
    public string RewardTableID { get; set; } = string.Empty;

    #endregion

#pragma warning disable 1591 // Missing XML comment for publicly
    // No need to document for member below, because "ResearchProject" refer to an Excel table, plus these members are described somewhere else hopefully.
    #region TableLoader.Members

    /// Do NOT rename, excel header and database rely on key to parse value.
    public string ID { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value. Can be left empty in excel.
    public string TodoID { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value. Can be left empty in excel.
    public string CarID { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value. Can be left empty in excel.
    public string TypeID { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value.
    public bool AutoClaim { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value.
    public Data.Cells.TokenCell UnlockTokenID { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value.
    public int UnlockLevel { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value.
    public string UnlockProjectID { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value.
    public int TimeToComplete { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value.
    public int Order { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value.
    public Data.Cells.TokenCell CostTokenID { get; set; }

    /// Do NOT rename, excel header and database rely on key to parse value.
    public int CostAmount { get; set; }

    #endregion
#pragma warning restore 1591 // Missing XML comment for publicly visible

    public enum EType
    {
      Research,
      Car,
    }

    #region Helpers

    /// <summary>
    /// Case-insensitive parse; throws if TypeID is null or does not match an EType name.
    /// </summary>
    public EType Type => (EType)System.Enum.Parse(typeof(EType), TypeID, true);
    /// <summary>
    /// Built once from RewardTableID and then cached.
    /// </summary>
    public ITokenTable RewardTable => _rewardTable ?? (_rewardTable = new TokenTable(RewardTableID));
    public Token UnlockToken => UnlockTokenID?.Data;
    public Token CostToken => CostTokenID?.Data;

    #endregion

    public override string ToString()
    {
      // Uses Id, which is ID.
      return "ResearchProject: " + Id;
    }
  }
}
