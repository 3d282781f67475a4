using Game.Utils;

namespace Game.Data.Economy
{
  public static class Todos
  {
    static GameDataTableDict<string, Todo> _table;
    public static GameDataTableDict<string, Todo> Table =>
        _table ?? (_table = GameDatabase.FindDict<string, Todo>("Todo_Master_Table"));

  }
}
