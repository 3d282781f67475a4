/*
 * Holds an EnetSocket and exposes methods to create, start and destroy it.
 */
namespace Ixtarex.Engine
{
    public interface IEnetSocketOwner
    {
        EnetSocket EnetSocket { get; }
        void CreateEnetSocket();
        void DestroyEnetSocket();
        void StartEnetSocket();
    }
}
