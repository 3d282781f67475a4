using Game.Data.Economy;
using Game.Utils;

namespace Game.Data.Economy.Extensions
{
  public static class TodoExtensions
  {
    public static GameData<Todo> ToTodoData(this string self) =>
      Game.Data.Economy.Todos.Table.GetByKey(self);
    /// <summary>
    /// Null when the lookup returns null.
    /// </summary>
    public static Todo ToTodo(this string self) => self.ToTodoData()?.Data;
  }
}
