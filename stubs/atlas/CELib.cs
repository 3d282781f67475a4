// Stand-in for the online libraries' CELib (namespace atlas), of which the program calls only the
// callback registration that Bridge.Initialize makes; with no native library behind it there is
// nothing to register.
namespace atlas
{
    public class CELib
    {
        internal static void RegisterCallbacks()
        {
        }
    }
}
