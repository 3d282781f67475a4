// Stand-in for the sound framework library's (VSS) managed entry, which is not here: the launcher names
// it when it calls each library's OnInitialize, and the framework is set up by its own calls, so it has none.
namespace Ixtarex.VSS
{
    /// <summary>
    /// The sound framework library's entry for the launcher, which looks for an OnInitialize to call:
    /// the framework is set up by its own calls, so there is none.
    /// </summary>
    public class NativeVSSFrameworkDll
    {
    }
}
