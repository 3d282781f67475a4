using Game.Utils;

namespace Game.Data.Racing
{
  public static class CarTokenUpgrades
  {
    public static GameDataTableDict<int, CarTokenUpgrade> Table
    {
      // Loaded on first access and cached; a null lookup result is retried on each access.
      get => _table ?? (_table = GameDatabase.FindDict<int, CarTokenUpgrade>("CarTokenUpgrades"));
    }
    private static GameDataTableDict<int, CarTokenUpgrade> _table = null;
  }

  /// <summary>
  /// Rows come from the CarTokenUpgrades table, keyed by LevelID.
  /// </summary>
  public class CarTokenUpgrade : Generic.BaseData, Ixtarex.Engine.TableLoader.GenericElement<int>
  {
    /// <summary>
    /// Id just mirrors LevelID so the table loader can use it as the key.
    /// </summary>
    public int Id => LevelID;

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int LevelID { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token1 { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token1VUL { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token2 { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token2VUL { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token3 { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token3VUL { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token4 { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token4VUL { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token5 { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token5VUL { get; set; }


    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token6 { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int Token6VUL { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int NbTokens { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int InstallCost { get; set; }

    /// Do NOT rename this property nor change type, excel header and database rely on field name to parse value.
    public int InstallTimeSec { get; set; }
  }
}
