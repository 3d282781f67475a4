/*
 * Data tables report whether they are valid and can be refreshed.
 */
namespace Game.Utils
{
    internal interface IGameDataTable
    {
        bool IsValid();
        void Refresh();
    }
}
