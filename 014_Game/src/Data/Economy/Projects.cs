/*
 * Lazily fetches the ResearchProject dictionary from the game database by table name on first
 * access and caches it.
 */
using Game.Utils;

namespace Game.Data.Economy
{
  // table of all ResearchProject
  public static class Projects
  {
    static GameDataTableDict<string, ResearchProject> _researchTable;
    public static GameDataTableDict<string, ResearchProject> ResearchTable =>
        _researchTable ?? (_researchTable = GameDatabase.FindDict<string, ResearchProject>("ResearchProject_Table"));
  }
}
